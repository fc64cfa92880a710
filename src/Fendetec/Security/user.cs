/*
 * Holds one portal user row, loaded by key, login name or mail address into private fields that
 * read-only properties expose, and carries out the user's password, role and account changes. The
 * db property must be set first, since every query draws its table prefixes, lock hints and
 * parameters from it. Methods that read str_user_kid or str_tenantid, namely gettimezone,
 * checkrole, edit and loadadminuser, act on the user of the last successful load. updatepassword
 * checks a new password against the tenant's passwordpolicy and the recent password history, then
 * stores its hash and appends it to that history through insertpwd, which add also uses for the
 * first password.
 */
using System;
using System.Data;
using System.Linq;
using Fendetec.Util;

namespace Fendetec.Security
{
    /// <summary>
    /// A user of the portal (table portal_user). The load methods return 0 when the query ran;
    /// ifexists tells whether the user was found.
    /// </summary>
    public class user : IDisposable
    {
        #region variables
        /// <summary>
        /// Column list used by every load; load reads each of these columns back by name, so a
        /// column read there must also be listed here.
        /// </summary>
        private const string str_columns = "user_kid, user_id_fendetec, user_lastname, user_mailid, tenant_id, kusertype, user_isactivated, user_locked, user_password, securityquestion, language_id, locale_id, user_culture, stylesheet, dob, doj, employeeid, sex, mobileno, timezone";

        private karomidb obj_db;
        /// <summary>
        /// False until a load finds a row.
        /// </summary>
        private bool bool_ifexists = false;
        private string str_user_kid = "";
        private string str_user_fendetec_id = "";
        private string str_lastname = "";
        private string str_mailid = "";
        private string str_tenantid = "";
        private int int_kusertype = 0;
        private int int_isactivated = 0;
        private int int_userlocked = 0;
        private string str_password = "";
        private string str_securityquestion = "";
        private string str_languageid = "";
        private string str_localeid = "";
        private string str_userculture = "";
        private string str_stylesheet = "";
        /// <summary>
        /// geo_time and geo_display are not in str_columns; only gettimezone fills them.
        /// </summary>
        private string str_geo_time = "";
        private string str_geo_display = "";
        private string str_dob = "";
        private string str_doj = "";
        private string str_employeeid = "";
        private string str_sex = "";
        private string str_mobileno = "";
        private string str_timezone = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string user_kid { get { return str_user_kid; } }
        public string user_fendetec_id { get { return str_user_fendetec_id; } }
        public string lastname { get { return str_lastname; } }
        public string mailid { get { return str_mailid; } }
        public string tenantid { get { return str_tenantid; } }
        /// <summary>1 is the primary user (administrator) of a tenant, 4 a plain user.</summary>
        public int kusertype { get { return int_kusertype; } }
        /// <summary>Whether the user is the primary user (administrator) of his tenant (kusertype 1).</summary>
        public bool isadmin { get { return int_kusertype == 1; } }
        /// <summary>1 active, 2 deactivated, 0 not yet activated.</summary>
        public int isactivated { get { return int_isactivated; } }
        /// <summary>3 when locked.</summary>
        public int userlocked { get { return int_userlocked; } }
        /// <summary>The stored (hashed) password.</summary>
        public string password { get { return str_password; } }
        public string securityquestion { get { return str_securityquestion; } }
        public string languageid { get { return str_languageid; } }
        public string localeid { get { return str_localeid; } }
        public string userculture { get { return str_userculture; } }
        public string stylesheet { get { return str_stylesheet; } }
        /// <summary>The UTC offset of the user's time zone as hours.minutes (5.3 is +05:30), set by gettimezone.</summary>
        public string geo_time { get { return str_geo_time; } }
        /// <summary>The name of the user's time zone, such as (UTC+05:30), set by gettimezone.</summary>
        public string geo_display { get { return str_geo_display; } }
        /// <summary>The user's name as shown (the name column of portal_user).</summary>
        public string fullname { get { return str_lastname; } }
        public string dob { get { return str_dob; } }
        public string doj { get { return str_doj; } }
        public string employeeid { get { return str_employeeid; } }
        public string sex { get { return str_sex; } }
        public string mobileno { get { return str_mobileno; } }
        /// <summary>The user's time zone: a geo_index of portal_geo.</summary>
        public string timezone { get { return str_timezone; } }
        #endregion properties

