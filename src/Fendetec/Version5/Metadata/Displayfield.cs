using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Fendetec.Version5.Metadata
{
    /// <summary>
    /// Reads and writes display field configuration in artwork_displayfields. db must be set before
    /// any call, and loggeduser before SaveDisplayField and RemoveDisplayField. Methods log and
    /// swallow exceptions, and report 0 for success and anything else for failure.
    /// </summary>
    public class Displayfield
    {
        /// <summary>
        /// obj_db.datadb is prefixed directly to every table name, and nolock or rowlock is
        /// appended after it, so together they must form valid SQL around a table name.
        /// </summary>
        Fendetec.Util.karomidb obj_db;
        Fendetec.Security.user obj_user;
        private bool IsDisposed;
       
        //Constructor
        public Displayfield() { }

        public Fendetec.Util.karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }
        public Fendetec.Security.user loggeduser
        {
            get
            {
                return obj_user;
            }
            set
            {
                obj_user = value;
            }
        }

        /// <summary>
        /// Escapes a value that is placed inside a quoted SQL literal
        /// </summary>
        /// <param name="value">value to escape</param>
        /// <returns>escaped value</returns>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value stays inside its quoted literal: O'Neil
            // becomes O''Neil. A null stays null, which string concatenation turns into an empty
            // literal.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// To Get eClinical display field details based on form data Id
        /// </summary>
        /// <param name="fileId">eClinical file Id</param>
        /// <param name="displayType">Display field type - Tile/List/Viewer</param>
        /// <param name="displayFieldDetails">Display field details with metadata Id and respective value</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        public int GetDisplayFields(string fileId, DisplayType displayType, out List<DisplayFieldDetails> displayFieldDetails)
        {
            // Starts at -1 so that an exception before any query still reports an error.
            int rst = -1;
            displayFieldDetails = new List<DisplayFieldDetails>();
            string tableName = string.Empty,
                formDataId = string.Empty,
                formVersionId = string.Empty;

            try
            {
                //Step 1: Finding the file is from which form and form data table with the fileId
                rst = GetFormDetails(fileId, out tableName, out formDataId, out formVersionId);

                //Step 2: Finding asset type and application Id with form data Id / (i.e., assetTypeVersionId)  
                string assetTypeId = string.Empty,
                    applicationId=string.Empty;
                rst = GetAssetDetails(tableName, formDataId, out assetTypeId, out applicationId);

                if (rst == 0)
                {
                    //Step 3: Find the configured meta data for the asset type and application id
                    rst = GetDisplayFieldDetails(applicationId, assetTypeId, displayType, formVersionId, out displayFieldDetails);
                    // An empty configured list is not treated as an error here. It leads to the
                    // default lookup below.
                    if (rst == 0 && displayFieldDetails != null)
                    {
                        if (displayFieldDetails.Count > 0)
                        {
                            //Step 4: Find the value for the configured meta data
                            rst = GetDisplayFieldValues(tableName, formDataId, ref displayFieldDetails);
                            // position is held as a string, so this orders as text: "10" would
                            // sort before "2".
                            displayFieldDetails.Sort(delegate(DisplayFieldDetails x, DisplayFieldDetails y) { return x.position.CompareTo(y.position); });
                        }
                        else
                        {
                            //Step 3.1 : Display default meta data in case no meta data is configured
                            rst = GetDisplayFieldDetails(applicationId, "000000", displayType, formVersionId, out displayFieldDetails);
                            if (rst == 0 && displayFieldDetails != null && displayFieldDetails.Count > 0)
                            {
                                //Step 4.1: Findthe value for the configured meta data
                                rst = GetDisplayFieldValues(tableName, formDataId, ref displayFieldDetails);
                                displayFieldDetails.Sort(delegate(DisplayFieldDetails x, DisplayFieldDetails y) { return x.position.CompareTo(y.position); });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return rst;
        }

        /// <summary>
        /// To Get eClinical file details - Form data Id, Form data table name and form version Id
        /// </summary>
        /// <param name="fileId">eClinical file Id, which is attached with form data Id</param>
        /// <param name="tableName">mapped form data Table Name based on form version Id</param>
        /// <param name="formDataId">form data Id of the mapped file</param>
        /// <param name="formVersionId">form version Id</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        private int GetFormDetails(string fileId, out string tableName,out string formDataId, out string formVersionId)
        {
            int rst = -1;
            tableName = string.Empty;
            formDataId = string.Empty;
            formVersionId = string.Empty;
            DataSet ds=null;
            string qry = string.Empty;
            try
            {
                ds = new DataSet();

                //Form Data Id - Which is mapped with the given fileId
                //Form Data Table Name  - Form Data Table Name where the form data Id is present
                //Form Version Id - Form Id, Which is mapped with Asset Type Version Id
                qry = "select form_data_master.form_data_id as formDataId,form_version.table_name  as tableName,form_version.version_id as versionId from " + obj_db.datadb + " kb_contentdatalink "
                + obj_db.nolock + " inner join  " + obj_db.datadb + " form_data_master " + obj_db.nolock + " on kb_contentdatalink.master_id = form_data_master.master_id "
                + "and kb_contentdatalink.item_id='" + SqlText(fileId) + "' inner join  " + obj_db.datadb + " form_version " + obj_db.nolock + " on kb_contentdatalink.form_version_id=form_version.version_id ";
                rst = obj_db.GetDataSet(qry, out ds);
                // If the file is linked more than once, only the first row is used.
                if (rst == 0 && ds.Tables[0].Rows.Count > 0)
                {
                    tableName = ds.Tables[0].Rows[0]["tableName"].ToString();
                    formDataId = ds.Tables[0].Rows[0]["formDataId"].ToString();
                    formVersionId = ds.Tables[0].Rows[0]["versionId"].ToString();
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                // Clear and Dispose run on every path, including after an exception.
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
                ds = null;
            }
            return rst;
        }

        /// <summary>
        /// To Get eClinical asset details - Asset Type Id and Application Id(i.e., which file type belong to)
        /// </summary>
        /// <param name="tableName">eClinical form data Table Name(i.e., from which file got generated)</param>
        /// <param name="formDataId">eClinical form data Id (i.e., which file got generated from)</param>
        /// <param name="assetTypeId">Asset Id of the file</param>
        /// <param name="applicationId">Application Id of the file</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        public int GetAssetDetails(string tableName, string formDataId, out string assetTypeId, out string applicationId)
        {
            int rst = -1;
            assetTypeId = string.Empty;
            applicationId = string.Empty;
            DataSet ds=null;
            string qry = string.Empty;

            try
            {
                ds = new DataSet();
                qry = "select asset_master.assetid as assetTypeId, asset_master.applicationid as applicationId from " + obj_db.datadb + " asset_version " + obj_db.nolock
                    + " inner join  " + obj_db.datadb + " asset_master " + obj_db.nolock + " on asset_version.assetid=asset_master.assetid "
                    + " and versionid=(select assettypevid from " + obj_db.datadb + tableName + obj_db.nolock + " where form_data_id='" + SqlText(formDataId) + "')";
                rst = obj_db.GetDataSet(qry, out ds);
                // When no asset matches, both outputs stay empty even though rst can be 0.
                if (rst == 0 && ds.Tables[0].Rows.Count > 0)
                {
                    assetTypeId = ds.Tables[0].Rows[0]["assetTypeId"].ToString();
                    applicationId = ds.Tables[0].Rows[0]["applicationId"].ToString();
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
                ds = null;
            }
            return rst;
        }

        /// <summary>
        /// To Get eClinical display field Meta Data Id and Position (Order of list of values)
        /// </summary>
        /// <param name="applicationId">Application Id of the file</param>
        /// <param name="assetTypeId">Asset Id of the file</param>
        /// <param name="displayType">Display field type - Tile/List/Viewer</param>
        /// <param name="formVersionId">form version Id- To check the meta data was active during the file creation</param>
        /// <param name="displayFieldDetails">List of metadata Id and position</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        private int GetDisplayFieldDetails(string applicationId, string assetTypeId, DisplayType displayType, string formVersionId, out List<DisplayFieldDetails> displayFieldDetails)
        {
            int rst = -1;
            displayFieldDetails = new List<DisplayFieldDetails>();
            DataSet ds=null;
            string qry = string.Empty;
            DisplayFieldDetails dispField = null;
            try
            {
                ds = new DataSet();
                qry = "select artwork_displayfields.metadataid as metadataId,artwork_displayfields.position as position,form_parameter.column_name as columnName,"
                    + "form_parameter.display_name as displayName"
                    + " from " + obj_db.datadb + " artwork_displayfields" + obj_db.nolock + " inner join " + obj_db.datadb + " form_parameter " + obj_db.nolock
                    + " on artwork_displayfields.metadataid=form_parameter.element_id and form_parameter.form_version_id='" + SqlText(formVersionId) + "'"
                    + " where assettypeid='" + SqlText(assetTypeId) + "' and applicationid='" + SqlText(applicationId) + "'"
                    + " and displaytype=" + (int)displayType + " and tenantid='" + obj_db.tenantid + "' order by artwork_displayfields.position";
                rst = obj_db.GetDataSet(qry, out ds);
                if (rst == 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        dispField = new DisplayFieldDetails();
                        dispField.metadataId = dr["metadataId"].ToString();
                        dispField.position = dr["position"].ToString();
                        dispField.columnName = dr["columnName"].ToString();
                        dispField.metadataDisplayName = dr["displayName"].ToString();
                        displayFieldDetails.Add(dispField);
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
                ds = null;
                if (dispField != null)
                {
                    dispField = null;
                }
            }
            return rst;
        }

        /// <summary>
        /// To Get eClinical file - Display field Meta Data Value (Order of list of values)
        /// </summary>
        /// <param name="tableName">eClinical form data Table Name(i.e., from which file got generated)</param>
        /// <param name="formDataId">eClinical form data Id (i.e., which file got generated from)</param>
        /// <param name="displayFieldDetails">List of metadata Id and position of the configured display fields</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        private int GetDisplayFieldValues(string tableName, string formDataId, ref List<DisplayFieldDetails> displayFieldDetails)
        {
            int rst = -1;
            DataSet ds = null;
            try
            {
                string columnNameList = string.Empty;
                if (displayFieldDetails.Count > 0)
                {
                    // The list is updated in place: entries gain their value, and nothing is added
                    // or removed.
                    for (int i = 0; i < displayFieldDetails.Count; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(displayFieldDetails[i].columnName) && !string.IsNullOrWhiteSpace(displayFieldDetails[i].metadataId))
                        {
                            if (i > 0)
                            {
                                columnNameList += ",";
                            }
                            // Each column is aliased to its metadata id so the value can be read
                            // back below by metadata id instead of by column name.
                            columnNameList += displayFieldDetails[i].columnName + " as " + displayFieldDetails[i].metadataId;
                        }
                    }
                }

                ds = new DataSet();
                string qry = "select " + columnNameList + " from " + obj_db.datadb + tableName + obj_db.nolock + " where form_data_id='" + SqlText(formDataId) + "'";
                rst = obj_db.GetDataSet(qry, out ds);
                // Values are filled only when every requested column came back and exactly one
                // form data row matched. If any entry was skipped above, or no row or several rows
                // exist, all values stay unset while the query's status is still returned.
                if (displayFieldDetails.Count == ds.Tables[0].Columns.Count && ds.Tables[0].Rows.Count == 1)
                {
                    for (int j = 0; j < displayFieldDetails.Count; j++)
                    {
                        // Read by metadata id, which is the alias given to the column above.
                        displayFieldDetails[j].value = ds.Tables[0].Rows[0][displayFieldDetails[j].metadataId].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
                ds = null;
            }
            return rst;
        }


        /// <summary>
        /// To Save configured display field - meta data and position (Order of list of values)
        /// </summary>
        /// <param name="dispFieldToSave">Meta data and position to save</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        public int SaveDisplayField(DisplayFieldsToSave dispFieldToSave)
        {           
            int rst = -1;
            DisplayFieldsToSave.ApplicationDetails applicationDetails = null;           
            string[] metadataArr = null,
                positionArr = null;
            int count=0;
            string qry = string.Empty, qry2 = string.Empty;            
            try
            {
                //Insert the configured meta data and its position to db - which will used for result grid configuration
                applicationDetails = new DisplayFieldsToSave.ApplicationDetails();
                // This swaps in the caller's own application details for the object created just
                // above, so the userKid and tenantId set next are also written onto the caller's
                // object.
                applicationDetails = dispFieldToSave.application;
                applicationDetails.userKid = loggeduser.user_kid;
                applicationDetails.tenantId = loggeduser.tenantid;
                foreach (DisplayFieldsToSave.DisplayFieldDetails field in dispFieldToSave.fields)
                {
                    // metadataId and position are parallel comma-separated lists: the i-th
                    // metadata id goes to the i-th position. For a tile, "m1,0" with "1,2" stores
                    // only m1 at position 1, because "0" marks a slot left empty and is never
                    // written.
                    metadataArr = field.metadataId.Split(',');
                    positionArr = field.position.Split(',');
                    int metaCount = metadataArr.Length;
                    count = positionArr.Length;
                    if (metaCount == count)
                    {
                        // Each display type has a fixed slot count, and both lists must be exactly
                        // that long.
                        if (MatchDisplayTypeCountandMetadataCount(count, field.displayType))
                        {
                            //Insert the configured meta data only if its not there in the db
                            for (int i = 0; i < count; i++)
                            {
                                //Storing the meta data only if the metadata is configured - Since each display type have different set of metadata (mandatory/optional)
                                if (metadataArr[i] != "0")
                                {
                                    foreach (string assetType in field.assetTypeList)
                                    {
                                        // A slot is matched by user, position, tenant, display
                                        // type, asset type and application, not by metadata id. If
                                        // the slot already has a row, the update below overwrites
                                        // its metadata id, so saving "a" and then "b" at position
                                        // 1 leaves one row holding "b".
                                        if (!IsAlreadyExist(applicationDetails.userKid, assetType, metadataArr[i], positionArr[i], applicationDetails.tenantId, field.displayType, applicationDetails.applicationId))
                                        {
                                            qry = "insert into " + obj_db.datadb + "artwork_displayfields " + obj_db.rowlock + "(userkid,assettypeid,metadataid,position,tenantid,displaytype,applicationid)"
                                                + " values('" + SqlText(applicationDetails.userKid) + "','" + SqlText(assetType) + "','" + SqlText(metadataArr[i]) + "','" + SqlText(positionArr[i]) + "','" + SqlText(applicationDetails.tenantId) + "','" + (int)field.displayType + "','" + SqlText(applicationDetails.applicationId) + "')";
                                            rst = obj_db.Execute(qry);
                                        }
                                        else
                                        {
                                            qry2 = "update " + obj_db.datadb + " artwork_displayfields " + obj_db.rowlock + " set metadataid='" + SqlText(metadataArr[i]) + "' where userkid='" + SqlText(applicationDetails.userKid) + "' and position='" + SqlText(positionArr[i]) + "' and tenantid='" + SqlText(applicationDetails.tenantId) + "' and displaytype='" + (int)field.displayType + "' and assettypeid='" + SqlText(assetType) + "' and applicationid='" + SqlText(applicationDetails.applicationId) + "'";
                                            rst = obj_db.Execute(qry2);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Fendetec.Util.errorlogger.logmessage("InsertSelectedDisplayField: Type and Count Mismatch");
                            // Fields handled earlier in this loop have already been written and
                            // stay written. The status returned is that of the last statement run
                            // before this point, or -1 if none ran.
                            return rst;
                        }
                    }
                    else
                    {
                        Fendetec.Util.errorlogger.logmessage("InsertSelectedDisplayField: Count Mismatch");
                        return rst;
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
                return rst;
            }
            finally
            {
                if (applicationDetails != null)
                {
                    applicationDetails = null;
                }
                if (metadataArr != null)
                {
                    metadataArr = null;
                }
                if (positionArr != null)
                {
                    positionArr = null;
                }
            }
            // The status is that of the last insert or update. If every metadata id was "0" or no
            // asset type was listed, no statement ran and -1 is returned.
            return rst;
        }

        /// <summary>
        /// To Match the count of configured meta data 
        /// </summary>
        /// <param name="count">Total count of configured meta data</param>
        /// <param name="displayType">Display field type - Tile/List/Viewer</param>
        /// <returns>= true meta data count matches, = false  meta data count does not match</returns>
        private bool MatchDisplayTypeCountandMetadataCount(int count, DisplayType displayType)
        {
            bool rst = false;
            try
            {
                switch (displayType)
                {
                    case DisplayType.tile:
                        if (count == 2)
                        {
                            rst = true;
                        }
                        break;
                    case DisplayType.list:
                        if (count == 6)
                        {
                            rst = true;
                        }
                        break;
                    case DisplayType.viewer:
                        if (count == 6)
                        {
                            rst = true;
                        }
                        break;
                    default:
                        rst = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
                return rst;
            }
            return rst;
        }

        /// <summary>
        /// To check the meta data is already configured or not
        /// </summary>
        /// <param name="userKid">User Kid - to get specific meta data config for user</param>
        /// <param name="assetType">Asset Type Id of the file</param>
        /// <param name="metadataId">Meta data Id</param>
        /// <param name="position">Display Position</param>
        /// <param name="tenantId">Tenant Id</param>
        /// <param name="displayType">Display field type - Tile/List/Viewer</param>
        /// <param name="applicationId">Application Id of the file</param>
        /// <returns>= true meta data already configured, = false meta data not configured</returns>
        private bool IsAlreadyExist(string userKid, string assetType, string metadataId, string position, string tenantId, DisplayType displayType, string applicationId)
        {
            bool rst = false;
            string value = string.Empty, qry = string.Empty;
            try
            {
                qry = "select count(*) as displayFieldCount from " + obj_db.datadb + "artwork_displayfields" + obj_db.nolock
                    + " where userkid='" + SqlText(userKid) + "' and position='" + SqlText(position) + "' and tenantid='" + SqlText(tenantId) + "' and displaytype='" + (int)displayType + "' and assettypeid='" + SqlText(assetType) + "' and applicationid='" + SqlText(applicationId) + "'";
                if (obj_db.GetSingleValue(qry, 0, ref value) == 0)
                {
                    // A non-numeric count makes int.Parse throw. That is logged and reported as
                    // not existing, which leads the caller to insert.
                    if (int.Parse(value) != 0)
                    {
                        rst = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
                return rst;
            }
            return rst;
        }

        /// <summary>
        /// To Delete the configured meta data and position (Order of list of values)
        /// </summary>
        /// <param name="removeDispField">Meta data and position to delete</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        public int RemoveDisplayField(DisplayFieldsToSave removeDispField)
        {
            int rst = -1;  
            string qry = string.Empty;
            string[] metadataArr = null,
                positionArr = null;
            try
            {
                metadataArr = removeDispField.field.metadataId.Split(',');
                positionArr = removeDispField.field.position.Split(',');
                int metaCount = metadataArr.Length;
                int count = positionArr.Length;
                if (metaCount == count)
                {
                    // On a count mismatch nothing is deleted and -1 is returned, with no log
                    // entry.
                    if (MatchDisplayTypeCountandMetadataCount(count,removeDispField.field.displayType))
                    {
                        for (int i = 0; i < count; i++)
                        {
                            foreach (string assetType in removeDispField.field.assetTypeList)
                            {
                                // Deletes only rows where the given metadata id still sits at the
                                // given position for the logged-in user. Unlike saving, "0"
                                // entries are not skipped.
                                qry = "delete from " + obj_db.datadb + "artwork_displayfields " + obj_db.rowlock + " where assettypeid='" + SqlText(assetType) + "' and position='" + SqlText(positionArr[i]) + "' and metadataid='" + SqlText(metadataArr[i]) + "' and userKid='" + SqlText(loggeduser.user_kid) + "' and tenantid='" + db.tenantid 
                                    + "' and displaytype='" + (int)removeDispField.field.displayType + "' and applicationId='" + SqlText(removeDispField.application.applicationId) + "'";
                                rst = obj_db.Execute(qry);     
                            }                       
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
                return rst;
            }
            // The status is that of the last delete run, or -1 if none ran.
            return rst;
        }
        /// <summary>
        ///To check the given metadata is a display field metadata or not 
        /// </summary>
        /// <param name="applicationId">Application Id of the file</param>
        /// <param name="assetTypeId">Asset Id of the file</param>
        /// <param name="metadataId">Meta data Id</param>
        /// <param name="displayType">Display field type - Tile/List/Viewer</param>
        /// <returns>true-if found in db,false - not found in db</returns>
        public bool IsDisplayField(string applicationId, string assetTypeId, string metadataId, DisplayType displayType)
        {
            bool rst = false;
            string val = string.Empty;
            int count = 0;
            string qry = string.Empty;
            try
            {
                qry = "select count(metadataid) from " + obj_db.datadb + "artwork_displayfields" + obj_db.nolock
                    + " where assettypeid='" + SqlText(assetTypeId) + "' and applicationid='" + SqlText(applicationId) + "' and metadataid='" + SqlText(metadataId) + "' and displaytype=" + (int)displayType;
                obj_db.GetSingleValue(qry, 0, ref val);
                // If the lookup fails or returns nothing numeric, count stays 0 and the field is
                // reported as not configured.
                int.TryParse(val, out count);
                if (count > 0)
                {
                    rst = true;
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return rst;
        }

        /// <summary>
        /// To Get all asset types of the application
        /// </summary>
        /// <param name="applicationId">Application Id</param>
        /// <param name="assetDetails">Asset type list</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        public int GetAllAssetType(string applicationId, out List<Version5.DMS.Assets.Assets> assetDetails)
        {
            int rst = -1;
            assetDetails = new List<Version5.DMS.Assets.Assets>();
            Fendetec.Artwork.response<List<Version5.DMS.Assets.Assets>> response = null;
            Version5.DMS.Assets.AssetType assetType = null;
            try
            {
                response = new Fendetec.Artwork.response<List<Version5.DMS.Assets.Assets>>();
                assetType = new Version5.DMS.Assets.AssetType();
                assetType.db = obj_db;
                response = assetType.GetAssetTypes(applicationId);
                assetDetails = response.data;
                // Success is reported once GetAssetTypes returns, whatever its response holds.
                rst = 0;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                if (response != null)
                {
                    response = null;
                }
                if (assetType != null)
                {
                    // The AssetType helper is disposed here, after being handed this object's db.
                    assetType.Dispose();
                }
                assetType = null;
            }
            return rst;
        }

        #region GetSelectedDisplayField
        /// <summary>
        /// To Get selected display Field data
        /// </summary>
        /// <param name="applicationId">Application Id of the file</param>
        /// <param name="displayFieldList">display field List data</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        public int GetSelectedDisplayField(string applicationId, out DisplayFields displayFieldList)
        {
            int rst = -1;
            displayFieldList = new DisplayFields();
            try
            {       
                List<DisplayField> dispFieldList = new List<DisplayField>();
                List<Version5.DMS.Assets.Assets> assetDetails = new List<Version5.DMS.Assets.Assets>();
                //Get the Tile View selected Display Field metaData
                rst = GetDisplayFieldbyType(applicationId, DisplayType.tile,out dispFieldList);
                // Only tile and list configurations are loaded here; viewer configurations are not
                // returned.
                displayFieldList.tileView = dispFieldList;
                //Get the List View selected Display Field metaData
                rst = GetDisplayFieldbyType(applicationId, DisplayType.list,out dispFieldList);
                displayFieldList.listView = dispFieldList;
                
                //Get the Asset Type List
                rst = GetAllAssetType(applicationId, out assetDetails);


                List<string> assetTypeIdStrList = new List<string>();
                foreach(Version5.DMS.Assets.Assets item in assetDetails)
                {
                    DisplayFields.AssetMetadataList assetMetadataList= new DisplayFields.AssetMetadataList();
                    List<DisplayFields.MetaData> metaDataList = new List<DisplayFields.MetaData>();
                    assetTypeIdStrList.Add(item.assetId);
                    GetMetaDatabyAssetType(item.assetId, out metaDataList);
                    assetMetadataList.asset = item;
                    assetMetadataList.metaDataList = metaDataList;
                    displayFieldList.allAssets.Add(assetMetadataList);
                }
                List<DisplayFields.MetaData> commonMetaData = new List<DisplayFields.MetaData>();
                GetCommonMetaDatabyAssetType(assetTypeIdStrList, out commonMetaData);
                displayFieldList.allCommonMetaData = commonMetaData;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return rst;
        }

        /// <summary>
        /// To Get selected display Field data By Type
        /// </summary>
        /// <param name="applicationId">Application Id of the file</param>
        /// <param name="displayType">Display field type - Tile/List/Viewer</param>
        /// <param name="displayFields">display field List data</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        private int GetDisplayFieldbyType(string applicationId, DisplayType displayType, out List<DisplayField> displayFields)
        {
            int rst = -1;
            displayFields = new List<DisplayField>();
            DataSet ds = new DataSet();
            try
            {                
                List<string> assetTypeList = new List<string>();
                rst = GetDistinctAssetType(applicationId, displayType,out assetTypeList);
                List<string> metadataIdList = new List<string>();
                List<string> positionList = new List<string>();
                if (rst == 0 && assetTypeList != null)
                {
                    foreach (var assetTypeId in assetTypeList)
                    {
                        rst = GetDisplayMetaDataByAssetType(applicationId, assetTypeId, displayType, out metadataIdList, out positionList);

                        bool isAdded = false;
                        foreach (var dispField in displayFields)
                        {
                            // SequenceEqual is order-sensitive: an asset type with ["a","b"] does
                            // not join a group holding ["b","a"]. A new group is made only when no
                            // group matches, so groups always hold distinct lists and each asset
                            // type lands in exactly one.
                            if (Enumerable.SequenceEqual(metadataIdList, dispField.metaDataList))
                            {
                                dispField.assetList.Add(assetTypeId);
                                isAdded = true;
                            }
                        }
                        if (!isAdded)
                        {
                            var dispField = new DisplayField();
                            dispField.assetList.Add(assetTypeId);
                            dispField.metaDataList = metadataIdList;
                            // The group keeps the positions of the asset type that created it.
                            // Later members are joined on metadata ids only.
                            dispField.positionList = positionList;
                            displayFields.Add(dispField);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return rst;
        }

        /// <summary>
        /// To Get display fields distinct asset type data
        /// </summary>
        /// <param name="applicationId">Application Id of the file</param>
        /// <param name="displayType">Display field type - Tile/List/Viewer</param>
        /// <param name="distinctAssetType">displayAssetTypeList</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        private int GetDistinctAssetType(string applicationId, DisplayType displayType,out List<string> distinctAssetType)
        {
            int rst = -1;
            distinctAssetType = new List<string>();
            DataSet ds = new DataSet();
            try
            {
                // Collects asset types across all users for the application and display type.
                string qry = "select distinct assettypeid from " + obj_db.datadb + " artwork_displayfields " + obj_db.nolock + 
                    " where applicationid='" + SqlText(applicationId) + "' and displaytype=" + (int)displayType;
                rst = obj_db.GetDataSet(qry, out ds);
                if (rst == 0 && ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        distinctAssetType.Add(dr["assettypeid"].ToString());                        
                    }                    
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return rst;
        }

        /// <summary>
        /// To Get selected display Field's Meta Data
        /// </summary>
        /// <param name="applicationId">Application Id of the file</param>
        /// <param name="assetTypeId">Asset Type Id of the file</param>
        /// <param name="displayType">Display field type - Tile/List/Viewer</param>
        /// <param name="metadataIdList">Metadata Id List</param>
        /// <param name="positionList">Position List</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        private int GetDisplayMetaDataByAssetType(string applicationId, string assetTypeId, DisplayType displayType, out List<string> metadataIdList, out List<string> positionList)
        {
            int rst = -1;
            metadataIdList = new List<string>();
            positionList = new List<string>();
            DataSet ds = new DataSet();
            try
            {
                string qry = "select metadataid as metadataId,position from " + obj_db.datadb + " artwork_displayfields " + obj_db.nolock
                    + " where assettypeid='" + SqlText(assetTypeId) + "' and applicationid='" + SqlText(applicationId) + "' and displaytype=" + (int)displayType;
                rst = obj_db.GetDataSet(qry, out ds);
                if (rst == 0 && ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        metadataIdList.Add(dr["metadataId"].ToString());
                        positionList.Add(dr["position"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return rst;
        }

        /// <summary>
        /// To Get Common Meta Data By Asset Type
        /// </summary>
        /// <param name="assetTypeIdList">Asset Id List</param>
        /// <param name="commonMetaData">common MetaData List</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        private int GetCommonMetaDatabyAssetType(List<string> assetTypeIdList, out List<DisplayFields.MetaData> commonMetaData)
        {
            int rst = -1;
            commonMetaData = new List<DisplayFields.MetaData>();
            DataSet ds = new DataSet();
            List<string> metadataIdList = new List<string>();
            try
            {
                string inCondition = string.Empty;
                
                string formVersionId=string.Empty;
                // Builds a quoted, comma-separated IN list, for example 'A1','A2','A3'.
                for (int i = 0; i < assetTypeIdList.Count; i++)
                {
                    if (i != 0)
                    {
                        inCondition += ",";
                    }
                    inCondition += "'" + SqlText(assetTypeIdList[i]) + "'";
                }
                string qry = "select schemaxml as metaDataXml,asset_parentversionid as formVersionId from " + obj_db.datadb + " asset_master " + obj_db.nolock
                    + " inner join " + obj_db.datadb + " asset_version " + obj_db.nolock + " on asset_master.currentversionno=asset_version.versionno"
                    + " and asset_master.assetid=asset_version.assetid where asset_master.assetid in (" + inCondition + ")";
                rst = obj_db.GetDataSet(qry, out ds);
                // The result is the set of instance element names present in every asset type's
                // schema. For example, {x,y,z}, {y,z} and {z,w} give {z}.
                if (rst == 0 && ds.Tables[0].Rows.Count > 0)
                {
                    string metaDataXml = ds.Tables[0].Rows[0]["metaDataXml"].ToString();
                    // Display names are looked up in the first row's form version only, so common
                    // ids missing from that version are dropped by the second query.
                    formVersionId = ds.Tables[0].Rows[0]["formVersionId"].ToString();
                    if (ds.Tables[0].Rows.Count > 1)
                    {
                        string secondMetaDataXml = ds.Tables[0].Rows[1]["metaDataXml"].ToString();
                        metadataIdList = compareFirstTwoXml(metaDataXml, secondMetaDataXml);
                        for (int i = 2; i < ds.Tables[0].Rows.Count; i++)
                        {
                            compareXmltoList(ds.Tables[0].Rows[i]["metaDataXml"].ToString(), ref metadataIdList);
                        }
                    }
                    else
                    {
                        GetMetadataIds(metaDataXml, out metadataIdList);
                    }
                }

                // Reuses the same IN-list form for the common metadata ids.
                inCondition = string.Empty;
                for (int i = 0; i < metadataIdList.Count; i++)
                {
                    if (i != 0)
                    {
                        inCondition += ",";
                    }
                    inCondition += "'" + SqlText(metadataIdList[i]) + "'";
                }

                DataSet ds2 = new DataSet();
                qry = "select form_parameter.display_name as name,form_parameter.element_id as id,form_parameter.element_type as eType from " + obj_db.datadb + " form_parameter " + obj_db.nolock
                    + " where form_version_id='" + SqlText(formVersionId) + "' and form_parameter.element_id in (" + inCondition + ")";
                rst = obj_db.GetDataSet(qry, out ds2);
                foreach (DataRow dr in ds2.Tables[0].Rows)
                {
                    var metaData = new DisplayFields.MetaData();
                    metaData.metaDataId = dr["id"].ToString();
                    metaData.metaDataName = dr["name"].ToString();
                    // Hidden elements are left out. The check ignores case, so "Hidden" and
                    // "HIDDEN" are dropped too.
                    if (dr["eType"].ToString().ToLower() != "hidden")
                    {
                        commonMetaData.Add(metaData);
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return rst;
        }

        /// <summary>
        /// To Get Meta Data By Asset Type
        /// </summary>
        /// <param name="assetTypeId">Asset Id</param>
        /// <param name="commonMetaData">MetaData List</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        private int GetMetaDatabyAssetType(string assetTypeId, out List<DisplayFields.MetaData> commonMetaData)
        {
            int rst = -1;
            commonMetaData = new List<DisplayFields.MetaData>();
            DataSet ds = new DataSet();
            List<string> metadataIdList = new List<string>();
            try
            {
                string inCondition = string.Empty;

                string formVersionId = string.Empty;
                
                string qry = "select schemaxml as metaDataXml,asset_parentversionid as formVersionId from " + obj_db.datadb + " asset_master " + obj_db.nolock
                    + " inner join " + obj_db.datadb + " asset_version " + obj_db.nolock + " on asset_master.currentversionno=asset_version.versionno"
                    + " and asset_master.assetid=asset_version.assetid where asset_master.assetid ='" + SqlText(assetTypeId) + "'";
                rst = obj_db.GetDataSet(qry, out ds);
                if (rst == 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // Each row replaces the id list and form version of the one before it, so with
                    // several rows the last one wins.
                    for (int i1=0;i1<ds.Tables[0].Rows.Count;i1++)
                    {
                        string metaDataXml = ds.Tables[0].Rows[i1]["metaDataXml"].ToString();
                        formVersionId = ds.Tables[0].Rows[i1]["formVersionId"].ToString();
                        GetMetadataIds(metaDataXml, out metadataIdList);
                    }                    
                }

                for (int i = 0; i < metadataIdList.Count; i++)
                {
                    if (i != 0)
                    {
                        inCondition += ",";
                    }
                    inCondition += "'" + SqlText(metadataIdList[i]) + "'";
                }

                DataSet ds2 = new DataSet();
                qry = "select form_parameter.display_name as name,form_parameter.element_id as id,form_parameter.element_type as eType from " + obj_db.datadb + " form_parameter " + obj_db.nolock
                    + " where form_version_id='" + SqlText(formVersionId) + "' and form_parameter.element_id in (" + inCondition + ")";
                rst = obj_db.GetDataSet(qry, out ds2);
                foreach (DataRow dr in ds2.Tables[0].Rows)
                {
                    var metaData = new DisplayFields.MetaData();
                    metaData.metaDataId = dr["id"].ToString();
                    metaData.metaDataName = dr["name"].ToString();
                    if (dr["eType"].ToString().ToLower() != "hidden")
                    {
                        commonMetaData.Add(metaData);
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return rst;
        }

        /// <summary>
        /// To compare the XML with metadata id list
        /// </summary>
        /// <param name="xml">XML</param>
        /// <param name="strList">string list</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        private int compareXmltoList(string xml, ref List<string> strList)
        {
            int rst = -1;
            try
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // With no resolver, LoadXml fetches no external DTD or entity.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xml);
                // Child element names under /model/instance are taken as metadata ids. If that
                // node is missing, the NullReferenceException is logged and the list is left as it
                // was.
                var xnList = xmlDoc.SelectSingleNode("/model/instance").ChildNodes;
                // Walks backward so that RemoveAt does not shift entries that are still to be
                // checked.
                for (int i = strList.Count - 1; i >= 0; i--)
                {
                    bool isEqual = false;
                    foreach (System.Xml.XmlNode xn in xnList)
                    {
                        if (strList[i] == xn.Name)
                        {
                            isEqual = true;
                            break;
                        }
                    }
                    if (!isEqual)
                    {
                        strList.RemoveAt(i);
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return rst;
        }

        /// <summary>
        /// To Get Metadata id list
        /// </summary>
        /// <param name="xml">XML</param>
        /// <param name="strList">string list</param>
        /// <returns>=0 Sucess , !=0 error</returns>
        private int GetMetadataIds(string xml, out List<string> strList)
        {
            int rst = -1;
            strList = new List<string>();
            try
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xml);
                // If the XML does not parse or the node is missing, the error is logged and the
                // list stays empty or partly filled.
                var xnList = xmlDoc.SelectSingleNode("/model/instance").ChildNodes;
                foreach (System.Xml.XmlNode xn in xnList)
                {
                    strList.Add(xn.Name);
                }                
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return rst;
        }

        /// <summary>
        /// To compare first two XML
        /// </summary>
        /// <param name="first">XML</param>
        /// <param name="second">XML</param>
        /// <returns>list of metadata ids present in both XML</returns>
        private List<string> compareFirstTwoXml(string first, string second)
        {
            List<string> strList = new List<string>();
            try
            {
                System.Xml.XmlDocument xmlDoc1 = new System.Xml.XmlDocument();
                xmlDoc1.XmlResolver = null;
                xmlDoc1.LoadXml(first);
                System.Xml.XmlDocument xmlDoc2 = new System.Xml.XmlDocument();
                xmlDoc2.XmlResolver = null;
                xmlDoc2.LoadXml(second);
                var xnList1 = xmlDoc1.SelectSingleNode("/model/instance").ChildNodes;
                var xnList2 = xmlDoc2.SelectSingleNode("/model/instance").ChildNodes;
                // The shorter list drives the outer loop, so the result follows the shorter list's
                // order.
                if (xnList1.Count > xnList2.Count)
                {
                    var tempNodes = xnList1;
                    xnList1 = xnList2;
                    xnList2 = tempNodes;
                }

                foreach (System.Xml.XmlNode xn in xnList1)
                {
                    foreach (System.Xml.XmlNode xn1 in xnList2)
                    {
                        if (xn.Name == xn1.Name)
                        {
                            strList.Add(xn.Name);
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // On a failure, the ids gathered so far are returned. This is an empty list if
                // either document fails to load.
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return strList;
        }
        #endregion

        /// <summary>
        /// Only records that disposal happened. It never touches db or loggeduser, and the
        /// finalizer's call with false changes nothing.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    this.IsDisposed = true;
                }
            }
        }
        public virtual void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~Displayfield()
        {
            this.Dispose(false);
        }
    }
}
