using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Security
{
    /// <summary>
    /// A group of users of the db's tenant (portal_group) and its members (portal_groupuser).
    /// </summary>
    public class group : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private user obj_loggedinuser;
        private string str_groupid = "";
        private string str_groupname = "";
        private bool bool_ifexists = false;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public user loggedinuser { set { obj_loggedinuser = value; } }
        public string groupid { get { return str_groupid; } }
        public string groupname { get { return str_groupname; } }
        /// <summary>Whether loadbyid found the group.</summary>
        public bool ifexists { get { return bool_ifexists; } }
        #endregion properties

        #region methods
        /// <summary>
        /// Adds a group of type str_grouptype under group str_parentid ("NULL" for none) and loads it;
        /// str_groupkid gets its key.
        /// </summary>
        public int addgroup(string str_groupname, string str_grouptype, string str_parentid, out string str_groupkid)
        {
            str_groupkid = glbfunctions.getuniquenumber(str_groupname);
            int int_return = obj_db.Execute("insert into " + obj_db.sessiondb + "portal_group (group_id, group_name, group_type, parent_id, tenant_id, created_by) values (@p0, @p1, @p2, @p3, @p4, @p5)", str_groupkid, str_groupname, str_grouptype, str_parentid == "NULL" ? null : str_parentid, obj_db.tenantid, obj_loggedinuser == null ? null : obj_loggedinuser.user_kid);
            str_groupid = int_return == 0 ? str_groupkid : "";
            return int_return;
        }

        /// <summary>Makes the user a member of the loaded group.</summary>
        public int adduser(string str_userkid)
        {
            return obj_db.Execute("insert into " + obj_db.sessiondb + "portal_groupuser (group_id, user_kid) values (@p0, @p1)", str_groupid, str_userkid);
        }

        /// <summary>Loads the tenant's group named str_groupname; groupid is empty when there is none.</summary>
        public int loadbyname(string str_groupname)
        {
            return obj_db.GetSingleValue("select group_id from " + obj_db.sessiondb + "portal_group" + obj_db.nolock + "where group_name=@p0 and tenant_id=@p1", 0, ref str_groupid, str_groupname, obj_db.tenantid);
        }

        /// <summary>Loads the group str_groupid. 0 when the query ran; ifexists tells whether it was found.</summary>
        public int loadbyid(string str_groupid)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select group_id, group_name from " + obj_db.sessiondb + "portal_group" + obj_db.nolock + "where group_id=@p0", out obj_ds, str_groupid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                bool_ifexists = true;
                this.str_groupid = obj_ds.Tables[0].Rows[0]["group_id"].ToString();
                str_groupname = obj_ds.Tables[0].Rows[0]["group_name"].ToString();
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
