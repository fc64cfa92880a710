using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Global
{
    /// <summary>The events the objects of a type in a module can be subscribed to (portal_msg_subscribeevents).</summary>
    public class actionlist : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_objecttype = "";
        private string str_moduleid = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public string objecttype { set { str_objecttype = value; } }
        public string moduleid { set { str_moduleid = value; } }
        #endregion properties

        #region methods
        /// <summary>The events of the object type and module: module_id, object_type, event_name, lang_key, event_id.</summary>
        public int getsubscribevents(out DataSet obj_ds)
        {
            return obj_db.GetDataSet("select module_id, object_type, event_name, lang_key, event_id from " + obj_db.datadb + "portal_msg_subscribeevents" + obj_db.nolock + "where object_type=@p0 and module_id=@p1 order by event_name", out obj_ds, str_objecttype, str_moduleid);
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
