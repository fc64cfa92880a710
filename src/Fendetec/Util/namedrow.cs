using System;
using System.Data;

namespace Fendetec.Util
{
    /// <summary>
    /// An object of the portal known by its id that the profile names: the row of its table whose id column holds
    /// the id, and the name in its name column.
    /// </summary>
    public abstract class namedrow : IDisposable
    {
        private readonly string str_table;
        private readonly string str_idcolumn;
        private readonly string str_namecolumn;
        private karomidb obj_db;
        private bool bool_ifexists = false;
        private string str_name = "";

        protected namedrow(string str_table, string str_idcolumn, string str_namecolumn)
        {
            this.str_table = str_table;
            this.str_idcolumn = str_idcolumn;
            this.str_namecolumn = str_namecolumn;
        }

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { } }
        public bool ifexists { get { return bool_ifexists; } }
        public string name { get { return str_name; } }

        /// <summary>0 when the query ran; ifexists tells whether the row was found.</summary>
        public int load(string str_id)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select " + str_namecolumn + " from " + obj_db.datadb + str_table + obj_db.nolock + "where " + str_idcolumn + "=@p0", out obj_ds, str_id);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                bool_ifexists = true;
                str_name = obj_ds.Tables[0].Rows[0][0].ToString();
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
