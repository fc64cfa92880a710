/*
 * Reads one application joined to its version, or lists the tenant's applications with their
 * versions, through the karomidb set in db. load keeps the first matching row in obj_row, and id,
 * name, versionid and ifexists all read from it, so each load replaces what they return.
 */
using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>An application of the tenant (appl_master) and its version (appl_version).</summary>
    public class application : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private DataRow obj_row;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return obj_row != null; } }
        public string id { get { return obj_row == null ? null : obj_row["appl_id"].ToString(); } }
        public string name { get { return obj_row == null ? null : obj_row["appl_name"].ToString(); } }
        public string versionid { get { return obj_row == null ? null : obj_row["version_id"].ToString(); } }
        #endregion properties

        #region methods
        public int load(string str_applicationid)
        {
            DataSet obj_ds = null;
            // Cleared first so a failed query or an unknown id leaves ifexists false and the other
            // properties null.
            obj_row = null;
            // The inner join skips an application with no appl_version row. The query has no
            // order, so when there are several versions, which row comes first is left to the
            // database.
            int int_return = obj_db.GetDataSet("select appl_master.appl_id, appl_master.appl_name, appl_version.version_id from " + obj_db.datadb + "appl_master" + obj_db.nolock +
                "inner join " + obj_db.datadb + "appl_version" + obj_db.nolock + "on appl_version.appl_id=appl_master.appl_id where appl_master.appl_id=@p0", out obj_ds, str_applicationid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return;
        }

        /// <summary>The tenant's applications: appl_id, disp_name and the version_id of each.</summary>
        public int getallitems(ref DataSet obj_ds)
        {
            // One row per version, limited to obj_db.tenantid, so an application with two versions
            // is listed twice.
            return obj_db.GetDataSet("select appl_master.appl_id, appl_master.disp_name, appl_version.version_id from " + obj_db.datadb + "appl_master" + obj_db.nolock +
                "inner join " + obj_db.datadb + "appl_version" + obj_db.nolock + "on appl_version.appl_id=appl_master.appl_id where appl_master.tenant_id=@p0 order by appl_master.disp_name", out obj_ds, obj_db.tenantid);
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
