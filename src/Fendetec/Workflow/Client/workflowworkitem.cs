using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Workflow.Client
{
    /// <summary>A work item of a running request (wf_workitem), as the engine acts on it outside a transition.</summary>
    public class workflowworkitem : IDisposable
    {
        #region variables
        private DataRow obj_row;
        #endregion variables

        #region properties
        public karomidb db { get; set; }
        public Fendetec.Security.user loggedinuser { get; set; }
        public workfunction functions { get; set; }
        public workflowscripts scripts { get; set; }
        public string workitemid { get; set; }
        #endregion properties

        #region methods
        /// <summary>Loads the work item (with its request, when bool_withpackage is false too); 0 when found, -1 when not.</summary>
        public int loadworkitem(bool bool_withpackage)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = db.GetDataSet("select wf_workitem.workitem_id, wf_workitem.workitem_status, wf_instance.package_id from " + db.datadb + "wf_workitem" + db.nolock + "inner join " + db.datadb + "wf_instance" + db.nolock + "on wf_instance.instance_id=wf_workitem.instance_id where wf_workitem.workitem_id=@p0", out obj_ds, workitemid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return obj_row == null ? -1 : int_return;
        }

        /// <summary>
        /// Closes the work item with status int_status because the request goes on to work item str_toworkitemid by
        /// another action than one of its transitions (a move); the history tells who moved it. 0 when done.
        /// </summary>
        public int terminateforotheractions(int int_status, string str_toworkitemid)
        {
            if (obj_row == null)
            {
                return -1;
            }
            string str_toactivity = "";
            db.GetSingleValue("select activity_name from " + db.datadb + "wf_workitem where workitem_id=@p0", 0, ref str_toactivity, str_toworkitemid);
            package obj_package = new package();
            obj_package.db = db;
            obj_package.loggedinuser = loggedinuser;
            int int_return = obj_package.load(obj_row["package_id"].ToString());
            if (int_return == 0)
            {
                int_return = obj_package.closeworkitem(workitemid, int_status, "Moved to " + str_toactivity);
            }
            obj_package.Dispose();
            return int_return;
        }

        public void Dispose()
        {
            obj_row = null;
            scripts = null;
            functions = null;
            db = null;
            loggedinuser = null;
        }
        #endregion methods
    }
}
