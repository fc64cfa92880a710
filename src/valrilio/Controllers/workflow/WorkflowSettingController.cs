/*
 * Exposes the workflow screens' server side as Web API POST actions: form structures and instance
 * data, creating and submitting workflows, comments, file attachments, history views, delegate
 * records and move settings. Every action follows the same path: it rejects a request with no
 * session id or company id, asks checksession for the company database handle and the logged-in
 * user, and hands both to a domain helper. It then maps the helper's result into the generic
 * response wrapper, where an integer of 0 from the helper means success. A finally block releases
 * the session, database and user. Actions share no state, and each one opens and closes its own
 * session-scoped resources.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Version5.Session;
using Fendetec.Artwork;
using Fendetec.Version5.workflow;
using Fendetec.Version5.XmlJson;
using Fendetec.Version5.Comments;
using Fendetec.Version5.View;
using Fendetec.Version5.DMS;
using Fendetec.Version5.DMS.Assets;
using Fendetec.Version5.workflowmove;
using Fendetec.Version5.Object;

namespace valrilio.Controllers.workflow
{
    /// <summary>
    /// Controller with no fields, so each request builds its own checksession, karomidb and user
    /// and nothing carries over between calls. Routing uses the ActionName attributes and every
    /// action is POST-only. The outcome travels in requeststatus, errorcode and errormessage inside
    /// the response body rather than in the HTTP status, so a caller must inspect the body to learn
    /// whether an action failed.
    /// </summary>
    public class WorkflowSettingController : ApiController
    {
        #region "GetFormJsonByDefinitionId"
        /// <summary>
        /// This method returns the form structure of a workflow definition
        /// </summary>
        /// <param name="workflowrequest">definition id with session details</param>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("GetFormJsonByDefinitionId")]
        public response<WorkflowStructure> GetFormJsonByDefinitionId([FromBody]request<string> workflowrequest)
        {
            // The response starts empty. Each exit path fills in the status and, where it applies,
            // the error code, message and data before returning it.
            response<WorkflowStructure> wfResponse = new response<WorkflowStructure>();
            checksession csession = new checksession();
            WorkflowConversion workflowConversion = new WorkflowConversion();
            WorkflowStructure workflow = new WorkflowStructure();

            // These new instances only hold the place until getsessionbyid assigns db and
            // loggeduser through its out parameters. If the method returns before that call, the
            // finally block closes and disposes these placeholder objects instead.
            karomidb db = new karomidb();
            user loggeduser = new user();
            string requestdata = string.Empty;
            try
            {
                // Session guard. A null or empty session id or company id ends the request with
                // invalidsession before any lookup is made. A whitespace-only value passes this
                // test and reaches getsessionbyid. Returning from inside the try still runs the
                // finally block.
                if (workflowrequest.sessionid == null || workflowrequest.sessionid == string.Empty || workflowrequest.companyid == null || workflowrequest.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                // Resolves the session into the company database handle and the current user. The
                // two checks after the call tell the caller which half failed: a null database
                // gives SESSIONDB_INVALID and a null user gives SESSIONUSER_INVALID, both with
                // invalidsession status.
                csession.getsessionbyid(workflowrequest.sessionid, workflowrequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                // For this action the data field is the definition id as a plain string. A null or
                // empty value goes to the Invalid Parameter branch with error code 901104.
                requestdata = workflowrequest.data;
                if (requestdata != null && requestdata != string.Empty)
                {
                    // The helper receives the session's database handle and user through these
                    // properties, so both are assigned before CreateJSon is called.
                    workflowConversion.db = db;
                    workflowConversion.loggeduser = loggeduser;

                    // CreateJSon returns 0 on success and fills workflow through its out
                    // parameter. Any other return value produces a failed response with data
                    // cleared and a generic fetch message.
                    if (workflowConversion.CreateJSon(requestdata, out workflow) == 0)
                    {
                        wfResponse.requeststatus = status.success;
                        wfResponse.data = workflow;
                    }
                    else
                    {
                        wfResponse.requeststatus = status.failed;
                        wfResponse.data = null;
                        wfResponse.errormessage = "Error while fetching data"; return wfResponse;
                    }
                }
                else
                {
                    wfResponse.requeststatus = status.failed;
                    wfResponse.errorcode = 901104;
                    wfResponse.errormessage = "Invalid Parameter";
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from getsessionbyid, the helper or the session objects,
                // is logged and turned into a failed response. It does not propagate into the Web
                // API pipeline.
                errorlogger.logerror(ex);
                wfResponse.requeststatus = status.failed;
                wfResponse.data = null; wfResponse.errormessage = "Error while fetching data";
            }
            finally
            {
                // Cleanup runs on every path, early returns included. The session object is
                // disposed first. The database is then closed and the user disposed, each only if
                // it is not null, because the out parameters may have come back null.
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            // Only the completed paths and the catch path reach this line. The early returns above
            // leave directly but still pass through the finally block.
            return wfResponse;
        }
        #endregion
        #region "GetFormJsonByWorkitemID"
        /// <summary>
        /// This method returns the form structure with data of a work item
        /// </summary>
        /// <param name="workflowrequest">work item id with session details</param>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("GetFormJsonByWorkitemID")]
        public response<WorkflowStructure> GetFormJsonByWorkitemID([FromBody]request<string> workflowrequest)
        {
            // Same session handling as the definition lookup. The difference is that the work
            // item's stored values are loaded into the form structure alongside its layout.
            response<WorkflowStructure> wfResponse = new response<WorkflowStructure>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            WorkflowStructure workflow = new WorkflowStructure();
            WorkflowConversion workflowConversion = new WorkflowConversion();
            string requestdata = string.Empty;
            try
            {
                if (workflowrequest.sessionid == null || workflowrequest.sessionid == string.Empty || workflowrequest.companyid == null || workflowrequest.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(workflowrequest.sessionid, workflowrequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                // The data field is the work item id as a plain string. A null or empty value
                // fails with error code 601007.
                requestdata = workflowrequest.data;
                if (requestdata != null && requestdata != string.Empty)
                {
                    workflowConversion.db = db;
                    workflowConversion.loggeduser = loggeduser;

                    // DataJson is called only after the helper has the database handle and user. A
                    // return value of 0 is the only case that sets success and attaches the
                    // structure.
                    if (workflowConversion.DataJson(requestdata, out workflow) == 0)
                    {
                        wfResponse.requeststatus = status.success;
                        wfResponse.data = workflow;
                    }
                }
                else
                {
                    wfResponse.requeststatus = status.failed;
                    wfResponse.errorcode = 601007;
                    wfResponse.errormessage = "Invalid Parameter";
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                wfResponse.requeststatus = status.failed;
                wfResponse.data = null; wfResponse.errormessage = "Error while fetching data";
            }
            finally
            {
                // Besides the session, database and user, this finally block also disposes the
                // conversion helper. It does so before the database it references is closed.
                workflow = null;
                workflowConversion.Dispose(); workflowConversion = null;
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            return wfResponse;
        }

        #endregion        

        #region "CreateWorkflow"
        /// <summary>
        /// This method is used to create Instance for workflow from framework
        /// </summary>
        /// <param name="workflowDetails">workflow elements, instance data and comment</param>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("CreateWorkflow")]
        public response<WorkflowStructure> CreateWorkflow([FromBody]request<object> workflowDetails)
        {
            // Creates a new workflow instance from a JSON body, then attaches the submitter's
            // first comment to the start activity of the new package.
            response<WorkflowStructure> wfResponse = new response<WorkflowStructure>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            // Holds createworkflow's return value. Only 0 leads to the success response, and any
            // other value is copied into errorcode.
            int returnval = -1;
            WorkflowStructure wf = new WorkflowStructure();
            WorkflowConversion workflowConversion = new WorkflowConversion();
            WfComments wfComments = new WfComments();
            Fendetec.Version5.Comments.Comments comment = new Fendetec.Version5.Comments.Comments();
            // The body is bound as a plain object. Its ToString must yield JSON text, because the
            // step below parses that text again with JObject.Parse.
            object requestdata = new object();
            // Receives the id of the package that createworkflow creates. It is used to link the
            // comment and is returned to the caller in wfelements.
            string packageid = string.Empty;
            try
            {
                if (workflowDetails.sessionid == null || workflowDetails.sessionid == string.Empty || workflowDetails.companyid == null || workflowDetails.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(workflowDetails.sessionid, workflowDetails.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                requestdata = workflowDetails.data;
                if (requestdata != null)
                {


                    // The body is expected to hold the keys wfelements, instance and
                    // commentObject. Each token is serialized back to JSON text and deserialized
                    // into its typed model. A missing key gives a null token, which serializes to
                    // "null" and deserializes to null. For example, a body without commentObject
                    // leaves wfComments null, so no comment is stored.
                    JObject jsonResult = JObject.Parse(requestdata.ToString());
                    //Fetching information from the key values
                    string package = Newtonsoft.Json.JsonConvert.SerializeObject(jsonResult.SelectToken("wfelements"));
                    wf.wfelements = Newtonsoft.Json.JsonConvert.DeserializeObject<WfElements>(package);
                    string metadata = Newtonsoft.Json.JsonConvert.SerializeObject(jsonResult.SelectToken("instance"));
                    wf.instance = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Fieldset>>(metadata);
                    wfComments = Newtonsoft.Json.JsonConvert.DeserializeObject<WfComments>(Newtonsoft.Json.JsonConvert.SerializeObject(jsonResult.SelectToken("commentObject")));
                   

                    if (wf != null)
                    {
                        workflowConversion.db = db;
                        workflowConversion.loggeduser = loggeduser;
                        // Passes the structure and the transition chosen in wfelements to the
                        // helper, which returns a status code and the new package id. If the body
                        // lacked wfelements, wf.wfelements is null, the property access throws,
                        // and the catch block reports "Error while Creating the workflow".
                        returnval = workflowConversion.createworkflow(wf, wf.wfelements.selectedtransitionid, out packageid);
                      

                        // Whether a comment is stored depends on a comment object being present
                        // and on packageid having been filled. It does not depend on returnval,
                        // which is examined only afterwards.
                        if (wfComments!=null && !string.IsNullOrEmpty(packageid))
                        {
                            string startActivityId = string.Empty;
                            string startActivityComments = string.Empty;
                            int visibility = 0;
                            // This call's result is not kept, so the success check below tests
                            // the result of createworkflow.
                            workflowConversion.GetStartActivityWorkItem(packageid, out startActivityId, out startActivityComments);
                            
                            // A comment is stored only when the package has a start activity work
                            // item. Visibility comes from the second out value: "1" gives
                            // visibility 1, and any other value, including an empty string, leaves
                            // it at 0.
                            if (!string.IsNullOrWhiteSpace(startActivityId))
                            {
                                if (startActivityComments == "1")
                                {
                                    visibility = 1;
                                }
                              
                                // Links the comment to the package as its parent object and to the
                                // start activity work item as its own object. Only the first entry
                                // of commentList receives the visibility value.
                                wfComments.pObjectId = packageid;
                                wfComments.objectId = startActivityId;
                                wfComments.commentList[0].visibility = visibility;

                                comment.db = db;
                                comment.loggeduser = loggeduser;
                                // The "add" mode inserts a new comment rather than updating an
                                // existing one. The helper uses the same database handle and user
                                // as the workflow creation.
                                comment.AddComments(wfComments, "add");
                            }
                        }
                        

                        if (returnval == 0)
                        {
                            // The new package id is written into the returned structure so the
                            // caller can address the created instance in later requests.
                            wf.wfelements.packageid = packageid;
                            wfResponse.requeststatus = status.success;
                            wfResponse.errormessage = "Workflow is created successfully";
                            wfResponse.data = wf;

                        }
                        else
                        {
                            wfResponse.requeststatus = status.failed;
                            // The nonzero code from createworkflow is passed through unchanged as
                            // the error code.
                            wfResponse.errorcode = returnval;
                            wfResponse.errormessage = "Error while Creating the worflow";
                        }
                    }
                    else
                    {
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errormessage = "Create JSON is null";
                    }

                }
                else
                {
                    wfResponse.requeststatus = status.failed;
                    wfResponse.errormessage = "Invalid Parameter";
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                wfResponse.requeststatus = status.failed;
                wfResponse.data = null; wfResponse.errormessage = "Error while Creating the workflow";
            }
            finally
            {
                // Releases the structure, disposes the conversion helper and the session, closes
                // the database and disposes the user. The comments helper reference is cleared at
                // the end.
                wf = null;
                workflowConversion.Dispose(); workflowConversion = null;
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
                comment = null;
            }
            return wfResponse;
        }
        #endregion
        #region "SubmitWorkflow"
        /// <summary>
        /// This method submits a workflow work item and stores its comment
        /// </summary>
        /// <param name="workflowDetails">workflow elements, instance data and comment</param>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("SubmitWorkflow")]
        public response<WorkflowStructure> SubmitWorkflow([FromBody]request<object> workflowDetails)
        {
            // Submits an existing work item along a chosen transition, then adds or updates the
            // single comment kept for the package.
            response<WorkflowStructure> wfResponse = new response<WorkflowStructure>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            // Holds submitworkflow's result. The comment handling and the success response run
            // only when it is 0.
            int returnval = 0;
            string requestdata = string.Empty;
            string ownerid = string.Empty;
            string wfvariableid = string.Empty;
            string phaseid = string.Empty;
            string objectId = string.Empty;
            string discussionId = string.Empty;
            string commentId = string.Empty;
            WorkflowStructure wf = new WorkflowStructure();
            WorkflowConversion workflowConversion = new WorkflowConversion();
            WfComments wfComments = new WfComments();
            Fendetec.Version5.Comments.Comments comment = new Fendetec.Version5.Comments.Comments();
            object dataobj = new object();
            string packageid = string.Empty;
            try
            {
                if (workflowDetails.sessionid == null || workflowDetails.sessionid == string.Empty || workflowDetails.companyid == null || workflowDetails.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(workflowDetails.sessionid, workflowDetails.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                // The same three keys as in CreateWorkflow are read here, but without a prior null
                // test on data. A null body data therefore throws at ToString, and the catch block
                // reports "Error while Submiting the workflow".
                JObject jsonResult = JObject.Parse(workflowDetails.data.ToString());
                string package = Newtonsoft.Json.JsonConvert.SerializeObject(jsonResult.SelectToken("wfelements"));
                wf.wfelements = Newtonsoft.Json.JsonConvert.DeserializeObject<WfElements>(package);
                string metadata = Newtonsoft.Json.JsonConvert.SerializeObject(jsonResult.SelectToken("instance"));
                wf.instance = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Fieldset>>(metadata);
                wfComments = Newtonsoft.Json.JsonConvert.DeserializeObject<WfComments>(Newtonsoft.Json.JsonConvert.SerializeObject(jsonResult.SelectToken("commentObject")));
                if (wf != null)
                {
                    workflowConversion.db = db;
                    workflowConversion.loggeduser = loggeduser;
                    // The helper receives the structure with the work item id, package id and
                    // selected transition taken from wfelements. A nonzero result skips all
                    // comment handling.
                    returnval = workflowConversion.submitworkflow(wf);
                    if (returnval == 0)
                    {
                        if (wfComments != null)
                        {
                            // Reads the work item's status. Of the three out values, only phaseid
                            // is used below, to choose a branch.
                            workflowConversion.GetWorkItemStatus(wf.wfelements.workitemid, out wfvariableid, out phaseid, out ownerid);
                            comment.db = db;
                            comment.loggeduser = loggeduser;
                            objectId = wf.wfelements.packageid;
                            // Looks up a comment already stored for the package. objectId is
                            // passed in and also receives an out value. When a comment is found,
                            // its commentId and discussionId are copied into the first list entry,
                            // so AddComments updates that comment instead of inserting a new one.
                            if (comment.IscommentExist(objectId, out commentId, out objectId, out discussionId))
                            {
                                wfComments.commentList[0].discussionId = discussionId;
                                // Both phase branches apply the same rule. When
                                // selectedtransitionid equals the fixed literal, visibility is 1;
                                // any other transition gives 0. After that the existing comment is
                                // updated.
                                if (phaseid == "1")
                                {
                                    if (wf.wfelements.selectedtransitionid == "000000000000000000000000000000")
                                    {
                                        wfComments.commentList[0].visibility = 1;
                                        wfComments.commentList[0].commentId = commentId;
                                        comment.AddComments(wfComments, "update");                                       
                                    }                                   
                                    else
                                    {
                                        wfComments.commentList[0].commentId = commentId;
                                        wfComments.commentList[0].visibility = 0;
                                        comment.AddComments(wfComments, "update");
                                    }
                                }
                                else
                                {
                                    if (wf.wfelements.selectedtransitionid == "000000000000000000000000000000")
                                    {
                                        wfComments.commentList[0].visibility = 1;
                                        wfComments.commentList[0].commentId = commentId;
                                        comment.AddComments(wfComments, "update");
                                    }                                  
                                    else
                                    {
                                        wfComments.commentList[0].commentId = commentId;
                                        wfComments.commentList[0].visibility = 0;
                                        comment.AddComments(wfComments, "update");
                                    }

                                }
                            }
                            else
                            {
                                // No stored comment exists, so a new one is added. The visibility
                                // rule is the same: the fixed literal transition gives 1 and any
                                // other gives 0.
                                if (wf.wfelements.selectedtransitionid == "000000000000000000000000000000")
                                {
                                    wfComments.commentList[0].visibility = 1;
                                    comment.AddComments(wfComments, "add");
                                }
                                else
                                {
                                    wfComments.commentList[0].visibility = 0;
                                    comment.AddComments(wfComments, "add");
                                }
                            }
                        }
                        // Success depends only on submitworkflow's result. The return values of
                        // the comment calls above are not examined.
                        wfResponse.requeststatus = status.success;
                        wfResponse.errormessage = "Workflow is submited successfully";
                        wfResponse.data = wf;
                    }
                    else
                    {
                        // A failed submit returns the helper's nonzero code, and no comment is
                        // written in that case.
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = returnval;
                        wfResponse.errormessage = "Error while Submiting the workflow";
                    }
                }
                else
                {
                    wfResponse.requeststatus = status.failed;
                    wfResponse.errormessage = "Invalid Parameter";
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                wfResponse.requeststatus = status.failed;
                wfResponse.data = null; wfResponse.errormessage = "Error while Submiting the workflow";
            }
            finally
            {
                wf = null;
                workflowConversion.Dispose(); workflowConversion = null;
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            return wfResponse;
        }
        #endregion

        #region "GetFormJsonByWorkflowID"
        /// <summary>
        /// This method returns the complete workflow data of a workflow
        /// </summary>
        /// <param name="workflowrequest">workflow id with session details</param>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("GetFormJsonByWorkflowID")]
        public response<WorkflowStructure> GetFormJsonByWorkflowID([FromBody]request<string> workflowrequest)
        {
            // Loads the complete data of one workflow instance, identified by the workflow id
            // string in data.
            response<WorkflowStructure> wfResponse = new response<WorkflowStructure>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            int returnval = 0;
            WorkflowStructure workflow = new WorkflowStructure();
            WorkflowConversion workflowConversion = new WorkflowConversion();
            string requestdata = string.Empty;
            try
            {
                if (workflowrequest.sessionid == null || workflowrequest.sessionid == string.Empty || workflowrequest.companyid == null || workflowrequest.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(workflowrequest.sessionid, workflowrequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                requestdata = workflowrequest.data;
                if (requestdata != null && requestdata != string.Empty)
                {
                    workflowConversion.db = db;
                    workflowConversion.loggeduser = loggeduser;
                  
                    // AllWorkFlowDataJson fills the structure through its out parameter. A nonzero
                    // return value is copied into errorcode so the caller sees the helper's code.
                    returnval = workflowConversion.AllWorkFlowDataJson(requestdata, out workflow);
                    if (returnval == 0)
                    {
                        wfResponse.requeststatus = status.success;
                        wfResponse.data = workflow;
                    }
                    else
                    {
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = returnval;
                        wfResponse.errormessage = "Error while fetching the data";
                    }
                }
                else
                {
                    wfResponse.requeststatus = status.failed;
                    // A null or empty workflow id fails with error code 601006 before the helper
                    // is called.
                    wfResponse.errorcode = 601006;
                    wfResponse.errormessage = "Invalid Parameter";
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                wfResponse.requeststatus = status.failed;
                wfResponse.data = null; wfResponse.errormessage = "Error while fetching data";
            }
            finally
            {
                workflow = null;
                workflowConversion.Dispose(); workflowConversion = null;
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            return wfResponse;
        }
        #endregion
        #region "GetDataSetById"
        /// <summary>
        /// This method returns the values of the requested data sets and user lookups
        /// </summary>
        /// <param name="workflowrequest">list of data set requests</param>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("GetDataSetById")]
        public response<DataSetDetails> GetDataSetById([FromBody]request<Object> workflowrequest)
        {
            // Resolves a batch of option-list requests. Each requested entry is answered either
            // with the list of users for a lookup or with the rows of a data set.
            response<DataSetDetails> wfResponse = new response<DataSetDetails>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();

            string requestdata = string.Empty;

            // The single result object. Values collects only those requested entries that end up
            // with at least one item.
            DataSetDetails dataset = new DataSetDetails();
            dataset.Values = new List<MasterData>();
            List<MasterData> optionlist = new List<MasterData>();
            WorkflowConversion workflowConversion = new WorkflowConversion();
            // Receives the raw DataSet from GetDataSetByid. Only the filled MasterData is put into
            // the response.
            DataSet ds = null;
            List<object> obj = new List<object>();
            List<DataSetDetails> datasetList = new List<DataSetDetails>();
            try
            {
                if (workflowrequest.sessionid == null || workflowrequest.sessionid == string.Empty || workflowrequest.companyid == null || workflowrequest.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(workflowrequest.sessionid, workflowrequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                workflowConversion.db = db;
                workflowConversion.loggeduser = loggeduser;
                // The body is serialized and deserialized into a list of MasterData. Each
                // element's descriptive fields are copied into a new object whose dataList starts
                // empty. A null data serializes to "null" and gives a null list, so the foreach
                // throws and the catch block reports a fetch error.
                foreach (var dataobj in JsonConvert.DeserializeObject<List<MasterData>>(JsonConvert.SerializeObject(workflowrequest.data)))
                {
                    MasterData mdobj = new MasterData();
                   
                    mdobj.id = dataobj.id;
                    mdobj.tablename = dataobj.tablename;
                    mdobj.name = dataobj.name;
                    mdobj.type = dataobj.type;
                    mdobj.text = dataobj.text;
                    mdobj.value = dataobj.value;
                    mdobj.dataList = new List<Attributes>();
                    // An entry with a blank id is not looked up. Its dataList stays empty, so the
                    // count check below drops it.
                    if (!string.IsNullOrWhiteSpace(dataobj.id))
                    {
                        // The type is compared after trimming and upper-casing, so " userLookup "
                        // selects GetUsers. Every other type goes to GetDataSetByid. A null type
                        // throws at Trim, which fails the whole batch through the catch block.
                        if (dataobj.type.Trim().ToUpper() == "USERLOOKUP")
                        {
                            if (!string.IsNullOrWhiteSpace(dataobj.id))
                            {
                                // mdobj is passed by ref so the helper can fill its dataList or
                                // replace the object. The list count is read only after the call
                                // returns.
                                workflowConversion.GetUsers(dataobj.id, ref mdobj);
                            }
                        }
                        else
                        {
                            workflowConversion.GetDataSetByid(dataobj.id, ref mdobj, out ds);
                        }
                    }                    
                    // Only entries with data reach the response. For example, with three requests
                    // where one has a blank id and one lookup returns nothing, Values holds a
                    // single entry.
                    if(mdobj.dataList!=null && mdobj.dataList.Count>0)
                    {
                        dataset.Values.Add(mdobj);                      
                    }                                       
                }   
                if (dataset != null)
                {                 
                    // The return inside the try fixes the response object before the finally block
                    // runs. Setting the local dataset to null there does not remove the object
                    // that response.data already references.
                    wfResponse.requeststatus = status.success;
                    wfResponse.data = dataset;
                    return wfResponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                wfResponse.requeststatus = status.failed;
                wfResponse.data = null; wfResponse.errormessage = "Error while fetching data";
            }
            finally
            {
                dataset = null;
                workflowConversion.Dispose(); workflowConversion = null;
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            // Only the catch path reaches this return.
            return wfResponse;
        }
        #endregion
        #region "GetComments"
        /// <summary>
        /// This method returns the comments of a workflow object
        /// </summary>
        /// <param name="workflowrequest">comment request with object ids</param>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("GetComments")]
        public response<WfComments> GetComments([FromBody]request<WfComments> workflowrequest)
        {
            // Returns the comments of a work item and/or its parent package. Every path returns
            // inside the try or catch, so no statement follows the finally block.
            response<WfComments> wfResponse = new response<WfComments>();
            checksession csession = new checksession();
            Fendetec.Version5.Comments.Comments comment = new Fendetec.Version5.Comments.Comments();
            karomidb db = new karomidb();
            user loggeduser = new user();
            string requestdata = string.Empty;
            string objectid = string.Empty;
            string pobjectid = string.Empty;
            WfComments wfComments = new WfComments();
            int returnval = -1;
            try
            {
                if (workflowrequest.sessionid == null || workflowrequest.sessionid == string.Empty || workflowrequest.companyid == null || workflowrequest.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(workflowrequest.sessionid, workflowrequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                comment.db = db;
                comment.loggeduser = loggeduser; 
                
                // When both objectId and pObjectId are blank, the method answers success with an
                // empty WfComments without querying. A null data object throws at this test and
                // ends in the catch block.
                if (string.IsNullOrWhiteSpace(workflowrequest.data.objectId) && string.IsNullOrWhiteSpace(workflowrequest.data.pObjectId))
                {
                    wfResponse.data = wfComments;
                    wfResponse.requeststatus = status.success;
                    return wfResponse;
                }
                // The helper receives the whole request object and returns a code plus the
                // comments. Success requires both a return value of 0 and a non-null result.
                returnval = comment.GetCommentsByParentObject(workflowrequest.data, out wfComments);
                if (returnval == 0 && wfComments!=null)
                {
                    wfResponse.data = wfComments;
                    wfResponse.requeststatus = status.success;
                    return wfResponse;
                }
                else
                {
                    wfResponse.requeststatus = status.failed;
                    // On failure the comments object from the helper is still returned as data,
                    // together with the failed status.
                    wfResponse.data = wfComments; wfResponse.errormessage = "Error while fetching data";
                    return wfResponse;
                }               
               
                
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                wfResponse.requeststatus = status.failed;
                // The catch path returns the comments variable as well, so data is whatever was
                // assigned before the exception. That is the empty object created at the top if
                // the helper was never reached.
                wfResponse.data = wfComments; wfResponse.errormessage = "Error while fetching data";
                return wfResponse;
            }
            finally
            {
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }            

        }
        #endregion
        #region "AddComments"
        /// <summary>
        /// This method adds a comment to a workflow object
        /// </summary>
        /// <param name="workflowrequest">comment to add</param>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("AddComments")]
        public response<WfComments> AddComments([FromBody]request<WfComments> workflowrequest)
        {
            // Adds one comment that the caller has already shaped as WfComments.
            response<WfComments> wfResponse = new response<WfComments>();
            checksession csession = new checksession();
            Fendetec.Version5.Comments.Comments comment = new Fendetec.Version5.Comments.Comments();
            karomidb db = new karomidb();
            user loggeduser = new user();
            WfComments wfComment = new WfComments();
            string requestdata = string.Empty;
            string objectid = string.Empty;
            string pobjectid = string.Empty;
            try
            {
                if (workflowrequest.sessionid == null || workflowrequest.sessionid == string.Empty || workflowrequest.companyid == null || workflowrequest.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(workflowrequest.sessionid, workflowrequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                comment.db = db;
                comment.loggeduser = loggeduser;
                if (workflowrequest.data != null)
                {
                    wfComment = workflowrequest.data;                   
                    // The response is replaced by the one the comments helper builds, so status,
                    // message and data all come from that helper. The "add" mode always inserts;
                    // unlike SubmitWorkflow, no lookup of an existing comment happens here.
                    wfResponse = comment.AddComments(wfComment, "add");
                    return wfResponse;                   
                }
                else
                {
                    // A request without a comment body fails with Invalid Parameter and no error
                    // code.
                    wfResponse.requeststatus = status.failed;
                    wfResponse.errormessage = "Invalid Parameter";
                    return wfResponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                wfResponse.requeststatus = status.failed;
                wfResponse.data = null; wfResponse.errormessage = "Error while fetching data";
            }
            finally
            {
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            return wfResponse;
        }
        #endregion
        #region "GetWorkflowHistory"
        /// <summary>
        /// This method will provode the workflow history view
        /// </summary>
        /// <param name="historyrequest">workflow id and definition id</param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("GetWorkflowHistory")]
        public response<ViewDataset> GetWorkflowHistory([FromBody]request<object> historyrequest)
        {
            // Builds the history view rows for one workflow instance of a given definition.
            response<ViewDataset> wfResponse = new response<ViewDataset>();
            ViewDataset viewds = new ViewDataset();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            ViewJson view = new ViewJson();
            object requestdata = new object();
            string workflowid = string.Empty;
            string workflowdefid = string.Empty;
            // Starts at -1, and that value is reported as errorcode in the two invalid-input
            // branches below because the view helper has not run.
            int returnval = -1;
            List<object> wfdataset = null;
            try
            {
                if (historyrequest.sessionid == null || historyrequest.sessionid == string.Empty || historyrequest.companyid == null || historyrequest.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(historyrequest.sessionid, historyrequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }

                if (historyrequest.data != null)
                {
                    // The body must hold the keys workflowID and definitionID, matched by exact
                    // name. A missing key gives null, so both ids must be present and non-empty
                    // before the view is queried.
                    JObject jsonResult = JObject.Parse(historyrequest.data.ToString());
                    workflowid = (string)jsonResult.SelectToken("workflowID");
                    workflowdefid = (string)jsonResult.SelectToken("definitionID");
                    if (workflowid != null && workflowid != string.Empty && workflowdefid != null && workflowdefid != string.Empty)
                    {
                        view.db = db;
                        view.loggedinuser = loggeduser;
                        // The helper receives the database handle and user before the call. It
                        // returns a code and the list of rows, which is wrapped into
                        // ViewDataset.data.
                        returnval = view.GetWorkflowHistoryView(workflowid, workflowdefid, out wfdataset);

                        if (returnval == 0)
                        {
                            if (wfdataset != null)
                            {
                                wfResponse.requeststatus = status.success;
                                viewds.data = wfdataset;
                                wfResponse.data = viewds;
                            }
                            else
                            {
                                // A return value of 0 with a null list is reported as failed
                                // "Empty data". An empty but non-null list counts as success.
                                wfResponse.requeststatus = status.failed;
                                wfResponse.errormessage = "Empty data";
                            }                            
                        }
                        else
                        {
                            wfResponse.requeststatus = status.failed;
                            wfResponse.errorcode = returnval;
                            wfResponse.errormessage = "Error while fetching the data";
                        }
                    }
                    else
                    {
                        wfResponse.requeststatus = status.failed;
                        // returnval is still -1 here, so the caller receives errorcode -1 with
                        // "Invalid Request data".
                        wfResponse.errorcode = returnval;
                        wfResponse.errormessage = "Invalid Request data";
                    }
                }
                else
                {
                    wfResponse.requeststatus = status.failed;
                    wfResponse.errorcode = returnval;
                    wfResponse.errormessage = "Invalid Parameter data";
                }                
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                // The exception's own message is sent back to the caller as errormessage.
                wfResponse.errormessage = ex.Message;

                wfResponse.requeststatus = status.failed;
                wfResponse.data = null;
            }
            finally
            {
                // Disposes the view helper and clears the row references before the session,
                // database and user are released.
                view.Dispose(); view = null;
                viewds = null;
                wfdataset = null;
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            return wfResponse;
        }

        #endregion
        #region "UploadFiles"
        /// <summary>
        /// This method UploadFiles to upload files to the workflow
        /// </summary>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("UploadFiles")]
        public response<List<Fendetec.Artwork.WfFile>> UploadFiles()
        {
            // Attaches one or more uploaded files to a workflow from a multipart form post. It
            // returns the created file records, or stops at the first file that fails.
            response<List<Fendetec.Artwork.WfFile>> wfResponse = new response<List<Fendetec.Artwork.WfFile>>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            int returnval = 0;
            List<WfFile> wfFileList = new List<WfFile>();
            string sessionId = string.Empty;
            string companyId = string.Empty;
            string data = string.Empty;
            string metadata = string.Empty;
            string wfdata = string.Empty;

            // Deserialized from the optional metadata form field. It is passed by ref to
            // AttachDocument, which may update it across iterations.
            AssetTypeStructure assetformdata = null;

            try
            {
                // Reads the session and company ids from form fields through HttpContext.Current
                // rather than from a JSON body. The action therefore depends on System.Web hosting
                // with a current HTTP context.
                HttpRequest request = HttpContext.Current.Request;
                sessionId = request.Form["sessionid"];
                companyId = request.Form["companyid"];

                if (sessionId == null || sessionId == string.Empty || companyId == null || companyId == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(sessionId, companyId, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }

                // A request with no posted files fails with error code 205015 and a message.
                HttpFileCollection hfc = request.Files;

                if (hfc == null || hfc.Count == 0)
                {
                    wfResponse.requeststatus = status.failed;
                    wfResponse.errorcode = 205015;
                    wfResponse.errormessage = "There are no files to be uploaded";
                    return wfResponse;
                }
                // Files are processed in order, and the data and metadata fields are read again
                // for each file. The first failure returns at once, so files handled earlier in
                // the loop do not appear in the response.
                for (int i = 0; i < hfc.Count; i++)
                {
                    WfFile wffile = new WfFile();
                    HttpPostedFile hpf = hfc[i] as HttpPostedFile;
                    byte[] buffer = null;
                    long filesize = 0;
                    string sContentType = string.Empty;
                    string sfilename = string.Empty;
                    bool issupportedExt = false;
                    filesize = (long)hpf.ContentLength;
                    sContentType = hpf.ContentType;
                    sfilename = hpf.FileName;
                    data = HttpContext.Current.Request.Form["data"];
                    metadata = HttpContext.Current.Request.Form["metadata"];
                    // The literal string "undefined" counts as missing, just like null or empty.
                    // In all three cases the request fails with error code 202006.
                    if (data == "undefined" || data == null || data == string.Empty)
                    {
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = 202006;
                        return wfResponse;
                    }
                    if (metadata != "undefined" && metadata != null && metadata != string.Empty)
                    {
                        assetformdata = Newtonsoft.Json.JsonConvert.DeserializeObject<AssetTypeStructure>(metadata);
                    }
                    // An empty file, where ContentLength is 0, fails with error code 205020 before
                    // any read is attempted.
                    if (filesize == 0)
                    {
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = 205020; return wfResponse;
                    }
                    // The buffer is sized to the posted length. ContentLength is an int, so the
                    // conversion back to Int32 for the read stays in range.
                    buffer = new byte[filesize];
                    Stream hpfstream = hpf.InputStream;
                    hpfstream.Read(buffer, 0, Convert.ToInt32(filesize));
                    hpfstream.Close();                    
                    Convert.ToBase64String(buffer);
                    if (buffer.Length == 0)
                    {
                        wfResponse.data = null;
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = 205020;
                        return wfResponse;
                    }
                    FileUpload upload = new FileUpload();
                    upload.db = db;
                    upload.loggedinuser = loggeduser;

                    // The extension is taken from the posted file name and checked by the upload
                    // helper. An unsupported extension fails with error code 205016 and stops the
                    // loop.
                    upload.issupportedext(glbfunctions.getFileExtension(sfilename),out issupportedExt);
                    if (issupportedExt)
                    {
                        // Takes the asset type id, name and version id from the deserialized
                        // metadata and gives them to the upload helper before attaching the file.
                        upload.assetTypeId = assetformdata.assetDetails.assetId;
                        upload.assetTypeName = assetformdata.assetDetails.assetName;
                        upload.assetTypeVersionId = assetformdata.assetDetails.assetVersionId;

                        // AttachDocument receives the data string, the size, the bytes, the file
                        // name and the content type. A return value of 0 adds the created record
                        // to the list; any other value is returned as the error code.
                        returnval = upload.AttachDocument(data, filesize, buffer, sfilename, sContentType, ref assetformdata, out wffile);
                        if (returnval == 0)
                        {                           
                            wfFileList.Add(wffile);
                        }
                        else
                        {
                            wfResponse.requeststatus = status.failed;
                            wfResponse.errorcode = returnval;
                            return wfResponse;
                        }
                    }
                    else
                    {
                        returnval = 205016;
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = returnval;
                        return wfResponse;
                    }
                    if (wffile != null)
                        wffile = null;
                    // The helper created for this file is disposed at the end of each pass, so
                    // every file gets a new helper with the same database handle and user.
                    upload.Dispose();
                    if (upload != null)
                        upload = null;
                }
                // After a full loop returnval is 0, because every failing branch has already
                // returned. The collected file records are then sent back with a success message.
                if (returnval == 0)
                {
                    wfResponse.data = wfFileList;
                    wfResponse.requeststatus = status.success;
                    wfResponse.errormessage = "File(s) uploaded successfully";
                }
                return wfResponse;
            }

            catch (Exception ex)
            {
                // Errors are logged twice, once as the exception and once as its message, and the
                // message is returned to the caller.
                wfResponse.requeststatus = status.failed;
                errorlogger.logerror(ex); errorlogger.logmessage(ex.Message);
                wfResponse.errormessage = ex.Message;
                return wfResponse;
            }
            finally
            {
                assetformdata = null;
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }

            }
        }
        #endregion
        #region "UpdateFiles"
        /// <summary>
        /// This method updateFiles to update files to the workflow
        /// </summary>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("UpdateFiles")]
        public response<WfFile> UpdateFiles()
        {
            // Replaces the content of existing workflow files from a multipart form post. The
            // result describes the file handled last.
            response<WfFile> wfResponse = new response<WfFile>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            int returnval = 0;
            WfFile wffile = null;
            string sessionId = string.Empty;
            string companyId = string.Empty;
            string data = string.Empty;
            string instancejson = string.Empty;
            string errorString = string.Empty;
            // The ispublish form field is required. It is parsed into a bool and passed on to
            // UpdateFile.
            string ispublish = string.Empty;
            try
            {
                HttpRequest request = HttpContext.Current.Request;
                sessionId = request.Form["sessionid"];
                companyId = request.Form["companyid"];

                if (sessionId == null || sessionId == string.Empty || companyId == null || companyId == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }

                csession.getsessionbyid(sessionId, companyId, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }

                HttpFileCollection hfc = request.Files;
                if (hfc == null || hfc.Count == 0)
                {
                    wfResponse.requeststatus = status.failed;
                    wfResponse.errorcode = 205015;
                    wfResponse.errormessage = "There are no files to be uploaded";
                    return wfResponse;
                }
                // Each file overwrites wfResponse, and unlike UploadFiles the loop continues after
                // a failed file. With two files where the first fails and the second succeeds, the
                // response reports the second one's success.
                for (int i = 0; i < hfc.Count; i++)
                {
                    wffile = new WfFile();
                    HttpPostedFile hpf = hfc[i] as HttpPostedFile;                    
                    byte[] buffer = null; bool bispublish;
                    long filesize = 0;
                    string sContentType = string.Empty;
                    string sfilename = string.Empty;
                    bool issupportedext = false;
                    filesize = (long)hpf.ContentLength;
                    sContentType = hpf.ContentType;
                    sfilename = hpf.FileName;
                    data = HttpContext.Current.Request.Form["data"];
                    ispublish = HttpContext.Current.Request.Form["ispublish"];
                    if (data == "undefined" || data == null || data == string.Empty)
                    {
                        wfResponse.requeststatus = status.failed;
                        // A missing data field, or the literal "undefined", fails with error code
                        // 205007.
                        wfResponse.errorcode = 205007;
                        return wfResponse;
                    }

                    // A missing ispublish field, or the literal "undefined", fails with error code
                    // 205019.
                    if (ispublish == "undefined" || ispublish == null || ispublish == string.Empty)
                    {
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = 205019;
                        return wfResponse;
                    }
                    // bool.TryParse accepts "true" or "false" in any letter case. Any other value,
                    // such as "1", makes the parse fail and leaves bispublish false.
                    bool.TryParse(ispublish, out bispublish);
                    // There is no zero-size check before allocating here. A zero-length file gives
                    // an empty buffer and is caught by the length test below, with error code
                    // 205020.
                    buffer = new byte[filesize];
                    Stream hpfstream = hpf.InputStream;
                    hpfstream.Read(buffer, 0, Convert.ToInt32(filesize));
                    hpfstream.Close();
                    
                    Convert.ToBase64String(buffer);
                    if (buffer.Length == 0)
                    {
                        wfResponse.data = null;
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = 205020;
                        return wfResponse;
                    }
                    FileUpload upload = new FileUpload();
                    upload.db = db;
                    upload.loggedinuser = loggeduser;

                    upload.issupportedext(glbfunctions.getFileExtension(sfilename), out issupportedext);
                    if (issupportedext)
                    {
                        // UpdateFile returns a code, the updated file record and an error string.
                        // On failure the string becomes errormessage and the code becomes
                        // errorcode.
                        returnval = upload.UpdateFile(data, filesize, buffer, sfilename, sContentType, bispublish, out wffile, out errorString);
                        if (returnval == 0)
                        {
                            wfResponse.data = wffile;
                            wfResponse.requeststatus = status.success;
                        }
                        else
                        {
                            wfResponse.requeststatus = status.failed;
                            wfResponse.errorcode = returnval;
                            wfResponse.errormessage = errorString;
                        }
                    }
                    else
                    {
                        // An unsupported extension sets error code 205016 for this file without
                        // leaving the loop.
                        returnval = 205016;
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = returnval;
                    }
                    upload.Dispose();
                    upload = null;
                }
                return wfResponse;
            }
            catch (Exception ex)
            {
                wfResponse.requeststatus = status.failed;
                errorlogger.logerror(ex); errorlogger.logmessage(ex.Message);
                return wfResponse;
            }
            finally
            {
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
        }
        #endregion
        #region "GetFilesInPackage"
        /// <summary>
        /// This method GetFilesInPackage to get the files in workflow
        /// </summary>
        /// <param name="packagerequest">package id with session details</param>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("GetFilesInPackage")]
        public response<List<WfFile>> GetFilesInPackage([FromBody]request<string> packagerequest)
        {
            // Lists the files attached to one package, whose id is the plain string in data.
            response<List<WfFile>> wfResponse = new response<List<WfFile>>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            int returnval = 0;
            List<WfFile> wffilelist = null;
            string packageid = string.Empty;
            try
            {
                if (packagerequest.sessionid == null || packagerequest.sessionid == string.Empty || packagerequest.companyid == null || packagerequest.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(packagerequest.sessionid, packagerequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                // A null or empty package id fails with error code 601006. data is then the null
                // list.
                if (packagerequest.data != null && packagerequest.data != string.Empty)
                {
                    packageid = packagerequest.data;
                    if (packageid != null && packageid != string.Empty)
                    {
                        FileUpload file = new FileUpload();
                        file.db = db;
                        file.loggedinuser = loggeduser;
                        // GetAllFilesInPackage fills the list through its out parameter. On a
                        // nonzero code the list is still attached as data together with that code.
                        returnval = file.GetAllFilesInPackage(packageid, out wffilelist);
                        if (returnval == 0)
                        {
                            wfResponse.data = wffilelist;
                            wfResponse.requeststatus = status.success;
                        }
                        else
                        {
                            wfResponse.data = wffilelist;
                            wfResponse.requeststatus = status.failed;
                            wfResponse.errorcode = returnval;
                        }
                    }
                    else
                    {
                        wfResponse.data = wffilelist;
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = 601006;
                       
                    }
                }
                else
                {
                    wfResponse.data = wffilelist;
                    wfResponse.requeststatus = status.failed;
                    wfResponse.errorcode = 601006;
                }
                return wfResponse;
            }
            catch (Exception ex)
            {
                // On an exception the status is set to failed and the error is logged. No message
                // is added to the response.
                wfResponse.requeststatus = status.failed;
                errorlogger.logerror(ex); errorlogger.logmessage(ex.Message);
                return wfResponse;
            }
            finally
            {
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
        }
        #endregion
        #region "AuthenticateBeforeSubmit"
        /// <summary>
        /// This method AuthenticateBeforeSubmit to check User
        /// </summary>
        /// <param name="packagerequest">security details of the user</param>
        /// <returns>response</returns>
        [HttpPost]
        [ActionName("AuthenticateBeforeSubmit")]
        public response<WfSecurity> AuthenticateBeforeSubmit([FromBody] Fendetec.Version5.Session.request<WfSecurity> packagerequest)
        {
            // db and loggeduser start as null here, unlike the other actions; the finally block
            // below releases them along with the session and the conversion object.
            karomidb db = null;
            user loggeduser = null;
            
            // Checks the user's security details before a submit. Any failure is turned into an
            // exception, so logging and error reporting all happen in one catch block.
            response<WfSecurity> wfRes = new response<WfSecurity>();
            checksession csession = new checksession();

            WorkflowConversion workflow = new WorkflowConversion();
            try
            {
                if (packagerequest.sessionid == null || packagerequest.sessionid == string.Empty || packagerequest.companyid == null || packagerequest.companyid == string.Empty)
                {
                    wfRes.requeststatus = status.invalidsession;
                    wfRes.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfRes;
                }
                csession.getsessionbyid(packagerequest.sessionid, packagerequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfRes.requeststatus = status.invalidsession;
                    wfRes.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfRes;
                }
                if (loggeduser == null)
                {
                    wfRes.requeststatus = status.invalidsession;
                    wfRes.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfRes;
                }

                workflow.db = db;
                workflow.loggeduser = loggeduser;
               

                // A null security payload throws at once and reaches the catch block with a fixed
                // message.
                if (packagerequest.data != null)
                {
                    // The helper builds the whole response. Only a success status is returned as
                    // it is.
                    wfRes = workflow.CheckUserBeforeSubmit(packagerequest.data);
                    if (wfRes.requeststatus == status.success)
                    {                        
                        return wfRes;
                    }
                    else
                    {
                        // A non-success result is rethrown with the helper's own message. The
                        // catch block then logs it and returns the same response object with that
                        // message and failed status.
                        throw new Exception(wfRes.errormessage);                        
                    }
                }
                else
                    throw new Exception("empty parameter. Requested with empty data");
            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
                wfRes.errormessage = ex.Message;
                wfRes.requeststatus = status.failed;
                return wfRes;
            }
            finally
            {
                // The return value has already been evaluated before the finally block runs, so
                // setting wfRes to null here does not change the object handed back to the caller.
                wfRes = null;
                csession.Dispose();
                csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
                // The conversion helper is disposed last, after the database it was given has been
                // closed.
                workflow.Dispose();
                workflow = null;
            }
        }

        #endregion
        #region "CFR History"
        /// <summary>
        /// This method provoides the CFR history information
        /// </summary>
        /// <param name="packagerequest">authentication request data</param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("CFRHistory")]
        public response<WfAuthentication> CFRHistory([FromBody] Fendetec.Version5.Session.request<string> packagerequest)
        {
            karomidb db = null;
            user loggeduser = null;
            
            // Records or checks the signing authentication for a workflow step through
            // WorkflowAuthentication. The request data is a plain string passed to the helper
            // unchanged.
            response<WfAuthentication> wfResponse = new response<WfAuthentication>();
            checksession csession = new checksession();

            WorkflowConversion workflow = new WorkflowConversion();
            try
            {
                if (packagerequest.sessionid == null || packagerequest.sessionid == string.Empty || packagerequest.companyid == null || packagerequest.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(packagerequest.sessionid, packagerequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }

                workflow.db = db;
                workflow.loggeduser = loggeduser;
              


                if (packagerequest.data != null)
                {
                    // The helper returns the full response. A non-success result is rethrown with
                    // its message, so the catch block logs it and marks it failed, the same way as
                    // in AuthenticateBeforeSubmit.
                    wfResponse = workflow.WorkflowAuthentication(packagerequest.data);

                    if (wfResponse.requeststatus == status.success)
                    {                       
                        return wfResponse;
                    }
                    else
                    {
                        throw new Exception(wfResponse.errormessage);                        
                    }
                }
                else
                    throw new Exception("empty parameter. Requested with empty data");
            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
                wfResponse.errormessage = ex.Message;
                wfResponse.requeststatus = status.failed;
                return wfResponse;
            }
            finally
            {
                // As in the action above, clearing the local response after the return has been
                // evaluated does not affect what the caller receives.
                wfResponse = null;
                 csession.Dispose();
                csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
                workflow.Dispose();
                workflow = null;
            }
        }
        #endregion
        #region "AssociateWorkflow"
        /// <summary>
        /// Associates a workflow with another activity. The body's workflowID and associateID keys,
        /// both required, are passed to AssociateActivity, which returns a code and the updated
        /// workflow structure.
        /// </summary>
        [HttpPost]
        [ActionName("AssociateWorkflow")]
        public response<WorkflowStructure> AssociateWorkflow([FromBody] Fendetec.Version5.Session.request<object> accociateDetails)
        {
            response<WorkflowStructure> wfResponse = new response<WorkflowStructure>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            int returnval = 0;
            object requestdata = new object();
            WorkflowStructure wf = new WorkflowStructure();

            string workflowid = string.Empty;
            string associateid = string.Empty;

            try
            {
                if (accociateDetails.sessionid == null || accociateDetails.sessionid == string.Empty || accociateDetails.companyid == null || accociateDetails.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(accociateDetails.sessionid, accociateDetails.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                if (accociateDetails.data != null)
                {
                    JObject jsonResult = JObject.Parse(accociateDetails.data.ToString());
                    workflowid = (string)jsonResult.SelectToken("workflowID");
                    associateid = (string)jsonResult.SelectToken("associateID");
                    // Either id being null or empty fails with error code 902704 and Invalid
                    // Parameter, without creating the association helper.
                    if (workflowid != null && workflowid != string.Empty && associateid != null && associateid != string.Empty)
                    {
                        AssociateWorkflow assoc = new AssociateWorkflow();
                        assoc.db = db;
                        assoc.loggeduser = loggeduser;
                        // A return value of 0 returns the structure. Any other value is passed
                        // through unchanged as errorcode, without a message.
                        returnval = assoc.AssociateActivity(workflowid, associateid, out wf);
                        if (returnval == 0)
                        { 
                            wfResponse.requeststatus = status.success;
                            wfResponse.data = wf;
                        }
                        else
                        {
                            wfResponse.requeststatus = status.failed;                            
                            wfResponse.errorcode = returnval;                            
                        }
                        assoc.Dispose();                       
                    }
                    else
                    {
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = 902704;
                        wfResponse.errormessage = "Invalid Parameter";
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch block only logs, with a prefixed message. The response is returned in
                // whatever state it had reached when the exception was thrown.
                errorlogger.logerror(ex);
                errorlogger.logmessage("AssociateWorkflow : " + ex.Message);
            }
            finally
            {
                wf = null;
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            return wfResponse;
        }
        #endregion
        #region "GetDelegateDefaultData"
        /// <summary>
        /// Returns the default values used to prefill a new delegate record. The request data is
        /// not read; only the session is needed.
        /// </summary>
        [HttpPost]
        [ActionName("GetDelegateDefaultData")]
        public response<DelegateItem> GetDelegateDefaultData([FromBody] request<string> delegateDetails)
        {
            response<DelegateItem> wfResponse = new response<DelegateItem>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            DelegateItem ditem = new DelegateItem();
            try
            {
                if (delegateDetails.sessionid == null || delegateDetails.sessionid == string.Empty || delegateDetails.companyid == null || delegateDetails.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(delegateDetails.sessionid, delegateDetails.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                DelegateSetting dsetting = new DelegateSetting();
                dsetting.db = db;
                dsetting.loggeduser = loggeduser;
                 
                // GetDefaultDelegateData returns 0 on success and fills the item through its out
                // parameter. Other values give a failed response and a logged message.
                if (dsetting.GetDefaultDelegateData(out ditem) == 0)
                {
                    wfResponse.data = ditem;
                    wfResponse.requeststatus = status.success;
                }
                else
                {
                    wfResponse.requeststatus = status.failed;
                    wfResponse.errormessage = "Error in getting default data for delegate";
                    errorlogger.logmessage("Error in getting default data for delegate");
                }               
                dsetting.Dispose();
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the action name prefixed to the message, and the
                // response is returned as it stood.
                errorlogger.logerror(ex, "GetDelegateDefaultData :: " + ex.Message);
            }
            finally
            {
                ditem = null;
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            return wfResponse;
        }
        #endregion
        #region "SaveDelegateItem"
        /// <summary>
        /// Creates a delegate record from a generic JSON object. The object is converted to a
        /// DelegateItem and saved; the returned data is 0 on success.
        /// </summary>
        [HttpPost]
        [ActionName("SaveDelegateItem")]
        public response<int> SaveDelegateItem([FromBody] request<jsonobject> saveDelegateItemRequest)
        {
            response<int> saveDelegateItemResponse = new response<int>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            int returnval = -1;
            try
            {
                if (saveDelegateItemRequest.sessionid == null || saveDelegateItemRequest.sessionid == string.Empty || saveDelegateItemRequest.companyid == null || saveDelegateItemRequest.companyid == string.Empty)
                {
                    saveDelegateItemResponse.errormessage = "session Empty";
                    return saveDelegateItemResponse;
                }
                csession.getsessionbyid(saveDelegateItemRequest.sessionid, saveDelegateItemRequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    saveDelegateItemResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    saveDelegateItemResponse.requeststatus = status.invalidsession;
                    return saveDelegateItemResponse;
                }
                if (loggeduser == null)
                {
                    saveDelegateItemResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    saveDelegateItemResponse.requeststatus = status.invalidsession;
                    return saveDelegateItemResponse;
                }
                if (saveDelegateItemRequest.data != null)
                {
                    object ojson = null;
                    ObjectJsonConversion ojsonconversion = new ObjectJsonConversion();
                    ojsonconversion.db = db;
                    ojsonconversion.loggedinuser = loggeduser;                    
                    // JsontoObject turns the generic JSON object into a typed object, and -1
                    // signals failure. Any other value leads to a cast to DelegateItem, where a
                    // different runtime type throws InvalidCastException and ends in the catch
                    // block.
                    returnval = ojsonconversion.JsontoObject(saveDelegateItemRequest.data, out ojson);

                    if (returnval != -1 && ojsonconversion != null)
                    {
                        DelegateItem ditem = new DelegateItem();
                        ditem = (DelegateItem)ojson;
                        DelegateSetting dsetting = new DelegateSetting();

                        dsetting.db = db;
                        dsetting.loggeduser = loggeduser;
                        // The save result is mapped to responses. 0 means success with data 0, 64
                        // means the delegate combination already exists and is returned as error
                        // code 64, and any other value gives a generic failure.
                        returnval=dsetting.SaveDelegateItem(ditem);
                        if (returnval == 0)
                        {                            
                            saveDelegateItemResponse.data = returnval;
                            saveDelegateItemResponse.requeststatus = status.success;
                        }
                        else if (returnval == 64)
                        {
                            saveDelegateItemResponse.requeststatus = status.failed;
                            saveDelegateItemResponse.errorcode = 64;
                            saveDelegateItemResponse.errormessage = "Designate Already Exists for this Combination";
                        }
                        else
                        {
                            saveDelegateItemResponse.requeststatus = status.failed;
                            saveDelegateItemResponse.errormessage = "Error in getting default data for delegate";
                            errorlogger.logmessage("Error in getting default data for delegate");
                        }
                        ojsonconversion.Dispose();
                        if (ojsonconversion != null)
                            ojsonconversion = null;
                        ojson = null;
                        ditem = null;
                        dsetting.Dispose();
                    }
                    else
                    {
                        // A failed conversion returns with data set to the conversion's return
                        // value, which is -1 here.
                        saveDelegateItemResponse.requeststatus = status.failed;
                        saveDelegateItemResponse.data = returnval;
                        return saveDelegateItemResponse;
                    }
                }
            }
            catch (Exception ex)
            {
                saveDelegateItemResponse.errormessage = "Error while Saving delegate item";
                saveDelegateItemResponse.requeststatus = status.failed;
                errorlogger.logerror(ex);
            }
            finally
            {
                // Unlike the other actions, the finally block nulls db and loggeduser whether or
                // not they were set.
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); }
                db = null;
                if (loggeduser != null) { loggeduser.Dispose(); }
                loggeduser = null;
            }
            return saveDelegateItemResponse;
        }
        #endregion
        #region "GetDelegateItem"
        /// <summary>
        /// Loads one delegate record by the id string in data.
        /// </summary>
        [HttpPost]
        [ActionName("GetDelegateItem")]
        public response<DelegateItem> GetDelegateItem([FromBody] request<string> delegateDetails)
        {
            response<DelegateItem> wfResponse = new response<DelegateItem>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            DelegateItem ditem = new DelegateItem();
            string id = string.Empty;
            try
            {
                if (delegateDetails.sessionid == null || delegateDetails.sessionid == string.Empty || delegateDetails.companyid == null || delegateDetails.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(delegateDetails.sessionid, delegateDetails.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                if (delegateDetails.data != null)
                {
                    id = delegateDetails.data;

                    DelegateSetting dsetting = new DelegateSetting();
                    dsetting.db = db;
                    dsetting.loggeduser = loggeduser;

                    // GetDelegateItem returns 0 on success and fills the item through its out
                    // parameter. Other values give a failed response and a logged message.
                    if (dsetting.GetDelegateItem(id,out ditem) == 0)
                    {
                        wfResponse.data = ditem;
                        wfResponse.requeststatus = status.success;
                    }
                    else
                    {
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errormessage = "Error in getting default data for delegate";
                        errorlogger.logmessage("Error in getting default data for delegate");
                    }
                    dsetting.Dispose();
                }
                else
                {
                    // A null id only logs a message. The response returns without a status set.
                    errorlogger.logmessage("error in input data");
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "GetDelegateDefaultData :: " + ex.Message);
            }
            finally
            {
                ditem = null;
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            return wfResponse;
        }
        #endregion
        #region "EditDelegateItem"
        /// <summary>
        /// Updates an existing delegate record, using the same conversion and result mapping as
        /// SaveDelegateItem but calling EditDelegateItem.
        /// </summary>
        [HttpPost]
        [ActionName("EditDelegateItem")]
        public response<int> EditDelegateItem([FromBody] request<jsonobject> editDelegateItemRequest)
        {
            response<int> saveDelegateItemResponse = new response<int>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            int returnval = -1;
            try
            {
                if (editDelegateItemRequest.sessionid == null || editDelegateItemRequest.sessionid == string.Empty || editDelegateItemRequest.companyid == null || editDelegateItemRequest.companyid == string.Empty)
                {
                    saveDelegateItemResponse.errormessage = "session Empty";
                    return saveDelegateItemResponse;
                }
                csession.getsessionbyid(editDelegateItemRequest.sessionid, editDelegateItemRequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    saveDelegateItemResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    saveDelegateItemResponse.requeststatus = status.invalidsession;
                    return saveDelegateItemResponse;
                }
                if (loggeduser == null)
                {
                    saveDelegateItemResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    saveDelegateItemResponse.requeststatus = status.invalidsession;
                    return saveDelegateItemResponse;
                }
                if (editDelegateItemRequest.data != null)
                {
                    object ojson = null;
                    ObjectJsonConversion ojsonconversion = new ObjectJsonConversion();
                    ojsonconversion.db = db;
                    ojsonconversion.loggedinuser = loggeduser;
                    returnval = ojsonconversion.JsontoObject(editDelegateItemRequest.data, out ojson);

                    if (returnval != -1 && ojsonconversion != null)
                    {
                        DelegateItem ditem = new DelegateItem();
                        ditem = (DelegateItem)ojson;
                        DelegateSetting dsetting = new DelegateSetting();

                        dsetting.db = db;
                        dsetting.loggeduser = loggeduser;
                        // A return value of 64 again means the edited combination collides with an
                        // existing delegate. It is reported with error code 64 and its own
                        // message.
                        returnval = dsetting.EditDelegateItem(ditem);
                        if (returnval == 0)
                        {
                            saveDelegateItemResponse.data = returnval;
                            saveDelegateItemResponse.requeststatus = status.success;
                        }
                        else if (returnval == 64)
                        {
                            saveDelegateItemResponse.requeststatus = status.failed;
                            saveDelegateItemResponse.errorcode = 64;
                            saveDelegateItemResponse.errormessage = "This combination of Delegate Already Exists";
                        }
                        else
                        {
                            saveDelegateItemResponse.requeststatus = status.failed;
                            saveDelegateItemResponse.errormessage = "Error in editing data for delegate";
                            errorlogger.logmessage("Error in editing data for delegate");
                        }
                        ojsonconversion.Dispose();
                        if (ojsonconversion != null)
                            ojsonconversion = null;
                        ojson = null;
                        ditem = null;
                        dsetting.Dispose();
                    }
                    else
                    {
                        saveDelegateItemResponse.requeststatus = status.failed;
                        saveDelegateItemResponse.data = returnval;
                        return saveDelegateItemResponse;
                    }
                }
            }
            catch (Exception ex)
            {
                saveDelegateItemResponse.errormessage = "Error while Editing delegate item";
                saveDelegateItemResponse.requeststatus = status.failed;
                errorlogger.logerror(ex);
            }
            finally
            {
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); }
                db = null;
                if (loggeduser != null) { loggeduser.Dispose(); }
                loggeduser = null;
            }
            return saveDelegateItemResponse;
        }
        #endregion
        #region "DeleteDelegateItem"
        /// <summary>
        /// Deletes the delegate record whose id is the string in data.
        /// </summary>
        [HttpPost]
        [ActionName("DeleteDelegateItem")]
        public response<int> DeleteDelegateItem([FromBody] request<string> delegateDetails)
        {
            response<int> wfResponse = new response<int>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();            
            int returnval = 0;
            string id = string.Empty;
            try
            {
                if (delegateDetails.sessionid == null || delegateDetails.sessionid == string.Empty || delegateDetails.companyid == null || delegateDetails.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(delegateDetails.sessionid, delegateDetails.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }
                if (delegateDetails.data != null)
                {
                    id = delegateDetails.data;

                    DelegateSetting dsetting = new DelegateSetting();
                    dsetting.db = db;
                    dsetting.loggeduser = loggeduser;

                    // The delete result is copied into data on both outcomes, so the caller sees
                    // the helper's code even on success, where it is 0.
                    returnval = dsetting.DeleteDelegateItem(id);
                    if ( returnval== 0)
                    {
                        wfResponse.data = returnval;
                        wfResponse.requeststatus = status.success;
                    }
                    else
                    {
                        wfResponse.data = returnval;
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errormessage = "Error in deleting data of delegate";
                        errorlogger.logmessage("Error in deleting data of delegate");
                    }
                    dsetting.Dispose();
                }
                else
                {
                    errorlogger.logmessage("error in input data");
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "DeleteDelegateItem :: " + ex.Message);
            }
            finally
            {                
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            return wfResponse;
        }
        #endregion
        #region MoveSettings
        /// <summary>
        /// This Method Used To Get Move Settings
        /// </summary>
        [HttpPost]
        [ActionName("MoveSettings")]
        public response<WfMove> MoveSettings([FromBody] request<WfMove> data)
        {
            // Loads the move configuration described by the request's WfMove and returns it.
            response<WfMove> response = new response<WfMove>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            MoveSetting workflow = new MoveSetting();
            WfMove move = new WfMove();

            try
            {
                if (data.sessionid == null || data.sessionid == string.Empty || data.companyid == null || data.companyid == string.Empty)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                csession.getsessionbyid(data.sessionid, data.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loggedinuser == null)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }

                workflow.db = db;
                workflow.loggeduser = loggedinuser;
                // LoadMoveSettings returns the configuration object. A null result is turned into
                // an exception so the catch block logs it and reports failed with the message
                // "Error in getting data".
                move = workflow.LoadMoveSettings(data.data);

                if (move == null)
                {
                    throw new Exception("Error in getting data");
                }

                response.data = move;
                response.requeststatus = status.success;

                return response;
            }
            catch (Exception ex)
            {
                // The stack trace is passed to the logger along with the exception. The caller
                // receives the exception message and null data.
                errorlogger.logerror(ex, ex.StackTrace);
                response.data = null;
                response.requeststatus = status.failed;
                response.errormessage = ex.Message;
                return response;
            }
            finally
            {
                // The response was already evaluated for return before the finally block runs. The
                // move actions release every non-null object through Dispose, including the
                // database handle, instead of calling close.
                response = null;
                if (csession != null)
                {
                    csession.Dispose();
                }
                csession = null;
                if (db != null)
                {
                    db.Dispose();
                }
                db = null;
                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                }
                loggedinuser = null;
                if (workflow != null)
                {
                    workflow.Dispose();
                }
                workflow = null;

            }
        }

        /// <summary>
        /// This method used to save move settings
        /// </summary>
        [HttpPost]
        [ActionName("SaveMoveSettings")]
        public response<WfMove> SaveMoveSettings([FromBody] request<WfMove> data)
        {
            // Adds or updates a move configuration depending on the actionType carried in the
            // body.
            response<WfMove> response = new response<WfMove>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            MoveSetting workflow = new MoveSetting();
            int returnval = -1;

            try
            {
                // A missing body is turned into an exception before any session lookup, so it is
                // reported through the catch block as failed.
                if (data == null)
                {
                    throw new Exception("data parameter empty for move settings");
                }

                if (data.sessionid == null || data.sessionid == string.Empty || data.companyid == null || data.companyid == string.Empty)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                csession.getsessionbyid(data.sessionid, data.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loggedinuser == null)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                WfMove move = data.data;
                if (move == null)
                {
                    throw new Exception("data parameter empty for move settings");
                }
                workflow.db = db;
                workflow.loggeduser = loggedinuser;
                // actionType is compared upper-cased. "save" calls AddMoveActivity and "Update"
                // calls UpdateMoveSettings. Any other value leaves returnval at -1, which ends in
                // failure, and a null actionType throws at ToUpper.
                if (move.actionType.ToUpper() == "SAVE")
                {
                    returnval = workflow.AddMoveActivity(move);
                }
                if (move.actionType.ToUpper() == "UPDATE")
                {
                    returnval = workflow.UpdateMoveSettings(move);
                }
                if (returnval == 0)
                {
                    response.requeststatus = status.success;
                    response.data = data.data;
                }
                else
                {
                    // Code 63 is kept as the error code before the exception is thrown. The catch
                    // block sets only the status and message, so the caller still sees 63.
                    if (returnval == 63)
                    {
                        response.errorcode = 63;
                    }
                    throw new Exception("Error in adding move configuration");
                }
                return response;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
                response.requeststatus = status.failed;
                // For the save, update and remove actions, the error message returned to the
                // caller is the stack trace text rather than the exception message.
                response.errormessage = ex.StackTrace;

                return response;
            }
            finally
            {
                response = null;
                if (csession != null)
                {
                    csession.Dispose();
                }
                csession = null;
                if (db != null)
                {
                    db.Dispose();
                }
                db = null;
                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                }
                loggedinuser = null;
                if (workflow != null)
                {
                    workflow.Dispose();
                }
                workflow = null;
            }
        }

        /// <summary>
        /// This Method SaveMoveStatus to SaveMoveStatus
        /// </summary>
        [HttpPost]
        [ActionName("UpdateMoveStatus")]
        public response<WfMove> UpdateMoveStatus([FromBody] request<WfMove> data)
        {
            // Updates only the status of a move configuration. Any nonzero result from
            // UpdateMoveStatus becomes an exception that is reported through the catch block.
            response<WfMove> response = new response<WfMove>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();

            MoveSetting workflow = new MoveSetting();
            try
            {
                if (data == null)
                {
                    throw new Exception("data parameter empty for move settings");
                }

                if (data.sessionid == null || data.sessionid == string.Empty || data.companyid == null || data.companyid == string.Empty)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                csession.getsessionbyid(data.sessionid, data.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loggedinuser == null)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                WfMove move = data.data;
                if (move == null)
                {
                    throw new Exception("data parameter empty for move settings");
                }
                workflow.db = db;
                workflow.loggeduser = loggedinuser;

                // The request's WfMove is passed straight to the helper. On success the same
                // object is echoed back as data.
                if (workflow.UpdateMoveStatus(move) == 0)
                {
                    response.requeststatus = status.success;
                    response.data = data.data;
                }                
                else
                {
                    throw new Exception("Error in adding move configuration");
                }

                return response;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
                response.requeststatus = status.failed;
                response.errormessage = ex.StackTrace;

                return response;
            }
            finally
            {
                response = null;
                if (csession != null)
                {
                    csession.Dispose();
                }
                csession = null;
                if (db != null)
                {
                    db.Dispose();
                }
                db = null;
                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                }
                loggedinuser = null;
                if (workflow != null)
                {
                    workflow.Dispose();
                }
                workflow = null;
            }
        }

        /// <summary>
        /// This method used to remove  move settings
        /// </summary>
        [HttpPost]
        [ActionName("RemoveMoveSettings")]
        public response<string> RemoveMoveSettings([FromBody] request<string> moveId)
        {
            // Deletes the move configuration whose id is the string in data, inside a database
            // transaction.
            response<string> response = new response<string>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            MoveSetting workflow = new MoveSetting();
           
            try
            {
                if (moveId == null)
                {
                    throw new Exception("data parameter empty for move settings");
                }

                if (moveId.sessionid == null || moveId.sessionid == string.Empty || moveId.companyid == null || moveId.companyid == string.Empty)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                csession.getsessionbyid(moveId.sessionid, moveId.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loggedinuser == null)
                {
                    response.requeststatus = status.invalidsession;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                string data = string.Empty; 
                data = moveId.data;
                // A blank or whitespace-only id is rejected through an exception before the helper
                // is given the database handle.
                if (string.IsNullOrWhiteSpace(data))
                {
                    throw new Exception("data parameter empty for removing move settings");
                }
                workflow.db = db;
                workflow.loggeduser = loggedinuser;

                // A transaction is started only if the handle is not already in one, which is
                // shown by transactionstatus being 1.
                if (workflow.db.transactionstatus != 1) { workflow.db.begintran(); }

                if (workflow.DeleteMoveSettings(data) == 0)
                {
                    // The commit happens only when DeleteMoveSettings returns 0 and the handle
                    // still reports an open transaction. On a failure the code throws without
                    // committing, and the handle is then disposed in the finally block.
                    if (workflow.db.transactionstatus == 1) { workflow.db.committran(); }
                    response.requeststatus = status.success;
                    response.data = moveId.data;
                }
                else
                {
                    throw new Exception("Error in removing move configuration");
                }
                return response;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
                response.requeststatus = status.failed;
                response.errormessage = ex.StackTrace;

                return response;
            }
            finally
            {
                response = null;
                if (csession != null)
                {
                    csession.Dispose();
                }
                csession = null;
                if (db != null)
                {
                    db.Dispose();
                }
                db = null;
                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                }
                loggedinuser = null;
                if (workflow != null)
                {
                    workflow.Dispose();
                }
                workflow = null;
            }
        }
        #endregion
        #region "GetWorkflowHistoryWithFiles"
        /// <summary>
        /// This method will provode the workflow history view with its files
        /// </summary>
        /// <param name="historyrequest">workflow id and definition id</param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("GetWorkflowHistoryWithFiles")]
        public response<List<WfHistoryData>> GetWorkflowHistoryWithFiles([FromBody]request<object> historyrequest)
        {
            // Same flow as GetWorkflowHistory, but it returns history entries that include their
            // files, as a typed list rather than rows wrapped in a ViewDataset.
            response<List<WfHistoryData>> wfResponse = new response<List<WfHistoryData>>();
            checksession csession = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();
            ViewJson view = new ViewJson();
            object requestdata = new object();
            string workflowid = string.Empty;
            string workflowdefid = string.Empty;
            int returnval = -1;
            List<WfHistoryData> wfdataset = null;
            try
            {
                if (historyrequest.sessionid == null || historyrequest.sessionid == string.Empty || historyrequest.companyid == null || historyrequest.companyid == string.Empty)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                csession.getsessionbyid(historyrequest.sessionid, historyrequest.companyid, out db, out loggeduser);
                if (db == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return wfResponse;
                }
                if (loggeduser == null)
                {
                    wfResponse.requeststatus = status.invalidsession;
                    wfResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return wfResponse;
                }

                if (historyrequest.data != null)
                {
                    JObject jsonResult = JObject.Parse(historyrequest.data.ToString());
                    workflowid = (string)jsonResult.SelectToken("workflowID");
                    workflowdefid = (string)jsonResult.SelectToken("definitionID");
                    // Both ids must be present and non-empty. Otherwise the caller gets "Invalid
                    // Request data" with error code -1, because the view helper was never called.
                    if (workflowid != null && workflowid != string.Empty && workflowdefid != null && workflowdefid != string.Empty)
                    {
                        view.db = db;
                        view.loggedinuser = loggeduser;
                        // GetWorkflowHistoryViewWithFiles fills the typed list through its out
                        // parameter. A return value of 0 with a null list is reported as failed
                        // "Empty data", while an empty list counts as success.
                        returnval = view.GetWorkflowHistoryViewWithFiles(workflowid, workflowdefid, out wfdataset);

                        if (returnval == 0)
                        {
                            if (wfdataset != null)
                            {
                                wfResponse.requeststatus = status.success;                             
                                wfResponse.data = wfdataset;
                            }
                            else
                            {
                                wfResponse.requeststatus = status.failed;
                                wfResponse.errormessage = "Empty data";
                            }
                        }
                        else
                        {
                            wfResponse.requeststatus = status.failed;
                            wfResponse.errorcode = returnval;
                            wfResponse.errormessage = "Error while fetching the data";
                        }
                    }
                    else
                    {
                        wfResponse.requeststatus = status.failed;
                        wfResponse.errorcode = returnval;
                        wfResponse.errormessage = "Invalid Request data";
                    }
                }
                else
                {
                    wfResponse.requeststatus = status.failed;
                    wfResponse.errorcode = returnval;
                    wfResponse.errormessage = "Invalid Parameter data";
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                wfResponse.errormessage = ex.Message;

                wfResponse.requeststatus = status.failed;
                wfResponse.data = null;
            }
            finally
            {
                // Disposes the view helper and clears the list reference, then releases the
                // session, database and user like the other actions.
                view.Dispose(); view = null;                
                wfdataset = null;
                csession.Dispose(); csession = null;
                if (db != null) { db.close(); db = null; }
                if (loggeduser != null) { loggeduser.Dispose(); loggeduser = null; }
            }
            return wfResponse;
        }

        #endregion
    }
}
