using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>The views of applications a form is shown with (form_view).</summary>
    public class formview : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_id = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        /// <summary>The form.</summary>
        public string id { set { str_id = value; } }
        #endregion properties

        #region methods
        /// <summary>Shows the form with view str_viewid of application version str_versionid, loaded as int_loadstatus says.</summary>
        public int add(string str_versionid, string str_viewid, int int_loadstatus)
        {
            return obj_db.Execute("insert into " + obj_db.datadb + "form_view (form_id, appl_version_id, view_id, load_status) values (@p0, @p1, @p2, @p3)", str_id, str_versionid, str_viewid, int_loadstatus);
        }

        /// <summary>Removes every view of the form.</summary>
        public int truncate()
        {
            return obj_db.Execute("delete from " + obj_db.datadb + "form_view where form_id=@p0", str_id);
        }

        /// <summary>The form's views: version_id and disp_name of their application, view_id and display_name.</summary>
        public int getviews(ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select form_view.appl_version_id as version_id, appl_master.disp_name, form_view.view_id, portal_sys_views.display_name from " + obj_db.datadb + "form_view" + obj_db.nolock +
                "inner join " + obj_db.datadb + "portal_sys_views" + obj_db.nolock + "on portal_sys_views.view_id=form_view.view_id inner join " + obj_db.datadb + "appl_version" + obj_db.nolock +
                "on appl_version.version_id=form_view.appl_version_id inner join " + obj_db.datadb + "appl_master" + obj_db.nolock + "on appl_master.appl_id=appl_version.appl_id where form_view.form_id=@p0 order by appl_master.disp_name, portal_sys_views.display_name", out obj_ds, str_id);
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
