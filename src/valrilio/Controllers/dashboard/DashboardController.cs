/*
 * Serves three POST actions for a dashboard: new definitions, the signed-in user's comments, and a
 * common inbox object view. Each action first checks that the request has a session ID and company
 * ID, then calls getsessionbyid to get a database connection and a user. It then hands both to one
 * helper object (DashBoard, Comments or TreeJson) and copies that helper's integer result into the
 * response envelope. Session problems set FAILURE with a message key, a nonzero helper result sets
 * ERROR with that number as errorcode, and zero sets SUCCESS with the data. Each action's finally
 * block releases the session checker, the helper, the connection and the user on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Fendetec.Artwork;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Version5.Tree;
using System.Web;
using Fendetec.Version5.Dashboard;
using Fendetec.Version5.Comments;
using Fendetec.Version5.Session;

namespace valrilio.Controllers.dashboard
{
    ///<summary>
    /// Contains method which are called from Dashboard Controller
    ///</summary>
    public class DashboardController : ApiController
    {

        [HttpPost]
        [ActionName("GetNewDefinitionList")]
        public Fendetec.Artwork.response<List<NewDefinitions>> GetNewDefinitionList([FromBody]request<string> newDefinitionRequest)
        {
            // Response envelope filled step by step below; whatever fields are set when control
            // leaves is what the client gets back.
            Fendetec.Artwork.response<List<NewDefinitions>> strJson = new Fendetec.Artwork.response<List<NewDefinitions>>();
            Fendetec.Version5.Session.checksession objectCheckSession = new Fendetec.Version5.Session.checksession();
            Fendetec.Version5.Dashboard.DashBoard objectDashBoard = new DashBoard();
            // Placeholder that the out argument of getsessionbyid replaces; if the empty-field
            // check returns first, the finally block closes this freshly built instance instead.
            Fendetec.Util.karomidb karomidb = new karomidb();
            Fendetec.Security.user userData = new user();
            // Holds the helper's status code, where 0 means success and any other value is passed
            // to the client as errorcode.
            int nResult = 0;

            try
            {
                ///To check whether session ID is valid or not
                if (newDefinitionRequest.sessionid == null || newDefinitionRequest.sessionid == "" || newDefinitionRequest.companyid == null || newDefinitionRequest.companyid == "")
                {
                    // Missing session or company ID is reported with the same key as an invalid
                    // session database, so the client cannot tell the two cases apart.
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                // Both out values must be assigned if the call returns normally, so the null
                // checks below see what the session lookup produced, not the placeholders.
                objectCheckSession.getsessionbyid(newDefinitionRequest.sessionid, newDefinitionRequest.companyid, out karomidb, out userData);
                // A null connection means the session could not be resolved to a database; it is
                // checked before the user so the database message wins when both are missing.
                if (karomidb == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                if (userData == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONUSER_INVALID";
                    return strJson;
                }
                // When data is null or empty no lookup runs, and the response returns without
                // requeststatus or data being set by this method.
                if (newDefinitionRequest.data != null && newDefinitionRequest.data != String.Empty)
                {
                    string strData = newDefinitionRequest.data;
                    List<Fendetec.Version5.Dashboard.NewDefinitions> listNewDefinitions = new List<NewDefinitions>();
                    /// Inilizing nessary objects        
                    objectDashBoard.db = karomidb;
                    objectDashBoard.loggedinuser = userData;
                    // The list comes back through the out parameter; the return value alone
                    // decides success or error.
                    nResult = objectDashBoard.GetNewDefintion(strData, out listNewDefinitions);
                    if (nResult != 0)
                    {
                        // Only clears the local; the response data stays unset on the error path,
                        // so the client gets just ERROR and the code.
                        listNewDefinitions = null;
                        strJson.requeststatus = Fendetec.Artwork.status.ERROR;
                        strJson.errorcode = nResult;
                        return strJson;
                    }
                    else
                    {
                        strJson.requeststatus = Fendetec.Artwork.status.SUCCESS;
                        strJson.data = listNewDefinitions;
                        // strJson.data still holds the list after the local is cleared, so the
                        // client receives it.
                        listNewDefinitions = null;
                    }
                }
                return strJson;
            }
            catch (Exception ex)
            {
                // After logging, control reaches the final return with whatever the envelope held
                // at the moment of the throw; for example, a throw inside GetNewDefintion leaves
                // requeststatus unset by this method.
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                // Runs after every return inside try, including the early FAILURE returns, so
                // these releases happen exactly once per request.
                objectCheckSession.Dispose();
                objectCheckSession = null;
                objectDashBoard.Dispose();
                objectDashBoard = null;
                // close() is called on the connection that getsessionbyid returned, when it returned
                // one, so each request releases the database handle it was given.
                if (karomidb != null) { karomidb.close(); karomidb = null; }
                // The user is disposed only after the response is built, so nothing in strJson may
                // rely on it staying usable.
                if (userData != null) { userData.Dispose(); userData = null; }
            }
            // Reached only when the catch block handled an exception, because every path through
            // try returns earlier.
            return strJson;
        }

        [HttpPost]
        [ActionName("GetAllCommentList")]
        public Fendetec.Artwork.response<List<AllComment>> GetAllCommentList([FromBody]request<string> newDefinitionRequest)
        {
            Fendetec.Artwork.response<List<AllComment>> strJson = new Fendetec.Artwork.response<List<AllComment>>();
            Fendetec.Version5.Session.checksession objectCheckSession = new Fendetec.Version5.Session.checksession();
            Fendetec.Version5.Dashboard.DashBoard objectDashBoard = new DashBoard();
            Fendetec.Util.karomidb karomidb = new karomidb();
            Fendetec.Security.user userData = new user();
            int nResult = 0;

            try
            {
                ///To check whether session ID is valid or not
                if (newDefinitionRequest.sessionid == null || newDefinitionRequest.sessionid == "" || newDefinitionRequest.companyid == null || newDefinitionRequest.companyid == "")
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                // Same session resolution as GetNewDefinitionList; the request's data field is
                // never read by this action.
                objectCheckSession.getsessionbyid(newDefinitionRequest.sessionid, newDefinitionRequest.companyid, out karomidb, out userData);
                if (karomidb == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                if (userData == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONUSER_INVALID";
                    return strJson;
                }
                {
                    List<Fendetec.Version5.Comments.AllComment> listAllComment = new List<AllComment>();
                    // The Comments helper is a local of this block, and the finally block does not
                    // release it.
                    Fendetec.Version5.Comments.Comments Comments = new Comments();
                    /// Inilizing nessary objects        
                    Comments.db = karomidb;
                    Comments.loggeduser = userData;
                    // The comments are chosen by user_kid from the session user, so the caller
                    // cannot ask for another user's comments through this request.
                    nResult = Comments.GetCommentsByUser(userData.user_kid, out listAllComment);
                    if (nResult != 0)
                    {
                        listAllComment = null;
                        strJson.requeststatus = Fendetec.Artwork.status.ERROR;
                        strJson.errorcode = nResult;
                        return strJson;
                    }
                    else
                    {
                        strJson.requeststatus = Fendetec.Artwork.status.SUCCESS;
                        strJson.data = listAllComment;
                        listAllComment = null;
                    }
                }
                return strJson;
            }
            catch (Exception ex)
            {
                // As in the other actions, the exception is logged and the method returns whatever
                // the envelope held at the moment of the throw.
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                // The DashBoard instance is built and released here even though this action reads
                // comments through the Comments helper.
                objectCheckSession.Dispose();
                objectCheckSession = null;
                objectDashBoard.Dispose();
                objectDashBoard = null;
                if (karomidb != null) { karomidb.close(); karomidb = null; }
                if (userData != null) { userData.Dispose(); userData = null; }
            }
            return strJson;
        }

        [HttpPost]
        [ActionName("GetCommonInboxObject")]
        public Fendetec.Artwork.response<Fendetec.Version5.Tree.objectDetails> GetCommonInboxObject([FromBody]request<string> newCommonInbox)
        {
            Fendetec.Artwork.response<objectDetails> strJson = new Fendetec.Artwork.response<objectDetails>();
            Fendetec.Version5.Session.checksession objectCheckSession = new Fendetec.Version5.Session.checksession();
            Fendetec.Version5.Tree.TreeJson objectTree = new TreeJson();
            Fendetec.Util.karomidb karomidb = new karomidb();
            Fendetec.Security.user userData = new user();
            int nResult = 0;

            try
            {
                ///To check whether session ID is valid or not
                if (newCommonInbox.sessionid == null || newCommonInbox.sessionid == "" || newCommonInbox.companyid == null || newCommonInbox.companyid == "")
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                // Same session resolution and FAILURE keys as the two actions above.
                objectCheckSession.getsessionbyid(newCommonInbox.sessionid, newCommonInbox.companyid, out karomidb, out userData);
                if (karomidb == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                if (userData == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONUSER_INVALID";
                    return strJson;
                }

                {
                    Fendetec.Version5.Tree.objectDetails objectDetail = new objectDetails();
                    /// Inilizing nessary objects        
                    objectTree.db = karomidb;
                    objectTree.loggedinuser = userData;
                    // data is passed to getviewjson as sent, with no null or empty check, unlike
                    // GetNewDefinitionList; the helper decides how to handle a missing value.
                    nResult = objectTree.getviewjson(newCommonInbox.data, out objectDetail);
                    if (nResult != 0)
                    {
                        // Clearing the local leaves strJson.data unset, so an error response
                        // carries only the status and errorcode.
                        objectDetail = null;
                        strJson.requeststatus = Fendetec.Artwork.status.ERROR;
                        strJson.errorcode = nResult;
                        return strJson;
                    }
                    else
                    {
                        strJson.requeststatus = Fendetec.Artwork.status.SUCCESS;
                        strJson.data = objectDetail;
                        objectDetail = null;
                    }
                }
                return strJson;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                objectCheckSession.Dispose();
                objectCheckSession = null;
                // objectTree is disposed before the connection is closed, so its Dispose runs
                // while the session database is still open.
                objectTree.Dispose();
                objectTree = null;
                if (karomidb != null) { karomidb.close(); karomidb = null; }
                if (userData != null) { userData.Dispose(); userData = null; }
            }
            return strJson;
        }
    }
}
