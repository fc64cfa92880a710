/*
 * Stores and reads browse configurations for an application: a main row in kb_browse_setting and
 * an ordered list of field rows in kb_browse_fields, all scoped by tenant id. Every query is built
 * as SQL text, with single quotes doubled in string values, and run through the db object, which
 * returns an int status where 0 is success. Callers set db and loggedinuser first. Load then
 * caches one browse row, which feeds the read-only properties, and DeleteBrowse,
 * UpdateBrowseStatus, GetBrowseFieldList and GetAllBrowseFields act on that cached browse id.
 * AddBrowseSetting and UpdateBrowseSetting run count-query checks on the name and the default flag
 * before they write the main row and then its field rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Version5.DMS.Browse;
using Fendetec.Version5.DMS.Assets;

namespace Fendetec.Version5.DMS.Browse
{
    /// <summary>
    /// One instance holds a database handle, a user and at most one loaded browse row. Methods that
    /// take no browse id act on that loaded row, so a single instance is meant to be reused for one
    /// browse at a time.
    /// </summary>
    public class BrowseSetting
    {

        #region Declaration Section
        /// <summary>
        /// Runs every query and supplies the datadb, nolock and rowlock text spliced into the SQL.
        /// It also supplies the tenantid used by the lookup and check queries. The db setter
        /// assigns it and Dispose(true) clears it.
        /// </summary>
        private Fendetec.Util.karomidb obj_db;
        /// <summary>
        /// Supplies the tenantid used by Load, the inserts, updates and deletes, and
        /// GetAllBrowseSettingInApplication. Its user_kid seeds new browse ids and fills
        /// created_by. Both tenant sources filter queries, so a caller should give them the same
        /// tenant.
        /// </summary>
        private Fendetec.Security.user obj_loggedinuser;
        /// <summary>
        /// Set only at the end of Dispose(true), so a second Dispose call does nothing. The
        /// finalizer path never sets it.
        /// </summary>
        private bool IsDisposed = false;
        #endregion

        #region Instantiation Section
        public BrowseSetting()
        {
        }


        /// <summary>
        /// Must be assigned before any query method runs, since each one reads obj_db while
        /// building or running its SQL. The setter stores the reference exactly as given.
        /// </summary>
        public Fendetec.Util.karomidb db
        {
            set { obj_db = value; }
            get { return obj_db; }
        }

        /// <summary>
        /// Must be assigned before Load, the write methods or GetAllBrowseSettingInApplication,
        /// because they read its tenantid or user_kid.
        /// </summary>
        public Fendetec.Security.user loggedinuser
        {
            set { obj_loggedinuser = value; }
            get { return obj_loggedinuser; }
        }
        #endregion

        #region Properties Section
        /// <summary>
        /// Holds the result of Load. The properties read only Tables[0].Rows[0]. Close and Dispose
        /// release it and set it back to null.
        /// </summary>
        private DataSet obj_dataset;
        /// <summary>
        /// The order of this list fixes the ordinal indexes 0 to 6 that the properties below read.
        /// For example, index 3 is active, which browseStatus returns, and index 6 is isdefault.
        /// Reordering or inserting a column here shifts what every property returns.
        /// </summary>
        public string selectedcolumns
        {
            get
            {
                string selectedcolumnlist = string.Empty;

                selectedcolumnlist = "kb_browse_setting.browseid,kb_browse_setting.browsename,kb_browse_setting.collectionid,kb_browse_setting.active,kb_browse_setting.applicationid,kb_browse_setting.parent_versionid,kb_browse_setting.isdefault";

                return selectedcolumnlist;
            }
        }
        /// <summary>
        /// True only after a Load whose query returned at least one row. Before Load, after Close,
        /// or when no browse matched the id and tenant, it is false, and every property below
        /// returns null.
        /// </summary>
        public bool ifexists
        {
            get
            {
                if (obj_dataset != null && obj_dataset.Tables[0].Rows.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Column 0 of the loaded row. Besides callers, DeleteBrowse, UpdateBrowseStatus and
        /// GetBrowseFieldList use this value as their target browse id, so those methods need a
        /// successful Load first.
        /// </summary>
        public string browseId
        {
            get
            {
                if (ifexists)
                    return obj_dataset.Tables[0].Rows[0][0].ToString();
                else
                    return null;
            }
        }
        /// <summary>
        /// Column 1. Unlike the other properties, the stored name goes through
        /// glbfunctions.decodexml before it is returned.
        /// </summary>
        public string browseName
        {
            get
            {
                if (ifexists)
                    return glbfunctions.decodexml(obj_dataset.Tables[0].Rows[0][1].ToString());
                else
                    return null;
            }
        }

        /// <summary>
        /// Column 2, the collectionid stored by AddBrowseItem and UpdateBrowseItem, returned as
        /// text.
        /// </summary>
        public string collectionId
        {
            get
            {
                if (ifexists)
                    return obj_dataset.Tables[0].Rows[0][2].ToString();
                else
                    return null;
            }
        }

        /// <summary>
        /// Column 3, the active value as text. It is written by AddBrowseItem, UpdateBrowseItem or
        /// UpdateBrowseStatus.
        /// </summary>
        public string browseStatus
        {
            get
            {
                if (ifexists)
                    return obj_dataset.Tables[0].Rows[0][3].ToString();
                else
                    return null;
            }
        }

        /// <summary>
        /// Column 4, the applicationid set when the browse was inserted. UpdateBrowseItem never
        /// changes it.
        /// </summary>
        public string applicationId
        {
            get
            {
                if (ifexists)
                    return obj_dataset.Tables[0].Rows[0][4].ToString();
                else
                    return null;
            }
        }

        /// <summary>
        /// Column 5, the parent_versionid. AddBrowseItem copies it from formVersionId, and
        /// GetBrowseFieldList uses it to match form_parameter rows.
        /// </summary>
        public string parentVersionId
        {
            get
            {
                if (ifexists)
                    return obj_dataset.Tables[0].Rows[0][5].ToString();
                else
                    return null;
            }
        }

        /// <summary>
        /// Column 6, the isdefault value as text. AddBrowseItem and UpdateBrowseItem write it as 1
        /// or 0.
        /// </summary>
        public string isDefaultBrowse
        {
            get
            {
                if (ifexists)
                    return obj_dataset.Tables[0].Rows[0][6].ToString();
                else
                    return null;
            }
        }
        #endregion

        #region Public Methods Section

        /// <summary>
        /// This method is used for adding a browse setting 
        /// </summary>
        public int AddBrowseSetting(BrowseFieldsSetting browseDetails)
        {
            // Stays -1 when the details are null or the name is empty. It becomes 62 for a taken
            // name, 203005 for a default conflict, otherwise the AddBrowseItem status, and after
            // that the status of the last field insert.
            int addBrowseStatus = -1;
            string browseId = string.Empty;
            try
            {
                if (browseDetails != null)
                {
                    // The emptiness test uses the untrimmed name. The trimmed form is what is
                    // looked up here and stored by AddBrowseItem.
                    if (browseDetails.browseName != null && browseDetails.browseName != string.Empty)
                    {
                        // The name is checked for uniqueness within the application and tenant. If
                        // the count lookup itself fails, the helper still reports true, so the add
                        // stops with 62.
                        if (!CheckBrowseNameExists(browseDetails.browseName.Trim(), browseDetails.applicationId))
                        {
                            int browseIsDefault;
                            // Only the text "ON", in any letter case, makes the new browse the
                            // default. For example, "on" gives 1, while "true", null or an empty
                            // string give 0.
                            if (browseDetails.isDefault != null && browseDetails.isDefault != string.Empty)
                            {
                                if (browseDetails.isDefault.ToUpper() == "ON")
                                {
                                    browseIsDefault = 1;
                                }
                                else
                                {
                                    browseIsDefault = 0;
                                }
                            }
                            else
                            {
                                browseIsDefault = 0;
                            }

                            // This blocks the add only when the application already has a default
                            // and this browse also asks to be default, or when the count query
                            // fails. A non-default browse is never stopped by an existing default.
                            if (!CheckBrowseDefaultExists(browseDetails.applicationId, browseIsDefault))
                            {
                                // AddBrowseItem fills browseId before it inserts, so the id is
                                // only meaningful when the returned status is 0.
                                addBrowseStatus = AddBrowseItem(browseDetails, browseIsDefault, out browseId);
                                if (addBrowseStatus == 0)
                                {
                                    // When fieldList is null, the else branch logs, but the browse
                                    // row is already inserted and the method returns 0.
                                    if (browseDetails.fieldList != null && browseId != string.Empty && browseId != null)
                                    {
                                        // Each field is inserted on its own and the loop never
                                        // stops early. Every insert overwrites addBrowseStatus, so
                                        // the returned value reflects only the last field
                                        // attempted. With no fields, it keeps the 0 from the main
                                        // insert.
                                        for (int i = 0; i < browseDetails.fieldList.Count; i++)
                                        {
                                            int position = 0;
                                            // A field's length property carries its position. For
                                            // example, length "3" is inserted with position 3. A
                                            // non-numeric length such as "abc" skips that field,
                                            // logs, and leaves the status from the previous step.
                                            if (int.TryParse(browseDetails.fieldList[i].length, out position))
                                            {
                                                addBrowseStatus = AddBrowseFields(browseId, browseDetails.fieldList[i].elementId, position);
                                            }
                                            else
                                            {
                                                errorlogger.logmessage("Error in parsing position");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        errorlogger.logmessage("Error in generating browse id");
                                    }
                                }
                                else
                                {
                                    errorlogger.logmessage("Error in adding browse setting");
                                }
                            }
                            else
                            {
                                // 203005 is the code this method returns when the default-browse
                                // check blocks the add.
                                addBrowseStatus = 203005;
                                errorlogger.logmessage("Application already has a default browse");
                            }
                        }
                        else
                        {
                            // 62 is the code returned when the name lookup reports a match or
                            // fails.
                            addBrowseStatus = 62;
                            errorlogger.logmessage("Browse name already exists");
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("Ivalid browse name");
                    }
                }
                else
                {
                    errorlogger.logmessage("Ivalid browse details");
                }
            }
            catch (Exception ex)
            {
                // The value held when the exception happened is returned. An exception after a
                // successful insert can therefore still give 0.
                errorlogger.logerror(ex, "AddBrowseSetting :: " + ex.Message);
            }
            return addBrowseStatus;
        }

        /// <summary>
        /// This method is used for loading browsesetting details
        /// </summary>
        public int Load(string browseId)
        {
            string sqlcheck = string.Empty;
            int loadstatus = -1;

            try
            {
                // Selects the seven columns listed in selectedcolumns for one browse id within the
                // logged-in user's tenant. A null browseId throws here inside the try, which logs
                // and returns -1.
                sqlcheck = "Select " + this.selectedcolumns + " from " + obj_db.datadb + " kb_browse_setting " + obj_db.nolock + " where kb_browse_setting.browseid='" + browseId.Replace("'", "''") + "' and kb_browse_setting.tenantid='" + loggedinuser.tenantid.Replace("'", "''") + "'";

                // When the status is 0 but no row matched, obj_dataset holds an empty table and
                // ifexists is false. The early return that follows gives the same value as falling
                // through.
                loadstatus = obj_db.GetDataSet(sqlcheck, out obj_dataset);
                if (loadstatus != 0)
                {
                    return loadstatus;
                }
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.Version5.DMS.Browse.Load", sqlcheck);
                loadstatus = -1;
            }

            return loadstatus;
        }

        /// <summary>
        /// This method is used to update the browse status
        /// </summary>
        public int UpdateBrowseStatus(int browseStatus)
        {
            int updateStatus = -1;
            string query = string.Empty;

            try
            {
                // Writes the given integer straight into active for the loaded browse. Without a
                // prior Load, browseId is null, Replace throws, and the catch returns -1.
                query = "update " + obj_db.datadb + " kb_browse_setting  set kb_browse_setting.active=" + browseStatus + " where kb_browse_setting.browseid='" + browseId.Replace("'", "''") + "' and kb_browse_setting.tenantid='" + loggedinuser.tenantid.Replace("'", "''") + "'";
                updateStatus = obj_db.Execute(query);
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.Version5.DMS.Browse.UpdateBrowseStatus", query);
                updateStatus = -1;
            }

            return updateStatus;
        }

        /// <summary>
        /// This method is used for loading all the fields associated to meta data
        /// </summary>
        public int GetAllBrowseFields(out List<MetadataFields> listMFields)
        {
            int status = -1;
            string sqlcheck = string.Empty;
            DataSet browseFields = null;
            // The list is created before the try, so the caller always receives a non-null list.
            // It is empty when the query fails or returns no rows.
            listMFields = new List<MetadataFields>();
            try
            {
                // GetBrowseFieldList reads the loaded browseId, so this method also depends on
                // Load.
                status = GetBrowseFieldList(out browseFields);
                if (status == 0 && browseFields != null && browseFields.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < browseFields.Tables[0].Rows.Count; i++)
                    {
                        MetadataFields field = new MetadataFields();
                        field.elementId = browseFields.Tables[0].Rows[i]["metadatafield_id"].ToString();
                        // The position column goes into length. AddBrowseSetting and
                        // UpdateBrowseSetting parse length back into a position, so a list read
                        // here can be passed straight back to them.
                        field.length = browseFields.Tables[0].Rows[i]["position"].ToString();
                        field.displayname = browseFields.Tables[0].Rows[i]["display_name"].ToString();
                        field.facetName = browseFields.Tables[0].Rows[i]["facet_name"].ToString();
                        listMFields.Add(field);
                    }
                }
            }
            catch (Exception ex)
            {
                // sqlcheck is never assigned in this method, so the log receives empty query text.
                obj_db.logerror(ex, "Fendetec.Version5.DMS.Browse.GetAllBrowseFields", sqlcheck);
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// This method is used for updating browse settings
        /// </summary>
        public int UpdateBrowseSetting(BrowseFieldsSetting browseDetails)
        {
            // The result codes match AddBrowseSetting: -1 for invalid input, 62 for a name used by
            // another browse, and 203005 for a default conflict. Otherwise it holds the status of
            // the update, then the delete, then the last field insert.
            int addBrowseStatus = -1;
            string browseId = string.Empty, query = string.Empty;
            try
            {
                if (browseDetails != null)
                {
                    if (browseDetails.browseName != null && browseDetails.browseName != string.Empty)
                    {
                        // The current browseId is excluded, so a browse saved under its own
                        // unchanged name is not counted as a duplicate.
                        if (!CheckBrowseNameExistsOtherThanCurrent(browseDetails.browseName.Trim(), browseDetails.applicationId, browseDetails.browseId))
                        {
                            int browseIsDefault;
                            if (browseDetails.isDefault != null && browseDetails.isDefault != string.Empty)
                            {
                                if (browseDetails.isDefault.ToUpper() == "ON")
                                {
                                    browseIsDefault = 1;
                                }
                                else
                                {
                                    browseIsDefault = 0;
                                }
                            }
                            else
                            {
                                browseIsDefault = 0;
                            }

                            // The current browse is excluded, so the browse that is already the
                            // application's default can be saved again with isDefault "ON".
                            if (!CheckBrowseDefaultExistsotherThanCurrent(browseDetails.applicationId,browseDetails.browseId, browseIsDefault))
                            {
                                // Updates name, collection, active and isdefault for
                                // browseDetails.browseId in the logged-in user's tenant.
                                addBrowseStatus = UpdateBrowseItem(browseDetails, browseIsDefault);
                                browseId = browseDetails.browseId;
                                if (addBrowseStatus == 0)
                                {
                                    // The field list is replaced in full. All existing field rows
                                    // are deleted, and then every entry of fieldList is inserted
                                    // again, so an entry left out of fieldList is removed.
                                    addBrowseStatus = DeleteBrowseFields(browseDetails.browseId);
                                    if (addBrowseStatus == 0)
                                    {
                                        // browseId here is the caller-supplied id copied above, so
                                        // this test guards against a missing id in the details.
                                        if (browseDetails.fieldList != null && browseId != string.Empty && browseId != null)
                                        {
                                            for (int i = 0; i < browseDetails.fieldList.Count; i++)
                                            {
                                                int position = 0;
                                                if (int.TryParse(browseDetails.fieldList[i].length, out position))
                                                {
                                                    addBrowseStatus = AddBrowseFields(browseId, browseDetails.fieldList[i].elementId, position);
                                                }
                                                else
                                                {
                                                    errorlogger.logmessage("Error in parsing position");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            errorlogger.logmessage("Error in generating browse id");
                                        }
                                    }
                                    else
                                    {
                                        errorlogger.logmessage("Error in deleting data from  browse fields");
                                    }
                                }
                                else
                                {
                                    errorlogger.logmessage("Error in updating browse setting");
                                }
                            }
                            else
                            {
                                addBrowseStatus = 203005;
                                errorlogger.logmessage("Application already has a default browse");
                            }
                        }
                        else
                        {
                            addBrowseStatus = 62;
                            errorlogger.logmessage("Browse name already exists");
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("Ivalid browse name");
                    }
                }
                else
                {
                    errorlogger.logmessage("Ivalid browse details");
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "UpdateBrowseSetting :: " + ex.Message);
            }
            return addBrowseStatus;
        }

        /// <summary>
        /// This method is used for deleting a browse from the application
        /// </summary>
        public int DeleteBrowse()
        {
            // Stays -1 when no browse is loaded. Otherwise it holds the status of the field delete
            // or of the setting delete.
            int addBrowseStatus = -1;
            try
            {
                // Uses the id cached by Load. When nothing is loaded, no query runs and -1 is
                // returned.
                if (browseId != string.Empty && browseId != null)
                {
                    // Field rows are deleted first because DeleteBrowseFields only removes fields
                    // whose setting row still exists in the tenant. Deleting the setting first
                    // would leave those fields in place. If the field delete fails, the setting
                    // row is kept.
                    addBrowseStatus = DeleteBrowseFields(browseId);
                    if (addBrowseStatus == 0)
                    {
                        addBrowseStatus = DeleteBrowseSetting(browseId);
                        if (addBrowseStatus != 0)
                        {
                            errorlogger.logmessage("Error in deleting the browse setting");
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("Error in deleting the browse fields");
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "DeleteBrowse :: " + ex.Message);
            }

            return addBrowseStatus;
        }

        /// <summary>
        /// Method is used to fetch browse id from database 
        /// </summary>
        public int GetDefaultBrowseSetting(string applicationId, out string browseId)
        {
            int status = -1;
            string sqlcheck = string.Empty;
            // Starts empty, so the caller gets an empty string when the method throws before a
            // value is read.
            browseId = string.Empty;
            try
            {
                // The first lookup looks for an active browse marked as default for the
                // application, filtered by obj_db.tenantid.
                sqlcheck = "select browseid from " + obj_db.datadb + "kb_browse_setting " + obj_db.nolock + " where  applicationid='" + applicationId.Replace("'", "''") + "' and tenantid='" + obj_db.tenantid.Replace("'", "''") + "' and isdefault=" + 1 + " and active=1";
                status = obj_db.GetSingleValue(sqlcheck, 0, ref browseId);
                if (status == 0)
                {
                    // If no default was found, the method falls back to any active browse of the
                    // application. The query has TOP 1 with no ORDER BY, so which browse comes
                    // back is up to the database.
                    if (browseId == string.Empty || browseId == null)
                    {
                        sqlcheck = "select  top 1 browseid from " + obj_db.datadb + "kb_browse_setting " + obj_db.nolock + " where  applicationid='" + applicationId.Replace("'", "''") + "' and tenantid='" + obj_db.tenantid.Replace("'", "''") + "'  and active=1";
                        status = obj_db.GetSingleValue(sqlcheck, 0, ref browseId);
                    }
                }
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, "GetBrowseSetting : " + ex.Message);

            }
            return status;
        }

        /// <summary>
        /// Method is used to fetch browse field list from browse id
        /// </summary>
        public int GetBrowseFieldList(out DataSet browseFieldList)
        {
            int status = -1;
            browseFieldList = null;
            string sqlcheck = string.Empty;
            try
            {
                // The CTE joins the loaded browse's field rows to its setting row, checking tenant
                // and id. It then joins form_parameter on the form version from parent_versionid
                // and on each field's metadatafield_id as element_id. The outer union resolves
                // display names. For a field with isrepeat 1, each non-hidden child form_parameter
                // whose parent is that field's parameter_id gives a row. For isrepeat 0, the same
                // parameter_id is matched. Both branches join portal_classification by
                // classification_name to get facet_name, and the rows are ordered by position.
                sqlcheck = "with browselist as (select form_parameter.*,kb_browse_fields.* from "+obj_db.datadb+"kb_browse_setting with (nolock)"
+"inner join "+obj_db.datadb+"kb_browse_fields  "+obj_db.nolock+" on kb_browse_fields.browseid = '"+browseId.Replace("'","''")+"' and kb_browse_setting.tenantid = '"+obj_db.tenantid.Replace("'","''")+"' and kb_browse_fields.browseid = kb_browse_setting.browseid inner join "+obj_db.datadb+"form_parameter  "+obj_db.nolock+""
+" on kb_browse_setting.parent_versionid = form_parameter.form_version_id and kb_browse_fields.metadatafield_id = form_parameter.element_id)"
+"select * from (select browselist.metadatafield_id, browselist.position, form_parameter.display_name, form_parameter.classification_name, form_parameter.collection_attribute_id as collection_attribute, portal_classification.facet_name"
+" from browselist inner join "+obj_db.datadb+"form_parameter  "+obj_db.nolock+""
+" on browselist.isrepeat = 1 and browselist.parameter_id = form_parameter.parent and form_parameter.element_type not in ('hidden') inner join "+obj_db.datadb+"portal_classification  "+obj_db.nolock+"  on  portal_classification.classification_name = form_parameter.classification_name"
+" union     select browselist.metadatafield_id, browselist.position, form_parameter.display_name, form_parameter.classification_name, form_parameter.collection_attribute_id as collection_attribute, portal_classification.facet_name from browselist"
+ " inner join "+obj_db.datadb+"form_parameter  "+obj_db.nolock+" on browselist.isrepeat = 0 and browselist.parameter_id = form_parameter.parameter_id inner join "+obj_db.datadb+"portal_classification  "+obj_db.nolock+" on portal_classification.classification_name = form_parameter.classification_name ) as browsedata order by browsedata.position";
                // Because every join is an inner join, a stored field with no matching
                // form_parameter or classification row is left out of the result. A repeat field
                // with two visible children gives two rows with the same metadatafield_id and
                // position.
                status = obj_db.GetDataSet(sqlcheck, out browseFieldList);

            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex, "GetBrowseFieldList : " + ex.Message);

            }
            return status;
        }


        /// <summary>
        /// Method is used to fetch all browses in an application from database
        /// </summary>
        public int GetAllBrowseSettingInApplication(string applicationId, out DataSet browsesettingList)
        {
            int status = -1;
            browsesettingList = null;
            string sqlcheck = string.Empty;
            try
            {
                // Returns every column of the application's active browses, filtered by the
                // logged-in user's tenant rather than obj_db.tenantid.
                sqlcheck = "select * from " + obj_db.datadb + "kb_browse_setting " + obj_db.nolock + " where applicationid='" + applicationId.Replace("'", "''") + "' and tenantid='" + obj_loggedinuser.tenantid.Replace("'", "''") + "' and active=1";
                status = obj_db.GetDataSet(sqlcheck, out browsesettingList);

            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex, "GetAllBrowseSettingInApplication : " + ex.Message);

            }
            return status;
        }

        /// <summary>
        /// Method is used to fetch all browses in an application from database and convert into browse detail list
        /// </summary>
        public int GetAllBrowseSetting(string applicationId, out List<BrowseDetails> browseList)
        {
            int status = -1;
            // The list stays null when the query fails or returns no rows, so callers must check
            // for null. GetAllBrowseFields behaves differently and always returns a list.
            browseList = null;
            DataSet allBrowsedataset = null;
            try
            {
                status = GetAllBrowseSettingInApplication(applicationId, out allBrowsedataset);
                // A list is built only for a successful query with at least one row. The returned
                // status is still the query status, so 0 can come with a null list.
                if (status == 0 && allBrowsedataset != null && allBrowsedataset.Tables[0].Rows.Count > 0)
                {
                    browseList = new List<BrowseDetails>();
                    for (int i = 0; i < allBrowsedataset.Tables[0].Rows.Count; i++)
                    {
                        BrowseDetails browse = new BrowseDetails();
                        browse.browseId = allBrowsedataset.Tables[0].Rows[i]["browseid"].ToString();
                        browse.browseName = allBrowsedataset.Tables[0].Rows[i]["browsename"].ToString();
                        // ToString on a DataRow value is not null, and a database null gives an
                        // empty string, which falls to false below.
                        if (allBrowsedataset.Tables[0].Rows[i]["isdefault"].ToString() != null && allBrowsedataset.Tables[0].Rows[i]["isdefault"].ToString() != string.Empty)
                        {

                            // Only the exact text "1" marks a browse as default. For example, "0"
                            // or an empty value gives false.
                            if (allBrowsedataset.Tables[0].Rows[i]["isdefault"].ToString() == "1")
                            {
                                browse.isDefault = true;
                            }
                            else
                            {
                                browse.isDefault = false;
                            }
                        }
                        else
                        {
                            browse.isDefault = false;
                        }
                        browseList.Add(browse);
                        browse = null;
                    }
                }
            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex, "GetAllBrowseSettingInApplication : " + ex.Message);

            }
            return status;
        }
        #endregion

        #region Private Methods Section

        /// <summary>
        /// Method is used to check whether a browse name is already added
        /// </summary>
        private bool CheckBrowseNameExists(string browseName, string applicationID)
        {
            // Starts true and becomes false only when the count query succeeds, its output parses,
            // and the count is 0. A failed query, an unparseable output or an exception all leave
            // true, which AddBrowseSetting treats as a duplicate name.
            bool checkstatus = true;
            int count;

            string query = string.Empty, output = string.Empty;
            try
            {
                // The N prefix sends the name as a Unicode literal. The count covers every browse
                // of the application in the tenant, active or not.
                query = "select count (*) from " + obj_db.datadb + "kb_browse_setting " + obj_db.nolock + " where browsename=N'" + browseName.Replace("'", "''") + "' and applicationid='" + applicationID.Replace("'", "''") + "' and tenantid='" + obj_db.tenantid.Replace("'", "''") + "'";
                if (obj_db.GetSingleValue(query, 0, ref output) == 0)
                {
                    if (int.TryParse(output, out count))
                    {
                        if (count > 0)
                        {
                            checkstatus = true;
                        }
                        else
                        {
                            checkstatus = false;
                        }
                    }
                }
                else
                {
                    checkstatus = true;
                }
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, "CheckBrowseNameExists :: " + ex.Message);

            }

            return checkstatus;
        }

         /// <summary>
        /// Method is used to check whether a browse name is already added to another browse
        /// </summary>
        private bool CheckBrowseNameExistsOtherThanCurrent(string browseName, string applicationID,string browseID)
        {
            // Same rules as CheckBrowseNameExists: only a successful, parsed count of 0 returns
            // false.
            bool checkstatus = true;
            int count;

            string query = string.Empty, output = string.Empty;
            try
            {
                // Excluding browseID means that renaming browse B1 to a name held only by B1
                // counts 0. Renaming it to a name held by B2 counts 1.
                query = "select count (*) from " + obj_db.datadb + "kb_browse_setting " + obj_db.nolock + " where browsename=N'" + browseName.Replace("'", "''") + "' and applicationid='" + applicationID.Replace("'", "''") + "' and tenantid='" + obj_db.tenantid.Replace("'", "''") + "' and browseid not in ('"+browseID.Replace("'","''")+"')";
                if (obj_db.GetSingleValue(query, 0, ref output) == 0)
                {
                    if (int.TryParse(output, out count))
                    {
                        if (count > 0)
                        {
                            checkstatus = true;
                        }
                        else
                        {
                            checkstatus = false;
                        }
                    }
                }
                else
                {
                    checkstatus = true;
                }
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, "CheckBrowseNameExists :: " + ex.Message);

            }

            return checkstatus;
        }

        /// <summary>
        /// Method is used to check whether the application already has a browse
        /// </summary>
        private bool CheckCollectionExists(string collectionID, string applicationID)
        {
            // Counts every browse of the application in the tenant. It returns true when at least
            // one exists, and also when the lookup fails or its output does not parse.
            bool checkstatus = true;
            int count;

            string query = string.Empty, output = string.Empty;
            try
            {
                query = "select count (*) from " + obj_db.datadb + "kb_browse_setting " + obj_db.nolock + " where  applicationid='" + applicationID.Replace("'", "''") + "' and tenantid='" + obj_db.tenantid.Replace("'", "''") + "'";
                if (obj_db.GetSingleValue(query, 0, ref output) == 0)
                {
                    if (int.TryParse(output, out count))
                    {
                        if (count > 0)
                        {
                            checkstatus = true;
                        }
                        else
                        {
                            checkstatus = false;
                        }
                    }
                }
                else
                {
                    checkstatus = true;
                }

            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex, "CheckCollectionExists :: " + ex.Message);

            }

            return checkstatus;
        }

        /// <summary>
        /// Method is used to check whether the application already has a browse other than the given one
        /// </summary>
        private bool CheckCollectionExistsOtherThanCurrent(string collectionID, string applicationID,string browseID)
        {
            // Like CheckCollectionExists, but it leaves out the browse with browseID. An
            // application whose only browse is the given one therefore counts 0 and returns false.
            bool checkstatus = true;
            int count;

            string query = string.Empty, output = string.Empty;
            try
            {
                query = "select count (*) from " + obj_db.datadb + "kb_browse_setting " + obj_db.nolock + " where  applicationid='" + applicationID.Replace("'", "''") + "' and tenantid='" + obj_db.tenantid.Replace("'", "''") + "'  and browseid not in ('" + browseID.Replace("'", "''") + "')";
                if (obj_db.GetSingleValue(query, 0, ref output) == 0)
                {
                    if (int.TryParse(output, out count))
                    {
                        if (count > 0)
                        {
                            checkstatus = true;
                        }
                        else
                        {
                            checkstatus = false;
                        }
                    }
                }
                else
                {
                    checkstatus = true;
                }

            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex, "CheckCollectionExists :: " + ex.Message);

            }

            return checkstatus;
        }

        /// <summary>
        /// Method is used to add a browse setting in the datase
        /// </summary>
        private int AddBrowseItem(BrowseFieldsSetting browseDetails,int  browseIsDefault, out string browseId)
        {
            // Returns the Execute status, or -1 when an exception is caught.
            int status = -1;
            string sqlcheck = string.Empty;
            string browseName = string.Empty;
            browseId = string.Empty;
            try
            {

                // Trimming here means the stored name matches the trimmed form that
                // CheckBrowseNameExists looked up.
                browseName = browseDetails.browseName.Trim();
                

                // The id is generated before the insert, so browseId is filled even when the
                // insert fails. AddBrowseSetting checks the status before it uses the id.
                browseId = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                // Tenant and creator come from the logged-in user and created_date from the
                // database clock. active is written as quoted text from browseActiveStatus, and
                // isdefault as an unquoted 0 or 1. A null collectionID, applicationId or
                // formVersionId makes Replace throw, so -1 is returned with browseId already set.
                sqlcheck = "insert into " + obj_db.datadb + "kb_browse_setting " + obj_db.rowlock + " (browseid,browsename,tenantid,collectionid,created_date,created_by,applicationid,active,parent_versionid,isdefault) values ('" + browseId + "',N'" + browseName.Replace("'", "''") + "','" + obj_loggedinuser.tenantid.Replace("'", "''") + "','" + browseDetails.collectionID.Replace("'", "''") + "',getDate(),'" + obj_loggedinuser.user_kid.Replace("'", "''") + "','" + browseDetails.applicationId.Replace("'", "''") + "','"+browseDetails.browseActiveStatus+"','"+browseDetails.formVersionId.Replace("'","''")+"',"+browseIsDefault+")";
                status = obj_db.Execute(sqlcheck);
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, "AddBrowseItem :: " + ex.Message);

            }
            return status;
        }

        /// <summary>
        /// Method is used to add browse fields in the database
        /// </summary>
        private int AddBrowseFields(string browseId, string fieldId,int fieldPosition)
        {
            // Returns the Execute status, or -1 when an exception is caught.
            int status = -1;
            string sqlcheck = string.Empty;

            try
            {

       
                // INSERT ... SELECT ... WHERE EXISTS adds the field row only when the browse id
                // has a setting row in the logged-in user's tenant. Otherwise no row is inserted.
                // A null fieldId is stored as an empty string, and the position is written as an
                // unquoted integer.
                sqlcheck = "insert into " + obj_db.datadb + "kb_browse_fields " + obj_db.rowlock + " (browseid,metadatafield_id,position) select '" + browseId.Replace("'", "''") + "','" + (fieldId ?? string.Empty).Replace("'", "''") + "'," + fieldPosition + " where exists (select 1 from " + obj_db.datadb + "kb_browse_setting where browseid='" + browseId.Replace("'", "''") + "' and tenantid='" + obj_loggedinuser.tenantid.Replace("'", "''") + "')";
                status = obj_db.Execute(sqlcheck);
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, "AddBrowseFields :: " + ex.Message);

            }
            return status;
        }

        /// <summary>
        /// Method is used to update a browse setting in the database
        /// </summary>
        private int UpdateBrowseItem(BrowseFieldsSetting browseDetails,int browseIsDefault)
        {
            // Returns the Execute status, or -1 when an exception is caught.
            int status = -1;
            string sqlcheck = string.Empty;
            string browseName = string.Empty;
           
            try
            {

                browseName = browseDetails.browseName.Trim();


             
                // applicationid, parent_versionid and the created columns are left unchanged. The
                // WHERE clause limits the update to the given browse in the logged-in user's
                // tenant.
                sqlcheck = "update " + obj_db.datadb + "kb_browse_setting " + obj_db.rowlock + " set browsename=N'" + browseName.Replace("'", "''") + "', collectionid='" + browseDetails.collectionID.Replace("'", "''") + "',active='" + browseDetails.browseActiveStatus + "',isdefault=" + browseIsDefault + " where  browseid='" + browseDetails.browseId.Replace("'", "''") + "' and tenantid='" + obj_loggedinuser.tenantid.Replace("'", "''") + "'";
                status = obj_db.Execute(sqlcheck);
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, "UpdateBrowseItem :: " + ex.Message);

            }
            return status;
        }

        /// <summary>
        /// Method is used to delete browse fields in the database
        /// </summary>
        private int DeleteBrowseFields(string browseId)
        {
            // Returns the Execute status, or -1 when an exception is caught.
            int status = -1;
            string sqlcheck = string.Empty;

            try
            {


                // The subquery makes the tenant check through kb_browse_setting. Fields are
                // removed only while their setting row exists in the logged-in user's tenant,
                // which is why DeleteBrowse calls this before DeleteBrowseSetting.
                sqlcheck = "delete from " + obj_db.datadb + "kb_browse_fields where browseid='" + browseId.Replace("'", "''") + "' and browseid in (select browseid from " + obj_db.datadb + "kb_browse_setting where browseid='" + browseId.Replace("'", "''") + "' and tenantid='" + obj_loggedinuser.tenantid.Replace("'", "''") + "')";
                status = obj_db.Execute(sqlcheck);
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, "DeleteBrowseFields :: " + ex.Message);

            }
            return status;
        }

        /// <summary>
        /// Method is used to delete browse setting in the database
        /// </summary>
        private int DeleteBrowseSetting(string browseId)
        {
            // Returns the Execute status, or -1 when an exception is caught.
            int status = -1;
            string sqlcheck = string.Empty;

            try
            {

                // Removes only the main row, scoped to the tenant. Its field rows have to be
                // deleted beforehand, because DeleteBrowseFields can no longer find them once this
                // row is gone.
                sqlcheck = "delete from " + obj_db.datadb + "kb_browse_setting where browseid='" + browseId.Replace("'", "''") + "' and tenantid='" + obj_loggedinuser.tenantid.Replace("'", "''") + "'";
                status = obj_db.Execute(sqlcheck);
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, "DeleteBrowseSetting :: " + ex.Message);

            }
            return status;
        }


        /// <summary>
        /// Method is used to check whether the application already has a default browse
        /// </summary>
        private bool CheckBrowseDefaultExists(string applicationID, int browseIsDefault)
        {
            // Returns true, which blocks the add, in these cases: at least one default exists and
            // this browse asks to be default, or the query fails, or its output does not parse, or
            // an exception occurs. For example, if the application has one default and isDefault
            // is "on", the count is 1 and browseIsDefault is 1, so it returns true and
            // AddBrowseSetting returns 203005.
            bool checkstatus = true;
            int count;

            string query = string.Empty, output = string.Empty;
            try
            {
                
                // Counts defaults whether or not they are active, so an inactive default still
                // blocks a new one.
                query = "select count (*) from " + obj_db.datadb + "kb_browse_setting " + obj_db.nolock + " where  applicationid='" + applicationID.Replace("'", "''") + "' and tenantid='" + obj_db.tenantid.Replace("'", "''") + "' and isdefault=" + 1 + "" ?? "";
                if (obj_db.GetSingleValue(query, 0, ref output) == 0)
                {
                    if (int.TryParse(output, out count))
                    {
                        if (count > 0)
                        {
                            if (browseIsDefault == 1)
                            {
                                checkstatus = true;
                            }
                            else
                            {
                                checkstatus = false;
                            }

                        }
                        else
                        {
                            checkstatus = false;
                        }
                    }
                }
                else
                {
                    checkstatus = true;
                }
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, "CheckBrowseDefaultExists :: " + ex.Message);

            }

            return checkstatus;
        }

        /// <summary>
        /// Method is used to check whether the application already has a default browse other than the given one
        /// </summary>
        private bool CheckBrowseDefaultExistsotherThanCurrent(string applicationID,string browseId, int browseIsDefault)
        {
            // Same decision as CheckBrowseDefaultExists, except the given browse is not counted.
            bool checkstatus = true;
            int count;

            string query = string.Empty, output = string.Empty;
            try
            {
                // Excluding browseId lets the current default be saved as default again. For
                // example, if B1 is the only default, updating B1 with "ON" counts 0 and returns
                // false, while updating B2 with "ON" counts 1 and returns true.
                query = "select count (*) from " + obj_db.datadb + "kb_browse_setting " + obj_db.nolock + " where  applicationid='" + applicationID.Replace("'", "''") + "' and tenantid='" + obj_db.tenantid.Replace("'", "''") + "' and isdefault=" + 1 + " and browseid not in ('"+browseId.Replace("'","''")+"')";
                if (obj_db.GetSingleValue(query, 0, ref output) == 0)
                {
                    if (int.TryParse(output, out count))
                    {
                        if (count > 0)
                        {
                            if (browseIsDefault == 1)
                            {
                                checkstatus = true;
                            }
                            else
                            {
                                checkstatus = false;
                            }

                        }
                        else
                        {
                            checkstatus = false;
                        }
                    }
                }
                else
                {
                    checkstatus = true;
                }
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, "CheckBrowseDefaultExists :: " + ex.Message);

            }

            return checkstatus;
        }

        #endregion

        #region Dispose Section
        /// <summary>
        /// Releases only the cached dataset. db and loggedinuser are kept, so the same instance can
        /// Load another browse. Afterwards ifexists is false and every property returns null.
        /// </summary>
        public void Close()
        {
            if (obj_dataset != null)
            {
                obj_dataset.Dispose();
            }
            obj_dataset = null;
        }

        /// <summary>
        /// With true, it clears the user and db references and disposes the cached dataset. With
        /// false, as called by the finalizer, it does nothing. IsDisposed is set only on the true
        /// path.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    // Goes through the property setter, which clears obj_loggedinuser.
                    loggedinuser = null;
                    obj_db = null;

                    if (obj_dataset != null)
                    {
                        obj_dataset.Dispose();
                    }
                    obj_dataset = null;
                    IsDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime to skip the finalizer, which would only call Dispose(false)
            // anyway.
            GC.SuppressFinalize(this);
        }

        ~BrowseSetting()
        {
            // Only calls Dispose(false), which leaves every field as it is, because managed
            // references are left to the garbage collector.
            this.Dispose(false);
        }

        #endregion
    }
}
