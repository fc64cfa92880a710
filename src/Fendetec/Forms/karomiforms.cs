using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>A form as its designer edits it (form_master): its draft html, script and model, which publishing makes a version of.</summary>
    public class karomiforms : IDisposable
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
        public string id { get { return obj_row == null ? null : obj_row["form_id"].ToString(); } }
        public string formname { get { return obj_row == null ? null : obj_row["form_name"].ToString(); } }
        /// <summary>The draft model (the xforms &lt;model&gt;).</summary>
        public string formmodel { get { return obj_row == null ? null : obj_row["form_model"].ToString(); } }
        #endregion properties

        #region methods
        public int load(string str_formid)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select form_id, form_name, form_model from " + obj_db.datadb + "form_master" + obj_db.nolock + "where form_id=@p0", out obj_ds, str_formid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
