/*
 * Signs in once for each test instance and posts JSON to the report API, which answers each report
 * as an xAxis of labels and a yAxis of counts. The tests check those series against the seeded
 * rows. One test adds dated packages of its own and deletes them again in a finally block, so the
 * shared database is left as seeded. Another test sends a blank session, an unknown session, an
 * empty payload and a forged column description, and checks the failure status each one gets.
 */
using System;
using System.Globalization;
using System.Linq;
using Fendetec.Artwork;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>J15 reports, over the rows db/seed.sql gives application APP…1 and definition DEF…1.</summary>
    [Collection("site")]
    public class ReportTests
    {
        /// <summary>
        /// The ids keep their JSON quotes, so post can splice them into the envelope as the data
        /// value without further encoding.
        /// </summary>
        private const string App = "\"APP000000000000000000000000001\"";
        private const string Def1 = "\"DEF000000000000000000000000001\"";
        private const string Def2 = "\"DEF000000000000000000000000002\"";
        /// <summary>
        /// xUnit builds a new instance for every test, so each test signs in afresh and gets its
        /// own session.
        /// </summary>
        private readonly Browser browser = new Browser().SignIn("jsmith", "User@1234");
        private readonly string session;

        public ReportTests()
        {
            session = browser.Location.Substring(browser.Location.IndexOf("kid=") + 4);
        }

        /// <summary>
        /// Wraps data in the envelope every report action expects: company id, session id and data.
        /// When kid is null the instance's own session is used, so the refusal test can pass a
        /// blank or unknown id instead.
        /// </summary>
        private JObject post(string action, string data, string kid = null)
        {
            kid = kid ?? session;
            return JObject.Parse(browser.PostJson("api/reports/Report/" + action, "{\"companyid\":\"0001\",\"sessionid\":\"" + kid + "\",\"data\":" + data + "}"));
        }

        /// <summary>The count of a month series (xAxis "MMM yyyy") for the month <paramref name="months"/> from now.</summary>
        private static int month(JObject answer, int months)
        {
            // Finds the label for now plus the given months, formatted as "MMM yyyy" in the
            // invariant culture, and reads the count at the same position of yAxis. For months =
            // -1 this is the label of the previous calendar month.
            int index = answer["data"]["xAxis"].Values<string>().ToList().IndexOf(DateTime.Now.AddMonths(months).ToString("MMM yyyy", CultureInfo.InvariantCulture));
            return answer["data"]["yAxis"][index].Value<int>();
        }

        private static string pairs(JObject answer)
        {
            // Pairs labels with counts in order, giving for example "Asia=2,Europe=3" for two
            // labels and two counts.
            return string.Join(",", answer["data"]["xAxis"].Values<string>().Zip(answer["data"]["yAxis"].Values<int>(), (x, y) => x + "=" + y));
        }

        [Fact]
        public void ReportsAnswerTheSeededSeries()
        {
            // 7 files: 2 a month ago (and 1 in the bin), 1 two months ago (and 1 of a system asset), 2 four months ago
            JObject files = post("GetFilesInDMSRepository", App);
            // The yAxis sum of 5 is the 2 + 1 + 2 counted above: the file in the bin and the
            // system asset's file are not in the series.
            Assert.Equal(new[] { 2, 1, 2, 5 }, new[] { month(files, -1), month(files, -2), month(files, -4), files["data"]["yAxis"].Values<int>().Sum() });
            // The second entry of the metadata collection list is passed back unchanged as
            // attributeDetails, so the count follows whatever column the site itself offers.
            Assert.Equal("Asia=2,Europe=3", pairs(post("GetFilesCountByCollection", "{\"applicationId\":" + App + ",\"attributeDetails\":" + post("GetAllMetadataCollection", App)["data"][1] + "}")));
            Assert.Equal("Artwork approval,Change request", string.Join(",", post("GetAlldefinition", App)["data"].Select(d => d["text"])));

            // DEF…1: 6 requests, 3 a month ago, 2 two months ago, 1 three months ago; 2 in progress, 4 completed
            JObject requests = post("GetTotalRequestInDefinition", Def1);
            Assert.Equal(new[] { 3, 2, 1 }, new[] { month(requests, -1), month(requests, -2), month(requests, -3) });
            // The percentages are cut off, not rounded: 2 of 6 is 33.3, which gives 33, and 4 of 6
            // is 66.7, which gives 66.
            Assert.Equal("1:2:33,2:4:66", string.Join(",", post("GetRequestByStatusInDefinition", Def1)["data"].Select(s => s["statusId"] + ":" + s["packageCount"] + ":" + s["packagePercentage"])));
            Assert.Equal("2 - 2=1,4 - 4=1,10 - 10=2", pairs(post("GetTATByDefinition", Def1)));
            // the averages: (2 + 4 + 10 + 10) / 4 days; Design's iterations 1 (6 requests), 2 (2) and 3 (1) give 13 / 9
            Assert.Equal(6, post("GetTATByDefinition", Def1)["data"].Value<int>("averageCount"));
            // 13 / 9 is about 1.44, answered as 1.
            Assert.Equal(1, post("GetIterationByActivity", "{\"activityId\":\"ACT000000000000000000000000001\",\"definitionId\":" + Def1 + "}")["data"].Value<int>("averageCount"));
            Assert.Equal("Design=360,Review=30", pairs(post("GetAverageTimePerActivityByDefinition", Def1)));
            JObject rejects = post("GetArtworkRejectReason", Def1);
            Assert.Equal("Wrong colour:2,Missing barcode:1", string.Join(",", rejects["data"]["itemList"].Select(r => r["text"] + ":" + r["oid"])));
            Assert.Equal("6:4", rejects["data"]["reportDetails"]["packageCount"] + ":" + rejects["data"]["reportDetails"]["packagePercentage"]);
        }

        [Fact]
        public void MonthSeriesCountsTheLastTwelveMonthsWhileTheStatusSplitCountsAll()
        {
            // DEF…2 has one request in progress from a month ago; add two completed five months ago and one older than a year
            int[][] rows = { new[] { 2, -5 }, new[] { 2, -5 }, new[] { 3, -13 } };
            for (int i = 0; i < rows.Length; i++)
            {
                Site.Sql("insert into wf_package (package_id, definition_id, tenant_id, package_status, package_createddate) values (@p0, 'DEF000000000000000000000000002', 'T0001', @p1, dateadd(month, @p2, getdate()))", "PKGTEST" + i, rows[i][0], rows[i][1]);
            }
            try
            {
                JObject requests = post("GetTotalRequestInDefinition", Def2);
                // The -13 month row falls outside the twelve months of the series, so the sum is 1
                // + 2 = 3 and not 4.
                Assert.Equal(new[] { 1, 2, 3 }, new[] { month(requests, -1), month(requests, -5), requests["data"]["yAxis"].Values<int>().Sum() });
                // The status split counts all four packages, the one older than a year included.
                // One of four is 25, two of four is 50.
                Assert.Equal("1:1:25,2:2:50,3:1:25", string.Join(",", post("GetRequestByStatusInDefinition", Def2)["data"].Select(s => s["statusId"] + ":" + s["packageCount"] + ":" + s["packagePercentage"])));
            }
            finally
            {
                // The delete runs even when an assertion fails, because every test in the
                // collection shares this database.
                Site.Sql("delete from wf_package where package_id like 'PKGTEST%'");
            }
        }

        [Fact]
        public void ReportsRefuseAMissingSessionAnEmptyPayloadAndAColumnThatIsNoCollection()
        {
            // A blank session id and an unknown one are refused the same way, with the
            // invalid-session status and message.
            foreach (string kid in new[] { "", "NOSUCHSESSION" })
            {
                JObject answer = post("GetTotalRequestInDefinition", Def1, kid);
                Assert.Equal((int)status.invalidsession, answer["requeststatus"].Value<int>());
                Assert.Equal("DMS.SESSIONDB_INVALID", answer["errormessage"].Value<string>());
            }
            // An empty string as the application id answers with error code 10101.
            Assert.Equal(10101, post("GetFilesInDMSRepository", "\"\"")["errorcode"].Value<int>());

            // The attributeDetails name a real column of a form table that is not a metadata
            // collection. The site answers fail with null data instead of counting by it.
            JObject forged = post("GetFilesCountByCollection", "{\"applicationId\":" + App + ",\"attributeDetails\":{\"attributeId\":\"ATT000000000000000000000000001\",\"elementId\":\"assetversionname\",\"tableName\":\"f_v5appform_v1\",\"columnName\":\"f_v5appform_v1.assetversionname\"}}");
            Assert.Equal((int)status.fail, forged["requeststatus"].Value<int>());
            Assert.Equal(JTokenType.Null, forged["data"].Type);
        }
    }
}
