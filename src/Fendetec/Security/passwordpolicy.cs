/*
 * Reads and writes the single password-policy row of the tenant that the assigned db is set for,
 * keyed by its tenantid. The db property must be set before load, add or edit. load copies the
 * row's columns into string fields that the read-only properties expose, while add and edit write
 * the values back. The values stay strings, so callers such as user.updatepassword parse them and
 * treat "1" as on.
 */
using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Security
{
    /// <summary>
    /// The password policy of the tenant that db is loaded for (table portal_passwordpolicy).
    /// </summary>
    public class passwordpolicy : IDisposable
    {
        #region variables
        /// <summary>
        /// Shared database handle; every query takes its table prefix datadb, the nolock hint and
        /// the tenant key from it.
        /// </summary>
        private karomidb obj_db;
        /// <summary>
        /// True only after load found a row; false before any load, after a failed query or when
        /// the tenant has no row.
        /// </summary>
        private bool bool_ifexists = false;
        /// <summary>
        /// Every policy value stays empty until load finds a row; user.updatepassword parses an
        /// empty length or history as 0 and treats an empty flag as off, so with no row no rule
        /// applies there.
        /// </summary>
        private string str_expirein = "";
        private string str_history = "";
        private string str_length = "";
        private string str_alphanumeric = "";
        private string str_uppercase = "";
        private string str_special = "";
        private string str_incorrectattempt = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        /// <summary>Days a password stays valid.</summary>
        public string expirein { get { return str_expirein; } }
        /// <summary>How many earlier passwords may not be used again.</summary>
        public string history { get { return str_history; } }
        /// <summary>
        /// Minimum password length as text; updatepassword rejects a shorter password with 58.
        /// </summary>
        public string length { get { return str_length; } }
        /// <summary>
        /// When "1", a password needs both a letter and a digit, or updatepassword returns 81.
        /// </summary>
        public string alphanumeric { get { return str_alphanumeric; } }
        /// <summary>
        /// When "1", a password needs an upper case letter, or updatepassword returns 60.
        /// </summary>
        public string uppercase { get { return str_uppercase; } }
        /// <summary>
        /// When "1", a password needs a character that is neither letter nor digit, or
        /// updatepassword returns 59.
        /// </summary>
        public string special { get { return str_special; } }
        /// <summary>Failed sign-ins (within 30 minutes) that lock the user.</summary>
        public string incorrectattempt { get { return str_incorrectattempt; } }
        #endregion properties

        #region methods
        public int load()
        {
            DataSet obj_ds = null;
            // The tenant key goes in as parameter @p0; only the table prefix and lock hint are
            // joined into the text.
            int int_return = obj_db.GetDataSet("select password_expirein, password_history, password_length, password_alphanumeric, password_uppercase, password_special, password_incorrect from " + obj_db.datadb + "portal_passwordpolicy" + obj_db.nolock + "where tenant_id=@p0", out obj_ds, obj_db.tenantid);
            // A nonzero code from GetDataSet is returned as it is and leaves the fields at their
            // earlier values; an empty result returns 0 with ifexists false, and only the first
            // row is read.
            bool_ifexists = int_return == 0 && obj_ds.Tables[0].Rows.Count > 0;
            if (bool_ifexists)
            {
                DataRow obj_row = obj_ds.Tables[0].Rows[0];
                str_expirein = obj_row["password_expirein"].ToString();
                str_history = obj_row["password_history"].ToString();
                str_length = obj_row["password_length"].ToString();
                str_alphanumeric = obj_row["password_alphanumeric"].ToString();
                str_uppercase = obj_row["password_uppercase"].ToString();
                str_special = obj_row["password_special"].ToString();
                str_incorrectattempt = obj_row["password_incorrect"].ToString();
            }
            return int_return;
        }

        /// <summary>Sets the tenant's policy (its row must not exist yet).</summary>
        public int add(string str_expirein, string str_history, string str_length, string str_alphanumeric, string str_uppercase, string str_special, string str_incorrect, string str_resetattempts)
        {
            // The ninth parameter ties the row to db's tenant; pwd_reset_attempt is written here
            // but load does not read it back.
            return obj_db.Execute("insert into " + obj_db.datadb + "portal_passwordpolicy (password_expirein, password_history, password_length, password_alphanumeric, password_uppercase, password_special, password_incorrect, pwd_reset_attempt, tenant_id) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", str_expirein, str_history, str_length, str_alphanumeric, str_uppercase, str_special, str_incorrect, str_resetattempts, obj_db.tenantid);
        }

        public int edit(string str_expirein, string str_history, string str_length, string str_alphanumeric, string str_uppercase, string str_special, string str_incorrect, string str_resetattempts)
        {
            // Matches by tenant key, so for a tenant with no row it changes no row; add creates
            // that row.
            return obj_db.Execute("update " + obj_db.datadb + "portal_passwordpolicy set password_expirein=@p0, password_history=@p1, password_length=@p2, password_alphanumeric=@p3, password_uppercase=@p4, password_special=@p5, password_incorrect=@p6, pwd_reset_attempt=@p7 where tenant_id=@p8", str_expirein, str_history, str_length, str_alphanumeric, str_uppercase, str_special, str_incorrect, str_resetattempts, obj_db.tenantid);
        }

        public void Dispose()
        {
            // Only clears the reference; the karomidb object, which callers share, is left as it
            // is.
            obj_db = null;
        }
        #endregion methods
    }
}
