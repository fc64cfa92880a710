/*
 * Turns a page of search hits, given as JSON documents, into one string of HTML tiles for a
 * document listing. DisplaySearchResult walks the docs array and calls DisplayRecords for each
 * hit. DisplayRecords loads the file or file version from SQL storage and reads an asset type name
 * from its metadata XML. It then gets the user's permissions through the kb_getsecurity procedure
 * and builds the tile from the smaller Build* helpers, each one gated by a permission bit. The db
 * and loggedinuser properties must be set before rendering, because every loader and query reads
 * them, and the permission fields are shared state rewritten for each hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Net.Http.Headers;
using System.IO;
using System.Xml;
using Fendetec.Version5.Metadata;
using Fendetec.Util;

namespace Fendetec.Version5.DMS
{
    /// <summary>
    /// Holds the database handle, user and session id used while rendering, plus the permission
    /// values of the hit being rendered at the moment; those values are overwritten for each
    /// record, so one instance renders records strictly one after another.
    /// </summary>
    public class BuildSearchedFiles
    {
        /// <summary>
        /// Database handle given to every storage, metadata and security object created during
        /// rendering and used directly for the security and favourite queries; Dispose sets it to
        /// null.
        /// </summary>
        private Fendetec.Util.karomidb obj_db;
        /// <summary>
        /// User given to each loader object; its user_kid is passed to kb_getsecurity and filters
        /// the favourite count query.
        /// </summary>
        private Fendetec.Security.user obj_user;
        /// <summary>
        /// Copied into the sessionid query parameter of every thumbnail URL built by
        /// BuildFileThumb.
        /// </summary>
        private String sessionID;
        /// <summary>
        /// Backing value for primarySettings: the largest Primary_perm among the security rows of
        /// the current record.
        /// </summary>
        private int primaryValue;
        /// <summary>
        /// Backing value for extendedSettings: the bitwise OR of every Ext_perm row of the current
        /// record, tested bit by bit with CheckDMSExtendedSecurity.
        /// </summary>
        private int extendedValue;

        /// <summary>
        /// Becomes true once Dispose(true) has run, so later Dispose calls do nothing.
        /// </summary>
        private bool IsDisposed;

        //
        // Constructors
        //
        public BuildSearchedFiles()
        {
        }

        //
        // Properties
        //

        public Fendetec.Util.karomidb db
        {
            set
            {
                this.obj_db = value;
            }
            get
            {
                return this.obj_db;
            }
        }

        /// <summary>
        /// Must be set before rendering, because the user is handed to every loader and its
        /// user_kid is used in both raw queries.
        /// </summary>
        public Fendetec.Security.user loggedinuser
        {
            set
            {
                this.obj_user = value;
            }
            get
            {
                return this.obj_user;
            }
        }

        /// <summary>
        /// Session id copied into thumbnail URLs; when unset, the URL carries an empty sessionid
        /// value.
        /// </summary>
        public String sessionId
        {
            set
            {
                this.sessionID = value;
            }
            get
            {
                return this.sessionID;
            }
        }
        /// <summary>
        /// Largest Primary_perm found by the security lookup for the current record.
        /// </summary>
        private int primarySettings
        {
            set
            {
                this.primaryValue = value;
            }
            get
            {
                return this.primaryValue;
            }
        }
        /// <summary>
        /// Permission bits of the current record; DisplayRecords resets this to 0 before each
        /// lookup, so a failed or empty lookup turns off every gated action.
        /// </summary>
        private int extendedSettings
        {
            set
            {
                this.extendedValue = value;
            }
            get
            {
                return this.extendedValue;
            }
        }

        /// <summary>
        /// display search results
        /// </summary>
        public int DisplaySearchResult(DataSet obj_searchfields, JToken obj_response, int int_totalcount,
            JToken obj_highlight, JToken obj_debug, int int_pagestartcount, out bool bool_getnext
            , out int int_currentend, ref searchvalues searchInput, int int_count, out String fileListHtml)
        {
            // Renders the hits from absolute position int_pagestartcount up to the page end and
            // appends them to fileListHtml. The result is 0 on every path; callers read the markup
            // and the paging state from the out parameters. bool_getnext and int_currentend are
            // assigned first, so they have defined values even when the method returns early.
            bool_getnext = false;
            bool boolStatus = true;
            bool reachedLast = false;
            JToken obj_file;
            String currentFileHtml = string.Empty;
            fileListHtml = string.Empty;
            int i = 0;
            int int_pageend;
            int recordCount = 0;
            // Stays -1 when the response is null or the total count is zero, because the paging
            // block below is then skipped.
            int_currentend = -1;
            int int_file_count;
            int int_reval = 0;

            DataSet boxList = null;
            try
            {
                // With no response or a zero total, nothing is rendered and fileListHtml stays
                // empty.
                if (obj_response != null && int_totalcount > 0)
                {
                    // Worked example: with start 20, maxRecords 10 and total 25, the page end is
                    // 30, which is clamped to 25 and marks this as the last page.
                    int_pageend = int_pagestartcount + searchInput.maxRecords;
                    if (int_pageend > int_totalcount)
                    {
                        int_pageend = int_totalcount;
                        reachedLast = true;
                    }
                    int_currentend = int_pageend;
                    // A missing or empty docs array ends the method here; int_currentend already
                    // holds the page end, but no markup is produced.
                    JToken token = obj_response.SelectToken("docs");
                    if (token == null || !token.HasValues)
                    {
                        int_reval = 0;
                        return int_reval;
                    }
                    // Numbering starts at searchInput.start rather than 0, so element ids such as
                    // id_share_N built from this number keep rising from page to page.
                    int_file_count = searchInput.start;

                    // The docs array is indexed from 0 relative to this page, while the stop test
                    // below adds int_pagestartcount to get the absolute position.
                    obj_file = token[i];
                    while (boolStatus)
                    {
                        // DisplayRecords returns an empty string for hits that are missing, hidden
                        // or failed, so only rendered tiles add to the list; int_count is passed
                        // by ref and is raised inside it.
                        currentFileHtml = DisplayRecords(ref obj_searchfields, obj_file, ref int_count, ref obj_highlight, ref obj_debug, int_file_count, ref searchInput);
                        fileListHtml = fileListHtml + currentFileHtml;
                        int_file_count++;
                        obj_file = null;
                        recordCount++;
                        // Once the running count reaches maxRecords the method returns at once,
                        // leaving bool_getnext false. The count starts from the int_count
                        // argument, not from zero.
                        if (int_count >= searchInput.maxRecords)
                        {
                            int_reval = 0;
                            return int_reval;
                        }
                        i++;
                        // The loop goes on while the absolute position is below the page end. With
                        // start 20 and end 25, i takes 1 to 4 here after hit 0, so five hits are
                        // rendered; a null element also ends the loop.
                        if ((int_pagestartcount + i) < int_pageend)
                        {
                            obj_file = token[i];
                            if (obj_file == null)
                                boolStatus = false;
                        }
                        else
                            boolStatus = false;
                    }
                    if (currentFileHtml != null && currentFileHtml != string.Empty)
                    {
                        int_reval = 0;
                    }

                    // Asks the caller for a further page only when fewer than 10 hits were
                    // counted, at least one hit was processed and the clamp above did not mark
                    // this page as the last.
                    if (int_count < 10 && recordCount > 0 && !reachedLast)
                        bool_getnext = true;


                    token = null;
                    if (boxList != null)
                    {
                        //dispose dataset
                        boxList.Clear();
                        boxList.Dispose();
                    }
                    boxList = null;

                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed; fileListHtml keeps the tiles built before the
                // failure and the method still returns 0.
                errorlogger.logerror(e);
                errorlogger.logmessage(e.StackTrace);
            }
            return int_reval;
        }

        /// <summary>
        /// Builds the HTML tile for one hit and adds 1 to int_count when the hit's id is non-empty
        /// and no early return or exception happens. It returns an empty string when the object
        /// does not load, when its objtype is neither 2002 nor 2010, when it is archived without
        /// bit 128, when display fields fail, or when an exception is caught.
        /// </summary>
        private String DisplayRecords(ref DataSet boxList, JToken obj_file, ref int int_count, ref JToken highlights,
            ref JToken debug, int count, ref searchvalues searchInput)
        {
            int versionNo = 0;
            Fendetec.Version5.Security.SecurityConfig obj_security = new Fendetec.Version5.Security.SecurityConfig();

            String objectID = string.Empty;
            String objType = string.Empty;
            String objectName = string.Empty;
            String HighestfileVersionId = string.Empty;
            String fileCurrentVersionNo = string.Empty;
            String fileId = string.Empty;
            String assetName = string.Empty;
            String filedetails = string.Empty;
            String assetVersionID = string.Empty;
            String metadataInformation = string.Empty;
            String fileDisplayInfo = string.Empty;
            bool doExist = false;
            String lookupHtml = string.Empty;
            String fileExtension = string.Empty;
            String fileView = string.Empty;
            String fileEdit = string.Empty;
            String fileSelectLink = string.Empty;
            String filedownloadclass = string.Empty;
            String filedeleteclass = string.Empty;
            String fileSharedClass = string.Empty;
            String reviseClass = string.Empty;
            String fileupdateClass = string.Empty;
            String activeClass = string.Empty;
            String bookmarkactions = string.Empty;
            bool isArchived = false;
            String str_archiveClass = string.Empty;
            String parentid=string.Empty;
            try
            {

                // The id, objtype, name and parentid keys must all be present: a missing key gives
                // null, ToString throws, and the catch returns an empty tile without counting the
                // hit.
                objectID = obj_file["id"].ToString();
                objType = obj_file["objtype"].ToString();
                objectName = obj_file["name"].ToString();
                var appId = searchInput.applicationId;

                obj_security.db = obj_db;
                obj_security.loggedinuser = obj_user;
                parentid= obj_file["parentid"].ToString();

                // A hit with an empty id is skipped and not counted.
                if (objectID != "" && objectID != null)
                {
                    // The 2002 branch loads the record through sqlfile and takes its current
                    // version as the version shown on the tile.
                    if (objType == "2002") //File get parent object - The Highest version of the file
                    {
                        Fendetec.DMS.SqlStorage.sqlfile objSQLFile = new Fendetec.DMS.SqlStorage.sqlfile(); //new sql object
                        objSQLFile.db = obj_db;
                        objSQLFile.loggedinuser = obj_user;

                        // A load result other than 0 leaves doExist false, so the tile stays empty
                        // but the hit is still counted further down.
                        if (objSQLFile.load(objectID) == 0)
                        {
                            doExist = objSQLFile.ifexists;
                            if (objSQLFile.ifexists)
                            {
                                // A status of 11 sets isArchived, which hides the tile unless bit
                                // 128 is granted.
                                if (objSQLFile.status == 11)
                                {
                                    isArchived = true;
                                }
                                // With no current version, the version id and number stay empty
                                // and the version label reads V0, because versionNo keeps its
                                // starting value.
                                if (objSQLFile.currentversion != null)
                                {
                                    HighestfileVersionId = objSQLFile.currentversion.id;
                                    fileCurrentVersionNo = objSQLFile.currentversion.versionno;
                                }
                                else
                                {
                                    errorlogger.logmessage("current version is empty");
                                }

                                fileId = objSQLFile.id;
                                fileExtension = objSQLFile.extension;

                                // A version number that is not numeric also gives V0, since
                                // int.TryParse writes 0 when it fails.
                                if (fileCurrentVersionNo != null && fileCurrentVersionNo != "")
                                    int.TryParse(fileCurrentVersionNo, out versionNo);

                                metadataInformation = objSQLFile.metadataxml;
                            }
                        }
                        // The loader is disposed whether or not the load succeeded.
                        objSQLFile.Dispose();
                        objSQLFile = null;
                    }
                    else if (objType == "2010")
                    {
                        //get File version details
                        Fendetec.DMS.SqlStorage.sqlfileversion objsqlfileVersion = new Fendetec.DMS.SqlStorage.sqlfileversion();
                        // The 2010 branch loads a single file version through sqlfileversion.
                        objsqlfileVersion.db = obj_db;
                        objsqlfileVersion.loggedinuser = obj_user;

                        if (objsqlfileVersion.load(objectID) == 0)
                        {
                            doExist = objsqlfileVersion.ifexists;
                            if (objsqlfileVersion.ifexists)
                            {
                                // For versions, both archiveStatus 11 and 12 count as archived.
                                if (objsqlfileVersion.archiveStatus == 11 || objsqlfileVersion.archiveStatus == 12)
                                {
                                    isArchived = true;
                                }
                                //Fetching the file details
                                HighestfileVersionId = objsqlfileVersion.id;
                                // Here the tile shows this version's own id and number, not the
                                // file's current version.
                                fileCurrentVersionNo = objsqlfileVersion.versionno;
                                fileId = objsqlfileVersion.fileid;
                                
                                //Fetching the parent file details from sqlfileversion
                                var sqlFile = objsqlfileVersion.file;
                                // The extension is read from the parent file object that
                                // objsqlfileVersion.file exposes, and that object is disposed
                                // right after.
                                fileExtension = sqlFile.extension;
                                sqlFile.Dispose();

                                if (fileCurrentVersionNo != null && fileCurrentVersionNo != "")
                                    int.TryParse(fileCurrentVersionNo, out versionNo);

                                metadataInformation = objsqlfileVersion.metadataxml;
                            }
                        }
                        objsqlfileVersion.Dispose();
                        objsqlfileVersion = null;
                    }
                    // Tiles are built only for records whose loader reported ifexists; every later
                    // step depends on the ids filled in above.
                    if (doExist)
                    {
                        // With no metadata XML, assetName and assetVersionID stay empty, and the
                        // tile is built without an asset type.
                        if (metadataInformation != null && metadataInformation != string.Empty)
                        {
                            //Get the asset information
                            XmlDocument xDoc = new XmlDocument();
                            // Malformed metadata XML throws here; the catch then returns an empty
                            // tile and the hit is not counted.
                            xDoc.LoadXml(metadataInformation);

                            // The // XPath takes the first assettypevid under any instance element
                            // anywhere in the document.
                            XmlNode xnode_assetTypeVID = xDoc.SelectSingleNode("//instance/assettypevid");

                            if (xnode_assetTypeVID != null)
                            {
                                // The node text is passed through decodexml before it is used as
                                // the asset version id.
                                assetVersionID = Fendetec.Util.glbfunctions.decodexml(xnode_assetTypeVID.InnerText);
                                if (assetVersionID != null && assetVersionID != string.Empty)
                                {
                                    AssetTypeVersion objAssetVersion = new AssetTypeVersion();
                                    objAssetVersion.db = obj_db;
                                    objAssetVersion.loggedinuser = obj_user;
                                    // When the asset version fails to load, assetName stays empty
                                    // and only the asset type name is missing from the tile.
                                    if (objAssetVersion.load(assetVersionID) == 0)
                                    {
                                        assetName = objAssetVersion.assetname;
                                    }
                                    objAssetVersion.Dispose();
                                    objAssetVersion = null;
                                }
                            }
                            xnode_assetTypeVID = null;
                        }
                        if (searchInput.isLookup)
                        {
                            // In lookup mode the tile's onclick sends the object id and version id
                            // to dmsPage.SelectFile, and the ids are also copied into attributes;
                            // only the file name is attribute-encoded.
                            fileSelectLink = "onclick=\"dmsPage.SelectFile( '" + objectID + "','" + HighestfileVersionId + "' )\"  fileid=\"" + fileId + "\"  fileversionid=\"" + HighestfileVersionId + "\" fileName=\"" + System.Web.HttpUtility.HtmlAttributeEncode(objectName) + "\" versionno=\"" + fileCurrentVersionNo + "\"";
                            lookupHtml = "lookup";
                        }
                        //Get DMS Security setting for the file details based on Meta
                        extendedSettings = 0;
                        // Both permission fields are reset here so that values from the previous
                        // hit cannot carry over when the lookup returns no rows or fails.
                        primarySettings = 0;
                        // Permissions are looked up with the hit's parentid as the object id, the
                        // fixed type 2024 and the version id; GetDMSSEcurity writes the result
                        // into the two fields.
                        GetDMSSEcurity(parentid, "2024", HighestfileVersionId);
                        // An archived hit without bit 128 returns here before int_count is raised,
                        // so hidden archived hits are not counted.
                        if (isArchived && !CheckDMSExtendedSecurity(extendedSettings, 128))
                        {
                            return fileView;
                        }

                        // BuildDisplayFields produces both the tile heading and the list-view
                        // details that are appended at the end of the tile.
                        if (BuildDisplayFields(objectID, assetName, out fileDisplayInfo, out filedetails) == 0)
                        {
                            // Lookup tiles have no action menu and no versions onclick, and they
                            // add a mask div inside the image container.
                            if (searchInput.isLookup)
                            {
                                fileView = "<div class=\"item\" runat=\"Server\" id=\"item" + lookupHtml + "_" + objectID + "\"  " + fileSelectLink + " ><div class=\"well\" runat=\"server\"><div class=\"wellimg\" id=\"well" + lookupHtml + "_" + objectID + "\" >";
                                fileView = fileView + BuildFileThumb(HighestfileVersionId, 
                                    "2010", assetName, sessionID);
                                fileView = fileView + "<div class=\"mask\"></div></div>";// Closing 'well-img'
                                fileView = fileView + " <div class=\"productname\"><span class=\"version-indication latest\">V" + versionNo + "</span>" + fileDisplayInfo + "<div class=\"productname_right\"></div><div class=\"clear\"></div></div>";
                                fileView = fileView + filedetails + "</div>";
                                fileView = fileView + "</div>";// Closing the 'well'

                            }
                            else
                            {
                                // Each menu entry needs its own bit in extendedSettings: 16
                                // download, 32 delete, 8 share, 1 versions onclick and bookmark, 4
                                // edit and update, 64 archive. With Ext_perm 21, only bookmark,
                                // versions, edit, update and download appear.
                                if (CheckDMSExtendedSecurity(extendedSettings, 16))
                                {
                                    filedownloadclass = BuildFileDownload(HighestfileVersionId, "2010", searchInput.isLookup);
                                }
                                if (CheckDMSExtendedSecurity(extendedSettings, 32))
                                {
                                    filedeleteclass = BuildFileDelete(fileId, count, searchInput.isLookup);
                                }
                                if (CheckDMSExtendedSecurity(extendedSettings, 8))
                                {
                                    fileSharedClass = BuildFileShare(count, searchInput.isLookup, fileId, HighestfileVersionId, objectName);
                                }
                                if (CheckDMSExtendedSecurity(extendedSettings, 1))
                                {
                                    // The asset name sits inside a quoted JavaScript string inside
                                    // an HTML attribute, so it is JavaScript-encoded first and
                                    // attribute-encoded second.
                                    activeClass = "onclick =\"dmsPage.GetFileVersions('" + fileId + "','" + HighestfileVersionId + "','" + assetVersionID + "','','" + System.Web.HttpUtility.HtmlAttributeEncode(System.Web.HttpUtility.JavaScriptStringEncode(assetName)) + "');\"";
                                    bookmarkactions = BuildFileBookmark(fileId, HighestfileVersionId, count, searchInput.bookmark, searchInput.isLookup);
                                }
                                if (CheckDMSExtendedSecurity(extendedSettings, 4))
                                {
                                    fileEdit = BuildFileEdit(fileId, HighestfileVersionId, assetVersionID, count, searchInput.isLookup);
                                    fileupdateClass = BuildFileUpdate(fileId, fileExtension, searchInput.isLookup);
                                }
                                if (CheckDMSExtendedSecurity(extendedSettings, 64))
                                {
                                    str_archiveClass = BuildArchiveFileLink(fileId, HighestfileVersionId, searchInput.isLookup);
                                }
                                // Unlike the lookup tile, the image container carries the versions
                                // onclick held in activeClass.
                                fileView = "<div class=\"item\" runat=\"Server\" id=\"item" + lookupHtml + "_" + objectID + "\"  " + fileSelectLink + " ><div class=\"well\" runat=\"server\"><div class=\"wellimg\" id=\"well" + lookupHtml + "_" + objectID + "\"  " + activeClass + " >";
                                fileView = fileView + BuildFileThumb(HighestfileVersionId, "2010", assetName, sessionID);

                                fileView = fileView + "</div>";// Closing 'well-img'

                                // The dropdown toggle from BuildCollapseIcon sits next to the menu
                                // it opens.
                                fileView = fileView+ " <div class=\"productname\"><span class=\"version-indication latest\">V" + versionNo + "</span>" + fileDisplayInfo + "<div class=\"productname_right\"><span class=\"light-blue dropdown-modal\">" + BuildCollapseIcon(count, searchInput.isLookup);
                                // Menu entries appear in this fixed order, and each one is an
                                // empty string when its permission bit is missing.
                                fileView = fileView + "<ul class=\"user-menu dropdown-menu-right dropdown-menu dropdown-yellow dropdown-caret dropdown-close\">" + bookmarkactions + fileEdit + filedownloadclass + filedeleteclass + fileSharedClass + reviseClass
                                   + fileupdateClass + str_archiveClass + "</ul></span></div><div class=\"clear\"></div></div>";
                                fileView = fileView + filedetails + "</div>";
                                fileView = fileView + "</div>";// Closing the 'well'
                            }
                        }
                        else
                        {
                            // When display fields fail, the tile stays empty but the hit is still
                            // counted below.
                            errorlogger.logmessage("error in fetcing display fields");
                        }
                    }
                    // The count rises for every hit with a non-empty id that reaches this point,
                    // even when the object did not exist and no tile was built.
                    int_count = int_count + 1;
                }
            }
            catch (Exception e)
            {
                // Errors are logged; the method then returns whatever fileView held, which is
                // empty unless the failure came after the tile was built.
                errorlogger.logerror(e);
                errorlogger.logmessage(e.StackTrace);
            }
            return fileView;
        }

        /// <summary>
        /// Builds the tile heading and the list-view details with one shared Displayfield object.
        /// The value returned is the list builder's result, which replaces the grid builder's
        /// result.
        /// </summary>
        private int BuildDisplayFields(string objectID, string assetName, out string girdDisplayFields, out String listDisplayFields)
        {
            int int_reval = -1;
            girdDisplayFields = string.Empty;
            listDisplayFields = string.Empty;
            try
            {

                Fendetec.Version5.Metadata.Displayfield objDisplayField = new Fendetec.Version5.Metadata.Displayfield();
                objDisplayField.db = this.obj_db;
                objDisplayField.loggeduser = this.obj_user;

                int_reval = BuildGridDisplayFields(objectID, assetName, out girdDisplayFields, ref objDisplayField);

                int_reval = BuildListDisplayFields(objectID, out listDisplayFields, ref objDisplayField);
                // The shared Displayfield is disposed only after both builders have used it.
                objDisplayField.Dispose();
                objDisplayField = null;
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
                errorlogger.logmessage(e.Message);
            }
            return int_reval;
        }

        /// <summary>
        /// Builds the tile heading from the first two tile-type display values; with one value the
        /// second line is blank, and with none both lines are blank. The markup is built even when
        /// the lookup fails, and the lookup's code is returned.
        /// </summary>
        private int BuildGridDisplayFields(string objectID, string assetName, out string girdDisplayFields, ref Displayfield displayFields)
        {
            int int_reval = -1;
            girdDisplayFields = string.Empty;
            List<DisplayFieldDetails> displayfieldvalues = null;
            String displayName1 = string.Empty;
            String displayName2 = string.Empty;
            try
            {
                int_reval = displayFields.GetDisplayFields(objectID, DisplayType.tile, out displayfieldvalues);

                if (int_reval == 0 && displayfieldvalues != null && displayfieldvalues.Count > 0)
                {
                    displayName1 = displayfieldvalues[0].value;
                    if (displayfieldvalues.Count > 1)
                        displayName2 = displayfieldvalues[1].value;
                }

                // Field values are HTML-encoded, and the asset name is attribute-encoded into the
                // doctype attribute.
                girdDisplayFields = "<div class=\"productname_left\" id=\"displayfields_" + objectID + "\" doctype=\"" + System.Web.HttpUtility.HtmlAttributeEncode(assetName) + "\"><span class=\"productname-1\">" + System.Web.HttpUtility.HtmlEncode(displayName1)
                    + "</span><br><span class=\"productname-2\">" + System.Web.HttpUtility.HtmlEncode(displayName2) + "</span></div>";
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
                errorlogger.logmessage(e.Message);
            }

            return int_reval;
        }

        /// <summary>
        /// Builds one h5 name and p value block for each list-type display field, wrapped in a
        /// list-view-data div.
        /// </summary>
        private int BuildListDisplayFields(string objectID, out string listDisplayFields, ref Displayfield displayFields)
        {
            int int_reval = -1;
            listDisplayFields = string.Empty;
            List<DisplayFieldDetails> displayfieldvalues = null;
            try
            {
                listDisplayFields = "<div class=\"list-view-data\">";
                int_reval = displayFields.GetDisplayFields(objectID, DisplayType.list, out displayfieldvalues);
                // Rows are rendered whenever values come back, whatever code GetDisplayFields
                // returned.
                if (displayfieldvalues != null && displayfieldvalues.Count > 0)
                {
                    for (int i = 0; i < displayfieldvalues.Count; i++)
                        listDisplayFields = listDisplayFields + "<div class=\"list-view-content\"><h5>" + System.Web.HttpUtility.HtmlEncode(displayfieldvalues[i].metadataDisplayName) + "</h5><p>" + System.Web.HttpUtility.HtmlEncode(displayfieldvalues[i].value) + "</p></div>";

                }
                listDisplayFields = listDisplayFields + "</div>";

                // Gives 0 on any path without an exception, even when the field lookup failed, so
                // BuildDisplayFields then reports success.
                int_reval = 0;
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
                errorlogger.logmessage(e.Message);
            }
            return int_reval;
        }

        /// <summary>
        /// Reads permissions through SecurityConfig.GetExtendedSecurity. Rows are not combined:
        /// each row overwrites both fields, so the last row wins. A code other than 0 is turned
        /// into an exception, logged, and returned to the caller.
        /// </summary>
        private int GetDMSSecurity(String objectId, String objectType, ref Fendetec.Version5.Security.SecurityConfig obj_security)
        {
            int int_reval = -1;
            DataSet objResultSet = null;
            try
            {
                int_reval = obj_security.GetExtendedSecurity(objectId, objectType, out objResultSet);
                if (int_reval == 0)
                {
                    // Only the first table of the result set is read.
                    if (objResultSet != null && objResultSet.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < objResultSet.Tables[0].Rows.Count; i++)
                        {
                            objectId = Convert.ToString(objResultSet.Tables[0].Rows[i]["object_id"]);
                            primarySettings = Convert.ToInt32(objResultSet.Tables[0].Rows[i]["Primary_perm"]);
                            extendedSettings = Convert.ToInt32(objResultSet.Tables[0].Rows[i]["Ext_perm"]);

                        }
                    }
                }
                else
                {
                    throw new Exception("error in getting addtional permissions");
                }
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e, e.StackTrace);
            }
            return int_reval;
        }

        /// <summary>
        /// Runs kb_getsecurity with the version id, tenant id, object id, object type and user id,
        /// then merges all rows: primarySettings takes the largest Primary_perm and
        /// extendedSettings the OR of every Ext_perm. For example, rows with Ext_perm 17 and 4 give
        /// 21.
        /// </summary>
        private int GetDMSSEcurity(String objectId, String objectType, String fileVersionId)
        {
            int int_reval = -1; String query = string.Empty;
            DataSet objResultSet = null;
            try
            {
                // The arguments are passed by position in the command text as quoted literals,
                // with the caller-supplied values escaped by EscapeSqlValue.
                query = "kb_getsecurity '" + EscapeSqlValue(fileVersionId) + "','" + obj_db.tenantid + "','" + EscapeSqlValue(objectId) + "','" + EscapeSqlValue(objectType) + "','" + obj_user.user_kid + "'";
                int_reval = obj_db.GetStoredProcedureDataSet(query, out objResultSet);
                // With no rows or a failed call, both fields keep their current values, which
                // DisplayRecords has just set to 0.
                if (int_reval == 0 && objResultSet != null && objResultSet.Tables[0].Rows.Count > 0)
                {
                    int extendedPerms = 0;
                    primarySettings = Convert.ToInt32(objResultSet.Tables[0].Compute("Max(Primary_perm)", string.Empty)); ;
                    for (int i = 0; i < objResultSet.Tables[0].Rows.Count; i++)
                    {
                        int rowExtendedPerm = Convert.ToInt32(objResultSet.Tables[0].Rows[i]["Ext_perm"]);
                        // OR-ing means a bit granted by any one row is granted overall.
                        extendedPerms = extendedPerms | rowExtendedPerm;
                    }
                    extendedSettings = extendedPerms;
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e, e.StackTrace);
            }
            return int_reval;
        }
        /// <summary>
        /// Doubles every single quote so that the value can sit inside a quoted SQL literal:
        /// O'Brien becomes O''Brien. A null value stays null, and string concatenation then adds
        /// nothing between the quotes.
        /// </summary>
        private static String EscapeSqlValue(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Returns true only when every bit of type is set in the value; callers pass
        /// extendedSettings. With 21, type 16 gives 21 &amp; 16 = 16, which is true, and type 32
        /// gives 0, which is false.
        /// </summary>
        private bool CheckDMSExtendedSecurity(int primaryValue, int type)
        {
            bool status = false;
            try
            {
                if ((primaryValue & type) == type)
                {
                    status = true;
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e, e.StackTrace);
            }
            return status;
        }
        /// <summary>
        /// Builds an img tag whose URL asks the GetFileThumb endpoint for a 199x199 thumbnail,
        /// given the session id, the company id from the server config, the version id and the
        /// object type.
        /// </summary>
        private String BuildFileThumb(String objectId, String objectType, String assetName, String sessionID)
        {
            String fileThumb = string.Empty;
            try
            {
                fileThumb = "<img style=\"cursor:pointer;\" onerror=\"{OnError}\" class=\"img-responsive thumbview-tooltip\" src=\"/fendetec/api/dms/DisplayFiles/GetFileThumb?sessionid=" + sessionID + "&companyid=" + this.obj_db.serverconfig.companyid + "&fileVersionId=" + objectId + "&objectType=" + objectType + "&thumbID=199x199\" >";

                // The {OnError} token is replaced with a dmsPage.imgError call that carries the
                // asset name, JavaScript-encoded and then attribute-encoded.
                fileThumb = fileThumb.Replace("{OnError}", "dmsPage.imgError(this,'','" + System.Web.HttpUtility.HtmlAttributeEncode(System.Web.HttpUtility.JavaScriptStringEncode(assetName)) + "');");
                fileThumb = fileThumb.Replace("{src}", "dmsPage.getThumb('" + objectId + "','199x199');");
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                Fendetec.Util.errorlogger.logmessage(e.Message);
            }
            return fileThumb;
        }
        /// <summary>
        /// Returns an empty string in lookup mode; otherwise returns a share menu entry carrying
        /// the file id, version id and encoded file name as attributes. The {Share} token is left
        /// in the markup unchanged.
        /// </summary>
        private string BuildFileShare(int count, bool isLookup, string fileId, string fileVersionId, string fileName)
        {
            string fileShare = string.Empty;
            try
            {
                if (!isLookup)
                    fileShare = "<li class=\"shared\" id=\"id_share_" + count + "\" ><a id=\"id_share_link_" + count + "\" file-id=\"" + fileId + "\"  filevid=\"" + fileVersionId + "\" filename=\"" + System.Web.HttpUtility.HtmlAttributeEncode(fileName) + "\" ><i class=\"glyphicon glyphicon-share\"></i>{Share}</a></li><li class=\"divider\"></li>";
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                Fendetec.Util.errorlogger.logmessage(e.Message);
            }
            return fileShare;
        }
        /// <summary>
        /// Returns an empty string in lookup mode; otherwise its onclick calls DeleteFile with the
        /// file id and a callback that reloads the page.
        /// </summary>
        private string BuildFileDelete(string objectId, int count, bool isLookup)
        {
            string fileDelete = string.Empty;
            try
            {
                if (!isLookup)
                    fileDelete = "<li id=\"id_delete_" + count + "\" onclick=\"DeleteFile('" + objectId + "',function(){ window.location.reload();})\" ><a id=\"id_delete_link_" + count + "\"><i class=\"glyphicon glyphicon-remove-sign\"></i>{Delete}</a></li><li class=\"divider\"></li>";
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                Fendetec.Util.errorlogger.logmessage(e.Message);
            }
            return fileDelete;
        }

        /// <summary>
        /// Returns an empty string in lookup mode; otherwise its onclick calls DownloadFile with
        /// the id and type given, which DisplayRecords passes as the version id and 2010.
        /// </summary>
        private string BuildFileDownload(string objectId, String objectType, bool isLookup)
        {
            string fileDownload = string.Empty;
            try
            {
                if (!isLookup)
                {
                    fileDownload = "<li><a onclick=\"DownloadFile('" + objectId + "','" + objectType + "');\"><i class=\"glyphicon glyphicon-download\"></i>{Download}</a></li><li class=\"divider\"></li>";
                }
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                Fendetec.Util.errorlogger.logmessage(e.Message);
            }
            return fileDownload;

        }

        /// <summary>
        /// Returns an empty string in lookup mode; otherwise returns the dropdown toggle link for
        /// the action menu.
        /// </summary>
        private String BuildCollapseIcon(int count, bool isLookup)
        {
            String collapseIconHTML = string.Empty;
            try
            {
                if (!isLookup)
                {
                    collapseIconHTML = " <a data-toggle=\"dropdown\" href=\"#\" class=\"dropdown-toggle\" aria-expanded=\"true\"><span class=\"user-info\"><img src=\"/fendetec/assets/images/collapse-menu-icon.png\"></span></a>";
                }
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                Fendetec.Util.errorlogger.logmessage(e.Message);
            }
            return collapseIconHTML;
        }

        /// <summary>
        /// Returns an empty string in lookup mode; otherwise returns an edit entry that carries the
        /// file, version and asset version ids as attributes on the link.
        /// </summary>
        private string BuildFileEdit(string fileId, string fileVersionId, string assertVersionId, int count, bool isLookup)
        {
            string fileEdit = string.Empty;
            try
            {
                if (!isLookup)
                {
                    fileEdit = "<li class=\"edit\" id=\"id_edit_" + count + "\" ><a id=\"edit_link_" + count + "\" file-id=" + fileId + " filevid=" + fileVersionId + " assetvid=" + assertVersionId + " ><i class=\"glyphicon glyphicon-edit\"></i>{metadataedit}</a></li><li class=\"divider\"></li>";
                }
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                Fendetec.Util.errorlogger.logmessage(e.Message);
            }
            return fileEdit;
        }


        /// <summary>
        /// Picks one of three bookmark states: a favourite in a bookmark search gets removebook and
        /// a RemoveBookmark onclick, a favourite elsewhere gets alreadybook with no onclick, and a
        /// non-favourite gets an InsertBookmark onclick.
        /// </summary>
        private string BuildFileBookmark(string fileId, string fileVersionId, int count, bool isbookmark, bool isLookup)
        {
            string fileBookmark = string.Empty;
            string icon = string.Empty;
            string onclick = string.Empty;
            try
            {
                bool favouriteStatus;
                // When the favourite check returns a code other than 0, the bookmark entry is left
                // out altogether.
                if (!isLookup && CheckFileIsFavourite(fileId, out favouriteStatus) == 0)
                {
                    if (favouriteStatus)
                    {
                        if (isbookmark)
                        {
                            icon = "removebook";
                            onclick = "onclick=\"dmsPage.RemoveBookmark( '" + fileId + "','" + fileVersionId + "' )\"";
                        }
                        else
                        {
                            icon = "alreadybook";
                            onclick = string.Empty;
                        }
                    }
                    else
                    {
                        icon = "";
                        onclick = "onclick=\"dmsPage.InsertBookmark( '" + fileId + "','" + fileVersionId + "' )\"";
                    }
                    fileBookmark = "<li><a id=\"id_bookmark_" + count + "\" " + onclick + "><i id=\"id_bookmark\" class=\"glyphicon glyphicon-bookmark " + icon + "\"></i>{Bookmark}</a></li><li class=\"divider\"></li>";
                }
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                Fendetec.Util.errorlogger.logmessage(e.Message);
            }
            return fileBookmark;

        }
        /// <summary>
        /// Returns an empty string in lookup mode; otherwise returns a revise entry whose id is
        /// built from the object id and which carries the version number as an attribute.
        /// </summary>
        private string BuildFileRevise(string objectId, int Highestversion, bool isLookup)
        {
            string fileRevise = string.Empty;
            try
            {
                if (!isLookup)
                {
                    fileRevise = "<li><a id=\"btn_revise_" + objectId + "\" Versionno=\"" + Highestversion + "\"><i class=\"glyphicon glyphicon-list-alt\"></i>{Revise}</a></li><li class=\"divider\"></li>";
                }
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                Fendetec.Util.errorlogger.logmessage(e.Message);
            }

            return fileRevise;

        }
        /// <summary>
        /// Returns an empty string in lookup mode; otherwise its onclick calls UpdateFileDMS with
        /// the file id and the extension, JavaScript-encoded and then attribute-encoded.
        /// </summary>
        private string BuildFileUpdate(string objectId, string fileExtension, bool isLookup)
        {
            string fileUpdate = string.Empty;
            try
            {
                if (!isLookup)
                {
                    fileUpdate = "<li><a id=\"btn_update_" + objectId + "\" onclick=\"UpdateFileDMS('" + objectId + "','" + System.Web.HttpUtility.HtmlAttributeEncode(System.Web.HttpUtility.JavaScriptStringEncode(fileExtension)) + "');\" ><i class=\"glyphicon glyphicon-upload\"></i>{Update}</a></li><li class=\"divider\"></li>";
                }
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                Fendetec.Util.errorlogger.logmessage(e.Message);
            }
            return fileUpdate;
        }
        /// <summary>
        /// Returns an empty string in lookup mode; otherwise its onclick calls ArchiveFile with the
        /// file id and version id.
        /// </summary>
        private string BuildArchiveFileLink(string objectId, string HighestVersionId, bool isLookup)
        {
            string fileUpdate = string.Empty;
            try
            {
                if (!isLookup)
                {
                    fileUpdate = "<li><a id=\"btn_archive_" + objectId + "\" onclick=\"ArchiveFile('" + objectId + "','" + HighestVersionId + "');\" ><i class=\"glyphicon fa fa-archive\"></i>{Archive}</a></li><li class=\"divider\"></li>";
                }
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                Fendetec.Util.errorlogger.logmessage(e.Message);
            }
            return fileUpdate;
        }

        /// <summary>
        /// Method to check whether is an favourite file
        /// </summary>
        private int CheckFileIsFavourite(string fileId, out bool favouriteStatus)
        {
            // Counts the kb_favourite rows for this file added by the current user; a count above
            // 0 marks a favourite. Given 2 it returns true, and 0, empty or non-numeric text
            // returns false. The database's query code is returned as is.
            int int_reval = 0;
            String query = String.Empty; String strresult = String.Empty;
            favouriteStatus = false;
            int intresult = 0;
            try
            {
                // The table name is prefixed with datadb, and the nolock fragment comes from the
                // db object.
                query = "select count(*) from " + obj_db.datadb + "kb_favourite " + obj_db.nolock + " where objectid='" + EscapeSqlValue(fileId) + "' and addedby='" + EscapeSqlValue(obj_user.user_kid) + "'";
                int_reval = obj_db.GetSingleValue(query, 0, ref strresult);
                if (int_reval == 0 && strresult != null && strresult != string.Empty)
                {
                    int.TryParse(strresult, out intresult);
                    if (intresult > 0)
                    {
                        favouriteStatus = true;
                    }
                }
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
                errorlogger.logmessage(e.Message);
            }
            return int_reval;
        }




        /// <summary>
        /// Only a call with disposedStatus true clears the references and sets IsDisposed; the
        /// finalizer's call with false changes nothing.
        /// </summary>
        protected virtual void Dispose
       (bool disposedStatus)
        {
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    this.obj_user = null;
                    this.obj_db = null;
                    this.IsDisposed = true;
                }
            }
        }
        /// <summary>
        /// Clears the db and user references, so call it only once rendering has finished.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Calls Dispose(false), which leaves the object unchanged.
        /// </summary>
        ~BuildSearchedFiles()
        {
            Dispose(false);
        }


    }
}
