/*
 * Exposes three POST actions over the asset processor: two read extension lists and one adds an
 * extension. Each action checks that the request's sessionid and companyid are neither null nor
 * empty, resolves them into a database handle and user through checksession.getsessionbyid, and
 * stops with an error response if either comes back null. The database and user are then assigned
 * to an AssetprocessorJson instance before its method is called, so that object works against the
 * caller's session. The outcome travels back in a response<T> whose requeststatus and errormessage
 * describe it, and each action's finally block releases the database and user on every exit path.
 */
using Fendetec.Artwork;
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5.DMS.Assetprocessor;
using Fendetec.Version5.Object;
using Fendetec.Version5.Session;
using System;
using System.Web;
using System.Web.Http;

namespace valrilio.Controllers.dms
{
    /// <summary>
    /// Web API controller with no fields. Every action creates its own session, database and user
    /// objects for the request, so nothing carries over between calls.
    /// </summary>
    public class AssetProcessorController : ApiController
    {
        /// <summary>
        /// Gets the extension lists available in asset Processor
        /// </summary>
        [HttpPost]
        [ActionName("GetAssetExtensionlists")]
        public response<assetextensionDetails> GetAssetExtensionlists([FromBody]request<string> extensionRequest)
        {
            response<assetextensionDetails> result = new response<assetextensionDetails>();
            assetextensionDetails assetextResult = new assetextensionDetails();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user user = new user();
            try
            {
                // This first guard returns without setting requeststatus, so the caller gets only
                // the "session Empty" message with the default status. The checks after the lookup
                // mark status.error.
                if (null == extensionRequest.sessionid || "" == extensionRequest.sessionid || null == extensionRequest.companyid || "" == extensionRequest.companyid)
                {
                    result.errormessage = "session Empty";
                    return result;
                }
                // getsessionbyid replaces the db and user created above through its out
                // parameters. A null in either one after this call ends the request.
                session.getsessionbyid(extensionRequest.sessionid, extensionRequest.companyid, out db, out user);
                if (null == db)
                {
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    result.requeststatus = status.error;
                    return result;
                }
                if (null == user)
                {
                    result.errormessage = "DMS.SESSIONUSER_INVALID";
                    result.requeststatus = status.error;
                    return result;
                }
                // The processor is given the session's database and user before any call is made
                // on it.
                AssetprocessorJson assetprocessor = new AssetprocessorJson
                {
                    db = db,
                    loggedinuser = user
                };
                // A return of 0 counts as success. Any other value is reported as status.failure,
                // but whatever the call left in assetextResult is still placed in data below.
                if (0 != assetprocessor.Getextensionslist(out assetextResult))
                {
                    result.errormessage = "Error while getting Extension list";
                    result.requeststatus = status.failure;
                }
                else
                {
                    result.requeststatus = status.success;
                }
                result.data = assetextResult;
                return result;
            }
            catch (Exception ex)
            {
                // An exception marks the response failed with no error message and no data,
                // because data is only set on the normal path.
                errorlogger.logerror(ex);
                result.requeststatus = status.failure;
                return result;
            }
            finally
            {
                // Runs on every exit, including the early returns after validation. The null
                // checks are needed because getsessionbyid can leave db or user null.
                session.Dispose();
                session = null;
                if (null != db)
                {
                    db.close();
                }
                db = null;
                if (null != user)
                {
                    user.Dispose();
                }
                user = null;
                assetextResult = null;
            }
        }

