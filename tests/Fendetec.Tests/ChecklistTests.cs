/*
 * Drives the checklist API over HTTP as two signed-in users. It checks results both in the JSON
 * answers and by querying the database directly with Site.Sql. Every call goes through post, which
 * wraps data in the company and session envelope, and typed adds the type and data wrapper that
 * save, edit and status calls take. start creates a request of the first definition and finds its
 * open work item, and delete removes what such a request left, so the request tests pair start
 * with delete in a finally block. A seeded item that a test switches off is switched back on
 * before cleanup.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>
    /// J52 checklist items and groups, J53 the checklists of a request's step over the seeded group "Artwork review"
    /// of DEF…1: CHK…1301 (barcode, for Europe: jsmith and admin) and CHK…1302 (logo, for the brand Acme, a
    /// master-data collection of jsmith's that applies to a request of that brand). Each test removes what it made.
    /// </summary>
    [Collection("site")]
    public class ChecklistTests
    {
        /// <summary>
        /// Definition whose seeded group carries the two checklist items below; start creates
        /// requests of it, and the checklist detail objects name it.
        /// </summary>
        private const string Def1 = "DEF000000000000000000000000001";
        /// <summary>
        /// Ids of the two seeded checklist items; the assertions expect them in this order, Barcode
        /// before Logo.
        /// </summary>
        private const string Barcode = "CHK000000000000000000000001301";
        private const string Logo = "CHK000000000000000000000001302";

        /// <summary>
        /// Signs in through the browser helper and takes the session id from the redirect location,
        /// meaning everything after "kid=", e.g. a location ending in kid=ABC gives ABC.
        /// </summary>
        private static string signin(string user, string password)
        {
            string location = new Browser().SignIn(user, password).Location;
            return location.Substring(location.IndexOf("kid=") + 4);
        }

        /// <summary>
        /// Instance fields, so each test gets fresh sessions, since xUnit builds a new instance of
        /// the class for every test method; the two users differ in collections, which decides
        /// which checklist items each one sees.
        /// </summary>
        private readonly string jsmith = signin("jsmith", "User@1234");
        private readonly string admin = signin("admin", "Admin@123");

        /// <summary>
        /// Wraps data in the envelope every API call here takes, with the company fixed to 0001,
        /// and returns the whole parsed answer, so callers pick data, errormessage or other members
        /// themselves.
        /// </summary>
        private static JObject post(string kid, string action, JToken data)
        {
            JObject request = new JObject { ["companyid"] = "0001", ["sessionid"] = kid, ["data"] = data };
            return JObject.Parse(new Browser().PostJson("api/" + action, request.ToString()));
        }

        /// <summary>
        /// Builds the typed body that the save, edit and status calls expect; the anonymous
        /// object's property names are serialized as written, so they must match the API's member
        /// names.
        /// </summary>
        private static JObject typed(string type, object data)
        {
            return new JObject { ["type"] = type, ["data"] = JObject.FromObject(data) };
        }

        /// <summary>Starts a request of DEF…1 of that brand; gives its id and jsmith's Design work item.</summary>
        private string start(string brand, out string workitem)
        {
            // The definition's empty form; its first two fields take the request name and the
            // brand, and the brand decides whether the brand-bound Logo item applies.
            JObject form = (JObject)post(jsmith, "workflow/WorkflowSetting/GetFormJsonByDefinitionId", Def1)["data"];
            form["instance"][0]["fields"][0]["value"] = "Checklist carton";
            form["instance"][0]["fields"][1]["value"] = brand;
            // Selects transition 1 for the creating submit; the new package id is read back from
            // the answer's wfelements.
            form["wfelements"]["selectedtransitionid"] = "1";
            string package = post(jsmith, "workflow/WorkflowSetting/CreateWorkflow", new JObject { ["wfelements"] = form["wfelements"], ["instance"] = form["instance"], ["commentObject"] = null })["data"]["wfelements"].Value<string>("packageid");
            // Finds the new request's open work item, the one with status 1; the checklist calls
            // name it as the work item being answered.
            workitem = Site.Sql("select workitem_id from wf_workitem inner join wf_instance on wf_instance.instance_id = wf_workitem.instance_id where package_id = @p0 and workitem_status = 1", package);
            return package;
        }

        /// <summary>
        /// Lists the id of each checklist in answer order, so the assertions check both membership
        /// and order.
        /// </summary>
        private static string[] ids(JToken checklists)
        {
            return checklists.Select(c => c.Value<string>("id")).ToArray();
        }

        private static void delete(string package)
        {
            // Subquery shared by the statements that reach rows through the request's instances;
            // wf_instance itself is deleted only near the end, so this subquery still finds the
            // instances for every earlier statement.
            string instances = "(select instance_id from wf_instance where package_id = @p0)";
            // Rows go before the rows they are reached through: participants before work items,
            // participant history before work item history, and the package last. Each statement
            // binds the package id as @p0.
            foreach (string statement in new[] { "delete from wf_participant where workitem_id in (select workitem_id from wf_workitem where instance_id in " + instances + ")",
                "delete from wf_participant_history where workitem_history_id in (select workitem_history_id from wf_workitem_history where instance_id in " + instances + ")",
                "delete from wf_workitem_history where instance_id in " + instances, "delete from wf_transition where instance_id in " + instances,
                "delete from wf_workitem where instance_id in " + instances, "delete from wf_file_history where package_id = @p0", "delete from artwork_checklist where package_id = @p0",
                "delete from wf_instance where package_id = @p0", "delete from wf_package where package_id = @p0" })
            {
                Site.Sql(statement, package);
            }
        }

        /// <summary>
        /// As admin, creates an item and checks that a duplicate save is refused, then edits and
        /// groups it, regroups it, and deactivates both the item and the group.
        /// </summary>
        [Fact]
        public void J52AnItemAndAGroupAreSavedEditedAndDeactivated()
        {
            try
            {
                // The item's collection decides which users see it; the edit below moves it to a
                // second collection.
                var item = new { checklistName = "bleed", checklistDisplayName = "Bleed 3 mm", checklistDescription = "On every side", checklistStatus = "ON", security = new[] { new { collectionIds = new[] { "COL000000000000000000000000001" } } } };
                Assert.Equal("CHECKLISTITEM_ADD_SUCCESS", post(admin, "checklist/Checklist/SaveChecklistItem", typed("ChecklistItem", item)).Value<string>("errormessage"));
                // Saving the same name again is refused with its own message, so the first save
                // leaves the only row named bleed.
                Assert.Equal("CHECKLIST_ALREADY_EXISTS", post(admin, "checklist/Checklist/SaveChecklistItem", typed("ChecklistItem", item)).Value<string>("errormessage"));
                // The save answer carries no id, so the new item's id is read back by its name.
                string id = Site.Sql("select checklistid from artwork_checklistitems where name = 'bleed'");
                var edited = new { checklistId = id, checklistName = "bleed", checklistDisplayName = "Bleed 5 mm", checklistDescription = "Wider", checklistStatus = "ON", security = new[] { new { collectionIds = new[] { "COL000000000000000000000000002" } } } };
                // Edit answers 0 in data on success; the security read then shows the second
                // collection as the item's first.
                Assert.Equal(0, post(admin, "checklist/Checklist/EditChecklistItem", typed("ChecklistItem", edited)).Value<int>("data"));
                Assert.Equal("COL000000000000000000000000002", post(admin, "checklist/Checklist/GetChecklistSecurity", id)["data"][0]["collectionIds"][0].ToString());

                // A group related to the second definition, holding the new item and the seeded
                // Barcode item; the edit below renames it and drops Barcode.
                var group = new { groupName = "Prepress", relatedTo = new[] { "DEF000000000000000000000000002" }, groupStatus = "ON", checklistItems = new[] { id, Barcode } };
                Assert.Equal("CHECKLISTGROUP_ADD_SUCCESS", post(admin, "checklist/Checklist/SaveChecklistGroup", typed("ChecklistGroup", group)).Value<string>("errormessage"));
                string groupid = Site.Sql("select groupid from checklist_grouplist where name = 'Prepress'");
                var regrouped = new { groupId = groupid, groupName = "Prepress checks", relatedTo = new[] { "DEF000000000000000000000000002" }, groupStatus = "ON", checklistItems = new[] { id } };
                Assert.Equal(0, post(admin, "checklist/Checklist/EditChecklistGroup", typed("ChecklistGroup", regrouped)).Value<int>("data"));
                JToken read = post(admin, "checklist/Checklist/GetChecklistItemsbyGroupid", groupid)["data"];
                // Single fails unless each list has exactly one entry, so this proves the regroup
                // left one item, with its edited display name, and one related definition, named
                // Change request.
                Assert.Equal("Bleed 5 mm/Change request", read["checklistItems"].Single().Value<string>("displayName") + "/" + read["relatedItems"].Single().Value<string>("name"));

                // Status calls take only the id and the OFF status, and both answer 0 in data.
                Assert.Equal(0, post(admin, "checklist/Checklist/ChangeChecklistStatus", typed("ChecklistItem", new { checklistId = id, checklistStatus = "OFF" })).Value<int>("data"));
                Assert.Equal(0, post(admin, "checklist/Checklist/ChangeChecklistGroupStatus", typed("ChecklistGroup", new { groupId = groupid, groupStatus = "OFF" })).Value<int>("data"));
                // The two tables read back the off state differently, the item status as False and
                // the group status as 0, which gives the expected text False/Prepress checks:0.
                Assert.Equal("False/Prepress checks:0", Site.Sql("select status from artwork_checklistitems where checklistid = @p0", id) + "/" + Site.Sql("select name || ':' || status from checklist_grouplist where groupid = @p0", groupid));
                // An inactive item drops out of the item list.
                Assert.DoesNotContain(id, ids(post(admin, "checklist/Checklist/GetChecklistItems", "")["data"]["checklistItems"]));
            }
            finally
            {
                // Runs even when an assertion fails. The pattern Prepress% covers the group under
                // both its first and its edited name, and the link rows go before the group rows
                // that their subqueries look up.
                Site.Sql("delete from artwork_group_relateditems where checklist_group_id in (select groupid from checklist_grouplist where name like 'Prepress%')");
                Site.Sql("delete from artwork_group_checklistitems where checklist_group_id in (select groupid from checklist_grouplist where name like 'Prepress%')");
                Site.Sql("delete from checklist_grouplist where name like 'Prepress%'");
                // Collection rows are found through the item table, so they go before the item
                // itself.
                Site.Sql("delete from checklist_collection where checklistid in (select checklistid from artwork_checklistitems where name = 'bleed')");
                Site.Sql("delete from artwork_checklistitems where name = 'bleed'");
            }
        }

        /// <summary>
        /// A designer answers the step's checklist, the answers commit only when the step is
        /// submitted, and the reviewer then reads them.
        /// </summary>
        [Fact]
        public void J53TheStepsChecklistIsAnsweredAndCommittedBySubmittingTheStep()
        {
            string workitem;
            // An Acme request, so both seeded items apply to jsmith.
            string package = start("Acme", out workitem);
            try
            {
                // The upload form carries a small PDF whose body holds a new Guid, so its content
                // differs on every run, and its metadata names the Carton asset type.
                MultipartFormDataContent content = new MultipartFormDataContent { { new StringContent(jsmith), "sessionid" }, { new StringContent("0001"), "companyid" }, { new StringContent("Fendetec"), "data" },
                    { new StringContent("{\"assetDetails\":{\"applicationId\":\"APP000000000000000000000000002\",\"assetId\":\"AST000000000000000000000000003\",\"assetName\":\"Carton\",\"assetVersionId\":\"ASV000000000000000000000000003\"},\"instance\":[]}"), "metadata" },
                    { new ByteArrayContent(Encoding.ASCII.GetBytes("%PDF-1.4\n% " + Guid.NewGuid() + "\n%%EOF\n")), "file", "j53.pdf" } };
                // The upload answer lists the stored file. Its ID fills the form's file field, and
                // its CurrentVersionID names the file version that the checklist is answered for.
                JToken file = JObject.Parse(new HttpClient().PostAsync(Site.BaseUrl + "api/workflow/WorkflowSetting/UploadFiles", content).Result.Content.ReadAsStringAsync().Result)["data"][0];
                JObject form = (JObject)post(jsmith, "workflow/WorkflowSetting/GetFormJsonByWorkitemID", workitem)["data"];
                // Replaces the first repeat table's rows with one row that holds the uploaded
                // file.
                form["instance"][0]["repeatfields"][0]["rows"] = JArray.Parse("[{\"cols\":[{\"element\":\"file_id\",\"value\":\"" + file.Value<string>("ID") + "\"}]}]");
                form["wfelements"]["selectedtransitionid"] = "000000000000000000000000000000";
                post(jsmith, "workflow/WorkflowSetting/SubmitWorkflow", new JObject { ["wfelements"] = form["wfelements"], ["instance"] = form["instance"], ["commentObject"] = null });

                // The checklist context is the definition, request, work item and file version;
                // the later calls reuse this object, and the reviewer part changes its work item.
                JObject details = new JObject { ["definitionid"] = Def1, ["packageid"] = package, ["workitemid"] = workitem, ["fileversionid"] = file.Value<string>("CurrentVersionID") };
                // Of the user lists in the answer, the one named mychecklist holds the current
                // user's own checklist.
                JToken mine = post(jsmith, "checklist/ChecklistIntegration/GetChecklistJson", details)["data"]["selectuserlist"].First(u => u.Value<string>("name") == "mychecklist")["checklistdata"];
                Assert.Equal(new[] { Barcode, Logo }, ids(mine));
                // Barcode gets decision 1 with a comment, and Logo gets decision 2 with an empty
                // comment; the reviewer check below expects these decisions in this order.
                JArray answers = JArray.Parse("[{\"id\":\"" + Barcode + "\",\"holdcomment\":{\"comment\":\"Scans at grade B\",\"decision\":\"1\"}},{\"id\":\"" + Logo + "\",\"holdcomment\":{\"comment\":\"\",\"decision\":\"2\"}}]");
                Assert.Equal("Saved Successfully", post(jsmith, "checklist/ChecklistIntegration/SaveChecklist", new JObject { ["wfChecklistDetails"] = details, ["checklists"] = answers }).Value<string>("data"));
                // Saving stores answers without committing them. The expected count is one row
                // with commit_status 0 and action_status 1, next to the saved comment read back.
                Assert.Equal("Scans at grade B/1", post(jsmith, "checklist/ChecklistIntegration/GetCurrentUserChecklist", details)["data"][0]["holdcomment"].Value<string>("comment") + "/" + Site.Sql("select count(*) from artwork_checklist where package_id = @p0 and commit_status = 0 and action_status = 1", package));

                form = (JObject)post(jsmith, "workflow/WorkflowSetting/GetFormJsonByWorkitemID", workitem)["data"];
                // Picks the transition by its action name, so no transition id is written into the
                // test.
                form["wfelements"]["selectedtransitionid"] = form["wfelements"]["transitions"].First(t => t.Value<string>("actionname") == "Send for review").Value<string>("transitionid");
                post(jsmith, "workflow/WorkflowSetting/SubmitWorkflow", new JObject { ["wfelements"] = form["wfelements"], ["instance"] = form["instance"], ["commentObject"] = null });
                // Submitting the step commits both answers, so two rows now have commit_status 1.
                Assert.Equal("2", Site.Sql("select count(*) from artwork_checklist where package_id = @p0 and commit_status = 1", package));

                // the reviewer reads the designer's answers
                details["workitemid"] = Site.Sql("select workitem_id from wf_workitem inner join wf_instance on wf_instance.instance_id = wf_workitem.instance_id where package_id = @p0 and workitem_status = 1", package);
                // Once the next step is open, admin sees one user list: the designer, the Design
                // activity, and the decisions 1 and 2 in item order.
                JToken users = post(admin, "checklist/ChecklistIntegration/GetSelectUserList", details)["data"];
                Assert.Equal("John Smith:Design:1,2", string.Join(";", users.Select(u => u.Value<string>("displayname") + ":" + u["data"].Value<string>("activityname") + ":" + string.Join(",", u["checklistdata"].Select(c => c["holdcomment"].Value<string>("decision"))))));
                // The popup comment list gathers comments per item; Barcode has exactly one, from
                // the designer.
                JToken all = post(admin, "checklist/ChecklistIntegration/GetChecklistJson", details)["data"]["popupcommentlist"];
                Assert.Equal("Scans at grade B:John Smith", all.First(c => c.Value<string>("id") == Barcode)["commentlist"].Select(c => c.Value<string>("comment") + ":" + c.Value<string>("username")).Single());
            }
            finally
            {
                // Removes the request, its file history and its checklist rows even when an
                // assertion failed.
                delete(package);
            }
        }

        /// <summary>
        /// Checks which items a user's checklist shows, by the item's collections, by the request's
        /// brand and by the item's status.
        /// </summary>
        [Fact]
        public void J53AnItemAppliesOnlyToTheUsersOfItsCollectionsAndWhileItIsActive()
        {
            string workitem;
            // zenith starts as null, so the finally block deletes it only once it exists.
            string acme = start("Acme", out workitem), zenith = null;
            try
            {
                // No file version is given here, so the checklist is read for the request and the
                // work item alone.
                JObject details = new JObject { ["definitionid"] = Def1, ["packageid"] = acme, ["workitemid"] = workitem, ["fileversionid"] = "" };
                Assert.Equal(new[] { Barcode, Logo }, ids(post(jsmith, "checklist/ChecklistIntegration/GetCurrentUserChecklist", details)["data"]));
                // an answer to one item leaves the other on his list
                post(jsmith, "checklist/ChecklistIntegration/SaveChecklist", new JObject { ["wfChecklistDetails"] = details, ["checklists"] = JArray.Parse("[{\"id\":\"" + Barcode + "\",\"holdcomment\":{\"comment\":\"Scanned\",\"decision\":\"1\"}}]") });
                // Answering Barcode does not remove it, and the list still holds both items.
                Assert.Equal(new[] { Barcode, Logo }, ids(post(jsmith, "checklist/ChecklistIntegration/GetCurrentUserChecklist", details)["data"]));
                // admin is in Europe but not in the brand Acme
                Assert.Equal(new[] { Barcode }, ids(post(admin, "checklist/ChecklistIntegration/GetCurrentUserChecklist", details)["data"]));

                // a master-data collection applies only to a request of its brand
                zenith = start("Zenith", out workitem);
                // Points the same details at the Zenith request and its open work item.
                details["packageid"] = zenith;
                details["workitemid"] = workitem;
                // Logo's collection is bound to the Acme brand, so on a Zenith request only
                // Barcode is left.
                Assert.Equal(new[] { Barcode }, ids(post(jsmith, "checklist/ChecklistIntegration/GetCurrentUserChecklist", details)["data"]));

                // Deactivating Barcode leaves the Zenith request with no item at all.
                post(admin, "checklist/Checklist/ChangeChecklistStatus", typed("ChecklistItem", new { checklistId = Barcode, checklistStatus = "OFF" }));
                Assert.Empty(post(jsmith, "checklist/ChecklistIntegration/GetCurrentUserChecklist", details)["data"]);
            }
            finally
            {
                // Barcode is seeded data that the other tests expect to be active, so it is set
                // back to status 1 directly in the database before the requests are deleted.
                Site.Sql("update artwork_checklistitems set status = 1 where checklistid = @p0", Barcode);
                delete(acme);
                if (zenith != null) delete(zenith);
            }
        }
    }
}
