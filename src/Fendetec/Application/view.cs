using System;
using System.Xml;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>
    /// A view as its designer edits it (portal_sys_views): its model is edited in rs_tempxml and
    /// published into rs_xml, which clientview runs.
    /// </summary>
    public class view : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_id = "";
        private string str_moduleid = "";
        private string str_versionid = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public string id { get { return str_id; } }
        /// <summary>The module (9 workflow, 17 forms, 2 DMS) and the application version the view is used in.</summary>
        public string moduleid { set { str_moduleid = value; } }
        public string versionid { set { str_versionid = value; } }

        public int load(string str_viewid)
        {
            string str_found = "";
            int int_return = obj_db.GetSingleValue("select view_id from " + obj_db.datadb + "portal_sys_views" + obj_db.nolock + "where view_id=@p0", 0, ref str_found, str_viewid);
            str_id = str_found;
            return int_return == 0 && str_found == "" ? -1 : int_return;
        }

        public int updateviewtempxml(string str_xml)
        {
            return obj_db.Execute("update " + obj_db.datadb + "portal_sys_views set rs_tempxml=@p0 where view_id=@p1", str_xml, str_id);
        }

        /// <summary>Publishes the edited model: the view then runs it.</summary>
        public int publishexternalview()
        {
            return obj_db.Execute("update " + obj_db.datadb + "portal_sys_views set rs_xml=rs_tempxml where view_id=@p0 and rs_tempxml is not null", str_id);
        }

        /// <summary>
        /// Gives each entity of str_securityxml (&lt;items&gt;&lt;item value="user key" …/&gt;&lt;/items&gt;) the right to open
        /// the loaded view (portal_objectsecurity, which clientview checks).
        /// </summary>
        public int addrights(string str_securityxml)
        {
            XmlDocument obj_xml = new XmlDocument();
            obj_xml.LoadXml(str_securityxml);
            int int_return = str_id == "" ? -1 : 0;
            foreach (XmlElement obj_item in obj_xml.SelectNodes("/items/item"))
            {
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "portal_objectsecurity (objectid, user_kid, instance_id) values (@p0, @p1, null)", str_id, obj_item.GetAttribute("value"));
                }
            }
            return int_return;
        }

        /// <summary>The loaded view's parameters (its columns): parameter_id, and element_id the element each shows.</summary>
        public int getparameters(ref System.Data.DataSet obj_ds)
        {
            return obj_db.GetDataSet("select parameter_id, column_name as element_id from " + obj_db.datadb + "portal_sys_view_display_parameter" + obj_db.nolock + "where view_id=@p0 order by order_id", out obj_ds, str_id);
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
