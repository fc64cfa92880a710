/*
 * Loads an application version by id and then works on its objects through the id that load keeps
 * in str_id. addview writes a view row and its appl_link_data link, then loads a new view object.
 * getobjectbymodule reads the linked forms, workflow definitions or views of one module, and
 * getparameters reads form_parameter rows. load must run first: addview returns -1 without it, and
 * getobjectbymodule queries with whatever str_id holds.
 */
using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>
    /// A version of an application (appl_version): the objects it links (appl_link_data), the
    /// parameters of the objects its views list (form_parameter) and the views it adds.
    /// </summary>
    public class version : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        /// <summary>
        /// Set only by a load that finds a row; addview checks it before writing anything.
        /// </summary>
        private bool bool_ifexists = false;
        /// <summary>
        /// The loaded version's id. addview links new views to it and getobjectbymodule filters on
        /// it.
        /// </summary>
        private string str_id = "";
        private string str_name = "";
        private string str_applicationid = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string name { get { return str_name; } }

        public int load(string str_versionid)
        {
            DataSet obj_ds = null;
            // Reset before the query so a failed or empty lookup reports no version.
            bool_ifexists = false;
            // The left join keeps a version whose appl_master row is missing; appl_name is then
            // DBNull, and str_name becomes an empty string.
            int int_return = obj_db.GetDataSet("select appl_version.version_id, appl_version.appl_id, appl_master.appl_name from " + obj_db.datadb + "appl_version" + obj_db.nolock + "left join " + obj_db.datadb + "appl_master" + obj_db.nolock + "on appl_master.appl_id=appl_version.appl_id where appl_version.version_id=@p0", out obj_ds, str_versionid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                bool_ifexists = true;
                str_id = obj_ds.Tables[0].Rows[0]["version_id"].ToString();
                str_applicationid = obj_ds.Tables[0].Rows[0]["appl_id"].ToString();
                str_name = obj_ds.Tables[0].Rows[0]["appl_name"].ToString();
            }
            return int_return;
        }

        /// <summary>
        /// The parameters (parameter_id, column_name, display_type) of the object a view lists.
        /// </summary>
        public int getparameters(string str_objecttype, string str_objectid, string str_relationshipid, ref DataSet obj_ds)
        {
            // str_objectid is matched against form_version_id, so it must hold a form version id.
            return obj_db.GetDataSet("select parameter_id, column_name, display_type, element_id from " + obj_db.datadb + "form_parameter" + obj_db.nolock + "where form_version_id=@p0", out obj_ds, str_objectid);
        }

        /// <summary>
        /// Adds a view to the version: its row in portal_sys_views and its link (appl_link_data).
        /// obj_view is loaded with the new view. Arguments the view table doesn't hold are taken
        /// as given and not kept.
        /// </summary>
        public int addview(string str_objecttype, string str_itemid, string str_userkid, string str_viewname, string str_description, int int_param5, string str_param6, int int_param7, int int_param8, int int_param9, int int_param10, string str_param11, int int_param12, int int_param13, string str_displayname, string str_param15, string str_param16, string str_rsxml, string str_viewurl, int int_openin, int int_param20, int int_param21, int int_param22, string str_param23, string str_param24, string str_param25, string str_param26, int int_param27, int int_param28, int int_sqltype, string str_param30, int int_param31, int int_accesstype, int int_disableexporttoexcel, int int_param34, ref view obj_view)
        {
            if (!bool_ifexists)
            {
                return -1;
            }
            // Called with "VIEW"; the same id goes into the view row, the link row and the load of
            // obj_view.
            string str_viewid = glbfunctions.getuniquenumber("VIEW");
            // relationship_id is stored empty and view_type as '1'; tenant_id comes from
            // obj_db.tenantid and createdby from str_userkid.
            int int_return = obj_db.Execute("insert into " + obj_db.datadb + "portal_sys_views (view_id, view_name, display_name, object_type, item_id, relationship_id, view_type, tenant_id, rs_xml, view_url, openin, sqltype, access_type, disableexporttoexcel, createdby) values (@p0, @p1, @p2, @p3, @p4, '', '1', @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)", str_viewid, str_viewname, str_displayname, str_objecttype, str_itemid, obj_db.tenantid, str_rsxml, str_viewurl, int_openin, int_sqltype, int_accesstype, int_disableexporttoexcel, str_userkid);
            if (int_return == 0)
            {
                // Runs only when the view row was inserted. Object type '2101' is the value
                // getobjectbymodule uses for module 25, so the new view is listed there.
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "appl_link_data (version_id, link_data, object_type) values (@p0, @p1, '2101')", str_id, str_viewid);
            }
            if (int_return == 0)
            {
                // obj_view is replaced only when both inserts succeed. It gets this object's db
                // and user before load, and load's result becomes the return value.
                obj_view = new view();
                obj_view.db = obj_db;
                obj_view.loggedinuser = obj_loggedinuser;
                int_return = obj_view.load(str_viewid);
            }
            return int_return;
        }

        /// <summary>
        /// The objects of a module that the version links (appl_link_data), one row each: 0 object id, 1 its version,
        /// 2 object type, 3 name. Module 17 forms (link: a form version; object: its form), 9 workflow definitions,
        /// 25 views.
        /// </summary>
        public int getobjectbymodule(string str_moduleid, ref DataSet obj_ds)
        {
            // The shared from part; each query inner-joins the linked table on link_data and
            // filters on this version's id and one object type.
            string str_link = " from " + obj_db.datadb + "appl_link_data" + obj_db.nolock;
            switch (str_moduleid)
            {
                case "17":
                    // Column 1 here is form_version.version_id, while the workflow and view
                    // queries return appl_link_data.version_id, the application version.
                    return obj_db.GetDataSet("select form_version.form_id, form_version.version_id, appl_link_data.object_type, form_version.form_name" + str_link + "inner join " + obj_db.datadb + "form_version" + obj_db.nolock + "on form_version.version_id=appl_link_data.link_data where appl_link_data.version_id=@p0 and appl_link_data.object_type='1702' order by form_version.form_name", out obj_ds, str_id);
                case "9":
                    return obj_db.GetDataSet("select wf_definition.definition_id, appl_link_data.version_id, appl_link_data.object_type, wf_definition.definition_name" + str_link + "inner join " + obj_db.datadb + "wf_definition" + obj_db.nolock + "on wf_definition.definition_id=appl_link_data.link_data where appl_link_data.version_id=@p0 and appl_link_data.object_type='9001' order by wf_definition.definition_name", out obj_ds, str_id);
                case "25":
                    return obj_db.GetDataSet("select portal_sys_views.view_id, appl_link_data.version_id, appl_link_data.object_type, portal_sys_views.display_name" + str_link + "inner join " + obj_db.datadb + "portal_sys_views" + obj_db.nolock + "on portal_sys_views.view_id=appl_link_data.link_data where appl_link_data.version_id=@p0 and appl_link_data.object_type='2101' order by portal_sys_views.display_name", out obj_ds, str_id);
            }
            // Any other module id gives a null data set and -1.
            obj_ds = null;
            return -1;
        }

        /// <summary>
        /// Only obj_db is cleared, so db must be set again before any further call.
        /// </summary>
        public void Dispose()
        {
            obj_db = null;
        }
    }
}
