/*
 * End-to-end tests that drive the workflow web API over HTTP and check the results both in its
 * JSON replies and directly in the database through Site.Sql. Each instance signs in two users
 * when it is built and keeps their session ids. A test usually calls start to create a package,
 * workitem to find the caller's pending item, form to load that item, and submit to move it on.
 * Rows are then checked with packagestatus, and delete removes everything in a finally block, so a
 * failed assertion still cleans up. The multipart helper covers the file endpoints, which take
 * form data rather than a JSON envelope.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Fendetec.Artwork;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>
    /// J43 start and submit a request, J44 comments, J45 history, J46 package files, J47 e-signature, over the seeded
    /// definitions DEF…1 (Start, Design by jsmith, Review by admin with an e-signature, then the end) and DEF…2
    /// (Start, then Assess by admin and jsmith in parallel). Each test deletes the requests it made, which the
    /// dashboard's and reports' counts leave out.
    /// </summary>
    [Collection("site")]
    public class WorkflowTests
    {
        private const string Def1 = "DEF000000000000000000000000001";
        private const string Def2 = "DEF000000000000000000000000002";
        /// <summary>
        /// Passed straight through as selectedtransitionid instead of being looked up by action
        /// name, so the form is saved without leaving the step. J46 relies on this: after a Save
        /// submit, the same user still has the work item.
        /// </summary>
        private const string Save = "000000000000000000000000000000";
        /// <summary>
        /// Cast once so it can be compared with the integer requeststatus read from each reply.
        /// </summary>
        private static readonly int Success = (int)status.success;

        private static string signin(string user, string password)
        {
            // The session id comes from the redirect Location of the sign-in, not from the
            // response body.
            string location = new Browser().SignIn(user, password).Location;
            // Returns all the text after the first "kid=". For example, "home?kid=ABC" gives
            // "ABC".
            return location.Substring(location.IndexOf("kid=") + 4);
        }

        /// <summary>
        /// Field initializers run on every instance, and xUnit builds a new instance for each fact,
        /// so each test signs both users in afresh.
        /// </summary>
        private readonly string jsmith = signin("jsmith", "User@1234");
        private readonly string admin = signin("admin", "Admin@123");

        private static JObject post(string kid, string action, JToken data)
        {
            // Every JSON call to WorkflowSetting uses this envelope; the action's own payload goes
            // under "data", which may be a plain string id, an object or an array.
            JObject request = new JObject { ["companyid"] = "0001", ["sessionid"] = kid, ["data"] = data };
            return JObject.Parse(new Browser().PostJson("api/workflow/WorkflowSetting/" + action, request.ToString()));
        }

        /// <summary>Starts a request of the definition with its start form's first field set; gives its id.</summary>
        private static string start(string kid, string definition, string value)
        {
            // The start form reply carries both the form values ("instance") and the engine's
            // state ("wfelements"); both are sent back unchanged apart from the edits below.
            JObject form = (JObject)post(kid, "GetFormJsonByDefinitionId", definition)["data"];
            form["instance"][0]["fields"][0]["value"] = value;
            // The start form's transition id is fixed at "1" here rather than looked up by action
            // name as submit does.
            form["wfelements"]["selectedtransitionid"] = "1";
            JObject created = post(kid, "CreateWorkflow", new JObject { ["wfelements"] = form["wfelements"], ["instance"] = form["instance"], ["commentObject"] = null });
            Assert.Equal(Success, created.Value<int>("requeststatus"));
            // The new package id is read from the CreateWorkflow reply, after the status check has
            // passed.
            return created["data"]["wfelements"].Value<string>("packageid");
        }

        /// <summary>The user's work item of the request, as his "My tasks" lists it (null when there is none).</summary>
        private static string workitem(string kid, string package)
        {
            // This endpoint takes a url-encoded field named "data" holding the whole JSON
            // envelope. It reads the user's task view with a page of 100 rows, so a package beyond
            // the first 100 rows would not be found.
            FormUrlEncodedContent form = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("data", "{\"companyid\":\"0001\",\"sessionid\":\"" + kid + "\",\"data\":{\"viewId\":\"VIW000000000000000000000000001\",\"datatableParam\":{\"start\":0,\"length\":100}}}") });
            JToken rows = JObject.Parse(new HttpClient().PostAsync(Site.BaseUrl + "api/admin/adminSetting/GetViewJson", form).Result.Content.ReadAsStringAsync().Result)["data"]["data"];
            // FirstOrDefault yields null both when the user has no item on the package and when
            // the item has already been submitted, which the tests use to assert that a step has
            // moved on.
            return rows.Where(r => r.Value<string>("package_id") == package).Select(r => r.Value<string>("workitem_id")).FirstOrDefault();
        }

        private static JObject form(string kid, string workitemid)
        {
            // Returns only the "data" part, which has the same instance/wfelements shape that
            // submit expects.
            return (JObject)post(kid, "GetFormJsonByWorkitemID", workitemid)["data"];
        }

        /// <summary>Submits a work item's form with the transition of that name (or Save) and the comment, if any.</summary>
        private static JObject submit(string kid, JObject form, string transition, string comment = null)
        {
            // First throws when no transition has that action name, so a wrong name fails the test
            // with an exception rather than an assertion. The form is changed in place, so reusing
            // it for a second submit keeps the chosen id.
            form["wfelements"]["selectedtransitionid"] = transition == Save ? Save : form["wfelements"]["transitions"].First(t => t.Value<string>("actionname") == transition).Value<string>("transitionid");
            // Same shape as the comment J44 sends to AddComments: objectType "9", the package as
            // parent and the work item as the object.
            JToken comments = comment == null ? null : new JObject { ["objectType"] = "9", ["pObjectId"] = form["wfelements"]["packageid"], ["objectId"] = form["wfelements"]["workitemid"], ["commentList"] = new JArray(new JObject { ["comments"] = comment }) };
            return post(kid, "SubmitWorkflow", new JObject { ["wfelements"] = form["wfelements"], ["instance"] = form["instance"], ["commentObject"] = comments });
        }

        private static string packagestatus(string package)
        {
            // Reads the raw status column, which the tests compare as a string.
            return Site.Sql("select package_status from wf_package where package_id = @p0", package);
        }

        private static JObject multipart(string action, string kid, params Tuple<string, string>[] fields)
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            // Session and company go as separate form parts here, not inside a JSON envelope as in
            // post.
            content.Add(new StringContent(kid), "sessionid");
            content.Add(new StringContent("0001"), "companyid");
            foreach (Tuple<string, string> field in fields)
            {
                content.Add(new StringContent(field.Item2), field.Item1);
            }
            // A new Guid makes the content of each uploaded PDF different, so an update sends
            // bytes that differ from the first upload.
            content.Add(new ByteArrayContent(Encoding.ASCII.GetBytes("%PDF-1.4\n% " + Guid.NewGuid() + "\n%%EOF\n")), "file", "j46-artwork.pdf");
            using (HttpClient client = new HttpClient())
            {
                return JObject.Parse(client.PostAsync(Site.BaseUrl + "api/workflow/WorkflowSetting/" + action, content).Result.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>Deletes the requests with all the engine wrote for them.</summary>
        private static void delete(params string[] packages)
        {
            // One subquery text is reused in several statements, and every @p0 is bound to the
            // same package id.
            string instances = "(select instance_id from wf_instance where package_id = @p0)";
            // Order matters. Rows found through subqueries on wf_workitem, wf_workitem_history and
            // commentattributes are deleted before those tables, and all instance-keyed rows go
            // before wf_instance. If the order changed, the subqueries would match nothing and
            // leave rows behind.
            string[] statements =
            {
                "delete from wf_participant where workitem_id in (select workitem_id from wf_workitem where instance_id in " + instances + ")",
                "delete from wf_participant_history where workitem_history_id in (select workitem_history_id from wf_workitem_history where instance_id in " + instances + ")",
                "delete from wf_workitem_history where instance_id in " + instances,
                "delete from wf_transition where instance_id in " + instances,
                "delete from wf_workitem where instance_id in " + instances,
                "delete from comments where commentid in (select objectid from commentattributes where relatedparentobjectid = @p0)",
                "delete from commentattributes where relatedparentobjectid = @p0",
                "delete from artwork_elogin_attempts where package_id = @p0",
                "delete from wf_file_history where package_id = @p0",
                "delete from wf_instance where package_id = @p0",
                "delete from wf_package where package_id = @p0"
            };
            // Null ids are skipped, so delete(null) does nothing.
            foreach (string package in packages.Where(p => p != null))
            {
                foreach (string statement in statements)
                {
                    Site.Sql(statement, package);
                }
            }
        }

        [Fact]
        public void J43ARequestGoesFromItsStartFormThroughItsParticipantsToItsEnd()
        {
            string package = start(jsmith, Def1, "Carton 250 g");
            try
            {
                JObject design = form(jsmith, workitem(jsmith, package));
                // Single also asserts that the Design step offers exactly one transition.
                Assert.Equal("Send for review", design["wfelements"]["transitions"].Single().Value<string>("actionname"));
                design["instance"][0]["fields"][1]["value"] = "Acme";
                Assert.Equal(Success, submit(jsmith, design, "Send for review").Value<int>("requeststatus"));
                // Once submitted, the design item is no longer in the jsmith user's tasks.
                Assert.Null(workitem(jsmith, package));

                // Review asks for the reviewer's e-signature and keeps the title as it was
                JObject review = form(admin, workitem(admin, package));
                // This edit is sent with both Approve submits. The read-back below still shows the
                // start title, so the change is not stored.
                review["instance"][0]["fields"][0]["value"] = "Changed by the reviewer";
                // The first Approve is refused with 904010 because no signature has been given
                // yet; the same form then succeeds after AuthenticateBeforeSubmit.
                Assert.Equal(904010, submit(admin, review, "Approve").Value<int>("errorcode"));
                // The signing user's own password is sent along with the work item's wfelements,
                // which identify the step being signed.
                JObject signature = new JObject { ["packageDetails"] = review["wfelements"], ["password"] = "Admin@123", ["comment"] = "Artwork approved", ["reason"] = "Approval" };
                Assert.True(post(admin, "AuthenticateBeforeSubmit", signature)["data"].Value<bool>("isValid"));
                Assert.Equal(Success, submit(admin, review, "Approve").Value<int>("requeststatus"));
                // The status moves to "2" after the last step; AParallelActivity and the
                // missing-id test expect "1" while a step is still open.
                Assert.Equal("2", packagestatus(package));

                JToken fields = post(admin, "GetFormJsonByWorkflowID", package)["data"]["instance"][0]["fields"];
                // Field 0 keeps the start value and field 1 keeps the design value, so the
                // reviewer's edit was dropped.
                Assert.Equal("Carton 250 g/Acme", fields[0].Value<string>("value") + "/" + fields[1].Value<string>("value"));
                // This endpoint sits under api/form/Form and takes workflowID and formInstance, so
                // the envelope is built here instead of through post.
                JObject edit = new JObject { ["companyid"] = "0001", ["sessionid"] = admin, ["data"] = new JObject { ["workflowID"] = package, ["formInstance"] = post(admin, "GetFormJsonByWorkflowID", package)["data"]["instance"] } };
                edit["data"]["formInstance"][0]["fields"][1]["value"] = "Zenith";
                Assert.Equal(Success, JObject.Parse(new Browser().PostJson("api/form/Form/EditWorkflowFormData", edit.ToString())).Value<int>("requeststatus"));
                // The stored brand is reached from the package through wf_formdatalink and
                // form_data_master into the form's own table.
                Assert.Equal("Zenith", Site.Sql("select brand from f_artworkrequest_v1 inner join form_data_master on form_data_master.form_data_id = f_artworkrequest_v1.form_data_id inner join wf_formdatalink on wf_formdatalink.master_id = form_data_master.master_id where wf_formdatalink.item_id = @p0", package));

                JObject users = post(jsmith, "GetDataSetById", JArray.Parse("[{\"id\":\"USERLOOKUP\",\"type\":\"userlookup\",\"text\":\"user_lastname\",\"value\":\"user_kid\"}]"));
                // Each lookup entry is joined as "attribute=value", where the attribute is the
                // user's display text and the value is the user_kid.
                Assert.Contains("John Smith=U0002", users["data"]["Values"][0]["dataList"].Select(a => a.Value<string>("attribute") + "=" + a.Value<string>("value")));
            }
            finally
            {
                delete(package);
            }
        }

        [Fact]
        public void J44ACommentAddedToARequestIsReadBack()
        {
            string package = start(jsmith, Def1, "Leaflet");
            try
            {
                // A comment can be added by the object id of the current work item while the step
                // is still open.
                JObject comment = new JObject { ["objectType"] = "9", ["pObjectId"] = package, ["objectId"] = workitem(jsmith, package), ["commentList"] = new JArray(new JObject { ["comments"] = "Please check the barcode" }) };
                Assert.Equal("Comment Added Successfully", post(jsmith, "AddComments", comment).Value<string>("errormessage"));

                // Reading by the package with isParentObject true finds the comment, even though
                // it was added against a work item and read by a different user.
                JToken comments = post(admin, "GetComments", new JObject { ["pObjectId"] = package, ["isParentObject"] = true, ["objectType"] = "9" })["data"]["commentList"];
                // Joining all entries also asserts that there is exactly one comment.
                Assert.Equal("Please check the barcode:John Smith", string.Join(",", comments.Select(c => c.Value<string>("comments") + ":" + c.Value<string>("userName"))));
            }
            finally
            {
                delete(package);
            }
        }

        [Fact]
        public void J45TheHistoryListsEachStepWithItsParticipantAndTransition()
        {
            string package = start(jsmith, Def1, "Label");
            try
            {
                submit(jsmith, form(jsmith, workitem(jsmith, package)), "Send for review");
                JObject request = new JObject { ["workflowID"] = package, ["definitionID"] = Def1 };

                JToken history = post(admin, "GetWorkflowHistory", request)["data"]["data"];
                // The pending Review row has an empty transition name and appears even though it
                // has not been acted on.
                Assert.Equal("Start/Submit/John Smith,Design/Send for review/John Smith,Review//Administrator", string.Join(",", history.Select(h => h.Value<string>("workitem.name") + "/" + h.Value<string>("link.name") + "/" + h.Value<string>("participant.fullname"))));
                JToken steps = post(admin, "GetWorkflowHistoryWithFiles", request)["data"];
                Assert.Equal("Start:Submit,Design:Send for review,Review:", string.Join(",", steps.Select(s => s.Value<string>("activityName") + ":" + s.Value<string>("transitionName"))));
                // The third step is still open, and its end date is reported as "--".
                Assert.Equal("--", steps[2].Value<string>("endDate"));
            }
            finally
            {
                delete(package);
            }
        }

        [Fact]
        public void J46AFileAttachedToARequestIsUpdatedAndListed()
        {
            string package = start(jsmith, Def1, "Box");
            try
            {
                string metadata = "{\"assetDetails\":{\"applicationId\":\"APP000000000000000000000000002\",\"assetId\":\"AST000000000000000000000000003\",\"assetName\":\"Carton\",\"assetVersionId\":\"ASV000000000000000000000000003\"},\"instance\":[{\"fields\":[{\"element\":\"brand\",\"value\":\"Acme\"}],\"repeatfields\":[]}]}";
                // Uploading is separate from the package; the file is tied to the request only
                // after its id is put in the form's repeat field and saved.
                JObject uploaded = multipart("UploadFiles", jsmith, Tuple.Create("data", "Fendetec"), Tuple.Create("metadata", metadata));
                Assert.Equal(Success, uploaded.Value<int>("requeststatus"));
                string file = uploaded["data"][0].Value<string>("ID");

                JObject design = form(jsmith, workitem(jsmith, package));
                design["instance"][0]["repeatfields"][0]["rows"] = JArray.Parse("[{\"cols\":[{\"element\":\"file_id\",\"value\":\"" + file + "\"}]}]");
                // Save keeps the step open, so UpdateFiles and the later Send for review still
                // find the same work item.
                Assert.Equal(Success, submit(jsmith, design, Save).Value<int>("requeststatus"));
                JObject updated = multipart("UpdateFiles", jsmith, Tuple.Create("data", file), Tuple.Create("ispublish", "true"));
                // Uploading gives version 1 and the publishing update gives version 2.
                Assert.Equal("2", updated["data"].Value<string>("CurrentVersionNo"));

                JToken files = post(jsmith, "GetFilesInPackage", package)["data"];
                Assert.Equal(file + ":2", string.Join(",", files.Select(f => f.Value<string>("ID") + ":" + f.Value<string>("CurrentVersionNo"))));
                submit(jsmith, form(jsmith, workitem(jsmith, package)), "Send for review");
                JToken steps = post(jsmith, "GetWorkflowHistoryWithFiles", new JObject { ["workflowID"] = package, ["definitionID"] = Def1 })["data"];
                // steps[1] is the Design step, whose file list holds both actions, one for each
                // version.
                Assert.Equal("Uploaded:1,Updated:2", string.Join(",", steps[1]["fileList"].Select(f => f.Value<string>("actionName") + ":" + f.Value<string>("fileVersionNo"))));
            }
            finally
            {
                delete(package);
            }
        }

        [Fact]
        public void J47TheESignatureAcceptsTheRightPasswordAndLocksTheUserAfterThePolicysWrongAttempts()
        {
            string package = start(jsmith, Def1, "Sleeve");
            // Clearing earlier wrong attempts first keeps the count at zero, so the third wrong
            // password is the one that produces 49.
            Site.Sql("delete from portal_user_incorrect where user_kid = 'U0002'");
            try
            {
                JObject signature = new JObject { ["packageDetails"] = form(jsmith, workitem(jsmith, package))["wfelements"], ["password"] = "User@1234", ["comment"] = "Designed", ["reason"] = "Authorship" };
                Assert.True(post(jsmith, "AuthenticateBeforeSubmit", signature)["data"].Value<bool>("isValid"));

                signature["password"] = "Wrong@123";
                // Three calls in a row with the same wrong password; the expected codes change
                // only on the third.
                int[] codes = Enumerable.Range(0, 3).Select(i => post(jsmith, "AuthenticateBeforeSubmit", signature).Value<int>("errorcode")).ToArray();
                Assert.Equal(new[] { 21, 21, 49 }, codes);
                Assert.Equal("3", Site.Sql("select user_locked from portal_user where user_kid = 'U0002'"));

                JToken attempts = post(admin, "CFRHistory", package)["data"]["WfAuthenticationDetails"];
                // One entry for each of the four AuthenticateBeforeSubmit calls, listed in call
                // order, with the correct password first.
                Assert.Equal("Design:John Smith:0,Design:John Smith:1,Design:John Smith:1,Design:John Smith:1", string.Join(",", attempts.Select(a => a.Value<string>("activityName") + ":" + a.Value<string>("reviewedBy") + ":" + a.Value<string>("isSuccess"))));
            }
            finally
            {
                // Unlocking and clearing attempts in finally keeps the account usable for the
                // sign-ins that every other test performs.
                Site.Sql("update portal_user set user_locked = 0 where user_kid = 'U0002'");
                Site.Sql("delete from portal_user_incorrect where user_kid = 'U0002'");
                delete(package);
            }
        }

        [Fact]
        public void J47AnotherUsersSignatureLeavesTheStepUnsigned()
        {
            string package = start(jsmith, Def1, "Label");
            try
            {
                submit(jsmith, form(jsmith, workitem(jsmith, package)), "Send for review");
                JObject review = form(admin, workitem(admin, package));
                JObject signature = new JObject { ["packageDetails"] = review["wfelements"], ["password"] = "User@1234", ["comment"] = "Approved", ["reason"] = "Approval" };
                // The jsmith user signs the admin's Review step with his own password, and the
                // call itself is accepted.
                Assert.True(post(jsmith, "AuthenticateBeforeSubmit", signature)["data"].Value<bool>("isValid"));
                // Approve is still refused with the same code as an unsigned step, so that
                // signature did not count for the admin.
                Assert.Equal(904010, submit(admin, review, "Approve").Value<int>("errorcode"));
            }
            finally
            {
                delete(package);
            }
        }

        [Fact]
        public void AWorkItemSubmittedByAUserWhoIsNotItsParticipantIsRefused()
        {
            string package = start(jsmith, Def1, "Pouch");
            try
            {
                string design = workitem(jsmith, package);
                // The form is loaded by its participant and submitted by the admin, isolating the
                // submitter check.
                Assert.Equal(904008, submit(admin, form(jsmith, design), "Send for review").Value<int>("errorcode"));
                // The refused submit leaves the same work item pending for its participant.
                Assert.Equal(design, workitem(jsmith, package));
            }
            finally
            {
                delete(package);
            }
        }

        [Fact]
        public void AParallelActivityWaitsForAllItsParticipants()
        {
            string package = start(jsmith, Def2, "New market");
            try
            {
                string assess = workitem(jsmith, package);
                // Both participants of the parallel step see the same work item id.
                Assert.Equal(assess, workitem(admin, package));
                Assert.Equal(Success, submit(jsmith, form(jsmith, assess), "Accept").Value<int>("requeststatus"));
                Assert.Null(workitem(jsmith, package));
                // After one of the two accepts, the status stays "1".
                Assert.Equal("1", packagestatus(package));

                Assert.Equal(Success, submit(admin, form(admin, workitem(admin, package)), "Accept").Value<int>("requeststatus"));
                Assert.Equal("2", packagestatus(package));
            }
            finally
            {
                delete(package);
            }
        }

        [Fact]
        public void AMissingTransitionOrParticipantInstanceGivesTheCodesErrorNumbers()
        {
            string package = start(jsmith, Def1, "Tube");
            try
            {
                JObject design = form(jsmith, workitem(jsmith, package));
                // submit finds the transition by action name and copies its id, so blanking the id
                // here sends an empty selectedtransitionid.
                design["wfelements"]["transitions"][0]["transitionid"] = "";
                Assert.Equal(901401, submit(jsmith, design, "Send for review").Value<int>("errorcode"));
                // The form is reloaded so that only the participant instance id is blank in the
                // second case.
                design = form(jsmith, workitem(jsmith, package));
                design["wfelements"]["participantinstanceid"] = "";
                Assert.Equal(901500, submit(jsmith, design, "Send for review").Value<int>("errorcode"));
                // Neither refused submit moved the package.
                Assert.Equal("1", packagestatus(package));
            }
            finally
            {
                delete(package);
            }
        }
    }
}
