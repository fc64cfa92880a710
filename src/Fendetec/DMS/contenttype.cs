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

        /// <summary>
        /// Adds a content type of category int_categorytype; obj_contenttype is the new one, loaded. str_param4 to
        /// str_param7 are attributes this install keeps no column for and are taken as given.
        /// </summary>
        public int add(string str_typename, string str_description, int int_categorytype, string str_param4, string str_param5, string str_param6, string str_param7, int int_viewable, ref contenttype obj_contenttype)
        {
            string str_contenttypeid = glbfunctions.getuniquenumber("CONTENTTYPE");
            int int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_contenttypes (content_typeid, type_name, description, category_type, viewable) values (@p0, @p1, @p2, @p3, @p4)",
                str_contenttypeid, str_typename, str_description, int_categorytype, int_viewable);
            if (int_return == 0)
            {
                obj_contenttype = this;
                int_return = load(str_contenttypeid);
            }
            return int_return;
        }

        /// <summary>Adds item str_itemid of type str_itemtype (1702 a form version) to the loaded content type.</summary>
        public int addcontenttypeitems(string str_itemid, string str_itemtype)
        {
            return obj_db.Execute("insert into " + obj_db.datadb + "kb_contenttype_items (content_typeid, item_id, item_type) values (@p0, @p1, @p2)", id, str_itemid, str_itemtype);
        }

        private int loadwhere(string str_fromwhere, params object[] obj_values)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select kb_contenttypes.content_typeid, kb_contenttypes.type_name as typename " + str_fromwhere, out obj_ds, obj_values);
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
