using System;
using Fendetec.Util;

namespace Fendetec.Search
{
    /// <summary>
    /// The queue of objects waiting to be indexed (kb_searchqueue): the search server outside this code takes the
    /// entries and extracts their text.
    /// </summary>
    public class searchqueue : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        #endregion variables

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }

        /// <summary>
        /// Queues object str_objectid of type str_objecttype (2002 a file, 2010 a version) of module str_moduleid,
        /// queued by str_userkid, with status int_status. 0 when queued.
        /// </summary>
        public int add(string str_userkid, string str_objectid, string str_objecttype, string str_moduleid, int int_status)
        {
            return obj_db.Execute("insert into " + obj_db.datadb + "kb_searchqueue (queue_id, user_kid, object_id, object_type, module_id, status, tenant_id, added_date) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, getdate())",
                glbfunctions.getuniquenumber(str_userkid), str_userkid, str_objectid, str_objecttype, str_moduleid, int_status, obj_db.tenantid);
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