        #region load
        /// <summary>
        /// All three lookups run the same column list through load; only the where clause and the
        /// value differ.
        /// </summary>
        public int loaduser(string str_userkid)
        {
            return load("user_kid=@p0", str_userkid);
        }

        public int loaduserbyname(string str_username)
        {
            return load("user_id_fendetec=@p0", str_username);
        }

        /// <summary>
        /// If several users share a mail address, only the first row the query returns is loaded.
        /// </summary>
        public int loadbymailid(string str_mailid)
        {
            return load("user_mailid=@p0", str_mailid);
        }

        /// <summary>
        /// Loads the install's administrator, the user that server config key "user" names.
        /// </summary>
        public int loadadmin()
        {
            // The key comes from the server configuration rather than from a tenant; the load then
            // runs as loaduser does.
            return loaduser(obj_db.serverconfig.getnodevalue("user"));
        }

        private int load(string str_where, string str_value)
        {
            DataSet obj_ds = null;
            // str_where is one of the fixed clauses of the callers, with the value passed as @p0;
            // a null value is sent as an empty string.
            int int_return = obj_db.GetDataSet("select " + str_columns + " from " + obj_db.sessiondb + "portal_user" + obj_db.nolock + "where " + str_where, out obj_ds, str_value ?? "");
            // When the query fails or finds nothing, the fields keep the values of any earlier
            // load while ifexists turns false, so callers must check ifexists before reading them.
            bool_ifexists = int_return == 0 && obj_ds.Tables[0].Rows.Count > 0;
            if (bool_ifexists)
            {
                DataRow obj_row = obj_ds.Tables[0].Rows[0];
                str_user_kid = obj_row["user_kid"].ToString();
                str_user_fendetec_id = obj_row["user_id_fendetec"].ToString();
                str_lastname = obj_row["user_lastname"].ToString();
                str_mailid = obj_row["user_mailid"].ToString();
                str_tenantid = obj_row["tenant_id"].ToString();
                // TryParse gives 0 for a null or non-numeric column instead of throwing, so such a
                // user reads as kusertype 0, not activated and not locked.
                int.TryParse(obj_row["kusertype"].ToString(), out int_kusertype);
                int.TryParse(obj_row["user_isactivated"].ToString(), out int_isactivated);
                int.TryParse(obj_row["user_locked"].ToString(), out int_userlocked);
                str_password = obj_row["user_password"].ToString();
                str_securityquestion = obj_row["securityquestion"].ToString();
                str_languageid = obj_row["language_id"].ToString();
                str_localeid = obj_row["locale_id"].ToString();
                str_userculture = obj_row["user_culture"].ToString();
                str_stylesheet = obj_row["stylesheet"].ToString();
                str_dob = obj_row["dob"].ToString();
                str_doj = obj_row["doj"].ToString();
                str_employeeid = obj_row["employeeid"].ToString();
                str_sex = obj_row["sex"].ToString();
                str_mobileno = obj_row["mobileno"].ToString();
                str_timezone = obj_row["timezone"].ToString();
            }
            return int_return;
        }

        /// <summary>
        /// The security questions a user may choose from: question_id, question.
        /// </summary>
        public int getquestiondataset(ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select question_id, question from " + obj_db.sessiondb + "portal_securityquestion" + obj_db.nolock, out obj_ds);
        }

