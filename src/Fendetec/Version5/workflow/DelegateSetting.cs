/*
 * Manages delegation schedules for workflow definitions. It builds the data a delegation form
 * needs (tenant users, definitions and applications) and creates, edits, loads and deletes
 * delegation records through the designate class. Callers must set db and loggeduser first,
 * because every method reads obj_db and obj_loggedinuser. Saving and editing first call
 * CheckDesignateExists, which counts overlapping active schedules with hand-built SQL, and they
 * return 64 when it finds one. The data methods return 0 on success, log failures through
 * errorlogger and catch their own exceptions, returning the last status they hit.
 */
using System;
using System.Collections.Generic;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Version5.Collection;
using System.Data;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using Fendetec.Workflow;
using System.Linq;
using Fendetec.Version5.User;
using System.Globalization;
namespace Fendetec.Version5.workflow
{
    public class DelegateSetting
    {
        /// <summary>
        /// Shared database handle, also exposed through the db property; each designate, userlist
        /// and Collection helper created here is given this same instance.
        /// </summary>
        public karomidb obj_db;
        /// <summary>
        /// Current user, also exposed through loggeduser. It supplies localeid for def_columns and
        /// userculture in GetDelegateItem, so it must be non-null before those are used.
        /// </summary>
        public user obj_loggedinuser;
        public DelegateSetting()
        {

        }

        /// <summary>
        /// Set only by Dispose(true), so that a second Dispose call does not clear the fields
        /// again.
        /// </summary>
        private bool IsDisposed = false;
        public karomidb db
        {
            get
            {
                return (obj_db);

            }
            set
            {
                obj_db = value;
            }
        }

        public user loggeduser
        {
            get
            {
                return (obj_loggedinuser);

            }
            set
            {
                obj_loggedinuser = value;
            }
        }

        /// <summary>
        /// Select list for LoadAllDefinitions. It reads obj_loggedinuser.localeid on each get, so
        /// it throws if the user is not set.
        /// </summary>
        public string def_columns
        {
            get
            {
                String cols = String.Empty;
                // The name column is picked per locale. A localeid of "fr" yields
                // portal_tags.lang_fr, and coalesce falls back to definition.definition_name when
                // the tag row is missing or its column is null. The result is aliased
                // definition_name so the ORDER BY and row reader use the localized text.
                cols = "coalesce(portal_tags.lang_" + obj_loggedinuser.localeid + ",definition.definition_name)as 'definition_name'" +
                        ",appl_version.appl_id, definition.definition_id,definition.definition_createdate,definition.definition_creator" +
                        ",definition.definition_mode,definition.definition_limit,definition.definition_duration,definition.definition_duration_unit" +
                        ",definition.definition_editedby,definition.definition_xml,definition.definition_version,definition.def_category" +
                        ",definition.module_linked,definition.display_type,definition.ishidden,definition.image_path" +
                        ",definition.def_description,definition.custom_scriptpath,definition.def_type,definition.cur_versionid,definition.def_versionno" +
                        ",definition.refered_dllpath";
                return cols;
            }

        }

        /// <summary>
        /// Fills a blank DelegateItem for a new delegation with all users, all definitions and the
        /// application list. The method returns the status of the last load it ran.
        /// </summary>
        public int GetDefaultDelegateData(out DelegateItem defaultDelegate)
        {
            int retval = -1;
            defaultDelegate = new DelegateItem();
            List<DelegateData> lst_users = null;
            List<DelegateData> lst_definition = null;
            List<DelegateData> delegateType = null;
            Collection.Collection collection = new Collection.Collection();
            try
                {
                collection.db = this.obj_db;
                collection.loggedinuser = this.obj_loggedinuser;
                // Users are loaded first, and definitions and applications are only fetched when
                // this succeeds. On a user failure the returned item has no lists set.
                retval = LoadAllUsers(out lst_users);
                if (retval == 0)
                {
                    defaultDelegate.allUsers = lst_users;
                    retval = LoadAllDefinitions(out lst_definition);
                    // A definition failure is only logged. The partial list is still stored and
                    // the application list still fetched, but the nonzero status is what the
                    // method returns.
                    if (retval != 0)
                    {
                        errorlogger.logmessage("Error in fetching definitions in tenant");
                    }
                        defaultDelegate.allDefinitions = lst_definition;

                    defaultDelegate.applicationList = collection.GetApplicationList();
                }
                else
                {
                    errorlogger.logmessage("Error in fetching users in tenant");
                }
                // Nulling these locals drops only the local references. The lists stay reachable
                // through defaultDelegate.
                if (lst_definition != null)
                {
                    lst_definition = null;
                }
                if (lst_users != null)
                {
                    lst_users = null;
                }
                if ((delegateType != null))
                {
                    delegateType = null;
                }

            }
            catch (System.Exception ex)
            {
                errorlogger.logerror(ex, "GetDefaultDelegateData :: " + ex.Message);


            }
            return retval;
        }

