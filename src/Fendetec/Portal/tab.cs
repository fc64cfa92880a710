using System;
using System.Xml;
using Fendetec.Util;

namespace Fendetec.Portal
{
    /// <summary>
    /// A tab of an application version (portal_tabs); who may open it is kept in portal_objectsecurity.
    /// </summary>
    public class tab : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_id = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        #endregion properties

        #region methods
        /// <summary>0 when the tab was found.</summary>
        public int load(string str_tabid)
        {
            int int_return = obj_db.GetSingleValue("select tab_id from " + obj_db.datadb + "portal_tabs" + obj_db.nolock + "where tab_id=@p0", 0, ref str_id, str_tabid);
            return int_return == 0 && str_id == "" ? -1 : int_return;
        }

        /// <summary>
        /// Gives each entity of str_securityxml (&lt;items&gt;&lt;item value="user or group key" …/&gt;&lt;/items&gt;) the right to open the tab.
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

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
