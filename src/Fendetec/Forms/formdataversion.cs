/*
 * Reads one stored version of a form record by version_id. Its master, form data id and saved
 * model are exposed through properties that read the loaded row, so load must run before any
 * property returns a value.
 */
using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>A version of a form record (form_data_version): the record's values at that version.</summary>
    public class formdataversion : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        /// <summary>
        /// The row from the last load. load clears it first, so a miss leaves nothing behind from
        /// an earlier version.
        /// </summary>
        private DataRow obj_row;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return obj_row != null; } }
        public string id { get { return value("version_id"); } }
        public string masterid { get { return value("master_id"); } }
        public string formdataid { get { return value("form_data_id"); } }
        public string modelxml { get { return value("model_xml"); } }
        #endregion properties

        #region methods
        public int load(string str_versionid)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select version_id, master_id, form_data_id, model_xml from " + obj_db.datadb + "form_data_version" + obj_db.nolock + "where version_id=@p0", out obj_ds, str_versionid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            // The query's code is returned even when no row matches; ifexists then stays false and
            // every property returns null.
            return int_return;
        }

        private string value(string str_column)
        {
            // Gives null when nothing is loaded, and an empty string for a database null.
            return obj_row == null ? null : obj_row[str_column].ToString();
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