        /// <summary>
        /// Creates a new delegation from the form item. It returns 0 on success, 64 when an
        /// overlapping active schedule already exists, or the failing step's status otherwise.
        /// </summary>
        public int SaveDelegateItem(DelegateItem delegateItem)
        {

            int retval = -1;
            Int32 strStatus;
            String strnewid = String.Empty;
            try
                {
                int CountVal;
                designate obj_delegate = new designate();
                obj_delegate.db = this.obj_db;
                obj_delegate.loggedinuser = this.obj_loggedinuser;

                // Only the exact string "on" activates the record. "On", "off", an empty string or
                // null all give 0.
                if (delegateItem.activeStatus == "on")
                {
                    strStatus = 1;
                }
                else
                {
                    strStatus = 0;
                }
                // Passes 1 as the status, so only active schedules are compared whatever the new
                // item's status is. The empty id means no existing record is excluded from the
                // count.
                retval = CheckDesignateExists(delegateItem.delegateFromUser, delegateItem.delegateToUser, delegateItem.delegateFromDate, delegateItem.delegateToDate, delegateItem.selectedDefinition, 1, "",out CountVal);
                if (retval == 0)
                {
                    // The record is added only when both overlap queries counted zero rows.
                    if (CountVal == 0)
                    {
                        // add fills strnewid with the new record's id, which assignusers then
                        // needs to link the delegate-to user.
                        retval = obj_delegate.add(delegateItem.delegateFromUser, delegateItem.delegateFromDate, delegateItem.delegateToDate, delegateItem.selectedDefinition, strStatus, ref strnewid);
                        if (retval == 0)
                        {
                            // When add succeeds but returns no id, no user is assigned and retval
                            // stays 0.
                            if ((strnewid != null) && (strnewid != ""))
                            {
                                retval = obj_delegate.assignusers(strnewid, delegateItem.delegateToUser);
                                if (retval != 0)
                                {
                                    errorlogger.logmessage("error in assigning user to designate");
                                }
                            }
                        }
                        else
                        {
                            errorlogger.logmessage("error in adding designate");
                        }
                    }
                    else
                    {
                        // The value 64 tells the caller an overlapping schedule was found. It is
                        // separate from the database-error statuses.
                        retval = 64;
                        errorlogger.logmessage("error in adding designate");
                    }
                }
                obj_delegate.Dispose();
                if (obj_delegate != null)
                    obj_delegate = null;
            }
            catch (System.Exception ex)
            {
                errorlogger.logerror(ex, "SaveDelegateItem :: " + ex.Message);
            }
            return retval;
        }


