using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>The forms of the install (form_master) with their versions (form_version).</summary>
    public class karomiforms : IDisposable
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
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
