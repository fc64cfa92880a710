/*
 * Exposes POST actions that read and change content types, metadata fields, dataset views and
 * master lists, each answered as a response<T> carrying requeststatus, errormessage, errorcode and
 * data. Every action first rejects an empty sessionid or companyid, then resolves the session into
 * a database and a user through checksession.getsessionbyid, and stops with DB_CONNECT_FAILURE if
 * either is null. Most actions then check an application id with serverconfig.checkinput, treating
 * 30000 as invalid, before handing the database and user to ContentType, ViewJson or UserJson
 * objects that do the work. Exceptions are logged and reported as GENERIC_FAILURE, and every
 * finally block closes the database and disposes the session objects.
 */
using Fendetec.Artwork;
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5.ContentType;
using Fendetec.Version5.Object;
using Fendetec.Version5.Session;
using Fendetec.Version5.User;
using Fendetec.Version5.View;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace valrilio.Controllers.contenttype
{
    /// <summary>
    /// Holds no fields; each action builds and releases its own session checker, database, user and
    /// helper objects, so nothing is carried from one request to the next.
    /// </summary>
    public class contenttypeController : ApiController
    {
        /// <summary>
        /// Returns the applications read by ViewJson.GetApplications through the session's database
        /// and user. Only sessionid and companyid of the request are used; its data string is never
        /// read here.
        /// </summary>
        [HttpPost]
        [ActionName("GetApplicationDetails")]
        public response<List<Applications>> GetApplicationDetails([FromBody] request<string> geoRequest)
        {
            response<List<Applications>> res = new response<List<Applications>>();
            List<Applications> applicationsList = new List<Applications>();
            checksession sessioncheck = new checksession();
            karomidb logindb = new karomidb();
            user loggedinuser = new user();
            // GetApplications answers a list and no code; only an exception marks its failure.
            int rescode = 0;
            try
            {
                // A missing or empty sessionid or companyid returns at once with only errormessage
                // set; the finally block still runs before the response leaves.
                if (geoRequest.sessionid == null || geoRequest.sessionid == "" || geoRequest.companyid == null || geoRequest.companyid == "")
                {
                    res.errormessage = "session Empty";
                    return res;
                }

                // getsessionbyid must assign both out parameters, so the instances created above
                // are replaced by the session's database and user, or by null.
                sessioncheck.getsessionbyid(geoRequest.sessionid, geoRequest.companyid, out logindb, out loggedinuser);
                // Both null checks report DB_CONNECT_FAILURE and are told apart only by
                // errormessage, so a caller must read the message to know which part of the
                // session failed.
                if (logindb == null)
                {
                    res.errormessage = "DMS.SESSIONDB_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }
                if (loggedinuser == null)
                {
                    res.errormessage = "DMS.SESSIONUSER_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }

                // ViewJson receives the session's database and user before GetApplications is
                // called, so the list is read for that user.
                ViewJson appsObj = new ViewJson
                {
                    db = logindb,
                    loggedinuser = loggedinuser
                };
                applicationsList = appsObj.GetApplications();

                if (rescode != 0)
                {
                    res.errormessage = "Error while getting ApplicationDetails";
                    errorlogger.logmessage("Error while getting ApplicationDetails in GetApplicationDetails");
                    res.requeststatus = status.GENERIC_FAILURE;
                }

                res.requeststatus = status.SUCCESS;
                // res.data takes the reference to the list built by GetApplications.
                res.data = applicationsList;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; the caller sees GENERIC_FAILURE, and
                // the finally block still runs after this return.
                errorlogger.logerror(ex);
                res.requeststatus = status.GENERIC_FAILURE;
                return res;
            }
            finally
            {
                // Runs on every exit, including the early returns above. logindb and loggedinuser
                // are null-checked because getsessionbyid may have set them to null.
                sessioncheck.Dispose();
                sessioncheck = null;
                if (logindb != null)
                    logindb.close();
                logindb = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                // Only the local variable is cleared; res.data still refers to the same list, so
                // the returned response keeps its applications.
                applicationsList = null;
            }
            return res;
        }

        /// <summary>
        /// Creates a content type from the request's ContentTypeDetails after checking its
        /// parentElements.applicationId. On success data holds the result code 0; a nonzero result
        /// from ContentType.AddContentType falls through to the final return with errormessage
        /// taken from contentType.message and requeststatus not set.
        /// </summary>
        [HttpPost]
        [ActionName("AddContentType")]
        public response<int> AddContentType([FromBody]request<ContentTypeDetails> contentTypeRequest)
        {
            response<int> res = new response<int>();
            checksession sessioncheck = new checksession();
            karomidb logindb = new karomidb();
            user loggedinuser = new user();
            // rescode starts at -1 and is first replaced by the checkinput result, then by the
            // result of AddContentType.
            int rescode = -1;
            string iD = string.Empty;
            ContentTypeDetails contentTypeDetails = new ContentTypeDetails();
            ContentType contentType = new ContentType();
            ObjectJsonConversion objectJsonConversion = new ObjectJsonConversion();

            try
            {
                if (contentTypeRequest.sessionid == null || contentTypeRequest.sessionid == "" || contentTypeRequest.companyid == null || contentTypeRequest.companyid == "")
                {
                    res.errormessage = "session Empty";
                    return res;
                }

                sessioncheck.getsessionbyid(contentTypeRequest.sessionid, contentTypeRequest.companyid, out logindb, out loggedinuser);
                if (logindb == null)
                {
                    res.errormessage = "DMS.SESSIONDB_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }
                if (loggedinuser == null)
                {
                    res.errormessage = "DMS.SESSIONUSER_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }
                // With null data nothing is checked or added, and the response leaves without
                // status, message or data being set.
                if (contentTypeRequest.data != null)
                {
                    // A checkinput result of 30000 marks the application id invalid; that code is
                    // copied into errorcode so the caller can see why the request was refused.
                    rescode = logindb.serverconfig.checkinput(contentTypeRequest.data.parentElements.applicationId, true, 30);
                    if (rescode == 30000)
                    {
                        res.requeststatus = status.GENERIC_FAILURE;
                        res.errorcode = rescode;
                        res.errormessage = "Application Id invalid";
                        return res;
                    }
                    ContentTypeDetails contentTypeJson = contentTypeRequest.data;
                    // ContentType works through the session's database and user, so both are set
                    // on it before AddContentType runs.
                    contentType.db = logindb;
                    contentType.loggedinuser = loggedinuser;
                    string successMsg = string.Empty;
                    string errorMsg = string.Empty;
                    // errorMsg receives the new content type's id; the response carries
                    // ContentType.message, which tells why an application was refused.
                    rescode = contentType.AddContentType(contentTypeJson, out errorMsg);
                    res.errormessage = contentType.message;
                    if (rescode == 0)
                    {
                        res.requeststatus = status.SUCCESS;
                        res.data = rescode;
                        return res;
                    }

                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                res.requeststatus = status.GENERIC_FAILURE;
                return res;
                
            }
            finally
            {
                sessioncheck.Dispose();
                sessioncheck = null;
                if (logindb != null)
                    logindb.close();
                logindb = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                
                // objectJsonConversion and contentType are created before the try, so they exist
                // to be disposed on every exit, even the early session returns.
                objectJsonConversion.Dispose();
                objectJsonConversion = null;
                contentType.Dispose();
                contentType = null;
            }
            return res;
        }
        
        /// <summary>
        /// Adds a metadata field to the content type of the application named in the request. The
        /// application id is checked, its stored parent elements are loaded, and these replace the
        /// ones sent by the client before ContentType.AddNewField runs.
        /// </summary>
        [HttpPost]
        [ActionName("AddNewMetadataField")]
        public response<int> AddNewMetadataField([FromBody]request<MetadataDetails> newMetadataFieldRequest)
        {
            response<int> res = new response<int>();
            checksession sessioncheck = new checksession();
            karomidb logindb = new karomidb();
            user loggedinuser = new user();
            int rescode = -1;
            string iD = string.Empty;
            ContentTypeDetails contentTypeDetails = new ContentTypeDetails();
            ContentType contentType = new ContentType();
            ObjectJsonConversion objectJsonConversion = new ObjectJsonConversion();

            try
            {
                if (newMetadataFieldRequest.sessionid == null || newMetadataFieldRequest.sessionid == "" || newMetadataFieldRequest.companyid == null || newMetadataFieldRequest.companyid == "")
                {
                    res.errormessage = "session Empty";
                    return res;
                }

                sessioncheck.getsessionbyid(newMetadataFieldRequest.sessionid, newMetadataFieldRequest.companyid, out logindb, out loggedinuser);
                if (logindb == null)
                {
                    res.errormessage = "DMS.SESSIONDB_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }
                if (loggedinuser == null)
                {
                    res.errormessage = "DMS.SESSIONUSER_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }
                if (newMetadataFieldRequest.data != null)
                {
                    // As in AddContentType, 30000 from checkinput rejects the request and is
                    // returned in errorcode.
                    rescode = logindb.serverconfig.checkinput(newMetadataFieldRequest.data.parentElements.applicationId, true, 30);
                    if (rescode == 30000)
                    {
                        res.requeststatus = status.GENERIC_FAILURE;
                        res.errorcode = rescode;
                        res.errormessage = "Applicaition Id invalid";
                        return res;
                    }
                    contentType.db = logindb;
                    contentType.loggedinuser = loggedinuser;
                    MetadataDetails newMetadataFieldJson = new MetadataDetails();
                    newMetadataFieldJson = newMetadataFieldRequest.data;
                    ParentElements parentElements = new ParentElements();
                    // loadByApplicationId returns 0 when it fills parentElements for the id; any
                    // other result skips the add and goes to the 8965 branch.
                    rescode = contentType.loadByApplicationId(newMetadataFieldJson.parentElements.applicationId, out parentElements);
                    if (rescode == 0)
                    {
                        // The loaded parent elements overwrite whatever the client sent, so
                        // AddNewField works from the stored values and not the request's.
                        newMetadataFieldJson.parentElements = parentElements;
                        newMetadataFieldJson.parentElements.applicationId = newMetadataFieldJson.parentElements.applicationId;
                        string successMsg = string.Empty;
                        // A result other than -1 counts as success and is returned in data. A
                        // result of -1 is reported as GENERIC_FAILURE with a message.
                        rescode = contentType.AddNewField(newMetadataFieldJson);
                        if (rescode != -1)
                        {
                            res.requeststatus = status.SUCCESS;
                            res.errormessage = successMsg;
                            // For example, a result of 5 from AddNewField gives SUCCESS with data
                            // 5 and an empty errormessage.
                            res.data = rescode;
                            return res;
                        }
                        else
                        {
                            res.requeststatus = status.GENERIC_FAILURE;
                            // This branch sets no data and continues to the final return after the
                            // finally block runs.
                            res.errormessage = "Error while adding the metadata field";
                        }
                    }
                    else
                    {
                        // A failed load reports GENERIC_FAILURE with 8965 in data rather than in
                        // errorcode, and with no message.
                        rescode = 8965;
                        res.requeststatus = status.GENERIC_FAILURE;
                        res.data = rescode;
                        return res;
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                res.requeststatus = status.GENERIC_FAILURE;
                return res;
               
            }
            finally
            {
                sessioncheck.Dispose();
                sessioncheck = null;
                if (logindb != null)
                    logindb.close();
                logindb = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                
                objectJsonConversion.Dispose();
                objectJsonConversion = null;
                contentType.Dispose();
                contentType = null;
            }
            return res;
        }

        /// <summary>
        /// Gathers language options from UserJson, control types from ContentType and the view
        /// parameters of the requested application's form, and returns them together in one
        /// ControlMasterDetails.
        /// </summary>
        [HttpPost]
        [ActionName("GetMasterDetails")]
        public response<ControlMasterDetails> GetMasterDetails([FromBody]request<string> masterRequest)
        {
            response<ControlMasterDetails> res = new response<ControlMasterDetails>();
            ControlMasterDetails controlMasterDetails = new ControlMasterDetails();
            List<LanguageDetail> langDetails = new List<LanguageDetail>();
            List<ControlTypeDetails> controlDetails = new List<ControlTypeDetails>();
            List<ViewParamDetails> viewParamDetails = new List<ViewParamDetails>();
            checksession sessioncheck = new checksession();
            karomidb logindb = new karomidb();
            user loggedinuser = new user();
            string applicationId = string.Empty;
            int rescode = -1;

            try
            {
                if (masterRequest.sessionid == null || masterRequest.sessionid == "" || masterRequest.companyid == null || masterRequest.companyid == "")
                {
                    res.errormessage = "session Empty";
                    return res;
                }

                sessioncheck.getsessionbyid(masterRequest.sessionid, masterRequest.companyid, out logindb, out loggedinuser);
                if (logindb == null)
                {
                    res.errormessage = "DMS.SESSIONDB_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }
                if (loggedinuser == null)
                {
                    res.errormessage = "DMS.SESSIONUSER_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }

                // With null data, applicationId stays empty and no checkinput runs, yet the
                // lookups below still run with that empty id.
                if (masterRequest.data != null)
                {


                    applicationId = masterRequest.data;

                    // A result of 30000 rejects the id before any lookup is made; any other value
                    // lets the request go on.
                    rescode = logindb.serverconfig.checkinput(masterRequest.data, true, 30);
                    if (rescode == 30000)
                    {
                        res.requeststatus = status.GENERIC_FAILURE;
                        res.errorcode = rescode;
                        res.errormessage = "Application Id Invalid";         
                        return res;
                    }

                }
                ParentElements parentElementsDetailJson = new ParentElements();


                UserJson userObj = new UserJson
                {
                    db = logindb,
                    loggedinuser = loggedinuser
                };

                ContentType contentObj = new ContentType
                {
                    db = logindb,
                    loggedinuser = loggedinuser
                };



                langDetails = userObj.GetLanguageOptions();
                // The parent elements loaded here supply the formId that GetViewParamDetails reads
                // below.
                rescode = contentObj.loadByApplicationId(applicationId, out parentElementsDetailJson);

                // Each call reassigns rescode, so the checks below read only the result of
                // GetViewParamDetails.
                rescode = contentObj.GetControlTypeDetails(out controlDetails);

                rescode = contentObj.GetViewParamDetails(parentElementsDetailJson.formId, out viewParamDetails);


                // A failure keeps GENERIC_FAILURE and its message; SUCCESS is set further down only
                // when the lookup succeeded. The lists read are answered either way.
                if (rescode != 0)
                {
                    res.errormessage = "Error while getting Master Details";
                    res.requeststatus = status.GENERIC_FAILURE;
                }
                controlMasterDetails.controlList = controlDetails;
                controlMasterDetails.langList = langDetails;

                controlMasterDetails.viewParamList = viewParamDetails;

                if (rescode == 0)
                    res.requeststatus = status.SUCCESS;
                res.data = controlMasterDetails;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                res.requeststatus = status.GENERIC_FAILURE;
                return res;
            }
            finally
            {
                sessioncheck.Dispose();
                sessioncheck = null;
                if (logindb != null)
                    logindb.close();
                logindb = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                // Clearing the local leaves controlMasterDetails.langList, and so res.data,
                // holding the same list of languages.
                langDetails = null;
            }
            return res;
        }

        /// <summary>
        /// Returns, for the requested application, the application view list and the form views
        /// read for that application's form, packed into one DatasetMasterDetails.
        /// </summary>
        [HttpPost]
        [ActionName("GetDatasetMasterDetails")]
        public response<DatasetMasterDetails> GetDatasetMasterDetails([FromBody]request<string> datasetMasterRequest)
        {
            response<DatasetMasterDetails> res = new response<DatasetMasterDetails>();
            DatasetMasterDetails datasetControlMasterDetails = new DatasetMasterDetails();
            List<ApplicationViewList> applicationViewList = new List<ApplicationViewList>();
            List<FormViewDetails> viewDetails = new List<FormViewDetails>();
            checksession sessioncheck = new checksession();
            karomidb logindb = new karomidb();
            user loggedinuser = new user();

            try
            {
                // Here an empty sessionid or companyid answers DMS.SESSIONDB_INVALID rather than
                // "session Empty", still without setting requeststatus.
                if (datasetMasterRequest.sessionid == null || datasetMasterRequest.sessionid == "" || datasetMasterRequest.companyid == null || datasetMasterRequest.companyid == "")
                {
                    res.errormessage = "DMS.SESSIONDB_INVALID";
                    return res;
                }

                sessioncheck.getsessionbyid(datasetMasterRequest.sessionid, datasetMasterRequest.companyid, out logindb, out loggedinuser);
                if (logindb == null)
                {
                    res.errormessage = "DMS.SESSIONDB_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }
                if (loggedinuser == null)
                {
                    res.errormessage = "DMS.SESSIONUSER_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }
                // With null data nothing is read, and the response leaves with no status, message
                // or data set.
                if (datasetMasterRequest.data != null)
                {
                    // inputcode is kept apart from the rescode declared further down; a value of
                    // 30000 rejects the id and is returned in errorcode.
                    int inputcode = logindb.serverconfig.checkinput(datasetMasterRequest.data, true, 30);
                    if (inputcode == 30000)
                    {
                        res.requeststatus = status.GENERIC_FAILURE;
                        res.errorcode = inputcode;
                        res.errormessage = "Application Id Invalid";
                        return res;
                    }
                    string applicationId = datasetMasterRequest.data;
                    string formId = string.Empty;

                    ContentType contentObj = new ContentType();
                    contentObj.db = logindb;
                    contentObj.loggedinuser = loggedinuser;
                    ParentElements parentElementsDetailJson = new ParentElements();
                    // formId is taken from whatever the load leaves in parentElementsDetailJson,
                    // and is then passed to GetFormViewDetails.
                    contentObj.loadByApplicationId(applicationId, out parentElementsDetailJson);
                    formId = parentElementsDetailJson.formId;

                    int rescode = contentObj.GetApplicationViewDetails(out applicationViewList);

                    // A failure sets GENERIC_FAILURE, which stays: SUCCESS is set below only
                    // without one. A later failure message replaces this one.
                    if (rescode != 0)
                    {
                        res.errormessage = "Error while getting ApplicationView Details";
                        res.requeststatus = status.GENERIC_FAILURE;
                    }
                    // The application view list is stored whether or not it was read without
                    // error.
                    datasetControlMasterDetails.applMasterList = applicationViewList;

                    // Example: if GetApplicationViewDetails returns 0 and this call returns 2, the
                    // response carries "Error while getting FormView Details", GENERIC_FAILURE,
                    // and both lists in data.
                    rescode = contentObj.GetFormViewDetails(formId, out viewDetails);

                    if (rescode != 0)
                    {
                        res.errormessage = "Error while getting FormView Details";
                        res.requeststatus = status.GENERIC_FAILURE;
                    }

                    datasetControlMasterDetails.selectedItems = viewDetails;

                    // Any earlier failure left GENERIC_FAILURE in place, and this check keeps it;
                    // otherwise the status becomes SUCCESS.
                    if (res.requeststatus != status.GENERIC_FAILURE)
                        res.requeststatus = status.SUCCESS;
                    res.data = datasetControlMasterDetails;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                res.requeststatus = status.GENERIC_FAILURE;
                return res;
            }
            finally
            {
                sessioncheck.Dispose();
                sessioncheck = null;
                if (logindb != null)
                    logindb.close();
                logindb = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
            }
            return res;
        }
        /// <summary>
        /// Stores the views listed in the request's selectedItems for the form of the given
        /// application, whose formId is found through loadByApplicationId.
        /// </summary>
        [HttpPost]
        [ActionName("AddDataset")]
        public response<int> AddDataset([FromBody]request<DatasetDetails> newMetadataFieldRequest)
        {
            response<int> res = new response<int>();
            checksession sessioncheck = new checksession();
            karomidb logindb = new karomidb();
            user loggedinuser = new user();
            int rescode = -1;
            string iD = string.Empty;
            ContentType contentType = new ContentType();

            try
            {
                if (newMetadataFieldRequest.sessionid == null || newMetadataFieldRequest.sessionid == "" || newMetadataFieldRequest.companyid == null || newMetadataFieldRequest.companyid == "")
                {
                    res.errormessage = "session Empty";
                    return res;
                }

                sessioncheck.getsessionbyid(newMetadataFieldRequest.sessionid, newMetadataFieldRequest.companyid, out logindb, out loggedinuser);
                if (logindb == null)
                {
                    res.errormessage = "DMS.SESSIONDB_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }
                if (loggedinuser == null)
                {
                    res.errormessage = "DMS.SESSIONUSER_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }
                if (newMetadataFieldRequest.data != null)
                {
                    contentType.db = logindb;
                    contentType.loggedinuser = loggedinuser;
                    DatasetDetails newMetadataFieldJson = new DatasetDetails();
                    newMetadataFieldJson = newMetadataFieldRequest.data;
                    ParentElements parentElements = new ParentElements();
                    // The load supplies formId; when it returns 0, AddView receives that id
                    // together with the request's selectedItems.
                    rescode = contentType.loadByApplicationId(newMetadataFieldJson.applicationId, out parentElements);
                    if (rescode == 0)
                    {
                        string successMsg = string.Empty;
                        // A result of -1 from AddView is reported as GENERIC_FAILURE with a message.
                        rescode = contentType.AddView(parentElements.formId, newMetadataFieldJson.selectedItems);
                        if (rescode != -1)
                        {
                            res.requeststatus = status.SUCCESS;
                            res.errormessage = successMsg;
                            // data carries the result of AddView, which is any value other than -1
                            // on this path.
                            res.data = rescode;
                            return res;
                        }
                        else
                        {
                            res.requeststatus = status.GENERIC_FAILURE;
                            res.errormessage = "Error while adding the views";
                        }
                    }
                    else
                    {
                        // As in AddNewMetadataField, a failed load puts 8965 in data with
                        // GENERIC_FAILURE and no message.
                        rescode = 8965;
                        res.requeststatus = status.GENERIC_FAILURE;
                        res.data = rescode;
                        return res;
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                res.requeststatus = status.GENERIC_FAILURE;
                return res;
                
            }
            finally
            {
                sessioncheck.Dispose();
                sessioncheck = null;
                if (logindb != null)
                    logindb.close();
                logindb = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                
                // contentType was created before the try, so it is disposed on every exit,
                // including the session and exception returns.
                contentType.Dispose();
                contentType = null;
            }
            return res;
        }

        /// <summary>
        /// Tells whether a content type exists for the application id in data and, if one does,
        /// returns its ContentTypeDetails.
        /// </summary>
        [HttpPost]
        [ActionName("HasContentType")]
        public response<ContentTypeDetails> HasContentType([FromBody]request<string> contentTypeRequest)
        {
            response<ContentTypeDetails> res = new response<ContentTypeDetails>();
            checksession sessioncheck = new checksession();
            karomidb logindb = new karomidb();
            user loggedinuser = new user();
            int rescode = -1;
            try
            {
                if (contentTypeRequest.sessionid == null || contentTypeRequest.sessionid == "" || contentTypeRequest.companyid == null || contentTypeRequest.companyid == "")
                {
                    res.errormessage = "session Empty";
                    return res;
                }

                sessioncheck.getsessionbyid(contentTypeRequest.sessionid, contentTypeRequest.companyid, out logindb, out loggedinuser);
                if (logindb == null)
                {
                    res.errormessage = "DMS.SESSIONDB_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }
                if (loggedinuser == null)
                {
                    res.errormessage = "DMS.SESSIONUSER_INVALID";
                    res.requeststatus = status.DB_CONNECT_FAILURE;
                    return res;
                }

                if (contentTypeRequest.data != null)
                {
                    // A checkinput result of 30000 rejects the application id and is copied into
                    // errorcode.
                    rescode = logindb.serverconfig.checkinput(contentTypeRequest.data, true, 30);
                    if (rescode == 30000)
                    {
                        res.requeststatus = status.GENERIC_FAILURE;
                        res.errorcode = rescode;
                        res.errormessage = "ApplicationId Invalid";
                        return res;
                    }
                    ContentType contentType = new ContentType();
                    contentType.db = logindb;
                    contentType.loggedinuser = loggedinuser;
                    // Both outcomes report SUCCESS; a caller tells them apart by errorcode 203005
                    // and a filled data, which stays unset when no content type exists.
                    if (contentType.HasContenttype(contentTypeRequest.data)) //if content type is been added
                    {
                        res.errorcode = 203005;
                        res.requeststatus = status.SUCCESS;
                        ContentTypeDetails contentTypeDetails = new ContentTypeDetails();
                        // GetContentType supplies the details for the same application id through
                        // its out parameter, which then becomes the response's data.
                        contentType.GetContentType(contentTypeRequest.data, out contentTypeDetails);
                        res.data = contentTypeDetails;
                    }
                    else
                    {
                        res.requeststatus = status.SUCCESS;
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                res.requeststatus = status.GENERIC_FAILURE;
                return res;
            }
            finally
            {
                // The finally block releases the session checker, the database and the user, each
                // on every exit path of this action.
                sessioncheck.Dispose();
                sessioncheck = null;
                if (logindb != null)
                    logindb.close();
                logindb = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
            }
            return res;
        }
    }

}
