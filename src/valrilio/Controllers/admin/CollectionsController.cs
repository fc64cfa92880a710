/*
 * Exposes admin Web API actions for collections, collection attributes, collection users and
 * aggregates, each as a POST method that turns a request envelope into a response envelope. Every
 * action follows the same path: it checks that the session id and company id are non-empty,
 * resolves them through checksession.getsessionbyid into a database handle and a logged-in user,
 * hands both to a new Collection, calls one Collection operation, and copies or returns its
 * result. The database handle and user live for one call only and are disposed in each finally
 * block. UpdateCollection and AddCollectionList read a multipart form instead of a bound JSON
 * body. After the collection write succeeds, they push the uploaded icon files through FileUpload
 * and link them to the collection.
 */
namespace valrilio.Controllers.admin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Web.Http;
    using Fendetec.Artwork;
    using Fendetec.DMS.SqlStorage;
    using Fendetec.Security;
    using Fendetec.Util;
    using Fendetec.Version5.Collection;
    using Fendetec.Version5.DMS;
    using Fendetec.Version5.DMS.Assets;
    using Fendetec.Version5.Object;
    using Fendetec.Version5.Session;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Declares no fields. Each action creates its own Collection, session checker, database handle
    /// and user, so no state is shared between requests or between actions.
    /// </summary>
    public class CollectionsController : ApiController
    {
        /// <summary>
        /// Returns the attribute master from Collection.GetCollectionAttributesMaster. Only the
        /// session and company ids of the request are read; its data is ignored.
        /// </summary>
        [HttpPost]
        [ActionName("GetCollectionAttributeTemplate")]
        public response<CollectionType> GetCollectionAttributeTemplate([FromBody]request<object> collectionMessage)
        {
            // The response carries data and success only when every check passes and the master
            // comes back non-null. Callers get failure text only from the session checks.
            response<CollectionType> response = new response<CollectionType>();
            List<CollectionType> outList = new List<CollectionType>();
            checksession checksession = new checksession();
            CollectionType EditorMaster1 = new CollectionType();
            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();

            var attributeTypeId = string.Empty;
            var storageId = string.Empty;

            var universalId = string.Empty;
            var editorMasterId = string.Empty;

            try
            {
                // Both ids must be non-null and non-empty before any database work, so an empty
                // companyid fails here just like a missing sessionid. This action's message
                // strings lack the DMS. prefix used by the other actions, so a client matching on
                // text sees different codes here.
                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                    collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "SESSIONDB_INVALID";
                    return response;
                }
                // Both out parameters overwrite the locals, so finally disposes whatever the
                // session lookup returned. Either one can come back null when the session or
                // company does not resolve, and the two checks below handle that.
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "SESSIONUSER_INVALID";
                    return response;
                }
                // Collection reads the connection and user from these two properties, so they must
                // be set before any Collection method is called.
                col.db = karomidb;
                col.loggedinuser = loginuser;

                EditorMaster1 = col.GetCollectionAttributesMaster();
                // A null master leaves the response without data, with its initial status and with
                // no error message.
                if (EditorMaster1 != null)
                {
                    response.data = EditorMaster1;
                    response.requeststatus = status.success;
                }

            }
            catch (Exception ex)
            {
                // Exceptions are only logged. The caller gets the response as it stood when the
                // exception was thrown, with no error text.
                errorlogger.logerror(ex);
            }

            finally
            {
                // Runs on every exit, including the early returns. On the first validation return
                // getsessionbyid has not run yet, so the instances created at the top of the
                // method are the ones disposed.
                if (karomidb != null)
                {
                    karomidb.Dispose();
                }
                karomidb = null;
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }
                loginuser = null;
                col = null;
            }

            return response;
        }

        /// <summary>
        /// Converts the request data into a CollectionType and returns the response built by
        /// Collection.AddCollectionAttribute unchanged. Its status and data therefore come from
        /// that call.
        /// </summary>
        [HttpPost]
        [ActionName("AddCollectionAttribute")]
        public response<CollectionType> AddCollectionAttribute([FromBody]request<jsonobject> collectionMessage)
        {
            response<CollectionType> response = new response<CollectionType>();
            List<CollectionType> outList = new List<CollectionType>();
            checksession checksession = new checksession();
            CollectionType EditorMaster2 = new CollectionType();
            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();
            object data = new CollectionType();
            ObjectJsonConversion jsonobj = new ObjectJsonConversion();

            var attributeTypeId = string.Empty;
            var storageId = string.Empty;

            var universalId = string.Empty;
            var editorMasterId = string.Empty;

            try
            {
                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                    collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }

                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                // JsontoObject fills data through an out parameter. The cast on the next line
                // throws if the conversion produced something other than a CollectionType, and
                // that exception goes to the catch block.
                jsonobj.JsontoObject(collectionMessage.data, out data);
                // Replaces the response object created at the top, so whatever status and message
                // Collection sets is what the client receives.
                response = col.AddCollectionAttribute((CollectionType)data);

                
                return response;
            }
            catch (Exception ex)
            {
                // Unlike the read actions, failures here set status.error and send the exception
                // message back to the client.
                errorlogger.logerror(ex);
                response.requeststatus = status.error;
                response.errormessage = ex.Message;
                return response;
            }
            finally
            {
                if (karomidb != null)
                {

                    karomidb.Dispose();
                }
                karomidb = null;
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }
                loginuser = null;
                col = null;
            }
        }

        /// <summary>
        /// Builds the data for the collection list editor from a JSON payload carrying viewId,
        /// objectid and requesttype. The request type decides which id is used for the detail
        /// lookup and whether an icon is loaded.
        /// </summary>
        [HttpPost]
        [ActionName("GetCollectionListTemplate")]
        public response<CollectionDetails> GetCollectionListTemplate([FromBody]request<object> collectionMessage)
        {
            response<CollectionDetails> response = new response<CollectionDetails>();
            checksession checksession = new checksession();
            Collection col = new Collection();
            CollectionDetails outList = new CollectionDetails();
            karomidb karomidb = new karomidb();
            user loginuser = new user();

            object data = new object();
            // This int named status hides the status enum inside the method, which is why every
            // enum reference below is written as Fendetec.Artwork.status. Because it starts at -1,
            // a request whose type matches neither branch never passes the success check at the
            // end.
            int status = -1;
            var objectId = string.Empty;
            var requestType = string.Empty;
            var viewId = string.Empty;
            try
            {
                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                   collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = Fendetec.Artwork.status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                // data arrives as a plain object, and its ToString text is parsed again as JSON.
                // The payload must therefore serialize to a JSON object, or Parse throws and the
                // catch only logs. When data is null nothing is looked up and the response goes
                // back without data.
                data = collectionMessage.data;
                if (data != null)
                {
                    JObject collectionObject = JObject.Parse(data.ToString());
                    // Property names here must match exactly, so the client has to send viewId,
                    // objectid and requesttype as written. A missing key yields null, which the
                    // checks below treat like an empty value.
                    viewId = (string)collectionObject.SelectToken("viewId");
                    objectId = (string)collectionObject.SelectToken("objectid");
                    requestType = (string)collectionObject.SelectToken("requesttype");
                    if (requestType != null && requestType != string.Empty)
                    {
                        // ToUpper makes the comparison case-insensitive, so update, Update and
                        // UPDATE all take this branch.
                        if (requestType.ToUpper() == "UPDATE")
                        {
                            // The UPDATE branch looks up the detail by viewId, not by objectid.
                            status = col.GetCollectionDetail(viewId, out outList);
                           
                            // In this branch objectid names a stored file whose content becomes
                            // the collection icon. When it is present, the result of image.load
                            // replaces the detail lookup's code, so the final check sees the icon
                            // load. For example, if the detail lookup returns 0 and load returns
                            // 1, status ends at 1 and no data is sent.
                            if (objectId != null && objectId != string.Empty)
                            {
                                // The file loader needs the same connection and user as the
                                // collection, and both must be set before load is called.
                                sqlfile image = new sqlfile();
                                byte[] content = null;
                                image.db = karomidb;
                                image.loggedinuser = loginuser;
                                status = image.load(objectId);
                                // Both a zero return code and ifexists must hold before the icon
                                // fields are filled. Otherwise outList keeps only the detail data.
                                if (status == 0 && image.ifexists == true)
                                {
                                    outList.collectionIconName = image.name;
                                    outList.collectionIconId = image.id;
                                    content = image.nativecontent.content;
                                    // The icon bytes are sent as Base64 text, so three bytes
                                    // become four characters and the payload grows by about a
                                    // third.
                                    outList.collectionIconContent = Convert.ToBase64String(content.ToArray());
                                }
                                if (image != null)
                                {
                                    // The loader is disposed as soon as its content has been
                                    // copied out. Its disposal is not left to finally.
                                    image.Dispose();
                                    image = null;
                                }
                            }

                        }
                        else if (requestType.ToUpper() == "ADD")
                        {
                            // ADD uses objectid as the id of the collection detail. Without an
                            // objectid, status stays -1 and nothing is returned.
                            if (objectId != null && objectId != string.Empty)
                            {
                                status = col.GetCollectionDetail(objectId, out outList);
                            }

                        }
                        // Success requires both a zero code from the last lookup and a non-null
                        // detail object.
                        if (status == 0 && outList != null)
                        {
                            response.data = outList;
                            response.requeststatus = Fendetec.Artwork.status.success;

                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions, including malformed JSON in the payload, are only logged, and the
                // response goes back without data.
                errorlogger.logerror(ex);

            }
            finally
            {
                if (karomidb != null)
                {
                    karomidb.Dispose();
                }
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }
            }
            return response;
        }


        /// <summary>
        /// Converts the request data into a CollectionInfo and returns the result of
        /// Collection.UpdateCollectionList directly. Unlike UpdateCollection, it takes a JSON body
        /// and does not handle icon files.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateCollectionold")]
        public response<CollectionInfo> UpdateCollectionold([FromBody]request<jsonobject> collectionMessage)
        {
            response<CollectionInfo> response = new response<CollectionInfo>();
            checksession checksession = new checksession();
            CollectionList outList = new CollectionList();
            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();

            var viewId = string.Empty;
            var objectId = string.Empty;
            var requestType = string.Empty;
            object collection = new CollectionInfo();
            ObjectJsonConversion jsonobj = new ObjectJsonConversion();
            var AssetType = string.Empty;
            try
            {
                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                   collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                // The converted object is cast to CollectionInfo on the next line; any other shape
                // throws and ends in the catch block with status.error.
                jsonobj.JsontoObject(collectionMessage.data, out collection);
                response = col.UpdateCollectionList((CollectionInfo)collection);

                return response;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                response.requeststatus = status.error;
                response.errormessage = ex.Message;
                return response;
            }
            finally
            {
                // Setting response to null here does not change what the caller receives. The
                // value of the return expression in try or catch is fixed before finally runs.
                checksession = null;
                response = null;
                col = null;
                if (karomidb != null)
                {
                    karomidb.Dispose();
                }
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }
                // jsonobj is disposed on every exit, including the early validation returns made
                // before it was used.
                jsonobj.Dispose();
                collection = null;
            }
            return response;

        }

        /// <summary>
        /// Follows the same flow as UpdateCollectionold, but passes the converted CollectionInfo to
        /// Collection.UpdateCollectionActiveStatus and returns that response.
        /// </summary>
        [HttpPost]
        [ActionName("CollectionActiveStatus")]
        public response<CollectionInfo> CollectionActiveStatus([FromBody]request<jsonobject> collectionMessage)
        {
            response<CollectionInfo> response = new response<CollectionInfo>();
            checksession checksession = new checksession();
            CollectionList outList = new CollectionList();
            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();

            var viewId = string.Empty;
            var objectId = string.Empty;
            var requestType = string.Empty;
            object collection = new CollectionInfo();
            ObjectJsonConversion jsonobj = new ObjectJsonConversion();
            var AssetType = string.Empty;
            try
            {
                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                   collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                jsonobj.JsontoObject(collectionMessage.data, out collection);
                // The response built by UpdateCollectionActiveStatus is returned as is, so its
                // status and message reach the client unchanged.
                response = col.UpdateCollectionActiveStatus((CollectionInfo)collection);

                return response;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                response.requeststatus = status.error;
                response.errormessage = ex.Message;
                return response;
            }
            finally
            {
                checksession = null;
                response = null;
                col = null;
                if (karomidb != null)
                {
                    karomidb.Dispose();
                }
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }
                jsonobj.Dispose();
                collection = null;
            }
            return response;

        }

        /// <summary>
        /// Reads its input from a multipart form. The collectiondata field holds the whole request
        /// envelope as JSON, metadata optionally describes the uploaded files, and isnewfile and
        /// fileId choose between adding a new icon and replacing an existing one. The collection is
        /// updated first, and files are handled only when that update reports success.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateCollection")]
        public response<CollectionInfo> UpdateCollection()
        {
            response<CollectionInfo> response = new response<CollectionInfo>();
            checksession checksession = new checksession();
            CollectionList outList = new CollectionList();
            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();

            var viewId = string.Empty;
            var objectId = string.Empty;
            var requestType = string.Empty;
            object collection = new CollectionInfo();
            ObjectJsonConversion jsonobj = new ObjectJsonConversion();
            var AssetType = string.Empty;
            string metadata = string.Empty;
            // This int named status hides the enum, hence the fully qualified
            // Fendetec.Artwork.status below. It holds the numeric codes from FileUpload and
            // Collection, where 0 means success.
            int status = -1;
            AssetTypeStructure metaobj = null;
            try
            {
                // The request is taken from the current HttpContext because the body is a form and
                // is not bound to a parameter.
                var httpRequest = System.Web.HttpContext.Current.Request;
                // If the form has no collectiondata field, the indexer returns null and ToString
                // throws, which ends in the catch block with status.error. An empty field takes
                // this branch and returns the session error text.
                if (httpRequest.Form["collectiondata"].ToString() == String.Empty || httpRequest.Form["collectiondata"].ToString() == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                // The envelope is deserialized by hand from the form field and then validated
                // exactly like a bound body.
                Fendetec.Version5.Session.request<jsonobject> collectionMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<Fendetec.Version5.Session.request<jsonobject>>(httpRequest.Form["collectiondata"].ToString());

                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                    collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = Fendetec.Artwork.status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;
                jsonobj.JsontoObject(collectionMessage.data, out collection);
                // The collectionId used for linking icons below is read from this response's data.
                // Icon handling therefore depends on UpdateCollectionList setting data whenever it
                // reports success.
                response = col.UpdateCollectionList((CollectionInfo)collection);
                if (response.requeststatus == Fendetec.Artwork.status.success)
                {
                    var httpFiles = httpRequest.Files;
                    // With no files attached, the update result is returned untouched.
                    if (httpFiles != null && httpFiles.Count > 0)
                    {
                        metadata = httpRequest.Form["metadata"];
                        // The literal text undefined is treated like a missing value, so metaobj
                        // stays null and is passed to FileUpload as null.
                        if (metadata != "undefined" && metadata != null && metadata != string.Empty)
                        {
                            metaobj = Newtonsoft.Json.JsonConvert.DeserializeObject<Fendetec.Version5.DMS.Assets.AssetTypeStructure>(metadata);
                        }
                        // Files are handled in form order, and the loop stops at the first failing
                        // file. Icons stored for earlier files stay in place, and the response
                        // carries the failing numeric code in errorcode.
                        for (int i = 0; i < httpFiles.Count; i++)
                        {
                            var file = httpFiles[i];
                            var fileId = string.Empty;
                            var filekeyname = string.Empty;
                            // isnewfile is read again for every file but is a single form field,
                            // so all files in one request take the same branch. Only the exact
                            // text true selects the upload path; a missing field makes ToString
                            // throw.
                            var isnewfile = httpRequest.Form["isnewfile"].ToString();
                            // Each file gets its own FileUpload that shares the request's
                            // connection and user. It is disposed at the end of the iteration.
                            FileUpload fileupload = new FileUpload();
                            fileupload.db = karomidb;
                            fileupload.loggedinuser = loginuser;

                            if (isnewfile == "true")
                            {
                                // A new icon is uploaded first. Only the fileId returned by
                                // UploadIcons is then linked to the collection through
                                // AddCollectionIcon, and a non-zero code from either step stops
                                // the request.
                                status = fileupload.UploadIcons(ref file, ref metaobj, out fileId);
                                if (status == 0)
                                {
                                    status = col.AddCollectionIcon(response.data.collectionId, fileId);
                                    if (status != 0)
                                    {
                                        response.requeststatus = Fendetec.Artwork.status.error;
                                        response.errorcode = status;
                                        return response;

                                    }
                                }
                                else
                                {
                                    response.requeststatus = Fendetec.Artwork.status.error;
                                    response.errorcode = status;
                                    return response;
                                }
                            }
                            else
                            {
                                // Every file in the replace branch is passed to UpdateIcons with
                                // the same fileId from the form. If fileId is empty, the file is
                                // skipped without changing the status or the response.
                                fileId = httpRequest.Form["fileId"].ToString();
                                if (fileId != null && fileId != string.Empty)
                                {
                                    status = fileupload.UpdateIcons(ref file, ref metaobj, fileId);
                                    if (status != 0)
                                    {
                                        response.requeststatus = Fendetec.Artwork.status.error;
                                        response.errorcode = status;
                                        return response;

                                    }
                                }
                            }
                            if (fileupload != null)
                            {
                                fileupload.Dispose();
                                fileupload = null;
                            }

                        }
                    }
                }
                // Reaching this line means every file step returned 0 or was skipped, so the
                // response is still the one from UpdateCollectionList.
                return response;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                // Any exception, including one from a missing form field or bad JSON, is returned
                // as status.error with its message.
                response.requeststatus = Fendetec.Artwork.status.error;
                response.errormessage = ex.Message;
                return response;
            }
            finally
            {
                checksession = null;
                response = null;
                col = null;
                if (karomidb != null)
                {
                    karomidb.Dispose();
                }
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }
                jsonobj.Dispose();
                collection = null;
            }
            return response;


        }

        /// <summary>
        /// Creates a collection from a multipart form and attaches every uploaded file as a new
        /// icon. The form uses the same collectiondata and metadata fields as UpdateCollection but
        /// has no isnewfile or fileId, so each file goes through UploadIcons and AddCollectionIcon.
        /// </summary>
        [HttpPost]
        [ActionName("AddCollectionList")]
        public response<CollectionInfo> AddCollectionList()
        {
            response<CollectionInfo> response = new response<CollectionInfo>();
            checksession checksession = new checksession();

            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();

            object collection = new CollectionInfo();
            ObjectJsonConversion jsonobj = new ObjectJsonConversion();
            string metadata = string.Empty;
            // The local int status hides the enum here too, which is why the enum references are
            // fully qualified.
            int status = -1;
            AssetTypeStructure metaobj = null;
            try
            {
                var httpRequest = System.Web.HttpContext.Current.Request;
                // A missing collectiondata field makes ToString throw and reach the catch block.
                // An empty one fails here with the session error text.
                if (httpRequest.Form["collectiondata"].ToString() == String.Empty || httpRequest.Form["collectiondata"].ToString() == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                Fendetec.Version5.Session.request<jsonobject> collectionMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<Fendetec.Version5.Session.request<jsonobject>>(httpRequest.Form["collectiondata"].ToString());

                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                    collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = Fendetec.Artwork.status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                jsonobj.JsontoObject(collectionMessage.data, out collection);
                // The new collection's id is read from this response's data when linking icons, so
                // AddCollectionList must set data whenever it reports success.
                response = col.AddCollectionList((CollectionInfo)collection);

                if (response.requeststatus == Fendetec.Artwork.status.success)
                {
                    var httpFiles = httpRequest.Files;
                    if (httpFiles != null && httpFiles.Count > 0)
                    {
                        metadata = httpRequest.Form["metadata"];
                        // As in UpdateCollection, the text undefined counts as no metadata and
                        // leaves metaobj null.
                        if (metadata != "undefined" && metadata != null && metadata != string.Empty)
                        {
                            metaobj = Newtonsoft.Json.JsonConvert.DeserializeObject<Fendetec.Version5.DMS.Assets.AssetTypeStructure>(metadata);
                        }
                        for (int i = 0; i < httpFiles.Count; i++)
                        {
                            var file = httpFiles[i];
                            var fileId = string.Empty;
                            FileUpload fileupload = new FileUpload();
                            fileupload.db = karomidb;
                            fileupload.loggedinuser = loginuser;
                            // Each file is uploaded and linked before the next file is read. If
                            // either step returns non-zero, the loop stops, earlier icons stay
                            // linked and errorcode carries the failing code. For example, with
                            // three files and the second upload returning 2, the first icon is
                            // linked, the third file is never handled and errorcode is 2.
                            status = fileupload.UploadIcons(ref file, ref metaobj, out fileId);
                            if (status == 0)
                            {
                                status = col.AddCollectionIcon(response.data.collectionId, fileId);
                                if (status != 0)
                                {
                                    response.requeststatus = Fendetec.Artwork.status.error;
                                    response.errorcode = status;
                                    return response;
                                }
                            }
                            else
                            {
                                response.requeststatus = Fendetec.Artwork.status.error;
                                response.errorcode = status;
                                return response;
                            }
                            if (fileupload != null)
                            {
                                fileupload.Dispose();
                                fileupload = null;
                            }

                        }
                    }
                }
                if (collectionMessage != null)
                    collectionMessage = null;
                return response;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                response.requeststatus = Fendetec.Artwork.status.error;
                response.errormessage = ex.Message;
                return response;
            }
            finally
            {
                // This finally block also disposes col and checksession, each behind a null check.
                // Nulling response does not alter the value already chosen for return.
                response = null;
                if (col != null)
                {
                    col.Dispose();
                    col = null;
                }
                if (checksession != null)
                {
                    checksession.Dispose();
                    checksession = null;
                }

                if (karomidb != null)
                {
                    karomidb.Dispose();
                    karomidb = null;
                }
                if (collection != null) { collection = null; }
                if (loginuser != null)
                {
                    loginuser.Dispose();
                    loginuser = null;
                }
                if (metaobj != null) { metaobj = null; }

            }
        }

        /// <summary>
        /// Converts the request data into CollectionUsers and returns the response from
        /// Collection.AddUserCollection unchanged.
        /// </summary>
        [HttpPost]
        [ActionName("AddUsersCollections")]
        public response<CollectionUsers> AddUsersCollections([FromBody]request<jsonobject> collectionMessage)
        {
            response<CollectionUsers> response = new response<CollectionUsers>();
            checksession checksession = new checksession();
            CollectionUsers outList = new CollectionUsers();
            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();

            var viewId = string.Empty;
            var objectId = string.Empty;
            var requestType = string.Empty;
            object collectionUser = new CollectionUsers();
            ObjectJsonConversion jsonobj = new ObjectJsonConversion();
            var AssetType = string.Empty;
            try
            {
                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                   collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                // The cast on the next line throws if the data did not convert to CollectionUsers,
                // which sends control to the catch block.
                jsonobj.JsontoObject(collectionMessage.data, out collectionUser);
                response = col.AddUserCollection((CollectionUsers)collectionUser);

                return response;

            }
            catch (Exception ex)
            {
                // This action also passes the stack trace to the logger. It returns status.error
                // with the exception message.
                errorlogger.logerror(ex, ex.StackTrace);
                response.requeststatus = status.error;
                response.errormessage = ex.Message;
                return response;
            }
            finally
            {
                checksession = null;
                col = null;
                if (karomidb != null)
                {
                    karomidb.Dispose();
                }
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }

            }
        }

        /// <summary>
        /// Takes a plain string as the request data and passes it unchanged to
        /// Collection.GetCollectionUsers.
        /// </summary>
        [HttpPost]
        [ActionName("GetCollectionUsers")]
        public response<List<CollectionUsersList>> GetCollectionUsers([FromBody]request<string> collectionMessage)
        {
            response<List<CollectionUsersList>> response = new response<List<CollectionUsersList>>();
            checksession checksession = new checksession();
            CollectionUsersList outList = new CollectionUsersList();
            List<CollectionUsersList> collectionusers = new List<CollectionUsersList>();
            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();

            var viewId = string.Empty;
            var objectId = string.Empty;
            var requestType = string.Empty;
            var AssetType = string.Empty;
            try
            {
                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                   collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                collectionusers = col.GetCollectionUsers(collectionMessage.data);
                // An empty list is treated like null: the response goes back without data and
                // without a success status.
                if (collectionusers != null && collectionusers.Count > 0)
                {
                    response.data = collectionusers;
                    response.requeststatus = status.success;
                }

                return response;

            }
            catch (Exception ex)
            {
                // Exceptions are only logged. Control then leaves finally and reaches the last
                // return with the response as it stood.
                errorlogger.logerror(ex);
            }
            finally
            {
                checksession = null;
                col = null;

                if (karomidb != null)
                {
                    karomidb.Dispose();
                }
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }
            }
            return response;
        }

        /// <summary>
        /// Returns the CollectionUsers that Collection.GetUserCollection produces for the logged-in
        /// user. The request's data is not read.
        /// </summary>
        [HttpPost]
        [ActionName("GetUsersCollections")]
        public response<CollectionUsers> GetUsersCollections([FromBody]request<CollectionUsers> collectionMessage)
        {
            response<CollectionUsers> response = new response<CollectionUsers>();
            checksession checksession = new checksession();
            CollectionUsers outList = new CollectionUsers();
            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();

            var viewId = string.Empty;
            var objectId = string.Empty;
            var requestType = string.Empty;
            var AssetType = string.Empty;
            try
            {
                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                   collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                outList = col.GetUserCollection();
                // Any non-null result counts as success here, unlike the list actions, which also
                // require at least one entry.
                if (outList != null)
                {
                    response.data = outList;
                    response.requeststatus = status.success;
                }

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (karomidb != null)
                {
                    karomidb.Dispose();
                }
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }
            }

            return response;
        }

        /// <summary>
        /// Passes the string in the request data to Collection.GetCollectionsByUser and returns the
        /// resulting list.
        /// </summary>
        [HttpPost]
        [ActionName("GetCollectionsByUser")]
        public response<List<CollectionInfo>> GetCollectionsByUser([FromBody]request<string> userMessage)
        {
            response<List<CollectionInfo>> response = new response<List<CollectionInfo>>();
            checksession checksession = new checksession();
            List<CollectionInfo> outList = new List<CollectionInfo>();
            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();

            try
            {
                if (userMessage.sessionid == null || userMessage.sessionid == string.Empty ||
                   userMessage.companyid == null || userMessage.companyid == string.Empty)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(userMessage.sessionid, userMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                outList = col.GetCollectionsByUser(userMessage.data);
                // An empty list is reported the same way as a missing one, without data or a
                // success status.
                if (outList != null && outList.Count > 0)
                {
                    response.data = outList;
                    response.requeststatus = status.success;
                }

                return response;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);

            }
            finally
            {
                checksession = null;
                col = null;
                if (karomidb!=null)
                {
                    // This action calls close on the database handle before Dispose, and it also
                    // clears the locals afterwards.
                    karomidb.close();
                    karomidb.Dispose();
                }
                karomidb = null;
                if (loginuser!=null)
                {
                    loginuser.Dispose();
                }
                loginuser = null;
            }
            return response;
        }
        /// <summary>
        /// Returns the aggregate built by Collection.GetAggregate. The string in the request data
        /// is not used.
        /// </summary>
        [HttpPost]
        [ActionName("GetAggregates")]
        public response<AggregateCollection> GetAggregates([FromBody]request<string> collectionMessage)
        {
            response<AggregateCollection> response = new response<AggregateCollection>();
            checksession checksession = new checksession();
            AggregateCollection outList = new AggregateCollection();
            List<AggregateCollection> aggregates = new List<AggregateCollection>();
            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();
            var activeStatus = string.Empty;
            var objectId = string.Empty;
            var requestType = string.Empty;
            var AssetType = string.Empty;
            try
            {
                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                 collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                outList = col.GetAggregate();
                // A non-null aggregate is enough for success; nothing inside it is checked.
                if (outList != null)
                {
                    response.data = outList;
                    response.requeststatus = status.success;
                }

                return response;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                checksession = null;
                col = null;
                if (karomidb != null)
                {
                    karomidb.Dispose();
                }
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }
            }
            return response;
        }

        /// <summary>
        /// Converts the request data into an AggregateCollection and returns the response from
        /// Collection.AddAggregateCollection.
        /// </summary>
        [HttpPost]
        [ActionName("AddAggregates")]
        public response<AggregateCollection> AddAggregates([FromBody]request<jsonobject> collectionMessage)
        {
            response<AggregateCollection> response = new response<AggregateCollection>();
            checksession checksession = new checksession();

            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();
            object aggregate = new AggregateCollection();
            ObjectJsonConversion jsonobj = new ObjectJsonConversion();
            var AssetType = string.Empty;
            try
            {
                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
                    collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                // The next line casts the converted object to AggregateCollection, so any other
                // shape throws before the Collection call.
                jsonobj.JsontoObject(collectionMessage.data, out aggregate);
                response = col.AddAggregateCollection((AggregateCollection)aggregate);

                return response;
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. The response returned is the one created at the top,
                // because the assignment from AddAggregateCollection never completed, so the
                // client gets no status change and no error text.
                errorlogger.logerror(ex);
            }
            finally
            {
                checksession = null;
                col = null;
                if (karomidb != null)
                {
                    karomidb.Dispose();
                }
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }
            }

            return response;


        }

        /// <summary>
        /// Passes the string in the request data to Collection.AggregateCollections and returns the
        /// resulting list of CollectionTypeData.
        /// </summary>
        [HttpPost]
        [ActionName("AggregateCollections")]
        public response<List<CollectionTypeData>> AggregateCollections([FromBody] request<string> collectionMessage)
        {
            response<List<CollectionTypeData>> response = new response<List<CollectionTypeData>>();
            checksession checksession = new checksession();
            CollectionTypeData outList = new CollectionTypeData();
            List<CollectionTypeData> collectionslist = new List<CollectionTypeData>();
            Collection col = new Collection();
            karomidb karomidb = new karomidb();
            user loginuser = new user();

            var viewId = string.Empty;
            var objectId = string.Empty;
            var requestType = string.Empty;
            var AssetType = string.Empty;
            try
            {
                if (collectionMessage.sessionid == null || collectionMessage.sessionid == string.Empty ||
  collectionMessage.companyid == null || collectionMessage.companyid == string.Empty)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out karomidb, out loginuser);
                if (karomidb == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                if (loginuser == null)
                {
                    response.requeststatus = status.failure;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }
                col.db = karomidb;
                col.loggedinuser = loginuser;

                collectionslist = col.AggregateCollections(collectionMessage.data);
                // An empty list leaves the response without data and without a success status,
                // just like a null result.
                if (collectionslist != null && collectionslist.Count > 0)
                {
                    response.data = collectionslist;
                    response.requeststatus = status.success;
                }

                return response;

            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and the response reaches the caller through the
                // final return after finally has disposed the handle and user.
                errorlogger.logerror(ex);
            }
            finally
            {
                checksession = null;
                col = null;
                if (karomidb != null)
                {
                    karomidb.Dispose();
                }
                if (loginuser != null)
                {
                    loginuser.Dispose();
                }
            }
            return response;
        }
    }
}