        /// <summary>
        /// The UTC offset of the loaded user's time zone (portal_user.timezone, a portal_geo row); zero when
        /// the user has none.
        /// </summary>
        public TimeSpan gettimezone()
        {
            DataSet obj_ds = null;
            // Joins portal_user.timezone to portal_geo.geo_index for the loaded user's key; a user
            // with no timezone or an unknown index gives no row, and geo_time then keeps its
            // earlier value, empty on a fresh object.
            if (obj_db.GetDataSet("select portal_geo.geo_time, portal_geo.geo_display from " + obj_db.sessiondb + "portal_user portal_user" + obj_db.nolock + "inner join " + obj_db.datadb + "portal_geo portal_geo" + obj_db.nolock + "on portal_geo.geo_index=portal_user.timezone where portal_user.user_kid=@p0", out obj_ds, str_user_kid) == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                str_geo_time = obj_ds.Tables[0].Rows[0]["geo_time"].ToString();
                str_geo_display = obj_ds.Tables[0].Rows[0]["geo_display"].ToString();
            }
            decimal dec_offset = 0;
            // The invariant culture makes the dot the decimal separator whatever the server
            // culture; an empty or unparsable value gives 0.
            decimal.TryParse(str_geo_time, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dec_offset);
            int int_hours = (int)decimal.Truncate(dec_offset);
            // The fraction holds minutes, not a share of an hour: 5.3 gives hours 5 and (5.3 - 5)
            // x 100 = 30 minutes, +05:30; -3.3 gives hours -3 and -30 minutes, so the TimeSpan is
            // -03:30.
            return new TimeSpan(int_hours, (int)Math.Round((dec_offset - int_hours) * 100), 0);
        }

        public bool checkrole(string str_roleid)
        {
            string str_count = "";
            // Counts the loaded user's rows for the role; the count comes back as text in
            // str_count.
            obj_db.GetSingleValue("select count(user_kid) from " + obj_db.sessiondb + "portal_roleuser" + obj_db.nolock + "where user_kid=@p0 and role_id=@p1", 0, ref str_count, str_user_kid, str_roleid);
            // An empty string, as when no value came back, and "0" both mean no role; any other
            // count means the user has it.
            return str_count != "" && str_count != "0";
        }
        #endregion load

        #region password
        /// <summary>
        /// Adds the stored password to the user's password history unless it stands there already.
        /// </summary>
        public int insertpwd(string str_userkid, string str_storedpassword)
        {
            // The not exists clause means a repeated call with the same user and hash adds only
            // one row; created_date orders the history that updatepassword reads newest first.
            return obj_db.Execute("insert into " + obj_db.sessiondb + "portal_passwordhistory (user_kid, user_password, created_date) select @p0, @p1, getdate() where not exists (select user_kid from " + obj_db.sessiondb + "portal_passwordhistory where user_kid=@p0 and user_password=@p1)", str_userkid, str_storedpassword);
        }

        /// <summary>
        /// Sets a new password under the tenant's policy. 0 when set; 58 shorter than the policy's
        /// length, 59 no special character, 60 no upper case letter, 81 not both letters and digits,
        /// 62 one of the last passwords of the policy's history; -1 failed.
        /// </summary>
        public int updatepassword(string str_userkid, string str_newpassword)
        {
            // The policy read is that of obj_db's tenant, not of the tenant of str_userkid; the
            // policy object shares obj_db.
            passwordpolicy obj_policy = new passwordpolicy();
            obj_policy.db = obj_db;
            obj_policy.load();
            int int_length = 0;
            int int_history = 0;
            // Without a policy row these strings are empty, TryParse gives 0 and the flags below
            // are false, so length and history then require nothing.
            int.TryParse(obj_policy.length, out int_length);
            int.TryParse(obj_policy.history, out int_history);
            bool bool_special = obj_policy.special == "1";
            bool bool_uppercase = obj_policy.uppercase == "1";
            bool bool_alphanumeric = obj_policy.alphanumeric == "1";
            // Dispose only drops the policy's reference to the shared db, which this method keeps
            // using.
            obj_policy.Dispose();

            // The rules run in a fixed order and the first failure is returned: "abc" under length
            // 8 with upper case required gives 58, not 60.
            if (str_newpassword.Length < int_length)
            {
                return 58;
            }
            // The password needs at least one character that is neither letter nor digit:
            // "Secret12" gives 59, "Secret12!" passes.
            if (bool_special && str_newpassword.All(char.IsLetterOrDigit))
            {
                return 59;
            }
            if (bool_uppercase && !str_newpassword.Any(char.IsUpper))
            {
                return 60;
            }
            // Both a letter and a digit must appear: "password" gives 81, "pass1" passes.
            if (bool_alphanumeric && !(str_newpassword.Any(char.IsLetter) && str_newpassword.Any(char.IsDigit)))
            {
                return 81;
            }

            password obj_password = new password();
            DataSet obj_ds = null;
            // History rows come newest first; a failed query returns -1 before anything is
            // written.
            if (obj_db.GetDataSet("select user_password from " + obj_db.sessiondb + "portal_passwordhistory" + obj_db.nolock + "where user_kid=@p0 order by created_date desc", out obj_ds, str_userkid) != 0)
            {
                return -1;
            }
            // Only the newest int_history rows are compared: with history 3 and five stored rows,
            // the two oldest passwords may be used again, and history 0 skips the check.
            for (int i = 0; i < obj_ds.Tables[0].Rows.Count && i < int_history; i++)
            {
                // The stored values are hashes, so each one is checked with password.checkpassword
                // against the plain new password rather than compared as text.
                if (obj_password.checkpassword(obj_ds.Tables[0].Rows[i][0].ToString(), str_newpassword))
                {
                    return 62;
                }
            }

            string str_stored = obj_password.hashpassword(str_newpassword);
            // password_setdate is reset together with the hash; the history is written only when
            // this update returned 0, so a failed update leaves it unchanged.
            int int_return = obj_db.Execute("update " + obj_db.sessiondb + "portal_user" + obj_db.rowlock + "set user_password=@p0, password_setdate=getdate() where user_kid=@p1", str_stored, str_userkid);
            if (int_return == 0)
            {
                // The new hash becomes the newest history row, so the next change compares against
                // it first.
                int_return = insertpwd(str_userkid, str_stored);
            }
            return int_return;
        }

