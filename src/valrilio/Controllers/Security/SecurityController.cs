/*
 * Exposes security-configuration actions as Web API POST endpoints. Each action first resolves
 * sessionid and companyid through checksession.getsessionbyid into a database and a logged-in
 * user, and a null result for either ends the call with status invalidsession. Most actions also
 * reject a null or empty id up front. They then hand the database and user to a SecurityConfig
 * (and, for workflow rights, a clientview) and turn its result into a response status. Failures
 * are logged through errorlogger and reported as errordetailsfetched. Some actions dispose the
 * session objects in finally; others return without disposing them.
 */
using Fendetec.Application;
using Fendetec.Artwork;
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5.Security;
using Fendetec.Version5.Session;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace valrilio.Controllers.Security
{
  public class SecurityController : ApiController
  {
    /// <summary>
    /// Loads security elements for the request's JSON data through
    /// SecurityConfig.LoadSecurityItems. A return of 0 gives completedsearch with message Success;
    /// anything else gives errordetailsfetched with message Error. The elements are returned in
    /// both cases.
    /// </summary>
    [HttpPost]
    [ActionName("GetAttributes")]
    public response<SecurityElements> GetAttributeJSON([FromBody] request<JObject> AttributeData)
    {
      response<SecurityElements> response = new response<SecurityElements>();
      SecurityElements securityElements = new SecurityElements();
      checksession checksession = new checksession();
      karomidb db = new karomidb();
      user LoggedInUser = new user();
      try
      {
        // The integer flags are joined with a non-short-circuit OR, so the request is rejected
        // when either id is null or empty. For example, sessionid "abc" with companyid "" gives 0
        // | 1 = 1. A null request throws here and ends in catch.
        if (((string.IsNullOrEmpty(AttributeData.sessionid) ? 1 : (AttributeData.sessionid == "" ? 1 : 0)) | (AttributeData.companyid == null ? 1 : (AttributeData.companyid == "" ? 1 : 0))) != 0)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        // getsessionbyid replaces the db and user created above through its out parameters. The
        // checks below treat a null db or user from it as an invalid session.
        checksession.getsessionbyid(AttributeData.sessionid, AttributeData.companyid, out db, out LoggedInUser);
        if (db == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        if (LoggedInUser == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONUSER_INVALID";
          return response;
        }
        JToken data = null;
        if (AttributeData != null)
        {
          SecurityConfig securityConfig = new SecurityConfig();
          data = AttributeData.data;
          securityConfig.db = db;
          securityConfig.loggedinuser = LoggedInUser;
          if (securityConfig.LoadSecurityItems(data, out securityElements) == 0)
          {
            response.requeststatus = status.completedsearch;
            response.errormessage = "Success";
            response.data = securityElements;
          }
          else
          {
            response.requeststatus = status.errordetailsfetched;
            response.errormessage = "Error";
            response.data = securityElements;
          }
        }
        return response;
      }
      catch (Exception ex)
      {
        // Only the stack trace is logged, and the caller sees just the generic Error message.
        errorlogger.logmessage(ex.StackTrace);
        response.requeststatus = status.errordetailsfetched;
        response.errormessage = "Error";
        return response;
      }
    }

    /// <summary>
    /// Adds a security entry. After validation, the response object is replaced wholesale by what
    /// SecurityConfig.AddSecurity returns, so status, message and data all come from that call.
    /// </summary>
    [HttpPost]
    [ActionName("Addsecurity")]
    public response<SecurityData> AddSecurity([FromBody] request<SecurityData> securityData)
    {
      response<SecurityData> response = new response<SecurityData>();
      checksession checksession = new checksession();
      karomidb db = new karomidb();
      user LoggedInUser = new user();
      SecurityConfig securityConfig = new SecurityConfig();
      try
      {
        // A null request or null data throws into catch rather than returning directly, so the
        // caller gets errordetailsfetched.
        if (securityData == null)
          throw new Exception(" passed parameter is null or empty");
        if (securityData.data == null)
          throw new Exception(" passed parameter data is null or empty");
        if (((string.IsNullOrEmpty(securityData.sessionid) ? 1 : (securityData.sessionid == "" ? 1 : 0)) | (securityData.companyid == null ? 1 : (securityData.companyid == "" ? 1 : 0))) != 0)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        checksession.getsessionbyid(securityData.sessionid, securityData.companyid, out db, out LoggedInUser);
        if (db == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        if (LoggedInUser == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONUSER_INVALID";
          return response;
        }
        securityConfig.db = db;
        securityConfig.loggedinuser = LoggedInUser;
        response = securityConfig.AddSecurity(securityData.data);
        return response;
      }
      catch (Exception ex)
      {
        errorlogger.logerror(ex, ex.StackTrace);
        // On failure the submitted data is echoed back, and errormessage carries the stack trace
        // rather than ex.Message.
        response.data = securityData != null ? securityData.data : null;
        response.requeststatus = status.errordetailsfetched;
        response.errormessage = ex.StackTrace;
        return response;
      }
    }

    /// <summary>
    /// Passes the applSecurity data to updateExtendedSecurity. Its outcome is not read, so a
    /// successful call returns the response without setting a status or data here.
    /// </summary>
    [HttpPost]
    [ActionName("UpdateSecurityPermissions")]
    public response<applSecurity> UpdateSecurityPermissions([FromBody] request<applSecurity> secData)
    {
      response<applSecurity> response = new response<applSecurity>();
      checksession checksession = new checksession();
      karomidb db = new karomidb();
      user LoggedInUser = new user();
      SecurityConfig securityConfig = new SecurityConfig();
      try
      {
        if (secData == null)
          throw new Exception(" passed parameter is null or empty");
        if (secData.data == null)
          throw new Exception(" passed parameter data is null or empty");
        if (((string.IsNullOrEmpty(secData.sessionid) ? 1 : (secData.sessionid == "" ? 1 : 0)) | (secData.companyid == null ? 1 : (secData.companyid == "" ? 1 : 0))) != 0)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        checksession.getsessionbyid(secData.sessionid, secData.companyid, out db, out LoggedInUser);
        if (db == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        if (LoggedInUser == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONUSER_INVALID";
          return response;
        }
        securityConfig.db = db;
        securityConfig.loggedinuser = LoggedInUser;
        securityConfig.updateExtendedSecurity(secData.data);
        return response;
      }
      catch (Exception ex)
      {
        errorlogger.logerror(ex, ex.StackTrace);
        response.data = secData != null ? secData.data : null;
        response.requeststatus = status.errordetailsfetched;
        response.errormessage = ex.Message;
        return response;
      }
      finally
      {
        // Clearing the local here does not change what the caller receives, because the return
        // value was evaluated before finally runs. The checksession, db and user are disposed on
        // every exit, including the early returns.
        response = null;
        checksession.Dispose();
        checksession = null;
        if (db != null)
          db.Dispose();
        db = null;
        if (LoggedInUser != null)
          LoggedInUser.Dispose();
        LoggedInUser = null;
      }
    }

    /// <summary>
    /// Returns the module security list from SecurityConfig.LoadModuleSecurity and treats a null or
    /// empty list as failure.
    /// </summary>
    [HttpPost]
    [ActionName("LoadModuleSecurity")]
    public response<List<applSecurity>> LoadModuleSecurity([FromBody] request<SecurityData> securityData)
    {
      checksession checksession = new checksession();
      karomidb db = new karomidb();
      user LoggedInUser = new user();
      SecurityConfig securityConfig = new SecurityConfig();
      response<List<applSecurity>> response = new response<List<applSecurity>>();
      try
      {
        // Unlike the add and remove actions, null input is answered directly with
        // errordetailsfetched instead of being thrown.
        if (securityData == null)
        {
          response.requeststatus = status.errordetailsfetched;
          response.errormessage = "parameter null";
          return response;
        }
        if (securityData.data == null)
        {
          response.requeststatus = status.errordetailsfetched;
          response.errormessage = "parameter data null";
          return response;
        }
        if (((string.IsNullOrEmpty(securityData.sessionid) ? 1 : (securityData.sessionid == "" ? 1 : 0)) | (securityData.companyid == null ? 1 : (securityData.companyid == "" ? 1 : 0))) != 0)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        checksession.getsessionbyid(securityData.sessionid, securityData.companyid, out db, out LoggedInUser);
        if (db == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        if (LoggedInUser == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONUSER_INVALID";
          return response;
        }
        securityConfig.db = db;
        securityConfig.loggedinuser = LoggedInUser;
        response.data = securityConfig.LoadModuleSecurity(securityData.data);
        // A list with at least one entry is success. A null list or Count 0 throws, and the catch
        // only logs. The response then returns holding the loaded data (empty or null), with no
        // status set on that path.
        if (response.data != null)
        {
          if (response.data.Count > 0)
          {
            response.requeststatus = status.completedsearch;
            return response;
          }
          throw new Exception("Error while fetching object security details");
        }
        throw new Exception("Error while fetching object security details");
      }
      catch (Exception ex)
      {
        errorlogger.logerror(ex, ex.StackTrace);
        return response;
      }
      finally
      {
        if (db != null)
          db.Dispose();
        db = null;
        if (LoggedInUser != null)
          LoggedInUser.Dispose();
        LoggedInUser = null;
        checksession.Dispose();
        checksession = null;
        securityConfig = null;
        response = null;
      }
    }

    /// <summary>
    /// Reads objectId and objectType from the JSON body and returns the applicationUsers that
    /// GetAppl_ExtendedSecurity finds for them.
    /// </summary>
    [HttpPost]
    [ActionName("GetAppl_ExtendedSecurity")]
    public response<applicationUsers> GetAppl_ExtendedSecurity([FromBody] request<JObject> securityData)
    {
      response<applicationUsers> response = new response<applicationUsers>();
      karomidb db = new karomidb();
      user LoggedInUser = new user();
      SecurityConfig securityConfig = new SecurityConfig();
      checksession checksession = new checksession();
      string objectId = string.Empty;
      string objectType = string.Empty;
      try
      {
        if (securityData == null)
        {
          response.requeststatus = status.errordetailsfetched;
          response.errormessage = "parameter null";
          return response;
        }
        if (securityData.data == null)
        {
          response.requeststatus = status.errordetailsfetched;
          response.errormessage = "parameter data null";
          return response;
        }
        if (((string.IsNullOrEmpty(securityData.sessionid) ? 1 : (securityData.sessionid == "" ? 1 : 0)) | (securityData.companyid == null ? 1 : (securityData.companyid == "" ? 1 : 0))) != 0)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        checksession.getsessionbyid(securityData.sessionid, securityData.companyid, out db, out LoggedInUser);
        // A user whose userlocked equals 3 is refused with errorcode 3. This check runs before the
        // db check, so it applies even when db came back null.
        if (LoggedInUser != null && LoggedInUser.userlocked == 3)
        {
          response.requeststatus = status.errordetailsfetched;
          response.errorcode = 3;
          return response;
        }
        if (db == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        if (LoggedInUser == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONUSER_INVALID";
          return response;
        }
        securityConfig.db = db;
        securityConfig.loggedinuser = LoggedInUser;
        JObject data = securityData.data;
        // The explicit string casts yield null when a key is missing, and those nulls are passed
        // on to GetAppl_ExtendedSecurity unchanged.
        objectId = (string) data.SelectToken("objectId");
        objectType = (string) data.SelectToken("objectType");
        response.data = securityConfig.GetAppl_ExtendedSecurity(objectId, objectType);
        // A null result is turned into an exception, so the catch clears data and reports
        // errordetailsfetched with the exception message.
        if (response.data == null)
          throw new Exception("Error in geting additional permissions");
        response.requeststatus = status.completedsearch;
        return response;
      }
      catch (Exception ex)
      {
        response.data = null;
        response.requeststatus = status.errordetailsfetched;
        errorlogger.logerror(ex, ex.StackTrace);
        response.errormessage = ex.Message;
        return response;
      }
      finally
      {
        // As in the other finally blocks, nulling response does not affect the object already
        // returned; db, user and checksession are released on every exit.
        response = null;
        securityConfig = null;
        if (db != null)
          db.Dispose();
        db = null;
        if (LoggedInUser != null)
          LoggedInUser.Dispose();
        LoggedInUser = null;
        checksession.Dispose();
        checksession = null;
      }
    }

    /// <summary>
    /// Follows the same flow as AddSecurity, but for applSecurity data. The whole response comes
    /// from SecurityConfig.AddDMSExtendedSecurity, and failures echo the input with the stack trace
    /// as the message.
    /// </summary>
    [HttpPost]
    [ActionName("AddDMSExtendedSecurity")]
    public response<applSecurity> AddDMSExtendedSecurity([FromBody] request<applSecurity> securityData)
    {
      response<applSecurity> response = new response<applSecurity>();
      checksession checksession = new checksession();
      karomidb db = new karomidb();
      user LoggedInUser = new user();
      SecurityConfig securityConfig = new SecurityConfig();
      try
      {
        if (securityData == null)
          throw new Exception(" passed parameter is null or empty");
        if (securityData.data == null)
          throw new Exception(" passed parameter data is null or empty");
        if (((string.IsNullOrEmpty(securityData.sessionid) ? 1 : (securityData.sessionid == "" ? 1 : 0)) | (securityData.companyid == null ? 1 : (securityData.companyid == "" ? 1 : 0))) != 0)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        checksession.getsessionbyid(securityData.sessionid, securityData.companyid, out db, out LoggedInUser);
        if (db == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        if (LoggedInUser == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONUSER_INVALID";
          return response;
        }
        securityConfig.db = db;
        securityConfig.loggedinuser = LoggedInUser;
        response = securityConfig.AddDMSExtendedSecurity(securityData.data);
        return response;
      }
      catch (Exception ex)
      {
        errorlogger.logerror(ex, ex.StackTrace);
        response.data = securityData != null ? securityData.data : null;
        response.requeststatus = status.errordetailsfetched;
        response.errormessage = ex.StackTrace;
        return response;
      }
    }

    /// <summary>
    /// Removes the extended security described by the JSON body. Response data is 0 on success and
    /// -1 on any failure.
    /// </summary>
    [HttpPost]
    [ActionName("RemoveExtendedSecurity")]
    public response<int> RemoveExtendedSecurity([FromBody] request<JObject> securityData)
    {
      response<int> response = new response<int>();
      checksession checksession = new checksession();
      karomidb db = new karomidb();
      user LoggedInUser = new user();
      SecurityConfig securityConfig = new SecurityConfig();
      try
      {
        if (securityData == null)
          throw new Exception(" passed parameter is null or empty");
        if (securityData.data == null)
          throw new Exception(" passed parameter data is null or empty");
        if (((string.IsNullOrEmpty(securityData.sessionid) ? 1 : (securityData.sessionid == "" ? 1 : 0)) | (securityData.companyid == null ? 1 : (securityData.companyid == "" ? 1 : 0))) != 0)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        checksession.getsessionbyid(securityData.sessionid, securityData.companyid, out db, out LoggedInUser);
        if (db == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        if (LoggedInUser == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONUSER_INVALID";
          return response;
        }
        securityConfig.db = db;
        securityConfig.loggedinuser = LoggedInUser;
        if (securityData.data != null)
        {
          JToken data = securityData.data;
          // A return of 0 from RemoveObjectsSecurity is success. Any other value throws into
          // catch, which sets data to -1 and errormessage to the stack trace.
          if (securityConfig.RemoveObjectsSecurity(data) == 0)
          {
            response.requeststatus = status.completedsearch;
            response.data = 0;
            return response;
          }
          throw new Exception("Error in removing dms extended security");
        }
        throw new Exception("Parameter data is empty or null");
      }
      catch (Exception ex)
      {
        errorlogger.logerror(ex, ex.StackTrace);
        response.data = -1;
        response.requeststatus = status.errordetailsfetched;
        response.errormessage = ex.StackTrace;
        return response;
      }
    }

    /// <summary>
    /// Deletes the security entries listed under securityArray for the given moduleType.
    /// </summary>
    [HttpPost]
    [ActionName("RemoveSecuritybyId")]
    public response<int> RemoveSecuritybyId([FromBody] request<JObject> securityId)
    {
      response<int> response = new response<int>();
      checksession checksession = new checksession();
      karomidb db = new karomidb();
      user LoggedInUser = new user();
      SecurityConfig securityConfig = new SecurityConfig();
      List<string> securityList = new List<string>();
      string moduleType = string.Empty;
      try
      {
        if (securityId == null)
          throw new Exception(" passed parameter is null or empty");
        if (securityId.data == null)
          throw new Exception(" passed parameter data is null or empty");
        if (((string.IsNullOrEmpty(securityId.sessionid) ? 1 : (securityId.sessionid == "" ? 1 : 0)) | (securityId.companyid == null ? 1 : (securityId.companyid == "" ? 1 : 0))) != 0)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        checksession.getsessionbyid(securityId.sessionid, securityId.companyid, out db, out LoggedInUser);
        if (db == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        if (LoggedInUser == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONUSER_INVALID";
          return response;
        }
        securityConfig.db = db;
        securityConfig.loggedinuser = LoggedInUser;
        if (securityId != null)
        {
          JObject data = securityId.data;
          // The securityArray token is round-tripped through JSON text into a List<string>; for
          // example, ["a","b"] becomes a two-item list. If the key is absent, the token is null,
          // serializes to "null", and the list comes back null.
          securityList = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(data.SelectToken("securityArray")));
          // Convert.ToString gives an empty string for a missing moduleType, and otherwise the
          // token's value as text.
          moduleType = Convert.ToString(data.SelectToken("moduleType"));
          // A return of 0 from DeleteSecurity sets completedsearch. Any other value sets
          // errordetailsfetched without a message.
          if (securityConfig.DeleteSecurity(securityList, moduleType) == 0)
            response.requeststatus = status.completedsearch;
          else
            response.requeststatus = status.errordetailsfetched;
        }
        return response;
      }
      catch (Exception ex)
      {
        errorlogger.logerror(ex, ex.StackTrace);
        response.requeststatus = status.errordetailsfetched;
        response.errormessage = ex.Message;
        return response;
      }
    }

    /// <summary>
    /// Resolves the session for an applSecurity request and reports only whether it resolves. On
    /// success the response returns without a status or data set here, and the request's data is
    /// not used.
    /// </summary>
    [HttpPost]
    [ActionName("LoadDMSModuleSecurity")]
    public response<int> LoadDMSModuleSecurity([FromBody] request<applSecurity> dmsSecurity)
    {
      response<int> response = new response<int>();
      checksession checksession = new checksession();
      karomidb db = new karomidb();
      user LoggedInUser = new user();
      try
      {
        if (dmsSecurity == null)
          throw new Exception(" passed parameter is null or empty");
        // There is no empty-id check before this call, so null or empty ids go straight to
        // getsessionbyid.
        checksession.getsessionbyid(dmsSecurity.sessionid, dmsSecurity.companyid, out db, out LoggedInUser);
        if (db == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        if (LoggedInUser == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONUSER_INVALID";
          return response;
        }
      }
      catch (Exception ex)
      {
        response.requeststatus = status.errordetailsfetched;
        response.errormessage = ex.Message;
        errorlogger.logerror(ex, ex.StackTrace);
      }
      return response;
    }

    /// <summary>
    /// Takes a view id as the request data and loads that clientview to get its object id and type.
    /// It returns, as an integer, the extended rights that GetExtendedRightsForObjects reports for
    /// that object.
    /// </summary>
    [HttpPost]
    [ActionName("GetWorkflowSecurityUsingViewID")]
    public response<int> GetWorkflowSecurityUsingViewID([FromBody] request<string> wfSecurity)
    {
      response<int> response = new response<int>();
      checksession checksession = new checksession();
      karomidb db = new karomidb();
      user LoggedInUser = new user();
      string viewId = string.Empty;
      string ObjectId = string.Empty;
      // clientview and securityConfig both receive the db and user resolved for this session
      // before they are used.
      clientview clientview = new clientview();
      SecurityConfig securityConfig = new SecurityConfig();
      int additionalRights = 0;
      try
      {
        if (wfSecurity == null)
          throw new Exception(" passed parameter is null or empty");
        if (((string.IsNullOrEmpty(wfSecurity.sessionid) ? 1 : (wfSecurity.sessionid == string.Empty ? 1 : 0)) | (wfSecurity.companyid == null ? 1 : (wfSecurity.companyid == string.Empty ? 1 : 0))) != 0)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        checksession.getsessionbyid(wfSecurity.sessionid, wfSecurity.companyid, out db, out LoggedInUser);
        if (db == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONDB_INVALID";
          return response;
        }
        if (LoggedInUser == null)
        {
          response.requeststatus = status.invalidsession;
          response.errormessage = "DMS.SESSIONUSER_INVALID";
          return response;
        }
        viewId = wfSecurity.data;
        // A null or empty view id returns errorcode 172306 with the message Invalid Parameter.
        if (viewId != null && !(viewId == string.Empty))
        {
          clientview.db = db;
          clientview.loggedinuser = LoggedInUser;
          // If load returns non-zero, no branch returns. Control passes through finally, and the
          // response goes back without a status set here.
          if (clientview.load(viewId) == 0)
          {
            ObjectId = clientview.objectid;
            securityConfig.db = db;
            securityConfig.loggedinuser = LoggedInUser;
            // additionalRights is returned both when the call succeeds and when it fails; only the
            // status and message differ.
            if (securityConfig.GetExtendedRightsForObjects(ObjectId, clientview.objecttype, out additionalRights) == 0)
            {
              response.requeststatus = status.completedsearch;
              response.data = additionalRights;
              return response;
            }
            response.requeststatus = status.errordetailsfetched;
            response.data = additionalRights;
            response.errormessage = "Error while fetching data";
            return response;
          }
        }
        else
        {
          response.requeststatus = status.errordetailsfetched;
          response.errorcode = 172306;
          response.errormessage = "Invalid Parameter";
          return response;
        }
      }
      catch (Exception ex)
      {
        response.requeststatus = status.errordetailsfetched;
        response.errormessage = ex.Message;
        errorlogger.logerror(ex, ex.StackTrace);
      }
      finally
      {
        checksession.Dispose();
        checksession = null;
        if (db != null)
        {
          // The database is closed here rather than disposed, while clientview and securityConfig
          // are disposed further down.
          db.close();
          db = null;
        }
        if (LoggedInUser != null)
        {
          LoggedInUser.Dispose();
          LoggedInUser = null;
        }
        if (wfSecurity != null)
          wfSecurity = null;
        if (clientview != null)
        {
          clientview.Dispose();
          clientview = null;
        }
        if (securityConfig != null)
        {
          securityConfig.Dispose();
          securityConfig = null;
        }
      }
      return response;
    }
  }
}
