/*
 * Stores uploaded bytes as files in the document store and keeps their form metadata, search queue
 * entries and version history in step. A caller sets db and loggedinuser first; the methods then
 * build storage objects such as sqlfile, sqlbox and sqlrepository on that shared handle and user.
 * Results come back as integer codes, where 0 is success and -1 usually marks an exception or a
 * failed step. New uploads flow from a repository name or a folder id, through the folder's
 * default content type, into addfile. addfile creates, fills, checks in and optionally publishes
 * the file inside one transaction on the shared handle. Other paths replace a file's content, drop
 * its latest version, list the files a package's forms point to, and upload or replace icons in
 * the default application's primary folder.
 */
using Fendetec.Artwork;
using Fendetec.DMS;
using Fendetec.DMS.SqlStorage;
using Fendetec.Forms;
using Fendetec.Global;
using Fendetec.Search;
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5.Application;
using Fendetec.Version5.DMS.Assets;
using Fendetec.Version5.workflow;
using Fendetec.Version5.Xml;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Xml;
using Fendetec.Version5.User;

namespace Fendetec.Version5.DMS
{
    /// <summary>
    /// This class handles all the assets upload related calls.
    /// </summary>
    public class FileUpload
    {

        #region "variables"
        /// <summary>
        /// Shared database handle used by every storage object and raw query in this class, and the
        /// one on which transactions are begun, committed and rolled back. The class never creates
        /// it; it must be assigned through db before any method is called, since the methods
        /// dereference it directly.
        /// </summary>
        karomidb obj_db;
        /// <summary>
        /// Logged-in user handed to each storage object; its tenantid scopes the box lookup in
        /// GetBoxID and its user_kid is written as addedby in file history rows.
        /// </summary>
        user obj_user;
        /// <summary>
        /// Set only by Dispose(true), so a second Dispose call leaves the object unchanged.
        /// </summary>
        bool IsDisposed;
        /// <summary>
        /// Public fields that back the assetTypeVersionId, assetTypeId and assetTypeName
        /// properties, so the same values can be read or written either through the field or
        /// through the property.
        /// </summary>
        public string assetTypeVid, str_assetTypeId, str_assetTypeName;
        #endregion

        #region "Method"

        #region "properties"
        /// <summary>
        /// Wraps obj_db; assign it before calling any method, because most methods reach obj_db
        /// through this property or the field without a null check.
        /// </summary>
        public karomidb db
        {
            get
            {
                return obj_db;
            }
            set
            {
                obj_db = value;
            }
        }

        /// <summary>
        /// Wraps obj_user; some methods read this property and others read the field, and both give
        /// the same object.
        /// </summary>
        public user loggedinuser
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
        /// Plain accessor over assetTypeVid.
        /// </summary>
        public string assetTypeVersionId
        {
            get
            {
                return assetTypeVid;
            }
            set
            {
                assetTypeVid = value;
            }
        }

        /// <summary>
        /// Plain accessor over str_assetTypeId.
        /// </summary>
        public string assetTypeId
        {
            get
            {
                return str_assetTypeId;
            }
            set
            {
                str_assetTypeId = value;
            }
        }

        /// <summary>
        /// Plain accessor over str_assetTypeName.
        /// </summary>
        public string assetTypeName
        {
            get
            {
                return str_assetTypeName;
            }
            set
            {
                str_assetTypeName = value;
            }
        }
        #endregion

