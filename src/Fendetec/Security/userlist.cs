using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Security
{
    /// <summary>The users of the logged-in user's tenant (portal_user).</summary>
    public class userlist : IDisposable
    {
        private karomidb obj_db;
        private user obj_loggedinuser;

        public karomidb db { set { obj_db = value; } }
        public user loggedinuser { set { obj_loggedinuser = value; } }

        /// <summary>
        /// The tenant's activated users (user_kid, user_id_fendetec, user_lastname, user_mailid) by name; str_filter, when
        /// given, keeps those whose name starts with it.
        /// </summary>
        public int getitems(string str_filter, ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select user_kid, user_id_fendetec, user_lastname, user_mailid from " + obj_db.sessiondb + "portal_user" + obj_db.nolock + "where tenant_id=@p0 and user_isactivated=1 and user_lastname like @p1 order by user_lastname", out obj_ds, obj_loggedinuser.tenantid, (str_filter ?? "") + "%");
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
    }
}
