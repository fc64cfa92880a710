using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Fendetec.Util;

namespace Fendetec.Workflow
{
    /// <summary>
    /// A workflow request (wf_package, status 1 running, 2 done) of a definition, and the engine that moves it on.
    /// The request runs in one instance (wf_instance). Each activity it reaches gets a work item (wf_workitem: status 0
    /// not reached yet, 1 open, 2 done; instance_no counts the activity's iterations) with a participant
    /// (wf_participant: status 1 to act, 2 acted, 3 closed by another's action) for each of the activity's
    /// participants (wf_definition_participant: type 1 the request's initiator, 5 a user), and an instance
    /// (wf_transition) of each of the activity's transitions, leading to the work item of the next activity.
    /// A participant completes with one of those transitions; the work item is done when one participant has acted,
    /// or, for a parallel activity, all of them, and the request goes on along the last one's transition: the next
    /// activity's work item opens, or, at activity 2, the request ends. A step done leaves its history in
    /// wf_workitem_history and wf_participant_history. The request's form data are records of the definition's forms
    /// (Fendetec.Forms.formdata) linked to it in wf_formdatalink; each submit saves them as their next version, and the
    /// files their file elements name are recorded in wf_file_history.
    /// </summary>
    public class package : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private DataRow obj_row;
        #endregion variables

