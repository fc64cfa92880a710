using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>The repositories (kb_repository) as the DMS administration lists them.</summary>
    public class adminrepository : IDisposable
    {
        #region variables
        private karomidb obj_db;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        #endregion properties

        #region methods
        /// <summary>The repositories whose name starts with str_filter ("" for all): repository_id, repository_name.</summary>
        public int getitems(string str_filter, ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select repository_id, repository_name from " + obj_db.configdb + "kb_repository" + obj_db.nolock + "where repository_name like @p0 order by repository_name", out obj_ds, (str_filter ?? "") + "%");
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
