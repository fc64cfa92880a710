using System;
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
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public user loggedinuser { set { obj_loggedinuser = value; } }
        public string groupid { get { return str_groupid; } }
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

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
