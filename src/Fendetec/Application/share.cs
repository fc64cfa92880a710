using System;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>
    /// Shares an application version with a tenant (appl_tenant_map): the tenant's users then reach it.
    /// </summary>
    public class share : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        #endregion properties

        #region methods
        /// <summary>Shares version str_versionid with tenant str_tenantid, whose data sits in database str_tenantdbid.</summary>
        public int addobject(string str_versionid, string str_tenantid, string str_tenantdbid)
        {
            return obj_db.Execute("insert into " + obj_db.configdb + "appl_tenant_map (appl_versionid, tenant_id, tenantdbid) values (@p0, @p1, @p2)", str_versionid, str_tenantid, str_tenantdbid);
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
