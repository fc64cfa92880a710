using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Workflow
{
    /// <summary>
    /// The version-4 engine's hand-over of a user's work on the running requests of a definition: the logged-in user's
    /// open participations (wf_participant status 1 on an open work item) go to another user, for good (forward) or
    /// until that user sends them back (forward and return).
    /// </summary>
    public class workflowv4wrapper : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public string definitionid { get; set; }
        #endregion properties

        #region methods
        /// <summary>
        /// Forwards the logged-in user's open participations to str_userkid: the user's participation is closed
        /// (status 3), str_userkid becomes the participant and the history tells who forwarded it. 0 when done.
        /// </summary>
        public int forward(string str_userkid, ref DataSet obj_participants)
        {
            string str_newid = "";
            return handover(str_userkid, false, ref str_newid);
        }

        /// <summary>
        /// Forwards the logged-in user's open participations to str_userkid and waits for them (status 4): str_userkid
        /// gets a new work item of the same activity (str_newworkitemid) whose one transition, "Return", brings the
        /// work back to the user. 0 when done.
        /// </summary>
        public int forwardandreturn(string str_userkid, ref DataSet obj_participants, ref string str_newworkitemid)
        {
            return handover(str_userkid, true, ref str_newworkitemid);
        }

        private int handover(string str_userkid, bool bool_return, ref string str_newworkitemid)
        {
            DataSet obj_ds = null;
            int int_return = obj_db.GetDataSet("select wf_participant.workitem_id, wf_participant.participant_instance_id, wf_participant.participant_id, wf_instance.package_id, wf_instance.instance_id from " + obj_db.datadb + "wf_participant" + obj_db.nolock +
                "inner join " + obj_db.datadb + "wf_workitem" + obj_db.nolock + "on wf_workitem.workitem_id=wf_participant.workitem_id and wf_workitem.workitem_status=1 inner join " + obj_db.datadb + "wf_instance" + obj_db.nolock + "on wf_instance.instance_id=wf_workitem.instance_id inner join " + obj_db.datadb + "wf_package" + obj_db.nolock +
                "on wf_package.package_id=wf_instance.package_id and wf_package.package_status=1 and wf_package.definition_id=@p0 where wf_participant.participant_name=@p1 and wf_participant.participant_status=1", out obj_ds, definitionid, obj_loggedinuser.user_kid);
            for (int i = 0; int_return == 0 && i < obj_ds.Tables[0].Rows.Count; i++)
            {
                DataRow obj_row = obj_ds.Tables[0].Rows[i];
                string str_workitemid = obj_row["workitem_id"].ToString();
                string str_targetid = str_workitemid;
                int_return = obj_db.Execute("update " + obj_db.datadb + "wf_participant set participant_status=@p1, participant_aed=getdate() where participant_instance_id=@p0", obj_row["participant_instance_id"], bool_return ? 4 : 3);
                if (int_return == 0 && bool_return)
                {
                    str_targetid = glbfunctions.getuniquenumber(str_userkid);
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_workitem (workitem_id, instance_id, activity_id, activity_name, workitem_type, workitem_status, instance_no, workitem_asd) select @p0, instance_id, activity_id, activity_name, workitem_type, 1, (select max(instance_no) + 1 from " + obj_db.datadb + "wf_workitem w where w.instance_id=wf_workitem.instance_id and w.activity_id=wf_workitem.activity_id), getdate() from " + obj_db.datadb + "wf_workitem where workitem_id=@p1", str_targetid, str_workitemid);
                    if (int_return == 0)
                    {
                        int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_transition (transition_instance_id, instance_id, from_workitem_id, to_workitem_id, transition_id, transition_name, display_name, loopback) values (@p0, @p1, @p2, @p3, '0', 'Return', 'Return', 1)",
                            glbfunctions.getuniquenumber(str_targetid), obj_row["instance_id"], str_targetid, str_workitemid);
                    }
                    str_newworkitemid = str_targetid;
                }
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_participant (workitem_id, participant_name, participant_instance_id, participant_id, participant_type, participant_status) values (@p0, @p1, @p2, @p3, 5, 1)",
                        str_targetid, str_userkid, glbfunctions.getuniquenumber(str_userkid), obj_row["participant_id"]);
                }
                if (int_return == 0)
                {
                    package obj_package = new package();
                    obj_package.db = obj_db;
                    obj_package.loggedinuser = obj_loggedinuser;
                    int_return = obj_package.load(obj_row["package_id"].ToString());
                    if (int_return == 0)
                    {
                        int_return = obj_package.history(str_workitemid, (bool_return ? "Forwarded for return to " : "Forwarded to ") + str_userkid);
                    }
                    obj_package.Dispose();
                }
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
