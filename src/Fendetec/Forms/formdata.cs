using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>
    /// The data of a form (form_data_master, by its form_data_id); formname is the name of its
    /// form (form_version).
    /// </summary>
    public class formdata : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private string str_formname = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string formname { get { return str_formname; } }

        /// <summary>0 when the query ran; ifexists tells whether the form data was found.</summary>
        public int load(string str_formdataid)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select form_version.form_name from " + obj_db.datadb + "form_data_master" + obj_db.nolock + "left join " + obj_db.datadb + "form_version" + obj_db.nolock + "on form_version.version_id=form_data_master.form_version_id where form_data_master.form_data_id=@p0", out obj_ds, str_formdataid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                bool_ifexists = true;
                str_formname = obj_ds.Tables[0].Rows[0]["form_name"].ToString();
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
