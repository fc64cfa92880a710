using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Workflow
{
    /// <summary>
    /// A request of a workflow (wf_package); definitionname is the name of its definition (wf_definition).
    /// </summary>
    public class package : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private string str_name = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string definitionname { get { return str_name; } }

        /// <summary>0 when the query ran; ifexists tells whether the request was found.</summary>
        public int load(string str_id)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select wf_definition.definition_name from " + obj_db.datadb + "wf_package" + obj_db.nolock + "inner join " + obj_db.datadb + "wf_definition" + obj_db.nolock + "on wf_definition.definition_id=wf_package.definition_id where wf_package.package_id=@p0", out obj_ds, str_id);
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