        public int lockuser(string str_userkid)
        {
            // 3 is the locked value that userlocked reports; unlockuser sets it back to 0.
            return obj_db.Execute("update " + obj_db.sessiondb + "portal_user" + obj_db.rowlock + "set user_locked=3 where user_kid=@p0", str_userkid);
        }
        #endregion password

        #region administration
        /// <summary>
        /// Adds a user of tenant str_tenantid, active and unlocked, with the given password (kept
        /// hashed, the first of its password history) and role. 5 when the login name is taken; str_userkid gets the new user's key.
        /// </summary>
        public int add(string str_domain, string str_loginname, string str_password, string str_mailid, string str_fullname, string str_roleid, string str_locationid, string str_departmentid, string str_dob, string str_doj, string str_empno, string str_sex, string str_languageid, string str_geo, int int_usertype, string str_tenantid, ref string str_userkid)
        {
            string str_count = "";
            // The count has no tenant filter, so a login name must be unused across all tenants.
            obj_db.GetSingleValue("select count(user_kid) from " + obj_db.sessiondb + "portal_user" + obj_db.nolock + "where user_id_fendetec=@p0", 0, ref str_count, str_loginname);
            // Any count other than "0" returns 5 before a hash, key or row is made.
            if (str_count != "0")
            {
                return 5;
            }
            string str_stored = new password().hashpassword(str_password);
            // The new key reaches the caller through str_userkid even when a later step fails.
            str_userkid = glbfunctions.getuniquenumber(str_loginname);
            // New users start activated (1), unlocked (0) and in culture en-US; an empty str_geo
            // is stored as null, so gettimezone finds no portal_geo row and returns a zero offset.
            int int_return = obj_db.Execute("insert into " + obj_db.sessiondb + "portal_user (user_kid, user_id_fendetec, user_id_nt, user_lastname, user_mailid, tenant_id, kusertype, user_isactivated, user_locked, user_password, password_setdate, language_id, user_culture, dob, doj, employeeid, sex, timezone, location_id, department_id) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 1, 0, @p7, getdate(), @p8, 'en-US', @p9, @p10, @p11, @p12, @p13, @p14, @p15)", str_userkid, str_loginname, str_domain, str_fullname, str_mailid, str_tenantid, int_usertype, str_stored, str_languageid, str_dob, str_doj, str_empno, str_sex, str_geo == "" ? null : str_geo, str_locationid, str_departmentid);
            if (int_return == 0)
            {
                int_return = insertpwd(str_userkid, str_stored); //the first password opens the history, as sign-in's first-login check expects
            }
            // Each step runs only when the one before returned 0; an empty role skips the role row
            // and returns the result of the history insert.
            if (int_return == 0 && !string.IsNullOrEmpty(str_roleid))
            {
                int_return = obj_db.Execute("insert into " + obj_db.sessiondb + "portal_roleuser (role_id, tenant_id, user_kid) values (@p0, @p1, @p2)", str_roleid, str_tenantid, str_userkid);
            }
            return int_return;
        }