        #region error codes
        /// <summary>The request does not exist.</summary>
        public const int ERR_NOPACKAGE = 903801;
        /// <summary>The transition is not one of the work item's.</summary>
        public const int ERR_NOTRANSITION = 901401;
        /// <summary>The participant instance is not the user's open one of the work item.</summary>
        public const int ERR_NOTCURRENT = 904008;
        /// <summary>The step asks for an electronic signature and the participant has not signed.</summary>
        public const int ERR_NOSIGNATURE = 904010;
        #endregion error codes

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return obj_row != null; } }
        public string definitionid { get { return value("definition_id"); } }
        /// <summary>The name of the request's definition (wf_definition).</summary>
        public string definitionname { get { return value("definition_name"); } }
        /// <summary>The version of the workflow engine the definition was made for (4 keeps its read-only elements from the database).</summary>
        public int defversionno { get { int int_version; int.TryParse(value("version_no"), out int_version); return int_version; } }
        /// <summary>The version of the request's definition (wf_definition.cur_versionid, "" for none).</summary>
        public string versionid
        {
            get
            {
                string str_versionid = "";
                obj_db.GetSingleValue("select cur_versionid from " + obj_db.datadb + "wf_definition where definition_id=@p0", 0, ref str_versionid, definitionid);
                return str_versionid;
            }
        }
        /// <summary>The folder of the definition's own scripts ("" for none).</summary>
        public string customscriptpath { get { return value("customscript_path") ?? ""; } }

        /// <summary>The request's form data as they stand: a model with the instance of each of its forms.</summary>
        public string dataxml
        {
            get
            {
                DataSet obj_ds = null;
                string str_xml = "";
                if (obj_row != null && obj_db.GetDataSet("select form_data_master.model_xml from " + obj_db.datadb + "wf_formdatalink" + obj_db.nolock + "inner join " + obj_db.datadb + "form_data_master" + obj_db.nolock + "on form_data_master.master_id=wf_formdatalink.master_id where wf_formdatalink.item_id=@p0", out obj_ds, value("package_id")) == 0)
                {
                    foreach (DataRow obj_data in obj_ds.Tables[0].Rows)
                    {
                        str_xml = str_xml + instances(obj_data[0].ToString());
                    }
                }
                return "<model>" + str_xml + "</model>";
            }
        }

        /// <summary>The page settings of the definition's pages (object type 9); the caller disposes them.</summary>
        public Fendetec.Global.pageconfig getpageconfig
        {
            get
            {
                Fendetec.Global.pageconfig obj_pageconfig = new Fendetec.Global.pageconfig();
                obj_pageconfig.db = obj_db;
                obj_pageconfig.loggedinuser = obj_loggedinuser;
                obj_pageconfig.loadbyobjecttype(definitionid, "9");
                return obj_pageconfig;
            }
        }
        #endregion properties

        #region methods
        public int load(string str_packageid)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select wf_package.package_id, wf_package.definition_id, wf_package.package_status, wf_package.created_by, wf_definition.definition_name, wf_definition.version_no, wf_definition.customscript_path, wf_instance.instance_id from " + obj_db.datadb + "wf_package" + obj_db.nolock +
                "left join " + obj_db.datadb + "wf_definition" + obj_db.nolock + "on wf_definition.definition_id=wf_package.definition_id left join " + obj_db.datadb + "wf_instance" + obj_db.nolock + "on wf_instance.package_id=wf_package.package_id where wf_package.package_id=@p0", out obj_ds, str_packageid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return;
        }

        /// <summary>The instance the request runs in.</summary>
        public int getinstanceid(ref string str_instanceid)
        {
            if (obj_row == null)
            {
                return ERR_NOPACKAGE;
            }
            str_instanceid = value("instance_id");
            return 0;
        }

        /// <summary>
        /// The records of the request's forms: item_id, form_version_id, master_id, form_data_id, form_name and, in
        /// column 5, the instance of the record.
        /// </summary>
        public int getpackageforminstances(out DataSet obj_ds)
        {
            int int_return = obj_db.GetDataSet("select wf_formdatalink.item_id, wf_formdatalink.form_version_id, wf_formdatalink.master_id, form_data_master.form_data_id, form_version.form_name, form_data_master.model_xml from " + obj_db.datadb + "wf_formdatalink" + obj_db.nolock +
                "inner join " + obj_db.datadb + "form_data_master" + obj_db.nolock + "on form_data_master.master_id=wf_formdatalink.master_id inner join " + obj_db.datadb + "form_version" + obj_db.nolock + "on form_version.version_id=wf_formdatalink.form_version_id where wf_formdatalink.item_id=@p0", out obj_ds, value("package_id"));
            if (int_return == 0)
            {
                foreach (DataRow obj_data in obj_ds.Tables[0].Rows)
                {
                    obj_data[5] = instances(obj_data[5].ToString());
                }
            }
            return int_return;
        }

        /// <summary>The form elements the activity of work item str_workitemid may not change (form_name, element_id).</summary>
        public int getdbreadonly(string str_workitemid, ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select wf_definition_readonly.form_name, wf_definition_readonly.element_id from " + obj_db.datadb + "wf_workitem" + obj_db.nolock + "inner join " + obj_db.datadb + "wf_instance" + obj_db.nolock + "on wf_instance.instance_id=wf_workitem.instance_id inner join " + obj_db.datadb + "wf_definition_readonly" + obj_db.nolock +
                "on wf_definition_readonly.process_id=wf_instance.process_id and wf_definition_readonly.activity_id=wf_workitem.activity_id where wf_workitem.workitem_id=@p0", out obj_ds, str_workitemid);
        }

        /// <summary>
        /// Whether str_userkid is to act on work item str_workitemid of the request now (an open work item of which the
        /// user is a participant who has not acted yet); str_reason tells why not.
        /// </summary>
        public int isusercurrent(string str_workitemid, string str_userkid, ref bool bool_iscurrent, ref string str_reason)
        {
            DataSet obj_ds = null;
            bool_iscurrent = false;
            int int_return = obj_db.GetDataSet("select wf_workitem.workitem_status, (select count(*) from " + obj_db.datadb + "wf_participant where wf_participant.workitem_id=wf_workitem.workitem_id and wf_participant.participant_name=@p2 and wf_participant.participant_status=1) as current_participant from " + obj_db.datadb + "wf_workitem" + obj_db.nolock +
                "inner join " + obj_db.datadb + "wf_instance" + obj_db.nolock + "on wf_instance.instance_id=wf_workitem.instance_id and wf_instance.package_id=@p0 where wf_workitem.workitem_id=@p1", out obj_ds, value("package_id"), str_workitemid, str_userkid);
            if (int_return != 0)
            {
                return int_return;
            }
            if (obj_ds.Tables[0].Rows.Count == 0)
            {
                str_reason = "The work item is not one of the request's";
            }
            else if (obj_ds.Tables[0].Rows[0]["workitem_status"].ToString() != "1")
            {
                str_reason = "The work item is not open";
            }
            else if (obj_ds.Tables[0].Rows[0]["current_participant"].ToString() == "0")
            {
                str_reason = "The user is not a participant of the work item who has still to act";
            }
            else
            {
                bool_iscurrent = true;
            }
            return 0;
        }

        /// <summary>
        /// Saves str_modelxml as the request's form data and, with a transition (str_transitionid; "0" only saves),
        /// completes participant instance str_participantinstanceid of str_userkid on work item str_workitemid: the work
        /// item is done once it has acted (for a parallel activity, once all its participants have) and the request goes
        /// on along the transition. 0 when done; ERR_NOPACKAGE, ERR_NOTCURRENT, ERR_NOTRANSITION, ERR_NOSIGNATURE or -1.
        /// </summary>
        public int completeparticipant(string str_packageid, string str_participantinstanceid, string str_workitemid, string str_transitionid, string str_modelxml, string str_userkid)
        {
            int int_return = -1;
            bool bool_owntran = false;
            try
            {
                if (obj_row == null || value("package_id") != str_packageid)
                {
                    load(str_packageid);
                }
                if (obj_row == null)
                {
                    return ERR_NOPACKAGE;
                }
                DataSet obj_ds = null;
                int_return = obj_db.GetDataSet("select wf_participant.participant_name, wf_participant.participant_status, wf_workitem.workitem_status, wf_workitem.activity_id, wf_definition_activity.parallel, wf_definition_activity.esignature from " + obj_db.datadb + "wf_participant" + obj_db.nolock +
                    "inner join " + obj_db.datadb + "wf_workitem" + obj_db.nolock + "on wf_workitem.workitem_id=wf_participant.workitem_id inner join " + obj_db.datadb + "wf_instance" + obj_db.nolock + "on wf_instance.instance_id=wf_workitem.instance_id and wf_instance.package_id=@p2 left join " + obj_db.datadb + "wf_definition_activity" + obj_db.nolock +
                    "on wf_definition_activity.process_id=wf_instance.process_id and wf_definition_activity.activity_id=wf_workitem.activity_id where wf_participant.participant_instance_id=@p0 and wf_participant.workitem_id=@p1", out obj_ds, str_participantinstanceid, str_workitemid, str_packageid);
                if (int_return != 0)
                {
                    return int_return;
                }
                if (obj_ds.Tables[0].Rows.Count == 0 || obj_ds.Tables[0].Rows[0]["participant_name"].ToString() != str_userkid || obj_ds.Tables[0].Rows[0]["participant_status"].ToString() != "1" || obj_ds.Tables[0].Rows[0]["workitem_status"].ToString() != "1")
                {
                    return ERR_NOTCURRENT;
                }
                DataRow obj_step = obj_ds.Tables[0].Rows[0];
                DataSet obj_transition = null;
                if (str_transitionid != "0")
                {
                    int_return = obj_db.GetDataSet("select to_workitem_id from " + obj_db.datadb + "wf_transition" + obj_db.nolock + "where transition_instance_id=@p0 and from_workitem_id=@p1", out obj_transition, str_transitionid, str_workitemid);
                    if (int_return != 0)
                    {
                        return int_return;
                    }
                    if (obj_transition.Tables[0].Rows.Count == 0)
                    {
                        return ERR_NOTRANSITION;
                    }
                    if (obj_step["esignature"].ToString() == "1" && !signed(str_workitemid, str_participantinstanceid, str_userkid))
                    {
                        return ERR_NOSIGNATURE;
                    }
                }
                if (obj_db.transactionstatus != 1)
                {
                    obj_db.begintran();
                    bool_owntran = true;
                }
                int_return = saveforms(str_modelxml, str_workitemid);
                if (int_return == 0 && str_transitionid != "0")
                {
                    int_return = obj_db.Execute("update " + obj_db.datadb + "wf_participant set participant_status=2, participant_aed=getdate(), transition_id=@p0 where participant_instance_id=@p1", str_transitionid, str_participantinstanceid);
                    string str_waiting = "0";
                    if (int_return == 0 && obj_step["parallel"].ToString() == "1")
                    {
                        int_return = obj_db.GetSingleValue("select count(*) from " + obj_db.datadb + "wf_participant where workitem_id=@p0 and participant_status=1", 0, ref str_waiting, str_workitemid);
                    }
                    if (int_return == 0 && str_waiting == "0")
                    {
                        int_return = completeworkitem(str_workitemid);
                        if (int_return == 0)
                        {
                            int_return = obj_db.Execute("delete from " + obj_db.datadb + "wf_currenttransition where instance_id=@p0", value("instance_id"));
                        }
                        if (int_return == 0)
                        {
                            int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_currenttransition (instance_id, from_workitemid, to_workitemid) values (@p0, @p1, @p2)", value("instance_id"), str_workitemid, obj_transition.Tables[0].Rows[0]["to_workitem_id"].ToString());
                        }
                        if (int_return == 0)
                        {
                            int_return = reach(obj_transition.Tables[0].Rows[0]["to_workitem_id"].ToString());
                        }
                    }
                }
                if (bool_owntran)
                {
                    if (int_return == 0) { obj_db.committran(); } else { obj_db.rollbacktran(); }
                }
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.Workflow.package.completeparticipant", str_workitemid);
                if (bool_owntran) { obj_db.rollbacktran(); }
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>Opens the activity of work item str_workitemid again (a new iteration) unless it is open.</summary>
        public int invokeassociate(string str_workitemid)
        {
            string str_activityid = "";
            string str_newid = "";
            int int_return = obj_db.GetSingleValue("select activity_id from " + obj_db.datadb + "wf_workitem where workitem_id=@p0 and workitem_status<>1", 0, ref str_activityid, str_workitemid);
            if (int_return != 0 || str_activityid == "")
            {
                return int_return;
            }
            int_return = pendingworkitem(str_activityid, ref str_newid);
            return int_return == 0 ? reach(str_newid) : int_return;
        }

        /// <summary>Completes the start work item for the initiator along its first transition.</summary>
        internal int completestart(string str_startid)
        {
            string str_participant = "";
            string str_transition = "";
            int int_return = obj_db.GetSingleValue("select participant_instance_id from " + obj_db.datadb + "wf_participant where workitem_id=@p0 and participant_name=@p1", 0, ref str_participant, str_startid, obj_loggedinuser.user_kid);
            if (int_return == 0)
            {
                int_return = obj_db.GetSingleValue("select top 1 transition_instance_id from " + obj_db.datadb + "wf_transition where from_workitem_id=@p0 order by display_name", 0, ref str_transition, str_startid);
            }
            return int_return == 0 ? completeparticipant(value("package_id"), str_participant, str_startid, str_transition, "", obj_loggedinuser.user_kid) : int_return;
        }

        /// <summary>
        /// Saves the instances of str_modelxml (each names its form in its id) as the request's form data: a form's
        /// record gets them as its next version, or is made with them; then records the files they name.
        /// </summary>
        internal int saveforms(string str_modelxml, string str_workitemid)
        {
            if (string.IsNullOrEmpty(str_modelxml))
            {
                return 0;
            }
            int int_return = 0;
            XmlDocument obj_model = new XmlDocument();
            obj_model.XmlResolver = null;
            obj_model.LoadXml(str_modelxml);
            foreach (XmlElement obj_instance in obj_model.SelectNodes("//instance"))
            {
                string str_formversionid = "";
                string str_masterid = "";
                int_return = obj_db.GetSingleValue("select form_version_id from " + obj_db.datadb + "wf_definition_form where process_id=@p0 and (form_name=@p1 or @p1='' and (select count(*) from " + obj_db.datadb + "wf_definition_form where process_id=@p0)=1)", 0, ref str_formversionid, definitionid, obj_instance.GetAttribute("id"));
                if (int_return != 0 || str_formversionid == "")
                {
                    continue;
                }
                string str_xml = "<model>" + obj_instance.OuterXml + "</model>";
                Fendetec.Forms.formdata obj_formdata = new Fendetec.Forms.formdata();
                obj_formdata.db = obj_db;
                obj_formdata.loggedinuser = obj_loggedinuser;
                int_return = obj_db.GetSingleValue("select master_id from " + obj_db.datadb + "wf_formdatalink where item_id=@p0 and form_version_id=@p1", 0, ref str_masterid, value("package_id"), str_formversionid);
                if (int_return == 0 && str_masterid != "")
                {
                    int_return = obj_formdata.load(str_masterid);
                    if (int_return == 0) { int_return = obj_formdata.checkout(); }
                    if (int_return == 0) { int_return = obj_formdata.updatedata(str_xml, true); }
                    if (int_return == 0) { int_return = obj_formdata.checkin(); }
                }
                else if (int_return == 0)
                {
                    Fendetec.Forms.formversion obj_formversion = new Fendetec.Forms.formversion();
                    obj_formversion.db = obj_db;
                    obj_formversion.loggedinuser = obj_loggedinuser;
                    int_return = obj_formversion.load(str_formversionid);
                    if (int_return == 0) { int_return = obj_formversion.add(str_xml, ((int)Fendetec.Forms.datastates.checkedin).ToString(), true, ref obj_formdata); }
                    if (int_return == 0) { int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_formdatalink (item_id, form_version_id, master_id) values (@p0, @p1, @p2)", value("package_id"), str_formversionid, obj_formdata.id); }
                    obj_formversion.Dispose();
                }
                obj_formdata.Dispose();
                if (int_return != 0)
                {
                    return int_return;
                }
            }
            return str_workitemid == "" ? 0 : recordfiles(str_workitemid);
        }

        /// <summary>
        /// The work item of activity str_activityid not reached yet (status 0), made as the activity's next iteration when
        /// there is none.
        /// </summary>
        internal int pendingworkitem(string str_activityid, ref string str_workitemid)
        {
            string str_instanceid = value("instance_id");
            int int_return = obj_db.GetSingleValue("select workitem_id from " + obj_db.datadb + "wf_workitem where instance_id=@p0 and activity_id=@p1 and workitem_status=0", 0, ref str_workitemid, str_instanceid, str_activityid);
            if (int_return != 0 || str_workitemid != "")
            {
                return int_return;
            }
            str_workitemid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
            return obj_db.Execute("insert into " + obj_db.datadb + "wf_workitem (workitem_id, instance_id, activity_id, activity_name, workitem_type, workitem_status, instance_no) select @p0, @p1, activity_id, activity_name, activity_type, 0, (select isnull(max(instance_no), 0) + 1 from " + obj_db.datadb + "wf_workitem where instance_id=@p1 and activity_id=@p2) from " + obj_db.datadb + "wf_definition_activity where process_id=@p3 and activity_id=@p2",
                str_workitemid, str_instanceid, str_activityid, definitionid);
        }

        /// <summary>
        /// Opens work item str_workitemid: its participants, resolved from the activity's (the initiator for type 1; past
        /// the start, a user's active delegation of the definition covering today gives his part to its users instead),
        /// and an instance of each of the activity's transitions to the work item of the activity it leads to.
        /// </summary>
        internal int activate(string str_workitemid)
        {
            DataSet obj_ds = null;
            string str_activityid = "";
            int int_return = obj_db.GetSingleValue("select activity_id from " + obj_db.datadb + "wf_workitem where workitem_id=@p0", 0, ref str_activityid, str_workitemid);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("update " + obj_db.datadb + "wf_workitem set workitem_status=1, workitem_asd=getdate(), workitem_aed=null where workitem_id=@p0", str_workitemid);
            }
            if (int_return == 0)
            {
                int_return = obj_db.GetDataSet("select participant_id, participant_name, participant_type from " + obj_db.datadb + "wf_definition_participant where process_id=@p0 and activity_id=@p1", out obj_ds, definitionid, str_activityid);
            }
            for (int i = 0; int_return == 0 && i < obj_ds.Tables[0].Rows.Count; i++)
            {
                DataRow obj_participant = obj_ds.Tables[0].Rows[i];
                string str_userkid = obj_participant["participant_type"].ToString() == "1" ? value("created_by") : obj_participant["participant_name"].ToString();
                DataSet obj_delegates = null;
                int_return = obj_db.GetDataSet("select wf_user_schedule_allot.alloted_userid from " + obj_db.datadb + "wf_user_schedule inner join " + obj_db.datadb + "wf_user_schedule_allot on wf_user_schedule_allot.schedule_id=wf_user_schedule.schedule_id where wf_user_schedule.user_kid=@p0 and wf_user_schedule.item_id=@p1 and wf_user_schedule.isactivate=1 and wf_user_schedule.from_date<=getdate() and dateadd(day, 1, wf_user_schedule.to_date)>getdate() and @p2<>'1'", out obj_delegates, str_userkid, definitionid, str_activityid);
                for (int j = 0; int_return == 0 && j < Math.Max(1, obj_delegates.Tables[0].Rows.Count); j++)
                {
                    string str_kid = obj_delegates.Tables[0].Rows.Count == 0 ? str_userkid : obj_delegates.Tables[0].Rows[j][0].ToString();
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_participant (workitem_id, participant_name, participant_instance_id, participant_id, participant_type, participant_status) values (@p0, @p1, @p2, @p3, 5, 1)",
                        str_workitemid, str_kid, glbfunctions.getuniquenumber(str_kid), obj_participant["participant_id"]);
                }
            }
            if (int_return == 0)
            {
                int_return = obj_db.GetDataSet("select transition_id, to_activity_id, transition_name, display_name, confirm_message, transit_url from " + obj_db.datadb + "wf_definition_transition where process_id=@p0 and from_activity_id=@p1", out obj_ds, definitionid, str_activityid);
            }
            for (int i = 0; int_return == 0 && i < obj_ds.Tables[0].Rows.Count; i++)
            {
                DataRow obj_transition = obj_ds.Tables[0].Rows[i];
                string str_toid = "";
                int_return = pendingworkitem(obj_transition["to_activity_id"].ToString(), ref str_toid);
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_transition (transition_instance_id, instance_id, from_workitem_id, to_workitem_id, transition_id, transition_name, display_name, confirm_message, transit_url) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                        glbfunctions.getuniquenumber(str_workitemid), value("instance_id"), str_workitemid, str_toid, obj_transition["transition_id"], obj_transition["transition_name"], obj_transition["display_name"], obj_transition["confirm_message"], obj_transition["transit_url"]);
                }
            }
            return int_return;
        }

        /// <summary>The request reaches work item str_workitemid: it opens, or, at activity 2, the request ends.</summary>
        private int reach(string str_workitemid)
        {
            string str_activityid = "";
            string str_open = "";
            int int_return = obj_db.GetSingleValue("select activity_id from " + obj_db.datadb + "wf_workitem where workitem_id=@p0", 0, ref str_activityid, str_workitemid);
            if (int_return == 0)
            {
                int_return = obj_db.GetSingleValue("select count(*) from " + obj_db.datadb + "wf_workitem where workitem_id=@p0 and workitem_status=1", 0, ref str_open, str_workitemid);
            }
            if (int_return == 0 && str_open != "0")
            {
                return obj_db.Execute("update " + obj_db.datadb + "wf_participant set participant_status=1 where workitem_id=@p0 and participant_status=4", str_workitemid);
            }
            if (int_return != 0 || str_activityid != "2")
            {
                return int_return == 0 ? activate(str_workitemid) : int_return;
            }
            int_return = obj_db.Execute("update " + obj_db.datadb + "wf_workitem set workitem_status=2, workitem_asd=getdate(), workitem_aed=getdate() where workitem_id=@p0", str_workitemid);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("update " + obj_db.datadb + "wf_package set package_status=2, package_completeddate=getdate() where package_id=@p0", value("package_id"));
            }
            if (int_return == 0)
            {
                int_return = obj_db.Execute("update " + obj_db.datadb + "wf_instance set instance_status=2 where instance_id=@p0", value("instance_id"));
            }
            return int_return;
        }

        /// <summary>Work item str_workitemid is done: its participants who have not acted are closed and its history written.</summary>
        private int completeworkitem(string str_workitemid)
        {
            string str_historyid = glbfunctions.getuniquenumber(str_workitemid);
            int int_return = obj_db.Execute("update " + obj_db.datadb + "wf_participant set participant_status=3 where workitem_id=@p0 and participant_status=1", str_workitemid);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("update " + obj_db.datadb + "wf_workitem set workitem_status=2, workitem_aed=getdate() where workitem_id=@p0", str_workitemid);
            }
            if (int_return == 0)
            {
                int_return = obj_db.Execute("insert into " + obj_db.logdb + "wf_workitem_history (workitem_history_id, instance_id, activity_id, activity_name, workitem_type, workitem_asd, workitem_aed, workitem_id, instance_no, workitem_status) select @p0, instance_id, activity_id, activity_name, workitem_type, workitem_asd, workitem_aed, workitem_id, instance_no, workitem_status from " + obj_db.datadb + "wf_workitem where workitem_id=@p1", str_historyid, str_workitemid);
            }
            if (int_return == 0)
            {
                int_return = obj_db.Execute("insert into " + obj_db.logdb + "wf_participant_history (workitem_history_id, participant_name, participant_type, participant_aed, transition_name) select @p0, wf_participant.participant_name, wf_participant.participant_type, wf_participant.participant_aed, wf_transition.display_name from " + obj_db.datadb + "wf_participant left join " + obj_db.datadb + "wf_transition on wf_transition.transition_instance_id=wf_participant.transition_id where wf_participant.workitem_id=@p1 and wf_participant.participant_status=2", str_historyid, str_workitemid);
            }
            return int_return;
        }

        /// <summary>
        /// Ends the running request (package status 3): its open work items close (status 9) and their participants who
        /// have still to act with them (status 3); the history tells who terminated each. 0 when done.
        /// </summary>
        public int terminate()
        {
            DataSet obj_ds = null;
            int int_return = obj_db.GetDataSet("select workitem_id from " + obj_db.datadb + "wf_workitem where instance_id=@p0 and workitem_status=1", out obj_ds, value("instance_id"));
            for (int i = 0; int_return == 0 && i < obj_ds.Tables[0].Rows.Count; i++)
            {
                int_return = closeworkitem(obj_ds.Tables[0].Rows[i][0].ToString(), 9, "Terminated");
            }
            if (int_return == 0)
            {
                int_return = obj_db.Execute("update " + obj_db.datadb + "wf_package set package_status=3, package_completeddate=getdate() where package_id=@p0", value("package_id"));
            }
            if (int_return == 0)
            {
                int_return = obj_db.Execute("update " + obj_db.datadb + "wf_instance set instance_status=3 where instance_id=@p0", value("instance_id"));
            }
            return int_return;
        }

        /// <summary>
        /// Takes the request back to work item str_workitemid, the step its last transition left (wf_currenttransition):
        /// the work item that transition opened closes (status 9, "Pulled back") and the step's activity opens again.
        /// 904001 when str_workitemid is not the step the request's last transition left.
        /// </summary>
        public int pullbackactivity(string str_workitemid, string str_comment)
        {
            DataSet obj_ds = null;
            int int_return = obj_db.GetDataSet("select wf_currenttransition.to_workitemid from " + obj_db.datadb + "wf_currenttransition inner join " + obj_db.datadb + "wf_workitem on wf_workitem.workitem_id=wf_currenttransition.to_workitemid and wf_workitem.workitem_status=1 where wf_currenttransition.instance_id=@p0 and wf_currenttransition.from_workitemid=@p1", out obj_ds, value("instance_id"), str_workitemid);
            if (int_return != 0)
            {
                return int_return;
            }
            if (obj_ds.Tables[0].Rows.Count == 0)
            {
                return 904001;
            }
            int_return = closeworkitem(obj_ds.Tables[0].Rows[0][0].ToString(), 9, "Pulled back");
            if (int_return == 0)
            {
                int_return = obj_db.Execute("delete from " + obj_db.datadb + "wf_currenttransition where instance_id=@p0", value("instance_id"));
            }
            return int_return == 0 ? invokeassociate(str_workitemid) : int_return;
        }

        /// <summary>Opens the activity of work item str_workitemid (a move): its pending work item, or its next iteration.</summary>
        public int activateactivity(string str_workitemid)
        {
            return invokeassociate(str_workitemid);
        }

        /// <summary>
        /// Closes open work item str_workitemid with status int_status for another action than a transition: its
        /// participants who have still to act are closed (status 3) and its history tells who did it (str_action).
        /// </summary>
        internal int closeworkitem(string str_workitemid, int int_status, string str_action)
        {
            int int_return = obj_db.Execute("update " + obj_db.datadb + "wf_participant set participant_status=3 where workitem_id=@p0 and participant_status in (1, 4)", str_workitemid);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("update " + obj_db.datadb + "wf_workitem set workitem_status=@p1, workitem_aed=getdate() where workitem_id=@p0", str_workitemid, int_status);
            }
            return int_return == 0 ? history(str_workitemid, str_action) : int_return;
        }

        /// <summary>Writes a step of work item str_workitemid to the history: the logged-in user did str_action.</summary>
        internal int history(string str_workitemid, string str_action)
        {
            string str_historyid = glbfunctions.getuniquenumber(str_workitemid);
            int int_return = obj_db.Execute("insert into " + obj_db.logdb + "wf_workitem_history (workitem_history_id, instance_id, activity_id, activity_name, workitem_type, workitem_asd, workitem_aed, workitem_id, instance_no, workitem_status) select @p0, instance_id, activity_id, activity_name, workitem_type, workitem_asd, getdate(), workitem_id, instance_no, workitem_status from " + obj_db.datadb + "wf_workitem where workitem_id=@p1", str_historyid, str_workitemid);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("insert into " + obj_db.logdb + "wf_participant_history (workitem_history_id, participant_name, participant_type, participant_aed, transition_name) values (@p0, @p1, 5, getdate(), @p2)", str_historyid, obj_loggedinuser.user_kid, str_action);
            }
            return int_return;
        }

        /// <summary>Whether user str_userkid has signed work item str_workitemid as participant instance str_participantinstanceid (artwork_elogin_attempts, issuccess 0).</summary>
        private bool signed(string str_workitemid, string str_participantinstanceid, string str_userkid)
        {
            string str_cfr = "";
            string str_signed = "";
            obj_db.GetSingleValue("select cfr_flag from " + obj_db.sessiondb + "portal_tenant where tenant_id=@p0", 0, ref str_cfr, obj_loggedinuser.tenantid);
            if (str_cfr != "1")
            {
                return true;
            }
            obj_db.GetSingleValue("select count(*) from " + obj_db.datadb + "artwork_elogin_attempts where workitem_id=@p0 and participant_id=@p1 and user_kid=@p2 and issuccess=0", 0, ref str_signed, str_workitemid, str_participantinstanceid, str_userkid);
            return str_signed != "0" && str_signed != "";
        }

        /// <summary>
        /// Records in wf_file_history, for work item str_workitemid, each file version the file elements of the request's
        /// forms name that is not recorded yet: Uploaded for a file new to the request, Updated for its next version.
        /// </summary>
        private int recordfiles(string str_workitemid)
        {
            DataSet obj_ds = null;
            int int_return = obj_db.GetDataSet("select form_parameter.column_name, form_parameter.display_name from " + obj_db.datadb + "wf_formdatalink inner join " + obj_db.datadb + "form_parameter on form_parameter.form_version_id=wf_formdatalink.form_version_id and form_parameter.display_type=18 where wf_formdatalink.item_id=@p0", out obj_ds, value("package_id"));
            for (int i = 0; int_return == 0 && i < obj_ds.Tables[0].Rows.Count; i++)
            {
                string str_column = obj_ds.Tables[0].Rows[i]["column_name"].ToString();
                if (str_column.IndexOf('.') < 0)
                {
                    continue;
                }
                string str_table = str_column.Substring(0, str_column.IndexOf('.'));
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_file_history (package_id, workitemid, addedby, addeddate, fileid, fileversionid, iteration, fileaction, filetype) select distinct @p0, @p1, @p2, getdate(), kb_version.fileid, kb_version.versionid, (select instance_no from " + obj_db.datadb + "wf_workitem where workitem_id=@p1)," +
                    " case when exists (select fileid from " + obj_db.datadb + "wf_file_history where package_id=@p0 and fileid=kb_version.fileid) then 'Updated' else 'Uploaded' end, @p3 from " + obj_db.datadb + "wf_formdatalink inner join " + obj_db.datadb + "form_data_master on form_data_master.master_id=wf_formdatalink.master_id inner join " + obj_db.datadb + str_table +
                    " on " + str_table + ".form_data_id=form_data_master.form_data_id inner join " + obj_db.datadb + "kb_file on kb_file.fileid=" + str_column + " inner join " + obj_db.datadb + "kb_version on kb_version.fileid=kb_file.fileid and kb_version.version_no=kb_file.currentversion where wf_formdatalink.item_id=@p0" +
                    " and not exists (select fileversionid from " + obj_db.datadb + "wf_file_history where package_id=@p0 and fileversionid=kb_version.versionid)", value("package_id"), str_workitemid, obj_loggedinuser.user_kid, obj_ds.Tables[0].Rows[i]["display_name"].ToString());
            }
            return int_return;
        }

        /// <summary>The instance elements of a model XML.</summary>
        private static string instances(string str_modelxml)
        {
            if (string.IsNullOrEmpty(str_modelxml))
            {
                return "";
            }
            XmlDocument obj_model = new XmlDocument();
            obj_model.XmlResolver = null;
            obj_model.LoadXml(str_modelxml);
            string str_xml = "";
            foreach (XmlNode obj_instance in obj_model.SelectNodes("//instance"))
            {
                str_xml = str_xml + obj_instance.OuterXml;
            }
            return str_xml;
        }

        private string value(string str_column)
        {
            return obj_row == null || obj_row[str_column] == DBNull.Value ? null : obj_row[str_column].ToString();
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
