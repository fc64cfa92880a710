/*
 * Exposes the document-management asset-type operations as Web API POST actions. These cover
 * listing and loading asset types, reading master and view fields, creating asset types, uploading
 * files with their metadata, reading and editing file metadata, and changing field properties or
 * an asset's active status. Every action first validates the session. It rejects an empty
 * sessionid or companyid, asks checksession.getsessionbyid for a database handle and a user, and
 * answers status.unauthenticated_user when either comes back null. The handle and user are then
 * set on a domain helper such as AssetType, whose result becomes the response. Exceptions are
 * logged through errorlogger, and several actions release their helpers, handle and user in a
 * finally block.
 */
using Fendetec.Application;
using Fendetec.Artwork;
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5;
using Fendetec.Version5.Application;
using Fendetec.Version5.DMS;
using Fendetec.Version5.DMS.Assets;
using Fendetec.Version5.Object;
using Fendetec.Version5.Security;
using Fendetec.Version5.Session;
using Fendetec.Version5.Xml;
using Fendetec.Workflow;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Http;

namespace valrilio.Controllers.dms
{
    #region "Asset Type"
    /// <summary>
    /// Holds no fields, so nothing is shared between requests: each action builds its own checker,
    /// helpers, database handle and user, and works only with those.
    /// </summary>
    public class AssetTypeController : ApiController
    {
        /// <summary>
        /// Returns the list that AssetType.GetAssetTypes builds from the raw string in
        /// request.data, which is passed through untouched.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("LoadAssetType")]
        public response<List<Assets>> LoadAssetType([FromBody] request<string> assets)
        {

            response<List<Assets>> resp = new response<List<Assets>>();
            checksession checker = new checksession();
            AssetType asset = new AssetType();
            karomidb db = new karomidb();
            string data = string.Empty;
            user loggeduser = new user();

            try
            {
                // Null and empty ids are both rejected before any session lookup, and
                // "DMS.SESSIONDB_INVALID" is returned without touching the database.
                if (assets.sessionid == null || assets.sessionid == "" || assets.companyid == null || assets.companyid == "")
                {
                    resp.requeststatus = status.unauthenticated_user;

                    resp.errormessage = "DMS.SESSIONDB_INVALID";

                    return resp;
                }
                else
                {
                    // Because db and loggeduser are out arguments, the call always replaces the
                    // instances created above. A null in either one means the session or company
                    // could not be resolved.
                    checker.getsessionbyid(assets.sessionid, assets.companyid, out db, out loggeduser);
                }

                if (db == null)
                {
                    resp.requeststatus = status.unauthenticated_user;

                    resp.errormessage = "DMS.SESSIONDB_INVALID";

                    return resp;
                }

                if (loggeduser == null)
                {
                    resp.requeststatus = status.unauthenticated_user;

                    resp.errormessage = "DMS.SESSIONUSER_INVALID";

                    return resp;
                }

                // The helper queries through db on behalf of loggeduser, so both must be assigned
                // before GetAssetTypes is called.
                asset.db = db;
                asset.loggedinuser = loggeduser;

                data = assets.data;
                resp = asset.GetAssetTypes(data);

                // Both this branch and the return after the finally block hand back the same resp.
                // An empty or null list therefore reaches the caller exactly as GetAssetTypes
                // built it.
                if (resp != null && resp.data != null && resp.data.Count > 0)
                {
                    return resp;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the checker, helper,
                // handle and user are disposed whether the call succeeded, failed validation or
                // threw.
                if (checker != null)
                {
                    checker.Dispose();
                    checker = null;
                }
                if (asset != null)
                {
                    asset.Dispose();
                    asset = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db = null;
                }
                if (loggeduser != null)
                {
                    loggeduser.Dispose();
                    loggeduser = null;
                }
            }

            // After an exception, resp is still the empty response created at the top, and this
            // method sets no status or message on it.
            return resp;
        }

        /// <summary>
        /// Get Asset type data based on latest version
        /// </summary>
        /// <param name="assets"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("GetAssetTypeJson")]
        public response<AssetTypeStructure> GetAssetTypeJson([FromBody] request<string> assets)
        {
            // Only resp, the session objects, asset and resultAsset take part in the result; the
            // remaining locals are created but not read.
            response<AssetTypeStructure> resp = new response<AssetTypeStructure>();

            checksession checker = new checksession();
            AssetType asset = new AssetType();
            Fieldset fieldset = new Fieldset();
            XmlConversion xmlConvert = new XmlConversion();

            AssetTypeStructure resultAsset = new AssetTypeStructure();
            resultAsset.instance = new List<Fieldset>();

            karomidb db = new karomidb();
            user loggeduser = new user();
            string fileName = null;
            string data = string.Empty;

            try
            {
                if (assets.sessionid == null || assets.sessionid == "" || assets.companyid == null || assets.companyid == "")
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else
                {
                    checker.getsessionbyid(assets.sessionid, assets.companyid, out db, out loggeduser);
                }

                if (db == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }

                if (loggeduser == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }

                asset.db = db;
                asset.loggedinuser = loggeduser;
                data = assets.data;
                // Returns the structure of the newest version of the asset type identified by
                // data. The file name comes back through the out parameter.
                resultAsset = asset.GetLatestAssetType(data, out fileName);

                // A null structure falls through to the final return, so the caller gets resp with
                // no status set by this method.
                if (resultAsset != null)
                {
                    resp.data = resultAsset;
                    resp.requeststatus = status.ok;
                    return resp;
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e, e.StackTrace);
            }
            finally
            {
                if (checker != null)
                {
                    checker.Dispose();
                    checker = null;
                }
                if (asset != null)
                {
                    asset.Dispose();
                    asset = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db = null;
                }
                if (loggeduser != null)
                {
                    loggeduser.Dispose();
                    loggeduser = null;
                }
            }
            return resp;
        }

        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("GetMasterFields")]
        public response<MasterFormFields> GetMasterFields([FromBody] request<string> assets)
        {
            // Unlike the two list actions, this one turns both a missing data value and an
            // exception into status.error with a readable message.
            response<MasterFormFields> resp = new response<MasterFormFields>();
            checksession checker = new checksession();
            AssetType asset = new AssetType();
            karomidb db = new karomidb();
            user loggeduser = new user();
            string data = string.Empty;

            try
            {
                if (assets.sessionid == null || assets.sessionid == "" || assets.companyid == null || assets.companyid == "")
                {

                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else
                {

                    checker.getsessionbyid(assets.sessionid, assets.companyid, out db, out loggeduser);
                }
                if (db == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                if (loggeduser == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }
                asset.db = db;
                asset.loggedinuser = loggeduser;

                data = assets.data;

                // Null and empty data are both refused here, so GetMasterAssetFields is only ever
                // called with a non-empty string.
                if (data != null && data != "")
                {
                    // The helper's response object replaces resp entirely, so its status, message
                    // and data all come from GetMasterAssetFields.
                    resp = asset.GetMasterAssetFields(data);

                    return resp;
                }
                else
                {
                    resp.data = null;
                    resp.requeststatus = status.error;
                    resp.errormessage = "Error while Getting MasterAssetFields";
                    return resp;
                }
            }
            catch (Exception e)
            {
                // The returned resp carries null data and status.error; the finally block still
                // runs after this return.
                errorlogger.logerror(e, e.StackTrace);
                resp.data = null;
                resp.requeststatus = status.error;
                resp.errormessage = "Error while Getting MasterAssetFields";
                return resp;
            }
            finally
            {
                if (checker != null)
                {
                    checker.Dispose();
                    checker = null;
                }
                if (asset != null)
                {
                    asset.Dispose();
                    asset = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db = null;
                }
                if (loggeduser != null)
                {
                    loggeduser.Dispose();
                    loggeduser = null;
                }
            }
        }

        /// <summary>
        /// Creates an asset type from a JSON body that is converted into MasterFormFields. There is
        /// no finally block here, so none of the objects created above are disposed by this method.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("AddAssetType")]
        public response<MasterFormFields> AddAssetType([FromBody] request<jsonobject> assets)
        {
            response<MasterFormFields> resp = new response<MasterFormFields>();
            checksession checker = new checksession();
            AssetType asset = new AssetType();
            karomidb db = new karomidb();
            user loggeduser = new user();
            object fields = new MasterFormFields();
            ObjectJsonConversion convert = new ObjectJsonConversion();
            string data = string.Empty;

            try
            {
                if (assets.sessionid == null || assets.sessionid == "" || assets.companyid == null || assets.companyid == "")
                {

                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else
                {

                    checker.getsessionbyid(assets.sessionid, assets.companyid, out db, out loggeduser);
                }
                if (db == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                if (loggeduser == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }
                asset.db = db;
                asset.loggedinuser = loggeduser;

                // JsontoObject writes its result as a plain object into fields. That result is
                // only usable if it is a MasterFormFields.
                convert.JsontoObject(assets.data, out fields);

                // If the converted object is not a MasterFormFields, this cast throws
                // InvalidCastException, and the catch reports "Error while Adding AssetType".
                resp = asset.AddAssetType((MasterFormFields)fields);

                // A null helper result falls through to the final return, which gives back that
                // same null reference.
                if (resp != null)
                {
                    return resp;
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e, e.StackTrace);
                resp.data = null;
                resp.requeststatus = status.error;
                resp.errormessage = "Error while Adding AssetType";
                return resp;
            }

            return resp;

        }

        /// <summary>
        /// Stores every file in a multipart upload together with its asset-type metadata. For each
        /// file it checks the extension, resolves the asset-type version and the application, finds
        /// the application's primary folder and box, checks upload permission on that box, and
        /// calls FileUpload.AddfilebyFolderId. resp is overwritten on each pass, so the caller sees
        /// the outcome of the last file processed unless an early return stops the loop.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("UploadFiles")]
        public response<WfFile> UploadFiles()
        {
            response<WfFile> resp = new response<WfFile>();
            checksession checker = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();

            AssetTypeStructure resultassetTypeJson = new AssetTypeStructure();
            List<AssetTypeStructure> ListResultassetTypeJson = new List<AssetTypeStructure>();
            AssetTypeVersion assetTypeVersion = new AssetTypeVersion();
            var applicationDb = new Fendetec.Application.application();

            int returnval = 0;
            string applicationId = string.Empty;
            string sessionId = string.Empty;
            string fileStructureType = string.Empty;
            string fileStructure = string.Empty;
            string assetId = String.Empty;
            string formid = string.Empty;
            string fileName = string.Empty;
            string assetName = String.Empty;
            bool ifsetting = false;
            string primaryfolderid = string.Empty;
            string storageFolderPath = string.Empty;
            string primaryfoldername = string.Empty;
            string primaryboxid = string.Empty;
            string primaryboxname = string.Empty;
            long fileSize = 0;
            byte[] fileContent = null;
            string fileType = string.Empty;
            string companyId = string.Empty;
            DataSet ds = null;
            int facl = 0;
            FileUpload upload = null;
            try
            {
                // The action takes no bound parameter, so the session fields and files are read
                // straight from the current HTTP request's form and file collections.
                HttpRequest request = HttpContext.Current.Request;
                sessionId = request.Form["sessionid"];

                // When a form key is posted more than once, ASP.NET joins the values with commas.
                // Splitting on ',' keeps only the first value, so "abc,abc" becomes "abc".
                sessionId = sessionId != null ? sessionId.Split(',')[0] : null;
                companyId = request.Form["companyid"];

                companyId = companyId != null ? companyId.Split(',')[0] : null;
                if (sessionId == null || sessionId == "" || companyId == null || companyId == "")
                {

                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else
                {
                    checker.getsessionbyid(sessionId, companyId, out db, out loggeduser);
                }
                if (db == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                if (loggeduser == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }


                HttpFileCollection httpfilecollection = request.Files;
                // A request with no files at all is rejected with errorcode 205015 before any
                // per-file work is done.
                if (httpfilecollection == null || httpfilecollection.Count == 0)
                {
                    resp.requeststatus = status.error;
                    resp.errorcode = 205015;
                    resp.errormessage = "There are no files to be uploaded";
                    return resp;
                }
                // The locals declared before the loop hold their values from one file to the next.
                // A value that a pass does not reassign therefore still holds the previous file's
                // value.
                for (int i = 0; i < httpfilecollection.Count; i++)
                {
                    WfFile fileuploaded = null;
                    fileuploaded = new WfFile();

                    HttpPostedFile file = httpfilecollection[i];
                    fileContent = null;
                    fileSize = 0;
                    fileType = "";
                    fileName = "";
                    Boolean supported = false;
                    fileSize = file.ContentLength;
                    fileType = file.ContentType;
                    fileName = file.FileName;
                    // The buffer is sized from ContentLength, and the file stream is read into it
                    // and then closed.
                    fileContent = new byte[fileSize];
                    Stream stream = file.InputStream;

                    stream.Read(fileContent, 0, Convert.ToInt32(fileSize));
                    stream.Close();
                    // An empty file ends the whole request with errorcode 205020 and no message.
                    // Files stored earlier in the same loop stay stored.
                    if (fileContent.Length == 0)
                    {
                        resp.data = null;
                        resp.requeststatus = status.error;
                        resp.errorcode = 205020;
                        return resp;
                    }
                    upload = new FileUpload();
                    upload.db = db;
                    upload.loggedinuser = loggeduser;
                    // Only the extension of the posted file name is checked; an unsupported
                    // extension sends this file to the 205016 branch below.
                    upload.issupportedext(glbfunctions.getFileExtension(fileName), out supported);

                    if (supported)
                    {
                        // Each file's metadata JSON is posted under a form key equal to the file's
                        // own name. For file index i, the asset name is posted under "assetName_"
                        // + i.
                        fileStructureType = request.Form[fileName];
                        assetName = request.Form["assetName_" + i];
                        applicationId = request.Form[assetName];
                        // If the metadata is missing, DeserializeObject gives null and the code
                        // throws "Metadata Empty". The catch block then returns resp with
                        // status.error.
                        resultassetTypeJson = JsonConvert.DeserializeObject<AssetTypeStructure>(fileStructureType);

                        if (resultassetTypeJson == null)
                        {
                            throw new Exception("Metadata Empty");

                        }
                        else
                        {
                            // The applicationId read from the form just above is replaced by the
                            // one inside the metadata, so only the metadata value reaches
                            // applicationDb.load. If assetDetails is null, this line throws, and
                            // the catch turns that into status.error.
                            applicationId = resultassetTypeJson.assetDetails.applicationId;
                        }
                        formid = resultassetTypeJson.assetDetails.assetVersionId;
                        assetTypeVersion.db = db;
                        assetTypeVersion.loggedinuser = loggeduser;
                        // Loads the asset-type version named by assetVersionId. If it exists, its
                        // asset id and name overwrite the ones in the metadata and are copied onto
                        // the upload helper.
                        assetTypeVersion.load(formid);

                        if (assetTypeVersion.ifexists == true)
                        {
                            resultassetTypeJson.assetDetails.assetId = assetTypeVersion.assetid;
                            resultassetTypeJson.assetDetails.assetName = assetTypeVersion.assetname;

                            upload.assetTypeName = assetTypeVersion.assetname;


                            upload.assetTypeId = assetTypeVersion.assetid;


                        }

                        // The version id is set on the upload helper whether or not the version
                        // was found.
                        upload.assetTypeVersionId = formid;



                        applicationsetting applicationSetting = new applicationsetting();
                        applicationSetting.db = db;
                        applicationSetting.loggedinuser = loggeduser;

                        applicationDb.db = db;
                        applicationDb.loggedinuser = loggeduser;

                        // The file can only be stored when this application load succeeds.
                        // Otherwise the pass skips straight to the error branch further down.
                        applicationDb.load(applicationId);

                        if (applicationDb.ifexists == true)
                        {
                            // companyId is reused here to hold the application's versionid, which
                            // is the key that applicationsetting.load expects.
                            companyId = applicationDb.versionid;

                            returnval = applicationSetting.load(companyId);

                            // The folder and box come from the application setting only when load
                            // returns 0 and the row exists. Otherwise they keep their earlier
                            // values: empty on the first file, or the previous file's values on
                            // later files.
                            if (returnval == 0 && applicationSetting.ifexists == true)
                            {
                                primaryfolderid = applicationSetting.primaryFolderId;
                                primaryfoldername = "2003";
                                primaryboxid = applicationSetting.primaryBoxId;
                                primaryboxname = "";
                            }
                            // Set as soon as the application is found, even if no application
                            // setting was loaded. It is passed to AddfilebyFolderId as a flag.
                            ifsetting = true;

                            // The security collection is fetched again for each file, so facl
                            // always belongs to this file's box.
                            ds = null;
                            if (ds == null)
                            {
                                MetadataSecurity metaAccess = new MetadataSecurity();
                                metaAccess.db = db;
                                metaAccess.loggedinuser = loggeduser;

                                // Looks up the security collection for the primary box. The access
                                // level used by the permission check below comes back in facl.
                                returnval = metaAccess.GetNonMetadataSecurityCollection(primaryboxid, out ds, out facl);

                                if (metaAccess != null)
                                {
                                    metaAccess.Dispose();
                                    metaAccess = null;
                                }
                            }

                            // The upload permission is checked only when the security lookup
                            // returned 0.
                            if (returnval == 0)
                            {
                                SecurityConfig config = new SecurityConfig();
                                config.db = db;
                                config.loggedinuser = loggeduser;
                                // Refusal ends the whole request with errorcode 209030. The helper
                                // is disposed here because this return bypasses the dispose at the
                                // end of the loop body.
                                if (config.HasAccess(DMSSecurity.Upload, facl) == false)
                                {
                                    upload.Dispose();
                                    upload = null;
                                    resp.data = null;
                                    resp.errormessage = "COMMON.UPLOADSECURITY";
                                    resp.requeststatus = status.error;
                                    resp.errorcode = 209030;
                                    return resp;
                                }


                            }

                            // The file is stored only when the application was found. If it was
                            // not, the file is reported as an error.
                            returnval = upload.AddfilebyFolderId(primaryfolderid, storageFolderPath, primaryfoldername, primaryboxid, primaryboxname, fileName, fileSize, fileContent, fileType, out fileuploaded, ifsetting, true, resultassetTypeJson);


                        }

                        // The setting object is disposed on each pass, once the application branch
                        // has finished with it.
                        applicationSetting.Dispose();
                        applicationSetting = null;

                        // Success needs both a zero return from AddfilebyFolderId and a found
                        // application. On success the uploaded file's details become resp.data.
                        if (returnval == 0 && applicationDb.ifexists == true)
                        {
                            resp.data = fileuploaded;
                            resp.errormessage = "COMMON.UPLOADSECURITY";
                            resp.requeststatus = status.ok;
                        }

                        else
                        {
                            // If the application was not found, returnval still holds whatever it
                            // held before this pass. Starting from 0, that is 0 for the first
                            // file.
                            resp.errormessage = "COMMON.UPLOADSECURITY";
                            resp.requeststatus = status.error;
                            resp.errorcode = returnval;
                        }
                    }

                    else
                    {
                        // Unsupported extensions are reported with errorcode 205016, but the loop
                        // continues with the next file.
                        returnval = 205016;
                        resp.requeststatus = status.error;
                        resp.errorcode = returnval;
                    }

                    // Setting upload to null after disposing it stops the finally block from
                    // disposing the same helper a second time.
                    upload.Dispose();
                    upload = null;

                }
            }
            catch (Exception ee)
            {
                // Any failure inside the loop, including a missing metadata entry, ends the
                // request with status.error and null data.
                errorlogger.logerror(ee, ee.StackTrace);
                resp.data = null;
                resp.requeststatus = status.error;
                return resp;
            }
            finally
            {
                // Only the helper of the file that was being processed when an early return or
                // exception happened is still set at this point.
                if (upload != null)
                {
                    upload.Dispose();
                    upload = null;
                }
                if (checker != null)
                {
                    checker.Dispose();
                    checker = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db = null;
                }
                if (loggeduser != null)
                {
                    loggeduser.Dispose();
                    loggeduser = null;
                }
            }
            return resp;

        }

        /// <summary>
        /// Returns a file's details and smart-tag data for one asset version. The lookup is keyed
        /// by file id, asset version id, file version id, object type and the workflow flag, all
        /// taken from the request body.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("GetDMSFileDetails")]
        public response<AssetSmarttag> GetDMSFileDetails([FromBody] request<AssetSmarttag> fileData)
        {
            response<AssetSmarttag> resp = new response<AssetSmarttag>();
            DmsViewerData fields = new DmsViewerData();
            AssetType asset = new AssetType();
            checksession checker = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();

            string assetvid = string.Empty;
            string fileId = string.Empty;
            string fileVersionId = string.Empty;
            string objectType = string.Empty;
            bool isWorkflow = false;
            try
            {
                if (fileData.sessionid == null || fileData.sessionid == "" || fileData.companyid == null || fileData.companyid == "")
                {

                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else
                {
                    checker.getsessionbyid(fileData.sessionid, fileData.companyid, out db, out loggeduser);
                }
                if (db == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                if (loggeduser == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }

                // A request without data skips the lookup and falls through to the final return
                // with no status set by this method.
                if (fileData.data != null)
                {
                    asset.db = db;
                    asset.loggedinuser = loggeduser;

                    objectType = fileData.data.objectType;

                    assetvid = fileData.data.assetVId;
                    fileId = fileData.data.fileId;
                    fileVersionId = fileData.data.fileVersionId;
                    isWorkflow = fileData.data.isWorkflow;
                    // The helper's response replaces resp and is returned as it stands.
                    resp = asset.GetAssetFileDetails(fileId, assetvid, fileVersionId, objectType, isWorkflow);
                    return resp;
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e, e.StackTrace);
                resp.errormessage = "Error in getting file details";
                resp.requeststatus = status.error;
                return resp;
            }

            return resp;
        }

        /// <summary>
        /// Saves edited metadata for a file. The body must carry assetVersionId, a fileDetails
        /// object, and a metadata list under either jsonData.metadatalist or metaData.metadatalist.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("MetaDataEdit")]
        public response<AssetSmarttag> MetaDataEdit([FromBody] request<JObject> fileData)
        {
            response<AssetSmarttag> resp = new response<AssetSmarttag>();
            checksession checker = new checksession();
            karomidb db = new karomidb();
            user loggeduser = new user();

            AssetTypeVersion assetTypevers = new AssetTypeVersion();
            AssetSmarttag smarttag = new AssetSmarttag();
            WfFile fileView = new WfFile();
            AssetType asset = new AssetType();

            try
            {
                if (fileData.sessionid == null || fileData.sessionid == "" || fileData.companyid == null || fileData.companyid == "")
                {

                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else
                {
                    checker.getsessionbyid(fileData.sessionid, fileData.companyid, out db, out loggeduser);
                }
                if (db == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                if (loggeduser == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }
                assetTypevers.db = db;
                assetTypevers.loggedinuser = loggeduser;

                if (fileData.data != null)
                {
                    JToken MetaToken = fileData.data;
                    // A missing assetVersionId token becomes an empty string through
                    // Convert.ToString. In that case the version load finds nothing, and no save
                    // is attempted.
                    string assetVID = Convert.ToString(MetaToken.SelectToken("assetVersionId"));

                    assetTypevers.load(assetVID);
                    if (assetTypevers.ifexists == true)
                    {
                        asset.db = db;
                        asset.loggedinuser = loggeduser;

                        string formVersionId = string.Empty;
                        string selFields = string.Empty;
                        string MetaJson = string.Empty;

                        // The form version id of the loaded asset-type version is stored on the
                        // smart tag next to the asset version id.
                        assetTypevers.GetFormVersion(out formVersionId);
                        // Round-tripping the token through JSON text turns the loosely typed
                        // fileDetails object into a WfFile.
                        fileView = JsonConvert.DeserializeObject<WfFile>(JsonConvert.SerializeObject(MetaToken.SelectToken("fileDetails")));
                        // SelectToken returns null for a path that is not present, so the ?? falls
                        // back to metaData.metadatalist when jsonData.metadatalist is missing.
                        var meta = MetaToken.SelectToken("jsonData" + ".metadatalist") ?? MetaToken.SelectToken("metaData" + ".metadatalist");

                        MetaJson = JsonConvert.SerializeObject(meta);
                        smarttag.assetVId = assetVID;
                        smarttag.formVersionId = formVersionId;
                        smarttag.metaData = new ViewerMetaData();
                        // The metadata list is converted the same way, through JSON text, into a
                        // list of DmsViewerData.
                        smarttag.metaData.metadatalist = JsonConvert.DeserializeObject<List<DmsViewerData>>(MetaJson);

                        resp = asset.SaveMetaData(smarttag, fileView);
                    }
                    // If the asset-type version does not exist, this returns resp with no status
                    // set by this method and nothing saved.
                    return resp;
                }
                else
                {
                    resp.data = smarttag;
                    resp.requeststatus = status.error;
                    resp.errormessage = "File details empty";
                    return resp;
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e, e.StackTrace);
                resp.data = smarttag;
                resp.requeststatus = status.error;
                resp.errormessage = "Error in saving metadata";
                return resp;
            }
            finally
            {
                if (checker != null)
                {
                    checker.Dispose();
                    checker = null;
                }
                if (asset != null)
                {
                    asset.Dispose();
                    asset = null;
                }
                if (db != null)
                {
                    db.Dispose();
                    db = null;
                }
                if (loggeduser != null)
                {
                    loggeduser.Dispose();
                    loggeduser = null;
                }
            }

        }


        /// <summary>
        /// Updates properties of asset fields for one application and asset version. On success it
        /// echoes the parsed field list back as data.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("UpdateAssetField")]
        public response<List<MetadataFields>> UpdateAssetField([FromBody] request<JObject> assetField)
        {
            response<List<MetadataFields>> resp = new response<List<MetadataFields>>();
            List<MetadataFields> data = new List<MetadataFields>();
            response<MetadataFields> datafields = new response<MetadataFields>();
            checksession checker = new checksession();
            AssetType asset = new AssetType();
            karomidb db = new karomidb();
            user loggeduser = new user();

            try
            {
                if (assetField.sessionid == null || assetField.sessionid == "" || assetField.companyid == null || assetField.companyid == "")
                {

                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else
                {
                    checker.getsessionbyid(assetField.sessionid, assetField.companyid, out db, out loggeduser);
                }
                if (db == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                if (loggeduser == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }
                asset.db = db;
                asset.loggedinuser = loggeduser;

                if (assetField != null && assetField.data != null)
                {
                    JObject Asset = assetField.data;
                    // Missing tokens come back as null. The two ids are then null, and field and
                    // FieldProperties serialize to the text "null", which deserializes to a null
                    // list.
                    string applicationId = (string)Asset.SelectToken("applicationId");
                    string AssetVersionId = (string)Asset.SelectToken("assetVersionId");
                    string fieldJson = JsonConvert.SerializeObject(Asset.SelectToken("field"));
                    List<string> fieldProp = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(Asset.SelectToken("FieldProperties")));


                    data = JsonConvert.DeserializeObject<List<MetadataFields>>(fieldJson);

                    // Only a zero return counts as success. A nonzero return leaves resp with no
                    // data and no status set by this method.
                    if (asset.UpdateFieldProperty(applicationId, AssetVersionId, data, fieldProp) == 0)
                    {
                        resp.data = data;
                        resp.requeststatus = status.ok;

                    }
                }


            }
            catch (Exception e)
            {
                errorlogger.logerror(e, e.StackTrace);
                resp.data = null;
                resp.errormessage = "Error in updating field property";
                resp.requeststatus = status.error;
            }
            // This action has no finally block, so the checker, helper, handle and user created
            // above are not disposed by it.
            return resp;
        }

        /// <summary>
        /// Sets an asset's active status from assetId and assetStatus in the body. A missing token
        /// throws inside the try block, so the request ends with status.error rather than calling
        /// the helper.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("UpdateActiveStatusOfAsset")]
        public response<Assets> UpdateActiveStatusOfAsset([FromBody] request<JObject> assetStatus)
        {
            response<Assets> resp = new response<Assets>();
            checksession checker = new checksession();
            AssetType asset = new AssetType();
            Assets Assets = new Assets();
            karomidb db = new karomidb();
            user loggeduser = new user();
            JToken jToken;
            string assetID = string.Empty;
            try
            {
                if (assetStatus.sessionid == null || assetStatus.sessionid == "" || assetStatus.companyid == null || assetStatus.companyid == "")
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else
                {
                    checker.getsessionbyid(assetStatus.sessionid, assetStatus.companyid, out db, out loggeduser);
                }
                if (db == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                if (loggeduser == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }
                asset.db = db;
                asset.loggedinuser = loggeduser;

                jToken = assetStatus.data;

                if (jToken.SelectToken("assetId") != null)
                    assetID = Convert.ToString(jToken.SelectToken("assetId"));
                else
                {
                    throw new Exception("asset id is empty");
                }

                int activeStatus;

                // Convert.ToInt32 throws on a value that is not numeric, and the catch then
                // returns status.error.
                if (jToken.SelectToken("assetStatus") != null)
                    activeStatus = Convert.ToInt32(jToken.SelectToken("assetStatus"));
                else
                {
                    throw new Exception("asset active status is empty");
                }

                Assets.assetId = assetID;
                Assets.active = activeStatus;
                // data is filled before the update, so the requested id and status are echoed back
                // even when UpdateAssetStatus fails.
                resp.data = Assets;

                // UpdateAssetStatus signals success with 0; any other value becomes status.error.
                if (asset.UpdateAssetStatus(assetID, activeStatus) == 0)
                {
                    resp.requeststatus = status.ok;
                }
                else
                {
                    resp.requeststatus = status.error;

                }
                return resp;
            }
            catch (Exception e)
            {
                errorlogger.logerror(e, e.StackTrace);
                resp.requeststatus = status.error;
                return resp;
            }
            finally
            {
                // The return value was already taken before the finally block runs. Clearing the
                // local resp here does not change what the caller receives.
                resp = null;
                checker.Dispose();
                checker = null;
                asset.Dispose();
                asset = null;
                if (db != null)
                {
                    db.Dispose();
                }
                db = null;
                if (loggeduser != null)
                {
                    loggeduser.Dispose();
                }
                loggeduser = null;
                jToken = null;
            }

        }


        /// <summary>
        /// Returns the view fields of an asset type, which AssetType.GetAssetViewFields fills
        /// through an out parameter. Several locals declared below are not read.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("GetAssetViewFields")]
        public response<MasterFormFields> GetAssetViewFields([FromBody] request<AssetFields> assets)
        {
            response<MasterFormFields> resp = new response<MasterFormFields>();
            MasterFormFields fields = new MasterFormFields();
            checksession checker = new checksession();
            AssetType asset = new AssetType();
            karomidb db = new karomidb();
            user loggeduser = new user();
            List<object> data = new List<object>();
            string ASSET_COLUMNS = string.Empty;
            string ASSET_QUERY = string.Empty;
            ArrayList objList = new ArrayList();
            try
            {
                if (assets.sessionid == null || assets.sessionid == "" || assets.companyid == null || assets.companyid == "")
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                else
                {
                    checker.getsessionbyid(assets.sessionid, assets.companyid, out db, out loggeduser);
                }
                if (db == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONDB_INVALID";
                    return resp;
                }
                if (loggeduser == null)
                {
                    resp.requeststatus = status.unauthenticated_user;
                    resp.errormessage = "DMS.SESSIONUSER_INVALID";
                    return resp;
                }
                asset.db = db;
                asset.loggedinuser = loggeduser;

                // A nonzero return from the helper is reported as "ADMIN_VIEWDATASET_ERROR", and
                // any fields it produced are discarded.
                if (asset.GetAssetViewFields(assets.data, out fields) != 0)
                {
                    resp.requeststatus = status.error;
                    resp.errormessage = "ADMIN_VIEWDATASET_ERROR";
                    return resp;
                }

                else
                {

                    resp.requeststatus = status.ok;
                    // resp.data holds its own reference to fields. Setting the local to null in
                    // the finally block does not clear the data that is returned.
                    resp.data = fields;
                    return resp;
                }

            }
            catch (Exception e)
            {
                // After an exception, resp is returned as created at the top, with no status or
                // message set here.
                errorlogger.logerror(e);
                return resp;
            }
            finally
            {
                // The session checker, asset helper, db handle and user are disposed here.
                fields = null;
                checker.Dispose();
                checker = null;
                asset.Dispose();
                asset = null;
                if (db != null)
                {
                    db.Dispose();
                }
                db = null;
                if (loggeduser != null)
                {
                    loggeduser.Dispose();
                }
                loggeduser = null;
            }

        }
    }

    #endregion
}
