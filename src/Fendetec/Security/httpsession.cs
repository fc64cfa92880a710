/*
 * Works out which signed-in user a web request belongs to by looking its session id up in
 * portal_session and joining the user and the tenant's database row. checksession takes the id and
 * company from the request and passes them to the static findsession, which httpsessionwebmethod
 * also calls with ids it is given. Only a found row sets sessionstatus to 0 and fills the id
 * properties. killsession deletes a session row through a connection the caller has already
 * opened.
 */
using System;
using System.Data;
using System.Web;
using Fendetec.Util;

namespace Fendetec.Security
{
    /// <summary>
    /// The signed-in session of a page request: the session id comes from the kid query value or the
    /// _userKID cookie that sign-in sets, the company from the companyid query value or the default
    /// company. sessionstatus is 0 for a live session, 1 otherwise.
    /// </summary>
    public class httpsession : IDisposable
    {
        #region variables
        /// <summary>
        /// Starts at 1, so a request whose session is not found, or a page that never calls
        /// checksession, reads as not signed in.
        /// </summary>
        private int int_sessionstatus = 1;
        private string str_sessionid = "";
        private string str_companyid = "";
        private string str_userid = "";
        private string str_tenantid = "";
        private string str_tenantdbid = "";
        #endregion variables

        #region properties
        public int sessionstatus { get { return int_sessionstatus; } }
        public string sessionid { get { return str_sessionid; } }
        public string companyid { get { return str_companyid; } }
        public string userid { get { return str_userid; } }
        public string tenantid { get { return str_tenantid; } }
        public string tenantdbid { get { return str_tenantdbid; } }
        #endregion properties

        #region methods
        public void checksession()
        {
            HttpRequest obj_request = HttpContext.Current.Request;
            // The query value wins over the cookie; the cookie, read through its subkey "0", is
            // used only when kid is missing or empty.
            string str_kid = obj_request.QueryString["kid"];
            if ((str_kid == null || str_kid == "") && obj_request.Cookies["_userKID"] != null)
            {
                str_kid = obj_request.Cookies["_userKID"]["0"];
            }
            string str_company = obj_request.QueryString["companyid"];
            if (str_company == null || str_company == "")
            {
                str_company = glbfunctions.defaultcompany();
            }
            // The out arguments are these instance fields, so on a miss they keep the empty
            // strings that findsession sets first.
            if (findsession(str_kid, str_company, out str_userid, out str_tenantid, out str_tenantdbid))
            {
                str_sessionid = str_kid;
                str_companyid = str_company;
                int_sessionstatus = 0;
            }
        }

        /// <summary>
        /// Ends the session str_sessionid.
        /// </summary>
        public int killsession(ref karomidb obj_db, string str_sessionid)
        {
            // Uses the caller's connection and leaves it open; once the row is gone, a later
            // checksession with this id keeps sessionstatus at 1.
            return obj_db.Execute("delete from " + obj_db.sessiondb + "portal_session where session_id=@p0", str_sessionid);
        }

        /// <summary>
        /// True when str_sessionid is a live session; gives its user, tenant and tenant database.
        /// </summary>
        public static bool findsession(string str_sessionid, string str_companyid, out string str_userid, out string str_tenantid, out string str_tenantdbid)
        {
            str_userid = "";
            str_tenantid = "";
            str_tenantdbid = "";
            // The company picks the database and the id picks the row, so without either one the
            // answer is false and no connection is opened.
            if (str_sessionid == null || str_sessionid == "" || str_companyid == null || str_companyid == "")
            {
                return false;
            }
            karomidb obj_db = null;
            try
            {
                obj_db = new karomidb(str_companyid, glbfunctions.karomienterprisedirectory());
                obj_db.open(obj_db.sessionconn, obj_db.dbtype);
                DataSet obj_ds = null;
                obj_db.GetDataSet("select portal_user.user_kid, portal_user.tenant_id, tenant_db.tenantdbid from " + obj_db.sessiondb + "portal_session portal_session" + obj_db.nolock + "inner join " + obj_db.sessiondb + "portal_user portal_user" + obj_db.nolock + "on portal_user.user_kid=portal_session.user_kid inner join " + obj_db.sessiondb + "tenant_db tenant_db" + obj_db.nolock + "on tenant_db.tenant_id=portal_user.tenant_id where portal_session.session_id=@p0", out obj_ds, str_sessionid);
                // Only the first row is read; the inner joins drop a session whose user or
                // tenant_db row is missing, so it counts as not live.
                if (obj_ds == null || obj_ds.Tables[0].Rows.Count == 0)
                {
                    return false;
                }
                str_userid = obj_ds.Tables[0].Rows[0][0].ToString();
                str_tenantid = obj_ds.Tables[0].Rows[0][1].ToString();
                str_tenantdbid = obj_ds.Tables[0].Rows[0][2].ToString();
                return true;
            }
            catch (Exception ex)
            {
                // Connection and query errors are logged and count as no session, so a page sees
                // the same result as for an unknown id.
                errorlogger.logerror(ex, "httpsession.findsession");
                return false;
            }
            finally
            {
                if (obj_db != null)
                {
                    obj_db.Dispose();
                }
            }
        }

        public void Dispose()
        {
        }
        #endregion methods
    }
}
