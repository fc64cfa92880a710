/*
 * Lists the enabled viewers that open a given document type. Viewers are linked to document types
 * through kb_viewer_extensionlist, and only those with isenabled 1 come back, ordered by name. db
 * must be set before the call; loggedinuser is stored but not read here.
 */
using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>The registered viewers (kb_file_viewer) and the document types each opens (kb_viewer_extensionlist).</summary>
    public class sysviewer : IDisposable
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
        /// <summary>The enabled viewers of document type str_documentid: viewer_id, viewer_name.</summary>
        public int getviewersbydocumenttype(string str_documentid, ref DataSet obj_ds)
        {
            // A null document type is sent as an empty string, which matches only link rows whose
            // document_id is empty.
            return obj_db.GetDataSet("select kb_file_viewer.viewer_id, kb_file_viewer.viewer_name from " + obj_db.datadb + "kb_file_viewer" + obj_db.nolock + "inner join " + obj_db.datadb + "kb_viewer_extensionlist" + obj_db.nolock +
                "on kb_viewer_extensionlist.viewer_id=kb_file_viewer.viewer_id where kb_viewer_extensionlist.document_id=@p0 and kb_file_viewer.isenabled=1 order by kb_file_viewer.viewer_name", out obj_ds, str_documentid ?? "");
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
