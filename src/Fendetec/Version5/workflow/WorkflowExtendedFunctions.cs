/*
 * Runs workflow actions (forward, forward-and-return, terminate, pull back and move) against
 * packages and definitions, and returns integer status codes in which 0 means success. Callers set
 * db and loggeduser first. Every action passes those two objects to the definition, package,
 * wrapper and workitem objects it creates, then disposes them. Forwarding turns a comma list of
 * participant ids and a participant XML document into one DataSet and hands it to the version 4
 * wrapper once per id. MoveRequest runs GetToWorkitemId, TerminateWorkitem and activateactivity in
 * that order, and the SQL helpers double single quotes before splicing ids into query text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Web.Services;
using Fendetec.Util;
using Fendetec.Security;

namespace Fendetec.Version5.workflow
{
    /// <summary>
    /// The forward, terminate, pullback and move methods catch and log every exception, so the
    /// caller sees only the status last assigned before the failure, which is often the initial -1.
    /// </summary>
    public class WorkflowExtendedFunctions
    {
        #region properties
        /// <summary>
        /// Shared database handle; the SQL helpers read datadb, logdb and nolock from it to build
        /// table references, so it must be set before any call.
        /// </summary>
        public karomidb obj_db;
        /// <summary>
        /// Acting user given to every created workflow object; CheckPullbackAccess also matches its
        /// user_kid against participant history.
        /// </summary>
        public user obj_loggedinuser;
        /// <summary>
        /// Set only by Dispose(true), after which further Dispose calls do nothing.
        /// </summary>
        private bool IsDisposed;

        public WorkflowExtendedFunctions()
        {
        }

        /// <summary>
        /// Property and public field are the same storage, so setting either one has the same
        /// effect.
        /// </summary>
        public karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }

        public user loggeduser
        {
            get { return obj_loggedinuser; }
            set { obj_loggedinuser = value; }
        }

        #endregion

        /// <summary>
        /// Loads the definition and, only when it is version 4, forwards once for each id in
        /// participantList; all calls share one participant DataSet. Returns 901104 for a missing
        /// argument or a definition that does not exist, and the load status when loading fails. It
        /// returns 0 unchanged when the definition exists but is not version 4, and otherwise the
        /// status of the last forward call, because each loop pass overwrites status.
        /// </summary>
        public int ForwardRequest(string participantList, string participantXml, string definitionId)
        {
            int status = -1;
            string str_userkid = string.Empty;
            System.Data.DataSet obj_userds = null;
            Fendetec.Workflow.definition obj_definition = null;
            Fendetec.Workflow.workflowv4wrapper obj_v4wrapper = null;
            string[] arr_userid;
            try
            {
                // A null or empty value for any of the three arguments skips all work and gives
                // 901104.
                if (participantList != null && participantXml != null && participantList != string.Empty && participantXml != string.Empty && definitionId != null && definitionId != string.Empty)
                {
                    //Checking  whether the definition is exists or not  BEGIN
                    obj_definition = new Fendetec.Workflow.definition();
                    obj_definition.db = obj_db;
                    obj_definition.loggedinuser = obj_loggedinuser;
                    // A nonzero load status is returned as it is, and the definition is still
                    // disposed below.
                    status = obj_definition.load(definitionId);
                    if (status == 0)
                    {
                        if (obj_definition.ifexists)
                        {
                            //V4 forward request
                            if (obj_definition.defversionno == 4)
                            {
                                //Get Participant dataset   BEGIN
                                GetUserDataset(participantXml,out obj_userds);
                                //Get Participant dataset   END


                                //Get Participant arraylist BEGIN
                                arr_userid = GetParticipantArray(participantList);
                                //Get Participant arraylist END
                                obj_v4wrapper = new Fendetec.Workflow.workflowv4wrapper();
                                obj_v4wrapper.db = obj_db;
                                obj_v4wrapper.loggedinuser = obj_loggedinuser;
                                obj_v4wrapper.definitionid = definitionId;

                                // With participantList "A,B" this calls forward for "A" and then
                                // for "B", and only the status from "B" survives.
                                if (arr_userid.Length > 0)
                                {
                                    for (int i = 0; i < arr_userid.Length; i++)
                                    {
                                        str_userkid = arr_userid[i];
                                        // The DataSet goes by ref, so the DataSet cleared and
                                        // disposed below is whatever forward leaves in obj_userds.
                                        status = obj_v4wrapper.forward(str_userkid, ref obj_userds);
                                    }
                                }

                                obj_v4wrapper.Dispose();
                                obj_v4wrapper = null;
                                if (obj_userds != null)
                                {
                                    obj_userds.Clear();
                                    obj_userds.Dispose();
                                }
                               obj_userds = null;
                            }
                        }
                        else //Null Definition id Return Status
                        {
                           status= 901104;
                        }
                    }
                    obj_definition.Dispose();
                    obj_definition = null;
                }
                else
                { //Null Definition id Return Status
                    status = 901104;

                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.workflow.WorkflowExtendedFunctions" + ex.Message);
            }
            return status;

        }

        /// <summary>
        /// Same flow and status codes as ForwardRequest, but each pass calls forwardandreturn,
        /// which can write newWorkitemId. The id left after the last participant is what the caller
        /// receives, and it stays empty on any early exit.
        /// </summary>
        public int ForwardAndReturnRequest(string participantList, string participantXml, string definitionId, out string newWorkitemId)
        {
            int status = -1;
            string str_userkid = string.Empty;
            newWorkitemId = string.Empty;
            System.Data.DataSet obj_userds = null;
            Fendetec.Workflow.definition obj_definition = null;
            Fendetec.Workflow.workflowv4wrapper obj_v4wrapper = null;
            string[] arr_userid;
            try
            {
                if (participantList != null && participantXml != null && participantList != string.Empty && participantXml != string.Empty && definitionId != null && definitionId != string.Empty)
                {
                    //Checking  whether the definition is exists or not  BEGIN
                    obj_definition = new Fendetec.Workflow.definition();
                    obj_definition.db = obj_db;
                    obj_definition.loggedinuser = obj_loggedinuser;
                    status = obj_definition.load(definitionId);
                    if (status == 0)
                    {
                        if (obj_definition.ifexists)
                        {
                            //V4 forward request
                            if (obj_definition.defversionno == 4)
                            {
                                //Get Participant dataset   BEGIN
                                GetUserDataset(participantXml,out obj_userds);
                                //Get Participant dataset   END


                                //Get Participant arraylist BEGIN
                                arr_userid = GetParticipantArray(participantList);
                                //Get Participant arraylist END
                                obj_v4wrapper = new Fendetec.Workflow.workflowv4wrapper();
                                obj_v4wrapper.db = obj_db;
                                obj_v4wrapper.loggedinuser = obj_loggedinuser;
                                obj_v4wrapper.definitionid = definitionId;

                                if (arr_userid.Length > 0)
                                {
                                    for (int i = 0; i < arr_userid.Length; i++)
                                    {
                                        str_userkid = arr_userid[i];
                                        // newWorkitemId is the same variable on every pass, so a
                                        // later participant's call sees the id left by the earlier
                                        // one.
                                        status = obj_v4wrapper.forwardandreturn(str_userkid, ref obj_userds, ref newWorkitemId);
                                    }
                                }

                                obj_v4wrapper.Dispose();
                                obj_v4wrapper = null;
                                if (obj_userds != null)
                                {
                                    obj_userds.Clear();
                                    obj_userds.Dispose();
                                }
                                obj_userds = null;
                            }
                        }
                        else //Null Definition id Return Status
                        {
                            status = 901104;
                        }
                    }
                    obj_definition.Dispose();
                    obj_definition = null;
                }
                else
                { //Null Definition id Return Status
                    status = 901104;

                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.workflow.WorkflowExtendedFunctions" + ex.Message);
            }
            return status;

        }

        /// <summary>
        /// Loads the package and terminates it. Returns 901201 when load returns nonzero (the
        /// load's own code is replaced), 903801 when the load succeeds but the package does not
        /// exist, and otherwise the status from terminate.
        /// </summary>
        public int TerminateRequest(string packageId)
        {
            int status = -1;
            Fendetec.Workflow.package obj_karomipackage = null;
            try
            {

                obj_karomipackage = new Fendetec.Workflow.package();
                obj_karomipackage.db = obj_db;
                obj_karomipackage.loggedinuser = loggeduser;

                status = obj_karomipackage.load(packageId);
                if (status == 0)
                {
                    if (obj_karomipackage.ifexists)
                    {
                        status = obj_karomipackage.terminate();
                    }
                    else
                    { status = 903801; }
                }
                else
                { status = 901201; }
                obj_karomipackage.Dispose();
                obj_karomipackage = null;
                
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.workflow.WorkflowExtendedFunctions.TerminateRequest" + ex.Message);
            }
            return status;
        }

        /// <summary>
        /// Uses the same load checks and codes as TerminateRequest, then pulls back the given
        /// workitem. An empty or null workitemId gives 904001, but only after the package has
        /// loaded and exists.
        /// </summary>
        public int PullbackRequest(string packageId, string workitemId)
        {
            int status = -1;
            Fendetec.Workflow.package obj_karomipackage = null;

            try
            {

                obj_karomipackage = new Fendetec.Workflow.package();
                obj_karomipackage.db = obj_db;
                obj_karomipackage.loggedinuser = loggeduser;

                status = obj_karomipackage.load(packageId);
                if (status == 0)
                {
                    if (obj_karomipackage.ifexists)
                    {
                        if (workitemId != null && workitemId != string.Empty)
                        {
                            // pullbackactivity receives an empty string as its second argument.
                            status = obj_karomipackage.pullbackactivity(workitemId,"");
                        }
                        else
                        { status = 904001; }
                    }
                    else
                    { status = 903801; }
                }
                else
                { status = 901201; }
                if (obj_karomipackage != null)
                {
                    obj_karomipackage.Dispose();
                    obj_karomipackage = null;
                }
                
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.workflow.WorkflowExtendedFunctions.PullbackRequest" + ex.Message);
            }
            return status;
        }

        /// <summary>
        /// Moves a package to activityId: it finds that activity's workitem in the package, ends
        /// every workitem with status 1 in the package and points them at that target, then
        /// activates the target. Returns 901201 or 903801 as the other methods do, 904001 for an
        /// empty activityId or a failed termination, and 0 with no change when the lookup succeeds
        /// but finds no workitem.
        /// </summary>
        public int MoveRequest(string packageId, string activityId)
        {
            int status = -1;
            Fendetec.Workflow.package obj_karomipackage = null;
            string str_definitionid = string.Empty;
            string str_versionid = string.Empty;

            string str_towrkitemid = string.Empty;
            try
            {

                obj_karomipackage = new Fendetec.Workflow.package();
                obj_karomipackage.db = obj_db;
                obj_karomipackage.loggedinuser = loggeduser;

                status = obj_karomipackage.load(packageId);
                if (status == 0)
                {
                    if (obj_karomipackage.ifexists)
                    {
                        // The definition and version ids are needed to load the scripts for each
                        // workitem that TerminateWorkitem ends.
                        str_definitionid = obj_karomipackage.definitionid;
                        str_versionid = obj_karomipackage.versionid;
                        if (activityId != null && activityId != string.Empty)
                        {
                          
                            // A nonzero lookup status becomes the result, and termination is
                            // skipped.
                            status = GetToWorkitemId(packageId, activityId,out str_towrkitemid);

                            if (status == 0 && str_towrkitemid != null && str_towrkitemid != string.Empty)
                            {
                                // Termination must succeed before activation is tried, and any
                                // nonzero result is reported as 904001 instead of its own code.
                                status=TerminateWorkitem(packageId, str_definitionid,str_versionid,str_towrkitemid);

                                if (status == 0)
                                {
                                    if (str_towrkitemid != string.Empty && str_towrkitemid != null)
                                {
                                    status = obj_karomipackage.activateactivity(str_towrkitemid);
                                }
                                }
                                else
                            {
                                    status = 904001;
                                }
                            }
                        }
                        else
                        { status = 904001; }
                    }
                    else
                    { status = 903801; }

                    // On the loaded path the package is disposed here and set to null, so the
                    // check below only disposes on the path where load failed.
                    obj_karomipackage.Dispose();
                    obj_karomipackage = null;
                
                }
                else
                { status = 901201; }

                if (obj_karomipackage != null)
                {
                    obj_karomipackage.Dispose();
                    obj_karomipackage = null;
                }

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.workflow.WorkflowExtendedFunctions.PullbackRequest" + ex.Message);
            }
            return status;
        }


        #region functions
       
        /// <summary>
        /// Builds a one-table DataSet from participant XML: one string column per user module
        /// attribute name, then userkid and usertype, and one row per item node. For type u or g
        /// only userkid and usertype are filled. Type r also copies each module's attribute, found
        /// on the node by attributekey, with single quotes doubled. Any other type adds a row with
        /// every column empty. Example: an item with type "g" and value "G1" becomes a row with
        /// userkid "G1", usertype "g" and empty module columns.
        /// </summary>
        private void GetUserDataset(string str_participantxml, out System.Data.DataSet obj_userds)
        {

            // Left null when the XML is empty or has no item nodes. Exceptions are logged and
            // swallowed, so the caller receives null or whatever was built before the failure.
            obj_userds = null;
            try
            {
                if (str_participantxml != "" && str_participantxml != null)
                {

                    System.Collections.ICollection obj_modulelist;
                    Fendetec.Security.usermodulelist obj_usermodulelist = new Fendetec.Security.usermodulelist();
                    obj_usermodulelist.db = obj_db;
                    obj_usermodulelist.loggedinuser = obj_loggedinuser;
                    obj_usermodulelist.getmodules();
                    obj_modulelist = obj_usermodulelist.items;

                    XmlDocument obj_xmlperformerdoc = new XmlDocument();
                    obj_xmlperformerdoc.LoadXml(str_participantxml);
                    // //item matches item elements at any depth in the document.
                    XmlNodeList obj_nodelist = obj_xmlperformerdoc.SelectNodes(@"//item");
                    string str_usertype = "";
                    if (obj_nodelist.Count > 0)
                    {
                        obj_userds = new System.Data.DataSet();
                        System.Data.DataTable obj_datatable = new System.Data.DataTable();
                        System.Data.DataRow obj_row;
                        System.Data.DataColumn obj_datacolumn;
                        System.Data.DataColumn obj_datacolumnkid = new System.Data.DataColumn();
                        obj_datacolumnkid.DataType = Type.GetType("System.String");
                        obj_datacolumnkid.ColumnName = "userkid";
                        System.Data.DataColumn obj_datacolumnusertype = new System.Data.DataColumn();
                        obj_datacolumnusertype.DataType = Type.GetType("System.String");
                        obj_datacolumnusertype.ColumnName = "usertype";
                        // Module columns are added first, so userkid and usertype are always the
                        // last two columns.
                        foreach (Fendetec.Security.usermodules obj_module in obj_modulelist)
                        {
                            obj_datacolumn = new System.Data.DataColumn();
                            obj_datacolumn.DataType = Type.GetType("System.String");
                            obj_datacolumn.ColumnName = obj_module.attributename;
                            obj_datatable.Columns.Add(obj_datacolumn);
                            obj_datacolumn.Dispose();
                            obj_datacolumn = null;


                        }
                        obj_datatable.Columns.Add(obj_datacolumnkid);
                        obj_datatable.Columns.Add(obj_datacolumnusertype);
                        obj_datacolumnkid.Dispose();
                        obj_datacolumnkid = null;
                        obj_datacolumnusertype.Dispose();
                        obj_datacolumnusertype = null;
                      
                        foreach (XmlNode obj_node in obj_nodelist)
                        {
                            if (obj_node != null)
                            {
                                obj_row = obj_datatable.NewRow();
                                // str_usertype is declared outside the loop and passed by ref, so
                                // the same variable is reused for every node.
                                xmlutil.getattribute(null, obj_node, "type", ref str_usertype);
                                if (str_usertype == "u")
                                {
                                    string str_userkid = "";
                                    xmlutil.getattribute(null, obj_node, "value", ref str_userkid);
                                    obj_row["userkid"] = str_userkid;
                                    obj_row["usertype"] = str_usertype;
                                }
                                else if (str_usertype == "g")
                                {
                                    string str_usergroupkid = "";
                                    xmlutil.getattribute(null, obj_node, "value", ref str_usergroupkid);
                                    obj_row["userkid"] = str_usergroupkid;
                                    obj_row["usertype"] = str_usertype;
                                }
                                else if (str_usertype == "r")
                                {
                                    string str_rolekid = "";
                                    xmlutil.getattribute(null, obj_node, "value", ref str_rolekid);
                                    obj_row["userkid"] = str_rolekid;
                                    obj_row["usertype"] = str_usertype;
                                    foreach (Fendetec.Security.usermodules obj_module in obj_modulelist)
                                    {
                                        // Every role item must carry an attribute for each
                                        // module's attributekey. A missing one gives a null
                                        // attribute and an exception that the catch logs, which
                                        // stops the whole build.
                                        obj_row[obj_module.attributename] = obj_node.Attributes[obj_module.attributekey].Value.Replace("'", "''");

                                    }
                                }
                                obj_datatable.Rows.Add(obj_row);
                                obj_row = null;
                            }
                        }
                        obj_userds.Tables.Add(obj_datatable);
                        if (obj_datatable != null)
                        {
                            obj_datatable.Dispose();
                        }
                        obj_datatable = null;
                    }
                    obj_modulelist = null;
                    obj_usermodulelist.Dispose();
                    obj_usermodulelist = null;

                }
            }
            catch (Exception exp)
            {
                errorlogger.logerror(exp, "Fendetec.Version5.workflow.WorkflowExtendedFunctions.GetUserDataset" + exp.Message);
            }
        }
        /// <summary>
        /// Splits the comma list without trimming, so "A, B" gives "A" and " B", and "A,,B" gives
        /// an empty middle id. Returns null for an empty string; the forward methods only call it
        /// with a non-empty list, so they always get at least one element.
        /// </summary>
        private string[] GetParticipantArray(string str_participants)
        {
            string[] str_participantsarray=null;

            try
            {
                if (str_participants != "")
                {
                    str_participantsarray = str_participants.Split(',');
                }
            }
            catch (Exception exp)
            {
                errorlogger.logerror(exp, "Fendetec.Version5.workflow.WorkflowExtendedFunctions.getParticipantarray"+exp.Message);
            }
            return str_participantsarray;
        }

        /// <summary>
        /// Looks up the workitem for activityId in any instance of the package by joining the
        /// package, instance and workitem tables, and reads the result into toWorkitemId through
        /// GetSingleValue. Both ids have single quotes doubled before splicing, and datadb and
        /// nolock are added around each table name. Returns GetSingleValue's status, or -1 with the
        /// SQL text logged when the query throws.
        /// </summary>
        private int GetToWorkitemId(string packageId, string activityId, out string toWorkitemId)
        {
            toWorkitemId = string.Empty;
            string str_sql = string.Empty;
            int status = -1;
            try
            {
                str_sql = "select wf_workitem.workitem_id from " + obj_db.datadb + "wf_package wf_package " + obj_db.nolock + " inner join " + obj_db.datadb + "wf_instance wf_instance " + obj_db.nolock + " on wf_instance.package_id = wf_package.package_id and wf_package.package_id = '" + packageId.Replace("'","''") + "' inner join " + obj_db.datadb + "wf_workitem wf_workitem " + obj_db.nolock + " on wf_workitem.instance_id = wf_instance.instance_id and wf_workitem.activity_id = '" + activityId.Replace("'","''") + "'";


                status = obj_db.GetSingleValue(str_sql, 0, ref toWorkitemId);
            }
            catch (Exception exp)
            {
                errorlogger.logerror(exp, "Fendetec.Version5.workflow.WorkflowExtendedFunctions.GetToWorkitemId" + str_sql);
            }
            return status;
        }

        /// <summary>
        /// Ends every workitem with workitem_status 1 in any instance of the package, loading each
        /// through GetWorkitem and calling terminateforotheractions with the target id. Returns at
        /// the first terminate call that fails. A workitem that fails to load is skipped, but its
        /// status stays until the next row overwrites it. Returns 0 when no rows match, and
        /// otherwise the last row's status.
        /// </summary>
        private int TerminateWorkitem(string packageId,string definitionId, string defVersionId, string toWorkitemId)
        {
            int status=0;
            string str_workitemid=string.Empty;
            System.Data.DataSet ds = null;
            Fendetec.Workflow.Client.workflowworkitem obj_workitem=null;
            string sqls = "";
            try
            {
                sqls = "select workitem_id from " + obj_db.datadb + "wf_workitem " + obj_db.nolock + "  where instance_id in (select instance_id from " + obj_db.datadb + "wf_instance " + obj_db.nolock + " where package_id='" + packageId.Replace("'","''") + "') and workitem_status=1";

               status= obj_db.GetDataSet(sqls, out ds);
               if (status == 0 && ds != null)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // j holds the row count, so with 3 open workitems the loop reads rows 0, 1
                        // and 2 in the order the DataSet holds them.
                        for (int j = ds.Tables[0].Rows.Count, i = 0; i < j; i++)
                        {
                            Fendetec.Workflow.Client.workflowscripts obj_scripts = null;
                            Fendetec.Workflow.Client.workfunction obj_workfunction = null;
                            str_workitemid = ds.Tables[0].Rows[i][0].ToString();
                            // New scripts and workfunction objects are created for every row and
                            // disposed at the end of that pass.
                            status = GetWorkitem(str_workitemid, definitionId, defVersionId, ref obj_scripts, ref obj_workfunction,out obj_workitem);
                            if (status == 0 && obj_workitem != null)
                            {
                            status = obj_workitem.terminateforotheractions(9, toWorkitemId);

                                if (status != 0)
                                {
                                    // An early return leaves the remaining rows open, and
                                    // MoveRequest then reports 904001 and never activates the
                                    // target.
                                    return status;
                                }

                                obj_workitem.Dispose();
                                obj_workitem = null;

                            }

                             if (obj_scripts != null)
                            {
                                obj_scripts.Dispose();
                                obj_scripts = null;
                            }

                             if (obj_workfunction != null)
                            {
                                obj_workfunction.Dispose();
                                obj_workfunction = null;
                            }

                        }
                     
                    }
                    ds = null;
                 }
                
            }
            catch (Exception exp)
            {
                errorlogger.logerror(exp, "Fendetec.Version5.workflow.WorkflowExtendedFunctions.TerminateWorkitem" + sqls);
            }
            return status;
        }

        /// <summary>
        /// Wires one workfunction into both a new workflowscripts for the given definition and
        /// version and a new workflowworkitem, loads the scripts with an empty XML argument, then
        /// loads the workitem by id. The scripts and workfunction come back through ref parameters
        /// so the caller can dispose them. On an exception the status becomes -1, and any objects
        /// already created remain in the parameters.
        /// </summary>
        private int GetWorkitem(string workitemId, string definitionId, string defVersionId, ref Fendetec.Workflow.Client.workflowscripts obj_scripts, ref Fendetec.Workflow.Client.workfunction obj_workfunction, out Fendetec.Workflow.Client.workflowworkitem obj_workitem)
        {
            int status = 0;
            obj_workitem = null;
            try
            {
                obj_workfunction = new Fendetec.Workflow.Client.workfunction();
                obj_workfunction.db = obj_db;
                obj_workfunction.loggedinuser = obj_loggedinuser;

                obj_scripts = new Fendetec.Workflow.Client.workflowscripts(definitionId, defVersionId);
                obj_scripts.db = obj_db;
                obj_scripts.functions = obj_workfunction;
                obj_scripts.loggedinuser = obj_loggedinuser;
                obj_scripts.loadxml("");

                obj_workitem = new Fendetec.Workflow.Client.workflowworkitem();
                obj_workitem.db = obj_db;
                obj_workitem.loggedinuser = obj_loggedinuser;
                obj_workitem.functions = obj_workfunction;
                obj_workitem.workitemid = workitemId;

                obj_workitem.scripts = obj_scripts;
                status = obj_workitem.loadworkitem(false);

            }
            catch (Exception exp)
            {
                errorlogger.logerror(exp, "Fendetec.Version5.workflow.WorkflowExtendedFunctions.GetWorkitem" + exp.Message);
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Returns through workitemid the from_workitemid of the package's current transition. It
        /// requires package_status 1, a history row for that workitem with workitem_status 2, a
        /// transition with loopback 0, and the logged-in user among that history's participants.
        /// Null package or user ids become empty strings, and quotes are doubled before splicing.
        /// workitemid stays empty when no row matches; with no try/catch here, exceptions reach the
        /// caller.
        /// </summary>
        public int CheckPullbackAccess(string packageid, out string workitemid)
        {
            string str_workitemid = string.Empty;
            workitemid = "";
            string sql = "select wf_currenttransition.from_workitemid from " + obj_db.datadb + "wf_package " + obj_db.nolock + "  inner join " + obj_db.datadb + "wf_instance " + obj_db.nolock + " on wf_package.package_id=wf_instance.package_id and wf_package.package_id='" + (packageid ?? "").Replace("'", "''") + "' and wf_package.package_status=1 inner join " + obj_db.datadb + "wf_currenttransition " + obj_db.nolock + "  on    wf_currenttransition.instance_id=wf_instance.instance_id  inner join " + obj_db.logdb + "wf_workitem_history " + obj_db.nolock + "  on wf_workitem_history.instance_id=wf_instance.instance_id and wf_workitem_history.workitem_status=2 and wf_currenttransition.from_workitemid=wf_workitem_history.workitem_id inner join " + obj_db.datadb + "wf_transition  " + obj_db.nolock + " on wf_currenttransition.from_workitemid=wf_transition.from_workitem_id and  wf_transition.loopback=0  inner join " + obj_db.logdb + "wf_participant_history " + obj_db.nolock + "  on wf_participant_history.workitem_history_id=wf_workitem_history.workitem_history_id and  wf_participant_history.participant_name='" + (obj_loggedinuser.user_kid ?? "").Replace("'", "''") + "'";
            int status = obj_db.GetSingleValue(sql, 0, ref str_workitemid);
            if (status == 0)
            {
                if (str_workitemid != null && str_workitemid != "")
                {
                    workitemid = str_workitemid;
                }
            }
            return status;
        }
        #endregion

        #region Dispose Logic

        /// <summary>
        /// Releases only the db and user references, and only on the Dispose() path. A call from
        /// the finalizer leaves IsDisposed false and does nothing. Objects created by the action
        /// methods are disposed inside those methods, not here.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    obj_loggedinuser = null;
                    obj_db = null;
                    IsDisposed = true;

                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs Dispose(false), which does nothing, and runs only if Dispose() has not already
        /// suppressed finalization.
        /// </summary>
        ~WorkflowExtendedFunctions()
        {
            Dispose(false);
        }
        #endregion

    }
}
