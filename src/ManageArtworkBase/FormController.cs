/*
 * Exposes Web API POST actions that let a client fetch an empty form structure, create form data,
 * load a filled form, edit it, delete it, list application objects and update workflow form data.
 * Every action first checks that the request carries a non-empty session id and company id, then
 * resolves them through checksession.getsessionbyid into a db handle and a logged-in user. Most
 * actions then hand both to a new FormConversion, call one of its methods and map its return code
 * onto resp: error for session problems, failure for a failed FormConversion call, success
 * otherwise. Each action's finally block releases the session checker, the user and the db on
 * whatever path the action leaves by.
 */
using System;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Fendetec.Util;
using Fendetec.Version5.Form;
using Fendetec.Version5.XmlJson;
using Fendetec.Artwork;
using Session = Fendetec.Version5.Session;
using Security = Fendetec.Security;


namespace ManageArtworkBase
{
    /// <summary>
    /// Declares no fields, so no state is shared between requests; each action builds and releases
    /// its own session checker, db, user and FormConversion.
    /// </summary>
    public class FormController : ApiController
    {
        //Getting Empty Json
        [HttpPost]
        [ActionName("GetEmptyJson")]
        public response<Fendetec.Version5.Form.FormStructure> GetEmptyJson([FromBody] Session.request<string> formData)
        {
            response<Fendetec.Version5.Form.FormStructure> resp = new response<Fendetec.Version5.Form.FormStructure>();
            Fendetec.Version5.Form.FormStructure emptyjson = new Fendetec.Version5.Form.FormStructure();
            Session.checksession chksession = new Session.checksession();
            karomidb db = new karomidb();
            Fendetec.Security.user loggedinuser = new Security.user();
            try
            {
                // Both ids must be non-empty; if either is null or empty, getsessionbyid is never
                // called and the caller gets error with DMS.SESSIONDB_INVALID, the same code used
                // when the db does not resolve.
                if (formData.sessionid == null || formData.sessionid == "" || formData.companyid == null || formData.companyid == "")
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }

                // getsessionbyid replaces db and loggedinuser through out parameters, so the
                // objects created above are not the ones used from here on; db is tested first, so
                // a session where both come back null reports SESSIONDB_INVALID rather than
                // SESSIONUSER_INVALID.
                chksession.getsessionbyid(formData.sessionid, formData.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else if (loggedinuser == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }

                // With null data nothing is looked up, and the freshly built resp is returned with
                // no status or data set by this method.
                if (formData.data != null)
                {
                    FormConversion frm = new FormConversion();
                    // FormConversion is given the session's db and user, the same objects the
                    // finally block later closes and disposes, so it works inside this request's
                    // session.
                    frm.db = db;
                    frm.loggedinuser = loggedinuser;
                    string formVersionid = string.Empty;
                    // The raw string in data is passed where GetDataJson passes formviewid;
                    // GetFormVersionid returns 0 on success and writes the version id through its
                    // out parameter, and any other return ends the request as failure.
                    if (frm.GetFormVersionid(formData.data, out formVersionid) != 0)
                    {
                        resp.requeststatus = status.failure;
                        resp.errormessage = "Error while getting FormversionId";
                        return resp;
                    }
                    // NewFormJson builds the blank structure for that version into emptyjson; only
                    // a 0 return puts it into resp.data with success.
                    if (frm.NewFormJson(formVersionid, out emptyjson) != 0)
                    {
                        resp.requeststatus = status.failure;
                        resp.errormessage = "Error while getting formjson";
                        return resp;
                    }
                    else
                    {
                        resp.requeststatus = status.success;
                        resp.data = emptyjson;
                        frm.Dispose();
                        frm = null;
                        return resp;
                    }
                }

                return resp;
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown; after finally runs, control reaches
                // the last return, so the caller gets resp with whatever status was set before the
                // throw.
                errorlogger.logerror(e);
            }
            finally
            {
                // Runs on every exit, including each early return above, so the session checker,
                // db and user are released once per request.
                chksession.Dispose();
                chksession = null;

                if (db != null)
                {
                    // db is closed here; GetApplicationObject calls Dispose on it instead.
                    db.close();
                    db = null;
                }

                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                    loggedinuser = null;
                }

                
                emptyjson = null;
            }
            return resp;

        }

