using System;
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

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public string id { get { return str_id; } }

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

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
