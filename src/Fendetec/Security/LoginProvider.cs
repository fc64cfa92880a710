using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Security
{
    /// <summary>
    /// Signs a user in. ValidateUser checks the user, the password and the tenant's licensed users,
    /// then opens a session (table portal_session). Loginstatusid tells why it failed: 2 unknown user,
    /// 20 deactivated, 49 locked (also when this failure reaches the policy's incorrect attempts within
    /// 30 minutes), 21 wrong password, 19 the tenant's active users exceed its licensed users.
    /// </summary>
    public class LoginProvider
    {
        #region variables
        private string str_companyid = "";
        private string str_karomisessionid = "";
        private string str_karomiuserid = "";
        private string str_usertenantid = "";
        private bool bool_expire = false;
        private int int_loginstatusid = -1;
        private string str_licenselog = "";
        #endregion variables

        #region properties
        public string companyid { set { str_companyid = value; } }
        public string karomisessionid { get { return str_karomisessionid; } }
        public string karomiuserid { get { return str_karomiuserid; } }
        public string usertenantid { get { return str_usertenantid; } }
        /// <summary>True when the password is older than the policy's expiry days.</summary>
        public bool boolexpire { get { return bool_expire; } }
        public int Loginstatusid { get { return int_loginstatusid; } }
        /// <summary>The licence count, for debug output.</summary>
        public string Licenselog { get { return str_licenselog; } }
        #endregion properties

        #region methods
        public bool ValidateUser(string str_username, string str_password)
        {
            karomidb obj_db = null;
            user obj_user = null;
            try
            {
                obj_db = new karomidb(str_companyid, glbfunctions.karomienterprisedirectory());
                obj_db.open(obj_db.sessionconn, obj_db.dbtype);

                int_loginstatusid = checkuser(obj_db, str_username, str_password, out obj_user);
                str_karomiuserid = obj_user.user_kid;
                str_usertenantid = obj_user.tenantid;
                if (int_loginstatusid != 0)
                {
                    return false;
                }

                passwordpolicy obj_policy = new passwordpolicy();
                obj_policy.db = obj_db;
                obj_policy.load();
                int int_expirydays = 0;
                string str_setdate = "";
                DateTime dt_setdate;
                obj_db.GetSingleValue("select password_setdate from " + obj_db.sessiondb + "portal_user" + obj_db.nolock + "where user_kid=@p0", 0, ref str_setdate, obj_user.user_kid);
                if (int.TryParse(obj_policy.expirein, out int_expirydays) && int_expirydays > 0 && DateTime.TryParse(str_setdate, out dt_setdate))
                {
                    bool_expire = dt_setdate.AddDays(int_expirydays) < DateTime.Now;
                }
                obj_policy.Dispose();

                str_karomisessionid = glbfunctions.getuniquenumber(obj_user.user_kid);
                if (obj_db.Execute("insert into " + obj_db.sessiondb + "portal_session (session_id, user_kid, company_id, session_logged_in_time) values (@p0, @p1, @p2, getdate())", str_karomisessionid, obj_user.user_kid, str_companyid) != 0)
                {
                    str_karomisessionid = "";
                    int_loginstatusid = -1;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "LoginProvider.ValidateUser");
                return false;
            }
            finally
            {
                if (obj_user != null)
                {
                    obj_user.Dispose();
                }
                if (obj_db != null)
                {
                    obj_db.close();
                    obj_db.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks a user's name and password (an e-signature) on obj_db without opening a session: 0 when they
        /// are right, else the status code of ValidateUser, also in int_userstatus and str_userstatus.
        /// </summary>
        public int CheckuserbyName(string str_username, string str_password, string str_authenticationtype, string str_companyid, string str_domain, karomidb obj_db, ref string str_userkid, ref string str_userstatus, ref int int_userstatus)
        {
            user obj_user = null;
            int_userstatus = checkuser(obj_db, str_username, str_password, out obj_user);
            str_userkid = obj_user.user_kid;
            str_userstatus = int_userstatus.ToString();
            obj_user.Dispose();
            return int_userstatus;
        }

        /// <summary>
        /// The status of a sign-in with these credentials: 0, or 2, 20, 49, 21 or 19 (see the class). A wrong
        /// password is recorded and locks the user at the policy's incorrect attempts; a right one clears them.
        /// </summary>
        private int checkuser(karomidb obj_db, string str_username, string str_password, out user obj_user)
        {
            obj_user = new user();
            obj_user.db = obj_db;
            if (str_username.Contains("@"))
            {
                obj_user.loadbymailid(str_username);
            }
            else
            {
                obj_user.loaduserbyname(str_username);
            }
            if (!obj_user.ifexists)
            {
                return 2;
            }
            obj_db.loadtenantdetails(obj_user.tenantid);
            if (obj_user.isactivated != 1)
            {
                return 20;
            }
            if (obj_user.userlocked == 3)
            {
                return 49;
            }
            if (Check_fendetecPassword(obj_user.password, str_password) != 0)
            {
                passwordpolicy obj_policy = new passwordpolicy();
                obj_policy.db = obj_db;
                obj_policy.load();
                obj_db.Execute("insert into " + obj_db.sessiondb + "portal_user_incorrect (user_kid, attempt_date) values (@p0, getdate())", obj_user.user_kid);
                string str_attempts = "";
                int int_attempts = 0;
                int int_allowed = 0;
                obj_db.GetSingleValue("select count(user_kid) from " + obj_db.sessiondb + "portal_user_incorrect" + obj_db.nolock + "where user_kid=@p0 and attempt_date > dateadd(mi, -30, getdate())", 0, ref str_attempts, obj_user.user_kid);
                int.TryParse(str_attempts, out int_attempts);
                if (int.TryParse(obj_policy.incorrectattempt, out int_allowed) && int_allowed > 0 && int_attempts >= int_allowed)
                {
                    obj_user.lockuser(obj_user.user_kid);
                    return 49;
                }
                return 21;
            }
            if (checklicense(obj_db, obj_user.tenantid) != 0)
            {
                return 19;
            }
            obj_db.Execute("delete from " + obj_db.sessiondb + "portal_user_incorrect where user_kid=@p0", obj_user.user_kid);
            return 0;
        }

        /// <summary>
        /// 0 when str_password is the password stored as str_storedpassword, 21 when it is not.
        /// </summary>
        public int Check_fendetecPassword(string str_storedpassword, string str_password)
        {
            return new password().checkpassword(str_storedpassword, str_password) ? 0 : 21;
        }

        /// <summary>
        /// 0 while the tenant's active users stay within its licensed users, 19 past them.
        /// </summary>
        private int checklicense(karomidb obj_db, string str_tenantid)
        {
            string str_licensed = "";
            string str_active = "";
            int int_licensed = 0;
            int int_active = 0;
            obj_db.GetSingleValue("select licensed_users from " + obj_db.sessiondb + "portal_tenant" + obj_db.nolock + "where tenant_id=@p0", 0, ref str_licensed, str_tenantid);
            obj_db.GetSingleValue("select count(user_kid) from " + obj_db.sessiondb + "portal_user" + obj_db.nolock + "where tenant_id=@p0 and user_isactivated=1", 0, ref str_active, str_tenantid);
            int.TryParse(str_licensed, out int_licensed);
            int.TryParse(str_active, out int_active);
            str_licenselog = "Licensed users: " + int_licensed + ", active users: " + int_active;
            return int_active > int_licensed ? 19 : 0;
        }
        #endregion methods
    }
}
