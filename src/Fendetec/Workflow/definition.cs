using System;
using System.Data;
using System.Xml;
using Fendetec.Util;

namespace Fendetec.Workflow
{
    /// <summary>
    /// A workflow definition (wf_definition): its activities (wf_definition_activity; activity 1 starts a request,
    /// activity 2 ends it), the transitions between them (wf_definition_transition), their participants
    /// (wf_definition_participant), their forms (wf_definition_form) and the form elements an activity may not change
    /// (wf_definition_readonly). A user may start it (hascreaterights) when one of the user's security instances
    /// (portal_objectsecurity) has a primary permission of 2 or 3 on it (appl_security).
    /// </summary>
    public class definition : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private bool bool_hascreaterights = false;
        private string str_name = "";
        private string str_definitionid = "";
        private int int_versionno = 0;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public bool hascreaterights { get { return bool_hascreaterights; } }
        public string name { get { return str_name; } }
        /// <summary>The request a new request is linked to as its parent (0: none).</summary>
        public int linkparent { get; set; }
        /// <summary>The metadata (model XML) of the object a request is started from; relatedmodulexml fills the start forms with it.</summary>
        public string defaultxml { get; set; }
        /// <summary>The version of the workflow engine the definition was made for (4 keeps its read-only elements from the database).</summary>
        public int defversionno { get { return int_versionno; } }

        /// <summary>The page settings of the definition's pages (object type 9); the caller disposes them.</summary>
        public Fendetec.Global.pageconfig getpageconfig
        {
            get
            {
                Fendetec.Global.pageconfig obj_pageconfig = new Fendetec.Global.pageconfig();
                obj_pageconfig.db = obj_db;
                obj_pageconfig.loggedinuser = obj_loggedinuser;
                obj_pageconfig.loadbyobjecttype(str_definitionid, "9");
                return obj_pageconfig;
            }
        }
        #endregion properties

