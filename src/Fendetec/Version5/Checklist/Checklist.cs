/*
 * Stores and reads checklist items and checklist groups in SQL tables through the karomidb object
 * held in db. Each statement is built as a string, and quoted values have their single quotes
 * doubled. Writes that touch several tables open a transaction on that object, roll it back on the
 * first nonzero result and commit only when every statement returned 0. This covers saving or
 * editing an item with its collection rows, and saving or editing a group with its links. Methods
 * return 0 for success and 60 when the name check finds a clash; other values mean failure and are
 * logged. Reading methods fill an out list that starts empty, and db and loggeduser must be set
 * before any call.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Version5.Session;
using System.Data.SqlClient;
namespace Fendetec.Version5.Checklist
{
    /// <summary>
    /// State is only the two references below; every method reads them, so they act as required
    /// setup rather than per-call arguments.
    /// </summary>
    public class Checklist 
    {
        /// <summary>
        /// Database handle behind the db property; the methods use the field and the property
        /// interchangeably, and both reach the same object.
        /// </summary>
        private karomidb obj_db;
        /// <summary>
        /// Current user, whose user_kid is written as addedby and passed to getuniquenumber, and
        /// whose tenantid is stored on new items and groups.
        /// </summary>
        private user obj_user;

        public Checklist()
        {
        }

        /// <summary>
        /// Must be assigned before any method runs, since every query and transaction call goes
        /// through it.
        /// </summary>
        public karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }

        /// <summary>
        /// Must be assigned before SaveChecklist or SaveChecklistGroup, which read its user_kid and
        /// tenantid.
        /// </summary>
        public user loggeduser
        {
            get { return obj_user; }
            set { obj_user = value; }
        }

        /// <summary>
        /// Escapes single quotes of a value placed inside a quoted SQL literal
        /// </summary>
        private static string sqlescape(string value)
        {
            // Doubling each quote keeps a value such as O'Neil inside its literal as 'O''Neil'. A
            // null value stays null, and concatenating null into the SQL string adds nothing,
            // which leaves an empty literal.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Saves checklist item
        /// </summary>
        /// <returns>Returns 0 on success -1 on Error</returns>
        public int SaveChecklist(ChecklistItem newItem)
        {
            // Starts as failure, so an exception thrown before the first query reaches the catch
            // and returns -1.
            int returncode = -1;
            bool boolstatus = false;

            // Receives the count query result as text, which Convert.ToInt16 turns into a number
            // below.
            string count = string.Empty;




            try
            {
                // Trim runs before encoding, so " Box " and "Box" count as the same name, and the
                // duplicate check and the insert both use the same encoded form. A null name or
                // display name throws into the catch.
                newItem.checklistName = glbfunctions.encodexml(newItem.checklistName.Trim());
                newItem.checklistDisplayName = glbfunctions.encodexml(newItem.checklistDisplayName.Trim());
                // Names must be unique across the whole table rather than per tenant, since the
                // count has no tenant condition.
                string sql = "select count(*) as count from " + obj_db.datadb + " artwork_checklistitems " + obj_db.nolock + " where name='" + newItem.checklistName.Replace("'", "''") + "'";
                returncode = db.GetSingleValue(sql, 0, ref count);
                // A count of 0 takes the insert path, and any positive count returns 60 below. If
                // count is still empty, Convert.ToInt16 throws FormatException and the catch
                // returns the code from GetSingleValue.
                if (Convert.ToInt16(count) <= 0)
                {
                    // The id is generated before any insert so the same value can be written to
                    // artwork_checklistitems and to every checklist_collection row.
                    newItem.checklistId = glbfunctions.getuniquenumber(loggeduser.user_kid, obj_db);

                    // Status is on only for the text ON in any letter case, such as on or On. Any
                    // other value, including true, stores False, and a null status throws into the
                    // catch.
                    if (newItem.checklistStatus.ToUpper() == "ON")
                    {
                        boolstatus = true;

                    }

                    // The displayname and description literals carry the N prefix so Unicode text
                    // is kept, and addeddate comes from the database clock via GETDATE.
                    sql = "insert into " + obj_db.datadb + " artwork_checklistitems " + obj_db.rowlock + " (checklistid,name,displayname,status,description,addedby,addeddate,tenant_id) values ('" + newItem.checklistId.Replace("'", "''") + "','" + newItem.checklistName.Replace("'", "''") + "',N'" + newItem.checklistDisplayName.Replace("'", "''") + "','" + boolstatus.ToString() + "',N'" + newItem.checklistDescription.Replace("'", "''") + "','" + loggeduser.user_kid + "',GETDATE(),'"+loggeduser.tenantid+"')";

                    // One transaction covers the item row and all its collection rows, so a later
                    // failure removes the item too.
                    obj_db.begintran();
                

                    returncode = db.Execute(sql);
                    // A nonzero result from the item insert ends the save before any collection
                    // row is written.
                    if (returncode != 0)
                    {
                        obj_db.rollbacktran();
                        errorlogger.logmessage("SaveChecklist ==> Error while inserting Checklist item in artwork_checklistitems ");
                        return returncode;
                    }
                    // Writes one checklist_collection row per security entry. Entries whose
                    // collectionIds is null are skipped, and an empty list still writes a row with
                    // an empty collectionitems value.
                    foreach (ChecklistSecurity item in newItem.security)
                    {
                        // Stops at the first failed collection insert so that the check after the
                        // loop rolls everything back.
                        if (returncode != 0) break;
                        if (item.collectionIds != null)
                        {
                            string collections=string.Empty;

                            // A list holding the fixed id 0010000000000001 is accepted only when
                            // that id is alone. With it plus any other id, the whole save is
                            // rolled back and -1 returned, even if earlier entries were already
                            // inserted.
                            if ((item.collectionIds.Contains("0010000000000001")) && (item.collectionIds.Count > 1))
                            {
                                obj_db.rollbacktran();
                                errorlogger.logmessage("SaveChecklist ==> It has everyone group and other group also selected");
                                returncode = -1;
                                return returncode;
                            }


                            // Joins the ids with commas and no spaces, putting a comma before
                            // every id but the first; ids A, B and C give A,B,C, which
                            // GetChecklistSecurity later splits apart again.
                            foreach (var items in item.collectionIds)
                            {
                              
                                if ((collections != string.Empty) && (collections != null))
                                {
                                    collections = collections + ",";
                                }
                                collections = collections + items;
                            }

                            // All ids of one security entry go into a single row as the joined
                            // text, not one row per id.
                            sql = "insert into " + obj_db.datadb + " checklist_collection " + obj_db.rowlock + " (checklistid,collectionitems) values ('" + newItem.checklistId.Replace("'", "''") + "',N'" + collections.Replace("'", "''") + "')";

                            returncode = db.Execute(sql);
                        
                        }
                      


                    }
                    // Catches a failure from the last insert of the loop, or from the insert that
                    // ended it through break.
                    if (returncode != 0)
                    {
                        obj_db.rollbacktran();
                        errorlogger.logmessage("SaveChecklist ==> Error while inserting Checklist Security in artwork_checklistsecurity ");
                        return returncode;
                    }
                    // Reached only when every insert returned 0; returncode is then 0 and is
                    // returned below.
                    obj_db.committran();

                }
                else
                {
                    // 60 marks a name clash; no transaction was opened on this path.
                    returncode = 60;
                    errorlogger.logmessage("SaveChecklist ==> This Checklist Already Exists ");
                    return returncode;
                }
            }
            catch (Exception ex)
            {
                // Rolls back and logs, then returns the last code assigned, which is -1 if the
                // exception came before the first query.
                obj_db.rollbacktran();
                errorlogger.logerror(ex);
                return returncode;
            }
            return returncode;
        }

        //Edit Checklist
        public int EditChecklist(ChecklistItem editItem)
        {
            string count = string.Empty;
            int returncode = -1;
            bool boolstatus = false;
            // Hold the encoded name and display name that the update below writes.
            String name = glbfunctions.encodexml(editItem.checklistName);
            String dispName = glbfunctions.encodexml(editItem.checklistDisplayName);
            try
            {
                // Counts other items with the same name while excluding this item's own id, so
                // saving an item under its current name passes the check.
                string sql = "select count(*) as count from " + obj_db.datadb + " artwork_checklistitems " + obj_db.nolock + " where name='" + editItem.checklistName.Replace("'", "''") + "' and " + " checklistid!='" + sqlescape(editItem.checklistId) + "'";
                returncode = db.GetSingleValue(sql, 0, ref count);
                // Only an exact count of 0 continues; any other count reaches the throw in the
                // else branch.
                if (Convert.ToInt16(count) == 0)
                {
                    if (editItem.checklistStatus.ToUpper() == "ON")
                    {
                        boolstatus = true;

                    }
                    // Rewrites name, display name, status and description by checklistid. Tenant,
                    // addedby and addeddate stay as first saved.
                    sql = "update " + obj_db.datadb + " artwork_checklistitems " + obj_db.rowlock + " set name='" + name.Replace("'","''") + "' , displayname=N'" + dispName.Replace("'","''") + "' , status='" + boolstatus.ToString() + "' , description=N'" + editItem.checklistDescription.Replace("'","''") + "' where checklistid='" + sqlescape(editItem.checklistId) + "'";
                    
                    // The transaction spans the update, the deletion of old collection rows and
                    // the inserts of new ones, so the item never keeps a partly replaced set.
                    obj_db.begintran();
                    returncode = db.Execute(sql);
                    if (returncode != 0)
                    {
                        obj_db.rollbacktran();
                        errorlogger.logmessage("EditChecklist ==> Error while updating Checklist item in artwork_checklistitems ");
                        return returncode;
                    }

                    // Removes every existing collection row for the item before writing the new
                    // set, so editing replaces rather than merges. An empty security list leaves
                    // the item with no collection rows.
                    sql = "Delete from " + obj_db.datadb + " checklist_collection " + obj_db.rowlock + " where checklistid='" + sqlescape(editItem.checklistId) + "'";
                    returncode = obj_db.Execute(sql);
                    if (returncode != 0)
                    {
                        obj_db.rollbacktran();
                        errorlogger.logmessage("EditChecklist ==> Error while deleting Checklist security while editing in checklist_collection ");
                        return returncode;

                    }
                    
                    // Each insert here is checked inside the loop and rolls back at once, instead
                    // of breaking out and checking after the loop.
                    foreach (ChecklistSecurity item in editItem.security)
                    {
                        if (item.collectionIds != null)
                        {
                            // Same rule as in SaveChecklist: the fixed id may only appear alone in
                            // a list. Otherwise the update and the deletion are rolled back as
                            // well, and -1 is returned.
                            if ((item.collectionIds.Contains("0010000000000001")) && (item.collectionIds.Count > 1))
                            {
                                obj_db.rollbacktran();
                                errorlogger.logmessage("EditChecklist ==> Error while inserting Checklist Security in artwork_checklistsecurity ");
                                returncode = -1;    
                                return returncode;
                            }
                            string collections = string.Empty;
                            if ((item.collectionIds.Contains("0010000000000001")) && (item.collectionIds.Count > 1))
                            {
                                obj_db.rollbacktran();
                                errorlogger.logmessage("EditChecklist ==> Error while inserting Checklist Security in artwork_checklistsecurity ");
                                returncode = -1;
                                return returncode;
                            }

                            
                            // Same comma join as in SaveChecklist, so X and Y give X,Y.
                            foreach (var items in item.collectionIds)
                            {
                                if ((collections != string.Empty) && (collections != null))
                                {
                                    collections = collections + ",";
                                }
                                collections = collections + items;
                            }
                            sql = "insert into " + obj_db.datadb + " checklist_collection " + obj_db.rowlock + " (checklistid,collectionitems) values ('" + editItem.checklistId.Replace("'", "''") + "',N'" + collections.Replace("'", "''") + "')";

                            returncode = db.Execute(sql);
                            if (returncode != 0)
                            {
                                obj_db.rollbacktran();
                                errorlogger.logmessage("EditChecklist ==> Error while inserting Checklist Security in artwork_checklistsecurity ");
                                return returncode;

                            }
                        }
                        
                    }
                    // Reached only after the update, the delete and every collection insert
                    // returned 0.
                    obj_db.committran();
                }
                else
                {
                    returncode = 60;
                    // Throwing sends the clash to the catch, which rolls back, logs the message
                    // with its stack trace and returns the 60 set just above.
                    throw new Exception("SaveChecklist ==> This Checklist Already Exists ");
                }
            }
            catch (Exception ex)
            {
                obj_db.rollbacktran();
                errorlogger.logerror(ex, ex.StackTrace);
                return returncode;
            }
            return returncode;
        }
        /// <summary>
        /// change Checklist status(enable or disable status of Checklist)
        /// </summary>
        /// <returns>Returns 0 on success -1 on Error</returns>
        public int ChangeChecklistStatus(ChecklistItem changedItem)
        {
            int returncode = -1;
            bool boolstatus = false;

            try
            {
                if (changedItem.checklistStatus.ToUpper() == "ON")
                {
                    boolstatus = true;

                }
                // Writes only the status column with one update and no transaction. ON in any
                // letter case gives True, and anything else gives False.
                string sql = "update " + obj_db.datadb + " artwork_checklistitems " + obj_db.rowlock + " set status='" + boolstatus.ToString() + "' where checklistid='" + sqlescape(changedItem.checklistId) + "'";
                returncode = db.Execute(sql);
                if (returncode != 0)
                {
                    errorlogger.logmessage("ChangeChecklistStatus ==> Error while updating Checklist status item in artwork_checklistitems ");
                    return returncode;

                }
            }
            catch (Exception ex)
            {
                // An exception is only logged; the method returns the code held at that moment,
                // which is -1 if the update never ran.
                errorlogger.logerror(ex);
            }

            return returncode;
        }
        
        /// <summary>
        /// get the security of a Checklist
        /// </summary>
        /// <returns>List of security items</returns>
        public int GetChecklistSecurity(string id, out List<ChecklistSecurity> security)
        {

            int returncode = -1;
            // Assigned first so the caller always gets a list, empty when the query fails, finds
            // nothing or throws.
            security = new List<ChecklistSecurity>();
            try
            {
                DataSet ds = new DataSet();
                // Each checklist_collection row for the item becomes one ChecklistSecurity entry,
                // matching how SaveChecklist and EditChecklist write one row per entry.
                string sql = "select collectionitems from " + obj_db.datadb + " checklist_collection " + obj_db.nolock + " where checklistid='" + sqlescape(id) + "'";

                returncode = obj_db.GetDataSet(sql, out ds);
                if (returncode == 0)
                {
                    // The return code comes from GetDataSet, so 0 with an empty list means the
                    // item has no collection rows.
                    if ((ds != null) && (ds.Tables[0] != null) && (ds.Tables[0].Rows.Count > 0))
                    {
                        
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            ChecklistSecurity checkISecurity=new ChecklistSecurity();
                            // Splits the stored comma list back into ids, so A,B gives A and B. An
                            // empty or null column gives one empty-string id rather than none.
                            string[] checklistIds = dr["collectionitems"].ToString().Split(',');

                            foreach (var id1 in checklistIds)
                            {
                               checkISecurity.collectionIds.Add(id1);
                            }
                            
                            security.Add(checkISecurity);
                        }
                    }


                }
                else
                {
                    errorlogger.logmessage("GetChecklistItems(by group id) ==> error while retriving data from db");
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }

            return returncode;

        }

        /// <summary>
        /// get a list of items in Checklist
        /// </summary>
        /// <returns>List of checklist items</returns>
        public int GetChecklistItems(out List<option> checklistItems)
        {

            int returncode = -1;
            checklistItems = new List<option>();

            try
            {
                DataSet ds = new DataSet();
                // Lists only items with status 1 that belong to the tenant held by db rather than
                // loggeduser; each row maps to an option with id, name and display name.
                string sql = "select checklistid as checklistId,name as name,displayname as displayName from " + obj_db.datadb + " artwork_checklistitems " + obj_db.nolock +
                             " where tenant_id='"+obj_db.tenantid+"' AND status=1";

                returncode = obj_db.GetDataSet(sql, out ds);
                if (returncode == 0)
                {
                    // An empty result still returns the GetDataSet code, so 0 with an empty list
                    // means no enabled items.
                    if ((ds != null) && (ds.Tables[0] != null) && (ds.Tables[0].Rows.Count > 0))
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            option item = new option();
                            item.id = dr["checklistId"].ToString();
                            item.name = dr["name"].ToString();
                            item.displayName = dr["displayName"].ToString();
                            checklistItems.Add(item);

                        }
                    }


                }
                else
                {
                    errorlogger.logmessage("GetChecklistItems ==> error while retriving data from db");
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }

            return returncode;

        }

        /// <summary>
        /// get a list of checklist Items of a particular checklist group
        /// </summary>
        /// <returns>Returns 0 on success -1 on Error</returns>
        public int GetChecklistItems(string id, out List<option> checklistItems)
        {

            int returncode = -1;
            checklistItems = new List<option>();

            try
            {
                DataSet ds = new DataSet();
                // Returns the items linked to one group through artwork_group_checklistitems. The
                // tenant and group conditions sit in the join clause and there is no status
                // filter, so disabled items linked to the group are listed too.
                string sql = "select checklistid as checklistId,name as name,displayname as displayName from " + obj_db.datadb + " artwork_checklistitems " + obj_db.nolock +
                    " inner join " + obj_db.datadb + " artwork_group_checklistitems " + obj_db.nolock +
                    " on artwork_checklistitems.checklistid = artwork_group_checklistitems.checklist_id and tenant_id='" + obj_db.tenantid + "' and artwork_group_checklistitems.checklist_group_id='"+sqlescape(id)+"'";

                returncode = obj_db.GetDataSet(sql, out ds);
                if (returncode == 0)
                {
                    if ((ds != null) && (ds.Tables[0] != null) && (ds.Tables[0].Rows.Count > 0))
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            option item = new option();
                            item.id = dr["checklistId"].ToString();
                            item.name = dr["name"].ToString();
                            item.displayName = dr["displayName"].ToString();
                            checklistItems.Add(item);

                        }
                    }


                }
                else
                {
                    errorlogger.logmessage("GetChecklistItems(group id)  ==> error while retriving data from db");
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }

            return returncode;

        }

        
        /// <summary>
        /// get the related items of a checklist group
        /// </summary>
        /// <returns>List of item</returns>
        public int GetRelatedItems(string id, out List<option> relatedItems)
        {

            int returncode = -1;
            relatedItems = new List<option>();

            try
            {
                DataSet ds = new DataSet();

                // Joins the group's related-item links to wf_definition on the definition id, so
                // the inner join leaves out a link whose definition row is absent.
                string sql = "select relateditem_id as definitionId, definition_name as displayName  from  " +
                             obj_db.datadb + " artwork_group_relateditems " + obj_db.nolock +
                             " inner join "+obj_db.datadb+" wf_definition "+obj_db.nolock+" on definition_id=relateditem_id" +
                             " where checklist_group_id='" + sqlescape(id) + "'";

                returncode = obj_db.GetDataSet(sql, out ds);
                if (returncode == 0)
                {
                    if ((ds != null) && (ds.Tables[0] != null) && (ds.Tables[0].Rows.Count > 0))
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            option item = new option();
                            item.id = dr["definitionId"].ToString();
                            // Both name and displayName take definition_name, since the query
                            // returns no separate short name.
                            item.name = dr["displayName"].ToString();
                            item.displayName = dr["displayName"].ToString();
                            relatedItems.Add(item);
                        }
                    }


                }
                else
                {
                    errorlogger.logmessage("GetRelatedItems(by group id) ==> error while retriving data from db");
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }

            return returncode;

        }


        /// <summary>
        /// get Related items
        /// </summary>
        /// <returns>List of items</returns>
        public int GetRelatedItems( out List<option> relatedItems)
        {

            int returncode = -1;
            relatedItems = new List<option>();

            try
            {
                DataSet ds = new DataSet();
               

                // Lists every definition of the tenant held by db, whether or not any group uses
                // it.
                string sql = "select definition_id as definitionId, definition_name as displayName from " +
                             obj_db.datadb + " wf_definition " + obj_db.nolock+
                             " where tenant_id='"+obj_db.tenantid+"'";

                returncode = obj_db.GetDataSet(sql, out ds);
                if (returncode == 0)
                {
                    if ((ds != null) && (ds.Tables[0] != null) && (ds.Tables[0].Rows.Count > 0))
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            option item = new option();
                            item.id = dr["definitionId"].ToString();
                            item.name = dr["displayName"].ToString();
                            item.displayName = dr["displayName"].ToString();
                            // Marks definitions already linked to some group. This runs one extra
                            // count query per row, so 20 definitions cost 21 queries.
                            item.disable = isRelatedtoGroup(item.id);
                            relatedItems.Add(item);
                        }
                    }


                }
                else
                {
                    errorlogger.logmessage("GetRelatedItems ==> error while retriving data from db");
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }

            return returncode;

        }

        /// <summary>
        /// Reports whether any group lists the definition as a related item. False is returned for
        /// no link and also for a query error or exception, so false alone does not prove the
        /// definition is unlinked.
        /// </summary>
        public bool isRelatedtoGroup(string definitionId)
        {
            bool retVal = false;
            try
            {
                string getRecords = string.Empty;
                int isRelated = 0;
                string sql = "select count(checklist_group_id) from " + obj_db.datadb + " artwork_group_relateditems " + obj_db.nolock+
                             " where relateditem_id='"+sqlescape(definitionId)+"'";
                if (obj_db.GetSingleValue(sql, 0, ref getRecords) == 0)
                {
                    // A result that does not parse leaves isRelated at 0, giving false; a count
                    // text of 2 gives true.
                    int.TryParse(getRecords, out isRelated);
                    if(isRelated>0)
                    retVal = true;
                }
                else
                {
                    errorlogger.logmessage("isRelatedtoGroup ==> error while retriving data from db");
                }
                

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Saves Checklist group item
        /// </summary>
        /// <returns>Returns 0 on success -1 on Error</returns>
        public int SaveChecklistGroup(ChecklistGroup newItem)
        {
            int returncode = -1;
            bool boolstatus = false;
            string count = String.Empty;

            try
            {
                // The group name is trimmed and encoded before both the duplicate check and the
                // insert, as for checklist items.
                newItem.groupName = glbfunctions.encodexml(newItem.groupName.Trim());
                // Group names are checked across the whole table with no tenant condition.
                string sql = "select count(*) as count from " + obj_db.datadb + " checklist_grouplist " + obj_db.nolock + " where name='" + newItem.groupName.Replace("'", "''") + "'";
                returncode = db.GetSingleValue(sql, 0, ref count);
                // Exactly 0 matching names continues; a positive count returns 60 without opening
                // a transaction.
                if (Convert.ToInt16(count) == 0)
                {
                    // The new id is generated first so the group row and both link tables share
                    // it.
                    newItem.groupId = glbfunctions.getuniquenumber(loggeduser.user_kid, obj_db);

                    if (newItem.groupStatus.ToUpper() == "ON")
                    {
                        boolstatus = true;

                    }

                    // One transaction covers the group row, its related-item links and its
                    // checklist-item links.
                    obj_db.begintran();


                    sql = "insert into " + obj_db.datadb + " checklist_grouplist " + obj_db.rowlock + " (groupid,name,status,addedby,addeddate,tenant_id) values (N'" + newItem.groupId + "','" + newItem.groupName.Replace("'", "''") + "','" + boolstatus.ToString() + "','" + loggeduser.user_kid + "',GETDATE(),'" + loggeduser.tenantid + "')";

                    returncode = db.Execute(sql);
                    if (returncode != 0)
                    {
                        obj_db.rollbacktran();
                        errorlogger.logmessage("SaveChecklistGroup ==> Error while inserting Checklist Group in checklist_grouplist ");
                        return returncode;
                    }

                    // relatedTo is not created by the ChecklistGroup constructor, so a null list
                    // throws here, rolls back in the catch and returns -1. An empty list writes no
                    // links.
                    foreach (var item in newItem.relatedTo)
                    {
                        // Breaks at the first failed insert, and the check after the loop rolls
                        // back the whole group.
                        if (returncode != 0) break;
                        sql = "insert into " + obj_db.datadb + " artwork_group_relateditems " + obj_db.rowlock + " (relateditem_id,checklist_group_id) values ('" + sqlescape(item) + "','" + newItem.groupId + "')";

                        returncode = db.Execute(sql);
                    }
                    if (returncode != 0)
                    {
                        obj_db.rollbacktran();
                        errorlogger.logmessage("SaveChecklistGroup ==> Error while inserting Checklist Group in checklist_grouplist ");
                        return returncode;
                    }
                    // Each item id becomes one artwork_group_checklistitems row pointing at the
                    // new group id.
                    foreach (var item in newItem.checklistItems)
                    {
                        if (returncode != 0) break;
                        sql = "insert into " + obj_db.datadb + " artwork_group_checklistitems " + obj_db.rowlock + " (checklist_group_id,checklist_id) values ('" + newItem.groupId + "','" + sqlescape(item) + "')";

                        returncode = db.Execute(sql);
                    }
                    if (returncode != 0)
                    {
                        obj_db.rollbacktran();
                        errorlogger.logmessage("SaveChecklistGroup ==> Error while inserting Checklist items in artwork_group_checklistitems ");
                        return returncode;
                    }
                    obj_db.committran();


                }
                else
                {
                    returncode = 60;
                    errorlogger.logmessage("SaveChecklistGroup ==> CheckList Group Already Exists... ");
                    return returncode;
                }
            }
            catch (Exception ex)
            {
                obj_db.rollbacktran();
                errorlogger.logerror(ex);
                // The catch always returns -1, whatever code the last call produced.
                returncode = -1;
                return returncode;
            }
            return returncode;
        }


        /// <summary>
        /// Replaces a group's name, status and both link sets inside one transaction. No
        /// duplicate-name check runs on this path.
        /// </summary>
        public int EditChecklistGroup(ChecklistGroup editItem)
        {

            int returncode = -1;
            bool boolstatus = false;
            
            try
            {
                if (editItem.groupStatus.ToUpper() == "ON")
                {
                    boolstatus = true;
                }
                obj_db.begintran();
                // The name is trimmed and encoded the same way SaveChecklistGroup stores it.
                editItem.groupName = glbfunctions.encodexml(editItem.groupName.Trim());

                string sql = "update " + obj_db.datadb + " checklist_grouplist " + obj_db.rowlock + " set name='" + editItem.groupName.Replace("'", "''") + "',  status='" + boolstatus.ToString() + "' where groupid='" + sqlescape(editItem.groupId) + "'";
                
                
                returncode = obj_db.Execute(sql);
                if (returncode != 0)
                {
                    obj_db.rollbacktran();
                    errorlogger.logmessage("EditChecklistGroup ==> Error while inserting Checklist Group in checklist_grouplist ");
                    return returncode;
                }

                // All related-item links are deleted and then reinserted from relatedTo, so the
                // list must hold the complete new set. A null relatedTo throws after this delete,
                // and the catch rolls the delete back.
                sql = "delete " + obj_db.datadb + " artwork_group_relateditems " + obj_db.rowlock + " where checklist_group_id='" + sqlescape(editItem.groupId) + "'";

                returncode = obj_db.Execute(sql);
                if (returncode != 0)
                {
                    obj_db.rollbacktran();
                    errorlogger.logmessage("EditChecklistGroup ==> Error while deleting Checklist items in artwork_group_checklistitems ");
                    return returncode;
                }
                
                foreach (var item in editItem.relatedTo)
                {
                    if (returncode != 0) break;
                    sql = "insert into " + obj_db.datadb + " artwork_group_relateditems " + obj_db.rowlock + " (relateditem_id,checklist_group_id) values ('" + sqlescape(item) + "','" + sqlescape(editItem.groupId) + "')";

                    returncode = obj_db.Execute(sql);
                }
                if (returncode != 0)
                {
                    obj_db.rollbacktran();
                    errorlogger.logmessage("EditChecklistGroup ==> Error while inserting Checklist items in artwork_group_checklistitems ");
                    return returncode;
                }

                        // Checklist-item links are replaced the same way, and only after the
                        // related items succeeded.
                        sql = "delete " + obj_db.datadb + " artwork_group_checklistitems " + obj_db.rowlock + " where checklist_group_id='" + sqlescape(editItem.groupId) + "'";

                        returncode = obj_db.Execute(sql);
                        if (returncode != 0)
                        {
                            obj_db.rollbacktran();
                            errorlogger.logmessage("EditChecklistGroup ==> Error while deleting Checklist items in artwork_group_checklistitems ");
                            return returncode;
                        }
                // A null checklistItems is allowed and leaves the group with no item links, since
                // the delete above has already run.
                if (editItem.checklistItems != null)
                {
                    foreach (var item in editItem.checklistItems)
                    {
                        if (returncode != 0) break;
                        sql = "insert into " + obj_db.datadb + " artwork_group_checklistitems " + obj_db.rowlock + " (checklist_group_id,checklist_id) values ('" + sqlescape(editItem.groupId) + "','" + sqlescape(item) + "')";

                        returncode = obj_db.Execute(sql);
                    }
                }
                // Catches the failed insert that ended the loop through break.
                if (returncode != 0)
                {
                    obj_db.rollbacktran();
                    errorlogger.logmessage("EditChecklistGroup ==> Error while inserting Checklist items in artwork_group_checklistitems ");
                    return returncode;
                }
                obj_db.committran();

            }
            catch (Exception ex)
            {
                // Any exception rolls back every statement of this edit and returns -1.
                obj_db.rollbacktran();
                errorlogger.logerror(ex);
                returncode = -1;
            }
            return returncode;
        }


        /// <summary>
        /// change checklist group status(enable or disable status of Checklist)
        /// </summary>
        /// <returns>Returns 0 on success -1 on Error</returns>
        public int ChangeChecklistGroupStatus(ChecklistGroup changedItem)
        {
            int returncode = -1;
            bool boolstatus = false;

            try
            {
                if (changedItem.groupStatus.ToUpper() == "ON")
                {
                    boolstatus = true;

                }
                // Updates only the status flag of one group, without a transaction; the linked
                // items keep their own status values.
                string sql = "update " + obj_db.datadb + " checklist_grouplist " + obj_db.rowlock + " set status='" + boolstatus.ToString() + "' where groupid='" + sqlescape(changedItem.groupId) + "'";
                returncode = db.Execute(sql);
                if (returncode != 0)
                {
                    errorlogger.logmessage("ChangeChecklistGroupStatus ==> Error while changing status in checklist_grouplist ");
                    return returncode;
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, and the code held at that moment is returned.
                errorlogger.logerror(ex);
            }

            return returncode;
        }

        #region Dispose
        /// <summary>
        /// Represents the disposable status
        /// initialized to false.
        /// </summary>
        private bool IsDisposed = false;
        /// <summary>
        /// Dispose some instance variable if possible.
        /// </summary>
        /// <param name="disposedStatus">IsDisposed</param>
        protected virtual void Dispose(bool disposedStatus)
        {

            // Only the first call with true changes anything, by setting the flag. Later calls, or
            // a call with false, leave it as is, and no field is released.
            if (!this.IsDisposed)
            {

                if (disposedStatus)
                {
                    this.IsDisposed = true;

                }
            }

        }
        /// <summary>
        /// This public function can be called by outside 
        /// to suppress the object body.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            // Suppresses the finalizer after an explicit Dispose, so Dispose(false) does not run
            // again for this object.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Finalizer for this object.
        /// </summary>
        ~Checklist()
        {
            // Runs only when Dispose was not called, and with false it leaves the flag unchanged.
            Dispose(false);
        }
        #endregion
    }
}