        /// <summary>
        /// Get Assetprocessor ExtensionList
        /// </summary>
        [HttpPost]
        [ActionName("GetAssetprocessorExtensions")]
        public response<assetextensionDetails> GetAssetprocessorExtensions([FromBody]request<string> extMessage)
        {
            response<assetextensionDetails> result = new response<assetextensionDetails>();
            checksession session = new checksession();
            assetextensionDetails extResult = new assetextensionDetails();
            AssetprocessorJson assetprocessor = new AssetprocessorJson();
            karomidb db = new karomidb();
            user user = new user();
            string data = string.Empty;
            try
            {
                // An empty session id or company id is reported here with the same
                // DMS.SESSIONDB_INVALID key as a failed database lookup.
                if (null == extMessage.sessionid || "" == extMessage.sessionid || null == extMessage.companyid || "" == extMessage.companyid)
                {
                    result.requeststatus = status.error;
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    return result;
                }
                session.getsessionbyid(extMessage.sessionid, extMessage.companyid, out db, out user);
                if (null == db)
                {
                    result.requeststatus = status.error;
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    return result;
                }
                if (null == user)
                {
                    result.requeststatus = status.error;
                    result.errormessage = "DMS.SESSIONUSER_INVALID";
                    return result;
                }
                // The request's data string is passed unchanged as the argument to
                // GetAssetprocessorextensionlist.
                data = extMessage.data;
                assetprocessor.db = db;
                assetprocessor.loggedinuser = user;
                // The call's return value is not examined. Success is decided only by whether
                // extResult comes back non-null.
                assetprocessor.GetAssetprocessorextensionlist(data, out extResult);
                // When extResult is null, the response keeps its default status and has no data.
                if (null != extResult)
                {
                    result.data = extResult;
                    result.requeststatus = status.success;
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. The return sits after the finally block, so the
                // response goes out with whatever fields were set before the throw.
                errorlogger.logerror(ex);
            }
            finally
            {
                session.Dispose();
                session = null;
                if (null != db)
                {
                    db.close();
                }
                db = null;
                if (null != user)
                {
                    user.Dispose();
                }
                user = null;
            }
            return result;
        }

        /// <summary>
        /// Add Assetprocessor extension
        /// </summary>
        [HttpPost]
        [ActionName("AddAssetExtension")]
        public response<AssetprocessorExtensions> AddAssetExtension([FromBody]request<jsonobject> extensionMessage)
        {
            response<AssetprocessorExtensions> result = new response<AssetprocessorExtensions>();
            checksession session = new checksession();
            AssetprocessorExtensions assetextensions = new AssetprocessorExtensions();
            AssetprocessorJson assetprocessor = new AssetprocessorJson();
            karomidb db = new karomidb();
            user user = new user();
            // Starts as an empty AssetprocessorExtensions, and JsontoObject overwrites it from the
            // request's jsonobject payload.
            object obj = new AssetprocessorExtensions();
            ObjectJsonConversion objectjson = new ObjectJsonConversion();
            try
            {
                if (null == extensionMessage.sessionid || "" == extensionMessage.sessionid || null == extensionMessage.companyid || "" == extensionMessage.companyid)
                {

                    result.requeststatus = status.error;
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    return result;
                }
                session.getsessionbyid(extensionMessage.sessionid, extensionMessage.companyid, out db, out user);
                if (null == db)
                {
                    result.requeststatus = status.error;
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    return result;
                }
                if (null == user)
                {
                    result.requeststatus = status.error;
                    result.errormessage = "DMS.SESSIONUSER_INVALID";
                    return result;
                }
                assetprocessor.db = db;
                assetprocessor.loggedinuser = user;
                // The converted object is cast to AssetprocessorExtensions before it is added. If
                // the payload yields some other type, the cast throws and the catch reports the
                // exception.
                objectjson.JsontoObject(extensionMessage.data, out obj);
                // A return of 0 means the extension was added. Any other value becomes
                // status.failure with no message.
                if (0 == assetprocessor.AddAssetprocessorExtension((AssetprocessorExtensions)obj))
                {
                    result.requeststatus = status.success;
                }
                else
                {
                    result.requeststatus = status.failure;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Unlike the two read actions, this one copies the exception message into
                // errormessage for the caller.
                errorlogger.logerror(ex, ex.StackTrace);
                result.requeststatus = status.failure;
                result.errormessage = ex.Message;
                return result;
            }
            finally
            {
                // In this action the database is released through Dispose, and the session
                // reference is only cleared.
                session = null;
                assetprocessor = null;
                if (null != db)
                {
                    db.Dispose();
                }
                if (null != user)
                {
                    user.Dispose();
                }
            }
        }
    }
}
