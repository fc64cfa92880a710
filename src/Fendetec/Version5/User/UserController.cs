/*
 * Exposes user-administration operations as HTTP POST actions: time-zone and language options,
 * adding and editing users, locking, unlocking, activating and deactivating them, a dashboard of
 * user counts, the password policy, profile details and password changes. Each action first
 * requires a non-empty session id and company id, then asks checksession for the database handle
 * and logged-in user tied to that session, and stops with LOGIN_INVALID if either comes back null.
 * The handle and user are then handed to a UserJson, UserProfile or ObjectJsonConversion worker,
 * whose integer result or response decides the status and data returned. Each action releases the
 * session, database and user objects in a finally block, so cleanup runs on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using Fendetec.Version5.Session;
using Fendetec.Artwork;
using Fendetec.Util;
using Fendetec.Version5.Object;
using Fendetec.Security;

namespace Fendetec.Version5.User
{
    /// <summary>
    /// Holds no fields, so every action builds its own session, database and user objects per
    /// request and shares no state with other calls.
    /// </summary>
    public class UserController : ApiController
    {
        // GetTimeZoneLanguageOptions
        [HttpPost]
        [ActionName("GetGeoLanguageDetails")]
        public response<TimeZoneLanguageDetails> GetGeoLanguageDetails([FromBody] request<string> geoRequest)
        {
            // Answers with the time-zone and language options visible to the session's user, built
            // by UserJson.GetTimeZoneLanguageOptions.
            response<TimeZoneLanguageDetails> response = new response<TimeZoneLanguageDetails>();
            TimeZoneLanguageDetails tlist = new TimeZoneLanguageDetails();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            int iRetVal = -1;
            try
            {
                // A null or empty session id or company id returns at once with only errormessage
                // set; requeststatus keeps whatever value a new response carries, unlike the
                // LOGIN_INVALID cases below.
                if ((geoRequest.sessionid == null) || (geoRequest.sessionid == "")
                            || (geoRequest.companyid == null) || (geoRequest.companyid == ""))
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                // The db and loginuser objects created above are replaced by whatever this call
                // hands back through its out parameters, so the null checks that follow test the
                // session lookup and not those initial objects.
                Sess.getsessionbyid(geoRequest.sessionid, geoRequest.companyid, out db, out loginuser);
                // The database handle is checked before the user, so a session with neither
                // reports SESSIONDB_INVALID rather than SESSIONUSER_INVALID.
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                else if (loginuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                // The worker only knows which database and user to act for through these two
                // properties, so they must be set before any of its methods is called.
                UserJson user = new UserJson();
                user.db = db;
                user.loggedinuser = loginuser;
                // A result of 0 counts as success; any other value, including -1, leads to
                // ERROR_UNKNOWN below.
                iRetVal = user.GetTimeZoneLanguageOptions(out tlist);
                if (iRetVal != 0)
                {
                    response.errormessage = "Error while getting GetGeoLanguageDetails";
                    response.requeststatus = status.ERROR_UNKNOWN;
                }
                // Status OK is set only when the lookup succeeded, and data holds whatever tlist
                // was given.
                else
                    response.requeststatus = status.OK;
                response.data = tlist;
               
              
              
               
                // This return value is fixed before the finally block runs, so setting tlist to
                // null there does not clear the data already placed in the response.
                return response;

               
            }
            catch (Exception Ex)
            {
                // Any exception is logged and reported as ERROR_UNKNOWN, keeping whatever
                // errormessage was set before the throw.
                errorlogger.logerror(Ex);
                response.requeststatus = status.ERROR_UNKNOWN;
                return response;
            }
            finally
            {
                // Cleanup runs on every exit, including the early returns for empty or invalid
                // sessions; db and loginuser are checked for null because the session lookup may
                // have returned null for them.
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
                tlist = null;
            }
        }

        // AddUser
        [HttpPost]
        [ActionName("AddUser")]
        public response<int> AddUser([FromBody] request<jsonobject> userRequest)
        {
            // Adds a user described by the request's JSON data and returns the numeric result of
            // UserJson.AddUser together with its message text.
            response<int> response = new response<int>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            int iRetVal = -1;
            string sreturnvalue = string.Empty;
            // Declared as object because JsontoObject hands back its result through an object out
            // parameter; it is cast to UserJson only after conversion reports success.
            object userJson = new UserJson();
            UserJson userObject = new UserJson();
            ObjectJsonConversion objConv = new ObjectJsonConversion();

            try
            {
                if ((userRequest.sessionid == null) || (userRequest.sessionid == "")
                           || (userRequest.companyid == null) || (userRequest.companyid == ""))
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                Sess.getsessionbyid(userRequest.sessionid, userRequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                else if (loginuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                // When data is null, no branch runs, control reaches the return after the finally
                // block, and the response goes back with no status or data set here.
                if (userRequest.data != null)
                {
                    objConv.db = db;
                    objConv.loggedinuser = loginuser;
                    // Conversion turns the JSON body into an object; a result of -1 marks failure
                    // and sends control to the 8965 branch below.
                    iRetVal = objConv.JsontoObject(userRequest.data, out userJson);

                    if ((iRetVal != -1) && (objConv != null))
                    {
                        // The converted object is assumed to be a UserJson; any other type raises
                        // an InvalidCastException, which the catch block reports as ERROR_UNKNOWN.
                        userObject = (UserJson)userJson;
                        userObject.db = db;
                        userObject.loggedinuser = loginuser;
                        string returnValue = string.Empty;
                        // AddUser reports failure with -1 and passes back a message through
                        // returnValue, which is copied into errormessage even when the call
                        // succeeds.
                        iRetVal = userObject.AddUser(out returnValue);
                        if (iRetVal != -1)
                        {
                            // A success code of 0 is sent to the caller as 14, while any other
                            // value except -1 is passed through unchanged; for example 0 becomes
                            // 14 and 5 stays 5.
                            if (iRetVal == 0)
                                iRetVal = 14;
                           
                            // Any result other than -1 is treated as OK, so callers must read
                            // data, and not requeststatus alone, to tell outcomes apart.
                            response.requeststatus = status.OK;
                            response.errormessage = returnValue;
                            response.data = iRetVal;
                            return response;
                        }
                    }
                    else
                    {
                        // Failed JSON conversion is reported as ERROR_UNKNOWN with the fixed code
                        // 8965 in data, the same code the other JSON-driven actions use for this
                        // case.
                        iRetVal = 8965;
                        response.requeststatus = Fendetec.Artwork.status.ERROR_UNKNOWN;
                        response.data = iRetVal;
                        return response;
                    }
                }
          
               
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                response.requeststatus = status.ERROR_UNKNOWN;
                return response;
            }
            finally
            {
                // Besides the session, database and user, this cleanup disposes the converter and
                // the UserJson; when conversion succeeded, userObject is the instance produced by
                // JsontoObject, not the one created at the top.
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
                userJson = null;
                objConv.Dispose();
                objConv = null;
                userObject.Dispose();
                userObject = null;

            }
            // Reached when data was null or when AddUser returned -1; in both cases no status or
            // data was set in the try block.
            return response;
        }

        //EditUser
        [HttpPost]
        [ActionName("EditUser")]
        public response<int> EditUser([FromBody] request<jsonobject> userRequest)
        {
            // Edits an existing user from the request's JSON data, following the same conversion
            // and result handling as AddUser except that the result code is passed through without
            // remapping.
            response<int> responseInt = new response<int>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            int iRetVal = -1;
            string returnval = string.Empty;
            object userJson = new UserJson();
            UserJson userObject = new UserJson();
            ObjectJsonConversion objConv = new ObjectJsonConversion();

            try
            {
                if ((userRequest.sessionid == null) || (userRequest.sessionid == "")
                           || (userRequest.companyid == null) || (userRequest.companyid == ""))
                {
                    responseInt.errormessage = "session Empty";
                    return responseInt;
                }
                Sess.getsessionbyid(userRequest.sessionid, userRequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    responseInt.errormessage = "DMS.SESSIONDB_INVALID"; responseInt.requeststatus = status.LOGIN_INVALID; return responseInt;
                }
                else if (loginuser == null)
                {
                    responseInt.errormessage = "DMS.SESSIONUSER_INVALID"; responseInt.requeststatus = status.LOGIN_INVALID; return responseInt;
                }
                // A null data field skips the edit entirely and falls through to the return after
                // the finally block.
                if (userRequest.data != null)
                {
                    objConv.db = db;
                    objConv.loggedinuser = loginuser;
                    iRetVal = objConv.JsontoObject(userRequest.data, out userJson);

                    if ((iRetVal != -1) && (objConv != null))
                    {
                        userObject = (UserJson)userJson;
                        userObject.db = db;
                        userObject.loggedinuser = loginuser;
                        string returnValue = string.Empty;
                        // EditUser uses -1 as its failure value; every other result is returned to
                        // the caller as-is in data.
                        iRetVal = userObject.EditUser(out returnValue);
                        if (iRetVal != -1)
                        {

                            // The message produced by EditUser is returned in errormessage even on
                            // success, so a non-empty message does not by itself mean failure.
                            responseInt.requeststatus = status.OK;
                            responseInt.errormessage = returnValue;
                            responseInt.data = iRetVal;
                            return responseInt;
                        }
                    }
                    else
                    {
                        // Conversion failure yields ERROR_UNKNOWN with 8965 in data, matching
                        // AddUser.
                        iRetVal = 8965;
                        responseInt.requeststatus = Fendetec.Artwork.status.ERROR_UNKNOWN;
                        responseInt.data = iRetVal;
                        return responseInt;
                    }
                }
              
               
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                responseInt.requeststatus = status.ERROR_UNKNOWN;
                return responseInt;
            }
            finally
            {
                // The converter and the UserJson worker are disposed here along with the session
                // objects, so they must not be kept beyond this request.
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
                userJson = null;
                objConv.Dispose();
                objConv = null;
                userObject.Dispose();
                userObject = null;
               
            }
            // Reached when data was null or EditUser returned -1, returning the response without a
            // status set by this method.
            return responseInt;
        }

        //UnlockUser
        [HttpPost]
        [ActionName("UnlockUser")]
        public response<int> UnlockUser([FromBody] request<jsonobject> userRequest)
        {
            // Unlocks the user described by the request's JSON data through UserJson.UnlockUser
            // and returns its result code and message.
            response<int> responseInt = new response<int>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            int iRetVal = -1;
            string returnval = string.Empty;
            object userJson = new UserJson();
            ObjectJsonConversion objConv = new ObjectJsonConversion();
            UserJson userObject = new UserJson();
            try
            {
                if ((userRequest.sessionid == null) || (userRequest.sessionid == "")
                           || (userRequest.companyid == null) || (userRequest.companyid == ""))
                {
                    responseInt.errormessage = "session Empty";
                    return responseInt;
                }
                Sess.getsessionbyid(userRequest.sessionid, userRequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    responseInt.errormessage = "DMS.SESSIONDB_INVALID"; responseInt.requeststatus = status.LOGIN_INVALID; return responseInt;
                }
                else if (loginuser == null)
                {
                    responseInt.errormessage = "DMS.SESSIONUSER_INVALID"; responseInt.requeststatus = status.LOGIN_INVALID; return responseInt;
                }
                if (userRequest.data != null)
                {
                    objConv.db = db;
                    objConv.loggedinuser = loginuser;
                    // The converted object must be a UserJson whose own fields identify the user
                    // to unlock; a cast failure ends in the catch block.
                    iRetVal = objConv.JsontoObject(userRequest.data, out userJson);

                    if ((iRetVal != -1) && (objConv != null))
                    {
                        string returnValue = string.Empty;
                        userObject = (UserJson)userJson;
                        userObject.db = db;
                        userObject.loggedinuser = loginuser;
                        // As with the other state-changing actions, only -1 is read as failure;
                        // any other code becomes an OK response carrying that code.
                        iRetVal = userObject.UnlockUser(out returnValue);
                        if (iRetVal != -1)
                        {
                            // The returned message is placed in errormessage before the status is
                            // set; order here has no effect since both are plain assignments.
                            responseInt.errormessage = returnValue;
                            responseInt.requeststatus = status.OK;
                            responseInt.data = iRetVal;
                            return responseInt;
                        }
                    }
                    else
                    {
                        iRetVal = 8965;
                        responseInt.requeststatus = Fendetec.Artwork.status.ERROR_UNKNOWN;
                        responseInt.data = iRetVal;
                        return responseInt;
                    }
                }
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                responseInt.requeststatus = status.ERROR_UNKNOWN;
                return responseInt;
            }
            finally
            {
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
                userJson = null;
                objConv.Dispose();
                objConv = null;
                userObject.Dispose();
                userObject = null;

            }
            // Reached only when data is null or UnlockUser returned -1.
            return responseInt;
        }

        // LockUser
        [HttpPost]
        [ActionName("LockUser")]
        public response<int> LockUser([FromBody] request<jsonobject> userRequest)
        {
            // Locks the user described by the request's JSON data through UserJson.LockUser,
            // mirroring UnlockUser step for step.
            response<int> responseInt = new response<int>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            int iRetVal = -1;
            string returnval = string.Empty;
            object userJson = new UserJson();
            ObjectJsonConversion objConv = new ObjectJsonConversion();
            UserJson userObject = new UserJson();
            try
            {
                if ((userRequest.sessionid == null) || (userRequest.sessionid == "")
                           || (userRequest.companyid == null) || (userRequest.companyid == ""))
                {
                    responseInt.errormessage = "session Empty";
                    return responseInt;
                }
                Sess.getsessionbyid(userRequest.sessionid, userRequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    responseInt.errormessage = "DMS.SESSIONDB_INVALID"; responseInt.requeststatus = status.LOGIN_INVALID; return responseInt;
                }
                else if (loginuser == null)
                {
                    responseInt.errormessage = "DMS.SESSIONUSER_INVALID"; responseInt.requeststatus = status.LOGIN_INVALID; return responseInt;
                }
                if (userRequest.data != null)
                {
                    objConv.db = db;
                    objConv.loggedinuser = loginuser;
                    iRetVal = objConv.JsontoObject(userRequest.data, out userJson);

                    if ((iRetVal != -1) && (objConv != null))
                    {
                        string returnValue = string.Empty;
                        userObject = (UserJson)userJson;
                        userObject.db = db;
                        userObject.loggedinuser = loginuser;
                        // A result other than -1 is returned with status OK and the message from
                        // LockUser in errormessage.
                        iRetVal = userObject.LockUser(out returnValue);
                        if (iRetVal != -1)
                        {
                            responseInt.errormessage = returnValue;
                            responseInt.requeststatus = status.OK;
                            responseInt.data = iRetVal;
                            return responseInt;
                        }
                    }
                    else
                    {
                        // JSON conversion failure gives ERROR_UNKNOWN with 8965 in data.
                        iRetVal = 8965;
                        responseInt.requeststatus = Fendetec.Artwork.status.ERROR_UNKNOWN;
                        responseInt.data = iRetVal;
                        return responseInt;
                    }
                }
               
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                responseInt.requeststatus = status.ERROR_UNKNOWN;
                return responseInt;
            }
            finally
            {
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
                userJson = null;
                objConv.Dispose();
                objConv = null;
                userObject.Dispose();
                userObject = null;
                
            }
            // Reached only when data is null or LockUser returned -1.
            return responseInt;
        }

        // ActiveUser
        [HttpPost]
        [ActionName("ActiveUser")]
        public response<int> ActiveUser([FromBody] request<jsonobject> userRequest)
        {
            // Activates the user described by the request's JSON data; the action is named
            // ActiveUser but calls UserJson.ActivateUser.
            response<int> responseInt = new response<int>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            int iRetVal = -1;
            string returnval = string.Empty;
            object userJson = new UserJson();
            ObjectJsonConversion objConv = new ObjectJsonConversion();
            UserJson userObject = new UserJson();
            try
            {
                if ((userRequest.sessionid == null) || (userRequest.sessionid == "")
                           || (userRequest.companyid == null) || (userRequest.companyid == ""))
                {
                    responseInt.errormessage = "session Empty";
                    return responseInt;
                }
                Sess.getsessionbyid(userRequest.sessionid, userRequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    responseInt.errormessage = "DMS.SESSIONDB_INVALID"; responseInt.requeststatus = status.LOGIN_INVALID; return responseInt;
                }
                else if (loginuser == null)
                {
                    responseInt.errormessage = "DMS.SESSIONUSER_INVALID"; responseInt.requeststatus = status.LOGIN_INVALID; return responseInt;
                }
                if (userRequest.data != null)
                {
                    objConv.db = db;
                    objConv.loggedinuser = loginuser;
                    iRetVal = objConv.JsontoObject(userRequest.data, out userJson);

                    if ((iRetVal != -1) && (objConv != null))
                    {
                        string returnValue = string.Empty;
                        userObject = (UserJson)userJson;
                        userObject.db = db;
                        userObject.loggedinuser = loginuser;
                        // ActivateUser returns -1 on failure; any other result is passed to the
                        // caller unchanged with status OK.
                        iRetVal = userObject.ActivateUser(out returnValue);
                        if (iRetVal != -1)
                        {
                            responseInt.errormessage = returnValue;
                            responseInt.requeststatus = status.OK;
                            responseInt.data = iRetVal;
                            return responseInt;
                        }
                    }
                    else
                    {
                        iRetVal = 8965;
                        responseInt.requeststatus = Fendetec.Artwork.status.ERROR_UNKNOWN;
                        responseInt.data = iRetVal;
                        return responseInt;
                    }
                }
              
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                responseInt.requeststatus = status.ERROR_UNKNOWN;
                return responseInt;
            }
            finally
            {
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
                userJson = null;
                objConv.Dispose();
                objConv = null;
                userObject.Dispose();
                userObject = null;
              
            }
            // Reached only when data is null or ActivateUser returned -1.
            return responseInt;
        }

        // DeactiveUser
        [HttpPost]
        [ActionName("DeactiveUser")]
        public response<int> DeactiveUser([FromBody] request<jsonobject> userRequest)
        {
            // Deactivates the user described by the request's JSON data; the action is named
            // DeactiveUser but calls UserJson.DeactivateUser.
            response<int> responseInt = new response<int>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            int iRetVal = -1;
            string returnval = string.Empty;
            object userJson = new UserJson();
            ObjectJsonConversion objConv = new ObjectJsonConversion();
            UserJson userObject = new UserJson();
            try
            {
                if ((userRequest.sessionid == null) || (userRequest.sessionid == "")
                           || (userRequest.companyid == null) || (userRequest.companyid == ""))
                {
                    responseInt.errormessage = "session Empty";
                    return responseInt;
                }
                Sess.getsessionbyid(userRequest.sessionid, userRequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    responseInt.errormessage = "DMS.SESSIONDB_INVALID"; responseInt.requeststatus = status.LOGIN_INVALID; return responseInt;
                }
                else if (loginuser == null)
                {
                    responseInt.errormessage = "DMS.SESSIONUSER_INVALID"; responseInt.requeststatus = status.LOGIN_INVALID; return responseInt;
                }
                if (userRequest.data != null)
                {
                    objConv.db = db;
                    objConv.loggedinuser = loginuser;
                    iRetVal = objConv.JsontoObject(userRequest.data, out userJson);

                    if ((iRetVal != -1) && (objConv != null))
                    {
                        userObject = (UserJson)userJson;
                        string returnValue = string.Empty;
                        userObject.db = db;
                        userObject.loggedinuser = loginuser;
                        // DeactivateUser returns -1 on failure; any other result is passed to the
                        // caller unchanged with status OK.
                        iRetVal = userObject.DeactivateUser(out returnValue);
                        if (iRetVal != -1)
                        {
                            responseInt.errormessage = returnValue;
                            responseInt.requeststatus = status.OK;
                            responseInt.data = iRetVal;
                            return responseInt;
                        }
                    }
                    else
                    {
                        iRetVal = 8965;
                        responseInt.requeststatus = Fendetec.Artwork.status.ERROR_UNKNOWN;
                        responseInt.data = iRetVal;
                        return responseInt;
                    }
                }
              
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                responseInt.requeststatus = status.ERROR_UNKNOWN;
                return responseInt;
            }
            finally
            {
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
                userJson = null;
                objConv.Dispose();
                objConv = null;
                userObject.Dispose();
                userObject = null;
               
            }
            // Reached only when data is null or DeactivateUser returned -1.
            return responseInt;
        }

        // GetDashBoard
        [HttpPost]
        [ActionName("GetDashBoard")]
        public response<UserDashboard> GetDashBoard([FromBody] request<string> dashboardRequest)
        {
            // Builds a dashboard of four tenant user counts, total, active, deactivated and
            // locked, each read as a string from a separate UserJson call.
            response<UserDashboard> response = new response<UserDashboard>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            UserDashboard dashboard = new UserDashboard();
            // Starts as null so the finally block can tell whether the worker was ever created; an
            // early return for a bad session leaves it null and skips its disposal.
            UserJson userObject = null;
            try
            {
                if ((dashboardRequest.sessionid == null) || (dashboardRequest.sessionid == "")
                            || (dashboardRequest.companyid == null) || (dashboardRequest.companyid == ""))
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                Sess.getsessionbyid(dashboardRequest.sessionid, dashboardRequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                else if (loginuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                string returnValue = string.Empty;
                userObject = new UserJson();
                userObject.db = db;
                userObject.loggedinuser = loginuser;
                // A nonzero result marks this count as failed and sets ERROR_UNKNOWN, but the
                // method keeps going and stores whatever returnValue holds.
                if (userObject.TenantUserCount(out returnValue) != 0)
                {
                    response.errormessage = "Error while getting Tenant usercount";
                    response.requeststatus = status.ERROR_UNKNOWN;
                }
                // The same returnValue variable is reused for all four counts, so each value is
                // copied into the dashboard before the next call overwrites it.
                dashboard.usercount = returnValue;
                if (userObject.TenantActiveUserCount(out returnValue) != 0)
                {
                    response.errormessage = "Error while getting active usercount";
                    response.requeststatus = status.ERROR_UNKNOWN;
                }
                dashboard.activeusercount = returnValue;
                if (userObject.TenantDeActiveUserCount(out returnValue) != 0)
                {
                    response.errormessage = "Error while getting deactive usercount";
                    response.requeststatus = status.ERROR_UNKNOWN;

                }
                dashboard.deactiveusercount = returnValue;
                // Only the locked-count result is kept in iRetVal, so it alone decides the early
                // return below; failures of the first three counts reach the OK assignment, which
                // overwrites their status but leaves their errormessage.
                int iRetVal = -1;
                iRetVal = userObject.TenantLockedUserCount(out returnValue);
                if (iRetVal != 0)
                {
                    response.errormessage = "Error while getting locked usercount";
                    response.requeststatus = status.ERROR_UNKNOWN;
                }
                dashboard.lockusercount = returnValue;
                // Re-tests the locked-count result after its value is stored; on failure the
                // dashboard is not attached and the message is replaced with a generic one.
                if (iRetVal != 0)
                {
                    response.errormessage = "Error while getting json";
                    response.requeststatus = status.ERROR_UNKNOWN;
                    return response;
                }
                // Data is attached only on this path, so a caller receiving OK always gets the
                // dashboard object.
                response.requeststatus = Fendetec.Artwork.status.OK;
                response.data = dashboard;
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                response.requeststatus = status.ERROR_UNKNOWN;
                return response;
            }
            finally
            {
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
                // The null check matters because userObject is created only after the session
                // checks pass.
                if (userObject != null)
                    userObject.Dispose();
                userObject = null;
            }
          
            return response;
        }

        // Password Policy
        [HttpPost]
        [ActionName("PasswordPolicy")]
        public Artwork.response<PasswordPolicy> PasswordPolicy([FromBody] request<jsonobject> policyJson)
        {
            // Creates or updates the password policy from the request's JSON data and returns the
            // response produced by UserJson.CreatePasswordPolicy.
            Artwork.response<PasswordPolicy> response = new Artwork.response<PasswordPolicy>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            // Starts as a PasswordPolicy but is replaced by whatever JsontoObject hands back
            // through the out parameter.
            object iJson = new PasswordPolicy();
            UserJson userJson = new UserJson();
            ObjectJsonConversion objconv = new ObjectJsonConversion();
            try
            {
                if ((policyJson.sessionid == null) || (policyJson.sessionid == "")
                            || (policyJson.companyid == null) || (policyJson.companyid == ""))
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                Sess.getsessionbyid(policyJson.sessionid, policyJson.companyid, out db, out loginuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                else if (loginuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                // The conversion result code is not checked here, so a failed conversion is only
                // noticed if the cast below throws or the worker rejects the object.
                objconv.JsontoObject(policyJson.data, out iJson);

                userJson.db = db;
                userJson.loggedinuser = loginuser;
                // The response built in this method is replaced wholesale by the worker's
                // response, so status, message and data all come from CreatePasswordPolicy.
                response = userJson.CreatePasswordPolicy((PasswordPolicy)iJson);
                return response;
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                response.requeststatus = status.ERROR_UNKNOWN;
                return response;
            }
            finally
            {
                // Setting the local to null here does not change what the caller receives, because
                // the return expression was evaluated before the finally block ran.
                response = null;
                Sess.Dispose();
                Sess = null;
                // This action calls Dispose on the database handle, where the other actions call
                // close.
                if (db != null)
                    db.Dispose();
                if (loginuser != null)
                    loginuser.Dispose();
                userJson = null;
                iJson = null;
                objconv = null;
            }
        }


        // get PasswordPolicy
        [HttpPost]
        [ActionName("GetPasswordPolicy")]
        public Artwork.response<PasswordPolicy> GetPasswordPolicy([FromBody] request<string> policyJson)
        {
            // Reads the stored password policy for the session's tenant and returns the response
            // built by UserJson.GetPasswordPolicy.
            Artwork.response<PasswordPolicy> response = new Artwork.response<PasswordPolicy>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            UserJson userJson = new UserJson();
            try
            {
                if ((policyJson.sessionid == null) || (policyJson.sessionid == "")
                            || (policyJson.companyid == null) || (policyJson.companyid == ""))
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                Sess.getsessionbyid(policyJson.sessionid, policyJson.companyid, out db, out loginuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                else if (loginuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }

                userJson.db = db;
                userJson.loggedinuser = loginuser;
                // Status, message and data all come from the worker's response, which replaces the
                // local one.
                response = userJson.GetPasswordPolicy();
                return response;
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                response.requeststatus = status.ERROR_UNKNOWN;
                return response;
            }
            finally
            {
                // As in PasswordPolicy, nulling the local response here leaves the
                // already-evaluated return value intact.
                response = null;
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.Dispose();
                if (loginuser != null)
                    loginuser.Dispose();
                userJson = null;
            }
        }

        // GetUserSpecificProfileDetails
        [HttpPost]
        [ActionName("GetUserSpecificProfileDetails")]
        public response<ProfileUserDetails> GetUserSpecificProfileDetails([FromBody] request<string> profilerequest)
        {
            // Returns the user-specific profile details of the session's user, read through
            // UserProfile.GetUserSpecificDetails.
            response<ProfileUserDetails> response = new response<ProfileUserDetails>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            UserDashboard dashboard = new UserDashboard();
            ProfileUserDetails profList = new ProfileUserDetails();
            UserProfile prof = new UserProfile();

            try
            {
                if ((profilerequest.sessionid == null) || (profilerequest.sessionid == "")
                            || (profilerequest.companyid == null) || (profilerequest.companyid == ""))
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                Sess.getsessionbyid(profilerequest.sessionid, profilerequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                else if (loginuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                prof.db = db;
                prof.loggedinuser = loginuser;
                // A result of 0 is the only success; any other value leaves the response without
                // status or data and falls through to the final return.
                int iRetVal = prof.GetUserSpecificDetails(out profList);
                if (iRetVal == 0)
                {
                    response.requeststatus = Fendetec.Artwork.status.OK;
                    response.data = profList;
                    return response;
                }

            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                response.requeststatus = status.ERROR_UNKNOWN;
                return response;
            }
            finally
            {
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;

                profList = null;
                prof.Dispose();
                prof = null;
            }
            // Reached when GetUserSpecificDetails returned nonzero; the response then carries no
            // status set by this method.
            return response;
        }

        // GetCollectionSpecificProfileDetails
        [HttpPost]
        [ActionName("GetCollectionSpecificProfileDetails")]
        public response<List<ProfileCollectionDetails>> GetCollectionSpecificProfileDetails([FromBody] request<string> profilerequest)
        {
            // Returns the collection-specific profile details as a list, read through
            // UserProfile.GetCollectionSpecificDetails.
            response<List<ProfileCollectionDetails>> response = new response<List<ProfileCollectionDetails>>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            UserDashboard dashboard = new UserDashboard();
            List<ProfileCollectionDetails> profList = new List<ProfileCollectionDetails>();
            UserProfile prof = new UserProfile();
            try
            {
                if ((profilerequest.sessionid == null) || (profilerequest.sessionid == "")
                            || (profilerequest.companyid == null) || (profilerequest.companyid == ""))
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                Sess.getsessionbyid(profilerequest.sessionid, profilerequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                else if (loginuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                prof.db = db;
                prof.loggedinuser = loginuser;

                // Only a result of 0 attaches the list and sets OK; any other value falls through
                // to the final return with no status set here.
                int iRetVal = prof.GetCollectionSpecificDetails(out profList);
                if (iRetVal == 0)
                {
                    response.requeststatus = Fendetec.Artwork.status.OK;
                    response.data = profList;
                    return response;
                }
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                response.requeststatus = status.ERROR_UNKNOWN;
                return response;
            }
            finally
            {
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
                profList = null;
                prof.Dispose();
                prof = null;
            }
            // Reached when the lookup returned nonzero.
            return response;
        }

        // GetAuditSpecificProfileDetails
        [HttpPost]
        [ActionName("GetAuditSpecificProfileDetails")]
        public response<List<ProfileAuditDetails>> GetAuditSpecificProfileDetails([FromBody] request<string> profilerequest)
        {
            // Returns the audit-specific profile details as a list, read through
            // UserProfile.GetAuditSpecificDetails.
            response<List<ProfileAuditDetails>> response = new response<List<ProfileAuditDetails>>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            UserDashboard dashboard = new UserDashboard();
            
            try
            {
                if ((profilerequest.sessionid == null) || (profilerequest.sessionid == "")
                            || (profilerequest.companyid == null) || (profilerequest.companyid == ""))
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                Sess.getsessionbyid(profilerequest.sessionid, profilerequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                else if (loginuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                // The list and worker are local to the try block here, so the finally block does
                // not see them; the worker is disposed inside the try instead.
                List<ProfileAuditDetails> profList = new List<ProfileAuditDetails>();
                UserProfile prof = new UserProfile();
                prof.db = db;
                prof.loggedinuser = loginuser;

                // A result of 0 attaches the list and sets OK; otherwise the response keeps no
                // status from this method, and in both cases control continues to the disposal
                // below.
                int iRetVal = prof.GetAuditSpecificDetails(out profList);
                if (iRetVal == 0)
                {
                    response.requeststatus = Fendetec.Artwork.status.OK;
                    response.data = profList;
                }
                // Clearing the local variable does not affect the list already stored in
                // response.data, which still refers to it.
                profList = null;
                prof.Dispose();
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                response.requeststatus = status.ERROR_UNKNOWN;
                return response;
            }
            finally
            {
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
            }
            // Every path that does not return earlier, success or not, ends here after the finally
            // block.
            return response;
        }

        // GetSecuritySpecificProfileDetails
        [HttpPost]
        [ActionName("GetSecuritySpecificProfileDetails")]
        public response<List<ProfileSecurityDetails>> GetSecuritySpecificProfileDetails([FromBody] request<string> profilerequest)
        {
            // Returns the security-specific profile details as a list, read through
            // UserProfile.GetSecuritySpecificDetails, following the same steps as the audit
            // action.
            response<List<ProfileSecurityDetails>> response = new response<List<ProfileSecurityDetails>>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            try
            {
                if ((profilerequest.sessionid == null) || (profilerequest.sessionid == "")
                            || (profilerequest.companyid == null) || (profilerequest.companyid == ""))
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                Sess.getsessionbyid(profilerequest.sessionid, profilerequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                else if (loginuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                List<ProfileSecurityDetails> profList = new List<ProfileSecurityDetails>();
                UserProfile prof = new UserProfile();
                prof.db = db;
                prof.loggedinuser = loginuser;

                // A result of 0 attaches the list and sets OK; any other value leaves status unset
                // and still reaches the disposal that follows.
                int iRetVal = prof.GetSecuritySpecificDetails(out profList);
                if (iRetVal == 0)
                {
                    response.requeststatus = Fendetec.Artwork.status.OK;
                    response.data = profList;
                }
                profList = null;
                prof.Dispose();
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                response.requeststatus = status.ERROR_UNKNOWN;
                return response;
            }
            finally
            {
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
            }
            // Every path that does not return earlier ends here, including a nonzero result from
            // the lookup.
            return response;
        }

        // change password
        [HttpPost]
        [ActionName("ChangePassword")]
        public response<int> ChangePassword([FromBody] request<jsonobject> changePasswordRequest)
        {
            // Changes a password from the request's JSON data via UserJson.ChangePassword and
            // returns the numeric result; unlike most actions here, it sets no errormessage on
            // success.
            response<int> response = new response<int>();
            checksession Sess = new checksession();
            karomidb db = new karomidb();
            user loginuser = new user();
            int iRetVal = -1;
            string strData = string.Empty;
            try
            {
                if ((changePasswordRequest.sessionid == null) || (changePasswordRequest.sessionid == "")
                           || (changePasswordRequest.companyid == null) || (changePasswordRequest.companyid == ""))
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                Sess.getsessionbyid(changePasswordRequest.sessionid, changePasswordRequest.companyid, out db, out loginuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                else if (loginuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID"; response.requeststatus = status.LOGIN_INVALID; return response;
                }
                // With null data, nothing below runs and the response is returned with no status
                // set by this method.
                if (changePasswordRequest.data != null)
                {
                    // Declared as object to receive the out parameter of JsontoObject, then cast
                    // to PasswordChange before being passed on.
                    object PasswordChange = new PasswordChange();
                    ObjectJsonConversion objConv = new ObjectJsonConversion();
                    objConv.db = db;
                    objConv.loggedinuser = loginuser;
                    // A result of -1 means the JSON body could not be converted, which leads to
                    // the 8965 branch.
                    iRetVal = objConv.JsontoObject(changePasswordRequest.data, out PasswordChange);
                    if ((iRetVal != -1) && (objConv != null))
                    {
                        strData = string.Empty;
                        UserJson userJson = new UserJson();
                        userJson.db = db;
                        userJson.loggedinuser = loginuser;
                        // strData receives text from ChangePassword but is not copied into the
                        // response.
                        iRetVal = userJson.ChangePassword((PasswordChange)PasswordChange, out strData);

                        // Any result except -1 is reported as OK with the code in data; -1 leaves
                        // status unset.
                        if (iRetVal != -1)
                        {
                            response.requeststatus = Fendetec.Artwork.status.OK;
                            response.data = iRetVal;
                        }
                        // The worker is disposed here inside the branch, so an exception thrown by
                        // ChangePassword skips this call.
                        userJson.Dispose();
                    }
                    else
                    {
                        // Conversion failure yields ERROR_UNKNOWN with the fixed code 8965, as in
                        // the other JSON-driven actions.
                        iRetVal = 8965;
                        response.requeststatus = Fendetec.Artwork.status.ERROR_UNKNOWN;
                        response.data = iRetVal;
                    }
                    // The converter is released on both the success and failure branches of the
                    // conversion check, but only when no exception was thrown above.
                    PasswordChange = null;
                    objConv.Dispose();
                    objConv = null;

                }
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
                // Unlike the other actions, the catch block does not return; control runs the
                // finally block and then the final return.
                response.requeststatus = status.ERROR_UNKNOWN;
            }
            finally
            {
                Sess.Dispose();
                Sess = null;
                if (db != null)
                    db.close();
                db = null;
                if (loginuser != null)
                    loginuser.Dispose();
                loginuser = null;
            }
            // The single exit for every path that did not return early, including the exception
            // path.
            return response;
        }
    }
}
