using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>A form as its designer edits it (form_master): its draft html, script and model, which publishing makes a version of (form_version).</summary>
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

        /// <summary>
        /// The versions of the forms whose name starts with str_name (all for ""), one row each: 0 form name, 1 form
        /// id, 2 table, 3 tenant, 4 records, 5 fields, 6 versions of the form, 7 the version's display name, 8 version id.
        /// </summary>
        public int get_formlist(string str_name, ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select form_master.form_name, form_master.form_id, form_version.table_name, form_version.tenant_id," +
                " (select count(*) from " + obj_db.datadb + "form_data_master where form_data_master.form_version_id=form_version.version_id) as records," +
                " (select count(*) from " + obj_db.datadb + "form_parameter where form_parameter.form_version_id=form_version.version_id) as fields," +
                " (select count(*) from " + obj_db.datadb + "form_version versions where versions.form_id=form_master.form_id) as versions," +
                " form_version.form_name as display_name, form_version.version_id from " + obj_db.datadb + "form_master" + obj_db.nolock +
                "inner join " + obj_db.datadb + "form_version" + obj_db.nolock + "on form_version.form_id=form_master.form_id where form_master.form_name like @p0 order by form_master.form_name",
                out obj_ds, (str_name ?? "") + "%");
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
