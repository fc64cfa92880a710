/*
 * Exposes checklist operations as POST Web API actions: reading checklist JSON, a user's
 * checklists, all checklists of a package, the users on a checklist and the current user's
 * checklists, plus saving. Every action follows the same sequence. It rejects an empty session id
 * or company id, then resolves both through checksession.getsessionbyid into a database handle and
 * a logged-in user. It hands those two objects to a fresh checklistapi, and copies the result into
 * an Artwork.response only when the call does not return -1. In each action the finally block
 * disposes the session checker, closes the database and disposes the user.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;
using Fendetec;
using Fendetec.Util;
using Fendetec.Version5.Object;
using Fendetec.Version5.Metadata;
using Fendetec.Version5.Checklist;
using System.Data.SqlClient;
using Fendetec.DMS.SqlStorage;
using Fendetec.Version5.Session;
using Fendetec.DMS;
using Fendetec.Security;
using Fendetec.Version5.DMS;
using Artwork = Fendetec.Artwork;
namespace valrilio.Controllers.checklist
{
    /// <summary>
    /// Holds no fields. Every action builds its own session checker, database handle and user, so
    /// no state carries over from one request to the next.
    /// </summary>
    public class ChecklistIntegrationController : ApiController
    {
        #region-REST SERVICES

        #region GetGenericChecklist
        /// <summary>
        /// Returns the checklist JSON built by checklistapi.GetChecklistJson from the request data.
        /// requeststatus becomes ok only when that call returns a value other than -1.
        /// </summary>
        [HttpPost]
        [ActionName("GetChecklistJson")]
        public Artwork.response<ChecklistJson> GetChecklistJson([FromBody] request<WFChecklsitDetails> checklistJsonRequest)
        {
            // Created before any check, so every early return has a response object to fill in.
            Artwork.response<ChecklistJson> resp = new Artwork.response<ChecklistJson>();
            ChecklistJson checklistJson = new ChecklistJson();
            checksession obj_checksession = new checksession();
            // obj_db and obj_loggedinuser start as fresh, non-null instances. If the ids are empty
            // and the method returns early, the finally block still calls close and Dispose on
            // these instances, because getsessionbyid never ran to replace them.
            karomidb obj_db = new karomidb();
            user obj_loggedinuser = new user();
            try
            {
                // Both ids must be non-null and non-empty. This path sets only errormessage and
                // does not touch requeststatus, whereas the two checks after the lookup also set
                // nok.
                if (checklistJsonRequest.sessionid == null || checklistJsonRequest.sessionid == "" || checklistJsonRequest.companyid == null || checklistJsonRequest.companyid == "")  //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                // getsessionbyid overwrites both locals through out parameters. Afterwards, a null
                // database or a null user is treated as an invalid session.
                obj_checksession.getsessionbyid(checklistJsonRequest.sessionid, checklistJsonRequest.companyid, out obj_db, out obj_loggedinuser);
                if (obj_db == null) //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }
                // The user is checked after the database, so a session that resolves to neither
                // reports DMS.SESSIONDB_INVALID.
                if (obj_loggedinuser == null)   //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }
                // Both db and loggeduser are set through the object initializer before any
                // checklistapi call is made.
                checklistapi obj_remoteapi = new checklistapi { db = obj_db, loggeduser = obj_loggedinuser };
                // A return of -1 is the failure signal. Any other value publishes checklistJson
                // and sets status ok. On -1, data is not assigned, requeststatus is not set to ok,
                // and no error message is written.
                if (obj_remoteapi.GetChecklistJson(checklistJsonRequest.data, out checklistJson) != -1)
                {
                    resp.data = checklistJson;
                    resp.requeststatus = Fendetec.Artwork.status.ok;
                }
            }
            catch (Exception exp)
            {
                // Any exception becomes a generic message with status nok. The details go only to
                // errorlogger: first a text message, then the exception itself.
                resp.errormessage = "Error while Getting ChecklistJson";
                errorlogger.logmessage("Exception while Getting ChecklistJson in GetChecklistJson");
                resp.requeststatus = Fendetec.Artwork.status.nok;
                errorlogger.logerror(exp);
            }
            finally
            {
                // Runs on every exit, including the early returns inside try. The session checker
                // is disposed first, then the database is closed, then the user is disposed.
                obj_checksession.Dispose();
                obj_checksession = null;
                // obj_db is null here when getsessionbyid returned no database, so close is
                // skipped in that case.
                if (obj_db != null)
                {
                    obj_db.close();
                }
                obj_db = null;
                // Same guard for the user: a null out value from getsessionbyid skips Dispose.
                if (obj_loggedinuser != null)
                {
                    obj_loggedinuser.Dispose();
                }
                obj_loggedinuser = null;
            }
            // Reached only when the try block or the catch finishes without an earlier return.
            return resp;
        }
        #endregion-GetGenericChecklist

        #region GetUserChecklist 
        /// <summary>
        /// Returns the checklists for the request data through checklistapi.GetUserChecklist.
        /// Before that call, it looks up the file behind fileversionid and passes the file id on as
        /// SelectedfileId.
        /// </summary>
        [HttpPost]
        [ActionName("GetUserChecklist")]
        public Artwork.response<List<ChecklistDetails>> GetUserChecklist([FromBody] request<WFChecklsitDetails> userChecklistRequest)
        {
            Artwork.response<List<ChecklistDetails>> resp = new Artwork.response<List<ChecklistDetails>>();
            List<ChecklistDetails> checklistDetails = new List<ChecklistDetails>();
            checksession obj_checksession = new checksession();
            karomidb obj_db = new karomidb();
            user obj_loggedinuser = new user();
            try
            {
                if (userChecklistRequest.sessionid == null || userChecklistRequest.sessionid == "" || userChecklistRequest.companyid == null || userChecklistRequest.companyid == "")  //invalid session id and company id.
                {
                    // This action answers empty ids with "session Empty", whereas GetChecklistJson
                    // answers with DMS.SESSIONDB_INVALID.
                    resp.errormessage = "session Empty";
                    return resp;
                }
                obj_checksession.getsessionbyid(userChecklistRequest.sessionid, userChecklistRequest.companyid, out obj_db, out obj_loggedinuser);
                if (obj_db == null) //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }
                if (obj_loggedinuser == null)   //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }

                // Setting db and loggeduser one by one has the same effect as the initializer in
                // GetChecklistJson.
                checklistapi obj_remoteapi = new checklistapi();
                obj_remoteapi.db = obj_db;
                obj_remoteapi.loggeduser = obj_loggedinuser;

                // The file-version loader reuses the same database handle and user as the
                // checklist API.
                Fendetec.DMS.SqlStorage.sqlfileversion obj_sqlfilever = new Fendetec.DMS.SqlStorage.sqlfileversion();
                obj_sqlfilever.db = obj_db;
                obj_sqlfilever.loggedinuser = obj_loggedinuser;
                // SelectedfileId is set only when load returns 0 and ifexists is true. Because &&
                // short-circuits, ifexists is read only after a successful load. An unknown or
                // failed version leaves SelectedfileId untouched, and the checklist query runs
                // anyway.
                if (obj_sqlfilever.load(userChecklistRequest.data.fileversionid) == 0 && obj_sqlfilever.ifexists)
                {
                    obj_remoteapi.SelectedfileId = obj_sqlfilever.fileid;
                }
                if (obj_sqlfilever != null)
                {
                    // The loader is released right after the file id is copied, before the
                    // checklist query runs.
                    obj_sqlfilever.Dispose();
                    obj_sqlfilever = null;
                }
                // Same -1 rule as the other actions: any other value publishes the list and sets
                // status ok.
                if (obj_remoteapi.GetUserChecklist(userChecklistRequest.data, out checklistDetails) != -1)
                {
                    resp.data = checklistDetails;
                    resp.requeststatus = Fendetec.Artwork.status.ok;
                }
            }
            catch (Exception exp)
            {
                resp.errormessage = "Error while Getting UserCheckList";
                errorlogger.logmessage("Exception while Getting UserCheckList");
                resp.requeststatus = Fendetec.Artwork.status.nok;
                errorlogger.logerror(exp);
            }
            finally
            {
                // Same cleanup order as GetChecklistJson: session checker, then database, then
                // user.
                obj_checksession.Dispose();
                obj_checksession = null;
                if (obj_db != null)
                {
                    obj_db.close();
                }
                obj_db = null;
                if (obj_loggedinuser != null)
                {
                    obj_loggedinuser.Dispose();
                }
                obj_loggedinuser = null;
            }
            return resp;
        }
        #endregion-GetUserChecklist

        #region GetAllChecklist
        /// <summary>
        /// Returns checklists by package id and file version id through
        /// checklistapi.GetPopupChecklist. Unlike GetUserChecklist, it does no file-version lookup
        /// and sets no SelectedfileId.
        /// </summary>
        [HttpPost]
        [ActionName("GetAllChecklist")]
        public Artwork.response<List<ChecklistDetails>> GetAllChecklist([FromBody] request<WFChecklsitDetails> allChecklistRequest)
        {
            Artwork.response<List<ChecklistDetails>> resp = new Artwork.response<List<ChecklistDetails>>();
            List<ChecklistDetails> checklistDetails = new List<ChecklistDetails>();
            checksession obj_checksession = new checksession();
            karomidb obj_db = new karomidb();
            user obj_loggedinuser = new user();
            try
            {
                if (allChecklistRequest.sessionid == null || allChecklistRequest.sessionid == "" || allChecklistRequest.companyid == null || allChecklistRequest.companyid == "")  //invalid session id and company id.
                {
                    // Empty ids get DMS.SESSIONDB_INVALID with only errormessage set, as in
                    // GetChecklistJson.
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                obj_checksession.getsessionbyid(allChecklistRequest.sessionid, allChecklistRequest.companyid, out obj_db, out obj_loggedinuser);
                if (obj_db == null) //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }
                if (obj_loggedinuser == null)   //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }
                // The new instance is discarded on the next line. checkdetails ends up holding the
                // request's data, and only its packageid and fileversionid are read.
                WFChecklsitDetails checkdetails = new WFChecklsitDetails();
                checkdetails = allChecklistRequest.data;
                checklistapi obj_remoteapi = new checklistapi();
                obj_remoteapi.db = obj_db;
                obj_remoteapi.loggeduser = obj_loggedinuser;
                // A return of -1 leaves data unassigned and status not ok. Any other value
                // publishes the list.
                if (obj_remoteapi.GetPopupChecklist(checkdetails.packageid, checkdetails.fileversionid, out checklistDetails) != -1)
                {
                    resp.data = checklistDetails;
                    resp.requeststatus = Fendetec.Artwork.status.ok;
                }
            }
            catch (Exception exp)
            {
                // The same text goes to the response and to the log message, followed by the
                // exception itself.
                resp.errormessage = "Error while Getting AllCheckList";
                errorlogger.logmessage("Error while Getting AllCheckList");
                resp.requeststatus = Fendetec.Artwork.status.nok;
                errorlogger.logerror(exp);
            }
            finally
            {
                obj_checksession.Dispose();
                obj_checksession = null;
                if (obj_db != null)
                {
                    obj_db.close();
                }
                obj_db = null;
                if (obj_loggedinuser != null)
                {
                    obj_loggedinuser.Dispose();
                }
                obj_loggedinuser = null;
            }
            return resp;
        }
        #endregion-GetAllChecklist

        #region GetSelectedUserCheckList
        /// <summary>
        /// Returns the user list of a checklist for a definition id, package id and file version
        /// id. Like GetUserChecklist, it first maps the file version to a file id.
        /// </summary>
        [HttpPost]
        [ActionName("GetSelectUserList")]
        public Artwork.response<List<ChecklistUserList>> GetSelectUserList([FromBody] request<WFChecklsitDetails> checklistRequest)
        {
            Artwork.response<List<ChecklistUserList>> resp = new Artwork.response<List<ChecklistUserList>>();
            // Passed by ref rather than out, so GetChecklistUserList receives this empty list
            // rather than an unassigned variable.
            List<ChecklistUserList> checklistDetails = new List<ChecklistUserList>();
            checksession obj_checksession = new checksession();
            karomidb obj_db = new karomidb();
            user obj_loggedinuser = new user();
            try
            {
                if (checklistRequest.sessionid == null || checklistRequest.sessionid == "" || checklistRequest.companyid == null || checklistRequest.companyid == "")  //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                obj_checksession.getsessionbyid(checklistRequest.sessionid, checklistRequest.companyid, out obj_db, out obj_loggedinuser);
                if (obj_db == null) //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }
                if (obj_loggedinuser == null)   //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }

                checklistapi obj_remoteapi = new checklistapi();
                obj_remoteapi.db = obj_db;
                obj_remoteapi.loggeduser = obj_loggedinuser;

                Fendetec.DMS.SqlStorage.sqlfileversion obj_sqlfilever = new Fendetec.DMS.SqlStorage.sqlfileversion();
                obj_sqlfilever.db = obj_db;
                obj_sqlfilever.loggedinuser = obj_loggedinuser;
                // SelectedfileId is set only after a successful load (return 0) of a version that
                // exists. Otherwise the user-list query still runs without it.
                if (obj_sqlfilever.load(checklistRequest.data.fileversionid) == 0 && obj_sqlfilever.ifexists)
                {
                    obj_remoteapi.SelectedfileId = obj_sqlfilever.fileid;
                }
                if (obj_sqlfilever != null)
                {
                    obj_sqlfilever.Dispose();
                    obj_sqlfilever = null;
                }


                // The three ids are passed as separate arguments taken from the request data, not
                // as the whole WFChecklsitDetails object.
                if (obj_remoteapi.GetChecklistUserList(checklistRequest.data.definitionid, checklistRequest.data.packageid, checklistRequest.data.fileversionid, ref checklistDetails) != -1)
                {
                    resp.data = checklistDetails;
                    resp.requeststatus = Fendetec.Artwork.status.ok;
                }
            }
            catch (Exception exp)
            {
                // Failures are logged and reported with the same text, and status becomes nok.
                resp.errormessage = "Error while Getting SelectedUserChecklist";
                errorlogger.logmessage("Error while Getting SelectedUserChecklist");
                resp.requeststatus = Fendetec.Artwork.status.nok;
                errorlogger.logerror(exp);
            }
            finally
            {
                // Cleanup runs here for every exit path, in the same order as in the other
                // actions.
                obj_checksession.Dispose();
                obj_checksession = null;
                if (obj_db != null)
                {
                    obj_db.close();
                }
                obj_db = null;
                if (obj_loggedinuser != null)
                {
                    obj_loggedinuser.Dispose();
                }
                obj_loggedinuser = null;
            }
            return resp;
        }
        #endregion - GetSelectedUserCheckList

        #region GetCurrentUserCheckList
        /// <summary>
        /// Follows the same flow as GetUserChecklist, including the file-version lookup, but calls
        /// checklistapi.GetCurrentUserChecklist. It answers empty ids with DMS.SESSIONDB_INVALID
        /// instead of "session Empty".
        /// </summary>
        [HttpPost]
        [ActionName("GetCurrentUserChecklist")]
        public Artwork.response<List<ChecklistDetails>> GetCurrentUserChecklist([FromBody] request<WFChecklsitDetails> userChecklistRequest)
        {
            Artwork.response<List<ChecklistDetails>> resp = new Artwork.response<List<ChecklistDetails>>();
            List<ChecklistDetails> checklistDetails = new List<ChecklistDetails>();
            checksession obj_checksession = new checksession();
            karomidb obj_db = new karomidb();
            user obj_loggedinuser = new user();
            try
            {
                if (userChecklistRequest.sessionid == null || userChecklistRequest.sessionid == "" || userChecklistRequest.companyid == null || userChecklistRequest.companyid == "")  //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                obj_checksession.getsessionbyid(userChecklistRequest.sessionid, userChecklistRequest.companyid, out obj_db, out obj_loggedinuser);
                if (obj_db == null) //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }
                if (obj_loggedinuser == null)   //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }

                checklistapi obj_remoteapi = new checklistapi();
                obj_remoteapi.db = obj_db;
                obj_remoteapi.loggeduser = obj_loggedinuser;

                Fendetec.DMS.SqlStorage.sqlfileversion obj_sqlfilever = new Fendetec.DMS.SqlStorage.sqlfileversion();
                obj_sqlfilever.db = obj_db;
                obj_sqlfilever.loggedinuser = obj_loggedinuser;
                // The && order matters: ifexists is read only after load returns 0, and
                // SelectedfileId changes only when both conditions hold.
                if (obj_sqlfilever.load(userChecklistRequest.data.fileversionid) == 0 && obj_sqlfilever.ifexists)
                {
                    obj_remoteapi.SelectedfileId = obj_sqlfilever.fileid;
                }
                if (obj_sqlfilever != null)
                {
                    obj_sqlfilever.Dispose();
                    obj_sqlfilever = null;
                }

                // A return of -1 leaves data unassigned. Any other value publishes the list and
                // sets ok.
                if (obj_remoteapi.GetCurrentUserChecklist(userChecklistRequest.data, out checklistDetails) != -1)
                {
                    resp.data = checklistDetails;
                    resp.requeststatus = Fendetec.Artwork.status.ok;
                }
            }
            catch (Exception exp)
            {
                resp.errormessage = "Error while Getting CurrentUserChecklist";
                errorlogger.logmessage("Error while Getting CurrentUserChecklist");
                resp.requeststatus = Fendetec.Artwork.status.nok;
                errorlogger.logerror(exp);
            }
            finally
            {
                // Releases the session checker, database and user, whatever path the try took.
                obj_checksession.Dispose();
                obj_checksession = null;
                if (obj_db != null)
                {
                    obj_db.close();
                }
                obj_db = null;
                if (obj_loggedinuser != null)
                {
                    obj_loggedinuser.Dispose();
                }
                obj_loggedinuser = null;
            }
            return resp;
        }
        #endregion - GetCurrentUserCheckList

        #region SaveChecklist
        /// <summary>
        /// Saves the posted ChecklistData through checklistapi.SaveChecklist, and on success
        /// returns a fixed confirmation text as data. It does no file-version lookup.
        /// </summary>
        [HttpPost]
        [ActionName("SaveChecklist")]
        public Artwork.response<String> SaveChecklist([FromBody] request<ChecklistData> checklist)
        {
            Artwork.response<String> resp = new Artwork.response<string>();
            checksession obj_checksession = new checksession();
            karomidb obj_db = new karomidb();
            user obj_loggedinuser = new user();
            try
            {
                if (checklist.sessionid == null || checklist.sessionid == "" || checklist.companyid == null || checklist.companyid == "")  //invalid session id and company id.
                {
                    // As in GetUserChecklist, empty ids produce "session Empty" without setting
                    // requeststatus.
                    resp.errormessage = "session Empty";
                    return resp;
                }
                obj_checksession.getsessionbyid(checklist.sessionid, checklist.companyid, out obj_db, out obj_loggedinuser);
                if (obj_db == null) //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }
                if (obj_loggedinuser == null)   //invalid session id and company id.
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = Fendetec.Artwork.status.nok;
                    return resp;
                }
                // The checklist API receives the session's database and user before saving, as in
                // the read actions.
                checklistapi obj_remoteapi = new checklistapi();
                obj_remoteapi.db = obj_db;
                obj_remoteapi.loggeduser = obj_loggedinuser;

                // A return of -1 means the save failed. In that case neither data nor an ok status
                // is set, and no error message is written. Any other value counts as saved.
                if (obj_remoteapi.SaveChecklist(checklist.data) != -1)
                {
                    resp.data = "Saved Successfully";
                    resp.requeststatus = Fendetec.Artwork.status.ok;
                }
            }
            catch (Exception exp)
            {
                // Any exception during the save yields status nok, and the exception is passed to
                // errorlogger.
                resp.errormessage = "Error while saving the Checklist";
                errorlogger.logmessage("Error while saving the Checklist ");
                resp.requeststatus = Fendetec.Artwork.status.nok;
                errorlogger.logerror(exp);
            }
            finally
            {
                // Same cleanup as the other actions, so the database handle is closed after a save
                // as well.
                obj_checksession.Dispose();
                obj_checksession = null;
                if (obj_db != null)
                {
                    obj_db.close();
                }
                obj_db = null;
                if (obj_loggedinuser != null)
                {
                    obj_loggedinuser.Dispose();
                }
                obj_loggedinuser = null;
            }


            return resp;
        }
        #endregion - SaveChecklist

        #endregion

    }
}