        /// <summary>Changes the loaded user's details; a role given replaces the user's roles.</summary>
        public int edit(string str_fullname, string str_mailid, string str_locationid, string str_departmentid, string str_roleid, string str_dob, string str_doj, string str_empno, string str_sex, string str_languageid, string str_geo, string str_mobileno)
        {
            // Acts on the loaded user's key rather than a parameter, so a successful load must
            // come first; the loaded fields are not refreshed after the update.
            int int_return = obj_db.Execute("update " + obj_db.sessiondb + "portal_user" + obj_db.rowlock + "set user_lastname=@p0, user_mailid=@p1, location_id=@p2, department_id=@p3, dob=@p4, doj=@p5, employeeid=@p6, sex=@p7, language_id=@p8, timezone=@p9, mobileno=@p10 where user_kid=@p11", str_fullname, str_mailid, str_locationid, str_departmentid, str_dob, str_doj, str_empno, str_sex, str_languageid, str_geo == "" ? null : str_geo, str_mobileno, str_user_kid);
            if (int_return == 0 && !string.IsNullOrEmpty(str_roleid))
            {
                // All the user's roles are removed before the one given is added, so an edit with
                // a role leaves the user with that role alone; an empty str_roleid keeps the roles
                // as they were.
                int_return = obj_db.Execute("delete from " + obj_db.sessiondb + "portal_roleuser where user_kid=@p0", str_user_kid);
                if (int_return == 0)
                {
                    // Uses the loaded tenant id, the tenant that the user row holds.
                    int_return = obj_db.Execute("insert into " + obj_db.sessiondb + "portal_roleuser (role_id, tenant_id, user_kid) values (@p0, @p1, @p2)", str_roleid, str_tenantid, str_user_kid);
                }
            }
            return int_return;
        }

        public int activateuser(string str_userkid)
        {
            // 1 is the active state that isactivated reports; deactivateuser sets 2.
            return obj_db.Execute("update " + obj_db.sessiondb + "portal_user" + obj_db.rowlock + "set user_isactivated=1 where user_kid=@p0", str_userkid);
        }

        public int deactivateuser(string str_userkid)
        {
            return obj_db.Execute("update " + obj_db.sessiondb + "portal_user" + obj_db.rowlock + "set user_isactivated=2 where user_kid=@p0", str_userkid);
        }

        /// <summary>Unlocks the user and forgets the user's wrong sign-in attempts.</summary>
        public int unlockuser(string str_userkid)
        {
            int int_return = obj_db.Execute("update " + obj_db.sessiondb + "portal_user" + obj_db.rowlock + "set user_locked=0 where user_kid=@p0", str_userkid);
            if (int_return == 0)
            {
                // Runs only after the unlock returned 0, so a failed unlock leaves the recorded
                // attempts in place.
                int_return = obj_db.Execute("delete from " + obj_db.sessiondb + "portal_user_incorrect where user_kid=@p0", str_userkid);
            }
            return int_return;
        }

        /// <summary>Loads into obj_admin the primary user (user type 1) of the loaded user's tenant.</summary>
        public int loadadminuser(ref user obj_admin)
        {
            string str_adminkid = "";
            // Finds the key of a kusertype 1 user in the loaded user's tenant; if several exist,
            // the value GetSingleValue returns is used.
            int int_return = obj_db.GetSingleValue("select user_kid from " + obj_db.sessiondb + "portal_user" + obj_db.nolock + "where tenant_id=@p0 and kusertype=1", 0, ref str_adminkid, str_tenantid);
            // A null obj_admin is replaced by a new user, which the ref parameter hands back;
            // either way it gets this object's db.
            if (obj_admin == null)
            {
                obj_admin = new user();
            }
            obj_admin.db = obj_db;
            // A failed lookup returns its code without loading; otherwise the result is that of
            // loaduser, and obj_admin.ifexists tells whether the user was found.
            return int_return == 0 ? obj_admin.loaduser(str_adminkid) : int_return;
        }
        #endregion administration

        #region destructors
        public void Dispose()
        {
            // Only drops the reference to the shared db; any later call that queries would throw a
            // NullReferenceException.
            obj_db = null;
        }
        #endregion destructors
    }
}
