/*
 * Exposes four POST endpoints for DMS profile data: listing asset processors, adding a profile,
 * deleting a profile and listing resolutions. Each action runs the same sequence. It rejects a
 * request lacking a session or company id, resolves the two ids through checksession into a
 * database handle and a user, assigns both to a new ProfileJson, and wraps that object's result in
 * a response. Exceptions are logged and marked FAILED. The finally block releases the session
 * checker, database handle and user on every path, including early returns.
 */
using System;
using System.Net.Http;
using System.Web.Http;

namespace valrilio.Controllers.dms
{
    /// <summary>
    /// Keeps no fields, so no state is shared between requests; every action builds and releases
    /// its own session, database and user objects.
    /// </summary>
    public class ProfileController : ApiController
    {




        /// <summary>
        /// Fetches the asset processor list for the session's company.
        /// ProfileJson.GetAssetProcessorlists reports success through its return code and fills the
        /// list through an out argument.
        /// </summary>
        [System.Web.Http.ActionName("GetAssetProcessorlists")]
        [System.Web.Http.HttpPost]
        public Fendetec.Artwork.response<Fendetec.Version5.DMS.Profile.assetprocessorDetails> GetAssetProcessorlists([FromBody]Fendetec.Version5.Session.request<string> processorRequest)
        {
            // Created before the try so that each early return and the catch block have an object
            // to fill in and return.
            Fendetec.Artwork.response<Fendetec.Version5.DMS.Profile.assetprocessorDetails> response = new Fendetec.Artwork.response<Fendetec.Version5.DMS.Profile.assetprocessorDetails>();

            Fendetec.Version5.Session.checksession checksession = new Fendetec.Version5.Session.checksession();
            // Both this instance and the user below are replaced by the out arguments of
            // getsessionbyid. If the method returns before that call, the finally block still
            // closes and disposes these initial objects.
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            Fendetec.Version5.DMS.Profile.assetprocessorDetails list = new Fendetec.Version5.DMS.Profile.assetprocessorDetails();
            try
            {
                // Both ids must be non-null and non-empty. On this path only errormessage is set,
                // and requeststatus keeps whatever value the response constructor gave it.
                if (processorRequest.sessionid == null || processorRequest.sessionid == "" || processorRequest.companyid == null || processorRequest.companyid == "")
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                // The two checks that follow turn a null db or a null user from this call into
                // AUTHENTICATIONFAILED. db is tested first, so a request missing both reports
                // SESSIONDB_INVALID.
                checksession.getsessionbyid(processorRequest.sessionid, processorRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                if (loggedinuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                // ProfileJson works against the db and loggedinuser assigned to it, so both must
                // be set before any of its methods run.
                Fendetec.Version5.DMS.Profile.ProfileJson profileJson = new Fendetec.Version5.DMS.Profile.ProfileJson();
                profileJson.db = db;
                profileJson.loggedinuser = loggedinuser;

                // Zero means success. Any other value becomes FAILED with a fixed message.
                int ret = profileJson.GetAssetProcessorlists(out list);
                if (ret != 0)
                {
                    response.errormessage = "Error while getting AssetProcessorlist";
                    response.requeststatus = Fendetec.Artwork.status.FAILED;
                }
                else
                {
                    response.requeststatus = Fendetec.Artwork.status.SUCCESS;
                }
                // The list is attached on both outcomes, so a FAILED response may still carry
                // whatever the out argument returned.
                response.data = list;
            }
            catch (Exception ex)
            {
                // Only the log receives the exception. errormessage stays unset, so the caller
                // sees just the FAILED status.
                Fendetec.Util.errorlogger.logerror(ex);
                response.requeststatus = Fendetec.Artwork.status.FAILED;
                return response;
            }
            finally
            {
                // This runs after every return in the method, including the early ones, so each
                // exit releases the session checker.
                checksession.Dispose();
                checksession = null;
                // Here the handle is released with close(), while addprofile and deleteprofile
                // call Dispose on it.
                if (db != null)
                    db.close();
                db = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                list = null;
            }
            return response;
        }

        /// <summary>
        /// Converts the posted jsonobject into a profiledetail and stores it through
        /// ProfileJson.Addprofile. The response built by Addprofile is returned as is, so its
        /// status and message come from that method.
        /// </summary>
        [System.Web.Http.ActionName("addprofile")]
        [System.Web.Http.HttpPost]
        public Fendetec.Artwork.response<Fendetec.Version5.DMS.Profile.profiledetail> addprofile([FromBody]Fendetec.Version5.Session.request<Fendetec.Version5.Object.jsonobject> profileJson)
        {
            Fendetec.Artwork.response<Fendetec.Version5.DMS.Profile.profiledetail> response = new Fendetec.Artwork.response<Fendetec.Version5.DMS.Profile.profiledetail>();

            Fendetec.Version5.Session.checksession checksession = new Fendetec.Version5.Session.checksession();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            Fendetec.Version5.DMS.Profile.profiledetail profileDetail = new Fendetec.Version5.DMS.Profile.profiledetail();
            Fendetec.Version5.DMS.Profile.ProfileJson process = new Fendetec.Version5.DMS.Profile.ProfileJson();
            Fendetec.Version5.Object.ObjectJsonConversion objJsonConversion = new Fendetec.Version5.Object.ObjectJsonConversion();

            try
            {
                if (profileJson.sessionid == null || profileJson.sessionid == "" || profileJson.companyid == null || profileJson.companyid == "")
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                checksession.getsessionbyid(profileJson.sessionid, profileJson.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                if (loggedinuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                // JsontoObject fills profileDetail through an out argument, replacing the instance
                // created above.
                objJsonConversion.JsontoObject(profileJson.data, out profileDetail);

                process.db = db;
                process.loggedinuser = loggedinuser;

                // The local response is replaced by the one from Addprofile. If Addprofile throws,
                // the catch block marks the original response object instead.
                response = process.Addprofile(profileDetail);

                return response;

            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
                response.requeststatus = Fendetec.Artwork.status.FAILED;
                return response;

            }
            finally
            {
                // A return value is evaluated before finally runs, so setting response to null
                // here does not change what the caller receives.
                response = null;
                checksession.Dispose();
                checksession = null;
                if (db != null)
                    db.Dispose();
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                process = null;
                profileDetail = null;
                objJsonConversion = null;
            }
        }

        /// <summary>
        /// Deletes a profile by passing the request's data string unchanged to
        /// ProfileJson.DeleteProfile and returning its response&lt;int&gt; directly.
        /// </summary>
        [System.Web.Http.ActionName("deleteprofile")]
        [System.Web.Http.HttpPost]
        public Fendetec.Artwork.response<int> deleteprofile([FromBody]Fendetec.Version5.Session.request<string> profileJson)
        {
            Fendetec.Artwork.response<int> response = new Fendetec.Artwork.response<int>();

            Fendetec.Version5.Session.checksession checksession = new Fendetec.Version5.Session.checksession();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            Fendetec.Version5.DMS.Profile.ProfileJson process = new Fendetec.Version5.DMS.Profile.ProfileJson();

            try
            {
                if (profileJson.sessionid == null || profileJson.sessionid == "" || profileJson.companyid == null || profileJson.companyid == "")
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                checksession.getsessionbyid(profileJson.sessionid, profileJson.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                if (loggedinuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                process.db = db;
                process.loggedinuser = loggedinuser;

                // Status, message and data all come from DeleteProfile. This action adds nothing
                // to them on success.
                response = process.DeleteProfile(profileJson.data);

                return response;

            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
                response.requeststatus = Fendetec.Artwork.status.FAILED;
                return response;

            }
            finally
            {
                checksession.Dispose();
                checksession = null;
                // Dispose is used here for the database handle, as in addprofile. The two list
                // actions call close() instead.
                if (db != null)
                    db.Dispose();
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                process = null;
            }
        }

        /// <summary>
        /// Fetches resolution details with the same steps as GetAssetProcessorlists, calling
        /// ProfileJson.GetResolutionlists instead.
        /// </summary>
        [System.Web.Http.ActionName("GetResolutionLists")]
        [System.Web.Http.HttpPost]
        public Fendetec.Artwork.response<Fendetec.Version5.DMS.Profile.ResolutionDetails> GetResolutionLists([FromBody]Fendetec.Version5.Session.request<string> ResponseRequest)
        {
            Fendetec.Artwork.response<Fendetec.Version5.DMS.Profile.ResolutionDetails> response = new Fendetec.Artwork.response<Fendetec.Version5.DMS.Profile.ResolutionDetails>();

            Fendetec.Version5.Session.checksession checksession = new Fendetec.Version5.Session.checksession();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            Fendetec.Version5.DMS.Profile.ResolutionDetails list = new Fendetec.Version5.DMS.Profile.ResolutionDetails();
            try
            {
                if (ResponseRequest.sessionid == null || ResponseRequest.sessionid == "" || ResponseRequest.companyid == null || ResponseRequest.companyid == "")
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                checksession.getsessionbyid(ResponseRequest.sessionid, ResponseRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                if (loggedinuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                Fendetec.Version5.DMS.Profile.ProfileJson profileJson = new Fendetec.Version5.DMS.Profile.ProfileJson();
                profileJson.db = db;
                profileJson.loggedinuser = loggedinuser;

                // A nonzero return code becomes FAILED, and the list is attached afterwards
                // whatever the code was.
                int ret = profileJson.GetResolutionlists(out list);
                if (ret != 0)
                {
                    response.errormessage = "Error while getting AssetProcessorlist";
                    response.requeststatus = Fendetec.Artwork.status.FAILED;
                }
                else
                {
                    response.requeststatus = Fendetec.Artwork.status.SUCCESS;
                }
                response.data = list;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
                response.requeststatus = Fendetec.Artwork.status.FAILED;
                return response;
            }
            finally
            {
                // Releases the same three session objects as GetAssetProcessorlists, closing
                // rather than disposing the database handle.
                checksession.Dispose();
                checksession = null;
                if (db != null)
                    db.close();
                db = null;
                if (loggedinuser != null)
                    loggedinuser.Dispose();
                loggedinuser = null;
                list = null;
            }
            return response;
        }


    }
}
