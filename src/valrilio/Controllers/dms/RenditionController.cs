/*
 * Each action serves one rendition-related lookup or change for a caller identified by a session
 * id and company id. It resolves those ids through checksession.getsessionbyid into a database
 * handle and a user, stopping early if either is missing. It then builds a RenditionJson bound to
 * that handle and user and makes one call on it. For the list actions, that call's int result is
 * mapped to the response: 0 gives SUCCESS with the list as data, and any other value gives ERROR.
 * A finally block releases the session, database and user on every path, including the early
 * returns.
 */
using Fendetec.Artwork;
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5;
using Fendetec.Version5.DMS.Assets;
using Fendetec.Version5.DMS.Rendition;
using Fendetec.Version5.Object;
using Fendetec.Version5.Session;
using valrilio.Controllers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace valrilio.Controllers.dms
{
    /// <summary>
    /// Rendition controller
    /// </summary>
    public class RenditionController : ApiController
    {

        #region Get Use Access Type List
        /// <summary>
        /// Returns the user access type list. The request's data string is not read, so only
        /// sessionid and companyid matter.
        /// </summary>
        [HttpPost]
        [ActionName("GetUseraccesstypelists")]
        public response<useraccesstypelistDetails> GetUseraccesstypelists([FromBody]request<string> accessRequest)
        {
            // The response starts with default field values. Each early return below sets only the
            // fields it names, so the rest keep those defaults.
            response<useraccesstypelistDetails> userAccesstypeResponse = new response<useraccesstypelistDetails>();
            useraccesstypelistDetails useraccesstypelists = new useraccesstypelistDetails();
            checksession session = new checksession();

            // These starting instances are replaced by getsessionbyid's out parameters. If the
            // empty-session return fires first, the finally block closes and disposes these
            // starting instances instead.
            karomidb db = new karomidb();
            user loggedinuser = new user();

            try
            {
                // Both ids must be non-null and non-empty before any session lookup. If
                // accessRequest itself is null, reading sessionid throws NullReferenceException,
                // which the catch turns into status ERROR.
                if (accessRequest.sessionid == null || accessRequest.sessionid == "" || accessRequest.companyid == null || accessRequest.companyid == "")
                {
                    userAccesstypeResponse.errormessage = "session Empty";
                    return userAccesstypeResponse;
                }
                // The out parameters overwrite db and loggedinuser, and either may come back null.
                // The next two checks handle those cases, so RenditionJson is never built on a
                // null handle or user.
                session.getsessionbyid(accessRequest.sessionid, accessRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    userAccesstypeResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    userAccesstypeResponse.requeststatus = status.SESSIONDB_INVALID;
                    return userAccesstypeResponse;
                }
                if (loggedinuser == null)
                {
                    // A missing user reports the same SESSIONDB_INVALID status as a missing
                    // database, so a client can tell the two cases apart only by errormessage.
                    userAccesstypeResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    userAccesstypeResponse.requeststatus = status.SESSIONDB_INVALID;
                    return userAccesstypeResponse;
                }
                // The object initializer binds the session's database and user before the call.
                // The list methods read these fields rather than taking them as parameters.
                RenditionJson JObject = new RenditionJson { db = db, loggedinuser = loggedinuser };

                // The list comes back through the out parameter and the int is a status code. A
                // return of 1, for example, takes the ERROR branch and leaves data unset.
                if (JObject.Getuseraccesstypelists(out useraccesstypelists) != 0)
                {
                    userAccesstypeResponse.errormessage = "Error while getting useraccesstypelist";
                    userAccesstypeResponse.requeststatus = status.ERROR;
                }
                else
                {
                    // Reached only when the call above succeeded.
                    userAccesstypeResponse.requeststatus = status.SUCCESS;
                    userAccesstypeResponse.data = useraccesstypelists;
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and the status set to ERROR, but no errormessage is
                // written here. The response is still returned after finally runs.
                errorlogger.logerror(ex);
                userAccesstypeResponse.requeststatus = status.ERROR;

            }
            finally
            {
                // finally runs after every return above, so resources are released whether the
                // request failed validation, failed in the call or succeeded.
                if (session != null) { session.Dispose(); session = null; }
                // The handle is closed with close() here, while addrendition and deleterendition
                // call Dispose() instead.
                if (db != null) { db.close(); db = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                // Clearing the local only drops this method's reference, because on success the
                // response's data field still holds the same list.
                if (useraccesstypelists != null) { useraccesstypelists = null; }
            }

            return userAccesstypeResponse;
        }
        #endregion Get Use Access Type List

        #region Get Rendition Type List
        /// <summary>
        /// Returns the rendition type list. As with the access type list, the request's data string
        /// is not read.
        /// </summary>
        [HttpPost]
        [ActionName("GetRenditiontypelists")]
        public response<renditiontypelistDetails> GetRenditiontypelists([FromBody]request<string> rendtypeRequest)
        {
            response<renditiontypelistDetails> renditiontypeResponse = new response<renditiontypelistDetails>();
            renditiontypelistDetails renditiontypelists = new renditiontypelistDetails();
            checksession session = new checksession();

            karomidb db = new karomidb();
            user loggedinuser = new user();

            try
            {
                if (rendtypeRequest.sessionid == null || rendtypeRequest.sessionid == "" || rendtypeRequest.companyid == null || rendtypeRequest.companyid == "")
                {
                    renditiontypeResponse.errormessage = "session Empty";
                    return renditiontypeResponse;
                }
                // After this call db and loggedinuser belong to the session. The finally block
                // closes and disposes whatever values they hold at that point.
                session.getsessionbyid(rendtypeRequest.sessionid, rendtypeRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    renditiontypeResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    renditiontypeResponse.requeststatus = status.SESSIONDB_INVALID;
                    return renditiontypeResponse;
                }
                if (loggedinuser == null)
                {
                    renditiontypeResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    renditiontypeResponse.requeststatus = status.SESSIONDB_INVALID;
                    return renditiontypeResponse;
                }
                // The RenditionJson is created only after both session checks pass, so the early
                // returns never construct one.
                RenditionJson JObject = new RenditionJson { db = db, loggedinuser = loggedinuser };

                // Same pattern as the other list calls: SUCCESS is set only when the call
                // returns zero.
                if (JObject.Getrenditiontypelists(out renditiontypelists) != 0)
                {
                    renditiontypeResponse.errormessage = "Error while getting documenttypelist";
                    renditiontypeResponse.requeststatus = status.ERROR;
                }
                else
                {
                    renditiontypeResponse.requeststatus = status.SUCCESS;
                    renditiontypeResponse.data = renditiontypelists;
                }
            }
            catch (Exception ex)
            {
                // The catch covers failures in the session lookup, the call and building the
                // response. Every such failure ends at status ERROR.
                errorlogger.logerror(ex);
                renditiontypeResponse.requeststatus = status.ERROR;


            }
            finally
            {
                // The three finally lines repeat the cleanup order used in every list action:
                // session, then database, then user.
                if (session != null) { session.Dispose(); session = null; }
                if (db != null) { db.close(); db = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (renditiontypelists != null) { renditiontypelists = null; }
            }

            return renditiontypeResponse;
        }
        #endregion Get Rendition Type List

        #region Get Default Viewer List
        /// <summary>
        /// Web API routes this action by its ActionName, so clients call GetViewerlists even though
        /// the method is named GetDefaultviewerlists.
        /// </summary>
        [HttpPost]
        [ActionName("GetViewerlists")]
        public response<viewerlistDetails> GetDefaultviewerlists([FromBody]request<string> viewerRequest)
        {
            response<viewerlistDetails> viewerlistResponse = new response<viewerlistDetails>();
            viewerlistDetails viewerlists = new viewerlistDetails();
            checksession session = new checksession();

            karomidb db = new karomidb();
            user loggedinuser = new user();
            string Library = "";

            try
            {
                if (viewerRequest.sessionid == null || viewerRequest.sessionid == "" || viewerRequest.companyid == null || viewerRequest.companyid == "")
                {
                    viewerlistResponse.errormessage = "session Empty";
                    return viewerlistResponse;
                }
                session.getsessionbyid(viewerRequest.sessionid, viewerRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    viewerlistResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    viewerlistResponse.requeststatus = status.SESSIONDB_INVALID;
                    return viewerlistResponse;
                }
                if (loggedinuser == null)
                {
                    viewerlistResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    viewerlistResponse.requeststatus = status.SESSIONDB_INVALID;
                    return viewerlistResponse;
                }
                // The data string is passed unchanged to GetDefaultviewerlists as the library to
                // look up. A null data value is passed through as null.
                Library = viewerRequest.data;
                RenditionJson JObject = new RenditionJson { db = db, loggedinuser = loggedinuser };

                // As in the other list actions, only a return of 0 fills data and sets SUCCESS.
                if (JObject.GetDefaultviewerlists(Library, out viewerlists) != 0)
                {
                    viewerlistResponse.errormessage = "Error while getting DefaultViewer List";
                    viewerlistResponse.requeststatus = status.ERROR;
                }
                else
                {
                    viewerlistResponse.requeststatus = status.SUCCESS;
                    viewerlistResponse.data = viewerlists;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                viewerlistResponse.requeststatus = status.ERROR;
            }
            finally
            {
                if (session != null) { session.Dispose(); session = null; }
                if (db != null) { db.close(); db = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (viewerlists != null) { viewerlists = null; }
            }

            return viewerlistResponse;
        }
        #endregion Get Default Viewer List

        #region Add Rendition
        /// <summary>
        /// Adds a rendition from a jsonobject payload. The rendition is converted to a
        /// renditiondetail, and the result is whatever response RenditionJson.Addrendition builds.
        /// </summary>
        [HttpPost]
        [ActionName("addrendition")]
        public response<renditiondetail> addrendition([FromBody]request<jsonobject> filerenditionJson)
        {
            response<renditiondetail> rendition = new response<renditiondetail>();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            // It is declared as object because JsontoObject's out parameter is object, and it is
            // cast back to renditiondetail when passed on.
            object renditiondetails = new renditiondetail();
            // The RenditionJson is created before validation, but its db and loggedinuser are
            // assigned only after both session checks pass.
            RenditionJson renditionJson = new RenditionJson();
            ObjectJsonConversion Jsonconverter = new ObjectJsonConversion();

            try
            {
                if (filerenditionJson.sessionid == null || filerenditionJson.sessionid == "" || filerenditionJson.companyid == null || filerenditionJson.companyid == "")
                {
                    rendition.errormessage = "session Empty";
                    return rendition;
                }
                session.getsessionbyid(filerenditionJson.sessionid, filerenditionJson.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    rendition.errormessage = "DMS.SESSIONDB_INVALID";
                    rendition.requeststatus = status.SESSIONDB_INVALID;
                    return rendition;
                }
                if (loggedinuser == null)
                {
                    rendition.errormessage = "DMS.SESSIONUSER_INVALID";
                    rendition.requeststatus = status.SESSIONDB_INVALID;
                    return rendition;
                }
                // This turns the request's jsonobject into the rendition model that Addrendition
                // takes.
                Jsonconverter.JsontoObject(filerenditionJson.data, out renditiondetails);
                renditionJson.db = db;
                renditionJson.loggedinuser = loggedinuser;
                // The whole response is replaced by the one Addrendition returns, so status,
                // message and data come from it. If the converter produced an object of another
                // type, the cast throws InvalidCastException and the catch reports ERROR.
                rendition=renditionJson.Addrendition((renditiondetail)renditiondetails);
                return rendition;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                rendition.requeststatus = status.ERROR;
                // The catch returns the response built before the exception. If Addrendition had
                // already returned, that is its response with the status overwritten to ERROR.
                return rendition;
            }
            finally
            {
                // The return value was already evaluated in try or catch before finally runs, so
                // setting the local to null does not change what the caller receives.
                rendition = null;
                if (session != null) { session.Dispose(); session = null; }
                // Unlike the list actions, the handle is released with Dispose() and the local is
                // not cleared.
                if (db != null) { db.Dispose(); }
                if (loggedinuser != null) { loggedinuser.Dispose(); }
                if (renditionJson != null) { renditionJson = null; }
                if (renditiondetails != null) { renditiondetails = null; }
                if (Jsonconverter != null) { Jsonconverter = null; }
            }
        }
        #endregion Add Rendition

        #region Delete Rendition
        /// <summary>
        /// Deletes a rendition. The request's data string is passed unchanged to DeleteRendition,
        /// and that call's response&lt;Int32&gt; is returned as is.
        /// </summary>
        [HttpPost]
        [ActionName("deleterendition")]
        public response<Int32> deleterendition([FromBody]request<string> filerenditionJson)
        {
            response<Int32> rendition = new response<Int32>();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            renditiondetail renditiondetails = new renditiondetail();
            RenditionJson renditionJson = new RenditionJson();
            ObjectJsonConversion Jsonconverter = new ObjectJsonConversion();

            try
            {
                if (filerenditionJson.sessionid == null || filerenditionJson.sessionid == "" || filerenditionJson.companyid == null || filerenditionJson.companyid == "")
                {
                    rendition.errormessage = "session Empty";
                    return rendition;
                }
                session.getsessionbyid(filerenditionJson.sessionid, filerenditionJson.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    rendition.errormessage = "DMS.SESSIONDB_INVALID";
                    rendition.requeststatus = status.SESSIONDB_INVALID;
                    return rendition;
                }
                if (loggedinuser == null)
                {
                    rendition.errormessage = "DMS.SESSIONUSER_INVALID";
                    rendition.requeststatus = status.SESSIONDB_INVALID;
                    return rendition;
                }
                renditionJson.db = db;
                renditionJson.loggedinuser = loggedinuser;
                // Status, message and the int data all come from DeleteRendition, so this action
                // adds nothing to that response beyond the session checks.
                rendition = renditionJson.DeleteRendition(filerenditionJson.data);
                return rendition;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                rendition.requeststatus = status.ERROR;
                return rendition;
            }
            finally
            {
                // As in addrendition, clearing the local does not affect the value already chosen
                // by the return statement.
                rendition = null;
                if (session != null) { session.Dispose(); session = null; }
                if (db != null) { db.Dispose(); }
                if (loggedinuser != null) { loggedinuser.Dispose(); }
                if (renditionJson != null) { renditionJson = null; }
            }
        }
        #endregion Delete Rendition

        #region Get Fine Grain List

        /// <summary>
        /// Returns the fine grain list for one rendition and access type. Both values are read from
        /// a JSON string in the request's data.
        /// </summary>
        [HttpPost]
        [ActionName("getfinegrainlist")]
        public response<finegrainlistDetails> getfinegrainlist([FromBody]request<string> finegrainRequest)
        {
            response<finegrainlistDetails> finegrainResponse = new response<finegrainlistDetails>();
            finegrainlistDetails finegrainlists = new finegrainlistDetails();
            checksession session = new checksession();

            karomidb db = new karomidb();
            user loggedinuser = new user();
            string Access = "";
            string Rid = "";

            try
            {
                if (finegrainRequest.sessionid == null || finegrainRequest.sessionid == "" || finegrainRequest.companyid == null || finegrainRequest.companyid == "")
                {
                    finegrainResponse.errormessage = "session Empty";
                    return finegrainResponse;
                }
                session.getsessionbyid(finegrainRequest.sessionid, finegrainRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    finegrainResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    finegrainResponse.requeststatus = status.SESSIONDB_INVALID;
                    return finegrainResponse;
                }
                if (loggedinuser == null)
                {
                    finegrainResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    finegrainResponse.requeststatus = status.SESSIONDB_INVALID;
                    return finegrainResponse;
                }
                string jsonString = finegrainRequest.data;
                renditionqsdata qsdetails = new renditionqsdata();
                // Newtonsoft.Json maps the JSON onto renditionqsdata. Null data throws, and the
                // JSON text null yields a null object that fails on the next line; both cases end
                // in the catch with ERROR.
                qsdetails = Newtonsoft.Json.JsonConvert.DeserializeObject<renditionqsdata>(jsonString);
                // For example, the data {"accesstype":"R","renditionid":"12"} gives Access "R" and
                // Rid "12".
                Access = qsdetails.accesstype;
                Rid = qsdetails.renditionid;
                RenditionJson JObject = new RenditionJson { db = db, loggedinuser = loggedinuser };

                // The rendition id is passed before the access type, so the example above calls
                // Getfinegrainlists("12", "R", out ...).
                if (JObject.Getfinegrainlists(Rid, Access, out finegrainlists) != 0)
                {
                    finegrainResponse.errormessage = "Error while getting contenttypelist";
                    finegrainResponse.requeststatus = status.ERROR;
                }
                else
                {
                    finegrainResponse.requeststatus = status.SUCCESS;
                    finegrainResponse.data = finegrainlists;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                finegrainResponse.requeststatus = status.ERROR;

            }
            finally
            {
                if (session != null) { session.Dispose(); session = null; }
                if (db != null) { db.close(); db = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (finegrainlists != null) { finegrainlists = null; }
            }

            return finegrainResponse;
        }
        #endregion Get Fine Grain List

        #region Get Convertor List
        /// <summary>
        /// Returns the convertor list for the fine grain value sent as the request's data string.
        /// </summary>
        [HttpPost]
        [ActionName("getconvertorlists")]
        public response<convertorlistDetails> getconvertorlists([FromBody]request<string> convertorRequest)
        {
            response<convertorlistDetails> convertorResponse = new response<convertorlistDetails>();
            convertorlistDetails convertorlists = new convertorlistDetails();
            checksession session = new checksession();

            karomidb db = new karomidb();
            user loggedinuser = new user();
            string FineGrain = "";

            try
            {
                if (convertorRequest.sessionid == null || convertorRequest.sessionid == "" || convertorRequest.companyid == null || convertorRequest.companyid == "")
                {
                    convertorResponse.errormessage = "session Empty";
                    return convertorResponse;
                }
                session.getsessionbyid(convertorRequest.sessionid, convertorRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    convertorResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    convertorResponse.requeststatus = status.SESSIONDB_INVALID;
                    return convertorResponse;
                }
                if (loggedinuser == null)
                {
                    convertorResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    convertorResponse.requeststatus = status.SESSIONDB_INVALID;
                    return convertorResponse;
                }
                // The raw data string is used as the fine grain filter with no parsing or empty
                // check, so an empty or null value is passed straight to Getconvertorlists.
                FineGrain = convertorRequest.data;
                RenditionJson JObject = new RenditionJson { db = db, loggedinuser = loggedinuser };

                // The else keeps a failed lookup at ERROR and leaves data
                // unset instead of reporting SUCCESS.
                if (JObject.Getconvertorlists(FineGrain, out convertorlists) != 0)
                {
                    convertorResponse.errormessage = "Error while getting contenttypelist";
                    convertorResponse.requeststatus = status.ERROR;
                }
                else
                {
                    convertorResponse.requeststatus = status.SUCCESS;
                    convertorResponse.data = convertorlists;
                }               
            }
            catch (Exception ex)
            {
                // An exception sets status ERROR with no message. The finally block still releases
                // the session, database and user before the return.
                errorlogger.logerror(ex);
                convertorResponse.requeststatus = status.ERROR;

            }
            finally
            {
                if (session != null) { session.Dispose(); session = null; }
                if (db != null) { db.close(); db = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (convertorlists != null) { convertorlists = null; }
            }

            return convertorResponse;
        }
        #endregion Get Convertor List

        #region Get Document Type List
        /// <summary>
        /// Returns the document type list. Getdocumenttypelists takes no filter, so the result
        /// depends only on the session's database and user.
        /// </summary>
        [HttpPost]
        [ActionName("GetDocumenttypelists")]
        public response<documenttypelistDetails> GetDocumenttypelists([FromBody]request<string> doctypeRequest)
        {
            response<documenttypelistDetails> doctypeResponse = new response<documenttypelistDetails>();
            documenttypelistDetails documenttypelists = new documenttypelistDetails();
            checksession session = new checksession();

            karomidb db = new karomidb();
            user loggedinuser = new user();
            string Convertor = "";

            try
            {
                if (doctypeRequest.sessionid == null || doctypeRequest.sessionid == "" || doctypeRequest.companyid == null || doctypeRequest.companyid == "")
                {
                    doctypeResponse.errormessage = "session Empty";
                    return doctypeResponse;
                }
                session.getsessionbyid(doctypeRequest.sessionid, doctypeRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    doctypeResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    doctypeResponse.requeststatus = status.SESSIONDB_INVALID;
                    return doctypeResponse;
                }
                if (loggedinuser == null)
                {
                    doctypeResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    doctypeResponse.requeststatus = status.SESSIONDB_INVALID;
                    return doctypeResponse;
                }
                Convertor = doctypeRequest.data;
                RenditionJson JObject = new RenditionJson { db = db, loggedinuser = loggedinuser };

                // The else below sets SUCCESS only for a 0 return, matching the other list
                // actions.
                if (JObject.Getdocumenttypelists( out documenttypelists) != 0)
                {
                    doctypeResponse.errormessage = "Error while getting documenttypelist";
                    doctypeResponse.requeststatus = status.ERROR;
                }
                else
                {
                    doctypeResponse.requeststatus = status.SUCCESS;
                    doctypeResponse.data = documenttypelists;
                }
                // On success the response already holds the list, so clearing the local only drops this
                // method's reference.
                documenttypelists = null;
                // The RenditionJson is disposed inside try, so this runs after both branches of
                // the call but not when an exception was thrown earlier.
                JObject.Dispose();
            }
            catch (Exception ex)
            {
                // On an exception the response keeps any fields already set and has its status
                // forced to ERROR.
                errorlogger.logerror(ex);
                doctypeResponse.requeststatus = status.ERROR;

            }
            finally
            {
                if (session != null) { session.Dispose(); session = null; }
                if (db != null) { db.close(); db = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (documenttypelists != null) { documenttypelists = null; }
            }

            return doctypeResponse;
        }
        #endregion Get Document Type List

        #region Get Repository List
        /// <summary>
        /// Returns the repository list. The request's data string is not read.
        /// </summary>
        [HttpPost]
        [ActionName("GetRepositorylists")]
        public response<repositorylistDetails> GetRepositorylists([FromBody]request<string> repRequest)
        {
            response<repositorylistDetails> repResponse = new response<repositorylistDetails>();
            repositorylistDetails repositorylists = new repositorylistDetails();
            checksession session = new checksession();

            karomidb db = new karomidb();
            user loggedinuser = new user();

            try
            {
                if (repRequest.sessionid == null || repRequest.sessionid == "" || repRequest.companyid == null || repRequest.companyid == "")
                {
                    repResponse.errormessage = "session Empty";
                    return repResponse;
                }
                session.getsessionbyid(repRequest.sessionid, repRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    repResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    repResponse.requeststatus = status.SESSIONDB_INVALID;
                    return repResponse;
                }
                if (loggedinuser == null)
                {
                    repResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    repResponse.requeststatus = status.SESSIONDB_INVALID;
                    return repResponse;
                }
                RenditionJson JObject = new RenditionJson { db = db, loggedinuser = loggedinuser };

                // As elsewhere, a non-zero result leaves data unset and reports ERROR with a fixed
                // message.
                if (JObject.Getrepositorylists(out repositorylists) != 0)
                {
                    repResponse.errormessage = "Error while getting GetRepositorylists";
                    repResponse.requeststatus = status.ERROR;
                }
                else
                {
                    repResponse.requeststatus = status.SUCCESS;
                    repResponse.data = repositorylists;
                }
                // The response already references the list on success, so clearing the local and
                // disposing the RenditionJson leave the returned data in place.
                repositorylists = null;
                JObject.Dispose();
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                repResponse.requeststatus = status.ERROR;

            }
            finally
            {
                if (session != null) { session.Dispose(); session = null; }
                if (db != null) { db.close(); db = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (repositorylists != null) { repositorylists = null; }
            }

            return repResponse;
        }
        #endregion Get Repository List

        #region Get Box List
        /// <summary>
        /// Returns the box list for the definition sent as the request's data string.
        /// </summary>
        [HttpPost]
        [ActionName("GetBoxlists")]
        public response<boxlistDetails> GetBoxlists([FromBody]request<string> boxRequest)
        {
            response<boxlistDetails> boxResponse = new response<boxlistDetails>();
            boxlistDetails boxlists = new boxlistDetails();
            checksession session = new checksession();

            karomidb db = new karomidb();
            user loggedinuser = new user();
            string definition = "";

            try
            {
                if (boxRequest.sessionid == null || boxRequest.sessionid == "" || boxRequest.companyid == null || boxRequest.companyid == "")
                {
                    boxResponse.errormessage = "session Empty";
                    return boxResponse;
                }
                session.getsessionbyid(boxRequest.sessionid, boxRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    boxResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    boxResponse.requeststatus = status.SESSIONDB_INVALID;
                    return boxResponse;
                }
                if (loggedinuser == null)
                {
                    boxResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    boxResponse.requeststatus = status.SESSIONDB_INVALID;
                    return boxResponse;
                }
                definition = boxRequest.data;
                RenditionJson JObject = new RenditionJson { db = db, loggedinuser = loggedinuser };

                // The definition string is passed as given, so the list returned depends only on
                // that value and the session's database and user.
                if (JObject.Getboxlists(definition, out boxlists) != 0)
                {
                    boxResponse.errormessage = "Error while getting GetBoxlists";
                    boxResponse.requeststatus = status.ERROR;
                }
                else
                {
                    boxResponse.requeststatus = status.SUCCESS;
                    boxResponse.data = boxlists;
                }
                // Clearing the local here makes the finally block's null check skip it on this
                // path. Only the session, database and user are released there.
                boxlists = null;
                JObject.Dispose();
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                boxResponse.requeststatus = status.ERROR;

            }
            finally
            {
                if (session != null) { session.Dispose(); session = null; }
                if (db != null) { db.close(); db = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (boxlists != null) { boxlists = null; }
            }

            // The response reaches the caller only after finally has released the session's
            // resources.
            return boxResponse;
        }
        #endregion Get Box List
    }
}
