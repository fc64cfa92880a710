using System;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>
    /// The objects that a tree searches in for the db's tenant (appl_treesearchitems), such as its boxes (2024).
    /// </summary>
    public class treesearchitems : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_treeid = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public string treeid { set { str_treeid = value; } }
        #endregion properties

        #region methods
        public int addobject(string str_objectid, string str_objecttype)
        {
            return obj_db.Execute("insert into " + obj_db.datadb + "appl_treesearchitems (treeid, objectid, objecttype, tenant_id) values (@p0, @p1, @p2, @p3)", str_treeid, str_objectid, str_objecttype, obj_db.tenantid);
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
