/*
 * Exposes POST actions that run workflow operations (forward, forward-and-return, terminate, pull
 * back, move) and lookups (activity list, user list, pull-back permission) for the user behind a
 * session. Every action follows the same path. It checks that sessionid and companyid are present,
 * then resolves a database connection and user through checksession.getsessionbyid and rejects the
 * call if either is null. Next it reads the payload, hands the connection and user to a helper
 * object (WorkflowExtendedFunctions, MoveSetting or DelegateSetting), and maps the helper's
 * integer result onto the response status. A finally block disposes the session objects and the
 * helper on every exit, including the early returns.
 */
using Fendetec.Artwork;
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5.Session;
using Fendetec.Version5.workflow;
using Fendetec.Version5.workflowmove;
using Fendetec.Version5.workflowview;
using Fendetec.Workflow;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace valrilio.Controllers.workflow
{
    /// <summary>
    /// The controller has no fields, so each action builds and disposes its own connection, user
    /// and helper objects, and no state carries from one request to the next.
    /// </summary>
    public class WorkflowExtendedSettingController : ApiController
    {
        /// <summary>
        /// Forwards an existing package. The package is loaded first only to read its definition
        /// id, and that id is passed to WorkflowExtendedFunctions.ForwardRequest together with the
        /// participant list and XML from the JSON payload.
        /// </summary>
        [HttpPost]
        [ActionName("ForwardWorkflow")]
        public response<Int32> ForwardWorkflow([FromBody]Fendetec.Version5.Session.request<Object> forwardRequest)
        {
            response<Int32> r = new response<Int32>();
            checksession cs = new checksession();
            // The db and u built here are replaced through the out parameters of getsessionbyid.
            // The finally block therefore disposes the pair the lookup returned, or these
            // originals if an exception was thrown before the lookup.
            karomidb db = new karomidb();
            user u = new user();
            string pakid = string.Empty;
            string partlist = string.Empty;
            string xml = string.Empty;
            string definitionId = string.Empty;
            WorkflowExtendedFunctions wff = new WorkflowExtendedFunctions();
            // Starts at -1 so that failure paths reached before any helper call still put a
            // defined code into r.data.
            Int32 errorCode = -1;

            try
            {
                // A null forwardRequest makes this line throw a NullReferenceException. The catch
                // block below turns that into a FAILED response.
                if (forwardRequest.sessionid == null || forwardRequest.sessionid == String.Empty || forwardRequest.companyid == null || forwardRequest.companyid == String.Empty)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                // Only after this call do db and u refer to the session's connection and user. The
                // two null checks below separate a missing connection from a missing user by their
                // error message.
                cs.getsessionbyid(forwardRequest.sessionid, forwardRequest.companyid, out db, out u);

                if (db == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                if (u == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONUSER_INVALID";
                    return r;
                }
                // A missing payload is reported through r.errorcode (901104). The later failures
                // in this action report their code through r.data instead.
                if (forwardRequest.data != null)
                {
                    // The untyped payload is turned back into JSON text and parsed. A payload that
                    // is not a JSON object makes JObject.Parse throw, which ends in the catch
                    // block.
                    var json_data = JObject.Parse(forwardRequest.data.ToString());
                    partlist = (string)json_data.SelectToken("participantList");
                    // SelectToken is case-sensitive. This action reads "packageID" with capital
                    // ID, while PullbackWorkflow and MoveWorkflow read "packageId". A missing key
                    // yields null rather than an exception.
                    pakid = (string)json_data.SelectToken("packageID");
                    xml = (string)json_data.SelectToken("participantXml");
                    // The helper works on the session's connection and user, so both must be set
                    // before any of its methods is called.
                    wff.db = db;
                    wff.loggeduser = u;
                    // A null or empty package id skips every helper call and returns FAILED with
                    // r.data still at -1.
                    if ((pakid != null) && (pakid != string.Empty))
                    {
                        package pkg = new package(); pkg.db = db; pkg.loggedinuser = u;
                        // The return code of load decides the branch. For example, a failed load
                        // sends its own code back in r.data through the else branch below.
                        errorCode = pkg.load(pakid);
                        if (errorCode == ResponseErrorCodes.ERR_SUCCESS)
                        {
                            definitionId = pkg.definitionid;
                            if (pkg != null)
                            {
                                // The package is released before forwarding, so only the copied
                                // definitionId is used afterwards.
                                pkg.Dispose();
                                pkg = null;
                            }
                            // errorCode is overwritten with the forward result, so a later failure
                            // reports the forward code rather than the load code.
                            errorCode=wff.ForwardRequest(partlist, xml, definitionId);
                            if (errorCode == ResponseErrorCodes.ERR_SUCCESS)
                            {
                                r.requeststatus = Fendetec.Artwork.status.SUCCESS;
                                // On success r.data carries the success code itself, not a package
                                // or count.
                                r.data = errorCode;
                                return r;
                            }
                            r.requeststatus = Fendetec.Artwork.status.FAILED;
                            r.data = errorCode;
                            r.errormessage = "Error while forwarding the request";
                            return r;
                        }
                        else
                        {
                            r.requeststatus = Fendetec.Artwork.status.FAILED;
                            r.data = errorCode;
                            r.errormessage = "Error while forwarding the request";
                            return r;
                        }
                    }
                    else
                    {
                        r.requeststatus = Fendetec.Artwork.status.FAILED;
                        r.data = errorCode;
                        r.errormessage = "Error while forwarding the request";
                        return r;
                    }
                }
                else
                {
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.errorcode = 901104;
                    r.errormessage = "Invalid Parameter";
                    return r;
                }
            }
            catch (Exception e)
            {
                // The whole exception is logged. r.data holds the last code assigned before the
                // throw: -1 if nothing had run yet, or the load result if ForwardRequest threw.
                errorlogger.logerror(e);
                r.requeststatus = Fendetec.Artwork.status.FAILED;
                r.data = errorCode;
                r.errormessage = "Error while forwarding the request";
                return r;
            }
            finally
            {
                // This block runs after every return above, so session failures and exceptions
                // release the same objects as a successful call.
                forwardRequest = null;
                if (cs != null)
                {
                    cs.Dispose();
                    cs = null;
                }
                if (db != null)
                {
                    // The connection is always disposed and closed here. Nothing after the action
                    // may keep using db.
                    db.Dispose();
                    db.close();
                    db = null;
                }
                if (u != null)
                {
                    u.Dispose();
                    u = null;
                }
                if (wff != null)
                {
                    wff.Dispose();
                    wff = null;
                }
            }
        }

        /// <summary>
        /// Unlike ForwardWorkflow, it takes the definition id straight from the payload and loads
        /// no package. WorkflowExtendedFunctions.ForwardAndReturnRequest hands back a package id
        /// through an out parameter, and the response returns that id as its data.
        /// </summary>
        [HttpPost]
        [ActionName("ForwardAndReturnWorkflow")]
        public response<String> ForwardAndReturnWorkflow([FromBody]Fendetec.Version5.Session.request<Object> forwardRequest)
        {
            response<String> r = new response<String>();
            checksession cs = new checksession();
            karomidb db = new karomidb();
            user u = new user();
            string definitionID = string.Empty;
            string partlist = string.Empty;
            string xml = string.Empty;
            string packageId = string.Empty;
            WorkflowExtendedFunctions wff = new WorkflowExtendedFunctions();
            Int32 errorCode = -1;

            try
            {
                if (forwardRequest.sessionid == null || forwardRequest.sessionid == String.Empty || forwardRequest.companyid == null || forwardRequest.companyid == String.Empty)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                cs.getsessionbyid(forwardRequest.sessionid, forwardRequest.companyid, out db, out u);

                if (db == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                if (u == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONUSER_INVALID";
                    return r;
                }
                if (forwardRequest.data != null)
                {
                    var json_data = JObject.Parse(forwardRequest.data.ToString());
                    partlist = (string)json_data.SelectToken("participantList");
                    // The key is "definitionID" with capital ID. If it is absent, null is passed
                    // on to the helper.
                    definitionID = (string)json_data.SelectToken("definitionID");
                    xml = (string)json_data.SelectToken("participantXml");
                    wff.db = db;
                    wff.loggeduser = u;
                    // packageId is an out argument, so the helper writes into this local directly.
                    // Any value it wrote is returned in r.data on both the success and the failure
                    // path.
                    errorCode = wff.ForwardAndReturnRequest(partlist, xml, definitionID, out packageId);

                    if (errorCode == ResponseErrorCodes.ERR_SUCCESS)
                    {
                        r.requeststatus = Fendetec.Artwork.status.SUCCESS;
                        r.data = packageId;
                        // Here the result code goes into r.errorcode, because r.data is taken by
                        // the package id string.
                        r.errorcode = errorCode;
                        return r;
                    }
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.data = packageId;
                    r.errorcode = errorCode;
                    r.errormessage = "Error while forwarding the request";
                    return r;
                }
                else
                {
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.errorcode = 901104;
                    r.errormessage = "Invalid Parameter";
                    return r;
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
                r.requeststatus = Fendetec.Artwork.status.FAILED;
                // If the helper threw, errorCode is still -1 because its assignment never
                // completed. packageId is the empty string unless the helper had already written
                // to it.
                r.data = packageId;
                r.errorcode = errorCode;
                r.errormessage = "Error while forwarding the request";
                return r;
            }
            finally
            {
                forwardRequest = null;
                if (cs != null)
                {
                    cs.Dispose();
                    cs = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db.close();
                    db = null;
                }
                if (u != null)
                {
                    u.Dispose();
                    u = null;
                }
                if (wff != null)
                {
                    wff.Dispose();
                    wff = null;
                }
            }
        }

        /// <summary>
        /// The payload is a plain string holding the package id, not JSON. Both null and empty
        /// strings are rejected as an invalid parameter.
        /// </summary>
        [HttpPost]
        [ActionName("TerminateWorkflow")]
        public response<Int32> TerminateWorkflow([FromBody]Fendetec.Version5.Session.request<String> terminateRequest)
        {
            response<Int32> r = new response<Int32>();
            checksession cs = new checksession();
            karomidb db = new karomidb();
            user u = new user();
            string pakid = string.Empty;
            WorkflowExtendedFunctions wff = new WorkflowExtendedFunctions();
            Int32 errorCode = -1;

            try
            {
                if (terminateRequest.sessionid == null || terminateRequest.sessionid == String.Empty || terminateRequest.companyid == null || terminateRequest.companyid == String.Empty)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                cs.getsessionbyid(terminateRequest.sessionid, terminateRequest.companyid, out db, out u);

                if (db == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                if (u == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONUSER_INVALID";
                    return r;
                }
                if (terminateRequest.data != null && terminateRequest.data != string.Empty)
                {
                    pakid = terminateRequest.data;
                    wff.db = db;
                    wff.loggeduser = u;
                    // The package id is passed unchanged to
                    // WorkflowExtendedFunctions.TerminateRequest, and its return code becomes
                    // r.data on both success and failure.
                    errorCode = wff.TerminateRequest(pakid);
                    if (errorCode == ResponseErrorCodes.ERR_SUCCESS)
                    {
                        r.requeststatus = Fendetec.Artwork.status.SUCCESS;
                        r.data = errorCode;
                        return r;
                    }
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.data = errorCode;
                    r.errormessage = "Error while terminating the request";
                    return r;
                }
                else
                {
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.errorcode = 901104;
                    r.errormessage = "Invalid Parameter";
                    return r;
                }
            }
            catch (Exception e)
            {
                // The message differs from the forward actions so that logs and clients can tell a
                // terminate failure apart from the others.
                errorlogger.logerror(e);
                r.requeststatus = Fendetec.Artwork.status.FAILED;
                r.data = errorCode;
                r.errormessage = "Error while terminating the request";
                return r;
            }
            finally
            {
                terminateRequest = null;
                if (cs != null)
                {
                    cs.Dispose();
                    cs = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db.close();
                    db = null;
                }
                if (u != null)
                {
                    u.Dispose();
                    u = null;
                }
                if (wff != null)
                {
                    wff.Dispose();
                    wff = null;
                }
            }
        }

        /// <summary>
        /// Pulls back a work item. It reads "packageId" and "workitemId" (lower-case i in "item")
        /// from the JSON payload and passes both to WorkflowExtendedFunctions.PullbackRequest.
        /// </summary>
        [HttpPost]
        [ActionName("PullbackWorkflow")]
        public response<Int32> PullbackWorkflow([FromBody]Fendetec.Version5.Session.request<Object> pullbackRequest)
        {
            response<Int32> r = new response<Int32>();
            checksession cs = new checksession();
            karomidb db = new karomidb();
            user u = new user();
            string pakid = string.Empty;
            string workItemId = string.Empty;
            WorkflowExtendedFunctions wff = new WorkflowExtendedFunctions();
            Int32 errorCode = -1;

            try
            {
                if (pullbackRequest.sessionid == null || pullbackRequest.sessionid == String.Empty || pullbackRequest.companyid == null || pullbackRequest.companyid == String.Empty)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                cs.getsessionbyid(pullbackRequest.sessionid, pullbackRequest.companyid, out db, out u);

                if (db == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                if (u == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONUSER_INVALID";
                    return r;
                }
                if (pullbackRequest.data != null)
                {
                    var json_data = JObject.Parse(pullbackRequest.data.ToString());
                    pakid = (string)json_data.SelectToken("packageId");
                    // A missing key gives null, and no check is made here. Null ids reach
                    // PullbackRequest as they are, and the helper's result code decides the
                    // response.
                    workItemId = (string)json_data.SelectToken("workitemId");
                    wff.db = db;
                    wff.loggeduser = u;
                    // The helper's result code is returned in r.data whether it signals success or
                    // failure. Any other code produces FAILED with the pull-back message.
                    errorCode = wff.PullbackRequest(pakid, workItemId);
                    if (errorCode == ResponseErrorCodes.ERR_SUCCESS)
                    {
                        r.requeststatus = Fendetec.Artwork.status.SUCCESS;
                        r.data = errorCode;
                        return r;
                    }
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.data = errorCode;
                    r.errormessage = "Error while pullback the request";
                    return r;
                }
                else
                {
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.errorcode = 901104;
                    r.errormessage = "Invalid Parameter";
                    return r;
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
                r.requeststatus = Fendetec.Artwork.status.FAILED;
                r.data = errorCode;
                r.errormessage = "Error while pullback the request";
                return r;
            }
            finally
            {
                pullbackRequest = null;
                if (cs != null)
                {
                    cs.Dispose();
                    cs = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db.close();
                    db = null;
                }
                if (u != null)
                {
                    u.Dispose();
                    u = null;
                }
                if (wff != null)
                {
                    wff.Dispose();
                    wff = null;
                }
            }
        }

        /// <summary>
        /// Moves a package to another activity. It reads "packageId" and "activityId" from the JSON
        /// payload and passes them to WorkflowExtendedFunctions.MoveRequest.
        /// </summary>
        [HttpPost]
        [ActionName("MoveWorkflow")]
        public response<Int32> MoveWorkflow([FromBody]Fendetec.Version5.Session.request<Object> moveRequest)
        {
            response<Int32> r = new response<Int32>();
            checksession cs = new checksession();
            karomidb db = new karomidb();
            user u = new user();
            string pakid = string.Empty;
            string activityId = string.Empty;
            WorkflowExtendedFunctions wff = new WorkflowExtendedFunctions();
            Int32 errorCode = -1;

            try
            {
                if (moveRequest.sessionid == null || moveRequest.sessionid == String.Empty || moveRequest.companyid == null || moveRequest.companyid == String.Empty)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;

                }
                cs.getsessionbyid(moveRequest.sessionid, moveRequest.companyid, out db, out u);
                if (db == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;

                }
                if (u == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONUSER_INVALID";
                    return r;

                }
                if (moveRequest.data != null)
                {
                    var json_data = JObject.Parse(moveRequest.data.ToString());
                    pakid = (string)json_data.SelectToken("packageId");
                    activityId = (string)json_data.SelectToken("activityId");
                    wff.db = db;
                    wff.loggeduser = u;
                    // As in the other actions, only an exact match with ERR_SUCCESS counts as
                    // success. Every other value is returned in r.data under FAILED.
                    errorCode = wff.MoveRequest(pakid, activityId);
                    if (errorCode == ResponseErrorCodes.ERR_SUCCESS)
                    {
                        r.requeststatus = Fendetec.Artwork.status.SUCCESS;
                        r.data = errorCode;
                        return r;
                    }
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.data = errorCode;
                    r.errormessage = "Error while move the request";
                    return r;
                }
                else
                {
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.errorcode = 901104;
                    r.errormessage = "Invalid Parameter";
                    return r;
                }
            }
            catch (Exception e)
            {
                // Exceptions from parsing or from MoveRequest are logged in full. The reported
                // r.data is -1 unless MoveRequest had already returned.
                errorlogger.logerror(e);
                r.requeststatus = Fendetec.Artwork.status.FAILED;
                r.data = errorCode;
                r.errormessage = "Error while move the request";
                return r;
            }
            finally
            {
                moveRequest = null;
                if (cs != null)
                {
                    cs.Dispose();
                    cs = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db.close();
                    db = null;
                }
                if (u != null)
                {
                    u.Dispose();
                    u = null;
                }
                if (wff != null)
                {
                    wff.Dispose();
                    wff = null;
                }


            }
        }

        /// <summary>
        /// Uses MoveSetting rather than WorkflowExtendedFunctions. It reads "packageId" and
        /// "applicationId" from the JSON payload and returns the Activity list the helper produces.
        /// </summary>
        [HttpPost]
        [ActionName("GetActivityList")]
        public response<List<Activity>> GetActivityList([FromBody]Fendetec.Version5.Session.request<Object> moveRequest)
        {
            response<List<Activity>> r = new response<List<Activity>>();
            checksession cs = new checksession();
            karomidb db = new karomidb();
            user u = new user();
            string pakid = string.Empty;
            string applicationId = string.Empty;
            // MoveSetting needs the same db and loggeduser setup as the workflow helper, and it is
            // disposed in the finally block.
            MoveSetting ms = new MoveSetting();
            List<Activity> activities = new List<Activity>();

            try
            {
                if (moveRequest.sessionid == null || moveRequest.sessionid == String.Empty || moveRequest.companyid == null || moveRequest.companyid == String.Empty)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;

                }
                cs.getsessionbyid(moveRequest.sessionid, moveRequest.companyid, out db, out u);
                if (db == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;

                }
                if (u == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONUSER_INVALID";
                    return r;

                }
                if (moveRequest.data != null)
                {
                    var json_data = JObject.Parse(moveRequest.data.ToString());
                    pakid = (string)json_data.SelectToken("packageId");
                    applicationId = (string)json_data.SelectToken("applicationId");
                    ms.db = db;
                    ms.loggeduser = u;

                    // The out argument replaces the empty list created above. On failure, r.data
                    // receives whatever list the helper left behind rather than the original empty
                    // one.
                    if (ms.GetActivityList(applicationId, pakid, out activities) == ResponseErrorCodes.ERR_SUCCESS)
                    {
                        r.requeststatus = Fendetec.Artwork.status.SUCCESS;
                        r.data = activities;
                        return r;
                    }
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.data = activities;
                    r.errormessage = "Error while fetching the activity list";
                    return r;
                }
                else
                {
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.errorcode = 901104;
                    r.errormessage = "Invalid Parameter";
                    return r;
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
                r.requeststatus = Fendetec.Artwork.status.FAILED;
                // If the exception happened before GetActivityList assigned its out value, this is
                // still the empty list created at the start.
                r.data = activities;
                r.errormessage = "Error while fetching the activity list";
                return r;
            }
            finally
            {
                moveRequest = null;
                if (cs != null)
                {
                    cs.Dispose();
                    cs = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db.close();
                    db = null;
                }
                if (u != null)
                {
                    u.Dispose();
                    u = null;
                }
                if (ms != null)
                {
                    ms.Dispose();
                    ms = null;
                }
                if (activities != null)
                {
                    // Setting the local to null does not clear r.data, because the response keeps
                    // its own reference to the list.
                    activities = null;
                }


            }
        }

        /// <summary>
        /// Needs only the session fields. The payload is never read, and
        /// DelegateSetting.LoadAllUsers returns every user it loads as DelegateData entries.
        /// </summary>
        [HttpPost]
        [ActionName("GetUserList")]
        public response<List<DelegateData>> GetUserList([FromBody]Fendetec.Version5.Session.request<Object> RequestDetails)
        {
            response<List<DelegateData>> r = new response<List<DelegateData>>();
            checksession cs = new checksession();
            karomidb db = new karomidb();
            user u = new user();
            DelegateSetting ds = new DelegateSetting();
            List<DelegateData> li = new List<DelegateData>();
            try
            {
                if (RequestDetails.sessionid == null || RequestDetails.sessionid == String.Empty || RequestDetails.companyid == null || RequestDetails.companyid == String.Empty)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                cs.getsessionbyid(RequestDetails.sessionid, RequestDetails.companyid, out db, out u);
                if (db == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                if (u == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONUSER_INVALID";
                    return r;
                }
                ds.db = db;
                ds.loggeduser = u;
                // Success is decided solely by LoadAllUsers' code. On failure the list is not
                // returned and only the error message is set.
                if (ds.LoadAllUsers(out li) == ResponseErrorCodes.ERR_SUCCESS)
                {
                    r.requeststatus = Fendetec.Artwork.status.SUCCESS;
                    r.errormessage = "";
                    r.data = li;
                    return r;
                }
                else
                {
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.errormessage = "Error while Getting User List";
                    return r;
                }
            }
            catch (System.Exception e)
            {
                // Only the exception message is logged here, through logmessage rather than
                // logerror. The response gets FAILED with no error message or data.
                errorlogger.logmessage("Exception :" + e.Message);
                r.requeststatus = Fendetec.Artwork.status.FAILED;
                return r;
            }
            finally
            {
                // Nulling the local leaves r.data unchanged, since the response already holds the
                // list reference.
                li = null;
                if (ds != null)
                { ds.Dispose(); ds = null; }
                if (cs != null)
                {
                    cs.Dispose();
                    cs = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db.close();
                    db = null;
                }
                if (u != null)
                {
                    u.Dispose();
                    u = null;
                }
            }
        }

        /// <summary>
        /// Reports pull-back permission for the request ids in the payload. The permission string
        /// filled by WorkflowExtendedFunctions.CheckPullbackAccess is returned as data on both
        /// success and failure.
        /// </summary>
        [HttpPost]
        [ActionName("CheckPullbackRights")]
        public response<String> CheckPullbackRights([FromBody]Fendetec.Version5.Session.request<Object> RequestDetails)
        {
            response<String> r = new response<String>();
            checksession cs = new checksession();
            karomidb db = new karomidb();
            user u = new user();
            WorkflowExtendedFunctions wff = new WorkflowExtendedFunctions();
            Int32 errorCode = -1;
            string permission = string.Empty;

            try
            {
                if (RequestDetails.sessionid == null || RequestDetails.sessionid == String.Empty || RequestDetails.companyid == null || RequestDetails.companyid == String.Empty)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                cs.getsessionbyid(RequestDetails.sessionid, RequestDetails.companyid, out db, out u);
                if (db == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONDB_INVALID";
                    return r;
                }
                if (u == null)
                {
                    r.requeststatus = Fendetec.Artwork.status.INVALIDSESSION;
                    r.errormessage = "DMS.SESSIONUSER_INVALID";
                    return r;
                }
                if (RequestDetails.data != null)
                {
                    // The payload is not parsed as JSON. Its string form is passed on as-is, so
                    // the format of the id list is whatever CheckPullbackAccess expects.
                    String requestIds = Convert.ToString(RequestDetails.data);
                    wff.db = db;
                    wff.loggeduser = u;
                    errorCode = wff.CheckPullbackAccess(requestIds, out permission);
                }
                // When data is null, no helper runs. errorCode stays -1, permission stays empty,
                // and the outcome depends only on how -1 compares with ERR_SUCCESS.
                if (errorCode == ResponseErrorCodes.ERR_SUCCESS)
                {
                    r.requeststatus = Fendetec.Artwork.status.SUCCESS;
                    r.data = permission;
                    return r;
                }
                else
                {
                    // This failure path sets no error message. Callers only see FAILED and
                    // whatever permission text the helper produced.
                    r.requeststatus = Fendetec.Artwork.status.FAILED;
                    r.data = permission;
                    return r;
                }
            }
            catch (Exception)
            {
                r.requeststatus = Fendetec.Artwork.status.FAILED;
                r.errormessage = "Invalid Data";
                r.data = permission;
                return r;
            }
            finally
            {
                // The helper is disposed before the session objects it was given, which is the
                // reverse of the order used by the other actions.
                if (wff != null)
                {
                    wff.Dispose();
                    wff = null;
                }
                if (cs != null)
                {
                    cs.Dispose();
                    cs = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db.close();
                    db = null;
                }
                if (u != null)
                {
                    u.Dispose();
                    u = null;
                }
            }
        }
    }
}
