/*
 * Exposes HTTP POST actions that check a caller's session and then read or change
 * converter-related data through a ConvertorJson worker. Every action follows the same path:
 * reject a request with an empty session or company id, resolve the session into a database handle
 * and user with checksession.getsessionbyid, give both to a new ConvertorJson, and call one of its
 * methods. The read actions turn that method's integer code (zero for success) into an OK or Fail
 * status on a response envelope, while AddConvertor and DeleteConvertor return the worker's own
 * response object. A finally block in each action disposes the session and releases the database
 * handle and user, whatever path the action took.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web;
using Fendetec.Util;
using Fendetec.Version5.Object;
using Fendetec.Artwork;
using Fendetec.Version5.DMS.Convertor;
using Fendetec.Version5.Session;
using Fendetec.Security;
namespace valrilio.Controllers.dms
{
    /// <summary>
    /// The controller keeps no fields, so each action creates its own session checker, database
    /// handle and user, and requests share no state through this class.
    /// </summary>
    public class ConvertorController : ApiController
    {
        /// <summary>
        /// API to get DMS Document Types
        /// </summary>
        /// <param name="doctypeRequest"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("GetDocumenttypelists")]
        public response<documenttypelistDetails> GetDocumenttypelists([FromBody] request<string> doctypeRequest)
        {
            // The envelope starts empty, and the early returns below send it back with only
            // errormessage set, leaving requeststatus at whatever default the response type gives
            // it.
            response<documenttypelistDetails> resp = new response<documenttypelistDetails>();
            documenttypelistDetails data = new documenttypelistDetails();
            checksession session = new checksession();
            // The database handle and user built here are placeholders that getsessionbyid
            // overwrites through its out arguments; on the empty-session return the finally block
            // still sees and closes these original instances.
            karomidb db = new karomidb();
            user loggedinuser = new user();
            // A null request body makes the first property read throw a NullReferenceException,
            // which the catch turns into a logged Fail response rather than an unhandled error.
            try
            {
                // Both the session id and the company id must be non-null and non-empty, because
                // getsessionbyid needs the pair to find the session.
                if (doctypeRequest.sessionid == null || doctypeRequest.sessionid == "" || doctypeRequest.companyid == null || doctypeRequest.companyid == "")
                {
                    resp.errormessage = "session Empty";
                    return resp;
                }
                
                // Because out arguments write straight into db and loggedinuser, these locals hold
                // whatever the lookup produced, including null, by the time the checks below run.
                session.getsessionbyid(doctypeRequest.sessionid, doctypeRequest.companyid, out db, out loggedinuser);
                // The database is checked before the user, so a session that resolves neither
                // reports only DMS.SESSIONDB_INVALID with status Invalid.
                if (db == null)
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                if (loggedinuser == null)
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                // The worker has no database or user of its own; both properties must be set
                // before any of its list methods is called, since those methods read them.
                ConvertorJson obj = new ConvertorJson();
                obj.db = db;
                obj.loggedinuser = loggedinuser;
                // The worker reports success as zero and any other value as failure, and it fills
                // data through the out argument, so data is copied into the response only on the
                // zero path.
                if (obj.Getdocumenttypelists(out data) != 0)
                {
                    resp.errormessage = "Error while getting documenttypelist";
                    resp.requeststatus = status.Fail;
                }
                else
                {
                    resp.requeststatus = status.OK;
                    resp.data = data;
                }
                // Clearing the local does not affect the response, because resp.data still holds
                // its own reference to the same object.
                data = null;
                // The worker is disposed only on this normal path; if the call above throws,
                // control jumps to the catch and this line is skipped.
                obj.Dispose();
                obj = null;
                return resp;

            }
            catch (Exception ex)
            {
                // The exception is logged, and the client gets a Fail status with no error
                // message, because errormessage is never set on this path.
                errorlogger.logerror(ex);
                resp.requeststatus = status.Fail;
                return resp;
            }
            finally
            {
                // The finally block runs after every return above, including the early ones, so
                // the session checker is always disposed and the handle and user are released on
                // every path.
                session.Dispose();
                session = null;
                // The null check matters because getsessionbyid may hand back a null database, and
                // that case reaches this block through the DMS.SESSIONDB_INVALID return.
                if (db != null)
                    db.close();
                db = null;
                // The user is disposed only when it is non-null, which covers the
                // DMS.SESSIONUSER_INVALID return where the lookup produced no user.
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                data = null;
            }
        }
        /// <summary>
        /// API to get DMS Asset Types
        /// </summary>
        /// <param name="assettypeRequest"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("GetAssettypelists")]
        public response<assettypelistDetails> GetAssettypelists([FromBody] request<string> assettypeRequest)
        {
            // Same flow as GetDocumenttypelists; only the worker method and the payload type
            // differ.
            response<assettypelistDetails> resp = new response<assettypelistDetails>();
            assettypelistDetails data = new assettypelistDetails();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            try
            {
                // The request's data field is not read here; asset types are fetched without any
                // filter from the client.
                if (assettypeRequest.sessionid == null || assettypeRequest.sessionid == "" || assettypeRequest.companyid == null || assettypeRequest.companyid == "")
                {
                    resp.errormessage = "session Empty";
                    return resp;
                }
                
                // A successful lookup leaves both db and loggedinuser non-null, and only then does
                // the action go on to build the worker.
                session.getsessionbyid(assettypeRequest.sessionid, assettypeRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                if (loggedinuser == null)
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                ConvertorJson obj = new ConvertorJson();
                obj.db = db;
                obj.loggedinuser = loggedinuser;
                // A nonzero return from GetAssettypelists means failure; in that case data is not
                // attached, so the client receives a Fail status with a null data field unless the
                // response type sets one.
                if (obj.GetAssettypelists(out data) != 0)
                {
                    resp.errormessage = "Error while getting AssetTypeList";
                    resp.requeststatus = status.Fail;
                }
                else
                {
                    resp.requeststatus = status.OK;
                    resp.data = data;
                }
                data = null;
                obj.Dispose();
                obj = null;
                return resp;

            }
            catch (Exception ex)
            {
                // Any exception from the session lookup, the worker or its disposal ends up here
                // and is logged before a Fail status is returned.
                errorlogger.logerror(ex);
                resp.requeststatus = status.Fail;
                return resp;
            }
            finally
            {
                session.Dispose();
                session = null;
                // Closing the handle here, after the try block has returned, means the response is
                // already built and no longer needs the database.
                if (db != null)
                    db.close();
                db = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                data = null;
            }
        }
        /// <summary>
        /// API to get DMS Asset Processors
        /// </summary>
        /// <param name="assetprocRequest"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("GetAssetprocessorlists")]
        public response<assetprocessorlistDetails> GetAssetprocessorlists([FromBody] request<string> assetprocRequest)
        {
            // This action differs from the plain list actions in that it forwards the request's
            // data string to the worker.
            response<assetprocessorlistDetails> resp = new response<assetprocessorlistDetails>();
            assetprocessorlistDetails data = new assetprocessorlistDetails();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            // The initial empty string is overwritten below with the client's payload, which may
            // itself be null or empty; this action passes it through without checking it.
            string datastring = "";
            try
            {
                if (assetprocRequest.sessionid == null || assetprocRequest.sessionid == "" || assetprocRequest.companyid == null || assetprocRequest.companyid == "")
                {
                    resp.errormessage = "session Empty";
                    return resp;
                }
                
                session.getsessionbyid(assetprocRequest.sessionid, assetprocRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                if (loggedinuser == null)
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                // The payload is read only after both session checks pass, so an invalid session
                // never reaches the worker with client data.
                datastring = assetprocRequest.data;
                 ConvertorJson obj = new ConvertorJson();
                obj.db = db;
                obj.loggedinuser = loggedinuser;
                // The client's string goes to GetAssetProcessorlists unchanged, and the result
                // code is read the same way as in the other list actions: zero for success,
                // anything else for failure.
                if (obj.GetAssetProcessorlists(datastring,out data) != 0)
                {
                    resp.errormessage = "Error while getting documenttypelist";
                    resp.requeststatus = status.Fail;
                }
                else
                {
                    resp.requeststatus = status.OK;
                    resp.data = data;
                }
                data = null;
                obj.Dispose();
                obj = null;
                return resp;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                resp.requeststatus = status.Fail;
                return resp;
            }
            finally
            {
                // Cleanup matches the other list actions: dispose the session, close the database
                // if present, and dispose the user if present.
                session.Dispose();
                session = null;
                if (db != null)
                    db.close();
                db = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                data = null;
            }
        }
        /// <summary>
        /// API to get DMS Profiles
        /// </summary>
        /// <param name="profileRequest"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("GetProfilelists")]
        public response<profilelistDetails> GetProfilelists([FromBody] request<string> profileRequest)
        {
            response<profilelistDetails> resp = new response<profilelistDetails>();
            // As with the asset processor action, this one forwards the request's data string to
            // its worker method.
            profilelistDetails data = new profilelistDetails();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            string datastring = "";
            try
            {
                if (profileRequest.sessionid == null || profileRequest.sessionid == "" || profileRequest.companyid == null || profileRequest.companyid == "")
                {
                    resp.errormessage = "session Empty";
                    return resp;
                }
                
                session.getsessionbyid(profileRequest.sessionid, profileRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                if (loggedinuser == null)
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                // The payload is passed through without checking for null or empty, so how a
                // missing filter is handled depends on GetProfilelists.
                datastring = profileRequest.data;
                ConvertorJson obj = new ConvertorJson();
                obj.db = db;
                obj.loggedinuser = loggedinuser;
                // A zero return means the profile list in data is valid and is attached to the
                // response; any other value produces a Fail status.
                if (obj.GetProfilelists(datastring, out data) != 0)
                {
                    resp.errormessage = "Error while getting documenttypelist";
                    resp.requeststatus = status.Fail;
                }
                else
                {
                    resp.requeststatus = status.OK;
                    resp.data = data;
                }
                data = null;
                obj.Dispose();
                obj = null;
                return resp;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                resp.requeststatus = status.Fail;
                return resp;
            }
            finally
            {
                // The finally block runs even after the return inside the try block, so the
                // database is closed after the response value has already been chosen.
                session.Dispose();
                session = null;
                if (db != null)
                    db.close();
                db = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                data = null;
            }
        }
        /// <summary>
        /// API to get DMS Events
        /// </summary>
        /// <param name="eventRequest"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("GetEventlists")]
        public response<eventlistDetails> GetEventlists([FromBody] request<string> eventRequest)
        {
            response<eventlistDetails> resp = new response<eventlistDetails>();
            // Event lists take no payload, so only the session fields of the request are read.
            eventlistDetails data = new eventlistDetails();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            try
            {
                if (eventRequest.sessionid == null || eventRequest.sessionid == "" || eventRequest.companyid == null || eventRequest.companyid == "")
                {
                    resp.errormessage = "session Empty";
                    return resp;
                }
                
                session.getsessionbyid(eventRequest.sessionid, eventRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                if (loggedinuser == null)
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                ConvertorJson obj = new ConvertorJson();
                obj.db = db;
                obj.loggedinuser = loggedinuser;
                // GetEventlists fills data through its out argument, and its integer result alone
                // decides between the OK and Fail statuses.
                if (obj.GetEventlists(out data) != 0)
                {
                    resp.errormessage = "Error while getting eventlist";
                    resp.requeststatus = status.Fail;
                }
                else
                {
                    resp.requeststatus = status.OK;
                    resp.data = data;
                }
                data = null;
                obj.Dispose();
                obj = null;
                return resp;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                resp.requeststatus = status.Fail;
                return resp;
            }
            finally
            {
                // Setting the locals to null after disposing them has no effect outside this
                // method, because they are locals.
                session.Dispose();
                session = null;
                if (db != null)
                    db.close();
                db = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                data = null;
            }
        }
        /// <summary>
        /// API to get DMS Convertor Types
        /// </summary>
        /// <param name="convertorRequest"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("GetConvertortypelists")]
        public response<convertortypelistDetails> GetConvertortypelists([FromBody] request<string> convertorRequest)
        {
            response<convertortypelistDetails> resp = new response<convertortypelistDetails>();
            // Converter types are fetched the same way as document types, with no payload from the
            // client.
            convertortypelistDetails data = new convertortypelistDetails();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            try
            {
                if (convertorRequest.sessionid == null || convertorRequest.sessionid == "" || convertorRequest.companyid == null || convertorRequest.companyid == "")
                {
                    resp.errormessage = "session Empty";
                    return resp;
                }
                
                session.getsessionbyid(convertorRequest.sessionid, convertorRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                if (loggedinuser == null)
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                ConvertorJson obj = new ConvertorJson();
                obj.db = db;
                obj.loggedinuser = loggedinuser;
                // A nonzero code from Getconvertortypelists leaves resp.data unset and reports
                // "Error while getting convertortypelist" with status Fail.
                if (obj.Getconvertortypelists(out data) != 0)
                {
                    resp.errormessage = "Error while getting convertortypelist";
                    resp.requeststatus = status.Fail;
                }
                else
                {
                    resp.requeststatus = status.OK;
                    resp.data = data;
                }
                data = null;
                obj.Dispose();
                obj = null;
                return resp;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                resp.requeststatus = status.Fail;
                return resp;
            }
            finally
            {
                // Cleanup releases the session, database and user in the same order as the other
                // list actions.
                session.Dispose();
                session = null;
                if (db != null)
                    db.close();
                db = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                data = null;
            }
        }
        /// <summary>
        /// API to get DMS Repository
        /// </summary>
        /// <param name="repRequest"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("GetRepositorylists")]
        public response<repositorylistDetails> GetRepositorylists([FromBody] request<string> repRequest)
        {
            response<repositorylistDetails> resp = new response<repositorylistDetails>();
            // Repository lists take no payload; the request contributes only its session id and
            // company id.
            repositorylistDetails data = new repositorylistDetails();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            try
            {
                if (repRequest.sessionid == null || repRequest.sessionid == "" || repRequest.companyid == null || repRequest.companyid == "")
                {
                    resp.errormessage = "session Empty";
                    return resp;
                }
                
                session.getsessionbyid(repRequest.sessionid, repRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                if (loggedinuser == null)
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                ConvertorJson obj = new ConvertorJson();
                obj.db = db;
                obj.loggedinuser = loggedinuser;
                // Zero from Getrepositorylists means success; any other value is treated as a
                // failure and the partly filled data is not returned.
                if (obj.Getrepositorylists(out data) != 0)
                {
                    resp.errormessage = "Error while getting GetRepositorylists";
                    resp.requeststatus = status.Fail;
                }
                else
                {
                    resp.requeststatus = status.OK;
                    resp.data = data;
                }
                data = null;
                obj.Dispose();
                obj = null;
                return resp;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                resp.requeststatus = status.Fail;
                return resp;
            }
            finally
            {
                // Because the finally block runs last, the database is still open while the worker
                // call above is running.
                session.Dispose();
                session = null;
                if (db != null)
                    db.close();
                db = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                data = null;
            }
        }

           /// <summary>
        /// API to get DMS Box
        /// </summary>
        /// <param name="boxRequest"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("GetBoxlists")]
        public response<boxlistDetails> GetBoxlists([FromBody] request<string> boxRequest)
        {
            response<boxlistDetails> resp = new response<boxlistDetails>();
            boxlistDetails data = new boxlistDetails();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            // The code starts at -1, a failure value, and is always replaced by one of the two
            // worker calls before it is tested.
            int ret=-1;
            // The payload decides which worker method runs, so it is read into this local before
            // branching.
            string requestdata="";

            try
            {
                if (boxRequest.sessionid == null || boxRequest.sessionid == "" || boxRequest.companyid == null || boxRequest.companyid == "")
                {
                    resp.errormessage = "session Empty";
                    return resp;
                }
                
                session.getsessionbyid(boxRequest.sessionid, boxRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                if (loggedinuser == null)
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                // The payload is read only after the session has been validated, so the branch
                // below runs only for a valid session.
                requestdata = boxRequest.data;
                ConvertorJson obj = new ConvertorJson();
                obj.db = db;
                obj.loggedinuser = loggedinuser;
                // A non-empty payload asks for a filtered box list through Getboxlists; a null or
                // empty payload falls back to GetAllBoxList. For example, data "" returns every
                // box, while any other string is passed to Getboxlists as the filter.
                if (requestdata != null && requestdata != "")
                {
                    ret =obj.Getboxlists(requestdata, out data);
                }
                else
                {
                    ret =obj.GetAllBoxList(out data);
                }
                // Both branches report through the same code convention, so one check covers both:
                // zero attaches data, anything else gives Fail.
                if (ret != 0)
                {
                    resp.errormessage = "Error while getting GetBoxlists";
                    resp.requeststatus = status.Fail;
                }
                else
                {
                    resp.requeststatus = status.OK;
                    resp.data = data;
                }
                data = null;
                obj.Dispose();
                obj = null;
                return resp;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                resp.requeststatus = status.Fail;
                return resp;
            }
            finally
            {
                // The finally block runs whichever box query was used and whether or not it
                // succeeded.
                session.Dispose();
                session = null;
                if (db != null)
                    db.close();
                db = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                data = null;
            }
        }

        
        /// <summary>
        /// API to ADD Convertor
        /// </summary>
        /// <param name="convertorJson"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("AddConvertor")]
        public response<convertordetail> AddConvertor([FromBody] request<jsonobject> convertorJson)
        {
            // Unlike the list actions, this action's response is replaced wholesale by the
            // worker's own response on success, so the worker sets the status and message.
            response<convertordetail> resp = new response<convertordetail>();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            // The payload is held as a plain object because JsontoObject returns it through an
            // object out argument; it is cast to convertordetail only when it is handed to the
            // worker.
            object convertorDetdata = new convertordetail();
            // The worker is created before the session checks, so it exists even on the early
            // returns, but it is used only after both checks pass.
            ConvertorJson convertorJsonobj = new ConvertorJson();
            ObjectJsonConversion sessionjsonNObject = new ObjectJsonConversion();
            try
            {
                // The request body here carries a jsonobject payload rather than a string, but the
                // session fields are validated the same way.
                if (convertorJson.sessionid == null || convertorJson.sessionid == "" || convertorJson.companyid == null || convertorJson.companyid == "")  // if session id is empty
                {
                        resp.errormessage = "session Empty";
                        return resp;
                }
                session.getsessionbyid(convertorJson.sessionid, convertorJson.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                if (loggedinuser == null)
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                // The JSON payload is turned into an object before the worker is set up; if the
                // result is not a convertordetail, the cast below throws InvalidCastException,
                // which the catch reports as Fail.
                sessionjsonNObject.JsontoObject(convertorJson.data, out convertorDetdata);
                convertorJsonobj.db = db;
                convertorJsonobj.loggedinuser = loggedinuser;
                // Addconvertor returns the complete response, status and data included, so this
                // action adds no checks of its own on the result.
                resp = convertorJsonobj.Addconvertor((convertordetail)convertorDetdata);

                return resp;
            }
            catch (Exception ex)
            {
                // If the conversion or the add throws, resp is still the empty envelope created at
                // the start, and the client receives it with status Fail.
                errorlogger.logerror(ex);
                resp.requeststatus = status.Fail;
                return resp;
            }
            finally
            {
                // Clearing resp here does not change what the caller receives, because C#
                // evaluates the return value before the finally block runs.
                resp = null;
                session.Dispose();
                session = null;
                // This action calls Dispose on the database handle rather than close, and it does
                // not set db to null afterwards.
                if (db != null)
                    db.Dispose();
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                convertorJsonobj = null;
                convertorDetdata = null;
                sessionjsonNObject = null;
            }
        }
        /// <summary>
        ///API to Delete Convertor
        /// </summary>
        /// <param name="convertorJson"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("DeleteConvertor")]
        public response<int> DeleteConvertor([FromBody] request<string> convertorJson)
        {
            // The int result type means the worker's DeleteConvertor reports its outcome as a
            // number inside the response envelope.
            response<int> resp = new response<int>();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            // The worker is set up once, with its database and user, after both session checks
            // have passed.
            ConvertorJson convertorJsonobj = new ConvertorJson();
            try
            {
                // The request's data field is a plain string here, passed to the worker as the
                // delete target without parsing.
                if (convertorJson.sessionid == null || convertorJson.sessionid == "" || convertorJson.companyid == null || convertorJson.companyid == "")  // if session id is empty
                {
                    resp.errormessage = "session Empty";
                    return resp;
                }
                session.getsessionbyid(convertorJson.sessionid, convertorJson.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                if (loggedinuser == null)
                {
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    resp.requeststatus = status.Invalid;
                    return resp;
                }
                convertorJsonobj.db = db;
                convertorJsonobj.loggedinuser = loggedinuser;
                // The worker's response replaces the local one entirely, so its status, message
                // and integer data are returned unchanged.
                resp = convertorJsonobj.DeleteConvertor(convertorJson.data);

                return resp;
            }
            catch (Exception ex)
            {
                // An exception is logged, and the original envelope goes back with status Fail and
                // its integer data left at its default.
                errorlogger.logerror(ex);
                resp.requeststatus = status.Fail;
                return resp;
            }
            finally
            {
                // As in AddConvertor, nulling resp in finally has no effect on the value already
                // returned, and the database is disposed rather than closed.
                resp = null;
                session.Dispose();
                session = null;
                if (db != null)
                    db.Dispose();
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                convertorJsonobj = null;
            }
        }
    }
}