        // Adding form data
        [HttpPost]
        [ActionName("AddData")]
        public response<int> AddData([FromBody] Session.request<FormStructure> formData)
        {
            response<int> resp = new response<int>();
            FormStructure frm = new FormStructure();
            Session.checksession chksession = new Session.checksession();
            karomidb db = new karomidb();
            Fendetec.Security.user loggedinuser = new Security.user();
            // Holds Add's return value; it stays 0 when data is null or when an exception is
            // thrown before Add returns.
            int mid = 0;
            try
            {
                if (formData.sessionid == null || formData.sessionid == "" || formData.companyid == null || formData.companyid == "")
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }

                chksession.getsessionbyid(formData.sessionid, formData.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else if (loggedinuser == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;

                }

                if (formData.data != null)
                {
                    string errormessage = string.Empty;
                    FormConversion frmData = new FormConversion();
                    frmData.db = db;
                    frmData.loggedinuser = loggedinuser;
                    string moduleid = string.Empty;
                    // Add returns an int result and reports an error message and a module id
                    // through out parameters.
                    mid = frmData.Add(formData.data, out errormessage, out moduleid);
                    // The failure branch needs a -1 return and a non-null errormessage together; a
                    // positive return such as 5 goes to the success branch with resp.data set to
                    // 5.
                    if (mid == -1 && errormessage != null)
                    {
                        resp.requeststatus = status.failure;
                        resp.errormessage = "Error while Adding Form Data";
                        return resp;
                    }
                    else
                    {
                        resp.requeststatus = status.success;
                        resp.errormessage = moduleid;
                        resp.data = mid;
                        frmData.Dispose();
                        frmData = null;
                        return resp;
                    }
                }
            }
            catch (Exception e)
            {
                // As in the other actions, the exception is only logged, and the final return
                // sends back resp as it stood.
                errorlogger.logerror(e);


            }
            finally
            {
                chksession.Dispose();
                chksession = null;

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
            // Reached after a caught exception or when data is null; in the null case resp is the
            // untouched instance built at the top.
            return resp;
        }


        //Getting Form Json
        [HttpPost]
        [ActionName("GetDataJson")]
        public response<Fendetec.Version5.Form.FormStructure> GetDataJson([FromBody] Session.request<Fendetec.Version5.Form.FormElements> formData)
        {
            response<Fendetec.Version5.Form.FormStructure> resp = new response<Fendetec.Version5.Form.FormStructure>();
            Fendetec.Version5.Form.FormStructure frmjson = new Fendetec.Version5.Form.FormStructure();
            Session.checksession chksession = new Session.checksession();
            karomidb db = new karomidb();
            Fendetec.Security.user loggedinuser = new Security.user();
            try
            {
                if (formData.sessionid == null || formData.sessionid == "" || formData.companyid == null || formData.companyid == "")
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }

                chksession.getsessionbyid(formData.sessionid, formData.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else if (loggedinuser == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }

                if (formData.data != null)
                {
                    // The request's FormElements supplies formviewid, used for the version lookup,
                    // and formmasterid, passed on to EditFormJson.
                    FormElements fEle = formData.data;
                    FormConversion frm = new FormConversion();
                    frm.db = db;
                    frm.loggedinuser = loggedinuser;
                    string fvid = string.Empty;
                    // Same version lookup as GetEmptyJson, except the id comes from formviewid; a
                    // nonzero return stops before any form JSON is built.
                    if (frm.GetFormVersionid(fEle.formviewid, out fvid) != 0)
                    {
                        resp.requeststatus = status.failure;
                        resp.errormessage = "Error while getting version id";
                        return resp;
                    }
                    // EditFormJson fills frmjson for the version id and master id; a 0 return is
                    // the only path that returns data with success.
                    if (frm.EditFormJson(fvid, fEle.formmasterid, out frmjson) != 0)
                    {
                        resp.requeststatus = status.failure;
                        resp.errormessage = "Error while editing form json";
                        return resp;
                    }
                    else
                    {
                        resp.requeststatus = status.success;
                        resp.data = frmjson;
                        frm.Dispose();
                        frm = null;
                        return resp;
                    }
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
            }
            finally
            {
                chksession.Dispose();
                chksession = null;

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
                

                // Nulling formData and frmjson only drops these local references; resp.data still
                // holds the structure, and the return value was already taken before finally ran.
                formData = null;
                frmjson = null;
            }
            return resp;
        }


        // edit data
        [HttpPost]
        [ActionName("EditData")]
        public response<int> EditData([FromBody] Session.request<Fendetec.Version5.Form.FormStructure> formData)
        {
            response<int> resp = new response<int>();
            Fendetec.Version5.Form.FormStructure frm = new FormStructure();
            Session.checksession chksession = new Session.checksession();
            karomidb db = new karomidb();
            Fendetec.Security.user loggedinuser = new Security.user();
            // Holds Edit's return value, 0 until Edit runs.
            int moduleid = 0;
            try
            {
                if (formData.sessionid == null || formData.sessionid == "" || formData.companyid == null || formData.companyid == "")
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }

                chksession.getsessionbyid(formData.sessionid, formData.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else if (loggedinuser == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }

                if (formData.data != null)
                {
                    FormConversion frmData = new FormConversion();
                    frmData.db = db;
                    frmData.loggedinuser = loggedinuser;
                    string errormessage = string.Empty;
                    // Edit returns -1 on failure; any other value is copied into resp.data, and
                    // its out message is sent back in resp.errormessage even on success.
                    moduleid = frmData.Edit(formData.data, out errormessage);
                    // Only the -1 return decides failure here; unlike AddData, errormessage is not
                    // tested.
                    if (moduleid == -1)
                    {
                        resp.requeststatus = status.failure;
                        resp.errormessage = "Error while Editing Form data";
                        return resp;
                    }
                    else
                    {
                        resp.requeststatus = status.success;
                        resp.errormessage = errormessage;
                        resp.data = moduleid;
                        return resp;
                    }
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);

            }
            finally
            {
                chksession.Dispose();
                chksession = null;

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
            return resp;

        }


        //Getting Delete Json
        [HttpPost]
        [ActionName("GetDeleteJson")]
        public response<Fendetec.Version5.Form.FormStructure> GetDeleteJson([FromBody] Session.request<Fendetec.Version5.Form.FormElements> formData)
        {
            response<Fendetec.Version5.Form.FormStructure> resp = new response<Fendetec.Version5.Form.FormStructure>();
            Session.checksession chksession = new Session.checksession();
            karomidb db = new karomidb();
            Fendetec.Security.user loggedinuser = new Security.user();
            try
            {

                if (formData.sessionid == null || formData.sessionid == "" || formData.companyid == null || formData.companyid == "")
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }

                chksession.getsessionbyid(formData.sessionid, formData.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else if (loggedinuser == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }

                if (formData.data != null)
                {
                    // formviewid and formmasterid play the same roles as in GetDataJson: the first
                    // finds the version, the second is passed to the delete call.
                    FormElements fEle = formData.data;
                    FormConversion frm = new FormConversion();
                    frm.db = db;
                    frm.loggedinuser = loggedinuser;
                    string fvid = string.Empty;
                    if (frm.GetFormVersionid(fEle.formviewid, out fvid) != 0)
                    {
                        resp.requeststatus = status.failure;
                        resp.errormessage = "Error while getting FormversionId";
                        return resp;
                    }

                    // DeleteFormJSON returns only a status code; on 0 the response carries success
                    // and resp.data stays at its default.
                    if (frm.DeleteFormJSON(fvid, fEle.formmasterid) != 0)
                    {
                        resp.requeststatus = status.failure;
                        resp.errormessage = "Error occured while deleting data";
                        return resp;
                    }
                    else
                    {
                        resp.requeststatus = status.success;
                        frm.Dispose();
                        frm = null;
                        return resp;
                    }
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
            }
            finally
            {
                chksession.Dispose();
                chksession = null;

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


                // Only the local reference is cleared; the request object itself is untouched.
                formData = null;
            }

            return resp;
        }

        //Getting form List by passing application.
        [HttpPost]
        [ActionName("GetApplicationObject")]
        public response<List<ApplicationObjects>> GetApplicationObject([FromBody] Session.request<JObject> formData)
        {
            response<List<ApplicationObjects>> resp = new response<List<ApplicationObjects>>();
            Session.checksession chksession = new Session.checksession();
            List<Fendetec.Version5.Form.ApplicationObjects> applicationList = new List<Fendetec.Version5.Form.ApplicationObjects>();
            karomidb db = new karomidb();
            Fendetec.Security.user loggedinuser = new Security.user();
            // frmConv is created before the try, unlike in the other actions, so the finally block
            // disposes it on every path, including early returns.
            FormConversion frmConv = new FormConversion();

            string applicationId = string.Empty;
            int moduleId = 0;
            try
            {
                if (formData.data == null)
                {
                    resp.data = null;
                    resp.requeststatus = status.failure;
                    resp.errormessage = "Application id is empty or null";

                }
                // The session check still ends the request with error and DMS.SESSIONDB_INVALID
                // when either id is missing.
                if (formData.sessionid == null || formData.sessionid == "" || formData.companyid == null || formData.companyid == "")
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                chksession.getsessionbyid(formData.sessionid, formData.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else if (loggedinuser == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }
                // db and user are attached after the session checks pass, so frmConv is never used
                // with an unresolved session.
                frmConv.db = db;
                frmConv.loggedinuser = loggedinuser;
                JObject Formdata = formData.data;
                // Both values are read from the JSON object by token name; a (string) cast of a
                // missing token gives null, while the (int) cast on a missing or non-numeric
                // moduleId throws, and the catch logs that.
                applicationId = (string)Formdata.SelectToken("applicationId");
                moduleId = (int)Formdata.SelectToken("moduleId");
                // GetApplicationObject receives the application id and module id and returns the
                // list that becomes resp.data.
                applicationList = frmConv.GetApplicationObject(applicationId,moduleId);
                // A null list and an empty list are both turned into an exception, so they end in
                // the catch, which logs the stack trace as well; the caller then gets resp without
                // the success status.
                if (applicationList != null)
                {
                    if (applicationList.Count > 0)
                    {
                        resp.data = applicationList;
                        resp.requeststatus = status.success;
                    }
                    else
                    {
                        throw new Exception("Form list empty");
                    }
                }
                else
                {
                    throw new Exception("Form list empty");
                }
                return resp;
            }
            catch (Exception e)
            {
                // This overload of logerror also receives the stack trace.
                errorlogger.logerror(e, e.StackTrace);
            }
            finally
            {
                chksession.Dispose();
                chksession = null;

                if (db != null)
                {
                    // db is disposed here, while every other action calls close on it.
                    db.Dispose();
                    db = null;
                }

                if (loggedinuser != null)
                {
                    loggedinuser.Dispose();
                    loggedinuser = null;
                }

                // Runs even when session validation failed, since frmConv was created before the
                // try.
                frmConv.Dispose();
                frmConv = null;
            }
            return resp;

        }


        // edit Workflwo Form data
        [HttpPost]
        [ActionName("EditWorkflowFormData")]
        public response<int> EditWorkflowFormData([FromBody] Session.request<object> wfFormData)
        {
            response<int> resp = new response<int>();
            Session.checksession chksession = new Session.checksession();
            karomidb db = new karomidb();
            Fendetec.Security.user loggedinuser = new Security.user();
            int moduleid = 0;
            object responseObj = new object();
            string wfFormId = string.Empty;
            List<Fieldset> wfformData = new List<Fieldset>();

            try
            {
                // Same session checks as the other actions, applied to the workflow request
                // wrapper.
                if (wfFormData.sessionid == null || wfFormData.sessionid == "" || wfFormData.companyid == null || wfFormData.companyid == "")
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }

                chksession.getsessionbyid(wfFormData.sessionid, wfFormData.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else if (loggedinuser == null)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }

                // data arrives as an untyped object, so it is written back to JSON text and
                // reparsed into a JObject before tokens can be read by name.
                if (wfFormData.data != null)
                {
                    JObject wfForms = JObject.Parse(wfFormData.data.ToString());
                    // workflowID becomes the workflow form id; a missing token gives null rather
                    // than an exception.
                    wfFormId = (string)wfForms.SelectToken("workflowID");
                    // formInstance must be a JSON array whose items deserialize to Fieldset; an
                    // object there makes the JArray cast throw, and a missing token leaves null
                    // for ToObject, so the exception is logged and resp is returned as it stood.
                    wfformData = ((JArray)wfForms.SelectToken("formInstance")).ToObject<List<Fieldset>>();

                    FormConversion frmData = new FormConversion();
                    frmData.db = db;
                    frmData.loggedinuser = loggedinuser;
                    string errormessage = string.Empty;
                    // UpdateWfFormData receives the fieldsets and the workflow form id; -1 marks
                    // failure, and any other value goes back in resp.data with the out message in
                    // errormessage.
                    moduleid = frmData.UpdateWfFormData(wfformData, wfFormId, out errormessage);
                    if (moduleid == -1)
                    {
                        resp.requeststatus = status.failure;
                        resp.errormessage = "Error while getting form json";
                        return resp;
                    }
                    else
                    {
                        frmData.Dispose();
                        if (frmData != null)
                        {
                            frmData = null;
                        }
                        // Success fills status, message and data together, matching EditData's
                        // success shape.
                        resp.requeststatus = status.success;
                        resp.errormessage = errormessage;
                        resp.data = moduleid;
                        return resp;
                    }
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);

            }
            finally
            {
                // Clears the local reference to the deserialized fieldsets before the shared
                // session, db and user cleanup runs.
                wfformData = null;

                chksession.Dispose();
                chksession = null;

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
            // Reached only after a caught exception or when data is null; with null data resp is
            // returned unchanged.
            return resp;
        }


    }
}
