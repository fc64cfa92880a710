/*
 * Exercises the workflow API on requests of definition DEF…1 that each test starts itself. post
 * sends the JSON envelope to a named controller and action, wf and ext choose the standard or
 * extended workflow controller, and start and submit walk the form JSON the site hands out.
 * Outcomes are read back through items, which joins each request's work items and participants
 * into one string from the database, and through history, which reads the API's history list. Each
 * test removes its requests, delegations or settings in a finally block, or by the API calls it
 * tests.
 */
using System.Linq;
using Fendetec.Artwork;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>
    /// J48 associations, J49 delegation, J50 move settings and J51 forward, pull back, move and terminate, each on a
    /// request of DEF…1 (Start, Design by jsmith, Review by admin) started through J43. Each test deletes what it made.
    /// </summary>
    [Collection("site")]
    public class WorkflowActionTests
    {
        /// <summary>
        /// Plain ids, not JSON-quoted: JObject adds the quotes when it serialises.
        /// </summary>
        private const string Def1 = "DEF000000000000000000000000001";
        private const string Def2 = "DEF000000000000000000000000002";
        /// <summary>
        /// The success status as an int, to compare with the requeststatus field of answers.
        /// </summary>
        private static readonly int Success = (int)status.success;
        /// <summary>
        /// The field initializers run for each test instance, so every test gets fresh sessions for
        /// both users.
        /// </summary>
        private readonly string jsmith = signin("jsmith", "User@1234");
        private readonly string admin = signin("admin", "Admin@123");

        private static string signin(string user, string password)
        {
            // The session id is everything after "kid=" in the sign-in redirect.
            string location = new Browser().SignIn(user, password).Location;
            return location.Substring(location.IndexOf("kid=") + 4);
        }

        private static JObject post(string kid, string controller, string action, JToken data)
        {
            JObject request = new JObject { ["companyid"] = "0001", ["sessionid"] = kid, ["data"] = data };
            // Each call uses a new Browser with no cookies. The session travels only in the
            // sessionid field of the JSON body.
            return JObject.Parse(new Browser().PostJson("api/workflow/" + controller + "/" + action, request.ToString()));
        }

        private static JObject wf(string kid, string action, JToken data) { return post(kid, "WorkflowSetting", action, data); }
        private static JObject ext(string kid, string action, JToken data) { return post(kid, "WorkflowExtendedSetting", action, data); }

        private static string start(string kid, string value)
        {
            // Fetches the definition's start form, fills the first field of the first instance
            // with the given value and picks transition "1". CreateWorkflow then answers with the
            // new package id. The value is the one J48 finds again in the associated request.
            JObject form = (JObject)wf(kid, "GetFormJsonByDefinitionId", Def1)["data"];
            form["instance"][0]["fields"][0]["value"] = value;
            form["wfelements"]["selectedtransitionid"] = "1";
            return wf(kid, "CreateWorkflow", new JObject { ["wfelements"] = form["wfelements"], ["instance"] = form["instance"] })["data"]["wfelements"].Value<string>("packageid");
        }

        private const string Instances = "(select instance_id from wf_instance where package_id = @p0)";

        /// <summary>The request's work items reached: activity:status:iteration:participant=status, in order.</summary>
        private static string items(string package)
        {
            // Work items with status 0 and those of activity id '1' are left out. The rest are
            // ordered by workitem_asd and then instance_no. Each step is
            // activity:status:instance_no:participants, with participants joined by commas, so
            // "Design:2:1:U0002=2 Review:1:1:U0001=1" is two steps.
            return Site.Sql("select group_concat(step, ' ') from (select activity_name || ':' || workitem_status || ':' || instance_no || ':' || (select group_concat(participant_name || '=' || participant_status) from wf_participant where wf_participant.workitem_id = wf_workitem.workitem_id) as step from wf_workitem where workitem_status <> 0 and activity_id <> '1' and instance_id in " + Instances + " order by workitem_asd, instance_no)", package);
        }

        private static string open(string package, string activity)
        {
            // @p1 is the activity name, and only status-1 work items are matched. With several
            // matches the first row is used. With none the result is null.
            return Site.Sql("select workitem_id from wf_workitem where activity_name = @p1 and workitem_status = 1 and instance_id in " + Instances, package, activity);
        }

        private string history(string package)
        {
            // Value<string>("workitem.name") reads a property whose name is literally
            // "workitem.name", not a path. The first history entry is skipped, and an entry with
            // no link name ends in "/", as in "Review/".
            return string.Join(",", wf(admin, "GetWorkflowHistory", new JObject { ["workflowID"] = package, ["definitionID"] = Def1 })["data"]["data"].Skip(1).Select(h => h.Value<string>("workitem.name") + "/" + h.Value<string>("link.name")));
        }

        private JObject submit(string kid, string workitem, string transition = null)
        {
            // The work item's form is reloaded before each submit. Without a transition id the
            // first offered transition is taken, and the form goes back as wfelements and
            // instance.
            JObject form = (JObject)wf(kid, "GetFormJsonByWorkitemID", workitem)["data"];
            form["wfelements"]["selectedtransitionid"] = transition ?? form["wfelements"]["transitions"][0].Value<string>("transitionid");
            return wf(kid, "SubmitWorkflow", new JObject { ["wfelements"] = form["wfelements"], ["instance"] = form["instance"] });
        }

        private static void delete(params string[] packages)
        {
            // Children are deleted before wf_instance, because each earlier statement finds its
            // rows through the Instances subquery, which needs the instance rows. Participant
            // history goes before workitem history for the same reason.
            string[] statements =
            {
                "delete from wf_participant where workitem_id in (select workitem_id from wf_workitem where instance_id in " + Instances + ")",
                "delete from wf_participant_history where workitem_history_id in (select workitem_history_id from wf_workitem_history where instance_id in " + Instances + ")",
                "delete from wf_workitem_history where instance_id in " + Instances,
                "delete from wf_transition where instance_id in " + Instances,
                "delete from wf_currenttransition where instance_id in " + Instances,
                "delete from wf_workitem where instance_id in " + Instances,
                "delete from wf_file_history where package_id = @p0",
                "delete from wf_instance where package_id = @p0",
                "delete from wf_package where package_id = @p0"
            };
            // Blank ids are skipped, so a test can pass an id it never filled.
            foreach (string package in packages.Where(p => p != ""))
            {
                foreach (string statement in statements)
                {
                    Site.Sql(statement, package);
                }
            }
        }

        [Fact]
        public void J48AnAssociationStartsTheOtherDefinitionsRequestWithTheMappedValuesOrReopensAnActivity()
        {
            string package = start(jsmith, "Carton 300 g");
            // Stays "" until the associated request is found, so the finally block's delete skips
            // it when the association fails first.
            string associated = "";
            try
            {
                // The association answers with the source request's own package id.
                Assert.Equal(package, wf(admin, "AssociateWorkflow", new JObject { ["workflowID"] = package, ["associateID"] = "ASC000000000000000000000001201" })["data"]["wfelements"].Value<string>("packageid"));
                // The associated request is the DEF…2 package whose change-request summary equals
                // the value the source request was started with, which shows the mapped value was
                // carried over.
                associated = Site.Sql("select wf_package.package_id from wf_package inner join wf_formdatalink on wf_formdatalink.item_id = wf_package.package_id inner join form_data_master on form_data_master.master_id = wf_formdatalink.master_id inner join f_changerequest_v1 on f_changerequest_v1.form_data_id = form_data_master.form_data_id where wf_package.definition_id = @p0 and f_changerequest_v1.summary = @p1", Def2, "Carton 300 g");
                Assert.NotEqual("", associated);
                // The associated request opens at Assess for two participants, both with status 1.
                Assert.Equal("Assess:1:1:U0001=1,U0002=1", items(associated));

                // the association with DEF…1's own Design opens it again once it is done
                submit(jsmith, open(package, "Design"));
                // The source's Design step is done and Review is open, and this association adds
                // Design as instance 2 while Review stays open.
                Assert.Equal(Success, wf(admin, "AssociateWorkflow", new JObject { ["workflowID"] = package, ["associateID"] = "ASC000000000000000000000001202" }).Value<int>("requeststatus"));
                Assert.Equal("Design:2:1:U0002=2 Review:1:1:U0001=1 Design:1:2:U0002=1", items(package));
            }
            finally
            {
                delete(package, associated);
            }
        }

        [Fact]
        public void J49ADelegationIsSavedEditedReadAndDeleted()
        {
            JObject item = new JObject { ["delegateFromUser"] = "U0002", ["delegateToUser"] = "U0001", ["delegateFromDate"] = "12/20/2030", ["delegateToDate"] = "12/24/2030", ["selectedDefinition"] = Def1, ["activeStatus"] = "on" };
            Assert.Contains("U0003", wf(jsmith, "GetDelegateDefaultData", null)["data"]["allUsers"].Select(u => u.Value<string>("elementID")));
            // SaveDelegateItem answers 0 in data and no id, so the schedule id is read from the
            // database.
            Assert.Equal(0, wf(jsmith, "SaveDelegateItem", new JObject { ["type"] = "Fendetec.Version5.workflow.DelegateItem", ["data"] = item }).Value<int>("data"));
            string id = Site.Sql("select schedule_id from wf_user_schedule where user_kid = 'U0002' and item_id = @p0", Def1);
            item["delegateID"] = id;
            item["delegateToUser"] = "U0003";
            item["delegateToDate"] = "12/28/2030";
            Assert.Equal(0, wf(jsmith, "EditDelegateItem", new JObject { ["type"] = "Fendetec.Version5.workflow.DelegateItem", ["data"] = item }).Value<int>("data"));
            JToken read = wf(jsmith, "GetDelegateItem", id)["data"];
            Assert.Equal("U0003/28-Dec-2030/on", read.Value<string>("delegateToUser") + "/" + read.Value<string>("delegateToDate") + "/" + read.Value<string>("activeStatus"));
            Assert.Equal(0, wf(jsmith, "DeleteDelegateItem", id).Value<int>("data"));
            // Both schedule tables end empty, so the delete removes the allot rows as well. This
            // also needs no other delegation to exist.
            Assert.Equal("0/0", Site.Sql("select count(*) from wf_user_schedule") + "/" + Site.Sql("select count(*) from wf_user_schedule_allot"));
        }

        [Fact]
        public void J49WithAnActiveDelegationTheNextStepOpensForTheDelegateAndNotTheDelegator()
        {
            // From and to are both today, so the delegation is active while the request starts.
            string today = System.DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            JObject item = new JObject { ["delegateFromUser"] = "U0002", ["delegateToUser"] = "U0001", ["delegateFromDate"] = today, ["delegateToDate"] = today, ["selectedDefinition"] = Def1, ["activeStatus"] = "on" };
            Assert.Equal(0, wf(jsmith, "SaveDelegateItem", new JObject { ["type"] = "Fendetec.Version5.workflow.DelegateItem", ["data"] = item }).Value<int>("data"));
            string package = start(jsmith, "Folder");
            try
            {
                // Design opens only for U0001, the delegate. U0002 gets no participant row.
                Assert.Equal("Design:1:1:U0001=1", items(package));
            }
            finally
            {
                delete(package);
                // No API delete is called here, so the rows are removed directly. Allot rows go
                // first, because they are found through wf_user_schedule.
                Site.Sql("delete from wf_user_schedule_allot where schedule_id in (select schedule_id from wf_user_schedule where user_kid = 'U0002')");
                Site.Sql("delete from wf_user_schedule where user_kid = 'U0002'");
            }
        }

        [Fact]
        public void J50AMoveSettingIsSavedUpdatedDeactivatedAndRemoved()
        {
            JObject move = new JObject { ["applicationId"] = "APP000000000000000000000000002", ["definitionId"] = Def2, ["activityList"] = new JArray("ACT000000000000000000000001101"), ["activeStatus"] = true, ["actionType"] = "SAVE" };
            Assert.Contains("Assess", wf(admin, "MoveSettings", null)["data"]["definitionList"].SelectMany(d => d["activitylist"]).Select(a => a.Value<string>("activityName")));
            Assert.Equal(Success, wf(admin, "SaveMoveSettings", move).Value<int>("requeststatus"));
            // Saving the same setting a second time is refused with error code 63.
            Assert.Equal(63, wf(admin, "SaveMoveSettings", move).Value<int>("errorcode"));
            move["moveId"] = Site.Sql("select move_id from wf_move_config where process_id = @p0", Def2);
            move["actionType"] = "UPDATE";
            move["applicationId"] = "APP000000000000000000000000001";
            Assert.Equal(Success, wf(admin, "SaveMoveSettings", move).Value<int>("requeststatus"));
            string id = Site.Sql("select move_id from wf_move_config where process_id = @p0 and appl_id = 'APP000000000000000000000000001'", Def2);
            Assert.NotEqual("", id);
            Assert.Equal(Success, wf(admin, "UpdateMoveStatus", new JObject { ["moveId"] = id, ["activeStatus"] = false }).Value<int>("requeststatus"));
            // Deactivating keeps the row and sets active to 0.
            Assert.Equal("0", Site.Sql("select active from wf_move_config where move_id = @p0", id));
            Assert.Equal(Success, wf(admin, "RemoveMoveSettings", id).Value<int>("requeststatus"));
            // Removal deletes the config row and its move items.
            Assert.Equal("0/0", Site.Sql("select count(*) from wf_move_config where move_id = @p0", id) + "/" + Site.Sql("select count(*) from wf_move_items where move_id = @p0", id));
        }

        [Fact]
        public void J51ARequestIsForwardedPulledBackMovedAndTerminated()
        {
            string package = start(jsmith, "Sleeve");
            try
            {
                // Submitting Design opens Review for U0001.
                submit(jsmith, open(package, "Design"));
                Assert.Equal(0, ext(admin, "ForwardWorkflow", new JObject { ["participantList"] = "U0003", ["packageID"] = package, ["participantXml"] = "<items><item type=\"u\" value=\"U0003\"/></items>" }).Value<int>("data"));
                // After the forward, U0001's participant status becomes 3 and U0003 is added with
                // 1 on the same Review item.
                Assert.Equal("Design:2:1:U0002=2 Review:1:1:U0001=3,U0003=1", items(package));
                Assert.Equal("Design/Send for review,Review/Forwarded to U0003,Review/", history(package));

                // The participant who left the last step gets that step's work item id, which
                // PullbackWorkflow takes.
                string design = ext(jsmith, "CheckPullbackRights", package).Value<string>("data");
                Assert.Equal(0, ext(jsmith, "PullbackWorkflow", new JObject { ["packageId"] = package, ["workitemId"] = design }).Value<int>("data"));
                // Pulling back gives Review status 9 and both its participants 3, and opens Design
                // again as instance 2.
                Assert.Equal("Design:2:1:U0002=2 Review:9:1:U0001=3,U0003=3 Design:1:2:U0002=1", items(package));
                Assert.EndsWith("Review/Pulled back,Design/", history(package));

                Assert.Equal("Design,Review", string.Join(",", ext(admin, "GetActivityList", new JObject { ["packageId"] = package, ["applicationId"] = "APP000000000000000000000000001" })["data"].Select(a => a.Value<string>("activityName"))));
                // Moving to the second activity gives the open Design status 9 and opens Review as
                // instance 2.
                Assert.Equal(0, ext(admin, "MoveWorkflow", new JObject { ["packageId"] = package, ["activityId"] = "ACT000000000000000000000000002" }).Value<int>("data"));
                Assert.EndsWith("Design:9:2:U0002=3 Review:1:2:U0001=1", items(package));
                Assert.EndsWith("Design/Moved to Review,Review/", history(package));

                // Terminating gives the open Review status 9 and the package status 3.
                Assert.Equal(0, ext(admin, "TerminateWorkflow", package).Value<int>("data"));
                Assert.EndsWith("Review:9:2:U0001=3", items(package));
                Assert.EndsWith("Review/Terminated", history(package));
                Assert.Equal("3", Site.Sql("select package_status from wf_package where package_id = @p0", package));
            }
            finally
            {
                delete(package);
            }
        }

        [Fact]
        public void PullBackIsOnlyForTheParticipantOfTheStepLeftLastAndATerminatedRequestTakesNoSubmit()
        {
            string package = start(jsmith, "Pouch");
            try
            {
                string design = open(package, "Design");
                submit(jsmith, design);
                // Only the participant of the step left last has pull-back rights. Anyone else
                // gets "".
                Assert.Equal("", ext(admin, "CheckPullbackRights", package).Value<string>("data"));
                Assert.Equal(design, ext(jsmith, "CheckPullbackRights", package).Value<string>("data"));

                string review = open(package, "Review");
                // The participant of the open step cannot pull it back. The answer is 904001 and
                // Review stays open.
                Assert.Equal(904001, ext(admin, "PullbackWorkflow", new JObject { ["packageId"] = package, ["workitemId"] = review }).Value<int>("data"));
                Assert.Equal(review, open(package, "Review"));

                // The form is loaded while the request is still open, so the submit after
                // termination posts a form that was valid before.
                JObject form = (JObject)wf(admin, "GetFormJsonByWorkitemID", review)["data"];
                form["wfelements"]["selectedtransitionid"] = form["wfelements"]["transitions"][0]["transitionid"];
                Assert.Equal(0, ext(admin, "TerminateWorkflow", package).Value<int>("data"));
                // After termination no one has pull-back rights, not even the step's submitter.
                Assert.Equal("", ext(jsmith, "CheckPullbackRights", package).Value<string>("data"));
                string before = items(package);
                // The submit is refused, and the work items and the package status 3 are
                // unchanged.
                Assert.NotEqual(Success, wf(admin, "SubmitWorkflow", new JObject { ["wfelements"] = form["wfelements"], ["instance"] = form["instance"] }).Value<int>("requeststatus"));
                Assert.Equal(before, items(package));
                Assert.Equal("3", Site.Sql("select package_status from wf_package where package_id = @p0", package));
            }
            finally
            {
                delete(package);
            }
        }
    }
}
