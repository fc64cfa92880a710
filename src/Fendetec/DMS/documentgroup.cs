using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>The document groups (kb_documentgroup): kinds of files, each a document type (2015) named by a text key of the DMS pages.</summary>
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
        /// <summary>Every document group as a document type: document_id its id, document_name its text key, document_type 2015.</summary>
        public int getdocumentgroupobjects(ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select doc_groupid as document_id, group_name as document_name, '2015' as document_type from " + obj_db.datadb + "kb_documentgroup" + obj_db.nolock + "order by group_name", out obj_ds);
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
