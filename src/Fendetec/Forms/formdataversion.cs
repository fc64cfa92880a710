using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>
    /// A version of a form's data (form_data_version); formdataid names the form data it holds.
    /// </summary>
    public class formdataversion : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private string str_formdataid = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string formdataid { get { return str_formdataid; } }

        /// <summary>0 when the query ran; ifexists tells whether the version was found.</summary>
        public int load(string str_versionid)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select form_data_id from " + obj_db.datadb + "form_data_version" + obj_db.nolock + "where version_id=@p0", out obj_ds, str_versionid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                bool_ifexists = true;
                str_formdataid = obj_ds.Tables[0].Rows[0]["form_data_id"].ToString();
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
