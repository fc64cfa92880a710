/*
 * Provides Web API POST actions that return admin tree, view and dashboard data as JSON. Each
 * action first rejects a request that has no session or company id. It then resolves both ids
 * through checksession.getsessionbyid into a database connection and a signed-in user, and passes
 * those to a helper (TreeJson, ViewJson or clientview) that runs the query. The result is wrapped
 * in a response envelope with a status and an error message key. Helpers return 0 on success.
 * Exceptions are logged and swallowed, and each finally block disposes the helpers and releases
 * the connection on every path.
 */
using Fendetec.Application;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using Fendetec.Artwork;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Fendetec.Version5.View;
using Fendetec.Version5.Tree;
using Fendetec.Version5.Session;

namespace ManageArtworkBase.api
{
    /// <summary>
    /// Every action is a POST selected by its ActionName and returns a response envelope. Nothing
    /// is kept between calls, because each action builds its own session, connection and helper
    /// objects locally.
    /// </summary>
    public class adminSettingController : ApiController
    {
        /// <summary>
        /// Returns the tree for one module of one application. The request data must be a JSON
        /// object that carries moduleId and applicationId.
        /// </summary>
        [HttpPost]
        [ActionName("GetTreeJson")]
        public response<List<TreeResponseJson>> GetTreeJson([FromBody]request<JObject> treerequest)
        {
            response<List<TreeResponseJson>> response = new response<List<TreeResponseJson>>();
            List<TreeResponseJson> value = new List<TreeResponseJson>();
            checksession checksession = new checksession();
            TreeJson jsonTree = new TreeJson();
            // db and loggedinuser are created only so they hold a value; getsessionbyid overwrites
            // both through its out parameters.
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            string moduleId = string.Empty;
            string applicationId = string.Empty;
            try
            {
                // Only null or empty ids are rejected here, so an id made of whitespace goes on to
                // getsessionbyid. A null request object throws inside the try, is logged, and the
                // response goes back with its default status.
                if (treerequest.sessionid == null || treerequest.sessionid == "" || treerequest.companyid == null || treerequest.companyid == "")
                {
                    response.requeststatus = status.invalid;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                else
                {
                    // Resolves the session and company into a connection and a user. A null for
                    // either means the session cannot be used, and each case is reported with its
                    // own message key.
                    checksession.getsessionbyid(treerequest.sessionid, treerequest.companyid, out db, out loggedinuser);
                    if (db == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONDB_INVALID";
                        return response;
                    }
                    else if (loggedinuser == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONUSER_INVALID";
                        return response;
                    }
                    else
                    {
                        JObject jsonData = treerequest.data;
                        // SelectToken gives null for a missing key and Convert.ToString turns that
                        // into an empty string, so an absent id falls into the blank check below.
                        // A null data object throws and is logged.
                        moduleId = Convert.ToString(jsonData.SelectToken("moduleId"));
                        applicationId = Convert.ToString(jsonData.SelectToken("applicationId"));

                        // When either id is blank, nothing is queried and the response keeps its
                        // default status with no data.
                        if (!string.IsNullOrWhiteSpace(moduleId) && !string.IsNullOrWhiteSpace(applicationId))
                        {
                            jsonTree.db = db;
                            jsonTree.loggedinuser = loggedinuser;
                            // getTree returns 0 on success. Any other code leaves the response
                            // without a status or data, the same as a blank id.
                            if (jsonTree.getTree(moduleId, applicationId, out value) == 0)
                            {
                                response.requeststatus = status.success;
                                response.data = value;
                            }
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                // The exception is only logged; the caller receives whatever the response held
                // when it was thrown.
                Fendetec.Util.errorlogger.logerror(exception);
            }
            finally
            {
                value = null;
                checksession.Dispose();
                checksession = null;
                jsonTree.Dispose();
                jsonTree = null;
                // db is null when getsessionbyid found no session, so close is guarded.
                if (db != null)
                {
                    db.close();
                }
                db = null;
                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                }
                loggedinuser = null;
            }
            return response;
        }

        /// <summary>
        /// Returns the header columns of one view. The request data is passed to
        /// ViewJson.GetViewHeader as a plain string.
        /// </summary>
        [HttpPost]
        [ActionName("GetViewHeaderJson")]
        public response<List<ViewHeader>> GetViewHeaderJson([FromBody]request<string> viewrequest)
        {
            response<List<ViewHeader>> response = new response<List<ViewHeader>>();
            checksession checksession = new checksession();
            ViewJson jsonView = new ViewJson();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            List<ViewHeader> viewHeader = new List<ViewHeader>();
            string responseData = string.Empty;            
            ArrayList arrParam = new ArrayList();
            try
            {
                if (viewrequest.sessionid == null || viewrequest.sessionid == "" || viewrequest.companyid == null || viewrequest.companyid == "")
                {
                    response.requeststatus = status.invalid;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                else
                {
                    checksession.getsessionbyid(viewrequest.sessionid, viewrequest.companyid, out db, out loggedinuser);
                    if (db == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONDB_INVALID";
                        return response;
                    }
                    else if (loggedinuser == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONUSER_INVALID";
                        return response;
                    }
                    else
                    {
                        jsonView.db = db;
                        jsonView.loggedinuser = loggedinuser;

                        //Fetch the View header column
                        if (jsonView.GetViewHeader(viewrequest.data, out viewHeader) != 0)
                        {
                            // A non-zero code from GetViewHeader becomes a failure status with its
                            // own message key, whereas the tree action leaves the status unset in
                            // that case.
                            response.requeststatus = status.failure;
                            response.errormessage = "ADMIN_VIEWHEADERJSON_ERROR";
                            return response;
                        }

                        // On success the data is filled and requeststatus is set to success.
                        response.requeststatus = status.success;
                        response.data = viewHeader;
                    }
                }
            }
            catch (Exception exception)
            {
                Fendetec.Util.errorlogger.logerror(exception);
            }
            finally
            {
                checksession.Dispose();
                checksession = null;
                if (jsonView != null)
                {
                    jsonView.Dispose();
                }
                jsonView = null;
                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                }
                loggedinuser = null;
                if (db != null)
                {
                    db.close();
                }
                db = null;
                viewHeader = null;
            }
            return response;
        }

        /// <summary>
        /// Serves one page of rows for a view. The request is not bound from the body; it is read
        /// as JSON text from the posted form field "data" and deserialised into a ViewRequest
        /// envelope.
        /// </summary>
        [HttpPost]
        [ActionName("GetViewJson")]
        public response<ViewDataset> GetViewJson()
        {
            request<ViewRequest> request = new request<ViewRequest>();
            response<ViewDataset> response = new response<ViewDataset>();
            ViewDataset viewDataset = new ViewDataset();
            checksession checksession = new checksession();
            ViewJson jsonView = new ViewJson();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            List<object> viewData = new List<object>();
            string condition = string.Empty, searchCondition = string.Empty;
            ArrayList arrParam = new ArrayList();
            int recordsFiltered = 0;
            try
            {
                // A missing form field makes deserialisation throw, and that is caught and logged
                // like any other error.
                request = JsonConvert.DeserializeObject<request<ViewRequest>>(HttpContext.Current.Request.Form["data"]);
                if (request.sessionid == null || request.sessionid == "" || request.companyid == null || request.companyid == "")
                {
                    response.requeststatus = status.invalid;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                else
                {
                    checksession.getsessionbyid(request.sessionid, request.companyid, out db, out loggedinuser);
                    if (db == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONDB_INVALID";
                        return response;
                    }
                    else if (loggedinuser == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONUSER_INVALID";
                        return response;
                    }
                    else
                    {
                        jsonView.db = db;
                        jsonView.loggedinuser = loggedinuser;

                        // clientview loads the view definition so the condition builders can
                        // consult it. Its load result is not checked here, and ifexists gates only
                        // the view condition.
                        Fendetec.Application.clientview view = new Fendetec.Application.clientview();
                        view.db = db;
                        view.loggedinuser = loggedinuser;
                        view.load(request.data.viewId);

                        //Fetch the View level condition
                        if (request.data.viewCondition != null && request.data.viewCondition.Count > 0 && view.ifexists)
                        {
                            // Builds the view's own filter text and its parameter list. view is
                            // passed by ref, so GetViewCondition may update it.
                            if (jsonView.GetViewCondition(request.data.viewId, request.data.viewCondition, ref view, out arrParam, out condition) != 0)
                            {
                                response.requeststatus = status.failure;
                                response.errormessage = "ADMIN_VIEWCONDITION_ERROR";
                                return response;
                            }
                        }

                        //Fetch the View level search condition
                        if (request.data.searchCondition != null && request.data.searchCondition.Count > 0)
                        {
                            // The search parameters are appended after those from the view
                            // condition, matching the order of the combined condition.
                            ArrayList searchParam;
                            // This runs whether or not the view exists, unlike the view condition
                            // above.
                            if (jsonView.GetSearchCondition(request.data.viewId, request.data.searchCondition, ref view, out searchParam, out searchCondition) != 0)
                            {
                                response.requeststatus = status.failure;
                                response.errormessage = "ADMIN_SEARCHCONDITION_ERROR";
                                return response;
                            }
                            // A null search parameter list adds nothing.
                            if (searchParam != null)
                            {
                                // Covers GetViewCondition returning a null list. When that method
                                // was skipped, arrParam is still the empty list created at the
                                // start.
                                if (arrParam == null)
                                {
                                    arrParam = new ArrayList();
                                }
                                arrParam.AddRange(searchParam);
                            }
                        }

                        //Fetch the data for a view
                        if (searchCondition != null && searchCondition != string.Empty)
                        {
                            // Example: condition "X" and searchCondition "Y" give "X and (Y )".
                            // When the condition is blank or only whitespace, the result is just
                            // "Y".
                            if (condition != null && condition != "" && condition.Trim() != "")
                            {
                                condition = condition + " and (" + searchCondition + " )";
                            }
                            else
                            {
                                condition = searchCondition;
                            }
                        }
                        // The combined condition, its parameters and the column list from
                        // datatableParam go to GetViewDataSet. It returns the rows and the number
                        // of rows that match.
                        if (jsonView.GetViewDataSet(request.data, condition, arrParam, request.data.datatableParam.columns, out viewData, out recordsFiltered) != 0)
                        {
                            response.requeststatus = status.failure;
                            response.errormessage = "ADMIN_VIEWDATASET_ERROR";
                            return response;
                        }

                        response.requeststatus = status.success;
                        viewDataset.data = viewData;
                        // draw is sent back unchanged from the request.
                        viewDataset.draw = request.data.datatableParam.draw;
                        viewDataset.recordsFiltered = recordsFiltered;
                        // recordsTotal receives the same filtered count, so both totals report
                        // only the matching rows.
                        viewDataset.recordsTotal = recordsFiltered;
                        viewDataset.viewId = request.data.viewId;
                        response.data = viewDataset;
                    }
                }
            }
            catch (Exception exception)
            {
                Fendetec.Util.errorlogger.logerror(exception);
            }
            finally
            {
                // viewDataset is already attached to response.data, so clearing this local
                // reference does not change what is returned.
                viewDataset = null;
                checksession.Dispose();
                checksession = null;
                jsonView.Dispose();
                jsonView = null;
                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                }
                loggedinuser = null;
                if (db != null)
                {
                    db.close();
                }
                db = null;
                arrParam = null;
            }
            return response;
        }

        /// <summary>
        /// Returns the application list from ViewJson. Only the session and company ids are read;
        /// the request data is ignored.
        /// </summary>
        [HttpPost]
        [ActionName("GetApplications")]
        public response<List<Applications>> GetApplications([FromBody]request<string> applicationRequest)
        {
            response<List<Applications>> response = new response<List<Applications>>();
            Applications applications = new Applications();
            checksession checksession = new checksession();
            ViewJson jsonView = new ViewJson();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            try
            {
                if (applicationRequest.sessionid == null || applicationRequest.sessionid == "" || applicationRequest.companyid == null || applicationRequest.companyid == "")
                {
                    response.requeststatus = status.invalid;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                else
                {
                    checksession.getsessionbyid(applicationRequest.sessionid, applicationRequest.companyid, out db, out loggedinuser);
                    if (db == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONDB_INVALID";
                        return response;
                    }
                    else if (loggedinuser == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONUSER_INVALID";
                        return response;
                    }
                    else
                    {
                        jsonView.db = db;
                        jsonView.loggedinuser = loggedinuser;

                        //Fetch the application list
                        response.data = jsonView.GetApplications();                        
                        // The status is set to success when applications are returned.
                        if (response.data != null && response.data.Count > 0)
                        {
                            response.requeststatus = status.success;
                            // This early return still passes through finally. When the list is
                            // null or empty, control reaches the final return with data set but
                            // the status left at its default.
                            return response;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // This action passes the stack trace to the logger as an extra argument.
                Fendetec.Util.errorlogger.logerror(exception, exception.StackTrace);
            }
            finally
            {
                checksession.Dispose();
                checksession = null;
                jsonView.Dispose();
                jsonView = null;
                if (db != null)
                {
                    db.close();
                }
                db = null;
                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                }
                loggedinuser = null;
            }
            return response;
        }

        /// <summary>
        /// Returns per-view details for one workflow in an application. The request data must carry
        /// definitionId and applicationId.
        /// </summary>
        [HttpPost]
        [ActionName("GetWorkflowViewCount")]
        public response<List<objectDetails>> GetWorkflowViewCount([FromBody]request<JObject> wfViewRequest)
        {
            response<List<objectDetails>> response = new response<List<objectDetails>>();
            List<objectDetails> objDetails = new List<objectDetails>();
            checksession checksession = new checksession();
            TreeJson jsonTree = new TreeJson();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            string workflowId = string.Empty;
            string applicationId = string.Empty;
            try
            {
                if (wfViewRequest.sessionid == null || wfViewRequest.sessionid == "" || wfViewRequest.companyid == null || wfViewRequest.companyid == "")
                {
                    response.requeststatus = status.invalid;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                else
                {
                    checksession.getsessionbyid(wfViewRequest.sessionid, wfViewRequest.companyid, out db, out loggedinuser);
                    if (db == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONDB_INVALID";
                        return response;
                    }
                    else if (loggedinuser == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONUSER_INVALID";
                        return response;
                    }
                    else
                    {
                        JObject jsonData = wfViewRequest.data;
                        // The workflow id is read from the definitionId key.
                        workflowId = Convert.ToString(jsonData.SelectToken("definitionId"));
                        applicationId = Convert.ToString(jsonData.SelectToken("applicationId"));

                        if (!string.IsNullOrWhiteSpace(workflowId) && !string.IsNullOrWhiteSpace(applicationId))
                        {
                            jsonTree.db = db;
                            jsonTree.loggedinuser = loggedinuser;
                            // The application id goes first and the workflow id second.
                            if (jsonTree.GetWorkflowViewCount(applicationId, workflowId, out objDetails) == 0)
                            {
                                response.requeststatus = status.success;
                                response.data = objDetails;
                            }
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                // The log entry is prefixed with the action name.
                Fendetec.Util.errorlogger.logerror(exception, "GetWorkflowViewCount : " + exception.Message);
            }
            finally
            {
                wfViewRequest = null;
                objDetails = null;
                if (checksession != null)
                {
                    checksession.Dispose();
                    checksession = null;
                }
                if (jsonTree != null)
                {
                    jsonTree.Dispose();
                    jsonTree = null;
                }
                if (db != null)
                {
                    db.close();
                    db = null;
                }
                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                    loggedinuser = null;
                }
            }
            return response;
        }

        /// <summary>
        /// Returns the name, id and row count of each listed view. The request data is expected to
        /// be a JSON array of view id strings.
        /// </summary>
        [HttpPost]
        [ActionName("GetDashboardViewCount")]
        public response<List<BasicViewDetails>> GetDashboardViewCount([FromBody]request<object> viewrequest)
        {
            response<List<BasicViewDetails>> response = new response<List<BasicViewDetails>>();
            List<BasicViewDetails> teamView = new List<BasicViewDetails>();
            checksession checksession = new checksession();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            int errorCode = 0;
            List<object> queryParameters = new List<object>();
            object viewIds = new object();
            try
            {
                if (viewrequest.sessionid == null || viewrequest.sessionid == "" || viewrequest.companyid == null || viewrequest.companyid == "")
                {
                    response.requeststatus = status.invalid;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                else
                {
                    checksession.getsessionbyid(viewrequest.sessionid, viewrequest.companyid, out db, out loggedinuser);
                    if (db == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONDB_INVALID";
                        return response;
                    }
                    else if (loggedinuser == null)
                    {
                        response.requeststatus = status.invalid;
                        response.errormessage = "DMS.SESSIONUSER_INVALID";
                        return response;
                    }
                    else
                    {
                        viewIds = viewrequest.data;
                        if (viewIds != null)
                        {
                            // data arrives as a plain object, so it is turned back into text and
                            // parsed as a string array. A value that is not such an array throws
                            // and is logged.
                            string[] arrViewId = JsonConvert.DeserializeObject<string[]>(viewIds.ToString());
                            if (arrViewId != null)
                            {
                                foreach (var viewId in arrViewId)
                                {
                                    Fendetec.Application.clientview view = new Fendetec.Application.clientview();
                                    view.db = db;
                                    view.loggedinuser = loggedinuser;
                                    // Each id gets its own clientview, which is disposed at the
                                    // end of the iteration.
                                    errorCode = view.load(viewId);
                                    int viewCount = 0;
                                    // Views that fail to load or do not exist are skipped without
                                    // notice, so the result can be shorter than the id list. For
                                    // example, ids ["a","b"] where only "b" exists give one entry.
                                    if (errorCode == 0 && view.ifexists)
                                    {
                                        BasicViewDetails basicView = new BasicViewDetails();
                                        if (errorCode == 0)
                                        {
                                            // getviewcount fills viewCount by ref; if it leaves
                                            // the value alone, the entry reports "0".
                                            view.getviewcount(ref viewCount);
                                        }
                                        basicView.viewCount = viewCount.ToString();
                                        // The id and name come from the loaded view, not from the
                                        // request string.
                                        basicView.viewId = view.id;
                                        basicView.viewName = view.name;
                                        teamView.Add(basicView);
                                        basicView = null;
                                    }
                                    if (view != null)
                                    {
                                        view.Dispose();
                                        view = null;
                                    }
                                }
                            }
                        }
                        // Success is reported even when no ids were sent or none matched; the data
                        // is then an empty list.
                        response.data = teamView;
                        response.requeststatus = status.success;
                        // errorCode holds the load result of the last id only, so a later
                        // successful load hides an earlier failure. With no ids it stays 0.
                        response.errorcode = errorCode;
                    }
                }

            }
            catch (Exception exception)
            {
                Fendetec.Util.errorlogger.logerror(exception);
            }
            finally
            {
                teamView = null;
                if (checksession != null)
                {
                    checksession.Dispose();
                    checksession = null;
                }
                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                    loggedinuser = null;
                }
                if (db != null)
                {
                    // This action disposes the connection, while the other actions call close.
                    db.Dispose();
                    db = null;
                }
            }
            return response;
        }
    }
}
