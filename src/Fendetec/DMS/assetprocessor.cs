/*
 * Lists the asset processors from portal_eventprocessor, sorted by name. Only db needs to be set
 * first; loggedinuser is kept but not read here.
 */
using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>The asset processors (portal_eventprocessor) that convert files: thumbnails, watermarks, archives.</summary>
    public class assetprocessor : IDisposable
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
        /// <summary>Every processor: processor_id, processor_name.</summary>
        public int getprocessor(ref DataSet obj_ds)
        {
            // There is no filter, so the dataset holds every processor row, and GetDataSet's
            // result code is returned as it is.
            return obj_db.GetDataSet("select processor_id, processor_name from " + obj_db.datadb + "portal_eventprocessor" + obj_db.nolock + "order by processor_name", out obj_ds);
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
