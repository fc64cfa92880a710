/*
 * Serves the home page through four POST actions: one returns the logged-in user's applications,
 * one lists tenants, one loads developer modules and one creates a tenant. Each action validates
 * the request's sessionid and companyid, resolves them to a database handle and user via
 * checksession.getsessionbyid, and returns an error response if either comes back null. The
 * resolved pair is then assigned to an applicationsetting or HomePage object, which does the
 * actual work. Its result either fills the response's data or, for developer modules and tenant
 * creation, replaces the response object entirely. Exceptions are logged through errorlogger and
 * turned into a response rather than rethrown.
 */
using Fendetec.Util;
using Fendetec.Artwork;
using Fendetec.Version5.Session;
using Fendetec.Version5.Collection;
using System.Web.Http;
using System;
using System.Collections.Generic;
using Fendetec.Version5.Application;
using Fendetec.Version5.Security;
using Fendetec.Security;
using Fendetec.Version5.HomePage;

namespace valrilio.Controllers.home_page
{
    /// <summary>
    /// Web API controller with no fields. Each action builds its own session, database and user
    /// objects for the request.
    /// </summary>
    public class HomePageController : ApiController
    {
        /// <summary>
        /// Fetches all the applications for the logged in user
        /// </summary>
        [HttpPost]
        [ActionName("GetAllApplications")]
        public response<List<applicationUsers>> GetAllApplications(request<string> applicationData)
        {
            response<List<applicationUsers>> result = new response<List<applicationUsers>>();
            Application application = new Application();
            applicationsetting setting = new applicationsetting();
            karomidb db = new karomidb();
            user user = new user();
            checksession session = new checksession();
            string message = string.Empty;
            List<applicationUsers> appsResult = new List<applicationUsers>();
            try
            {
                // Null or empty ids give status.error here. The three actions below use
                // status.failure and also reject whitespace-only ids through IsNullOrWhiteSpace.
                if (null == applicationData.sessionid || "" == applicationData.sessionid || null == applicationData.companyid || "" == applicationData.companyid)
                {
                    result.requeststatus = status.error;
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    return result;
                }
                session.getsessionbyid(applicationData.sessionid, applicationData.companyid, out db, out user);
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
                message = applicationData.data;
                setting.db = db;
                setting.loggedinuser = user;
                // applicationsetting works against the session's database and user, which are
                // assigned just above.
                appsResult = setting.GetAllApplications();
                // data is filled only for a non-empty list, and requeststatus is never set on this
                // path. Callers can only tell an empty result from a filled one by whether data is
                // present.
                if (null != appsResult && appsResult.Count > 0)
                {
                    result.data = appsResult;
                }
            }
            catch (Exception ex)
            {
                // On an exception, data is cleared and a fixed message is set, while requeststatus
                // keeps its default.
                errorlogger.logerror(ex, ex.StackTrace);
                result.data = null;
                result.errormessage = "Error in Getting ApplicationDetails";
            }
            return result;
        }

