using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>
    /// A content type (kb_contenttypes): the kind of metadata its files carry, the form of kb_contenttype_items. An
    /// object (repository, box, folder) gets its default content type through kb_ref_contenttype.
    /// </summary>
    public class contenttype : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private DataRow obj_row;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return obj_row != null; } }
        public string id { get { return obj_row == null ? null : obj_row["content_typeid"].ToString(); } }
        public string typename { get { return obj_row == null ? null : obj_row["typename"].ToString(); } }
        #endregion properties

        #region methods
        public int load(string str_contenttypeid)
        {
            return loadwhere("from " + obj_db.datadb + "kb_contenttypes" + obj_db.nolock + "where kb_contenttypes.content_typeid=@p0", str_contenttypeid);
        }

        /// <summary>The default content type of object str_objectid of type str_objecttype (2003 a folder).</summary>
        public int loaddefaultcontent(string str_objectid, string str_objecttype)
        {
            return loadwhere("from " + obj_db.datadb + "kb_ref_contenttype" + obj_db.nolock + "inner join " + obj_db.datadb + "kb_contenttypes" + obj_db.nolock +
                "on kb_contenttypes.content_typeid=kb_ref_contenttype.content_typeid where kb_ref_contenttype.object_id=@p0 and kb_ref_contenttype.object_type=@p1 and kb_ref_contenttype.isdefault=1", str_objectid, str_objecttype);
        }

        private int loadwhere(string str_fromwhere, params object[] obj_values)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select kb_contenttypes.content_typeid, kb_contenttypes.typename " + str_fromwhere, out obj_ds, obj_values);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