        /// <summary>
        /// Updates an existing delegation inside one database transaction. The transaction covers
        /// the overlap check, the edit and the replacement of assigned users, and it commits only
        /// when all of them return 0.
        /// </summary>
        public int EditDelegateItem(DelegateItem delegateItem)
        {
            int retval = -1;
            int isactivate;
            int intType;
            string strnewid = String.Empty;
            int intduplicatecount = 0;
            try
                {
                designate objDesignate = new designate();
                objDesignate.db = this.obj_db;
                objDesignate.loggedinuser = this.obj_loggedinuser;


                // The record must be loaded first because edit, truncateusers and assignusers act
                // on the loaded designate. If load succeeds but ifexists is false, the method logs
                // and returns load's 0.
                retval = objDesignate.load(delegateItem.delegateID);
                if (retval == 0)
                {
                    if (objDesignate.ifexists)
                    {
                        strnewid = Convert.ToString(delegateItem.delegateID);
                        if (delegateItem.activeStatus == "on")
                        {
                            isactivate = 1;
                        }
                        else
                        {
                            isactivate = 0;
                        }
                        Int32.TryParse(delegateItem.delegateType, out intType);
                        // The transaction starts before the overlap check, so every branch below
                        // must end in committran or rollbacktran.
                        obj_db.begintran();
                        // Passing delegateID excludes this record from the count, so a record
                        // never overlaps with itself. For example, widening its own range from
                        // days 10–20 to days 8–20 is not counted.
                        retval = CheckDesignateExists(delegateItem.delegateFromUser, delegateItem.delegateToUser, delegateItem.delegateFromDate,
                                                      delegateItem.delegateToDate, delegateItem.selectedDefinition, 1, delegateItem.delegateID,
                                                      out intduplicatecount);

                        if (retval == 0)
                        {
                            // This returns 64 directly from inside the try after rolling back.
                            if (intduplicatecount > 0)
                            {
                                obj_db.rollbacktran();
                                retval = 64;
                                return retval;
                            }
                            retval = objDesignate.edit(delegateItem.delegateFromUser, delegateItem.delegateFromDate,
                                                       delegateItem.delegateToDate, delegateItem.selectedDefinition, isactivate);
                            if (retval == 0)
                            {
                                if ((strnewid != null) && (strnewid != ""))
                                {
                                    // Assigned users are replaced, not merged. All current
                                    // assignments are removed, then the single delegate-to user is
                                    // added. A failure in either step rolls back the edit too.
                                    retval = objDesignate.truncateusers(strnewid);
                                    if (retval == 0)
                                    {
                                        retval = objDesignate.assignusers(strnewid, delegateItem.delegateToUser);
                                        if (retval == 0)
                                        {
                                            obj_db.committran();
                                        }
                                        else
                                        {
                                            obj_db.rollbacktran();
                                            errorlogger.logmessage("error in assigning user to designate");
                                        }
                                    }
                                    else
                                    {
                                        obj_db.rollbacktran();
                                        errorlogger.logmessage("error in deleting already assigned users to designate");
                                    }
                                }
                                else
                                {
                                    errorlogger.logmessage("Desingate Id is null");
                                    obj_db.rollbacktran();
                                }
                            }
                            else
                            {
                                obj_db.rollbacktran();
                            }
                        }
                        else
                        {
                            obj_db.rollbacktran();
                            errorlogger.logmessage("error in editing designate");
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("Error in delegate item doesnot exists");
                    }
                }
                else
                {
                    errorlogger.logmessage("Error in loading delegate item");
                }
                objDesignate.Dispose();
                if (objDesignate != null)
                    objDesignate = null;
            }
            catch (System.Exception ex)
            {
                errorlogger.logerror(ex, "EditDelegateItem :: " + ex.Message);
            }
            return retval;
        }
        /// <summary>
        /// Loads one delegation for display, with the same user, definition and application lists
        /// as GetDefaultDelegateData plus the saved values. The finally block disposes the
        /// Collection helper on both the normal and the exception return.
        /// </summary>
        public int GetDelegateItem(string desginateID, out DelegateItem delegateItem)
        {
            Fendetec.Version5.Collection.Collection fendetecCollection = new Fendetec.Version5.Collection.Collection();
            int retval = -1;
            string strDesginateID = String.Empty;
            string alloteduserid = String.Empty;
            string strname = String.Empty;
            delegateItem = new DelegateItem();
            List<DelegateData> lst_users = null;
            List<DelegateData> lst_definition = null;
            List<DelegateData> delegateType = null;
            try
            {
                fendetecCollection.db = this.db;
                fendetecCollection.loggedinuser = this.loggeduser;
                designate objDesignate = new designate();
                objDesignate.db = this.obj_db;
                objDesignate.loggedinuser = this.obj_loggedinuser;
                retval = objDesignate.load(desginateID);
                if (retval == 0)
                {
                    UserJson json = new UserJson();
                    json.db = this.db;
                    json.loggedinuser = this.loggeduser;
                    CultureInfo culture = new CultureInfo(loggeduser.userculture);
                    // Dates are reformatted as two-digit day, abbreviated month and four-digit
                    // year. ToString is given no culture here, so the month abbreviation follows
                    // the current thread culture. A value Convert.ToDateTime cannot parse throws
                    // and is caught below.
                    if (objDesignate.fromdate != null)
                    {
                        DateTime? dt = Convert.ToDateTime(objDesignate.fromdate);
                        delegateItem.delegateFromDate = dt.Value.ToString("dd-MMM-yyyy");
                    }
                    if (objDesignate.todate != null)
                    {
                        DateTime? dt = Convert.ToDateTime(objDesignate.todate);
                        delegateItem.delegateToDate = dt.Value.ToString("dd-MMM-yyyy");
                    }
                    // The record's creator is shown as the user who delegates, matching
                    // SaveDelegateItem, which passes delegateFromUser as the first argument of
                    // add.
                    delegateItem.delegateFromUser = objDesignate.creator;
                    delegateItem.selectedDefinition = objDesignate.itemid;
                    delegateItem.delegateID = objDesignate.id;
                    // Maps the stored flag back to the form's "on"/"off" text, the reverse of the
                    // mapping in SaveDelegateItem and EditDelegateItem.
                    if (objDesignate.isactivate == 1)
                    {
                        delegateItem.activeStatus = "on";
                    }
                    else
                    {
                        delegateItem.activeStatus = "off";
                    }
                    delegateItem.applicationList = fendetecCollection.GetApplicationList();
                    retval = LoadAllUsers(out lst_users);
                    if (retval == 0)
                    {
                        delegateItem.allUsers = lst_users;
                        retval = LoadAllDefinitions(out lst_definition);
                        if (retval == 0)
                        {
                            delegateItem.allDefinitions = lst_definition;
                            // A failed lookup is only logged. delegateToUser is then set to the
                            // empty string that GetAssignedUsers starts with.
                            retval = GetAssignedUsers(ref objDesignate, out alloteduserid);
                            if (retval != 0)
                            {

                                errorlogger.logmessage("Error in fetching assigned user");
                            }
                            delegateItem.delegateToUser = alloteduserid;
                        }
                        else
                        {
                            errorlogger.logmessage("Error in fetching definitions in tenant");
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("Error in fetching users in tenant");
                    }
                    if (lst_definition != null)
                    {
                        lst_definition = null;
                    }
                    if (lst_users != null)
                    {
                        lst_users = null;
                    }
                    if ((delegateType != null))
                    {
                        delegateType = null;
                    }

                }
                else
                {
                    errorlogger.logmessage("error in adding designate");
                }
                objDesignate.Dispose();
                if (objDesignate != null)
                    objDesignate = null;

                // Returning inside try still runs the finally block, so the Collection helper is
                // disposed before the caller gets retval.
                return retval;
            }
            catch (System.Exception ex)
            {
                errorlogger.logerror(ex, "SaveDelegateItem :: " + ex.Message);
                return retval;
            }
            finally
            {
                fendetecCollection.Dispose();
                fendetecCollection = null;
            }
        }
        /// <summary>
        /// Loads the delegation by id and deletes it only if the load succeeded. It returns the
        /// load or delete status.
        /// </summary>
        public int DeleteDelegateItem(string desginateID)
        {
            int retval = -1;
            string strDesginateID = String.Empty;
            string strname = String.Empty;
            try
            {
                designate objDesignate = new designate();
                objDesignate.db = this.obj_db;
                objDesignate.loggedinuser = this.obj_loggedinuser;
                retval = objDesignate.load(desginateID);
                if (retval == 0)
                {
                    retval = objDesignate.delete();
                    if (retval != 0)
                    {
                        errorlogger.logmessage("error in deleteing designate item");
                    }
                }
                else
                {
                    errorlogger.logmessage("error in loading designate");
                }
                objDesignate.Dispose();
                if (objDesignate != null)
                    objDesignate = null;


            }
            catch (System.Exception ex)
            {
                errorlogger.logerror(ex, "DeleteDelegateItem :: " + ex.Message);
            }
            return retval;
        }


        /// <summary>
        /// Lists every user returned by userlist.getitems with an empty filter. Each row maps to id
        /// (user_kid), name (user_lastname only) and mail id.
        /// </summary>
        public int LoadAllUsers(out List<DelegateData> userList)
        {
            // The list is created before the try, so the out value is never null. On failure or
            // zero rows it is empty, and zero rows still return 0.
            userList = new List<DelegateData>();
            DataSet allUser = null;
            int returnValue = -1;
            try
                {

                userlist AllUserlist = new userlist();
                AllUserlist.db = obj_db;
                AllUserlist.loggedinuser = obj_loggedinuser;
                returnValue = AllUserlist.getitems("", ref allUser);
                if (returnValue == 0)
                {
                    if (allUser != null)
                    {
                        // Only the first table of the DataSet is read, and a DataSet with no
                        // tables would throw IndexOutOfRange, which the catch logs.
                        if (allUser.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < allUser.Tables[0].Rows.Count; i++)
                            {
                                DelegateData userItem = new DelegateData();
                                userItem.elementID = allUser.Tables[0].Rows[i]["user_kid"].ToString();
                                userItem.elementName = allUser.Tables[0].Rows[i]["user_lastname"].ToString();
                                userItem.userMailId = allUser.Tables[0].Rows[i]["user_mailid"].ToString();
                                userList.Add(userItem);
                                userItem = null;
                            }
                        }
                        // The DataSet is cleared and disposed only when it was returned. The null
                        // check after this only resets the local reference.
                        allUser.Clear();
                        allUser.Dispose();
                    }

                }
                else
                {
                    errorlogger.logmessage("Unable to get all users");
                }
                if (allUser != null)
                {
                    allUser = null;
                }
                AllUserlist.Dispose();
                if (AllUserlist != null)
                    AllUserlist = null;

            }
            catch (System.Exception ex)
            {
                errorlogger.logerror(ex, "loadAllUsers :: " + ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// Lists the tenant's workflow definitions for the definition picker, mapping each row to
        /// id, localized name and owning application id.
        /// </summary>
        private int LoadAllDefinitions (out List<DelegateData> definitionList)
        {
            definitionList = new List<DelegateData>();
            DataSet allDefinition = null;
            int returnValue = -1;
            string StrQuery = string.Empty;
            try
            {
                definitionlist objDeflist = new definitionlist();
                objDeflist.db = obj_db;
                objDeflist.loggedinuser = obj_loggedinuser;
                 
                // The joins keep definitions linked through appl_link_data with object_type '9001'
                // to an application version mapped to this tenant, whose creator exists in
                // portal_user. The left join on portal_tags keeps definitions that have no name
                // tag. A definition linked to several versions of this tenant appears once per
                // version.
                StrQuery = "Select " + def_columns + " from " + obj_db.datadb + "wf_definition definition " + obj_db.nolock +
                             " inner join  " + obj_db.datadb + "appl_link_data " + obj_db.nolock + " " +
           " on definition.definition_id = appl_link_data.link_data and appl_link_data.object_type = '9001'" +
           " inner join  " + obj_db.datadb + "appl_tenant_map " + obj_db.nolock + " on appl_tenant_map.tenant_id = '" + obj_db.tenantid + "' and appl_link_data.version_id = appl_tenant_map.appl_versionid " +
           " inner join " + obj_db.datadb + "portal_user " + obj_db.nolock + " " +
           " on  definition.definition_creator= portal_user.user_kid" +
           " left outer join " + obj_db.datadb + "portal_tags as portal_tags " + obj_db.nolock + "  on " +
           " portal_tags.object_id = definition.definition_id and portal_tags.tag_name = 'DEFINITION_NAME' " +
           " inner join " + obj_db.datadb + "appl_version " + obj_db.nolock + " on appl_link_data.version_id = appl_version.version_id" +
           " order by definition_name";
            // The query runs directly on obj_db. The tenant id is concatenated unescaped, unlike
            // the values in CheckDesignateExists, which go through SqlText.
            returnValue = obj_db.GetDataSet(StrQuery, out allDefinition);

                if (returnValue == 0)
                {
                    if (allDefinition != null)
                    {
                        if (allDefinition.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < allDefinition.Tables[0].Rows.Count; i++)
                            {
                                DelegateData defItem = new DelegateData();
                                defItem.elementID = allDefinition.Tables[0].Rows[i]["definition_id"].ToString();
                                // Holds the localized name from def_columns, or the raw definition
                                // name when no tag exists, and fixes the list's order.
                                defItem.elementName = allDefinition.Tables[0].Rows[i]["definition_name"].ToString();
                                defItem.applicationId = allDefinition.Tables[0].Rows[i]["appl_id"].ToString();
                                definitionList.Add(defItem);
                                defItem = null;
                            }
                        }
                        allDefinition.Clear();
                        allDefinition.Dispose();
                    }

                }
                else
                {
                    errorlogger.logmessage("Unable to get all definitions");
                }
                if (allDefinition != null)
                {
                    allDefinition = null;
                }
                objDeflist.Dispose();
                if (objDeflist != null)
                    objDeflist = null;
            }
            catch (System.Exception ex)
            {
                errorlogger.logerror(ex, "LoadAllDefinitions :: " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Builds the delegation type options from the delegateType enum. UpcomingRequest maps to
        /// id "0" and AllRequest to id "1"; any other enum value is skipped.
        /// </summary>
        private int LoadAllDelegateTypes (out List<DelegateData> delegateTypeList)
        {
            delegateTypeList = new List<DelegateData>();
            int returnValue = -1;
            try
                {
                // Enum.GetValues returns values in order of their underlying numbers, so that sets
                // the option order.
                foreach (delegateType ItemType in Enum.GetValues(typeof(delegateType)))
                {
                    if (ItemType == Fendetec.Workflow.delegateType.UpcomingRequest)
                    {
                        DelegateData defItem = new DelegateData();
                        defItem.elementID = "0";
                        defItem.elementName = "Upcoming Requests";
                        delegateTypeList.Add(defItem);
                        defItem = null;
                        // The status becomes 0 once at least one known type is added. An enum with
                        // neither member leaves -1 and an empty list.
                        returnValue = 0;
                    }
                    else if (ItemType == Fendetec.Workflow.delegateType.AllRequest)
                    {
                        DelegateData defItem = new DelegateData();
                        defItem.elementID = "1";
                        defItem.elementName = "All Request";
                        delegateTypeList.Add(defItem);
                        defItem = null;
                        returnValue = 0;
                    }
                }
            }
            catch (System.Exception ex)
            {
                errorlogger.logerror(ex, "LoadAllDefinitions :: " + ex.Message);
            }
            return returnValue;

        }
        /// <summary>
        /// Finds the user a loaded delegation is assigned to. The designate must already be loaded,
        /// as in GetDelegateItem.
        /// </summary>
        private int GetAssignedUsers(ref designate objDesignate, out string assignedUser)
        {
            int retVal = -1;
            DataSet dataset = null;
            assignedUser = String.Empty;
            try
                {
                retVal = objDesignate.getAssignedUsers(ref dataset);
                if (retVal == 0)
                {
                    if (dataset != null)
                    {
                        if (dataset.Tables[0].Rows.Count > 0)
                        {
                            // Only the first row's alloted_userid is used. If several users are
                            // assigned, the rest are ignored, which matches EditDelegateItem and
                            // SaveDelegateItem assigning one user.
                            assignedUser = dataset.Tables[0].Rows[0]["alloted_userid"].ToString();
                        }
                        else
                        {
                            // An empty result is logged but still returns 0, with assignedUser
                            // left as the empty string.
                            errorlogger.logmessage("Empty assigned user list");
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("Empty assigned user list");
                    }
                }
                else
                {
                    errorlogger.logmessage("Error on fetching assigned user list");
                }
            }
            catch (System.Exception ex)
            {
                errorlogger.logerror(ex, "GetAssignedUsers :: " + ex.Message);

            }
            return retVal;
        }
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal. For example,
        /// a'b becomes a''b. Null stays null, and string concatenation then inserts nothing, giving
        /// ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Counts active schedules that clash with a proposed delegation for the same definition,
        /// in two passes. It sets count and returns 0 when either pass succeeds. It returns the
        /// database status on failure, or -1 after an exception.
        /// </summary>
        private int CheckDesignateExists(string delegateFromUser, string delegateToUser, string delegateFromDate, string delegateToDate, string selectedDefinition, int delegateStatus, string delegateId, out int count)
        {
            int Status = -1;
            string countVal = string.Empty;
            string strQuery = string.Empty;
            count = 0;

            try
                {
                // The first pass counts schedules owned by either the delegating user or the
                // delegate, using the IN list on user_kid.
                strQuery = " select count(*)  from " + obj_db.datadb + "wf_user_schedule wf_user_schedule " + obj_db.nolock + " inner join " +
                    obj_db.sessiondb + "portal_user portal_user " + obj_db.nolock + " on portal_user.user_kid = wf_user_schedule.user_kid " +
                    " inner join " + obj_db.configdb + "wf_definition wf_definition " + obj_db.nolock + "on wf_definition.definition_id = wf_user_schedule.item_id " +
                    " and  wf_user_schedule.item_id = '" + SqlText(selectedDefinition) + "' and wf_user_schedule.isactivate=" + delegateStatus + " and wf_user_schedule.user_kid In ( '" + SqlText(delegateFromUser) + "','" + SqlText(delegateToUser) + "') ";
                if (delegateId != "")
                {
                    // The date test matches any overlap. For an existing range of days 10–20, a
                    // new range of days 5–12 matches because its end falls inside. Days 5–25
                    // matches because the existing start falls inside. Days 21–30 does not match.
                    // When delegateId is given, that schedule is left out through the join
                    // condition.
                    strQuery = strQuery + " and wf_user_schedule.schedule_id !='" + SqlText(delegateId) + "' where ((CONVERT(DATETIME, '" + SqlText(delegateFromDate) + "')) Between wf_user_schedule.from_date AND wf_user_schedule.to_date) or ((CONVERT(DATETIME, '" + SqlText(delegateToDate) + "'))  BETWEEN wf_user_schedule.from_date AND wf_user_schedule.to_date) or (wf_user_schedule.from_date BETWEEN CONVERT(DATETIME, '" + SqlText(delegateFromDate) + "') AND CONVERT(DATETIME, '" + SqlText(delegateToDate) + "'))";

                }
                else
                {
                    strQuery = strQuery + " where ((CONVERT(DATETIME, '" + SqlText(delegateFromDate) + "')) Between wf_user_schedule.from_date AND wf_user_schedule.to_date) or ((CONVERT(DATETIME, '" + SqlText(delegateToDate) + "'))  BETWEEN wf_user_schedule.from_date AND wf_user_schedule.to_date) or (wf_user_schedule.from_date BETWEEN CONVERT(DATETIME, '" + SqlText(delegateFromDate) + "') AND CONVERT(DATETIME, '" + SqlText(delegateToDate) + "')) ";
                }
                Status = obj_db.GetSingleValue(strQuery, 0, ref countVal);
                if (Status == 0)
                {
                    // Convert.ToInt16 throws when the count exceeds 32767 or the text is empty.
                    // The catch turns that into -1.
                    count = Convert.ToInt16(countVal);
                    // A clash in the first pass is enough, so the second query is skipped and
                    // count carries the first total.
                    if (count > 0)
                    {
                        Status = 0;
                        return Status;
                    }
                    else
                    {
                        // The second pass counts active schedules for the same definition whose
                        // assigned user in wf_user_schedule_allot is the delegating user. This
                        // catches someone who already delegates to this user over an overlapping
                        // period.
                        strQuery = " select count(*)  from " + obj_db.datadb + "wf_user_schedule wf_user_schedule " + obj_db.nolock + " inner join " +
                        obj_db.sessiondb + "portal_user portal_user " + obj_db.nolock + " on portal_user.user_kid = wf_user_schedule.user_kid " +
                        " inner join " + obj_db.configdb + "wf_definition wf_definition " + obj_db.nolock + "on wf_definition.definition_id = wf_user_schedule.item_id " +
                        " and  wf_user_schedule.item_id = '" + SqlText(selectedDefinition) + "' and wf_user_schedule.isactivate=" + delegateStatus + "" +
                        " inner join " + obj_db.sessiondb + " wf_user_schedule_allot " + obj_db.nolock + " on wf_user_schedule_allot.schedule_id=wf_user_schedule.schedule_id and wf_user_schedule_allot.alloted_userid= '" + SqlText(delegateFromUser) + "'";
                        if (delegateId != "")
                        {
                            strQuery = strQuery + " and wf_user_schedule.schedule_id !='" + SqlText(delegateId) + "' where ((CONVERT(DATETIME, '" + SqlText(delegateFromDate) + "')) Between wf_user_schedule.from_date AND wf_user_schedule.to_date) or ((CONVERT(DATETIME, '" + SqlText(delegateToDate) + "'))  BETWEEN wf_user_schedule.from_date AND wf_user_schedule.to_date) or (wf_user_schedule.from_date BETWEEN CONVERT(DATETIME, '" + SqlText(delegateFromDate) + "') AND CONVERT(DATETIME, '" + SqlText(delegateToDate) + "'))";

                        }
                        else
                        {
                            strQuery = strQuery + " where ((CONVERT(DATETIME, '" + SqlText(delegateFromDate) + "')) Between wf_user_schedule.from_date AND wf_user_schedule.to_date) or ((CONVERT(DATETIME, '" + SqlText(delegateToDate) + "'))  BETWEEN wf_user_schedule.from_date AND wf_user_schedule.to_date) or (wf_user_schedule.from_date BETWEEN CONVERT(DATETIME, '" + SqlText(delegateFromDate) + "') AND CONVERT(DATETIME, '" + SqlText(delegateToDate) + "')) ";
                        }
                        // If this query fails, the nonzero status is returned and count is parsed
                        // from countVal as it stands after the call. Callers check the status
                        // before count.
                        Status = obj_db.GetSingleValue(strQuery, 0, ref countVal);
                        count = Convert.ToInt16(countVal);
                    }


                }
                else
                {
                    errorlogger.logmessage("CheckDesignateExists: Error while Get Designate Count");
                }
            }
            catch(System.Exception ex)
            {
                Status = -1;
                errorlogger.logmessage("CheckDesignateExists Exception: " + ex.Message);
            }
            return Status;
    }

    /// <summary>
    /// Clears the database and user references when called with true. The finalizer path passes
    /// false and changes nothing.
    /// </summary>
    protected virtual void Dispose(bool disposedStatus)
    {
        if (!IsDisposed)
        {

            if (disposedStatus)
            {
                obj_loggedinuser = null;
                obj_db = null;
                // IsDisposed is set only on the true path, so a finalizer run never marks the
                // object disposed.
                IsDisposed = true;
            }
        }
    }
    public void Dispose()
    {
        Dispose(true);
        // Suppressing finalization after an explicit Dispose stops the destructor from later
        // calling Dispose(false).
        GC.SuppressFinalize(this);
    }
    ~DelegateSetting()
    {
        Dispose(false);
    }
}
}
