using System;
using System.Data;
using Fendetec.DMS.SqlStorage;
using Fendetec.Security;
using Fendetec.Util;

namespace Fendetec.Portal
{
    /// <summary>
    /// A tenant of the company: its rows in portal_tenant (name, locale, licensed users, flags), tenant_master
    /// (the tenant list with its state and type) and tenant_db (the database that holds its data), its admin, and
    /// its box in the install's repository (server config key repositoryid). Methods return 0 when done.
    /// </summary>
    public class tenant : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private bool bool_ifexists = false;
        private string str_tenantid = "";
        private string str_tenantdbid = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string tenantdbid { get { return str_tenantdbid; } }
        #endregion properties

        #region methods
        public int load(string str_id)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select portal_tenant.tenant_id, tenant_db.tenantdbid from " + obj_db.sessiondb + "portal_tenant portal_tenant" + obj_db.nolock + "inner join " + obj_db.sessiondb + "tenant_db tenant_db" + obj_db.nolock + "on tenant_db.tenant_id=portal_tenant.tenant_id where portal_tenant.tenant_id=@p0", out obj_ds, str_id);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                bool_ifexists = true;
                str_tenantid = obj_ds.Tables[0].Rows[0]["tenant_id"].ToString();
                str_tenantdbid = obj_ds.Tables[0].Rows[0]["tenantdbid"].ToString();
            }
            return int_return;
        }

        /// <summary>
        /// Adds a tenant of int_licensedusers licensed users (what sign-in checks), of type int_tenanttype, whose
        /// data sits in database str_dbid; the db then speaks for the new tenant. The admin's name, password, time
        /// zone, mail and role are the ones addadmin then takes; the tenant does not keep them. str_tenantid gets
        /// the new tenant's id.
        /// </summary>
        public int add(string str_tenantname, int int_tenanttype, string str_dbid, string str_username, string str_password, int int_timezone, string str_emailid, string str_param7, string str_param8, string str_param9, string str_param10, string str_param11, string str_param12, string str_roleid, int int_licensedusers, int int_cfrflag, int int_pharmaflag, out string str_tenantid)
        {
            str_tenantid = glbfunctions.getuniquenumber(str_tenantname);
            int int_return = obj_db.Execute("insert into " + obj_db.sessiondb + "portal_tenant (tenant_id, tenant_name, company_id, locale, locale_id, licensed_users, cfr_flag, pharma_flag) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", str_tenantid, str_tenantname, obj_db.companyid, obj_db.serverconfig.locale, obj_db.serverconfig.localeid, int_licensedusers, int_cfrflag, int_pharmaflag);
            if (int_return == 0)
            {
                this.str_tenantid = str_tenantid;
                int_return = obj_db.Execute("insert into " + obj_db.sessiondb + "tenant_db (tenant_id, tenantdbid) values (@p0, @p1)", str_tenantid, str_dbid);
            }
            if (int_return == 0)
            {
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "tenant_master (tenant_id, tenant_name, tenant_isactivated, tenant_type) values (@p0, @p1, 1, @p2)", str_tenantid, str_tenantname, int_tenanttype);
            }
            if (int_return == 0)
            {
                int_return = obj_db.loadtenantdetails(str_tenantid);
            }
            if (int_return != 0 && this.str_tenantid != "")
            {
                rollbacktenant();
            }
            return int_return;
        }

        /// <summary>The tenant's box, named as the tenant, under the repository's storage path; obj_admin owns it.</summary>
        private int addbox(string str_tenantname, user obj_admin)
        {
            sqlrepository obj_repository = new sqlrepository();
            sqlbox obj_box = null;
            obj_repository.db = obj_db;
            obj_repository.loggedinuser = obj_admin;
            int int_return = obj_repository.load(obj_db.serverconfig.getnodevalue("repositoryid"));
            if (int_return == 0 && obj_repository.ifexists)
            {
                int_return = obj_repository.addbox(str_tenantname, obj_repository.storagepath + "\\" + str_tenantname, obj_repository.storagetype, ref obj_box);
            }
            else
            {
                int_return = -1;
            }
            if (obj_box != null)
            {
                obj_box.Dispose();
            }
            obj_repository.Dispose();
            return int_return;
        }

        /// <summary>
        /// Sets the new tenant's password policy (passwordpolicy.add: expiry days, history, length, alphanumeric,
        /// upper case, special character, incorrect attempts, reset attempts).
        /// </summary>
        public int addpasswordpolicy(string str_expirein, string str_history, string str_length, string str_alphanumeric, string str_uppercase, string str_special, string str_incorrect, string str_resetattempts)
        {
            passwordpolicy obj_policy = new passwordpolicy();
            obj_policy.db = obj_db;
            int int_return = obj_policy.add(str_expirein, str_history, str_length, str_alphanumeric, str_uppercase, str_special, str_incorrect, str_resetattempts);
            obj_policy.Dispose();
            return int_return;
        }

        /// <summary>
        /// Adds the tenant's admin (user type int_usertype) through user.add, in the time zone str_geoindex
        /// (int_timezone when that is empty), and the tenant's box. 19, as sign-in, when the tenant's active users
        /// already reach int_licensedusers. str_userkid gets the admin's key.
        /// </summary>
        public int addadmin(string str_tenantname, int int_usertype, string str_dbid, string str_username, string str_password, int int_timezone, string str_emailid, string str_param7, string str_param8, string str_param9, string str_param10, string str_param11, string str_param12, string str_roleid, int int_licensedusers, string str_geoindex, out string str_userkid)
        {
            str_userkid = "";
            string str_active = "";
            int int_active = 0;
            obj_db.GetSingleValue("select count(user_kid) from " + obj_db.sessiondb + "portal_user" + obj_db.nolock + "where tenant_id=@p0 and user_isactivated=1", 0, ref str_active, str_tenantid);
            int.TryParse(str_active, out int_active);
            if (int_active >= int_licensedusers)
            {
                return 19;
            }
            user obj_user = new user();
            obj_user.db = obj_db;
            int int_return = obj_user.add("", str_username, str_password, str_emailid, str_username, str_roleid, "", "", "", "", "", "", obj_db.localeid, str_geoindex == "" ? int_timezone.ToString() : str_geoindex, int_usertype, str_tenantid, ref str_userkid);
            if (int_return == 0)
            {
                int_return = obj_user.loaduser(str_userkid);
            }
            if (int_return == 0)
            {
                int_return = addbox(str_tenantname, obj_user);
            }
            obj_user.Dispose();
            return int_return;
        }

        /// <summary>Takes back what add made: the tenant's rows, users, box and folders.</summary>
        public int rollbacktenant()
        {
            int int_return = obj_db.Execute("delete from " + obj_db.datadb + "kb_folder where box_id in (select box_id from " + obj_db.datadb + "kb_box where tenant_id=@p0)", str_tenantid);
            obj_db.Execute("delete from " + obj_db.datadb + "kb_box where tenant_id=@p0", str_tenantid);
            obj_db.Execute("delete from " + obj_db.sessiondb + "portal_user where tenant_id=@p0", str_tenantid);
            obj_db.Execute("delete from " + obj_db.datadb + "tenant_master where tenant_id=@p0", str_tenantid);
            obj_db.Execute("delete from " + obj_db.sessiondb + "tenant_db where tenant_id=@p0", str_tenantid);
            return int_return == 0 ? obj_db.Execute("delete from " + obj_db.sessiondb + "portal_tenant where tenant_id=@p0", str_tenantid) : int_return;
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
