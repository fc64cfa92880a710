/*
 * Checks the module tree, view pages and dashboard answers for one seeded application against the
 * counts and ids the seed gives. post returns just the data member of a JSON API answer, while
 * view posts the whole request as a form field, as GetViewJson expects. ids shortens each row's
 * package id to a short suffix, so a page compares as a short list. One test creates a user
 * without rights and expects empty answers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>
    /// J13 the module tree and its views, J14 the dashboard, over the tree, views, requests and comments that
    /// db/seed.sql gives application APP…1: jsmith works on 3 waiting requests ("My tasks"), and the tenant has 7
    /// ("All requests", 4 of them completed).
    /// </summary>
    [Collection("site")]
    public class NavigationTests
    {
        private const string App = "APP000000000000000000000000001";
        private const string MyTasks = "VIW000000000000000000000000001";
        private const string AllRequests = "VIW000000000000000000000000002";

        /// <summary>
        /// Every user signed in here uses the same password, including the user that the rights
        /// test creates.
        /// </summary>
        private static string signin(string user)
        {
            Browser browser = new Browser().SignIn(user, "User@1234");
            return browser.Location.Substring(browser.Location.IndexOf("kid=") + 4);
        }

        /// <summary>
        /// Returns only the data member, which can be null; callers that expect emptiness supply an
        /// empty array in its place.
        /// </summary>
        private static JToken post(string kid, string action, string data)
        {
            return JObject.Parse(new Browser().PostJson("api/" + action, "{\"companyid\":\"0001\",\"sessionid\":\"" + kid + "\",\"data\":" + data + "}"))["data"];
        }

        /// <summary>A page of a view: GetViewJson takes its request as the form field "data".</summary>
        private static JToken view(string kid, string viewRequest)
        {
            // The envelope goes URL-encoded inside the single field data, not as a JSON body.
            FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "data", "{\"companyid\":\"0001\",\"sessionid\":\"" + kid + "\",\"data\":" + viewRequest + "}" } });
            return JObject.Parse(new HttpClient().PostAsync(Site.BaseUrl + "api/admin/adminSetting/GetViewJson", form).Result.Content.ReadAsStringAsync().Result)["data"];
        }

        private static string ids(JToken page)
        {
            // Substring(27) keeps the characters from index 27 on, so a 30-character id like those
            // used here ending in 0005 gives 005; the ids are joined with commas in row order.
            return string.Join(",", page["data"].Select(row => row.Value<string>("package_id").Substring(27)));
        }

        [Fact]
        public void TreeAndViewsAnswerTheSeededItems()
        {
            string kid = signin("jsmith");

            // The first node of module 9's tree; counts appear in the node texts.
            JToken tree = post(kid, "admin/adminSetting/GetTreeJson", "{\"moduleId\":\"9\",\"applicationId\":\"" + App + "\"}")[0];
            Assert.Equal("My tasks (3)", tree["objectlist"][0].Value<string>("text"));
            Assert.Equal("Requests", tree["folderlist"][0].Value<string>("text"));
            Assert.Equal("All requests (7)", tree["folderlist"][0]["subobject"][0].Value<string>("text"));

            // The all-requests view's column headers in order; the third is hidden in the grid and
            // the fourth is typed as a date.
            JToken headers = post(kid, "admin/adminSetting/GetViewHeaderJson", "\"" + AllRequests + "\"");
            Assert.Equal("package_id,definition_name,package_status,package_createddate", string.Join(",", headers.Select(h => h.Value<string>("data"))));
            Assert.False(headers[2]["visibility"].Value<bool>("gridVisibility"));
            Assert.Equal("date", headers[3].Value<string>("type"));

            // draw is echoed back unchanged, recordsTotal counts all three tasks, and the page's
            // last row is request 002.
            JToken page = view(kid, "{\"viewId\":\"" + MyTasks + "\",\"datatableParam\":{\"draw\":5,\"start\":0,\"length\":10}}");
            Assert.Equal(5, page.Value<int>("draw"));
            Assert.Equal(3, page.Value<int>("recordsTotal"));
            Assert.EndsWith(",002", ids(page));

            Assert.Equal("Artwork,Labels", string.Join(",", post(kid, "admin/adminSetting/GetApplications", "\"\"").Select(a => a.Value<string>("applicationName"))));
            Assert.Equal("My tasks (3),All requests (7)", string.Join(",", post(kid, "admin/adminSetting/GetWorkflowViewCount", "{\"definitionId\":\"DEF000000000000000000000000001\",\"applicationId\":\"" + App + "\"}").Select(v => v.Value<string>("text"))));
        }

        [Fact]
        public void AViewFiltersByItsConditionAndTheSearchThenSortsAndPages()
        {
            string kid = signin("jsmith");
            // Condition status 2 selects the four completed requests.
            string completed = "\"viewCondition\":[{\"Key\":\"status\",\"Value\":\"2\"}]";

            // recordsFiltered counts all four matches, not just the page. Sorted descending, start
            // 1 skips the highest id and length 2 takes the next two, 005 and 004.
            JToken page = view(kid, "{\"viewId\":\"" + AllRequests + "\"," + completed + ",\"sortCondition\":{\"column\":\"package_id\",\"dir\":\"DESC\"},\"datatableParam\":{\"start\":1,\"length\":2}}");
            Assert.Equal(4, page.Value<int>("recordsFiltered"));
            Assert.Equal("005,004", ids(page));

            // Two search conditions on the same parameter; only 006 is expected, so the quoted
            // first value must add no rows.
            page = view(kid, "{\"viewId\":\"" + AllRequests + "\"," + completed + ",\"searchCondition\":[{\"Key\":\"PRM000000000000000000000000001\",\"Value\":\"0' or '1'='1\"},{\"Key\":\"PRM000000000000000000000000001\",\"Value\":\"0006\"}],\"datatableParam\":{\"start\":0,\"length\":10}}");
            Assert.Equal("006", ids(page));
        }

        [Fact]
        public void AFormViewSearchedOnAFieldAnswersTheMatchingRecord()
        {
            // The value Zen finds the Zenith record, so the field search matches on part of the
            // value.
            JToken page = view(signin("jsmith"), "{\"viewId\":\"VIW000000000000000000000001001\",\"searchCondition\":[{\"Key\":\"PRM000000000000000000000001001\",\"Value\":\"Zen\"}],\"datatableParam\":{\"start\":0,\"length\":10}}");
            Assert.Equal("Zenith", string.Join(",", page["data"].Select(row => row.Value<string>("brand"))));
        }

        [Fact]
        public void AUserSeesOnlyTheObjectsHeHasRightsOn()
        {
            // A fresh user without rights on this application.
            SignInTests.AddUser("U9301", "norights", 4);
            string kid = signin("norights");

            // ?? turns a null data member into an empty array, so both null and empty pass.
            Assert.Empty(post(kid, "admin/adminSetting/GetTreeJson", "{\"moduleId\":\"9\",\"applicationId\":\"" + App + "\"}") ?? new JArray());
            Assert.Empty(view(kid, "{\"viewId\":\"" + AllRequests + "\",\"datatableParam\":{\"start\":0,\"length\":10}}")["data"] ?? new JArray());
            Assert.Empty(post(kid, "dashboard/Dashboard/GetNewDefinitionList", "\"" + App + "\""));
        }

        [Fact]
        public void DashboardAnswersDefinitionsCommentsAndInboxCounts()
        {
            string kid = signin("jsmith");

            Assert.Equal("Artwork approval,Change request", string.Join(",", post(kid, "dashboard/Dashboard/GetNewDefinitionList", "\"" + App + "\"").Select(d => d.Value<string>("definitionName"))));
            JToken comments = post(kid, "dashboard/Dashboard/GetAllCommentList", "\"\"");
            Assert.Equal("Uploaded the revised label:John Smith,Please use the new logo:Administrator", string.Join(",", comments.Select(c => c.Value<string>("comments") + ":" + c.Value<string>("userName"))));
            Assert.Equal("My tasks (3)", post(kid, "dashboard/Dashboard/GetCommonInboxObject", "\"" + MyTasks + "\"").Value<string>("text"));
            // Each dashboard action answers an unknown session with text containing the invalid
            // session message; PostJson returns raw text, so Contains checks the string.
            foreach (string action in new[] { "GetNewDefinitionList", "GetAllCommentList", "GetCommonInboxObject" })
            {
                Assert.Contains("DMS.SESSIONDB_INVALID", new Browser().PostJson("api/dashboard/Dashboard/" + action, "{\"companyid\":\"0001\",\"sessionid\":\"NOSUCHSESSION\",\"data\":\"" + MyTasks + "\"}"));
            }
            // The unknown view VIW999 is left out, so only two counts come back, each named by its
            // view.
            Assert.Equal("mytasks=3,allrequests=7", string.Join(",", post(kid, "admin/adminSetting/GetDashboardViewCount", "[\"" + MyTasks + "\",\"" + AllRequests + "\",\"VIW999\"]").Select(v => v.Value<string>("viewName") + "=" + v.Value<string>("viewCount"))));
        }
    }
}
