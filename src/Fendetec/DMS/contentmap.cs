using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>The extensions the DMS stores (kb_contentmap), each a document type of its own (2014).</summary>
    public class contentmap : IDisposable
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
        /// <summary>Every extension as a document type: document_id and document_name the extension, document_type 2014.</summary>
        public int getcontentmapobjects(ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select extension as document_id, extension as document_name, '2014' as document_type from " + obj_db.datadb + "kb_contentmap" + obj_db.nolock + "order by extension", out obj_ds);
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
