using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Workflow
{
    /// <summary>
    /// A workflow request (wf_package) of a definition. Moving a request on (completeparticipant and the other
    /// steps of the workflow engine) is not part of this build: those methods log it and return -1.
    /// </summary>
    public class package : IDisposable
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
        public string definitionid { get { return obj_row == null ? null : obj_row["definition_id"].ToString(); } }
        /// <summary>The name of the request's definition (wf_definition).</summary>
        public string definitionname { get { return obj_row == null ? null : obj_row["definition_name"].ToString(); } }
        /// <summary>The version of the workflow engine the definition was made for (0: none known).</summary>
        public int defversionno { get { return 0; } }
        /// <summary>The request's form data (none outside the workflow engine).</summary>
        public string dataxml { get { return ""; } }
        #endregion properties

        #region methods
        public int load(string str_packageid)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select wf_package.package_id, wf_package.definition_id, wf_package.package_status, wf_definition.definition_name from " + obj_db.datadb + "wf_package" + obj_db.nolock + "left join " + obj_db.datadb + "wf_definition" + obj_db.nolock + "on wf_definition.definition_id=wf_package.definition_id where wf_package.package_id=@p0", out obj_ds, str_packageid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return;
        }

        /// <summary>The read-only database parameters of a work item: workflow engine, not in this build.</summary>
        public int getdbreadonly(string str_workitemid, ref DataSet obj_ds)
        {
            return engine("getdbreadonly");
        }

        /// <summary>Whether the user is a current participant of a work item: workflow engine, not in this build.</summary>
        public int isusercurrent(string str_workitemid, string str_userkid, ref bool bool_iscurrent, ref string str_reason)
        {
            return engine("isusercurrent");
        }

        /// <summary>Completes a participant's step: workflow engine, not in this build.</summary>
        public int completeparticipant(string str_packageid, string str_participantinstanceid, string str_workitemid, string str_instanceid, string str_modelxml, string str_userkid)
        {
            return engine("completeparticipant");
        }

        private int engine(string str_method)
        {
            errorlogger.logmessage("Fendetec.Workflow.package." + str_method + ": the workflow engine is not part of this build");
            return -1;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
