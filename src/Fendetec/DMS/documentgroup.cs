using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>
    /// The document groups (kb_documentgroup), each a document id of type 2015 that stands for the extensions of
    /// kb_contentmap in it; a group's name is a text key of the DMS pages (pageconfig.gettext).
    /// </summary>
    public class documentgroup : IDisposable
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
        /// <summary>The groups as document_id, document_name (the text key) and document_type (2015).</summary>
        public int getdocumentgroupobjects(ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select doc_groupid as document_id, group_name as document_name, '2015' as document_type from " + obj_db.datadb + "kb_documentgroup" + obj_db.nolock + "order by group_name", out obj_ds);
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
