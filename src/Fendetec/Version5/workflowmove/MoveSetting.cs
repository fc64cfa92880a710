/*
 * Stores and reads per-tenant move settings, each tying one application and one workflow
 * definition to a set of activity ids in the wf_move_config and wf_move_items tables.
 * LoadMoveSettings gathers what an editor needs: the application list, the linked definitions that
 * have selectable activities, and the activity ids already saved when a move id is given.
 * AddMoveActivity, UpdateMoveSettings, UpdateMoveStatus and DeleteMoveSettings write through the
 * shared db object, whose transactionstatus flag decides whether a method begins, commits or rolls
 * back. GetActivityList reports which configured activities still hold open work items in a
 * package. The methods read both db and loggeduser, so set them before calling any of them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Version5.Collection;

namespace Fendetec.Version5.workflowmove
{
    public class MoveSetting
    {
        /// <summary>
        /// Public backing fields of the db and loggeduser properties, so writing the field or the
        /// property has the same effect.
        /// </summary>
        public karomidb obj_db;
        public user obj_loggedinuser;
        public karomidb db { get { return obj_db; } set { obj_db = value; } }
        public user loggeduser { get { return obj_loggedinuser; } set { obj_loggedinuser = value; } }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. a'b
        /// becomes a''b; null passes through, and string concatenation then inserts nothing.
        /// </summary>
        private static string SqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The display name comes from the portal_tags column for the user's locale, e.g. localeid
        /// en reads portal_tags.lang_en, and falls back to definition_name when that tag is null or
        /// missing.
        /// </summary>
        public string def_columns
        {
            get
            {
                return "coalesce(portal_tags.lang_" + obj_loggedinuser.localeid + ",definition.definition_name)as 'definition_name',appl_version.appl_id, definition.definition_id,definition.definition_createdate,definition.definition_creator,definition.definition_mode,definition.definition_limit,definition.definition_duration,definition.definition_duration_unit,definition.definition_editedby,definition.definition_xml,definition.definition_version,definition.def_category,definition.module_linked,definition.display_type,definition.ishidden,definition.image_path,definition.def_description,definition.custom_scriptpath,definition.def_type,definition.cur_versionid,definition.def_versionno,definition.refered_dllpath";
            }
        }

        /// <summary>
        /// Returns a new WfMove rather than filling moveData, of which only moveId is read; on an
        /// exception the lists filled so far are returned as they are.
        /// </summary>
        public WfMove LoadMoveSettings(WfMove moveData)
        {
            WfMove objMoveInfo = new WfMove();

            try
            {
                Collection.Collection objCollection = new Collection.Collection();
                objCollection.db = obj_db;
                objCollection.loggedinuser = loggeduser;
                objMoveInfo.applicationList = objCollection.GetApplicationList();
                objMoveInfo.definitionList = LoadAllDefinitions();

                // A blank move id means a new move, so activityList is left unset.
                if (!string.IsNullOrWhiteSpace(moveData.moveId))
                {
                    objMoveInfo.activityList = GetActivityListForMove(moveData.moveId);
                }
            }
            catch (Exception x)
            {
                errorlogger.logerror(x, x.StackTrace);
            }

            return objMoveInfo;
        }

        /// <summary>
        /// Runs one query for the tenant's linked definitions and then one activity query per
        /// definition row, keeping only definitions that have at least one selectable activity. It
        /// returns an empty list, never null, on failure.
        /// </summary>
        private List<wfActivity> LoadAllDefinitions()
        {
            List<wfActivity> definitionList = new List<wfActivity>();
            Workflow.definitionlist deflist = new Workflow.definitionlist();
            DataSet objDS = null;

            var strSQL = string.Empty;
            try
            {
                deflist.db = obj_db;
                deflist.loggedinuser = obj_loggedinuser;
                // Inner joins keep a definition only when it has a link row of object type 9001, a
                // map to the current tenant, a creator in portal_user and an appl_version row. The
                // tag join is left outer, so untranslated names still appear, and rows are sorted
                // by the display name.
                strSQL = "Select " + def_columns + " from " + obj_db.datadb + "wf_definition definition " + obj_db.nolock +
                    " inner join  " + obj_db.datadb + "appl_link_data " + obj_db.nolock + " on definition.definition_id = appl_link_data.link_data and appl_link_data.object_type = '" + "9001" +
                    "' inner join  " + obj_db.datadb + "appl_tenant_map " + obj_db.nolock + " on appl_tenant_map.tenant_id = '" + obj_db.tenantid + "' and appl_link_data.version_id = appl_tenant_map.appl_versionid" +
                    " inner join " + obj_db.datadb + "portal_user " + obj_db.nolock + " on  definition.definition_creator= portal_user.user_kid" +
                    " left outer join " + obj_db.datadb + "portal_tags as portal_tags " + obj_db.nolock + "  on portal_tags.object_id = definition.definition_id and portal_tags.tag_name = 'DEFINITION_NAME'" +
                    " inner join " + obj_db.datadb + "appl_version " + obj_db.nolock + " on appl_link_data.version_id = appl_version.version_id order by definition_name";
                // GetDataSet returning 0 is taken as success; any other code is only logged, and
                // the empty list is returned.
                if (obj_db.GetDataSet(strSQL, out objDS) == 0)
                {
                    if (objDS != null && objDS.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < objDS.Tables[0].Rows.Count; i++)
                        {
                            wfActivity wfDef = new wfActivity();
                            wfDef.definitionId = objDS.Tables[0].Rows[i]["definition_id"].ToString();
                            wfDef.definitionName = objDS.Tables[0].Rows[i]["definition_name"].ToString();
                            wfDef.applicationId = objDS.Tables[0].Rows[i]["appl_id"].ToString();
                            wfDef.activitylist = new List<Activity>();
                            // get all activity list for workflow.
                            wfDef.activitylist = GetDefinitionActivity(wfDef.definitionId);
                            if (wfDef.activitylist != null && wfDef.activitylist.Count > 0)
                            {
                                definitionList.Add(wfDef);
                            }
                        }
                    }
                }
                else
                {
                    errorlogger.logmessage("Unable to get all definitions");
                }
                // The finally block below still runs after this return and after the one in the
                // catch.
                return definitionList;
            }
            catch (Exception x)
            {
                errorlogger.logerror(x, "LoadAllDefinitions :: " + x.Message);
                return definitionList;
            }
            finally
            {
                if (objDS != null)
                {
                    objDS.Clear();
                    objDS.Dispose();
                    objDS = null;
                }
                deflist.Dispose();
                if (deflist != null)
                {
                    deflist = null;
                }
            }
        }

        /// <summary>
        /// Returns id and name pairs for one definition's activities, leaving out activity ids 1
        /// and 2; the GetDataSet return code is not checked, so a failed query shows up only as an
        /// empty result.
        /// </summary>
        private List<Activity> GetDefinitionActivity(string definitionId)
        {
            List<Activity> activityList = new List<Activity>();
            string strSQL = string.Empty;
            DataSet objDS = null;
            try
            {
                strSQL = "select activity_id, activity_name from " + obj_db.datadb + "wf_definition_activity " + obj_db.nolock + " where process_id='" + SqlValue(definitionId) + "' and activity_id not in ('1','2')";
                obj_db.GetDataSet(strSQL, out objDS);
                if (objDS != null && objDS.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < objDS.Tables[0].Rows.Count; i++)
                    {
                        Activity activity = new Activity();
                        // Convert.ToString turns a DBNull column into an empty string instead of
                        // throwing.
                        activity.activityId = Convert.ToString(objDS.Tables[0].Rows[i]["activity_id"]);
                        activity.activityName = Convert.ToString(objDS.Tables[0].Rows[i]["activity_name"]);
                        activityList.Add(activity);
                    }
                }
                return activityList;
            }
            catch (Exception x)
            {
                errorlogger.logerror(x, x.StackTrace);
                return activityList;
            }
            finally
            {
                // Clearing the local here does not affect the list already chosen as the return
                // value.
                activityList = null;
                if (objDS != null)
                {
                    objDS.Dispose();
                }
                objDS = null;
            }
        }

        /// <summary>
        /// Validates the input, refuses a second setting for the same application and definition in
        /// this tenant, then inserts one config row and one item row per activity. It returns 0 on
        /// success, 63 for a duplicate, the failing Execute code, or -1 for validation errors and
        /// exceptions.
        /// </summary>
        public int AddMoveActivity(WfMove obj_move)
        {
            int returnCode = -1;
            string moveId = string.Empty, applicationId = string.Empty, definitionId = string.Empty, tenantId = string.Empty;
            List<string> activityList = new List<string>();
            string strSQL = string.Empty, strInsert = string.Empty, activeStatus = string.Empty;
            int activeInt = 0;
            bool isMoveSettingExist = false;

            try
            {
                applicationId = obj_move.applicationId;
                definitionId = obj_move.definitionId;
                activityList = obj_move.activityList;
                tenantId = obj_db.tenantid;
                
                // The active flag is stored as 1 for true and 0 for false.
                if (obj_move.activeStatus) { activeInt = 1; }

                if (string.IsNullOrWhiteSpace(applicationId))
                {
                    throw new Exception("Applicationid empty for move configuration");
                }
                if (string.IsNullOrWhiteSpace(applicationId))
                {
                    throw new Exception("Applicationid empty for move configuration");
                }
                if (string.IsNullOrWhiteSpace(definitionId))
                {
                    throw new Exception("DefinitionId empty for move configuration");
                }
                if (activityList == null || activityList.Count == 0)
                {
                    throw new Exception("Applicationid empty for move configuration");
                }

                // The return code is ignored; because isMoveSettingExist starts false, a failed
                // lookup counts as no existing setting.
                checkMoveSettingExists(applicationId, definitionId, out isMoveSettingExist);

                if (isMoveSettingExist)
                {
                    // Set before the throw so the catch returns 63 rather than -1.
                    returnCode = 63;
                    throw new Exception("Move setting already exists for the same application and definitionId");
                }

                moveId = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);

                // A transaction is begun only when none is open, so a caller's transaction, as in
                // UpdateMoveSettings, is joined instead of nested.
                if (obj_db.transactionstatus != 1)
                {
                    obj_db.begintran();
                }

                strInsert = "insert into " + obj_db.datadb + "wf_move_config "+obj_db.rowlock+" (move_id,appl_id,process_id,active,tenantid) values ('" + moveId + "','" + SqlValue(applicationId) + "','" + SqlValue(definitionId) + "','" + activeInt + "','" + tenantId + "')";

                returnCode = obj_db.Execute(strInsert);

                if (returnCode == 0)
                {
                    // Only a -1 result stops the loop; the commit choice below looks at the code
                    // of the last insert that ran.
                    foreach (string activityId in activityList)
                    {
                        strSQL = "insert into " + obj_db.datadb + "wf_move_items "+obj_db.rowlock+" (move_id,activity_id) values ('" + moveId + "','" + SqlValue(activityId) + "')";
                        returnCode = obj_db.Execute(strSQL);

                        if (returnCode == -1)
                        {
                            break;
                        }
                    }
                    if (returnCode == 0)
                    {
                        // The commit and rollback check only transactionstatus, so they also end a
                        // transaction that the caller opened.
                        if (obj_db.transactionstatus == 1)
                        {
                            obj_db.committran();
                        }
                    }
                    else
                    {
                        if (obj_db.transactionstatus == 1)
                        {
                            obj_db.rollbacktran();
                        }
                    }
                }
                else
                {
                    if (obj_db.transactionstatus == 1)
                    {
                        obj_db.rollbacktran();
                    }
                }

                return returnCode;
            }
            catch (Exception x)
            {
                // Any exception, including the validation and duplicate ones, rolls back whatever
                // transaction is open.
                if (obj_db.transactionstatus == 1)
                {
                    obj_db.rollbacktran();
                }
                errorlogger.logerror(x, x.StackTrace);
                return returnCode;
            }
        }

        /// <summary>
        /// Returns the activity ids saved for a move. A nonzero GetDataSet code is turned into an
        /// exception and the method returns null, not an empty list, so LoadMoveSettings can set
        /// activityList to null.
        /// </summary>
        private List<string> GetActivityListForMove(string moveId)
        {
            List<string> objActivityList = new List<string>();
            string strSQL = string.Empty;
            DataSet objDataSet = null;
            try
            {
                strSQL = "select wf_move_items.activity_id from " + obj_db.datadb + "wf_move_items where move_id='" + SqlValue(moveId) + "' ";
                int returnCode = obj_db.GetDataSet(strSQL, out objDataSet);
                if (returnCode != 0)
                {
                    throw new Exception("Error in geting move activity " + strSQL);
                }
                if (objDataSet != null && objDataSet.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow activity in objDataSet.Tables[0].Rows)
                    {
                        string activityId = string.Empty;
                        activityId = Convert.ToString(activity["activity_id"]);
                        objActivityList.Add(activityId);
                    }
                }

                return objActivityList;
            }
            catch (Exception x)
            {
                errorlogger.logerror(x, x.StackTrace);
                objActivityList = null;
                return null;
            }
        }

        /// <summary>
        /// Replaces a move by deleting its config and items and adding them again from obj_move.
        /// AddMoveActivity creates a new move id, so the move's id changes after an update. Because
        /// the delete happens first, the duplicate check no longer sees the old row.
        /// </summary>
        public int UpdateMoveSettings(WfMove obj_move)
        {
            int returnCode = -1;

            try
            {
                string moveId = obj_move.moveId;

                // Opened before the delete so that AddMoveActivity finds transactionstatus 1 and
                // works inside it; AddMoveActivity commits or rolls back that same transaction
                // itself, so the checks below act only if it is still open.
                obj_db.begintran();
                returnCode = DeleteMoveSettings(moveId);

                if (returnCode == 0)
                {
                    returnCode = AddMoveActivity(obj_move);

                    if (returnCode == 0)
                    {
                        if (obj_db.transactionstatus == 1)
                        {
                            obj_db.committran();
                        }
                    }
                    else
                    {
                        if (obj_db.transactionstatus == 1)
                        {
                            obj_db.rollbacktran();
                        }
                    }

                }
                else
                {
                    if (obj_db.transactionstatus == 1)
                    {
                        obj_db.rollbacktran();
                    }
                }
                return returnCode;
            }
            catch (Exception x)
            {
                errorlogger.logerror(x, x.StackTrace);
                if (obj_db.transactionstatus == 1)
                {
                    obj_db.rollbacktran();
                }
                return returnCode;
            }
        }

        /// <summary>
        /// Sets the active column of one move to 1 or 0 and returns Execute's code; a blank id or
        /// any exception gives -1, and no transaction is managed here.
        /// </summary>
        public int UpdateMoveStatus(WfMove wfmove)
        {
            string strSQL = string.Empty;
            int activeInt = 0;
            try
            {
                if (wfmove.activeStatus) { activeInt = 1; }

                if (string.IsNullOrWhiteSpace(wfmove.moveId))
                {
                    throw new Exception("move id empty on move active status updata");
                }

                strSQL = " update " + obj_db.datadb + "wf_move_config "+obj_db.rowlock+" set active='" + activeInt + "' where move_id='" + SqlValue(wfmove.moveId) + "'";

                return obj_db.Execute(strSQL);

            }

            catch (Exception x)
            {
                errorlogger.logerror(x, x.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Counts config rows for the application and definition in the current tenant and sets
        /// isExist when the count is above zero. It returns GetSingleValue's code or -1, and
        /// isExist stays false on any failure.
        /// </summary>
        private int checkMoveSettingExists(string applicationId, string definitionId, out bool isExist)
        {
            isExist = false;
            string rowCount = string.Empty;
            string strSQL = string.Empty;
            try
            {
                strSQL = "select count(*) from " + obj_db.datadb + "wf_move_config where appl_id='" + SqlValue(applicationId) + "' and process_id='" + SqlValue(definitionId) + "' and tenantid='"+obj_db.tenantid+"'";

                int returncode = obj_db.GetSingleValue(strSQL, 0, ref rowCount);

                // A blank count is read as no rows; e.g. "2" parses to 2 and marks the setting as
                // existing.
                if (!string.IsNullOrWhiteSpace(rowCount) && Convert.ToInt32(rowCount) > 0)
                {
                    isExist = true;
                }
                return returncode;
            }
            catch (Exception x)
            {
                errorlogger.logerror(x, x.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Deletes the item rows first and the config row only when that delete returns 0. It opens
        /// no transaction itself, so atomicity depends on the caller, as in UpdateMoveSettings.
        /// </summary>
        public int DeleteMoveSettings(string moveId)
        {
            int returnCode = -1;
            string strSQL = string.Empty, stMovetInit = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(moveId))
                {
                    throw new Exception("moveId empty to update/remove move settings");
                }

                stMovetInit = "delete from  " + obj_db.datadb + "wf_move_items "+obj_db.rowlock+" where move_id='" + SqlValue(moveId) + "'";
                returnCode = obj_db.Execute(stMovetInit);

                if (returnCode == 0)
                {
                    strSQL = "delete from " + obj_db.datadb + "wf_move_config "+obj_db.rowlock+" where move_id='" + SqlValue(moveId) + "'";
                    returnCode = obj_db.Execute(strSQL);

                    return returnCode;
                }

                return returnCode;
            }
            catch (Exception x)
            {
                errorlogger.logerror(x, x.StackTrace);
                return returnCode = -1;
            }
        }

        /// <summary>
        /// Turns the rows from GetActivityBydefinitionInApplication into Activity objects.
        /// activityList stays null when the query fails or finds nothing, so callers must test for
        /// null, not for an empty list; the return code is the query's.
        /// </summary>
        public int GetActivityList(string applicationId,string packageId, out List<Activity> activityList)
        {
            int returnCode = -1;
            DataSet objDS = null;
            activityList = null;

            try
            {
                returnCode = GetActivityBydefinitionInApplication(applicationId, packageId, out objDS);

                if (returnCode == 0)
                {
                    if (objDS != null && objDS.Tables[0].Rows.Count > 0)
                    {
                        activityList = new List<Activity>();

                        for (int i = 0; i < objDS.Tables[0].Rows.Count; i++)
                        {

                            Activity act = new Activity();
                            act.activityId = objDS.Tables[0].Rows[i]["activity_id"].ToString();
                            act.activityName = objDS.Tables[0].Rows[i]["activity_name"].ToString();
                            activityList.Add(act);
                            act = null;

                        }


                    }
                }

            }
            catch (Exception x)
            {
                obj_db.rollbacktran();
                errorlogger.logerror(x, "GetActivityBydefinitionInApplication : " + x.StackTrace);
            }
            return returnCode;
        }

        /// <summary>
        /// Selects the distinct activities of the package's definition that have a work item with
        /// workitem_status other than 1 in one of the package's instances and that appear in an
        /// active move setting for the given application. Several work items on one activity
        /// collapse into one row through distinct.
        /// </summary>
        private int GetActivityBydefinitionInApplication(string applicationId,string packageId, out DataSet activityList)
        {
            int returnCode = -1;
            string strSQL = string.Empty;
            activityList = null;

            try
            {
                strSQL = "select distinct wf_definition_activity.activity_id,wf_definition_activity.activity_name from " + obj_db.datadb + "wf_package inner join " + obj_db.datadb + "wf_instance "+obj_db.nolock+" on " +
                     " wf_package.package_id = '" + SqlValue(packageId) + "' and wf_instance.package_id = wf_package.package_id inner join  " + obj_db.datadb + "wf_workitem  "+obj_db.nolock+"  on wf_workitem.instance_id = " +
                     " wf_instance.instance_id  and wf_workitem.workitem_status <> 1 inner join " + obj_db.datadb + "wf_definition_activity   " + obj_db.nolock + 
                     "  on   wf_workitem.activity_id = wf_definition_activity.activity_id and wf_definition_activity.process_id = wf_package.definition_id inner join " + obj_db.datadb + "wf_move_config "+obj_db.nolock+" on " +
                     " wf_move_config.process_id = wf_package.definition_id " +
                     " and appl_id = '" + SqlValue(applicationId) + "' and active = 1 and tenantid = '" + obj_loggedinuser.tenantid + "' inner join " + obj_db.datadb + "wf_move_items "+obj_db.nolock+" on " +
                     " wf_move_config.move_id = wf_move_items.move_id and wf_definition_activity.activity_id = wf_move_items.activity_id";

                returnCode = obj_db.GetDataSet(strSQL, out activityList);
                return returnCode;
            }
            catch (Exception x)
            {
                obj_db.rollbacktran();
                errorlogger.logerror(x, "GetActivityBydefinitionInApplication : " + x.StackTrace);
                return returnCode;
            }
        }

        private bool IsDisposed;
        /// <summary>
        /// Only the explicit path clears the db and user references and marks the object disposed;
        /// the finalizer passes false, so it changes nothing.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {

            if (!IsDisposed)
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

        ~MoveSetting()
        {
            Dispose(false);
        }

        
    }
}
