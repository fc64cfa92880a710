using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>The views of an application version (appl_link_data, object type 2101), narrowed to an object and module when they are set.</summary>
    public class viewlist : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_versionid = "";
        private string str_objectid = "";
        private string str_moduleid = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public string versionid { set { str_versionid = value ?? ""; } }
        /// <summary>The object the views list (portal_sys_views.item_id); "" for any.</summary>
        public string objectid { set { str_objectid = value ?? ""; } }
        /// <summary>The module the views belong to (portal_sys_views.object_type); "" for any.</summary>
        public string moduleid { set { str_moduleid = value ?? ""; } }
        #endregion properties

        #region methods
        /// <summary>The views user str_userkid may open (open to everyone, or given to him in portal_objectsecurity): view_id, display_name.</summary>
        public int getauthorisedviews(string str_userkid, ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select portal_sys_views.view_id, portal_sys_views.display_name from " + obj_db.datadb + "portal_sys_views" + obj_db.nolock +
                "inner join " + obj_db.datadb + "appl_link_data" + obj_db.nolock + "on appl_link_data.link_data=portal_sys_views.view_id and appl_link_data.object_type='2101' and appl_link_data.version_id=@p0" +
                " where (@p1='' or portal_sys_views.item_id=@p1) and (@p2='' or portal_sys_views.object_type=@p2)" +
                " and (portal_sys_views.access_type=0 or portal_sys_views.view_id in (select objectid from " + obj_db.datadb + "portal_objectsecurity" + obj_db.nolock + "where user_kid=@p3))" +
                " order by portal_sys_views.display_name", out obj_ds, str_versionid, str_objectid, str_moduleid, str_userkid);
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