        #region methods
        public int load(string str_definitionid)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select definition_name, version_no, (select count(*) from " + obj_db.datadb + "appl_security inner join " + obj_db.datadb + "portal_objectsecurity on appl_security.object_id=portal_objectsecurity.objectid and appl_security.Security_id=portal_objectsecurity.instance_id where appl_security.object_id=definition_id and portal_objectsecurity.user_kid=@p1 and appl_security.Primary_perm in ('2','3')) as rights from " + obj_db.datadb + "wf_definition" + obj_db.nolock + "where definition_id=@p0", out obj_ds, str_definitionid, obj_loggedinuser.user_kid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                bool_ifexists = true;
                this.str_definitionid = str_definitionid;
                str_name = obj_ds.Tables[0].Rows[0]["definition_name"].ToString();
                bool_hascreaterights = obj_ds.Tables[0].Rows[0]["rights"].ToString() != "0";
                int.TryParse(obj_ds.Tables[0].Rows[0]["version_no"].ToString(), out int_versionno);
            }
            return int_return;
        }

        /// <summary>
        /// Starts a request of the definition: its package, its instance, the records of its forms with the values of
        /// the instances of str_modelxml (each instance names its form in its id), the work item of the start activity
        /// for the initiator and, unless str_options is "0" (saved only), the start activity done along its first
        /// transition, which opens the next activity's work items. str_packageid gets the new request's id and
        /// int_packageversion its version (1).
        /// </summary>
        public int createworkflow(string str_definitionid, string str_objectname, string str_modelxml, string str_options, string str_messagexml, string str_objectid, string str_objecttype, int int_priority, string str_attachments, string str_comments, ref string str_packageid, ref int int_packageversion)
        {
            int int_return = -1;
            bool bool_owntran = false;
            package obj_package = new package();
            try
            {
                if (!bool_ifexists || this.str_definitionid != str_definitionid)
                {
                    load(str_definitionid);
                }
                if (!bool_ifexists)
                {
                    return 901101;
                }
                string str_newid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                if (obj_db.transactionstatus != 1)
                {
                    obj_db.begintran();
                    bool_owntran = true;
                }
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_package (package_id, definition_id, tenant_id, package_status, package_createddate, created_by, package_name, object_id, object_type, priority) values (@p0, @p1, @p2, 1, getdate(), @p3, @p4, @p5, @p6, @p7)",
                    str_newid, str_definitionid, obj_loggedinuser.tenantid, obj_loggedinuser.user_kid, str_objectname, str_objectid, str_objecttype, int_priority);
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_instance (instance_id, package_id, process_id, instance_status) values (@p0, @p1, @p2, 1)", glbfunctions.getuniquenumber(obj_loggedinuser.user_kid), str_newid, str_definitionid);
                }
                if (int_return == 0)
                {
                    obj_package.db = obj_db;
                    obj_package.loggedinuser = obj_loggedinuser;
                    int_return = obj_package.load(str_newid);
                }
                string str_startid = "";
                if (int_return == 0)
                {
                    int_return = obj_package.pendingworkitem("1", ref str_startid);
                }
                if (int_return == 0)
                {
                    int_return = obj_package.activate(str_startid);
                }
                if (int_return == 0)
                {
                    int_return = obj_package.saveforms(str_modelxml, str_startid);
                }
                if (int_return == 0 && str_options != "0")
                {
                    int_return = obj_package.completestart(str_startid);
                }
                if (bool_owntran)
                {
                    if (int_return == 0) { obj_db.committran(); } else { obj_db.rollbacktran(); }
                }
                if (int_return == 0)
                {
                    str_packageid = str_newid;
                    int_packageversion = 1;
                }
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.Workflow.definition.createworkflow", str_definitionid);
                if (bool_owntran) { obj_db.rollbacktran(); }
                int_return = -1;
            }
            finally
            {
                obj_package.Dispose();
            }
            return int_return;
        }

        /// <summary>The forms of activity str_activityid (form_version_id, form_name: the id of its instance, table_name).</summary>
        public int getactivityforms(string str_activityid, ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select wf_definition_form.form_version_id, wf_definition_form.form_name, form_version.table_name from " + obj_db.datadb + "wf_definition_form" + obj_db.nolock + "inner join " + obj_db.datadb + "form_version" + obj_db.nolock + "on form_version.version_id=wf_definition_form.form_version_id where wf_definition_form.process_id=@p0 and wf_definition_form.activity_id=@p1", out obj_ds, str_definitionid, str_activityid);
        }

        /// <summary>The form elements activity str_activityid may not change (form_name, element_id).</summary>
        public int getdisabledelement(string str_activityid, ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select form_name, element_id from " + obj_db.datadb + "wf_definition_readonly" + obj_db.nolock + "where process_id=@p0 and activity_id=@p1", out obj_ds, str_definitionid, str_activityid);
        }

        /// <summary>
        /// The model of the start activity with the values of the object the request is started from: the start
        /// forms' instances, each element that defaultxml (the object's metadata) also has taking its value.
        /// </summary>
        public int relatedmodulexml(string str_relatedmodulexml, string str_objectid, ref string str_modelxml)
        {
            int int_return = startactivityxml(ref str_modelxml);
            if (int_return != 0 || string.IsNullOrEmpty(defaultxml))
            {
                return int_return;
            }
            try
            {
                XmlDocument obj_model = new XmlDocument();
                XmlDocument obj_default = new XmlDocument();
                obj_model.XmlResolver = null;
                obj_default.XmlResolver = null;
                obj_model.LoadXml(str_modelxml);
                obj_default.LoadXml(defaultxml);
                foreach (XmlNode obj_element in obj_model.SelectNodes("//instance/*"))
                {
                    XmlNode obj_value = obj_default.SelectSingleNode("//instance/" + obj_element.Name);
                    if (obj_value != null && obj_element.SelectSingleNode("*") == null)
                    {
                        obj_element.InnerXml = obj_value.InnerXml;
                    }
                }
                str_modelxml = obj_model.OuterXml;
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.Workflow.definition.relatedmodulexml", str_objectid);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>The model of the start activity: an empty instance of each of its forms, named by its id.</summary>
        public int startactivityxml(ref string str_modelxml)
        {
            DataSet obj_ds = null;
            int int_return = obj_db.GetDataSet("select wf_definition_form.form_name, form_version.form_model from " + obj_db.datadb + "wf_definition_form" + obj_db.nolock + "inner join " + obj_db.datadb + "form_version" + obj_db.nolock + "on form_version.version_id=wf_definition_form.form_version_id where wf_definition_form.process_id=@p0 and wf_definition_form.activity_id='1'", out obj_ds, str_definitionid);
            if (int_return != 0)
            {
                return int_return;
            }
            try
            {
                XmlDocument obj_model = new XmlDocument();
                obj_model.XmlResolver = null;
                obj_model.LoadXml("<model/>");
                foreach (DataRow obj_row in obj_ds.Tables[0].Rows)
                {
                    XmlDocument obj_form = new XmlDocument();
                    obj_form.XmlResolver = null;
                    obj_form.LoadXml(obj_row["form_model"].ToString());
                    XmlElement obj_instance = (XmlElement)obj_model.ImportNode(obj_form.SelectSingleNode("//instance"), true);
                    obj_instance.SetAttribute("id", obj_row["form_name"].ToString());
                    obj_model.DocumentElement.AppendChild(obj_instance);
                }
                str_modelxml = obj_model.OuterXml;
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.Workflow.definition.startactivityxml", str_definitionid);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>Forgets the loaded definition; the caller's db stays set (AssociateWorkflow starts a request with a definition after its using block).</summary>
        public void Dispose()
        {
            bool_ifexists = false;
        }
        #endregion methods
    }
}
