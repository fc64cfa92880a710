using System;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>The content types an object (a repository, box or folder) offers its files (kb_ref_contenttype).</summary>
    public class contenttypeassociation : IDisposable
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
        /// <summary>Offers content type str_contenttypeid in object str_objectid of type str_objecttype, beside its default one.</summary>
        public int addcontenttype(string str_contenttypeid, string str_objectid, string str_objecttype, string str_userkid)
        {
            return obj_db.Execute("insert into " + obj_db.datadb + "kb_ref_contenttype (object_id, object_type, content_typeid, isdefault, added_by) values (@p0, @p1, @p2, 0, @p3)", str_objectid, str_objecttype, str_contenttypeid, str_userkid);
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