        /// <summary>
        /// This method will be called for any asset uploading.
        /// </summary>
        /// <param name="folderVpath"></param>
        /// <param name="contentLength"></param>
        /// <param name="content"></param>
        /// <param name="fileName"></param>
        /// <param name="contentType"></param>
        /// <param name="assetStructure"> User define Metadata for the files</param>
        /// <param name="uploadedFile">Uploaded file details</param>
        /// <returns></returns>
        public int AttachDocument(string folderVpath, long contentLength, byte[] content, string fileName, string contentType, ref AssetTypeStructure assetStructure, out Fendetec.Artwork.WfFile uploadedFile)
        {
            // The out file is assigned first, so the caller gets a non-null WfFile on every return
            // path, including the early returns and the catch.
            uploadedFile = new Fendetec.Artwork.WfFile();
            // -1 is what a caller gets back when the path is empty or an exception occurs.
            int retVal = -1;
            string repositoryID = string.Empty, repositoryName = string.Empty, boxID = string.Empty, objectType = string.Empty,
                objectID = string.Empty, flowElements = string.Empty, workflowStructureXml = string.Empty, contentTypeID = string.Empty,
                metadataXml = string.Empty, workitemName = string.Empty, actionStatus = string.Empty, fileType = string.Empty, mapId = string.Empty;
            
            try
            {
                // A null path makes Trim throw, and the catch then turns that into -1.
                folderVpath = folderVpath.Trim();
                if (folderVpath != null && folderVpath != string.Empty)
                {
                    // The whole trimmed path is passed on as a repository name; GetDMSObjects then
                    // resolves or creates the box and the folder that share that repository.
                    retVal = GetDMSObjects(folderVpath, out repositoryName, out repositoryID, out boxID, out objectID, out objectType);
                    // Any non-zero code from the lookup is returned unchanged, without logging
                    // here.
                    if (retVal == 0)
                    {
                        if (repositoryID != string.Empty && repositoryID != null)
                        {
                            if (boxID != string.Empty && boxID != null)
                            {
                                if (objectID == string.Empty || objectID == null)
                                {
                                    errorlogger.logmessage("Invalid folder ID");
                                }
                                if (objectID != string.Empty && objectID != null)
                                {
                                    // Zero-length content is refused with 205020 before any
                                    // storage call, so nothing is created in the store.
                                    if (contentLength == 0)
                                    {
                                        retVal = 205020;
                                    }
                                    else
                                    {
                                        objectID = objectID.Trim();
                                        // Uploads that come in through this path always ask for
                                        // metadata merging (updateMetadata true) and never publish
                                        // (publishFile false).
                                        retVal = AddfilebyFolderId(objectID, repositoryID, objectType, boxID, folderVpath, fileName, contentLength, content, contentType, out uploadedFile, true, false, assetStructure);
                                    }
                                }
                            }
                            else
                            {
                                // 209032 is returned when the repository resolved but no box id
                                // came back.
                                retVal = 209032;
                                errorlogger.logmessage("Invalid Box ID");
                            }
                        }
                        else
                        {
                            // 204003 is returned when the lookup succeeded but produced no
                            // repository id, for example when no repository has that name.
                            retVal = 204003;
                            errorlogger.logmessage("Invalid repositoy ID");
                        }
                    }
                    else
                    {
                        return retVal;
                    }
                }
                else
                {
                    errorlogger.logmessage("Folder Path is NULL");
                    return retVal;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the chain is reported only as -1; details go to the error log.
                retVal = -1;
                errorlogger.logerror(ex);
            }
            finally
            {
                
            }
            return retVal;
        }

        /// <summary>
        /// This method will be called for primary and secondary doucment uploading.
        /// </summary>
        /// <param name="objectID"></param>
        /// <param name="repositoryID"></param>
        /// <param name="objectType"></param>
        /// <param name="boxID"></param>
        /// <param name="folderVpath"></param>
        /// <param name="fileName"></param>
        /// <param name="contentLength"></param>
        /// <param name="content"></param>
        /// <param name="contentType"></param>
        /// <param name="uploadedFile">uploaded file detail</param>
        /// <param name="assetStructure"> User define metadata </param>
        /// <returns></returns>
        public int AddfilebyFolderId(string objectID, string repositoryID, string objectType, string boxID, string folderVpath, string fileName, long contentLength, byte[] content, string contentType, out Fendetec.Artwork.WfFile uploadedFile, bool updateMetadata, bool publishFile, AssetTypeStructure assetStructure)
        {
            // Initialised so the out parameter is set even if GetFileXml is never reached.
            uploadedFile = new Fendetec.Artwork.WfFile();
            int retVal = -1;
            string contentTypeID;
            int contentType_int = 0;
            string metadataXml;
            string vpath, uploadFilesXml, workitemName = string.Empty, errorText = string.Empty;
            int uploadIndex;

            try
            {
                objectID = objectID.Trim();

                // Finds the folder's default content type; contentType_int comes back as 2 when
                // one exists and 0 otherwise, and metadataXml holds the folder's stored form data
                // for that type.
                retVal = GetDefaultContentType(repositoryID, objectID, objectType, out contentTypeID, out contentType_int, out metadataXml);

                if (retVal == 0)
                {
                    // Upload goes ahead only for folders with a default content type, because
                    // addfile itself does nothing unless its doctype is 2.
                    if (contentType_int == 2)
                    {
                        // GetFileXml wraps addfile; the item XML it builds in uploadFilesXml is
                        // not used by this method, only the return code and uploadedFile.
                        retVal = GetFileXml(repositoryID, boxID, objectID, objectType, contentTypeID, metadataXml, contentType_int, folderVpath, false, fileName, contentLength, content, contentType, out uploadFilesXml, out uploadIndex, ref errorText, ref uploadedFile, updateMetadata, publishFile,assetStructure);
                    }
                    else
                    {
                        // Because GetDefaultContentType only ever sets 0 or 2, this branch always
                        // yields -1; a folder with no default content type therefore reports -1.
                        retVal = contentType_int != 0 ? contentType_int : -1;
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = -1;
                // The stack trace is logged alongside the exception, and the caller only sees -1.
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return retVal;
        }

        /// <summary>
        /// This method will be called for updating file content in asset in fendetec storage
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="contentLength"></param>
        /// <param name="content"></param>
        /// <param name="fileName"></param>
        /// <param name="contentType"></param>
        /// <param name="isPublishFile"></param>
        /// <param name="uploadFile"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public int UpdateFile(string fileId, long contentLength, byte[] content, string fileName, string contentType, bool isPublishFile, out Fendetec.Artwork.WfFile uploadFile, out string errorMessage)
        {
            int retVal = -1;
            sqlfileversion fileversion = null;
            // Assigned first so the out value is non-null on every path, including load failures.
            uploadFile = new Fendetec.Artwork.WfFile();
            sqlfile file = new sqlfile();
            errorMessage = string.Empty;
            try
            {
                // The transaction is opened before the load, so checkout, content write, title
                // change, rename, checkin and optional publish either all commit together or are
                // all rolled back; each failure branch below calls rollbacktran itself.
                obj_db.begintran();
                file.db = obj_db;
                file.loggedinuser = obj_user;
                // Loads by file id; a non-zero code or a missing file ends the update with an
                // error message and a rollback.
                retVal = file.load(fileId);
                if (retVal == 0)
                {
                    if (file.ifexists)
                    {
                        // Extensions are compared without regard to case, so a stored PNG file
                        // accepts "logo.png"; a different extension returns 209009 and leaves the
                        // file untouched.
                        if (file.extension.ToLower() == glbfunctions.getFileExtension(fileName).ToLower())
                        {
                            // Checkout must come before the content write; it hands back the
                            // version object, which is disposed after the branches below.
                            retVal = file.checkout("", ref fileversion);
                            if (retVal == 0)
                            {
                                // New bytes are written into the checked-out version, then the
                                // title and file name are changed to the incoming name, then the
                                // version is checked in.
                                retVal = file.UpdateContentThroughFileStream(content, contentLength, contentType);
                                if (retVal == 0)
                                {
                                    retVal = file.updateversiontitle(fileName);
                                    if (retVal == 0)
                                    {
                                        // Renames the stored file to the incoming file name, which
                                        // the extension check above has already matched.
                                        retVal = file.rename(fileName, "");
                                        if (retVal == 0)
                                        {
                                            // Checkin closes the version before any publish is
                                            // tried.
                                            retVal = file.checkin("");
                                            if (retVal == 0)
                                            {
                                                if (isPublishFile)
                                                {
                                                    // Publish is optional; after a successful publish
                                                    // the version title is written once more from
                                                    // fileName.
                                                    retVal = file.publish("");
                                                    if (retVal == 0)
                                                    {
                                                        retVal = file.updateversiontitle(fileName);
                                                    }
                                                    // A failure either in publish or in the second title
                                                    // update produces the same message and rolls
                                                    // everything back.
                                                    if (retVal != 0)
                                                    {
                                                        errorMessage = "unable to Publish the file";
                                                        errorlogger.logmessage("unable to Publish the file");
                                                        obj_db.rollbacktran();
                                                    }
                                                }
                                                if (retVal == 0)
                                                {
                                                    // File details are read before the commit, inside
                                                    // the same transaction; if reading them fails, the
                                                    // whole update is rolled back rather than returned
                                                    // half done.
                                                    retVal = getFileDetails(fileId, out uploadFile);
                                                    if (retVal == 0)
                                                    {
                                                        obj_db.committran();
                                                    }
                                                    else
                                                    {
                                                        obj_db.rollbacktran();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                errorMessage = "unable to Checkin the file";
                                                errorlogger.logmessage("unable to Checkin the file");
                                                obj_db.rollbacktran();
                                            }
                                        }
                                        else
                                        {
                                            errorMessage = "unable to Rename the file";
                                            errorlogger.logmessage("unable to Rename the file");
                                            obj_db.rollbacktran();
                                        }
                                    }
                                    else
                                    {
                                        errorMessage = "unable to Update version title";
                                        errorlogger.logmessage("unable to Update version title");
                                        obj_db.rollbacktran();
                                    }

                                }
                                else
                                {
                                    errorMessage = "unable to Update version content";
                                    errorlogger.logmessage("unable to Update version content");
                                    obj_db.rollbacktran();
                                }
                            }
                            else
                            {
                                errorMessage = "unable to checkout the file";
                                errorlogger.logmessage("unable to checkout the file");
                                obj_db.rollbacktran();
                            }
                        }
                        else
                        {
                            errorMessage = "File extension doesnot match";
                            retVal = 209009;
                            errorlogger.logmessage("File extension doesnot match");
                            obj_db.rollbacktran();
                        }
                    }
                    else
                    {
                        errorMessage = "File doesnot exists";
                        errorlogger.logmessage("File doesnot exists");
                        obj_db.rollbacktran();
                    }
                }
                else
                {
                    errorMessage = "unable to load the file";
                    errorlogger.logmessage("unable to load the file");
                    obj_db.rollbacktran();

                }
                // Both storage objects are disposed on every branch that ends without an
                // exception.
                if (fileversion != null)
                {
                    fileversion.Dispose();
                }
                fileversion = null;
                if (file != null)
                {
                    file.Dispose();
                }
                file = null;
            }
            catch (Exception ex)
            {
                // Any exception gives a generic message and -1, and the transaction is rolled back
                // only if it is still open.
                errorMessage = "Error on updating the file";
                retVal = -1;
                errorlogger.logmessage("Update file : " + ex.Message);
                errorlogger.logerror(ex, ex.StackTrace);
                // transactionstatus 1 is the check used throughout this class for an open
                // transaction.
                if (obj_db.transactionstatus == 1)
                {
                    obj_db.rollbacktran();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Removes one version of a file and then brings the file row and its form data back in
        /// line with the version that remains highest. No transaction is opened here. The value
        /// returned is the trash status, so the results of the follow-up steps do not change it.
        /// </summary>
        public int DeleteFileVersion(string fileId, string LatestVersionId)
        {
            int retValue = -1;
            sqlfileversion fileversion = new sqlfileversion();
            sqlfile file = new sqlfile();

            try
            {
               
                fileversion.db = obj_db;
                fileversion.loggedinuser = loggedinuser;
                // LatestVersionId is loaded as given; the caller must pass the version that is to
                // be removed.
                retValue = fileversion.load(LatestVersionId);
                if (retValue == 0)
                {
                    if (fileversion.ifexists)
                    {
                        // trash removes the version passed in; the follow-up steps run only when
                        // it returns 0.
                        var status = fileversion.trash();//Deleting latest version
                        if (status == 0)
                        {
                            // Runs after the trash, so its top-1 query on kb_version reads the
                            // versions as they stand after the removal and copies the highest one
                            // back onto kb_file.
                            RollbackToPreviousVersion(fileId);
                            file.db = db;   
                            file.loggedinuser = loggedinuser;
                            // The file is reloaded after the rewrite so that currentversion and
                            // currentversionno reflect the rewritten row.
                            file.load(fileId);
                            if (file.ifexists)
                            {
                                string currentVersionId = file.currentversion.id;
                                // Points the file's form data link and master row at the version
                                // that is now current.
                                this.UpdateFormData(fileId, currentVersionId, Convert.ToString(file.currentversionno));
                            }
                        }
                        return retValue = status;
                    }
                }
                return retValue;
            }
            catch (Exception ex)
            {
                // An exception is logged with its stack trace and -1 is returned.
                errorlogger.logerror(ex, ex.StackTrace);
                return retValue = -1;
            }
        }

        /// <summary>
        /// Records one history row for a file within a workflow workitem. The iteration comes from
        /// the workitem's instance_no, and the action code is turned into a word before the insert.
        /// </summary>
        public int FileHistory(sqlfile objFile, string packageID, string workitemID, string actionStatus, string fileType)
        {
            int retVal = -1, workitemIteration;
            string SQLStr = string.Empty, workitemIterationStr = string.Empty, workitemStatus = string.Empty;
            try
            {
                // The workitem id is escaped before it is placed in the query text.
                SQLStr = "select instance_no from " + obj_db.datadb + "wf_workitem " + obj_db.nolock + " where workitem_id='" + EscapeSqlValue(workitemID) + "'";
                retVal = obj_db.GetSingleValue(SQLStr, 0, ref workitemIterationStr);
                if (retVal == 0)
                {
                    // An instance_no that is missing or not numeric gives an iteration of 0.
                    int.TryParse(workitemIterationStr, out workitemIteration);
                    // "0" maps to Uploaded, "1" to Updated and "2" to Deleted; any other code
                    // leaves workitemStatus empty, and an empty fileaction is stored.
                    if (actionStatus == "0")
                        workitemStatus = "Uploaded";
                    else if (actionStatus == "1")
                        workitemStatus = "Updated";
                    else if (actionStatus == "2")
                        workitemStatus = "Deleted";
                   // The insert runs only when the iteration lookup returned 0.
                   retVal = InsertFileHistory(objFile, packageID, workitemID, workitemIteration, workitemStatus, fileType);
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "FileHistory:" + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Inserts one wf_file_history row stamped with the server's getDate(), the logged-in
        /// user's key and the file's current version id. Every string value is escaped; the
        /// iteration is an int and is concatenated as is.
        /// </summary>
        private int InsertFileHistory(sqlfile objFile, string packageID, string workitemID, int workitemIteration, string actionStatus, string fileType)
        {
            int retVal = -1;
            string strSQL = string.Empty;
            try
            {
                strSQL = "insert into " + obj_db.datadb + "wf_file_history (package_id,workitemid,addedby,addeddate, fileid,fileversionid,iteration,fileaction,filetype) values ('" + EscapeSqlValue(packageID) + "','" + EscapeSqlValue(workitemID) + "','" + EscapeSqlValue(obj_user.user_kid) + "',getDate(),'" + EscapeSqlValue(objFile.id) + "','" + EscapeSqlValue(objFile.currentversion.id) + "'," + workitemIteration + ",'" + EscapeSqlValue(actionStatus) + "','" + EscapeSqlValue(fileType) + "') ";
                // Execute's code is returned directly; exceptions are logged and give -1.
                retVal = obj_db.Execute(strSQL);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "FileHistory:" + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Builds a WfFile for a file id: its name, added date and current version, and then one
        /// entry per version row from a single query, highest version first. Each row also loads
        /// its version object for creator, check-in date, title and page count.
        /// </summary>
        private int getFileDetails(string fileid, out WfFile wf_file)
        {
            int retval = -1;
            // The out value is a new empty WfFile even when the file cannot be loaded.
            wf_file = new WfFile();
            WfFile.FileProperty wfProperty = new WfFile.FileProperty();
            string sqlStr = string.Empty;
             
            try
            {
                DataSet dtst_temp = new DataSet();
                sqlfile file = new sqlfile();
                file.db = obj_db;
                file.loggedinuser = obj_user;
                retval = file.load(fileid);

                // When the load fails or the file does not exist, the method returns with the
                // empty WfFile and the load code.
                if (retval == 0 && file.ifexists)
                {
                    UserJson userJson = new UserJson();
                    userJson.db = db;
                    userJson.loggedinuser = loggedinuser;
                    // The file's added date is converted to ISO form into AddedOn.
                    userJson.ConvertDateFormat(file.addeddate, InputDateFormat.isodateformat, out wf_file.AddedOn);
                    wf_file.ID = fileid;
                    wf_file.Name = file.name;
                    wf_file.CurrentVersionID = file.currentversion.id;
                    wf_file.CurrentVersionNo = file.currentversion.versionno;
                    // highestVersionId and highestVersionNo come from the loaded file's current
                    // version, not from the query rows below.
                    wfProperty.highestVersionId = file.currentversion.id;
                    wfProperty.highestVersionNo = file.currentversion.versionno;
                    wfProperty.fileName = file.name;
                    wf_file.fileProperty = wfProperty;
                    wf_file.ModifiedBy = new List<WfFile.User>();
                    wf_file.Versions = new List<WfFile.FileVersion>();

                    // The inner joins keep only versions whose file sits in a folder, box and
                    // repository chain; the left joins keep versions with no matching user or
                    // content map row. ORDER BY VERSION_NO DESC puts the highest version first in
                    // Versions.
                    sqlStr = "SELECT KB_FILE.FILEID,VERSION_NO, VERSIONID, USER_LASTNAME, PORTAL_USER.USER_KID, KB_VERSION.CHECKIN_INDATE, KB_VERSION.USER_KID " +
                                "FROM " + obj_db.datadb + " KB_VERSION KB_VERSION " + obj_db.nolock + " INNER JOIN " + obj_db.datadb + " KB_FILE KB_FILE " + obj_db.nolock + " ON KB_VERSION.FILEID = '" + EscapeSqlValue(fileid) + "' AND " +
                                "KB_FILE.FILEID=KB_VERSION.FILEID INNER JOIN " + obj_db.datadb + " KB_FOLDER KB_FOLDER " + obj_db.nolock + " ON KB_FOLDER.FOLDERID=KB_FILE.FOLDERID INNER JOIN " + obj_db.datadb + " KB_BOX KB_BOX " + obj_db.nolock + " ON " +
                                "KB_BOX.BOX_ID=KB_FOLDER.BOX_ID INNER JOIN " + obj_db.datadb + " KB_REPOSITORY KB_REPOSITORY " + obj_db.nolock + " ON KB_REPOSITORY.REPOSITORY_ID=KB_BOX.REPOSITORY_ID " +
                                " LEFT OUTER JOIN " + obj_db.datadb + " PORTAL_USER PORTAL_USER " + obj_db.nolock + " ON KB_VERSION.USER_KID=PORTAL_USER.USER_KID" +
                                " LEFT OUTER JOIN " + "KB_CONTENTMAP" + " KB_CONTENTMAP " + obj_db.nolock + " ON KB_FILE.EXTENSION=KB_CONTENTMAP.EXTENSION " +

                                "ORDER BY KB_VERSION.VERSION_NO DESC";

                    // The list is built only when the query returns 0 and a DataSet.
                    retval = obj_db.GetDataSet(sqlStr, out dtst_temp);
                    if (dtst_temp != null && retval == 0)
                    {
                        if (dtst_temp.Tables[0].Rows.Count > 0)
                        {
                            for (int j = 0; j < dtst_temp.Tables[0].Rows.Count; j++)
                            {
                                // Each version is loaded separately, so a file with many versions
                                // makes one extra load per version.
                                var versionid = dtst_temp.Tables[0].Rows[j]["VERSIONID"].ToString();
                                sqlfileversion fileVersion = new sqlfileversion();
                                fileVersion.db = obj_db;
                                fileVersion.loggedinuser = obj_user;
                                // The returned code is the result of the last version load in this
                                // loop.
                                retval = fileVersion.load(versionid);
                                if (retval == 0)
                                {
                                    WfFile.User createdBy = new WfFile.User();
                                    createdBy.id = fileVersion.userkid;
                                    createdBy.name = fileVersion.username;
                                    WfFile.FileVersion wfVersion = new WfFile.FileVersion();
                                    wfVersion.VersionID = versionid;
                                    wfVersion.VersionNumber = fileVersion.versionno;
                                    // Check-in date is converted to ISO form into CreatedOn.
                                    userJson.ConvertDateFormat(fileVersion.checkedindate, InputDateFormat.isodateformat, out wfVersion.CreatedOn);
                                    wfVersion.CreatedBy = createdBy;
                                    wfVersion.Name = fileVersion.title;
                                    VersionPageCount pagecount = new VersionPageCount();
                                    // The page count is worked out from each version's native
                                    // content bytes.
                                    wfVersion.pageCount = pagecount.pageCount(fileVersion.nativecontent.content);
                                    pagecount = null;
                                    wf_file.Versions.Add(wfVersion);

                                }
                                // ModifiedBy gets one entry per query row from the USER_LASTNAME
                                // and USER_KID columns, even when the version load above failed,
                                // so it can hold more entries than Versions.
                                WfFile.User modifiedBy = new WfFile.User();
                                var name = dtst_temp.Tables[0].Rows[j]["USER_LASTNAME"].ToString();
                                var id = dtst_temp.Tables[0].Rows[j]["USER_KID"].ToString();
                                modifiedBy.id = id;
                                modifiedBy.name = name;

                                wf_file.ModifiedBy.Add(modifiedBy);
                            }
                        }
                        // The DataSet is cleared and disposed only on the branch where it was
                        // filled.
                        dtst_temp.Clear();
                        dtst_temp.Dispose();
                    }
                    userJson.Dispose();
                    userJson = null;

                }
                dtst_temp = null;
                // The file object is disposed on every non-exception path.
                file.Dispose();
                file = null;
            }
            catch (Exception ex)
            {
                // An exception gives -1 with whatever had been filled into wf_file so far.
                retval = -1;
                errorlogger.logerror(ex);
                errorlogger.logmessage("get File details :: " + ex.Message);
            }
            return retval;
        }

        /// <summary>
        /// This method will construct a proper heirarchy if not exists already while uploading attachments to asset.
        /// </summary>
        /// <param name="repositoryID"></param>
        /// <param name="folderVpath">Folder vpath for the asset attachment upload</param>
        /// <param name="boxID"></param>
        /// <param name="objectID"></param>
        /// <param name="objectType"></param>
        /// <returns></returns>
        private int CreateHierarchy(string repositoryID, string folderVpath, string boxID, out string objectID, out string objectType)
        {
            objectID = string.Empty;
            objectType = string.Empty;
            int retVal = -1;
            string vpath = string.Empty;
            sqlfolder vFolder = null;
            try
            {
                // Drops everything up to and including the first "/". For "/Repo/Box/Folder" this
                // gives "Repo/Box/Folder".
                vpath = folderVpath.Substring(folderVpath.IndexOf("/") + 1, folderVpath.Length - folderVpath.IndexOf("/") - 1);
                // Cuts off the first segment and prefixes "/root", so "Repo/Box/Folder" becomes
                // "/root/Box/Folder". A path with no second "/" makes Substring throw, and the
                // catch returns -1.
                vpath = "/root" + vpath.Substring(vpath.IndexOf("/"), vpath.Length - vpath.IndexOf("/"));

                sqlbox box = new sqlbox();
                box.db = obj_db;
                box.loggedinuser = loggedinuser;
                // The load result is not checked here; reconstructpath's code decides whether the
                // lookup below runs.
                box.load(boxID);
                // reconstructpath is called with the rewritten path, and the folder is then
                // fetched by that same path.
                retVal = box.reconstructpath(vpath);

                if (retVal == 0)
                {
                    vFolder = box.getfolderbyvpath(vpath);
                    if (vFolder != null)
                    {
                        if (vFolder.ifexists)
                        {
                            objectID = vFolder.id;
                            // "2003" is the object type this class passes alongside folder ids; it
                            // is set only when the folder exists.
                            objectType = "2003";
                        }

                        // The folder is disposed whether or not it exists.
                        vFolder.Dispose();
                    }
                    vFolder = null;
                }
                box.Dispose();
                box = null;
            }
            catch (Exception ex)
            {
                retVal = -1;
                errorlogger.logerror(ex);
                errorlogger.logmessage("CreateHierarchy ::" + ex.Message + " " + retVal);
            }
            return retVal;
        }

        /// <summary>
        /// This method will get all the required DMS Objects(RepositoryID and its Name, BoxID, FolderID, ObjectTye) onces provided with the vpath of the repository.
        ///  This method will first get the repository based on the repository name in the vpath and then then the BoxAndFolder
        ///  Method will then out the resultant DMS objects. 
        /// </summary>
        /// <param name="vpathPassed">Repository name is fetched from this vpath</param>
        /// <param name="repositoryName"></param>
        /// <param name="repositoryID"></param>
        /// <param name="boxID"></param>
        /// <param name="objectID"></param>
        /// <param name="objectType"></param>
        /// <returns></returns>
        #region GET DMS Objects
        private int GetDMSObjects(string vpathPassed, out string repositoryName, out string repositoryID, out string boxID, out string objectID, out string objectType)
        {
            int retVal = -1;
            repositoryName = string.Empty;
            repositoryID = string.Empty;
            boxID = string.Empty;
            objectType = string.Empty;
            objectID = string.Empty;
            string fileName = string.Empty;
            try
            {
                sqlrepository repo = new sqlrepository();
                repo.db = obj_db;
                repo.loggedinuser = loggedinuser;
                // The whole passed string is matched as a repository name, so a caller's path must
                // equal the repository name for the lookup to match.
                retVal = repo.loadbyname(vpathPassed);
                // A missing repository with a load code of 0 returns 0 with empty ids;
                // AttachDocument then reports 204003.
                if (retVal == 0 && repo.ifexists)
                {
                    repositoryName = repo.name;
                    repositoryID = repo.id;
                    // The out fileName receives the box name from GetBoxID, which is also the name
                    // of the folder looked up next.
                    retVal = GetBoxID(repositoryID, out boxID, out fileName);
                    // The folder step runs only when a box id and a box name were both produced.
                    if (retVal == 0 && boxID != string.Empty && fileName != string.Empty)
                    {
                        retVal = GetFolderID(boxID, fileName, out objectID);
                        if (retVal == 0)
                        {
                            // objectType is set only when the folder id lookup or creation
                            // returned 0.
                            objectType = "2003";
                        }
                    }
                }
                // The repository object is disposed on every path that does not throw.
                repo.Dispose();
                repo = null;
            }
            catch (Exception ex)
            {
                // An exception makes the result -1, and the message and code are logged.
                retVal = -1;
                errorlogger.logerror(ex);
                errorlogger.logmessage("GetDMSObjects ::" + ex.Message + " " + retVal);
            }
            return retVal;
        }

        /// <summary>
        /// This method will get the  box id for a particular repositoryID
        /// </summary>
        /// <param name="repositoryID"></param>
        /// <param name="boxID"></param>
        /// <param name="boxName"></param>
        /// <returns></returns>
        private int GetBoxID(string repositoryID, out string boxID, out string boxName)
        {
            int retVal = -1;
            boxID = string.Empty;
            boxName = string.Empty;
            string strSQL = string.Empty;
            try
            {
                // Both the tenant id and the repository id are escaped; the query is limited to
                // the logged-in user's tenant.
                strSQL = "select box_id from " + obj_db.datadb + "kb_box " + obj_db.nolock + " where tenant_id='" + EscapeSqlValue(obj_user.tenantid) + "' and repository_id='" + EscapeSqlValue(repositoryID) + "'";
                retVal = obj_db.GetSingleValue(strSQL, 0, ref boxID);
                sqlbox vBox = new sqlbox();
                vBox.db = obj_db;
                vBox.loggedinuser = obj_user;
                // The GetSingleValue code is replaced by the load code, so an empty or unknown box
                // id leads into one of the CreateBox branches below.
                retVal = vBox.load(boxID);
                if (retVal == 0)
                {
                    if (vBox.ifexists)
                    {
                        boxName = vBox.boxname;
                    }
                    else
                    {
                        // CreateBox replaces both out values with the new box's id and name.
                        retVal = CreateBox(out boxID, out boxName);
                    }
                }
                else
                {
                    retVal = CreateBox(out boxID, out boxName);
                }
                // The box object is disposed before the reference is cleared.
                vBox.Dispose();
                if (vBox != null)
                {
                    vBox = null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the current retVal is returned, which may still be -1.
                errorlogger.logerror(ex, "GetBoxID :: " + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// This method will create a default box for Repository in case not exists
        /// </summary>
        /// <param name="boxID"></param>
        /// <param name="boxName"></param>
        /// <returns></returns>
        private int CreateBox(out string boxID, out string boxName)
        {
            int retVal = -1;
            string str_storagepath;
            boxID = string.Empty;
            boxName = string.Empty;
            try
            {
                sqlbox box = null;
                sqlrepository repo = new sqlrepository();
                repo.db = obj_db;
                repo.loggedinuser = obj_user;
                str_storagepath = repo.storagepath + "\\" + obj_db.serverconfig.tenantname;
                // addbox hands back the new box through ref; the folder step runs only when it
                // returns 0 with a box.
                retVal = repo.addbox(obj_db.serverconfig.tenantname, str_storagepath, repo.storagetype, ref box);
                if (retVal == 0 && box != null)
                {
                    // The box id and name are taken right after creation, so they are set even if
                    // adding the folder fails.
                    boxID = box.id;
                    boxName = box.boxname;
                    sqlfolder objFolder = null;
                    sqlfolder objAddedFolder = null;
                    objFolder = box.rootfolder;
                    // The folder takes the tenant name, the same name passed to addbox, so a later
                    // GetFolderID lookup for a folder named after the box can match it.
                    retVal = objFolder.addchildfolder(obj_db.serverconfig.tenantname, "", ref objAddedFolder);
                    if (objAddedFolder != null)
                    {
                        objAddedFolder.Dispose();
                        objAddedFolder = null;
                    }

                    if (objFolder != null)
                        objFolder.Dispose();

                    objFolder = null;
                    // The box is disposed after its folders are released.
                    box.Dispose();
                }
                box = null;
                if (repo != null)
                {
                    repo.Dispose();
                    repo = null;
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and the current retVal is returned.
                errorlogger.logerror(ex, "CreateBox :: " + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// This method will get Folder id given boxId and boxname
        /// </summary>
        /// <param name="boxID"></param>
        /// <param name="boxName"></param>
        /// <param name="folderID"></param>
        /// <returns></returns>
        private int GetFolderID(string boxID, string boxName, out string folderID)
        {
            int retVal = -1;
            folderID = string.Empty;
            string strSQL = string.Empty;
            sqlbox vBox = null;
            try
            {
                // Name and box id are escaped; a match needs both to agree.
                strSQL = "select folderid from " + obj_db.datadb + "kb_folder " + obj_db.nolock + " where folder_name='" + EscapeSqlValue(boxName) + "' and box_id='" + EscapeSqlValue(boxID) + "' ";
                retVal = obj_db.GetSingleValue(strSQL, 0, ref folderID);
                // Creation happens only when the query itself succeeded; a failed query returns
                // its code with an empty id.
                if (retVal == 0 && folderID == string.Empty)
                {
                    sqlbox box = new sqlbox();
                    box.db = obj_db;
                    box.loggedinuser = obj_user;
                    retVal = box.load(boxID);
                    if (retVal == 0)
                    {
                        sqlfolder objFolder = null;
                        sqlfolder outFolder = null;

                        objFolder = box.rootfolder;
                        // The new folder is a direct child of the root, with the same name that
                        // was searched for.
                        retVal = objFolder.addchildfolder(boxName, "", ref outFolder);
               
                        folderID = outFolder.id;
                        if (outFolder != null)
                        {
                            outFolder.Dispose();
                            outFolder = null;
                        }

                        if (objFolder != null)
                            objFolder.Dispose();

                        objFolder = null;
                       
                    }
                    // The box is disposed whether or not creation succeeded.
                    if (box != null)
                    {
                        box.Dispose();
                        box = null;
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "GetFolderID :: " + ex.Message);
            }
            return retVal;
        }
        #endregion
        #region ATTACHMENT UPLOADING

        /// <summary>
        /// This method will give default content type if the object is folder
        /// </summary>
        /// <param name="repositoryID"></param>
        /// <param name="folderId">Object Id</param>
        /// <param name="objectType">Object Type Value</param>
        /// <param name="contentTypeId">Out Parameter - Content type ID of the folder's default content type</param>
        /// <param name="int_contenttype">out integer indicating the content type as form or template or none of them</param>
        /// <param name="metadataXml">Out Form Data Xml</param>
        /// <returns></returns>
        private int GetDefaultContentType(string repositoryID, string folderId, string objectType, out string contentTypeId, out int int_contenttype, out string metadataXml)
        {
            contentTypeId = "";
            metadataXml = "";
            int_contenttype = 0;
            int retVal = -1;
            try
            {
                contenttype objContentType = new contenttype();
                objContentType.db = obj_db;
                objContentType.loggedinuser = loggedinuser;
                // The object type "2003" is passed literally here; the objectType argument is used
                // only for the metadata lookup below.
                retVal = objContentType.loaddefaultcontent(folderId, "2003");
                if (retVal == 0)
                {
                    if (objContentType.ifexists)
                    {
                        contentTypeId = objContentType.id;
                        // 2 is the only non-zero value this method ever sets; callers treat it as
                        // the sign that an upload can go ahead.
                        int_contenttype = 2;
                    }
                    objContentType.Dispose();
                    objContentType = null;

                    // Metadata is loaded only when a content type id was found; otherwise
                    // metadataXml stays "".
                    if (contentTypeId != "" && contentTypeId != null)
                    {
                        metadata meta = new metadata();
                        meta.db = obj_db;
                        meta.loggedinuser = loggedinuser;
                        meta.repositoryid = repositoryID;
                        meta.objectid = folderId;
                        meta.objecttype = objectType;
                        meta.contenttypeid = contentTypeId;

                        // When meta.load fails, its code becomes the method's result and
                        // metadataXml stays empty, which stops the upload in AddfilebyFolderId.
                        retVal = meta.load();
                        if (retVal == 0)
                        {
                            metadataXml = meta.dataxml;
                        }

                        meta.Dispose();
                        meta = null;
                    }

                }
            }
            catch (Exception ex)
            {
                retVal = -1;
                // The message is logged on its own and then with the full exception.
                errorlogger.logmessage(ex.Message);
                errorlogger.logerror(ex);
            }
            return retVal;
        }

        /// <summary>
        /// This method will upload the file and build the xml of the uploaded files
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <param name="objectID"></param>
        /// <param name="objectType"></param>
        /// <param name="contentTypeId"></param>
        /// <param name="metadataXml"></param>
        /// <param name="int_doctype"></param>
        /// <param name="vpath"></param>
        /// <param name="bool_renamefile"></param>
        /// <param name="uploadFilesXml"></param>
        /// <param name="uploadIndex"></param>
        /// <param name="str_errortext"></param>
        /// <param name="uploadFile">Uploaded File</param>
        /// <param name="updateMetadata">This flag is to check whether to update the metadata or not</param>
        /// <returns></returns>
        private int GetFileXml(string repositoryId, string boxId, string objectID, string objectType, string contentTypeId, string metadataXml, int int_doctype, string vpath, bool bool_renamefile, string fileName, long long_contentlength, byte[] content, string contentType, out string uploadFilesXml, out int uploadIndex, ref string str_errortext, ref Fendetec.Artwork.WfFile uploadFile, bool updateMetadata, bool publishFile, AssetTypeStructure assetStructure)
        {
            uploadIndex = 0;
            int retVal = -1;
            uploadFilesXml = "";
            string str_xml = "";
            string str_cleanxml = "";
            try
            {
                uploadFilesXml = "<items>";

                // The braces below are a plain block, not a condition, so the item XML is appended
                // whatever addfile returned.
                retVal = addfile(repositoryId, boxId, objectID, contentTypeId, metadataXml, vpath, int_doctype, bool_renamefile, content, long_contentlength, contentType, fileName, out str_cleanxml, ref str_errortext, ref uploadFile, updateMetadata, publishFile, assetStructure);
                {
                    str_xml = str_xml + str_cleanxml;
                }

                uploadFilesXml = uploadFilesXml + str_xml.ToString();
                str_xml = null;

                uploadFilesXml = uploadFilesXml + "</items>";
            }
            catch (Exception ex)
            {
                // Exceptions give -1; the items XML may then be incomplete.
                retVal = -1;
                errorlogger.logerror(ex);
                errorlogger.logmessage(ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// This method will upload a file with associated metadata( if any), publish it if requested
        /// and add it to the search queue.
        /// </summary>
        /// <param name="str_repositoryid"></param>
        /// <param name="str_boxid"></param>
        /// <param name="str_folderid"></param>
        /// <param name="str_contentypeid"></param>
        /// <param name="str_metadata"></param>
        /// <param name="str_vpath"></param>
        /// <param name="int_doctype"></param>
        /// <param name="bool_renamefile"></param>
        /// <param name="str_xml">File Xml</param>
        /// <param name="str_errortext"></param>
        /// <param name="uploadFile">Uploaded file</param>
        /// <param name="updateMetadata">This flag is to check whether to update the metadata or not</param>
        /// <returns></returns>
        private int addfile(string str_repositoryid, string str_boxid, string str_folderid, string str_contentypeid, string str_metadata, string str_vpath, int int_doctype, bool bool_renamefile, byte[] content, long long_contentlength, string str_contenttype, string str_actualname, out string str_xml, ref string str_errortext, ref Fendetec.Artwork.WfFile uploadFile, bool updateMetadata, bool publishFile, AssetTypeStructure assetStructure)
        {
            WorkflowStructure objworkflow = new WorkflowStructure();
            WorkflowConversion objworkflowconversion = new WorkflowConversion();
            XmlConversion objXmlConversion = new XmlConversion();
            int retVal = -1;
            str_xml = string.Empty;
            string str_escapedfilename = "";
            string str_fileid = "";
            string str_fileversionid = "";
            sqlfile objFile = null;
            string SQLInsertStr = "";
            string metaDataXML = "";
            string formVersionId = string.Empty;
            sqlbox objBox = null;
            try
            {
                // Only doctype 2, the folder-default-content-type case, does any work; any other
                // value returns -1 untouched.
                if (int_doctype == 2)
                {
                    // The form version linked to the content type is read before the transaction;
                    // it is only used by the search collection procedure after a publish.
                    formVersionId = GetFormVersionIdByContentTyprId(str_contentypeid);
                    objBox = new sqlbox();
                    objBox.db = obj_db;
                    objBox.loggedinuser = loggedinuser;
                    retVal = objBox.load(str_boxid);
                    if (retVal == 0)
                    {
                        // The transaction covers everything from file creation to the commit; the
                        // finally block rolls it back if it is still open.
                        obj_db.begintran();

                        str_escapedfilename = str_actualname;

                        if (bool_renamefile == true)
                        {
                            // The prefix is the server's current date and time in its culture
                            // format, with "/" and ":" replaced by "-", joined to the name with
                            // "_"; it only changes the stored name, while the version title keeps
                            // the original name.
                            str_escapedfilename = System.DateTime.Now.ToString().Replace("/", "-").Replace(":", "-") + "_" + str_escapedfilename;
                        }
                        // With metadata requested, the asset's instance values are merged into the
                        // folder's metadata XML before the file exists, so the file is created
                        // with the merged metadata.
                        if (updateMetadata && assetStructure != null)
                        {
                            SQLInsertStr = "2002";
                            if (assetStructure.instance != null && assetStructure.instance.Count > 0)
                            {
                                // The merged XML replaces str_metadata; ContentTypeXml's return
                                // code is not checked.
                                ContentTypeXml(str_metadata, assetStructure, out str_metadata);
                            }

                        }


                        // addfile creates the file record in the folder with its name, content
                        // type and metadata, and hands back the sqlfile through ref.
                        retVal = objBox.addfile(str_folderid, str_escapedfilename, "", str_contentypeid, str_metadata, int_doctype, ref objFile);
                        if (retVal == 0)
                        {
                            // The content is written first, then the version title is set, then
                            // the version is checked in; each failure rolls back at once.
                            retVal = objFile.UpdateContentThroughFileStream(content, long_contentlength, str_contenttype);
                            if (retVal == 0)
                            {
                                // The title uses the name as uploaded, not the date-prefixed
                                // stored name.
                                retVal = objFile.updateversiontitle(str_actualname);
                                if (retVal == 0)
                                {
                                    retVal = objFile.checkin("");
                                    if (retVal == 0)
                                    {
                                        str_fileid = objFile.id;
                                        str_fileversionid = objFile.currentversion.id;
                                        // The version number is read after checkin so the item XML
                                        // and the returned WfFile carry the checked-in number.
                                        String versionNo = objFile.versionno.ToString();
                                        if (updateMetadata && assetStructure != null)
                                        {
                                            SQLInsertStr = "2002";
                                            // UpdateMetaDataOnly receives the file id with type
                                            // "2002"; it resolves the current version itself and
                                            // writes the merged XML into the form data linked to
                                            // that version.
                                            retVal = UpdateMetaDataOnly(str_fileid, SQLInsertStr, str_metadata);
                                            if (retVal == 0)
                                            {
                                                // Publishing can only happen on this metadata
                                                // branch; an upload without metadata is never
                                                // published here.
                                                if (publishFile)
                                                {
                                                    if (retVal == 0)
                                                    {
                                                        retVal = objFile.publish("");
                                                    }
                                                    if (retVal == 0)
                                                    {
                                                        // The version id is read after publish, so the
                                                        // search queue and the attribute collection refer to
                                                        // the version current after publishing.
                                                        var fileVersionId = objFile.currentversion.id;
                                                        // The version is queued as type "2010" for module
                                                        // "2"; retVal is then reassigned by the stored
                                                        // procedure call.
                                                        retVal = addsearchqueue(fileVersionId, "2010", "2");
                                                        objFile.updateversiontitle(str_actualname);
                                                        /**** SEARCH COLLECTION UPDATE ****/
                                                        retVal = obj_db.ExecuteProcedure(obj_db.configdb + "insert_kb_attr_coll", "'" + EscapeSqlValue(fileVersionId) + "','" + EscapeSqlValue(formVersionId) + "'");
                                                        // Commit happens here even if the procedure returned
                                                        // non-zero; the non-zero code still leads to the
                                                        // exception below and a -1 result.
                                                        obj_db.committran();
                                                    }
                                                    else
                                                    {
                                                        // The exception reaches the catch, which rolls back
                                                        // and returns -1.
                                                        throw new Exception("error in publish document");
                                                    }
                                                }
                                                else
                                                {
                                                    // Metadata without publish commits straight after
                                                    // the form data update.
                                                    obj_db.committran();
                                                }
                                            }
                                            else
                                            {
                                                // A failed metadata update abandons the whole upload
                                                // through the catch.
                                                throw new Exception("Error in adding metadata for file");
                                            }
                                        }
                                        else
                                        {
                                            // Without metadata, the new version is queued for
                                            // search, and the commit runs only if queueing
                                            // succeeded; otherwise the transaction stays open
                                            // until the finally rolls it back.
                                            if (retVal == 0)
                                            {
                                                retVal = addsearchqueue(str_fileversionid, "2010", "2");
                                            }
                                            if (retVal == 0)
                                            {
                                                obj_db.committran();
                                            }
                                        }

                                        // Builds the result item, for example <item value="F1"
                                        // type="2002" vpath="/Repo/Sub/a.pdf" name="a.pdf"
                                        // vid="V1" vno="1"/>, with every value XML-encoded; vpath
                                        // joins the folder path, "/" and the stored name.
                                        str_xml = "<item value = \"" + glbfunctions.encodexml(str_fileid) + "\" type=\"2002\" vpath=  \"" + glbfunctions.encodexml(str_vpath.ToString()) + "/" + glbfunctions.encodexml(str_escapedfilename) + "\" name= \"" + glbfunctions.encodexml(str_actualname) + "\" vid=\"" + glbfunctions.encodexml(str_fileversionid) + "\"  vno=\"" + glbfunctions.encodexml(versionNo) + "\"/>";

                                        // The returned WfFile describes the checked-in file with a
                                        // single version entry; it is filled even on branches that
                                        // go on to raise an error below.
                                        uploadFile.ID = str_fileid;
                                        uploadFile.Name = objFile.name;
                                        uploadFile.CurrentVersionNo = versionNo;
                                        uploadFile.CurrentVersionID = str_fileversionid;
                                        Version5.User.UserJson userJson = new Version5.User.UserJson() { db = db, loggedinuser = loggedinuser };
                                        // The added date is converted to ISO form and reused as
                                        // the version's CreatedOn.
                                        userJson.ConvertDateFormat(objFile.addeddate, InputDateFormat.isodateformat, out uploadFile.AddedOn);
                                        userJson.Dispose();
                                        Fendetec.Artwork.WfFile.FileVersion ver = new Fendetec.Artwork.WfFile.FileVersion();
                                        ver.CreatedOn = uploadFile.AddedOn;
                                        ver.Name = objFile.name;
                                        ver.VersionID = str_fileversionid;
                                        ver.VersionNumber = versionNo;
                                        Fendetec.Artwork.VersionPageCount pagecount = new Fendetec.Artwork.VersionPageCount();
                                        // The page count is worked out from the current version's
                                        // native content.
                                        ver.pageCount = pagecount.pageCount(objFile.currentversion.nativecontent.content);
                                        pagecount = null;
                                        uploadFile.Versions = new List<Fendetec.Artwork.WfFile.FileVersion>();
                                        uploadFile.Versions.Add(ver);
                                        uploadFile.fileProperty = new Fendetec.Artwork.WfFile.FileProperty();
                                        uploadFile.fileProperty.fileName = objFile.name;
                                        uploadFile.fileProperty.highestVersionId = str_fileversionid;
                                        uploadFile.fileProperty.highestVersionNo = versionNo;
                                        // Marks this WfFile as a file created by this call, as
                                        // opposed to one read by getFileDetails.
                                        uploadFile.newlyAddedFile = true;
                                        
                                    }
                                    else
                                    {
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
                            }
                        }
                        else
                        {
                            obj_db.rollbacktran();
                        }

                        // Only clears the local reference; the caller's array is not affected.
                        content = null;
                    }

                    if (objFile != null)
                        objFile.Dispose();

                    objFile = null;

                    if (objBox != null)
                        objBox.Dispose();

                    objBox = null;

                    // Any non-zero result is turned into an exception carrying a readable message;
                    // the catch then reports -1.
                    if (retVal != 0)
                    {
                        errorconstants objErr = new errorconstants();
                        // Status texts are loaded for the user's culture from the install
                        // directory.
                        objErr.loadlanguage(loggedinuser.userculture, obj_db.serverconfig.installdir);
                        if (retVal == -1)
                        {
                            // For -1 the database's last error description is used. The text takes
                            // the form " a.pdf No :-1 Desc :<description>" followed by a literal
                            // backslash and n, since "\\n" is two characters.
                            str_errortext = str_errortext + " " + str_escapedfilename + " " + "No :" + retVal + " Desc :" + obj_db.error.description + "\\n";
                            throw new Exception(str_errortext);
                        }
                        else
                        {
                            // Other codes are looked up in errorconstants, so 205016 becomes "
                            // a.pdf No :205016 Desc :" followed by its status text.
                            str_errortext = str_errortext + " " + str_escapedfilename + " " + "No :" + retVal + " Desc :" + objErr.getstatustext(retVal).ToString() + "\\n";
                            objErr.Dispose();
                            objErr = null;
                            throw new Exception(str_errortext);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is returned as -1; the original code survives only inside
                // str_errortext.
                retVal = -1;
                errorlogger.logerror(ex);
                if (obj_db.transactionstatus == 1)
                {
                    obj_db.rollbacktran();
                }
                // Returning here still runs the finally block.
                return retVal;
            }
            finally
            {
                // Any transaction left open, for example after a failed search queue on the
                // non-metadata path, is rolled back before leaving.
                if (obj_db.transactionstatus == 1)
                {
                    obj_db.rollbacktran();
                }
            }
            return retVal;
        }


        /// <summary>
        /// Returns the name of the form table behind a file's content type, found through the
        /// content type's items and form_version; it gives an empty string when nothing matches or
        /// the query fails. UpdateMetaDataOnly uses the value as a table name.
        /// </summary>
        private string GetFormName(string fileId)
        {
            string formName = string.Empty;
            try
            {
              string SQLStr="select table_name from kb_file inner join kb_contenttypes on kb_file.content_typeid = kb_contenttypes.content_typeid "+
              "and kb_file.fileid = '" + EscapeSqlValue(fileId) + "' inner join kb_contenttype_items on kb_contenttypes.content_typeid = kb_contenttype_items.content_typeid "+
              "inner join form_version on form_version.version_id = kb_contenttype_items.item_id";
                // The code from GetSingleValue is ignored; only the filled name matters.
                obj_db.GetSingleValue(SQLStr, 0, ref formName);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return formName;
        }

        /// <summary>
        /// Copies the highest remaining kb_version row of a file onto kb_file: state, title,
        /// check-in user and date, version number and size.
        /// </summary>
        private int RollbackToPreviousVersion(string fileId)
        {
            int retVal = -1;
            string sqlStr = string.Empty,versionNo=string.Empty, state = string.Empty, title = string.Empty, lastcheckedinby = string.Empty, lastcheckedindate = string.Empty, guids = string.Empty, fileSizeStr = string.Empty;
           int fileSizeInt=0;
            DataSet dts = null;
            try
            {
                // top(1) with ORDER BY version_no DESC returns at most one row, the highest
                // version.
                sqlStr = "select top(1) versionid, fileid, checkin_indate, contentguid, version_no, status, versiontitle,user_kid from " + db.datadb + "kb_version " + db.nolock + " where fileid = '" + EscapeSqlValue(fileId) + "' order by version_no desc";

                retVal = db.GetDataSet(sqlStr, out dts);
                if (dts != null && dts.Tables[0].Rows.Count > 0)
                {
                    // The loop runs at most once because of top(1).
                    for (int j = 0; j < dts.Tables[0].Rows.Count; j++)
                    {
                        lastcheckedindate = Convert.ToString(dts.Tables[0].Rows[j]["checkin_indate"]);
                        guids = Convert.ToString(dts.Tables[0].Rows[j]["contentguid"]);
                        versionNo = Convert.ToString(dts.Tables[0].Rows[j]["version_no"]);
                        state = Convert.ToString(dts.Tables[0].Rows[j]["status"]);
                        title = Convert.ToString(dts.Tables[0].Rows[j]["versiontitle"]);
                        lastcheckedinby = Convert.ToString(dts.Tables[0].Rows[j]["user_kid"]);

                    }
                    /**** Getting filesize from Content table Using content rowguid ***/
                    string fileSizeSTR = "select  contentlength from " + db.datadb + "kb_content " + db.nolock + " where rowguid='" + EscapeSqlValue(guids) + "'";
                    // The size comes from kb_content, matched by the version's contentguid.
                    retVal = db.GetSingleValue(fileSizeSTR, 0, ref fileSizeStr);
                    if (!string.IsNullOrEmpty(fileSizeStr))
                    {
                        // A missing or non-numeric size is written as 0.
                        Int32.TryParse(fileSizeStr, out fileSizeInt);
                    }
                    /**** End ***/
                    sqlStr = "update kb_file set current_state='" + EscapeSqlValue(state) + "',title='" +
                        EscapeSqlValue(title) + "',lastcheckedinby='" + EscapeSqlValue(lastcheckedinby) + "',lastcheckedindate='" +
                        EscapeSqlValue(lastcheckedindate) + "',lastcheckedinversion='" + EscapeSqlValue(versionNo) + "',currentversion='" + EscapeSqlValue(versionNo) +
                        "',lastcheckedoutby='" + EscapeSqlValue(lastcheckedinby) + "',filesize='"+fileSizeInt+"' where fileid='" + EscapeSqlValue(fileId) + "'";
                     // Sets both lastcheckedinversion and currentversion to the selected version
                     // number, and lastcheckedoutby to that version's user.
                     retVal = db.Execute(sqlStr);
                }
                else
                {
                    // No version rows means nothing is updated; the catch logs the query text and
                    // returns the GetDataSet code held in retVal.
                    throw new Exception("error in removing latest version" + sqlStr);
                }
                return retVal;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
                return retVal;
            }
        }

        /// <summary>
        /// Points a file's form data at its current version. It reads the form data version linked
        /// to the current file version (type 2010), the master linked to the file (type 2002) and
        /// that version's model XML. Then it updates the master's version number and model XML, and
        /// re-links the file to the form data version.
        /// </summary>
        private int UpdateFormData(string fileId, string currentVersion, string currentVersionNumber)
        {
            int retValue = -1;
            string masterId = string.Empty, versionId = string.Empty, upDSql = string.Empty, modelXml = string.Empty;
            try
            {
                #region GettingMasterIdVersionIdAndModelXMLFromTable
                // Each lookup result replaces retValue, so only the last statement's code is
                // returned.
                string SQLStr = "select version_id from " + db.datadb + "kb_contentdatalink" + db.nolock + " where item_id='" + EscapeSqlValue(currentVersion) + "' and item_type='2010'";
                retValue = db.GetSingleValue(SQLStr, 0, ref versionId);
                SQLStr = "select master_id from " + db.datadb + "kb_contentdatalink " + db.nolock + " where item_id='" + EscapeSqlValue(fileId) + "' and item_type='2002'";
                retValue = db.GetSingleValue(SQLStr, 0, ref masterId);
                SQLStr = "select model_xml from " + db.datadb + "form_data_version " + db.nolock + " where  version_id='" + EscapeSqlValue(versionId) + "' and master_id='" + EscapeSqlValue(masterId) + "'";
                retValue = db.GetSingleValue(SQLStr, 0, ref modelXml);
                // The master row is updated only when a master id was found.
                if (!String.IsNullOrWhiteSpace(masterId))
                {
                    // Both current_versionno and lastcheckedinversion receive the version number
                    // passed in; the model XML is escaped before insertion.
                    upDSql = "update " + db.datadb + "form_data_master " + db.rowlock + " set current_versionno = '" + EscapeSqlValue(currentVersionNumber) + "',model_xml='" + EscapeSqlValue(modelXml) + "',lastcheckedinversion='" + EscapeSqlValue(currentVersionNumber) + "' where master_id = '" + EscapeSqlValue(masterId) + "'";
                    retValue = db.Execute(upDSql);
                }
                #endregion
                #region Update formElementFileVersionId
                // Runs whether or not a master id was found, and writes versionId as read above.
                upDSql = "update " + db.datadb + "kb_contentdatalink " + db.rowlock + " set version_id = '" + EscapeSqlValue(versionId) + "' where  item_id='" + EscapeSqlValue(fileId) + "' and item_type='2002'";
                retValue = db.Execute(upDSql);
                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the last code held is returned.
                errorlogger.logerror(ex,ex.StackTrace);
            }
            return retValue;

        }

        /// <summary>
        /// Writes the instance part of a model XML into the form data linked to a file version and
        /// queues the affected items for search. objectType "2002" means objectId is a file id,
        /// which is swapped for its current version id with type "2010"; other types are used as
        /// given. Callers such as addfile rely on this running inside their transaction.
        /// </summary>
        public int UpdateMetaDataOnly(string objectId, string objectType, string parentXml)
        { 
             XmlDocument parentXmlDoc = new XmlDocument();
            XmlDocument metaDataXmlDoc = new XmlDocument();
            int retVal = -1;
            string sqlStr = "";
            string masterId = "";
            string versionId = "";
            formdata Masterformdata = null;
            sqlfile Objectfile = null;
            DataSet dts = null;
            formdataversion formversion = null;
            string formName = string.Empty;
            string tempXml = string.Empty;
            sqlfileversion sqlversion = null;
            int int_versionnxtno=0;
            bool canUpdateFormData = true;
            string inputFileId = string.Empty;
            try
            {
                tempXml = parentXml;
                // A null or empty XML does nothing and returns -1.
                if (parentXml != null && parentXml != string.Empty)
                {
                    parentXmlDoc.LoadXml(parentXml);
                    if (parentXmlDoc != null)
                    {
                        // Only the first /model/instance element is kept, as its outer XML; if
                        // there is none, the null node makes this line throw and the catch returns
                        // -1.
                        tempXml = parentXmlDoc.SelectNodes("/model/instance")[0].OuterXml;
                    }
                    else
                    {
                        errorlogger.logmessage("unable to load xml");
                    }

                    // For a file id, the original id is kept in inputFileId for the file-level
                    // search queue entry below.
                    if (objectType == "2002")
                    {
                        inputFileId = objectId;
                        Objectfile = new sqlfile();
                        Objectfile.db = obj_db;
                        Objectfile.loggedinuser = loggedinuser;
                        retVal = Objectfile.load(objectId);
                        if (retVal == 0)
                        {
                            if (Objectfile.ifexists)
                            {
                                // From here on objectId is the current version id and objectType
                                // is "2010".
                                objectId = Objectfile.currentversion.id;
                                objectType = "2010";
                                canUpdateFormData = true;
                            }
                        }
                        else
                        {
                            errorlogger.logmessage("error in loading file");
                        }
                        Objectfile.Dispose();
                        Objectfile = null;
                    }
                    sqlversion = new sqlfileversion();
                    sqlversion.db = obj_db;
                    sqlversion.loggedinuser = loggedinuser;
                    // Loading the version must succeed and find it; otherwise no form data is
                    // touched.
                    retVal = sqlversion.load(objectId);
                    if (retVal == 0)
                    {
                        if (sqlversion.ifexists)
                        {
                            // The form table name is read through the version's file id and is
                            // joined into the query below as a table name.
                            formName = GetFormName(sqlversion.fileid);
                            Int32.TryParse(sqlversion.file.currentversion.versionno, out int_versionnxtno);
                            #region GET VERSIONID AND MASTERID

                             // The joins keep only files with binflag 0, a link row whose item is
                             // this version with the given type, a matching master and form data
                             // version, and a row in the form's own table; an empty form name
                             // makes the query invalid.
                             sqlStr = "select form_data_master.master_id,kb_contentdatalink.version_id from " + obj_db.datadb + "kb_repository " + obj_db.nolock +
                                   " inner join " + obj_db.datadb + "kb_folder   " + obj_db.nolock +
                            "   on kb_repository.repository_id = kb_folder.repository_id inner join  " + obj_db.datadb + "kb_file   " + obj_db.nolock +
                            "   on kb_folder.folderid=kb_file.folderid and kb_file.binflag=0 inner join " + obj_db.datadb + "kb_version  " + obj_db.nolock +
                            "  on kb_file.fileid=kb_version.fileid inner join  " + obj_db.datadb + "kb_contentdatalink  " + obj_db.nolock + "" +
                            "   on kb_contentdatalink.item_id=kb_version.versionid and kb_contentdatalink.item_id='" + objectId.Replace("'", "''") + "' and kb_contentdatalink.item_type='" + objectType.Replace("'", "''") + "' inner join  " + obj_db.datadb + "form_data_master   " + obj_db.nolock + "" +
                            "  on kb_contentdatalink.master_id=form_data_master.master_id inner join  " + obj_db.datadb + "form_data_version  " + obj_db.nolock + "" +
                            " on form_data_master.master_id=form_data_version.master_id and form_data_version.version_id=kb_contentdatalink.version_id inner join " + obj_db.datadb + "" + formName + " " + obj_db.nolock + " on form_data_master.form_data_id=" + formName + ".form_data_id";

                            retVal = db.GetDataSet(sqlStr, out dts);  
                            #endregion

                             // Only the first matching row is used.
                             if (retVal == 0 && dts != null && dts.Tables[0].Rows.Count > 0)
                            {
                                masterId = dts.Tables[0].Rows[0]["master_id"].ToString();
                                versionId = dts.Tables[0].Rows[0]["version_id"].ToString();
                                if (versionId != null && versionId != "" && masterId != null && masterId != "")
                                {
                                    Masterformdata = new formdata();
                                    Masterformdata.db = obj_db;
                                    Masterformdata.loggedinuser = loggedinuser;
                                    Masterformdata.load(masterId);
                                    formversion = new formdataversion();
                                    formversion.db = obj_db;
                                    formversion.loggedinuser = loggedinuser;
                                    formversion.load(versionId);
                                    // Writes happen only when both records exist and the data
                                    // version belongs to the master found.
                                    if (Masterformdata.ifexists && formversion.ifexists && Masterformdata.id == formversion.masterid)
                                    {
                                        //update Metadata
                                        if (canUpdateFormData)
                                        {
                                            // The master's data is replaced with the instance XML,
                                            // and on success the file id is queued for search as
                                            // type "2002".
                                            retVal = Masterformdata.updatedata(tempXml, true);
                                            if (retVal == 0)
                                            {
                                                retVal = addsearchqueue(inputFileId, "2002", "2");
                                            }
                                        }
                                        // The version's model_xml is stored as a Unicode literal
                                        // with quotes doubled; the ids come from the loaded
                                        // objects.
                                        sqlStr = "update " + obj_db.datadb + "form_data_version " + obj_db.rowlock + " set form_data_id = '" + formversion.formdataid + "',model_xml=N'" + tempXml.Replace("'", "''") + "' Where master_id = '" + formversion.masterid + "' and  version_id='" + formversion.id + "'";
                                        // retVal is reassigned here, so the method's result
                                        // reflects this update and the version queue call that
                                        // follows.
                                        retVal = obj_db.Execute(sqlStr);
                                        if (retVal == 0)
                                        {
                                            retVal = addsearchqueue(objectId, "2010", "2");
                                        }
                                    }
                                    
                                    formversion.Dispose();
                                    formversion = null;
                                    Masterformdata.Dispose();
                                    Masterformdata = null;
                                }                                
                            }
                        }
                        sqlversion.Dispose();
                        sqlversion = null;
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
                // rollbacktran is called without checking transactionstatus; when called from
                // addfile this rolls back the upload's transaction as well.
                obj_db.rollbacktran();
                return -1;
            }
            return retVal;
        }

        /// <summary>
        /// Loads the folder's metadata XML, merges the asset's instance values into it through
        /// XmlConversion, and returns the whole document as a string. A null asset structure gives
        /// an empty string; an empty instance list returns the XML unchanged with a code of -1.
        /// </summary>
        private int ContentTypeXml(string parentXml, AssetTypeStructure assetStructure, out string contentTypeXml)
        {
            XmlDocument parentXmlDoc = new XmlDocument();
            XmlConversion xmlConversion = new XmlConversion();
            int retVal = -1;
            contentTypeXml = string.Empty;
            try
            {

                xmlConversion.db = obj_db;
                xmlConversion.loggedinuser = obj_user;
                // XML that does not parse throws, which gives -1 with an empty output.
                parentXmlDoc.LoadXml(parentXml);
                if (assetStructure != null)
                {

                    // A document without /model/instance throws here and ends with the same -1 and
                    // empty output.
                    int childNodeCount = parentXmlDoc.SelectNodes("/model/instance")[0].ChildNodes.Count;
                    if (assetStructure.instance != null && assetStructure.instance.Count > 0)
                    {
                        // Single-value fields are written first, then repeating fields; the result
                        // of the second call is the one returned.
                        retVal = xmlConversion.CreateSingleElement(ref parentXmlDoc, assetStructure);
                        retVal = xmlConversion.RepeatFieldElement(ref parentXmlDoc, assetStructure);
                    }
                    contentTypeXml = parentXmlDoc.InnerXml;
                }
                return retVal;
            }
            catch (Exception ex)
            {
                retVal = -1;
                errorlogger.logerror(ex, ex.StackTrace);
                return retVal;
            }
        }

        /// <summary>
        /// Asks the file layer whether an extension is allowed; the out flag stays false on any
        /// failure.
        /// </summary>
        public int issupportedext(string str_extension, out bool bool_issupported)
        {
            bool_issupported = false;
            int int_retval = -1;
            try
            {
                sqlfile file = new sqlfile();
                file.db = obj_db;
                file.loggedinuser = loggedinuser;
                int_retval = file.issupportedextension(str_extension, ref bool_issupported);
                file.Dispose();
            }
            catch (Exception e)
            {
                int_retval = -1;
                errorlogger.logerror(e);
            }
            return int_retval;
        }

        /// <summary>
        /// This method will add the file to the SearchQueue for Text extraction and will be handled by Search module(RMI)
        /// </summary>
        /// <param name="str_objectid"></param>
        /// <param name="str_objecttype"></param>
        /// <param name="str_moduleid"></param>
        /// <returns></returns>
        public int addsearchqueue(string str_objectid, string str_objecttype, string str_moduleid)
        {
            int int_retval = -1;
            string strUserKid = "0012RGV3UYNIVTI767V7MFKW";
            int int_status = 1;
            searchqueue searchque = null;
            try
            {
                searchque = new searchqueue();
                searchque.db = obj_db;
                searchque.loggedinuser = loggedinuser;
                // The entry is recorded under the fixed key held in strUserKid, not under the
                // logged-in user's key.
                int_retval = searchque.add(strUserKid, str_objectid, str_objecttype, str_moduleid, int_status);
                searchque.Dispose();
            }
            catch (Exception e)
            {
                // Exceptions give -1; the queue object is then not disposed.
                int_retval = -1;
                errorlogger.logerror(e);
            }
            return int_retval;
        }

        /// <summary>
        /// This method will get all the files in the form of Worfile object 
        /// that are available in the package
        /// </summary>
        /// <param name="packageId"></param>
        /// <returns></returns>
        public int GetAllFilesInPackage(string packageId, out List<WfFile> packageFiles)
        {
            int retValue = -1;
            packageFiles = new List<WfFile>();
            DataSet fileElements = null;
            try
            {
                // Each returned row describes one file element: its column, the table derived from
                // it, and the parent element's type and id.
                retValue = GetFileFormParameter(packageId, out fileElements);
                if (retValue == 0 && fileElements != null && fileElements.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < fileElements.Tables[0].Rows.Count; i++)
                    {
                        // These are declared inside the loop so that refColumnName starts empty
                        // for every element and only "doclook" parents carry a reference column.
                        string colName = string.Empty, tableName = string.Empty, parentId = string.Empty, refColumnName = string.Empty;
                        List<WfFile> formFiledetails = null;
                        colName = fileElements.Tables[0].Rows[i]["column_name"].ToString();
                        tableName = fileElements.Tables[0].Rows[i]["parent_table"].ToString();
                        parentId = fileElements.Tables[0].Rows[i]["parent_element_id"].ToString();
                        if (fileElements.Tables[0].Rows[i]["parent_element_type"].ToString() == "doclook")
                        {
                            retValue = GetFileReferrrenceStatus(tableName, parentId, out refColumnName);
                        }
                        // retValue ends as the last element's code; files from earlier elements
                        // stay in packageFiles whatever later ones return.
                        retValue = GetFileUsingFormElementId(packageId, colName, tableName, refColumnName, out formFiledetails);
                        if (retValue == 0 && formFiledetails != null)
                        {
                            packageFiles.AddRange(formFiledetails);
                        }
                    }
                }
                // When the parameter query produced no DataSet, this line throws and the catch
                // returns -1.
                fileElements.Dispose();
                fileElements = null;
            }
            catch (Exception EX)
            {
                retValue = -1;
                errorlogger.logmessage("GetAllFilesInPackage :: " + EX.Message);
                errorlogger.logerror(EX, EX.Message);
            }
            return retValue;
        }

        /// <summary>
        /// Builds the name of the "_isref" column for a parent element and keeps it only if exactly
        /// one such column exists in that table in the data database. For table "frm_a" and element
        /// "el1" it gives "frm_a.el1_isref".
        /// </summary>
        private int GetFileReferrrenceStatus(string parentTable, string parentElementId, out string refColumnName)
        {
            int retValue = -1;
            refColumnName = string.Empty;
            string colName = string.Empty;
            string strSql = string.Empty, count = string.Empty;
            try
            {
                refColumnName = parentTable + "." + parentElementId + "_isref";
                colName = parentElementId + "_isref";
                // The catalog compared is datadb with all dots removed, so a datadb of "db1." is
                // checked as "db1".
                strSql = "SELECT count(*) FROM  INFORMATION_SCHEMA.COLUMNS " + obj_db.nolock + " WHERE COLUMN_NAME = N'" + EscapeSqlValue(colName) + "' AND TABLE_NAME ='" + EscapeSqlValue(parentTable) + "'  AND TABLE_CATALOG='" + EscapeSqlValue(obj_db.datadb.Replace(".", "")) + "'";
                retValue = obj_db.GetSingleValue(strSql, 0, ref count);
                if (retValue == 0)
                {
                    int int_count = 0;
                    Int32.TryParse(count, out int_count);
                    // A count of 0, or more than 1, clears the name, so no refType column is read
                    // for that element.
                    if (int_count != 1)
                    {
                        refColumnName = string.Empty;
                    }
                }
            }
            catch (Exception EX)
            {
                retValue = -1;
                errorlogger.logmessage("GetFileReferrrenceStatus :: " + EX.Message);
                errorlogger.logerror(EX, EX.Message);
            }
            return retValue;
        }

        /// <summary>
        /// Returns the file-type elements (display_type 18) of the forms linked to a package. The
        /// inner select strips '.'+element_id from column_name to get the parent table, so
        /// "frm_a.el2" with element "el2" yields "frm_a". The outer join then adds the parent
        /// parameter's element type and id.
        /// </summary>
        private int GetFileFormParameter(string packageId, out DataSet fileElements)
        {
            fileElements = null;
            int retValue = -1;
            string strSql = string.Empty;
            try
            {
                strSql = "select a.column_name,a.parent_table,a.parent_id,form_parameter.element_type as parent_element_type,form_parameter.element_id as parent_element_id from (select column_name,REPLACE(column_name,'.'+element_id,'') as parent_table,parent as parent_id from " + obj_db.datadb + " wf_formdatalink " + obj_db.nolock + " inner join " + obj_db.datadb + "form_parameter on form_parameter.form_version_id=wf_formdatalink.form_version_id and item_id='" + EscapeSqlValue(packageId) + "' and display_type='18' inner join form_data_master on form_data_master.master_id=wf_formdatalink.master_id) a inner join form_parameter on a.parent_id = form_parameter.parameter_id";
                // The DataSet is handed back as filled; a failed query leaves it as GetDataSet set
                // it.
                retValue = obj_db.GetDataSet(strSql, out fileElements);
            }
            catch (Exception EX)
            {
                retValue = -1;
                errorlogger.logmessage("GetFileFormParameter :: " + EX.Message);
                errorlogger.logerror(EX, EX.Message);
            }
            return retValue;
        }

        /// <summary>
        /// Loads file details for every non-null file id in one form column of a package and sets
        /// refFile from the reference column when one applies.
        /// </summary>
        private int GetFileUsingFormElementId(string packageId, string columnName, string tableName, string refColumn, out List<WfFile> formFiledetails)
        {
            int retValue = -1;
            DataSet fileIds = null;
            formFiledetails = new List<WfFile>();
            try
            {
                retValue = GetFileIdFromDataTable(packageId, columnName, refColumn, tableName, out fileIds);
                if (retValue == 0 && fileIds != null && fileIds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < fileIds.Tables[0].Rows.Count; i++)
                    {
                        string fileId = string.Empty;
                        WfFile fileDetails = new WfFile();
                        fileId = fileIds.Tables[0].Rows[i]["fileId"].ToString();
                        // Files whose details fail to load are left out of the list.
                        retValue = getFileDetails(fileId, out fileDetails);
                        if (retValue == 0 && fileDetails != null)
                        {
                            // refFile takes the row's refType as an integer when a reference
                            // column was used; otherwise, or if the value does not parse, it is 0.
                            if (refColumn != null && refColumn != string.Empty)
                            {
                                if (fileIds.Tables[0].Columns.Contains("refType"))
                                {
                                    Int32 refvalue = 0;
                                    Int32.TryParse(fileIds.Tables[0].Rows[i]["refType"].ToString(), out refvalue);
                                    fileDetails.refFile = refvalue;
                                }
                                else
                                {
                                    fileDetails.refFile = 0;
                                }
                            }
                            else
                            {
                                fileDetails.refFile = 0;
                            }
                            formFiledetails.Add(fileDetails);
                        }
                    }
                }
                // A null DataSet from a failed query makes this throw, and the catch returns -1.
                fileIds.Dispose();
                fileIds = null;
            }
            catch (Exception EX)
            {
                retValue = -1;
                errorlogger.logmessage("GetFileUsingFormElementId :: " + EX.Message);
                errorlogger.logerror(EX, EX.Message);
            }
            return retValue;
        }

        /// <summary>
        /// Builds a select of one form column as fileId, plus the reference column as refType when
        /// given, over the form table rows linked to the package. Rows where the column is null are
        /// skipped. For "frm_a.el2" and "frm_a.el1_isref" the list becomes "frm_a.el2 as fileId ,
        /// frm_a.el1_isref as refType".
        /// </summary>
        private int GetFileIdFromDataTable(string packageId, string columnName, string refColumn, string tableName, out DataSet fileData)
        {
            int retValue = -1;
            fileData = null;
            string strSql = string.Empty, columnValues = string.Empty;
            try
            {
                if (refColumn != null && refColumn != string.Empty)
                {
                    columnValues = columnName + " as fileId , " + refColumn + " as refType ";
                }
                else
                {
                    columnValues = columnName + " as fileId ";
                }
                // The table and column names go into the text as they are; only the package id is
                // escaped.
                strSql = "select " + columnValues + "  from " + obj_db.datadb + "wf_formdatalink inner join " + obj_db.datadb + "form_data_master on form_data_master.master_id=wf_formdatalink.master_id and  item_id='" + EscapeSqlValue(packageId) + "'  inner join " + obj_db.datadb + "" + tableName + " on form_data_master.form_data_id=" + obj_db.datadb + "" + tableName + ".form_data_id and " + columnName + " is not null";
                retValue = obj_db.GetDataSet(strSql, out fileData);
            }
            catch (Exception EX)
            {
                retValue = -1;
                errorlogger.logmessage("GetFileIdFromDataTable :: " + EX.Message);
                errorlogger.logerror(EX, EX.Message);
            }
            return retValue;
        }

        /// <summary>
        /// Returns the item_id linked to a content type, read as a form version id; a failed query
        /// is logged and gives an empty string.
        /// </summary>
        private string GetFormVersionIdByContentTyprId(string contentTypeid)
        {
            string formVersionId = string.Empty;
            string strSQL = string.Empty;
            try
            {
                strSQL = "select item_id from " + obj_db.datadb + " kb_contenttype_items where content_typeid='" + EscapeSqlValue(contentTypeid) + "'";
                if (obj_db.GetSingleValue(strSQL, 0, ref formVersionId) != 0)
                {
                    throw new Exception("Error in getting formversionid");
                }
            }
            catch (Exception EX)
            {
                errorlogger.logerror(EX, EX.StackTrace);
            }
            return formVersionId;
        }

        /// <summary>
        /// Doubles each single quote so that a value can sit inside a quoted SQL literal, turning
        /// "it's" into "it''s"; null becomes an empty string.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }
        #endregion

        #region worklight Icons Upload
        /// <summary>
        /// Uploads a posted icon into the default application's primary folder as a published file
        /// with the asset's metadata, and returns the new file id. Empty uploads give 205020 and
        /// unsupported extensions give 205016. The catch only logs, so an exception returns
        /// whatever code retValue held at that moment.
        /// </summary>
        public int UploadIcons(ref HttpPostedFile postedFile, ref AssetTypeStructure assetStructure, out string fileId)
        {
            int retValue = -1;
            WfFile uploadFile = new WfFile();
            byte[] content = null;
            long postedFileLength = 0;
            string postedFileContentType = string.Empty, errorMessage = string.Empty;
            string defaultApplId = string.Empty, fileName = string.Empty;
            string repositoryId = string.Empty, boxId = string.Empty, folderId = string.Empty, assetVersionId = string.Empty;
            bool isSupported = false;
            fileId = string.Empty;
            try
            {
                postedFileLength = postedFile.ContentLength;
                postedFileContentType = postedFile.ContentType;
                fileName = postedFile.FileName;
                if (postedFileLength == 0)
                {
                    retValue = 205020;
                    return retValue;
                }
                else
                {
                    content = new byte[postedFileLength];
                    Stream filestream = postedFile.InputStream;
                    // The posted stream is read into a buffer of the posted length and then
                    // closed.
                    filestream.Read(content, 0, Convert.ToInt32(postedFileLength));
                    filestream.Close();
                }
                if (content.Length == 0)
                {
                    retValue = 205020;
                    return retValue;
                }

                // Resolves the default application's primary repository, box and folder and its
                // icon asset version; nothing is uploaded if any of these fails.
                retValue = GetDefaultSystemRepo(out repositoryId, out boxId, out folderId, out assetVersionId, out defaultApplId);
                if (retValue == 0)
                {
                    // assetDetails must already exist on the structure; these values then reach
                    // the caller through the ref parameter.
                    assetStructure.assetDetails.applicationId = defaultApplId;
                    assetStructure.assetDetails.assetVersionId = assetVersionId;
                    retValue = issupportedext(glbfunctions.getFileExtension(fileName), out isSupported);
                    if (retValue == 0)
                    {
                        if (isSupported)
                        {
                            // Passes updateMetadata and publishFile as true with an empty path, so
                            // the item vpath starts with "/" followed by the stored name.
                            retValue = retValue = AddfilebyFolderId(folderId, repositoryId, "2003", boxId, string.Empty, fileName, postedFileLength, content, postedFileContentType, out uploadFile, true, true, assetStructure);
                            if (retValue == 0)
                            {
                                fileId = uploadFile.ID;
                            }
                        }
                        else
                        {
                            retValue = 205016;
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("Error in checking supported file extension");
                    }
                }
                else
                {
                    errorlogger.logmessage("Error in getting default system Repository");
                }
                if (uploadFile != null)
                {
                    uploadFile = null;
                }
            }
            catch (Exception EX)
            {
                errorlogger.logerror(EX, "UploadIcons : " + EX.Message);
            }
            return retValue;
        }

        /// <summary>
        /// Reads the default application id, loads that application's settings, finds its icon
        /// asset version and returns the application's primary repository, box and folder ids. The
        /// three ids are set only when every step returns 0; otherwise they stay empty.
        /// </summary>
        private int GetDefaultSystemRepo(out string repositoryId, out string boxId, out string folderId, out string assetVersionId, out string defaultApplId)
        {
            int retVal = -1;
            repositoryId = string.Empty;
            boxId = string.Empty;
            folderId = string.Empty;
            assetVersionId = string.Empty;
            defaultApplId = string.Empty;
            applicationsetting obj = null;
            try
            {
                obj = new applicationsetting();
                obj.db = obj_db;
                obj.loggedinuser = obj_user;
                // The default application id is set even if later steps fail.
                retVal = obj.GetDefaultApplication(out defaultApplId);
                if (retVal == 0)
                {
                    retVal = obj.loadbyapplicationid(defaultApplId);
                    if (retVal == 0 && obj.ifexists)
                    {
                        // The icon asset must be found before the folder ids are copied.
                        retVal = GetIconAssetType(defaultApplId, out assetVersionId);
                        if (retVal == 0)
                        {
                            repositoryId = obj.primaryRepositoryId;
                            boxId = obj.primaryBoxId;
                            folderId = obj.primaryFolderId;
                        }
                    }
                }
                if (obj != null)
                {
                    obj.Dispose();
                    obj = null;
                }
            }
            catch (Exception EX)
            {
                errorlogger.logerror(EX, "GetDefaultSystemRepo : " + EX.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Returns the current version id of the asset named "Icon Asset" in an application,
        /// matched on the asset master's currentversionno; the application id is escaped.
        /// </summary>
        private int GetIconAssetType(string applicationId, out string assetVersionId)
        {
            int retVal = -1;
            string strSql = string.Empty;
            assetVersionId = string.Empty;
            try
            {
                strSql = "select asset_version.versionid from " + obj_db.datadb + "asset_master inner join " + obj_db.datadb + "asset_version on  asset_master.assetname='Icon Asset' and asset_version.versionno=asset_master.currentversionno  and asset_version.assetid=asset_master.assetid  and asset_master.applicationid='" + EscapeSqlValue(applicationId) + "' ";
                retVal = obj_db.GetSingleValue(strSql, 0, ref assetVersionId);
            }
            catch (Exception EX)
            {
                errorlogger.logerror(EX, "GetIconAssetType : " + EX.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Replaces the content of an existing icon file with a posted file and publishes it
        /// through UpdateFile, after the same length, default application and extension checks as
        /// UploadIcons. Any failure from UpdateFile, including an extension mismatch, becomes
        /// 208005, and its error message is not passed on.
        /// </summary>
        public int UpdateIcons(ref HttpPostedFile postedFile, ref AssetTypeStructure assetStructure, string fileId)
        {
            int retValue = -1;
            WfFile uploadFile = new WfFile();
            byte[] content = null;
            long postedFileLength = 0;
            string base64String = string.Empty;
            string postedFileContentType = string.Empty, errorMessage = string.Empty, defaultApplId = string.Empty;
            string fileName = string.Empty;
            bool isSupported = false;
            string repositoryId = string.Empty, boxId = string.Empty, folderId = string.Empty, assetVersionId = string.Empty;
            try
            {
                postedFileLength = postedFile.ContentLength;
                postedFileContentType = postedFile.ContentType;
                fileName = postedFile.FileName;
                if (postedFileLength == 0)
                {
                    retValue = 205020;
                    return retValue;
                }
                else
                {
                    content = new byte[postedFileLength];
                    Stream filestream = postedFile.InputStream;
                    filestream.Read(content, 0, Convert.ToInt32(postedFileLength));
                    filestream.Close();
                    // The Base64 text is built from the content.
                    base64String = Convert.ToBase64String(content);
                }
                if (content.Length == 0)
                {
                    retValue = 205020;
                    return retValue;
                }
                // The default application lookup also fills assetStructure with the application id
                // and icon asset version, as in UploadIcons.
                retValue = GetDefaultSystemRepo(out repositoryId, out boxId, out folderId, out assetVersionId, out defaultApplId);
                if (retValue == 0)
                {
                    assetStructure.assetDetails.applicationId = defaultApplId;
                    assetStructure.assetDetails.assetVersionId = assetVersionId;
                    retValue = issupportedext(glbfunctions.getFileExtension(fileName), out isSupported);
                    if (retValue == 0)
                    {
                        if (isSupported)
                        {
                            // isPublishFile is true, so the updated icon is checked in and
                            // published within UpdateFile's transaction.
                            retValue = UpdateFile(fileId, postedFileLength, content, fileName, postedFileContentType,true, out uploadFile, out errorMessage);
                            if (retValue != 0)
                            {
                                retValue = 208005;
                            }
                        }
                        else
                        {
                            retValue = 205016;
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("Error in checking supported file extension");
                    }
                }
                else
                {
                    errorlogger.logmessage("Error in getting default system Repository");
                }
                if (uploadFile != null)
                {
                    uploadFile = null;
                }
            }
            catch (Exception EX)
            {
                errorlogger.logerror(EX, "UpdateIcons : " + EX.Message);
            }
            return retValue;
        }

        #endregion
        #endregion

        #region "Dispose or Destruction methods"
        /// <summary>
        /// Only drops the references to the database handle and user; neither object is disposed.
        /// Dispose(false) from the finalizer changes nothing.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    obj_user = null;
                    obj_db = null;
                    IsDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            // After this call the instance holds no handle, so any further method call fails on
            // the null database reference.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, which leaves all fields as they are.
        /// </summary>
        ~FileUpload()
        {
            Dispose(false);
        }
        #endregion
    }
}
