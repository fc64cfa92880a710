using System;
using System.Xml;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>
    /// The rights on the objects of a box (kb_rights): per entity (a user "u" or a group "g") the security level
    /// and whether it is denied. Rows with inherit 1 come from the object's parent.
    /// </summary>
    public class dmssecurity : IDisposable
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
        /// Sets the rights on an object of box str_boxid: the items of str_datalist (&lt;items&gt;&lt;item value type
        /// security deny …/&gt;&lt;/items&gt;) replace the object's own; those of str_datalist_sub go to the folders in
        /// it, as inherited; with int_inherit 1 the object also inherits the box's rights.
        /// </summary>
        public int setsecurity(string str_boxid, string str_objectid, string str_objecttype, string str_datalist, string str_datalist_sub, int int_inherit)
        {
            int int_return = obj_db.Execute("delete from " + obj_db.datadb + "kb_rights where object_id=@p0 and object_type=@p1 and tenant_id=@p2", str_objectid, str_objecttype, obj_db.tenantid);
            XmlDocument obj_xml = new XmlDocument();
            obj_xml.LoadXml(str_datalist);
            foreach (XmlElement obj_item in obj_xml.SelectNodes("/items/item"))
            {
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_rights (object_id, object_type, box_id, entity_id, entity_type, security, deny, inherit, tenant_id) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 0, @p7)", str_objectid, str_objecttype, str_boxid, obj_item.GetAttribute("value"), obj_item.GetAttribute("type"), obj_item.GetAttribute("security"), obj_item.GetAttribute("deny"), obj_db.tenantid);
                }
            }
            obj_xml.LoadXml(str_datalist_sub);
            foreach (XmlElement obj_item in obj_xml.SelectNodes("/items/item"))
            {
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_rights (object_id, object_type, box_id, entity_id, entity_type, security, deny, inherit, tenant_id) select folderid, '2003', @p0, @p1, @p2, @p3, @p4, 1, @p5 from " + obj_db.datadb + "kb_folder where parent_folderid=@p6", str_boxid, obj_item.GetAttribute("value"), obj_item.GetAttribute("type"), obj_item.GetAttribute("security"), obj_item.GetAttribute("deny"), obj_db.tenantid, str_objectid);
                }
            }
            if (int_return == 0 && int_inherit == 1)
            {
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_rights (object_id, object_type, box_id, entity_id, entity_type, security, deny, inherit, tenant_id) select @p0, @p1, box_id, entity_id, entity_type, security, deny, 1, tenant_id from " + obj_db.datadb + "kb_rights where object_id=@p2 and tenant_id=@p3", str_objectid, str_objecttype, str_boxid, obj_db.tenantid);
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
