/*
 * Moves workflow form data between the WorkflowStructure objects used by callers and the XML model
 * strings stored with workflows, and drives the workflow engine with them. The read paths
 * (CreateJSon, DataJson, AllWorkFlowDataJson) query form rows, turn each model XML node into a
 * Fieldset through JsonXmlConversion, and add participant, tenant and transition details. The
 * write paths (createworkflow, submitworkflow) turn a structure back into one model XML string
 * through WorkflowJsontoXmlConversion before calling the definition or package APIs. Nearly every
 * method reads the shared db and loggeduser, so both must be assigned before any call. Most
 * int-returning methods give 0 on success and -1 or a numeric code otherwise, and they catch and
 * log exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data;
using System.Text.RegularExpressions;
using Fendetec.Util;
using Fendetec.Version5.XmlJson;
using Fendetec.Version5.Comments;
using Fendetec.Security;
using Fendetec.Artwork;
using Fendetec.Workflow;
using Fendetec.Application;
using Fendetec.DMS.SqlStorage;
using Fendetec.Version5.Collection;
using Fendetec.Version5.Checklist;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Globalization;

namespace Fendetec.Version5.workflow
{
    public class WorkflowConversion
    {
        #region declaration
        /// <summary>
        /// Database handle behind every query in this class, and the handle given to each helper
        /// created here (definition, package, clientview, checklist and others). It is null until
        /// the db property is set, and Dispose(true) sets it back to null.
        /// </summary>
        private karomidb obj_db;
        /// <summary>
        /// Current user. Its user_kid, lastname and user_fendetec_id are written into queries, into
        /// participant fields of the structures built here and into e-login attempt rows.
        /// </summary>
        private user obj_user;
        /// <summary>
        /// Set only by Dispose(true). It stops a second Dispose call from clearing the references
        /// again.
        /// </summary>
        private bool IsDisposed;

        #endregion
        #region constructor

        /// <summary>
        /// The constructor assigns nothing, so db and loggeduser must be set before any method that
        /// touches them. Otherwise the NullReferenceException raised inside is caught and logged,
        /// and the method returns its starting value, usually -1.
        /// </summary>
        public WorkflowConversion()
        {

        }

        /// <summary>
        /// Plain pass-through to obj_db. The methods read the field directly, so whatever is
        /// assigned here is the handle they all use.
        /// </summary>
        public karomidb db
        {
            get
            {
                return this.obj_db;
            }
            set
            {
                this.obj_db = value;
            }
        }

        /// <summary>
        /// Plain pass-through to obj_user. Some methods read this property and others read the
        /// field, but both give the same object.
        /// </summary>
        public user loggeduser
        {
            get
            {
                return this.obj_user;
            }
            set
            {
                this.obj_user = value;
            }
        }

        #endregion
        #region method

        /// <summary>
        /// This method will do the JsontoXml conversion
        /// </summary>
        /// <param name="workitemDetails"></param>
        /// <param name="str_xml"></param>
        /// <returns></returns>
        public int WorkflowJsontoXmlConversion(WorkflowStructure workflowStructure, out string str_xml)
        {
            // Each call builds a fresh document shaped as a model element holding one instance
            // element per non-null Fieldset. For example, a list of two Fieldsets gives a model
            // element with two instance children, each filled by JsonXmlConversion.
            XmlDocument xmlDoc = new XmlDocument();
            str_xml = "";
            // The value stays -1 if an exception is caught before the success assignment, so a
            // caller can tell a crash from the 501001 structure errors.
            int int_retval = -1;

            try
            {
                if (workflowStructure != null)
                {
                    List<Fieldset> instanceList = new List<Fieldset>();
                    instanceList = workflowStructure.instance;
                    if (instanceList != null)
                    {
                        XmlElement rootNodeModel = xmlDoc.CreateElement("model");
                        xmlDoc.AppendChild(rootNodeModel);

                        foreach (Fieldset instance in instanceList)
                        {
                            // The instance element is created before the null test but appended
                            // only for a non-null Fieldset. A null entry in the list therefore
                            // leaves no empty instance element behind.
                            XmlElement rootNodeInstance = xmlDoc.CreateElement("instance");
                            if (instance != null)
                            {
                                JsonXmlConversion obj_jsonxml = new JsonXmlConversion();
                                // The converter gets both the element and its owning document
                                // because new child nodes have to be created by the same
                                // XmlDocument before they can be appended to rootNodeInstance.
                                obj_jsonxml.JsontoXmlConversion(instance, ref rootNodeInstance, ref xmlDoc);
                                rootNodeModel.AppendChild(rootNodeInstance);

                            }
                        }
                        instanceList = null;
                        // An empty instance list still succeeds here and gives a model element
                        // with no children.
                        int_retval = 0;
                    }
                    else
                    {
                        int_retval = 501001;
                        errorlogger.logmessage("JsontoXmlConversion : Error in Json Structure(instancelist)" + int_retval);
                    }
                    // This runs for both the null and non-null list branches. When the list is
                    // null, no root element was added, so OuterXml and str_xml are empty strings.
                    str_xml = xmlDoc.OuterXml.ToString();

                    errorlogger.logmessage("JsontoXmlConversion: " + str_xml);

                }
                else
                {
                    // A null structure also returns 501001, but str_xml keeps the empty string set
                    // at the start.
                    int_retval = 501001;
                    errorlogger.logmessage("JsontoXmlConversion : Error in Json Structure(Workflowstructure)" + int_retval);
                }


            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage("JsontoXmlConversion: " + ex);

            }
            finally
            {
                xmlDoc = null;

            }

            return int_retval;

        }

        /// <summary>
        /// This method will create form json
        /// </summary>
        /// <param name="str_definitionId"></param>
        /// <returns></returns>
        public int CreateJSon(string definitionId, out WorkflowStructure createJson)
        {
            createJson = new WorkflowStructure();
            int int_res = -1;
            DataSet formDetails = null;
            string str_xml = "";
            try
            {
                // With the second argument true, checkinput rejects null, blank and any value that
                // is not all ASCII letters and digits. For example, "ab-12" gives -1, which is
                // reported here as 901101.
                int_res = checkinput(definitionId, true);

                if (int_res != 0)
                {
                    int_res = 901101;

                    return int_res;
                }
                else
                {

                    // Object type "9" makes GetBaseXmlbyDefinitionId take the definition's
                    // start-activity XML, not a related object's XML. It also fills formDetails
                    // with the forms of activity "1", which are used below to map form names to
                    // version ids.
                    int_res = GetBaseXmlbyDefinitionId(definitionId, "9", out formDetails, out str_xml);

                    if (int_res == 0)
                    {
                        if (formDetails != null)
                        {
                            // A dataset with zero rows is reported as 901104. A null dataset is
                            // reported as 172508, so the two cases can be told apart.
                            if (formDetails.Tables[0].Rows.Count > 0)
                            {
                                // The stripped start-activity XML and the forms dataset go in
                                // together. The conversion reads form_name and form_version_id
                                // from the rows to give each Fieldset its form version id.
                                int_res = BaseXmltoJsonConversion(formDetails, definitionId, DataProcess.New, str_xml, out createJson);

                                if (int_res != 0)
                                {
                                    errorlogger.logmessage("CreateJSon " + int_res);
                                    return int_res;
                                }

                            }
                            else
                            {
                                int_res = 901104;
                                errorlogger.logmessage("CreateJSon: Form Details Dataset has no rows" + int_res);
                            }
                            formDetails.Dispose();
                            formDetails = null;
                        }
                        else
                        {
                            int_res = 172508;
                            errorlogger.logmessage("CreateJSon: Form Details Dataset is empty" + int_res);
                        }

                    }
                    else
                    {
                        errorlogger.logmessage("CreateJSon: GetDataSetbyDefinitionId:" + int_res);
                        return int_res;
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch keeps the last code assigned, so the caller sees that code and not a
                // fixed failure value.
                errorlogger.logerror(ex);
                errorlogger.logmessage("CreateJSon: " + int_res);
            }
            return int_res;
        }


        /// <summary>
        /// This method will create data json
        /// </summary>
        /// <param name="workitemId"></param>
        /// <returns></returns>
        public int DataJson(string workitemId, out WorkflowStructure dataJson)
        {
            dataJson = new WorkflowStructure();
            int int_retval = -1;
            DataSet formDetails = null;
            // The default is Existing. It changes to AllWorkFlow only when the
            // participant-filtered query finds nothing and the unfiltered query is used.
            DataProcess dataProcessType = DataProcess.Existing;
            try
            {
                // An invalid or missing workitem id is reported as 601007, whatever checkinput
                // returned.
                int_retval = checkinput(workitemId, true);

                if (int_retval != 0)
                {
                    int_retval = 601007;
                    errorlogger.logmessage("DataJson: Workitem id missing" + int_retval);
                    return int_retval;

                }

                // The first query passes true, which keeps only rows where participant_name is the
                // current user_kid.
                int_retval = GetDataSetbyWorkitemId(workitemId, true, out formDetails);

                if (int_retval == 0)
                {
                    // Both the null and the zero-row results retry without the participant filter.
                    // For a user who is not a participant on the workitem, this still returns the
                    // package's form data. In AllWorkFlow mode, DataXmltoJsonConversion skips
                    // workitem, participant and transition fields.
                    if (formDetails == null)
                    {
                        int_retval = GetDataSetbyWorkitemId(workitemId, false, out formDetails);
                        dataProcessType = DataProcess.AllWorkFlow;
                    }
                    else if (formDetails != null && (formDetails.Tables[0].Rows.Count == 0))
                    {
                        int_retval = GetDataSetbyWorkitemId(workitemId, false, out formDetails);
                        dataProcessType = DataProcess.AllWorkFlow;
                    }
                }

                // After a retry, this value is the unfiltered query's code. A failure there goes
                // to the else branch and is returned as is.
                if (int_retval == 0)
                {
                    if (formDetails != null)
                    {
                        if (formDetails.Tables[0].Rows.Count > 0)
                        {


                            int_retval = DataXmltoJsonConversion(formDetails, dataProcessType, out dataJson);

                            if (int_retval != 0)
                            {
                                errorlogger.logmessage("DataJson: DataXmltoJsonConversion:" + int_retval);
                                return int_retval;
                            }

                        }
                        else
                        {
                            // This is reached only when the unfiltered query also returned no
                            // rows, or when the filtered query returned rows that were then
                            // counted as zero. Either way it gives 904001.
                            int_retval = 904001;
                            errorlogger.logmessage("DataJson: Form Details Dataset has no rows" + int_retval);
                        }
                        formDetails.Dispose();
                        formDetails = null;
                    }
                    else
                    {
                        int_retval = 172508;
                        errorlogger.logmessage("DataJson: Form Details Dataset is empty" + int_retval);
                    }

                }
                else
                {
                    errorlogger.logmessage("AllWorkFlowDataJson: GetDataSetbyWorkitemId:" + int_retval);
                    return int_retval;

                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage("DataJson: " + int_retval);
            }
            return int_retval;

        }

        /// <summary>
        /// This method will get Alldata json
        /// </summary>
        /// <param name="packageId"></param>
        public int AllWorkFlowDataJson(string packageId, out WorkflowStructure allworkflowdatajson)
        {
            allworkflowdatajson = new WorkflowStructure();
            int int_retval = -1;
            DataSet formDetails = null;

            try
            {
                // An invalid or missing package id is reported as 601006.
                int_retval = checkinput(packageId, true);

                if (int_retval != 0)
                {
                    int_retval = 601006;
                    errorlogger.logmessage("AllWorkFlowDataJson: package id missing :" + int_retval);
                    return int_retval;

                }

                // The package query does not join workitems or participants. Its rows hold only
                // definition, package, form version, form data id and model XML, which is what
                // AllWorkFlow mode reads.
                int_retval = GetDataSetbyPackageId(packageId, out formDetails);

                if (int_retval == 0)
                {
                    if (formDetails != null)
                    {
                        if (formDetails.Tables[0].Rows.Count > 0)
                        {


                            int_retval = DataXmltoJsonConversion(formDetails, DataProcess.AllWorkFlow, out allworkflowdatajson);

                            if (int_retval != 0)
                            {
                                errorlogger.logmessage("AllWorkFlowDataJson: DataXmltoJsonConversion:" + int_retval);
                                return int_retval;
                            }

                        }
                        else
                        {
                            // Unlike DataJson, an empty result here gives the same 172508 as a
                            // null dataset.
                            int_retval = 172508;
                            errorlogger.logmessage("AllWorkFlowDataJson: Form Details Dataset has no rows" + int_retval);
                        }
                        formDetails.Dispose();
                        formDetails = null;
                    }
                    else
                    {
                        int_retval = 172508;
                        errorlogger.logmessage("AllWorkFlowDataJson: Form Details Dataset is empty" + int_retval);
                    }

                }
                else
                {
                    errorlogger.logmessage("AllWorkFlowDataJson: GetDataSetbyPackageId:" + int_retval);
                    return int_retval;

                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage("AllWorkFlowDataJson: " + int_retval);
            }
            return int_retval;

        }

        /// <summary>
        /// This method will create the workflow
        /// </summary>
        /// <param name="workFlow"></param>
        /// <param name="actionID"></param>
        /// <returns></returns>
        public int createworkflow(WorkflowStructure workFlow, string actionID, out string packageId)
        {
            string defId = "";
            string modelxml = "";
            string objectid = "";
            string objecttype = "";
            string messagexml = "";
            string comments = "";
            packageId = "";
            string int_redoprocessid = "";
            int int_redopackageversion = 0;
            string options = "";
            string attachments = "";
            string objectname = "";

            int int_retval = -1;
            try
            {
                // The model XML is built first. Any conversion failure returns before a definition
                // is loaded or a package is created.
                int_retval = WorkflowJsontoXmlConversion(workFlow, out modelxml);
                errorlogger.logmessage("create workflow xml:" + modelxml);
                if (int_retval != 0)
                {
                    errorlogger.logmessage("JsontoXmlConversion: " + int_retval);
                    return int_retval;
                }
                else
                {
                    errorlogger.logmessage("JsontoXmlConversion: " + modelxml);
                    #region get wfelement values from jsondata
                    WfElements wfElements = new WfElements();
                    wfElements = workFlow.wfelements;
                   
                    // A definition id is required because it is used both to load the definition
                    // and as the object id passed to the engine. A null or empty id returns
                    // 901104.
                    if (wfElements.definitionid == null || wfElements.definitionid == string.Empty)
                    {
                        int_retval = 901104;
                         errorlogger.logmessage("createworkflow: " + int_retval);
                        return int_retval;

                    }
                    else
                    {
                        defId = wfElements.definitionid;
                       
                    }

                    // The object id is the definition id and the object type is "9". getobjectname
                    // only looks up names for type "2002", so with these values objectname and
                    // attachments stay empty strings.
                    defId = wfElements.definitionid;
                    objectid = wfElements.definitionid;
                    objecttype = "9";
                    options = "";

                    // Only the exact all-zero id string sets options to "0". Any other actionID,
                    // including "1", leaves options empty.
                    if (actionID == "1")
                    {
                        options = "";
                    }
                    else if (actionID == "000000000000000000000000000000")
                    {
                        options = "0";

                    }

                    #endregion
                    #region create a new workflow
                    //created a package by using load and createworkflow  medthod 
                    Fendetec.Workflow.definition WfApi = new Workflow.definition();
                    // The definition helper gets the same db and user. load must return 0 before
                    // createworkflow is called; any other load code is returned after the helper
                    // is disposed.
                    WfApi.db = this.obj_db;
                    WfApi.loggedinuser = this.obj_user;
                    int_retval = WfApi.load(defId);
                    if (int_retval == 0)
                    {
                        if (objectid != "" && objectid != null)
                        {
                            getobjectname(objectid, objecttype, out objectname, out attachments);
                        }
                        if (int_redoprocessid != "" && int_redoprocessid != null)
                        {
                            int result = 0;
                            if (!int.TryParse(int_redoprocessid, out result))
                            {
                                result = 0;
                            }
                            WfApi.linkparent = result;
                        }
                        // The engine writes the new package id into packageId through the ref
                        // parameter. A failing code is logged and returned.
                        int_retval = WfApi.createworkflow(defId, objectname, modelxml, options, "", objectid, objecttype, 0, attachments, comments, ref packageId, ref int_redopackageversion);
                        if (int_retval != 0)
                        {
                            errorlogger.logmessage("createworkflow :" + int_retval);
                            return int_retval;

                        }
                    }
                    #endregion
                    wfElements = null;
                    WfApi.Dispose();
                    WfApi = null;
                }
                


            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return int_retval;
        }


        /// <summary>
        /// This will get the dataset for particular view Id
        /// </summary>
        /// <returns></returns>
        public int GetDataSetByid(string viewId, ref MasterData obj_master, out DataSet ds_view)
        {
            int int_retval = -1;
            // If the view id does not load, ifexists is false. The method then returns -1 with
            // ds_view null.
            clientview view = new clientview();
            ds_view = null;
            bool bool_paging = true;
            string str_where = string.Empty;
            string order = string.Empty;
            string error = string.Empty;
            string str_orderby = string.Empty;
            int pagingstarrtcount = 0;
            int pagingendcount = 0;
            try
            {

                view.db = obj_db;
                view.loggedinuser = obj_user;
                view.load(viewId);

                if (view.ifexists == true)
                {
                    // Paging is on, with start and end counts of 0. order and error are passed by
                    // ref for the view to fill.
                    int_retval = view.getviewdataset(bool_paging, pagingstarrtcount, pagingendcount, ref order, ref ds_view, ref error);
                    // Each row becomes one Attributes entry. The text comes from the column named
                    // by obj_master.text and the value from the column named by obj_master.value,
                    // so the caller must set both to columns in the view. Entries are appended to
                    // dataList without clearing it, so repeated calls add up.
                    if (ds_view != null && ds_view.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < ds_view.Tables[0].Rows.Count; i++)
                        {
                            Attributes attribute1 = new Attributes();
                            attribute1.attribute = Convert.ToString(ds_view.Tables[0].Rows[i][obj_master.text]);
                            attribute1.value = Convert.ToString(ds_view.Tables[0].Rows[i][obj_master.value]);
                            obj_master.dataList.Add(attribute1);
                        }
                        // 0 is forced only when rows exist. A view with no rows returns whatever
                        // getviewdataset returned.
                        int_retval = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
            }

            return int_retval;
        }

        /// <summary>
        ///  This will get the workitem id when we give package id
        /// </summary>
        /// <param name="packageId"></param>
        /// <returns></returns>
        public int GetStartActivityWorkItem(string packageId, out string workitemId, out string workitemStatus)
        {
            int int_retval = -1;
            workitemId = string.Empty;
            DataSet ds = null;
            string str_query = string.Empty;
            workitemStatus = string.Empty;
            try
            {
                // The query joins instance to workitem and keeps the package's rows whose
                // instance_status is '1' and whose activity_id is '1'. The package id goes through
                // escapesql before it is placed inside the quoted literal.
                str_query = "select wf_workitem.workitem_id,wf_workitem.workitem_status from " + obj_db.datadb + "wf_instance " + obj_db.nolock + " inner join " + obj_db.datadb + "wf_workitem " + obj_db.nolock + " on wf_workitem.instance_id=wf_instance.instance_id where package_id='" + escapesql(packageId) + "' and instance_status='1' and wf_workitem.activity_id='1'";
                int_retval = obj_db.GetDataSet(str_query, out ds);
                if (int_retval == 0 && ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // Each row overwrites the outputs, so with several matches only the last row
                    // read is returned. The query has no ORDER BY, so which row that is depends on
                    // the database.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        workitemId = Convert.ToString(ds.Tables[0].Rows[i]["workitem_id"]);
                        workitemStatus = Convert.ToString(ds.Tables[0].Rows[i]["workitem_status"]);

                    }

                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, Convert.ToString(ex.StackTrace));
            }
            // The database call's code is returned even when no row matched. A caller must also
            // check whether workitemId is empty.
            return int_retval;

        }

        /// <summary>
        ///  This will get the workitem status and activity when we give workitem id
        /// </summary>
        /// <returns></returns>
        public int GetWorkItemStatus(string workitemId, out string workitemStatus, out string activityId, out string activityName)
        {
            int int_retval = -1;
            DataSet ds = null;
            string str_query = string.Empty;
            activityId = string.Empty;
            activityName = string.Empty;
            workitemStatus = string.Empty;
            try
            {
                // This looks up one workitem by id and returns its activity id, activity name and
                // status. With no match, the three outputs stay empty while the return value can
                // still be 0.
                str_query = "select wf_workitem.workitem_id,wf_workitem.activity_name,wf_workitem.activity_id, wf_workitem.workitem_status from " + obj_db.datadb + "wf_workitem " + obj_db.nolock + " where workitem_id='" + escapesql(workitemId) + "'";
                int_retval = obj_db.GetDataSet(str_query, out ds);
                if (int_retval == 0 && ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        activityId = Convert.ToString(ds.Tables[0].Rows[i]["activity_id"]);
                        workitemStatus = Convert.ToString(ds.Tables[0].Rows[i]["workitem_status"]);
                        activityName = Convert.ToString(ds.Tables[0].Rows[i]["activity_name"]);
                    }

                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return int_retval;

        }

        /// <summary>
        /// This method will get the users
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetUsers(string id, ref MasterData obj_master)
        {
            int int_retval = -1;
            Collection.Collection obj_collection = new Collection.Collection();
            List<CollectionUsersList> li_users = new List<CollectionUsersList>();
            try
            {
                obj_collection.db = obj_db;
                obj_collection.loggedinuser = loggeduser;
                // A trimmed, case-insensitive "USERLOOKUP" hands off to GetAllUsers and lists
                // every user of the tenant. Any other non-empty value is read as a list of
                // collection ids.
                if (id.Trim().ToUpper() == "USERLOOKUP")
                {
                    int_retval = GetAllUsers(id, ref obj_master);
                }
                else if (id != null && id != "")
                {
                    // Each comma-separated id is looked up on its own, and its users are added as
                    // (lastname, user_kid). For example, "12,15" makes two lookups, and a user in
                    // both collections appears twice.
                    string[] int_array = id.Split(new char[] { ',' });
                    if (int_array != null && int_array.Length != 0)
                    {
                        for (int i = 0; i < int_array.Length; i++)
                        {
                            li_users = obj_collection.GetCollectionUsers(int_array[i]);
                            if (li_users != null && li_users.Count > 0)
                            {
                                foreach (CollectionUsersList list in li_users)
                                {
                                    Attributes attribute1 = new Attributes();
                                    attribute1.attribute = list.user_lastname;
                                    attribute1.value = list.user_kid;
                                    obj_master.dataList.Add(attribute1);

                                }
                                // The return value becomes 0 once any collection yields users. If
                                // only the second of two ids has members, the result is still 0.
                                // If none do, it stays -1.
                                int_retval = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return int_retval;
        }

        /// <summary>
        /// this method will get the all user list
        /// </summary>
        /// <param name="viewId"></param>
        /// <returns></returns>
        public int GetAllUsers(string viewId, ref MasterData obj_master)
        {
            int int_retval = -1;
            DataSet ds_results = null;
            string str_query = string.Empty;
            try
            {
                // The query is limited to the current tenant, leaves out two fixed account names
                // and is sorted by last name. It selects only user_lastname and user_kid, so
                // obj_master.text and obj_master.value must name those columns. Any other name
                // throws, and the method returns -1.
                str_query = "select user_lastname,user_kid from " + obj_db.datadb + "portal_user " + obj_db.nolock + " where tenant_id='" + obj_db.tenantid + "' and user_lastname not in('monitoringadmin','signupuser') order by user_lastname asc";
                int_retval = obj_db.GetDataSet(str_query, out ds_results);
                if (ds_results != null && ds_results.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds_results.Tables[0].Rows.Count; i++)
                    {
                        Attributes attribute1 = new Attributes();
                        attribute1.attribute = Convert.ToString(ds_results.Tables[0].Rows[i][obj_master.text]);
                        attribute1.value = Convert.ToString(ds_results.Tables[0].Rows[i][obj_master.value]);
                        obj_master.dataList.Add(attribute1);
                    }
                    // 0 is forced only when rows exist. An empty result returns the GetDataSet
                    // code.
                    int_retval = 0;
                }

            }

            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
                return int_retval = -1;
            }
            return int_retval;
        }

        /// <summary>
        /// This method will submit the work
        /// </summary>
        /// <param name="workFlow"></param>
        /// <returns></returns>
        public int submitworkflow(WorkflowStructure workFlow)
        {
            string model_xml = "";
            string instanceid = "";
            string defoptions = "";
            string workitemid = "";
            string packageid = "";
            string participantinstanceid = "";
            bool isParallelActivity = false;
            string exceptionReason = "";

            int int_retval = -1;
            try
            {
                // The whole form is turned back into model XML first, because that string is what
                // completeparticipant stores.
                int_retval = WorkflowJsontoXmlConversion(workFlow, out model_xml);
                if (int_retval != 0)
                {
                    errorlogger.logmessage("JsontoXmlConversion: " + int_retval);
                    return int_retval;
                }
                #region getting wfelements values
                WfElements wf = new WfElements();
                wf = workFlow.wfelements;
                // The required fields are checked in a fixed order, and the first gap is returned:
                // definitionid 901104, workitemid 601007, packageid 601006, participantinstanceid
                // 901500, selectedtransitionid 901401.
                if (wf.definitionid == null || wf.definitionid == string.Empty)
                {
                    int_retval = 901104;
                    errorlogger.logmessage("submitworkflow: " +int_retval);
                    return int_retval;

                }

                if (wf.workitemid == null || wf.workitemid == string.Empty)
                {
                    int_retval = 601007;
                    errorlogger.logmessage("submitworkflow: " + int_retval);
                    return int_retval;

                }
                else
                {
                    workitemid = wf.workitemid;

                }

                if (wf.packageid == null || wf.packageid == string.Empty)
                {
                    int_retval = 601006;
                    errorlogger.logmessage("submitworkflow: " + int_retval);
                    return int_retval;

                }
                else
                {
                    packageid = wf.packageid;

                }
                if (wf.participantinstanceid == null || wf.participantinstanceid == string.Empty)
                {
                    int_retval = 901500;
                    errorlogger.logmessage("submitworkflow: " +int_retval);
                    return int_retval;
                }
                else
                {
                    participantinstanceid = wf.participantinstanceid;

                }
                if (wf.selectedtransitionid == null || wf.selectedtransitionid == string.Empty)
                {
                    int_retval = 901401;
                    errorlogger.logmessage("submitworkflow: " + int_retval);
                    return int_retval;
                }
                else
                {
                    // The all-zero transition id is sent to the engine as instance id "0". Any
                    // other value goes through unchanged as the transition instance to follow.
                    if (wf.selectedtransitionid == "000000000000000000000000000000")
                    {
                        instanceid = "0";

                    }
                    else
                    {
                        instanceid = wf.selectedtransitionid;

                    }
                }
                #endregion
                int_retval = 0;
                #region checking parallel properties
                Fendetec.Workflow.package wfApi = new Workflow.package();
                wfApi.db = obj_db;
                wfApi.loggedinuser = obj_user;
                // The package must load before the participant check. A failed load skips all
                // later steps, and its code is returned after Dispose.
                int_retval = wfApi.load(packageid);

                if (int_retval == 0)
                {

                    int activeUserCount = 0;
                    // This count is compared with activeParticipantList, which
                    // DataXmltoJsonConversion stored when the structure was built. For example, if
                    // three participants were active at load time and only two are now, the submit
                    // stops with 904009 and nothing is completed.
                    int_retval = GetActiveParticipantList(packageid, out activeUserCount);
                    if (int_retval == 0)
                    {
                        if (activeUserCount == wf.activeParticipantList)
                        {
                            // The read-only element check runs only for definition version 4 when
                            // the server config node workflowdbparameter is "1". In that case,
                            // model_xml is rewritten against the package's stored dataxml before
                            // it is submitted.
                            if (wfApi.defversionno == 4 && obj_db.serverconfig.getnodevalue("workflowdbparameter") == "1")
                            {
                                DataSet readonlyds = null;
                                wfApi.getdbreadonly(workitemid, ref readonlyds);
                                checkdbparameter(readonlyds, model_xml, wfApi.dataxml, out model_xml);
                                if (readonlyds != null)
                                {
                                    readonlyds.Clear();
                                    readonlyds.Dispose();
                                }
                                readonlyds = null;
                            }
                            #endregion
                            // The value still holds the successful participant-count code here, so
                            // this test always passes when this line is reached.
                            if (int_retval == 0)
                            {
                                // The engine decides whether the current user may act on the
                                // workitem, and it reports this through isParallelActivity. Only a
                                // true result goes on to completeparticipant. A false result gives
                                // 904008 and nothing is submitted.
                                int_retval = wfApi.isusercurrent(workitemid, obj_user.user_kid, ref isParallelActivity, ref exceptionReason);

                                if (int_retval == 0)
                                {
                                    if (isParallelActivity == true)
                                    {
                                        int_retval = wfApi.completeparticipant(packageid, participantinstanceid, workitemid, instanceid, model_xml, obj_user.user_kid);
                                        if (int_retval != 0)
                                        {
                                            errorlogger.logmessage("completeparticipant :" + int_retval);
                                            return int_retval;

                                        }
                                        else
                                        {
                                            // Checklist commit status is updated only for a real
                                            // transition, not for the all-zero id. Its result does
                                            // not change the returned code.
                                            if (wf.selectedtransitionid != "000000000000000000000000000000")
                                            {
                                                Checklist.checklistapi api = new Checklist.checklistapi();
                                                api.db = db;
                                                api.loggeduser = loggeduser;
                                                api.UpdateCommitStatus(wf);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        int_retval = 904008;
                                    }
                                }
                                else if (int_retval != 0)
                                {
                                    errorlogger.logmessage("isusercurrent :" + int_retval);
                                    return int_retval;

                                }
                            }
                        }
                        else
                        {
                            int_retval = 904009;
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("error in parallel check query :" + int_retval);
                    }
                }
                wfApi.Dispose();
                wfApi = null;
            }
            catch (Exception ex)
            {
                errorlogger.logmessage("completeparticipant :" + int_retval);
                errorlogger.logerror(ex);

            }
            return int_retval;
        }
     
        #region check usercredentials based on form submitting
        /// <summary>
        /// this method will authenicate the user credentials
        /// </summary>
        /// <param name="userDetails"></param>
        /// <returns></returns>
        public response<WfSecurity> CheckUserBeforeSubmit(WfSecurity userDetails)
        {
            response<WfSecurity> obj_response = new response<WfSecurity>();
            WfElements wFElements = new WfElements();
            Fendetec.Security.LoginProvider login = new LoginProvider();
            int int_retval = -1;
            string userKid = string.Empty;
            string username = string.Empty;
            string userconfig = string.Empty;
            string company = string.Empty;
            string DefinitionId = string.Empty;
            string packageId = string.Empty;
            string workitemId = string.Empty;
            string participantId = string.Empty;
            string reason = string.Empty;
            string userstatus = "";
            int iRetVal = 1;
            int int_issuccess = 1;
            int int_userstatus = 0;
            try
            {
                company = obj_db.companyid;
                wFElements = userDetails.packageDetails;
                // The password is checked against the login id of the user already logged in, not
                // a name from the request. This confirms that the same person is present at submit
                // time.
                username = Convert.ToString(obj_user.user_fendetec_id);
                var password = (string)userDetails.password;
                var comment = (string)userDetails.comment;
                var str_reason = (string)userDetails.reason;

                DefinitionId = wFElements.definitionid;
                packageId = wFElements.packageid;
                workitemId = wFElements.workitemid;
                participantId = wFElements.participantinstanceid;

                login.companyid = company;
                userconfig = obj_db.serverconfig.getauthenticationtype;
                // The response wraps the caller's own WfSecurity object, so the isValid flags set
                // below are also visible on userDetails.
                obj_response.data = userDetails;
                int_retval = login.CheckuserbyName(username, password, userconfig, company, "", obj_db, ref userKid, ref userstatus, ref int_userstatus);
                if (int_retval == 0)
                {
                    // The stored flag is 0 for a correct password and 1 for a wrong one. That is
                    // why checkELoginAttempt counts issuccess='1' rows as failed attempts.
                    int_issuccess = 0;
                    obj_response.data.isValid = true;
                    obj_response.requeststatus = Fendetec.Artwork.status.success;
                }
                else
                {
                    obj_response.data.isValid = false;
                    obj_response.requeststatus = Fendetec.Artwork.status.error;
                }
                // Every attempt is saved before the lock check, so the failure just made is
                // already counted when the recent failures are tallied. If the insert fails, the
                // response gets errorcode 1 and is returned at once.
                if (saveELoginAttempt(username, obj_user.user_kid, int_issuccess, comment, DefinitionId, packageId, workitemId, participantId, str_reason, ref obj_db) != 0)
                {
                    obj_response.data.isValid = false;
                    obj_response.requeststatus = Fendetec.Artwork.status.error;
                    obj_response.errorcode = 1;
                    return obj_response;
                }
                if (int_retval == 21)
                {
                    // checkELoginAttempt's return value is not used here. Only its out status
                    // matters. That status starts at 21 and becomes 49 only after a successful
                    // lockuser, so any query or lock failure inside it ends up in the "Invalid
                    // Password" branch. For example, with a policy limit of 3, a third failure
                    // within five minutes locks the user.
                    checkELoginAttempt(username, obj_user.user_kid, DefinitionId, packageId, workitemId, participantId, ref obj_db, out iRetVal);
                    if (iRetVal == 49)
                    {
                        Login obj_login = new Login();
                        obj_login.obj_db = obj_db;
                        obj_response.data.isValid = false;
                        obj_response.errorcode = iRetVal;
                        obj_response.requeststatus = Fendetec.Artwork.status.error;
                    }
                    else if (iRetVal == 21)
                    {
                        obj_response.errorcode = iRetVal;
                        obj_response.data.isValid = false;
                        obj_response.requeststatus = Fendetec.Artwork.status.error;
                        obj_response.errormessage = "Invalid Password";
                    }

                }
                else if (int_retval == 49)
                {
                    Login obj_login = new Login();
                    obj_login.obj_db = obj_db;
                    obj_response.data.isValid = false;
                    obj_response.errorcode = int_retval;
                    obj_response.errormessage = "User Locked";

                }

            }
            catch (Exception ex)
            {
                obj_response.data.isValid = false;
                obj_response.requeststatus = Fendetec.Artwork.status.error;
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return obj_response;
        }


        #endregion

        public int CheckUserIsValid(string userName, string Password)
        {
            int int_retVal = -1;

            try
            {


            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return int_retVal;
        }

        /// <summary>
        /// This method will check KApi inputs null or empty
        /// </summary>
        /// <param name="str_data"></param>
        /// <param name="bool_isempty"></param>
        /// <returns></returns>
        public int checkinput(string str_data, bool bool_isempty)
        {

            // The two checks are independent. With bool_isempty true, null or whitespace fails.
            // Any non-empty value must then match letters and digits only. Examples: "abc123"
            // gives 0; "   " fails even with bool_isempty false, because of the regex; null with
            // false gives 0.
            int int_retval = 0;
            if (bool_isempty)
            {
                if (str_data == null || str_data.Trim() == "") { int_retval = -1; }
            }

            if(str_data != "" && str_data != null)
            {
                if (!Regex.IsMatch(str_data,"^[a-zA-Z0-9]+$"))
                {  
                    int_retval = -1;
                }
            
            }
            return int_retval;
        }

        /// <summary>
        /// This will authenticate the work flow Ok
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public response<WfAuthentication> WorkflowAuthentication(string str_packageid)
        {
            response<WfAuthentication> obj_response = new response<WfAuthentication>();
            
            WfAuthentication wfAuthentications = new WfAuthentication();
            Repository photoShare = new Repository();
            string str_timezone = "";
            try
            {
                DateTimeFormatInfo mydtfi = new DateTimeFormatInfo();
                mydtfi.LongDatePattern = "dd-MMM-yyyy HH:mm tt";
                mydtfi.ShortDatePattern = "dd-MMM-yyyy";
                DataSet ds_authentication = null;
                // Each attempt date is shifted by this offset before it is formatted, so times
                // show in the user's zone. str_timezone is only the label printed next to them.
                TimeSpan timezoneOffset = loggeduser.gettimezone();

                if (loggeduser.geo_display != "" && loggeduser.geo_display != null)
                {
                    // The label is built by removing "(", inserting a space at index 3 and
                    // removing ")". For example, "(UTC+05:30)" becomes "UTC+05:30)", then "UTC
                    // +05:30)", then "UTC +05:30".
                    str_timezone = loggeduser.geo_display.ToString();
                    str_timezone = str_timezone.Replace("(", "");
                    str_timezone = str_timezone.Insert(3, " ");
                    str_timezone = str_timezone.Replace(")", "");

                    if (str_timezone == "UTC")
                        str_timezone = "UTC 00:00";
                }

                // The query joins the attempts with the reviewer's user row and the workitem's
                // activity name for one package, oldest first. The package id goes through
                // escapesql.
                string str_attemptsQuery = "select portal_user.user_lastname as reviewedBy,artwork_elogin_attempts.comment as comment,artwork_elogin_attempts.attempt_date as attempt_date,wf_workitem.activity_name as activityName,artwork_elogin_attempts.reason as reason,artwork_elogin_attempts.issuccess as issuccess from " +obj_db.datadb +" artwork_elogin_attempts "+obj_db.nolock +" join " + obj_db.datadb +" portal_user "+obj_db.nolock+" on portal_user.user_kid=artwork_elogin_attempts.user_kid join "+ obj_db.datadb +" wf_workitem "+obj_db.nolock+" on wf_workitem.workitem_id = artwork_elogin_attempts.workitem_id where artwork_elogin_attempts.package_id='"+escapesql(str_packageid)+"' order by artwork_elogin_attempts.attempt_date";

                // Only a -1 from GetDataSet skips the rows. Any other code goes on to the null and
                // row checks.
                if (obj_db.GetDataSet(str_attemptsQuery, out ds_authentication) != -1)
                {
                    if (ds_authentication != null)
                    {
                        if (ds_authentication.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < ds_authentication.Tables[0].Rows.Count; i++)
                            {
                                WfAuthentication.WorkflowAuthenticationDetails authenticationDetails = new WfAuthentication.WorkflowAuthenticationDetails();
                                // The stored date is read through its string form with
                                // Convert.ToDateTime, which uses the current culture.
                                DateTime attemptTime = Convert.ToDateTime(ds_authentication.Tables[0].Rows[i]["attempt_date"].ToString());
                                attemptTime = attemptTime.Add(timezoneOffset);
                                string str_date = attemptTime.ToString("dd-MMM-yyyy");
                                authenticationDetails.attemptDate = str_date;
                                // Time and zone are joined into one string. For example, 14:05
                                // with the label above gives "14:05, UTC +05:30".
                                authenticationDetails.attemptTime = String.Format("{0:HH:mm}", attemptTime) + ", " + str_timezone;
                                authenticationDetails.Comment = Convert.ToString(ds_authentication.Tables[0].Rows[i]["comment"]);
                                authenticationDetails.reviewedBy = Convert.ToString(ds_authentication.Tables[0].Rows[i]["reviewedBy"]);
                                authenticationDetails.activityName = Convert.ToString(ds_authentication.Tables[0].Rows[i]["activityName"]);
                                authenticationDetails.reason = Convert.ToString(ds_authentication.Tables[0].Rows[i]["reason"]);
                                // This is the raw stored flag, where "0" is a correct password and
                                // "1" a wrong one, as written by CheckUserBeforeSubmit.
                                authenticationDetails.isSuccess = Convert.ToString(ds_authentication.Tables[0].Rows[i]["issuccess"]);
                                wfAuthentications.WfAuthenticationDetails.Add(authenticationDetails);
                            }
                            // IsSuccess is true only when history rows exist. An empty history
                            // still gives a success request status, with IsSuccess false and an
                            // empty detail list.
                            wfAuthentications.IsSuccess = true;
                        }
                        ds_authentication.Clear();
                        ds_authentication.Dispose();
                    }
                    ds_authentication = null;
                }
                obj_response.data = wfAuthentications;
                obj_response.requeststatus = Fendetec.Artwork.status.success;
            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
                obj_response.errormessage = ex.Message;
                obj_response.requeststatus = Fendetec.Artwork.status.error;
                return obj_response;
            }
            return obj_response;
        }

        #region usermethods

        /// <summary>
        /// This method will escape the single quotes of a value used in a query
        /// </summary>
        /// <param name="str_value"></param>
        /// <returns></returns>
        private static string escapesql(string str_value)
        {
            // Null becomes an empty string, so the quoted literal it goes into stays well formed.
            if (str_value == null)
            {
                return "";
            }
            // Each single quote is doubled so the value stays inside a SQL string literal. For
            // example, O'Neil becomes O''Neil.
            return str_value.Replace("'", "''");
        }

        /// <summary>
        /// This method will get object name and xml
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="objectType"></param>
        /// <param name="objectName"></param>
        /// <param name="objectXml"></param>
        /// <returns></returns>
        private string getobjectname(string str_objectid, string str_objecttype, out string str_objectname, out string str_objectxml)
        {
            str_objectname = "";
            str_objectxml = "";
            try
            {
                // Only object type "2002" is looked up, as a stored file whose title becomes the
                // name. For any other type, the name is empty, and str_objectxml stays empty for
                // every type.
                if (str_objecttype == "2002")
                {
                    Fendetec.DMS.SqlStorage.sqlfile obj_file = null;
                    Fendetec.DMS.SqlStorage.sqlbox obj_sqlbox = new Fendetec.DMS.SqlStorage.sqlbox();
                    obj_sqlbox.db = obj_db;
                    obj_sqlbox.loggedinuser = obj_user;
                    obj_file = obj_sqlbox.getfile(str_objectid);
                    if (obj_file != null)
                    {
                        str_objectname = obj_file.title;
                        obj_file.Dispose();
                    }
                    obj_file = null;
                    obj_sqlbox.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return str_objectname;
        }

        /// <summary>
        /// This creates a checkdb parameter object and invokes setreadonly method
        /// </summary>
        /// <param name="dbreadonly"></param>
        /// <param name="formxml"></param>
        /// <param name="oldxml"></param>
        /// <param name="updatedxml"></param>
        private void checkdbparameter(DataSet obj_dbreadonly, string str_formxml, string str_oldxml, out string str_updatedxml)
        {
            // The output starts as the incoming form XML. If setreadonly throws, the caller gets
            // the unchanged XML and not an empty string.
            str_updatedxml = str_formxml;
            try
            {
                Fendetec.Workflow.checkdbparemeter obj_checkdbparaemeter = new Fendetec.Workflow.checkdbparemeter();
                obj_checkdbparaemeter.db = obj_db;
                obj_checkdbparaemeter.loggedinuser = obj_user;
                obj_checkdbparaemeter.setreadonly(obj_dbreadonly, str_formxml, str_oldxml, ref str_updatedxml);
                obj_checkdbparaemeter.Dispose();
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
        }

        /// <summary>
        /// This method will get f model xml
        /// </summary>
        /// <param name="str_modelxml"></param>
        /// <param name="str_formlxml"></param>
        /// <returns></returns>
        private int wf_def_getformxml(string str_modelxml, out string str_formlxml)
        {

            int int_retval = -1;

            str_formlxml = "";
            try
            {
                str_formlxml = "";
                XmlDocument xmldoc = new XmlDocument();
                // Null or empty input gives an empty result with return code 0. Malformed XML
                // throws in LoadXml and returns -1.
                if (str_modelxml != "" && str_modelxml != null)
                {
                    xmldoc.LoadXml(str_modelxml);
                    if (xmldoc.HasChildNodes)
                    {
                        XmlNodeList nodelist = xmldoc.SelectNodes("/model/instance[@id='workflow']");
                        // The workflow instance is removed only when exactly one matches. For
                        // example, a model with instances "form1" and "workflow" keeps only
                        // "form1". With two "workflow" instances, both stay.
                        if (nodelist.Count == 1)
                        {
                            nodelist.Item(0).ParentNode.RemoveChild(nodelist.Item(0));
                        }
                        nodelist = null;
                    }
                    str_formlxml = xmldoc.InnerXml;
                }
                xmldoc = null;
                int_retval = 0;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                int_retval = -1;

            }
            return int_retval;

        }

        /// <summary>
        /// This method will get the object name and xml
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="objectType"></param>
        /// <param name="metadataXml"></param>
        /// <param name="objectname"></param>
        /// <returns></returns>
        private int getbaseobjectname(string str_objectid, string str_objecttype, out string str_metadataxml, out string str_objectname)
        {
            int int_retval = -1;
            str_objectname = "";
            str_metadataxml = "";
            try
            {
                // Only type "2002" reads the stored file. Its title goes to the name output and
                // its objectxml to the metadata output. Any other type returns 0 with both outputs
                // empty.
                if (str_objecttype == "2002")
                {
                    Fendetec.DMS.SqlStorage.sqlfile obj_file = null;
                    Fendetec.DMS.SqlStorage.sqlbox obj_sqlbox = new Fendetec.DMS.SqlStorage.sqlbox();
                    obj_sqlbox.db = obj_db;
                    obj_sqlbox.loggedinuser = obj_user;
                    obj_file = obj_sqlbox.getfile(str_objectid);
                    if (obj_file != null)
                    {
                        str_objectname = obj_file.title;
                        str_metadataxml = obj_file.objectxml;
                        obj_file.Dispose();
                    }
                    obj_file = null;
                    obj_sqlbox.Dispose();
                }
                int_retval = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                int_retval = -1;
            }
            return int_retval;
        }



        /// <summary>
        /// this method will get the dataset with form wrt to definitionID
        /// </summary>
        /// <param name="definitionId"></param>
        /// <param name="formDetails"></param>
        /// <returns></returns>
        private int GetBaseXmlbyDefinitionId(string str_objectid, string str_objecttype, out DataSet obj_formsds, out string str_startactivityxml)
        {
            int int_retval = -1;
            str_startactivityxml = "";
            obj_formsds = null;
            try
            {
                DataSet obj_disabledelements = null;
                string str_modelxml = "";
                string str_relatedmodulexml = "";
                string str_metadataxml = "";
                Fendetec.Workflow.definition objApi = new Fendetec.Workflow.definition();
                objApi.db = obj_db;
                objApi.loggedinuser = obj_user;
                // The definition is loaded so that the activity queries below can read its forms
                // and its disabled elements for activity "1".
                int_retval = objApi.load(str_objectid);
                Fendetec.Global.pageconfig obj_pageconfig;
                obj_pageconfig = objApi.getpageconfig;
                // The forms dataset for activity "1" is handed back to the caller, which reads its
                // form_name and form_version_id columns.
                objApi.getactivityforms("1", ref obj_formsds);
                objApi.getdisabledelement("1", ref obj_disabledelements);
                if (str_objectid != "" && str_objectid != null && str_objecttype != "9")
                {
                    int_retval = getbaseobjectname(str_objectid, str_objecttype, out str_metadataxml, out str_relatedmodulexml);
                    if (int_retval != -1)
                    {
                        errorlogger.logmessage("GetBaseXmlbyDefinitionId: getbaseobjectname" + int_retval);
                        return int_retval;
                    }
                    objApi.defaultxml = str_metadataxml;
                    objApi.relatedmodulexml(str_relatedmodulexml, str_objectid, ref str_modelxml);
                }
                else
                {
                    // Type "9", or an empty id, takes the definition's own start-activity XML.
                    // Other types build the XML from a related object's metadata.
                    objApi.startactivityxml(ref str_modelxml);
                }


                // The definition-level workflow instance is removed, so only form instances reach
                // the conversion.
                int_retval = wf_def_getformxml(str_modelxml, out str_startactivityxml);
                if (int_retval != 0)
                {
                    errorlogger.logmessage("GetBaseXmlbyDefinitionId: wf_def_getformxml" + int_retval);
                    return int_retval;
                }
                // An error message left on the db handle is logged but does not change the result,
                // which is set to 0 next.
                string str_error = obj_db.error.message;
                if (str_error != "" && str_error != null)
                {
                    errorlogger.logmessage(str_error);
                }
                int_retval = 0;
                if (obj_disabledelements != null)
                {
                    obj_disabledelements.Dispose();
                }
                obj_disabledelements = null;
                if (obj_pageconfig != null)
                {
                    obj_pageconfig.Dispose();
                }
                obj_pageconfig = null;
                objApi.Dispose();
                objApi = null;


            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                int_retval = -1;

            }
            return int_retval;

        }


        /// <summary>
        /// this method will get the dataset with form wrt to definitionID
        /// </summary>
        /// <param name="definitionId"></param>
        /// <param name="formDetails"></param>
        /// <returns></returns>
        private int GetDataSetbyDefinitionId(string definitionId, out DataSet formDetails)
        {
            formDetails = null;
            int int_retval = -1;


            try
            {
                string form_select = "select form_version.version_id as formVersionId,wf_definition_form.process_id as definitionId,form_version.form_model as modelXml from " + obj_db.datadb + " form_version " + obj_db.nolock + " join " + obj_db.datadb + " wf_definition_form " + obj_db.nolock + " on form_version.version_id =wf_definition_form.form_version_id where process_id='" + definitionId + "'";
                int_retval = obj_db.GetDataSet(form_select, out formDetails);

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage("GetDataSetbyDefinitionId: " + int_retval);

            }

            return int_retval;
        }


        /// <summary>
        /// THis method will get form dataset with respect to workitemId
        /// </summary>
        /// <param name="workitemId"></param>
        /// <param name="formDetails"></param>
        /// <returns></returns>
        private int GetDataSetbyWorkitemId(string workitemId, bool isCurrentWorkitem, out DataSet formDetails)
        {
            formDetails = null;
            int int_retval = -1;


            try
            {
                // Five tables are joined, giving one row per form data master and participant on
                // the workitem. The aliases (packageId, workitemId, participantinstanceid,
                // participantStatus, modelXml and others) are the column names
                // DataXmltoJsonConversion reads.
                string form_select = "select wf_instance.process_id as definitionId,wf_formdatalink.form_version_id as formVersionId,wf_instance.package_id as packageId,wf_workitem.workitem_id as workitemId,form_data_master.form_data_id as formDataVersionId,form_data_master.model_xml as modelXml,wf_participant.participant_instance_id as participantinstanceid,wf_participant.participant_status as participantStatus from " + obj_db.datadb + " wf_instance " + obj_db.nolock + " join " + obj_db.datadb + " wf_workitem " + obj_db.nolock + " on wf_instance.instance_id=wf_workitem.instance_id join " + obj_db.datadb + " wf_formdatalink" + obj_db.nolock + " on wf_instance.package_id =wf_formdatalink.item_id join " + obj_db.datadb + " form_data_master" + obj_db.nolock + " on wf_formdatalink.master_id=form_data_master.master_id join " + obj_db.datadb + " wf_participant" + obj_db.nolock + " on wf_workitem.workitem_id=wf_participant.workitem_id where wf_workitem.workitem_id='" + workitemId + "' ";

                if (isCurrentWorkitem)
                {
                    // With this filter, only rows for the current user as participant are
                    // returned. DataJson calls this first and drops the filter when nothing comes
                    // back.
                    form_select = form_select + " and participant_name='" + obj_user.user_kid + "'";
                }
                int_retval = obj_db.GetDataSet(form_select, out formDetails);

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage("GetDataSetbyWorkitemId: " + int_retval);

            }
            return int_retval;
        }

        /// <summary>
        /// This method will get the form dataset with respect to packageId
        /// </summary>
        /// <param name="packageId"></param>
        /// <param name="setallworkflowdatajson"></param>
        /// <returns></returns>
        private int GetDataSetbyPackageId(string packageId, out DataSet formDetails)
        {
            formDetails = null;
            int int_retval = -1;


            try
            {
                // Only the package's form data is joined, with no workitem or participant columns,
                // as AllWorkFlow mode needs.
                string form_select = "select wf_instance.process_id as definitionId,wf_formdatalink.form_version_id as formVersionId,wf_instance.package_id as packageId,form_data_master.form_data_id as formDataVersionId,form_data_master.model_xml as modelXml from " + obj_db.datadb + " wf_instance " + obj_db.nolock + " join " + obj_db.datadb + " wf_formdatalink" + obj_db.nolock + " on wf_instance.package_id =wf_formdatalink.item_id join " + obj_db.datadb + " form_data_master" + obj_db.nolock + " on wf_formdatalink.master_id=form_data_master.master_id where wf_instance.package_id='" + packageId + "'";
                int_retval = obj_db.GetDataSet(form_select, out formDetails);

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage("GetDataSetbyPackageId: " + int_retval);

            }
            return int_retval;
        }

        /// <summary>
        /// This method will get the transition from workitid
        /// </summary>
        /// <param name="workitemId"></param>
        /// <param name="processtransitionId"></param>
        /// <returns></returns>
        public int GetTransitions(string workitemId, out List<TransitionAction> transitionList)
        {
            transitionList = new List<TransitionAction>();
            int int_retval = -1;
            DataSet form_Details = null;
            try
            {
                // An invalid workitem id gives 601007 before any query runs.
                int_retval = checkinput(workitemId, true);

                if (int_retval != 0)
                {
                    int_retval = 601007;
                    errorlogger.logmessage("GetTransitions: workitem id missing" + int_retval);
                    return int_retval;
                }

                // The query joins each transition leaving this workitem to its target workitem and
                // sorts by display name. That order becomes the order of the transitions list.
                string form_select = "select wf_transition.transition_instance_id as 'ButtonId',wf_transition.display_name as 'BtnLabel',transit_url as 'BtnURL',wf_transition.confirm_message as 'BtnMsg', wf_workitem.activity_name,wf_transition.transition_name as actionName from " + obj_db.datadb + "  wf_transition " + obj_db.nolock + " inner join " + obj_db.datadb + " wf_workitem " + obj_db.nolock + " on wf_transition.from_workitem_id='" + workitemId + "' and wf_transition.to_workitem_id=wf_workitem.workitem_id order by display_name";
                int_retval = obj_db.GetDataSet(form_select, out form_Details);
                if (int_retval == 0)
                {
                    if (form_Details != null)
                    {
                        if (form_Details.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < form_Details.Tables[0].Rows.Count; i++)
                            {
                                TransitionAction transitions = new TransitionAction();
                                // The button label becomes the action name, and the transition
                                // instance id becomes the id. submitworkflow later receives that
                                // id back as selectedtransitionid.
                                transitions.actionname = form_Details.Tables[0].Rows[i]["BtnLabel"].ToString();
                                transitions.transitionid = form_Details.Tables[0].Rows[i]["ButtonId"].ToString();
                                transitionList.Add(transitions);
                            }
                            form_Details.Dispose();
                            form_Details = null;

                        }
                        else
                        {
                            // A workitem with no outgoing transitions returns 903909.
                            // DataXmltoJsonConversion treats that as a failure for an active
                            // participant.
                            int_retval = 903909;
                            errorlogger.logmessage("GetTransitions: Form Details Dataset has no rows");
                        }

                    }
                    else
                    {
                        int_retval = 172508;
                        errorlogger.logmessage("GetTransitions: Form Details Dataset is empty");
                    }
                }


            }

            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage("GetTransitions: " + int_retval);
            }
            return int_retval;

        }

        /// <summary>
        /// This method will convert the dataset to Json structure in a fresh scenario
        /// </summary>
        /// <returns></returns>
        private int BaseXmltoJsonConversion(DataSet formDetails, string definitionId, DataProcess processType, string formXml, out WorkflowStructure workflowStructure)
        {
            workflowStructure = new WorkflowStructure();
            int int_retval = -1;
            TenantConfig tenantconfig = new TenantConfig();
            try
            {
                WfElements wfelements = new WfElements();
                XmlDocument xmlDoc = new XmlDocument();
                JsonXmlConversion jsonXmlObj = new JsonXmlConversion();
                // The tenant configuration supplies the cfrFlag and utcFlag copied into wfelements
                // below.
                tenantconfig.LoadTenantConfiguration(this.db);
                // storing kvp for form name and form version id
                List<KeyValuePair<string, string>> kValuePair = new List<KeyValuePair<string, string>>();

                wfelements.currentParticipant = new Users();
                #region get Definition Details
                // geting workflow element values
                wfelements.definitionid = definitionId;
                // A new form has no package or workitem yet, so only the definition id and the
                // current user's details go into wfelements.
                wfelements.currentParticipant.id = loggeduser.user_kid;
                wfelements.currentParticipant.name = loggeduser.lastname;
                wfelements.currentUserLoginId = loggeduser.user_fendetec_id;
                wfelements.cfrFlag = tenantconfig.cfrFlag;
                wfelements.utcflag = tenantconfig.utcFlag;

                #endregion

                #region key value pair for form version and form name

                // storing key values for form name and form version 
                if (formDetails != null && formDetails.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < formDetails.Tables[0].Rows.Count; i++)
                    {
                        // The rows come from getactivityforms and must have form_name and
                        // form_version_id columns. Rows with an empty version id are skipped.
                        if (formDetails.Tables[0].Rows[i]["form_version_id"] != null && formDetails.Tables[0].Rows[i]["form_version_id"].ToString() != string.Empty)
                        {
                            string formName = formDetails.Tables[0].Rows[i]["form_name"].ToString();
                            string formVersionId = formDetails.Tables[0].Rows[i]["form_version_id"].ToString();
                            KeyValuePair<string, string> formVersionKvp = new KeyValuePair<string, string>(formName, formVersionId);
                            kValuePair.Add(formVersionKvp);
                        }
                    }
                }

                #endregion

                System.Collections.Generic.List<Fieldset> instanceList = new System.Collections.Generic.List<Fieldset>();

                // Only null is guarded here. An empty string, which wf_def_getformxml returns for
                // empty input, throws in LoadXml and makes the method return -1.
                if (formXml != null)
                {

                    //reading form base xml
                    xmlDoc.LoadXml(formXml);
                    // Each child of the model element becomes one Fieldset, in document order.
                    XmlNodeList xmlNode = xmlDoc.SelectSingleNode("//model").ChildNodes;
                    if (xmlNode != null)
                    {
                        foreach (XmlNode node in xmlNode)
                        {
                            Fieldset instance = new Fieldset();
                            string formId = string.Empty;
                            if (node != null)
                            {
                                XmlAttributeCollection attributeCollection = node.Attributes;
                                if (attributeCollection != null)
                                {
                                    foreach (XmlAttribute attribute in attributeCollection)
                                    {
                                        if (attribute.Name == "id")
                                        {
                                            // The node's id attribute is matched against form
                                            // names, and the last matching pair sets formId. For
                                            // example, a node with id "Form A" and a pair ("Form
                                            // A", "77") gets formId "77". A node with no match
                                            // gets an empty formId.
                                            foreach (KeyValuePair<string, string> innerKvp in kValuePair)
                                            {
                                                if (attribute.Value == innerKvp.Key)
                                                {
                                                    formId = innerKvp.Value;
                                                }
                                            }
                                        }
                                    }
                                }
                                jsonXmlObj.db = this.obj_db;
                                jsonXmlObj.loggedinuser = this.obj_user;
                                // An empty form data id is passed because a new form has no saved
                                // data yet.
                                jsonXmlObj.XmltoJsonConversion(node, formId, "", out instance);
                                instanceList.Add(instance);
                            }
                        }
                    }
                }
                jsonXmlObj.Dispose();
                jsonXmlObj = null;

                workflowStructure.wfelements = wfelements;
                workflowStructure.instance = instanceList;
                int_retval = 0;
                wfelements = null;
                xmlDoc = null;
                kValuePair = null;
                instanceList = null;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage("DataXmltoJsonConversion: " + int_retval);
            }
            return int_retval;
        }

        /// <summary>
        /// this method will convert the dataset to Json structure when we need normal data(not first time load)
        /// </summary>
        /// <param name="formDetails"></param>
        /// <param name="processType"></param>
        /// <returns></returns>
        private int DataXmltoJsonConversion(DataSet formDetails, DataProcess processType, out WorkflowStructure workflowStructure)
        {
            workflowStructure = new WorkflowStructure();
            TenantConfig tenantconfig = new TenantConfig();
            int int_retval = -1;
            try
            {
                System.Collections.Generic.List<Fieldset> instanceList = new System.Collections.Generic.List<Fieldset>();
                JsonXmlConversion jsonXmlObj = new JsonXmlConversion();
                WfElements wfelements = new WfElements();
                wfelements.currentParticipant = new Users();
                List<string> modelXmlList = new List<string>();
                List<string> formVersionList = new List<string>();
                List<string> formDataIdList = new List<string>();
                XmlDocument xmlDoc = new XmlDocument();

                if (formDetails != null && formDetails.Tables[0].Rows.Count > 0)
                {
                    #region get Workitem Details
                    // Existing mode reads package, workitem and participant ids from row 0 only.
                    // It assumes every row belongs to the same workitem.
                    if(processType == DataProcess.Existing)
                    { 
                    // geting workflow element values
                    if (formDetails.Tables[0].Rows[0]["packageId"] != null && formDetails.Tables[0].Rows[0]["packageId"].ToString() != string.Empty)
                    {
                        wfelements.packageid = formDetails.Tables[0].Rows[0]["packageId"].ToString();

                    }
                    else
                    {
                        int_retval = 601006;
                        errorlogger.logmessage("DataXmltoJsonConversion: Error in getting packageId" + int_retval);

                    }

                    if (formDetails.Tables[0].Rows[0]["workitemId"] != null && formDetails.Tables[0].Rows[0]["workitemId"].ToString() != string.Empty)
                    {
                        wfelements.workitemid = formDetails.Tables[0].Rows[0]["workitemId"].ToString();

                    }
                    else
                    {
                        int_retval = 904001;
                        errorlogger.logmessage("DataXmltoJsonConversion: Error in getting workitemid" + int_retval);

                    }

                    if (formDetails.Tables[0].Rows[0]["participantinstanceid"] != null && formDetails.Tables[0].Rows[0]["participantinstanceid"].ToString() != string.Empty)
                    {
                        wfelements.participantinstanceid = formDetails.Tables[0].Rows[0]["participantinstanceid"].ToString();
                    }
                    else
                    {
                        int_retval = 904002;
                        errorlogger.logmessage("DataXmltoJsonConversion: Error in getting participantinstanceid" + int_retval);

                    }
                    // Transitions are loaded only when the participant status in row 0 is "1". If
                    // that lookup fails, including the no-transitions code 903909, conversion
                    // stops with that code.
                    if (formDetails.Tables[0].Rows[0]["participantStatus"] != null && formDetails.Tables[0].Rows[0]["participantStatus"].ToString() != string.Empty && formDetails.Tables[0].Rows[0]["participantStatus"].ToString() == "1")
                    {
                        int_retval = GetTransitions(wfelements.workitemid, out wfelements.transitions);

                        if (int_retval != 0)
                        {
                            errorlogger.logmessage("DataXmltoJsonConversion: Error in getting transition id" + int_retval);
                            return int_retval;
                        }

                    }

                    #endregion
                    // getting form version id for form rendering
                    for (int j = 0; j < formDetails.Tables[0].Rows.Count; j++)
                    {
                        // One data id is collected per row that has one. Later it is paired by
                        // index with the row's model XML and form version.
                        if (formDetails.Tables[0].Rows[j]["formDataVersionId"] != null && formDetails.Tables[0].Rows[j]["formDataVersionId"].ToString() != string.Empty)
                        {
                            formDataIdList.Add(formDetails.Tables[0].Rows[j]["formDataVersionId"].ToString());
                        }

                    }

                    }
                    // getting workflow element values
                    else if(processType == DataProcess.AllWorkFlow)
                    { 
                    if (formDetails.Tables[0].Rows[0]["packageId"] != null && formDetails.Tables[0].Rows[0]["packageId"].ToString() != string.Empty)
                    {
                        wfelements.packageid = formDetails.Tables[0].Rows[0]["packageId"].ToString();

                    }
                    else
                    {
                        int_retval = 601006;
                        errorlogger.logmessage("DataXmltoJsonConversion: Error in getting packageId" + int_retval);

                    }

                    // getting form version id for form rendering
                    for (int j = 0; j < formDetails.Tables[0].Rows.Count; j++)
                    {
                        if (formDetails.Tables[0].Rows[j]["formDataVersionId"] != null && formDetails.Tables[0].Rows[j]["formDataVersionId"].ToString() != string.Empty)
                        {
                            formDataIdList.Add(formDetails.Tables[0].Rows[j]["formDataVersionId"].ToString());
                        }

                    }

                    }
                    #region data retrieval from db
                    if (formDetails.Tables[0].Rows[0]["definitionId"] != null && formDetails.Tables[0].Rows[0]["definitionId"].ToString() != string.Empty)
                    {
                        wfelements.definitionid = formDetails.Tables[0].Rows[0]["definitionId"].ToString();

                    }
                    else
                    {
                        int_retval = 901104;
                        errorlogger.logmessage("DataXmltoJsonConversion: Error in getting definitionid" + int_retval);

                    }
                    for (int i = 0; i < formDetails.Tables[0].Rows.Count; i++)
                    {
                        // Every row must carry model XML, and the first row without it ends the
                        // method with 172159.
                        if (formDetails.Tables[0].Rows[i]["modelXml"] != null && formDetails.Tables[0].Rows[i]["modelXml"].ToString() != string.Empty)
                        {
                            modelXmlList.Add(formDetails.Tables[0].Rows[i]["modelXml"].ToString());
                            errorlogger.logmessage("from db" + formDetails.Tables[0].Rows[i]["modelXml"].ToString());
                        }
                        else
                        {
                            int_retval = 172159;
                            errorlogger.logmessage("DataXmltoJsonConversion: Xml not found" + int_retval);
                            return int_retval;
                        }

                        // A missing form version is only logged. The row is still skipped in
                        // formVersionList, so that list becomes shorter than modelXmlList.
                        if (formDetails.Tables[0].Rows[i]["formVersionId"] != null && formDetails.Tables[0].Rows[i]["formVersionId"].ToString() != string.Empty)
                        {
                            formVersionList.Add(formDetails.Tables[0].Rows[i]["formVersionId"].ToString());
                        }
                        else
                        {
                            int_retval = 904001;
                            errorlogger.logmessage("DataXmltoJsonConversion: Error in getting workitemid" + int_retval);

                        }

                    }
                    #endregion
                }
                // The three lists are read at the same index, which assumes that every row had
                // model XML, a form version id and a data id. If one was skipped, the indexes no
                // longer line up, and a short list throws. The method then returns -1.
                for (int j = 0; j < modelXmlList.Count; j++)
                {
                    #region xml to Json Conversion
                    // xml to Json conversion 
                    Fieldset instance = new Fieldset();
                    string modelXml = modelXmlList[j];

                    if (modelXml != null)
                    {
                        // The same document is reused. LoadXml replaces its content, and only the
                        // first instance element of each model string is converted.
                        xmlDoc.LoadXml(modelXml);
                        XmlNode xmlNode = xmlDoc.SelectSingleNode("//instance");
                        jsonXmlObj.db = this.obj_db;
                        jsonXmlObj.loggedinuser = this.obj_user;
                        jsonXmlObj.XmltoJsonConversion(xmlNode, formVersionList[j], formDataIdList[j], out instance);
                        instanceList.Add(instance);
                    }
                    instance = null;
                    #endregion
                }
                jsonXmlObj.Dispose();
                jsonXmlObj = null;
                tenantconfig.LoadTenantConfiguration(this.db);
                #region get currentParticipant Details Details
                wfelements.currentParticipant.id = loggeduser.user_kid;
                wfelements.currentParticipant.name = loggeduser.lastname;
                wfelements.currentUserLoginId = loggeduser.user_fendetec_id;
                wfelements.cfrFlag = tenantconfig.cfrFlag;
                wfelements.utcflag = tenantconfig.utcFlag;

                int activeUserCount = 0;
                // The count's return code is ignored. On failure the count stays 0, and that value
                // is what submitworkflow later compares against.
                GetActiveParticipantList(wfelements.packageid, out activeUserCount);
                wfelements.activeParticipantList = activeUserCount;
                #endregion
                #region workflow Structure
                workflowStructure.wfelements = wfelements;
                workflowStructure.instance = instanceList;
                int_retval = 0;
                #endregion

                wfelements = null;
                xmlDoc = null;
                instanceList = null;
                modelXmlList = null;
                formVersionList = null;
                formDataIdList = null;

            }

            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage("DataXmltoJsonConversion: " + int_retval);

            }
            return int_retval;
        }

        private int GetActiveParticipantList(string packageId, out int participantCount)
        {
            int int_retVal = -1;
            string str_query = string.Empty;
            string value = string.Empty;
            participantCount = 0;
            try
            {
                // The query counts participants whose participant_status is 1 on workitems whose
                // workitem_status is 1 in the package. These are the participants that have not
                // yet acted on open workitems.
                str_query = "select count(wf_participant.participant_id) from " + obj_db.datadb + "wf_instance " + obj_db.nolock + " inner join " + obj_db.datadb + "wf_workitem " + obj_db.nolock + " on wf_workitem.instance_id = wf_instance.instance_id and package_id = '" + escapesql(packageId) + "' and wf_workitem.workitem_status = 1 inner join " + obj_db.datadb + "wf_participant " + obj_db.nolock + " on wf_participant.workitem_id = wf_workitem.workitem_id and wf_participant.participant_status = 1";

                int_retVal = obj_db.GetSingleValue(str_query, 0, ref value);

                if (int_retVal == 0)
                {
                    // A non-numeric result counts as 0 participants, while the query's own code is
                    // still returned.
                    if (!int.TryParse(value, out participantCount))
                    {
                        participantCount = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "GetActiveParticipantList :: " + ex.Message);
            }

            return int_retVal;
        }

        /// <summary>
        /// This method will save the login attempts
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="comment"></param>
        /// <param name="definitionId"></param>
        /// <param name="packageId"></param>
        /// <param name="workitemId"></param>
        /// <param name="participantId"></param>
        /// <returns></returns>
        private static int saveELoginAttempt(string userName, string userKid, int isSuccess, string comment, string definitionId, string packageId, string workitemId, string participantId, string reason, ref karomidb obj_db)
        {
            int int_ret_val = -1;
            try
            {

                // One row is inserted per attempt, timestamped by the database with getdate().
                // Text fields are written as N-prefixed literals after escapesql. isSuccess is
                // written as a bare number, 0 for a correct password and 1 for a wrong one.
                string str_query = "insert into " + obj_db.datadb + " artwork_elogin_attempts " + obj_db.rowlock + " (user_id_fendetec,user_kid,issuccess,comment,attempt_date,definition_id,package_id,workitem_id,participant_id,reason) values('" + escapesql(userName) + "','" + escapesql(userKid) + "'," + isSuccess + ",N'"+escapesql(comment)+"',getdate(),N'"+escapesql(definitionId) + "',N'" + escapesql(packageId) + "',N'" + escapesql(workitemId) + "',N'" + escapesql(participantId) + "',N'"+escapesql(reason)+"')";
                int_ret_val = obj_db.Execute(str_query);

            }
            catch(Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return int_ret_val;
        }

        /// <summary>
        /// This method will check the attempts
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="definitionId"></param>
        /// <param name="packageId"></param>
        /// <param name="workitemId"></param>
        /// <param name="participantId"></param>
        /// <param name="obj_db"></param>
        /// <param name="int_userstatus"></param>
        /// <returns></returns>
        private static int checkELoginAttempt(string userName, string userKid, string definitionId, string packageId, string workitemId, string participantId, ref karomidb obj_db, out int int_userstatus)
        {
            int iRetVal = -1;
            int_userstatus = 21;
            int int_count = 0;
            string str_count = String.Empty;
            string str_count_attempt = String.Empty;
            string lockstatus = string.Empty;
            int failedAttempts = 0;
            try
            {
                // The query counts failed attempts (issuccess '1') by the same user on the same
                // definition, package, workitem and participant within the last five minutes.
                string str_query = "select count(*) from " + obj_db.datadb + " artwork_elogin_attempts " + obj_db.nolock + " where user_id_fendetec='" + escapesql(userName) + "' and user_kid='" + escapesql(userKid) + "' and issuccess='1' and package_id='" + escapesql(packageId) + "' and workitem_id='" + escapesql(workitemId) + "' and participant_id='" + escapesql(participantId) + "' and definition_id='" + escapesql(definitionId) + "' and attempt_date > DATEADD(mi, -5, getdate())";
                iRetVal = obj_db.GetSingleValue(str_query, 0, ref str_count);
                int.TryParse(str_count, out int_count);

                // The allowed number of wrong passwords comes from the tenant's password policy in
                // the session database. If it cannot be read, that code is returned and the status
                // stays 21.
                string str_query1 = "select password_incorrect from " + obj_db.sessiondb + "portal_passwordpolicy " + obj_db.nolock + " where tenant_id = '" + obj_db.tenantid + "'";
                iRetVal = obj_db.GetSingleValue(str_query1, 0, ref str_count_attempt);

                if (iRetVal != 0)
                {
                    return iRetVal;
                }
                // An empty policy value disables locking. Otherwise, reaching the limit locks the
                // account. For example, with a limit of 3, three recent failures give 3 >= 3, so
                // lockuser runs and the status becomes 49.
                if (str_count_attempt != "" && str_count_attempt != null)
                {
                    int.TryParse(str_count_attempt, out failedAttempts);
                    if (int_count >= failedAttempts)
                    {
                        Fendetec.Security.user obj_user = new user();
                        obj_user.db = obj_db;
                        iRetVal = obj_user.lockuser(userKid);
                        obj_user.Dispose();
                        if(iRetVal != 0)
                        {
                            return iRetVal;
                        }
                        int_userstatus = 49;
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return iRetVal;
        }

        #endregion

        #region IDispose
        /// <summary>
        /// method to dispose the assining values
        /// </summary>
        /// <param name="disposedStatus"></param>
        protected virtual void Dispose(bool disposedStatus)
        {
            // References are cleared only on an explicit Dispose(true). A finalizer call passes
            // false, changes nothing and leaves IsDisposed false.
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    obj_user = null;
                    obj_db = null;
                    IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// method to dispose the assigning values
        /// </summary>
        public void Dispose()
        {
            // After the references are cleared, the finalizer is suppressed, because it would only
            // call Dispose(false), which does nothing.
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// destructor
        /// </summary>
        ~WorkflowConversion()
        {
            Dispose(false);
        }

        #endregion
    }
}
