using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>
    /// A relation between the objects of an application (appl_relation).
    /// </summary>
    public class relation : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private string str_name = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string name { get { return str_name; } }

        /// <summary>0 when the query ran; ifexists tells whether the relation was found.</summary>
        public int load(string str_id)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select relation_name from " + obj_db.datadb + "appl_relation" + obj_db.nolock + "where relation_id=@p0", out obj_ds, str_id);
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
