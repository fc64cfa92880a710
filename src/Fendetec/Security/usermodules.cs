using System;
using System.Data;
using System.Xml;
using Fendetec.Util;

namespace Fendetec.Security
{
    /// <summary>
    /// The rights of users on an object of the application modules (a workflow definition, a view, a tree label): a
    /// security row (appl_security: the object, the security id and its primary permission) and, for each user it
    /// gives the right to, a row of portal_objectsecurity. The rights are read and written as the security XML
    /// "&lt;items&gt;&lt;item type="u|c" value="user or collection id" security="permission"/&gt;&lt;/items&gt;"; a
    /// collection's item gives the right to each user of the collection.
    /// </summary>
    public class usermodules : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private user obj_loggedinuser;
        #endregion variables

        public karomidb db { set { obj_db = value; } }
        public user loggedinuser { set { obj_loggedinuser = value; } }

        #region methods
        /// <summary>Replaces the rights on str_objectid by those of the security XML str_xml. 0 when done.</summary>
        public int addobject_rights(string str_xml, string str_objectid, string str_objecttype)
        {
            int int_return = -1;
            try
            {
                XmlDocument obj_doc = new XmlDocument();
                obj_doc.XmlResolver = null;
                obj_doc.LoadXml(str_xml);
                int_return = obj_db.Execute("delete from " + obj_db.datadb + "portal_objectsecurity where objectid=@p0", str_objectid);
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("delete from " + obj_db.datadb + "appl_security where object_id=@p0", str_objectid);
                }
                foreach (XmlNode obj_node in obj_doc.SelectNodes("items/item"))
                {
                    string str_type = "", str_value = "", str_security = "";
                    xmlutil.getattribute(null, obj_node, "type", ref str_type);
                    xmlutil.getattribute(null, obj_node, "value", ref str_value);
                    xmlutil.getattribute(null, obj_node, "security", ref str_security);
                    string str_securityid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                    if (int_return == 0)
                    {
                        int_return = obj_db.Execute("insert into " + obj_db.datadb + "appl_security (object_id, Security_id, Primary_perm) values (@p0, @p1, @p2)", str_objectid, str_securityid, str_security == "" ? "0" : str_security);
                    }
                    if (int_return == 0 && str_type.ToLower() == "u")
                    {
                        int_return = obj_db.Execute("insert into " + obj_db.datadb + "portal_objectsecurity (objectid, user_kid, instance_id) values (@p0, @p1, @p2)", str_objectid, str_value, str_securityid);
                    }
                    else if (int_return == 0)
                    {
                        int_return = obj_db.Execute("insert into " + obj_db.datadb + "portal_objectsecurity (objectid, user_kid, instance_id) select @p0, user_kid, @p1 from " + obj_db.datadb + "portal_collection_user where collection_id=@p2", str_objectid, str_securityid, str_value);
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Security.usermodules.addobject_rights " + str_objectid);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>The rights on str_objectid as security XML, one user item per user.</summary>
        public int getsetsecurityxml(string str_objectid, string str_objecttype, ref string str_xml)
        {
            DataSet obj_ds = null;
            int int_return = obj_db.GetDataSet("select portal_objectsecurity.user_kid, portal_user.user_lastname, appl_security.Primary_perm from " + obj_db.datadb + "appl_security" + obj_db.nolock +
                "inner join " + obj_db.datadb + "portal_objectsecurity" + obj_db.nolock + "on portal_objectsecurity.objectid=appl_security.object_id and portal_objectsecurity.instance_id=appl_security.Security_id" +
                " inner join " + obj_db.datadb + "portal_user" + obj_db.nolock + "on portal_user.user_kid=portal_objectsecurity.user_kid where appl_security.object_id=@p0", out obj_ds, str_objectid);
            if (int_return == 0)
            {
                str_xml = "<items>";
                foreach (DataRow obj_row in obj_ds.Tables[0].Rows)
                {
                    str_xml += "<item name=\"" + glbfunctions.encodexml(obj_row["user_lastname"].ToString()) + "\" value=\"" + glbfunctions.encodexml(obj_row["user_kid"].ToString()) + "\" type=\"u\" security=\"" + glbfunctions.encodexml(obj_row["Primary_perm"].ToString()) + "\" deny=\"0\"/>";
                }
                str_xml += "</items>";
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
