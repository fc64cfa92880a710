/*
 * Finds one label of appl_tree_label, either by its own id or as the level-1 label of a tree, and
 * keeps that label's id and tree id so that objects can be filed under it in appl_treeitems. load
 * or loadroottree must run first. addobject refuses to insert while no label id is held, and a
 * lookup that fails or finds nothing leaves the id empty.
 */
using System;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>
    /// A label (folder) of a module tree (appl_tree_label); the objects filed under it are its rows
    /// in appl_treeitems. A tree's root label is its label of level 1.
    /// </summary>
    public class treelabel : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_id = "";
        private string str_treeid = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public string id { get { return str_id; } }

        public int load(string str_labelid)
        {
            return loadwhere("labelid=@p0", str_labelid);
        }

        public int loadroottree(string str_treeid)
        {
            return loadwhere("tree_id=@p0 and level=1", str_treeid);
        }

        private int loadwhere(string str_where, string str_value)
        {
            System.Data.DataSet obj_ds = null;
            str_id = "";
            int int_return = obj_db.GetDataSet("select labelid, tree_id from " + obj_db.datadb + "appl_tree_label" + obj_db.nolock + "where " + str_where, out obj_ds, str_value);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                str_id = obj_ds.Tables[0].Rows[0]["labelid"].ToString();
                str_treeid = obj_ds.Tables[0].Rows[0]["tree_id"].ToString();
            }
            else if (int_return == 0)
            {
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>Files an object (a view is 2101) under the label, after its other objects.</summary>
        public int addobject(string str_objectid, string str_objecttype)
        {
            if (str_id == "")
            {
                return -1;
            }
            // The new order_id is one more than the label's highest, or 1 when the label holds
            // nothing, because isnull turns the empty max into 0. For example, items ordered 1, 2
            // and 3 give the new item 4. @p1 serves both as the label id stored and as the filter
            // of the max.
            return obj_db.Execute("insert into " + obj_db.datadb + "appl_treeitems (treeid, labelid, objectid, objecttype, order_id) select @p0, @p1, @p2, @p3, isnull(max(order_id), 0) + 1 from " + obj_db.datadb + "appl_treeitems where labelid=@p1", str_treeid, str_id, str_objectid, str_objecttype);
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
