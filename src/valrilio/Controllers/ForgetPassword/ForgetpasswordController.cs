/*
 * Handles a forgotten-password request without a session. The company id selects a database
 * through global_master. A Forgetpassword object runs loaddefaultmethods on the request data, and
 * its return code and message become the response status. The session checker, database and
 * global_master are disposed in finally on every path that enters the try block.
 */
using Fendetec.Artwork;
using Fendetec.Util;
using Fendetec.Version5.Session;
using System;
using System.Web.Http;

namespace valrilio.Controllers.ForgetPassword
{
  public class ForgetpasswordController : ApiController
  {
    [HttpPost]
    [ActionName("Forgetpassword")]
    public response<string> Forgetpassword(request<string> ForgetpasswordRequest)
    {
      response<string> response = new response<string>();
      string errormessage = "";
      checksession checksession = new checksession();
      karomidb db = new karomidb();
      global_master globalMaster = new global_master();
      // loaddb runs before the try block, so an exception from it goes straight to the caller
      // instead of reaching catch and finally.
      globalMaster.loaddb(ForgetpasswordRequest.companyid);
      db = globalMaster.db;
      try
      {
        if (db == null)
        {
          response.errormessage = "DMS.SESSIONDB_INVALID";
          response.requeststatus = status.invalidsession;
          return response;
        }
        // With null data nothing is called, and the response goes back with its default status and
        // empty message.
        if (ForgetpasswordRequest.data != null)
        {
          Fendetec.Version5.Forgetpassword.Forgetpassword forgetpassword = new Fendetec.Version5.Forgetpassword.Forgetpassword();
          forgetpassword.db = db;
          // A return of 0 gives completedsearch and any other value gives errordetailsfetched. In
          // both cases errormessage passes on the text loaddefaultmethods wrote to its out
          // parameter.
          if (forgetpassword.loaddefaultmethods(ForgetpasswordRequest.data, out errormessage) == 0)
          {
            response.requeststatus = status.completedsearch;
            response.errormessage = errormessage;
          }
          else
          {
            response.requeststatus = status.errordetailsfetched;
            response.errormessage = errormessage;
          }
          if (forgetpassword != null)
          {
            forgetpassword.Dispose();
            forgetpassword = null;
          }
        }
      }
      catch (Exception ex)
      {
        errorlogger.logerror(ex);
        response.requeststatus = status.errordetailsfetched;
        // Only the exception message is sent back; the full exception goes to errorlogger.
        response.errormessage = ex.Message;
      }
      finally
      {
        if (checksession != null)
        {
          checksession.Dispose();
          checksession = null;
        }
        if (db != null)
        {
          db.Dispose();
          db = null;
        }
        if (globalMaster != null)
        {
          globalMaster.Dispose();
          globalMaster = null;
        }
      }
      return response;
    }
  }
}
