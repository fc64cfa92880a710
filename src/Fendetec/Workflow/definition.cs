using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Workflow
{
    /// <summary>
    /// A workflow definition (wf_definition). A user may start it (hascreaterights) when one of
    /// the user's security instances (portal_objectsecurity) has a primary permission of 2 or 3 on
    /// it (appl_security).
    /// </summary>
    public class definition : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private bool bool_hascreaterights = false;
        private string str_name = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public bool hascreaterights { get { return bool_hascreaterights; } }
        public string name { get { return str_name; } }

        public int load(string str_definitionid)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select definition_name, (select count(*) from " + obj_db.datadb + "appl_security inner join " + obj_db.datadb + "portal_objectsecurity on appl_security.object_id=portal_objectsecurity.objectid and appl_security.Security_id=portal_objectsecurity.instance_id where appl_security.object_id=definition_id and portal_objectsecurity.user_kid=@p1 and appl_security.Primary_perm in ('2','3')) as rights from " + obj_db.datadb + "wf_definition" + obj_db.nolock + "where definition_id=@p0", out obj_ds, str_definitionid, obj_loggedinuser.user_kid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                bool_ifexists = true;
                str_name = obj_ds.Tables[0].Rows[0]["definition_name"].ToString();
                bool_hascreaterights = obj_ds.Tables[0].Rows[0]["rights"].ToString() != "0";
            }
            return int_return;
        }

        #region workflow engine
        // Starting a request and building its forms belong to the workflow engine, which is not part of this build:
        // these log it and return -1.
        public int linkparent { get; set; }
        public string defaultxml { get; set; }
        public int defversionno { get { return 0; } }
        public Fendetec.Global.pageconfig getpageconfig { get { return null; } }

        public int createworkflow(string str_definitionid, string str_objectname, string str_modelxml, string str_options, string str_messagexml, string str_objectid, string str_objecttype, int int_priority, string str_attachments, string str_comments, ref string str_packageid, ref int int_packageversion)
        {
            return engine("createworkflow");
        }

        public int getactivityforms(string str_activityid, ref DataSet obj_ds)
        {
            return engine("getactivityforms");
        }

        public int getdisabledelement(string str_activityid, ref DataSet obj_ds)
        {
            return engine("getdisabledelement");
        }

        public int relatedmodulexml(string str_relatedmodulexml, string str_objectid, ref string str_modelxml)
        {
            return engine("relatedmodulexml");
        }

        public int startactivityxml(ref string str_modelxml)
        {
            return engine("startactivityxml");
        }

        private int engine(string str_method)
        {
            errorlogger.logmessage("Fendetec.Workflow.definition." + str_method + ": the workflow engine is not part of this build");
            return -1;
        }
        #endregion workflow engine

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