        /// <summary>
         /// Fetches Tenant Details
        /// </summary>
        [HttpPost]
        [ActionName("GetAllTenants")]
        public response<List<TenantDetail>> GetAllTenants([FromBody]request<string> data)
        {
            response<List<TenantDetail>> result = new response<List<TenantDetail>>();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user user = new user();
            List<TenantDetail> tenantDetails = new List<TenantDetail>();
            HomePage homePage = new HomePage();
            try
            {
                if (string.IsNullOrWhiteSpace(data.sessionid) || string.IsNullOrWhiteSpace(data.companyid))
                {
                    result.requeststatus = status.failure;
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    return result;
                }
                session.getsessionbyid(data.sessionid, data.companyid, out db, out user);
                if (null == db)
                {
                    result.requeststatus = status.failure;
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    return result;
                }
                if (null == user)
                {
                    result.requeststatus = status.failure;
                    result.errormessage = "DMS.SESSIONUSER_INVALID";
                    return result;
                }
                homePage.db = db;
                homePage.loggedinuser = user;
                tenantDetails = homePage.GetTenants();
                // A null list and an empty list are both reported as status.failure with "Tenant
                // List Empty". Only a list with at least one entry counts as success.
                if (tenantDetails != null)
                {
                    if (tenantDetails.Count > 0)
                    {
                        result.data = tenantDetails;
                        result.requeststatus = status.success;
                    }
                    else
                    {
                        result.data = null;
                        result.errormessage = "Tenant List Empty";
                        result.requeststatus = status.failure;
                    }
                }
                else
                {
                    result.data = null;
                    result.errormessage = "Tenant List Empty";
                    result.requeststatus = status.failure;
                }
                return result;
            }
            catch (Exception ex)
            {
                // The exception message is logged as extra detail and also returned to the caller
                // in errormessage.
                errorlogger.logerror(ex, ex.Message);
                result.data = null;
                result.requeststatus = status.failure;
                result.errormessage = ex.Message;
                return result;
            }
        }
        /// <summary>
        /// Fetches Developer Details
        /// </summary>
        [HttpPost]
        [ActionName("GetDeveloperModules")]
        public response<DevData> GetDeveloperModules([FromBody]request<string> data)
        {
            response<DevData> result = new response<DevData>();
            checksession session = new checksession();
            karomidb db = new karomidb();
            user user = new user();
            TenantDetail tenantDetails = new TenantDetail();
            HomePage homePage = new HomePage();
            try
            {
                if (string.IsNullOrWhiteSpace(data.sessionid) || string.IsNullOrWhiteSpace(data.companyid))
                {
                    result.requeststatus = status.failure;
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    return result;
                }
                session.getsessionbyid(data.sessionid, data.companyid, out db, out user);
                if (null == db)
                {
                    result.requeststatus = status.failure;
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    return result;
                }
                if (null == user)
                {
                    result.requeststatus = status.failure;
                    result.errormessage = "DMS.SESSIONUSER_INVALID";
                    return result;
                }
                homePage.db = db;
                homePage.loggedinuser = user;
                // The whole response is replaced by the one LoadDeveloperModules builds, so its
                // status, message and data come entirely from HomePage.
                result = homePage.LoadDeveloperModules();
                return result;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.Message);
                result.data = null;
                result.requeststatus = status.failure;
                // The exception message is appended directly after the fixed text with no
                // separator between them.
                result.errormessage = "Error in Getting Developer Modules" + ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Create Tenant
        /// </summary>
        [HttpPost]
        [ActionName("CreateTenant")]
        public response<TenantInfo> CreateTenant([FromBody]request<TenantInfo> data)
        {
            response<TenantInfo> result = new response<TenantInfo>();
            karomidb db = new karomidb();
            user user = new user();
            checksession session = new checksession();
            HomePage homePage = new HomePage();
            try
            {
                if (string.IsNullOrWhiteSpace(data.sessionid) || string.IsNullOrWhiteSpace(data.companyid))
                {
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    result.requeststatus = status.failure;
                    return result;
                }
                session.getsessionbyid(data.sessionid, data.companyid, out db, out user);
                if (null == db)
                {
                    result.errormessage = "DMS.SESSIONDB_INVALID";
                    result.requeststatus = status.failure;
                    return result;
                }
                if (null == user)
                {
                    result.requeststatus = status.failure;
                    result.errormessage = "DMS.SESSIONUSER_INVALID";
                    return result;
                }
                homePage.db = db;
                homePage.loggedinuser = user;
                // With a null TenantInfo payload, no tenant is added and the response goes back
                // with no status or message set.
                if (data.data != null)
                {
                    // The answer is AddTenant's: its message says whether the tenant was added.
                    result = homePage.AddTenant(data.data);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller gets a response with no
                // status or message set.
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return result;
        }
    }
}
