/*
 * Copies a workflow package's file into a DMS repository, or refreshes an existing DMS file from
 * it, after turning the package's form data into metadata for the target form. Three public entry
 * points share one chain: GetMapperClassDetails reads the mapping's form names,
 * GetWorkflowModelXml and GetModelXml fetch the source instance XML and the target model with
 * their form version ids, and UpdateMetaData fills the target model from the source through the
 * mapper tables. The filled XML then becomes a new file (MoveFiletoNewRepository), replaces a
 * checked-out parent file (UpdateFiletoDmsRepository) or becomes a Fieldset (MoveFormData).
 * MoveFileForRevision instead copies an existing DMS file with its own metadata into the mapper's
 * target location. The file paths end by inserting an artwork_filemovement row, every step uses
 * obj_db and obj_loggedinuser, and results are 0 for success and other integers for failure.
 */
using System;
using System.Xml;
using System.Data;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.DMS.SqlStorage;
using System.IO;
using Fendetec.Global;
using Fendetec.Forms;
using Fendetec.Workflow;
using System.Xml.XPath;
using System.Linq;
using Fendetec.Version5.XmlJson;

namespace Fendetec.Version5.workflow
{
    /// <summary>
    /// Holds the data access object and the acting user that every method reads. Both start out
    /// null, so callers must set them through db and loggeduser, or the public fields, before any
    /// call. Without them, most methods hit an exception inside their own try block and return
    /// their failure code.
    /// </summary>
    public class FileMovement
    {
        /// <summary>
        /// Shared data access object. Its datadb prefix and its nolock and rowlock hints are
        /// spliced into the SQL strings built here, and it also supplies transactions, error
        /// descriptions and the install directory for error texts.
        /// </summary>
        public karomidb obj_db;
        /// <summary>
        /// Acting user. Its user_kid names the owner of files added by MoveFiletoNewRepository and
        /// MoveFileForRevision, and its userculture picks the language of the status texts.
        /// </summary>
        public user obj_loggedinuser;
        /// <summary>
        /// Set only by Dispose(true), so a second Dispose call does nothing.
        /// </summary>
        private bool IsDisposed;

        /// <summary>
        /// Leaves obj_db and obj_loggedinuser null; they are assigned afterwards.
        /// </summary>
        public FileMovement()
        {
        }

        /// <summary>
        /// Plain wrapper over obj_db. Setting either this property or the public field has the same
        /// effect.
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
        /// Plain wrapper over obj_loggedinuser, used the same way as db.
        /// </summary>
        public user loggeduser
        {
            get
            {
                return this.obj_loggedinuser;
            }
            set
            {
                this.obj_loggedinuser = value;
            }
        }

        /// <summary>
        /// Creates a new DMS file from a workflow file. It validates the ids, runs the metadata
        /// chain with updateFile false so the whole target model document is produced, stamps asset
        /// type data into it, then copies the workflow file's content into mapper.target's
        /// repository, box and folder. On success newFile is the created file; on any failure
        /// before the copy it stays null.
        /// </summary>
        public int MoveFileWorkflowToDms(string fileid, string rowid, MapperClass mapper, out sqlfile newFile)
        {
            // Starts at -1, so an exception thrown before any step finishes reports -1.
            int _responsevalue = -1;
            newFile = null;
            try
            {
                string dmsModelXml = string.Empty;
                string dmsFormVersionId = string.Empty;
                string wfModelXml = string.Empty;
                string wfFormVersionId = string.Empty;
                string dmsCheckinMetadata = string.Empty;
                // Short names for the mapper's source and target. The target repository, box,
                // folder and content type, and the source repository and package, are read from
                // them further down.
                Source source = mapper.source;
                Target target = mapper.target;
                // False makes UpdateMetaData return the full target model document rather than
                // only its instance element; UpdateFileWorkflowToDms passes true instead.
                bool updateFile = false;

                // A null or empty fileid or rowid skips everything and returns -1. The rowid
                // selects which row of the source lookup table supplies the values.
                if (fileid != null && fileid != "" && rowid != null && rowid != "")
                {
                    // Gives -1 when mappingid is empty. It gives 0 when no mapper row is found,
                    // leaving the form names as they were, so an unknown mapping shows up only in
                    // the later steps.
                    _responsevalue = GetMapperClassDetails(ref mapper);

                    if (_responsevalue == 0)
                    {
                        // Reads the package's instance XML and writes its form version id into
                        // source.formversionid; the data type checks in UpdateMetaData later
                        // compare against it.
                        _responsevalue = GetWorkflowModelXml(source.packageid, out wfModelXml, out source.formversionid);
                        if (_responsevalue == 0)
                        {
                            // Target form model looked up by the form name that
                            // GetMapperClassDetails just filled into the mapper.
                            _responsevalue = GetModelXml(target.formname, out dmsModelXml, out target.formversionid);
                            if (_responsevalue == 0)
                            {
                                // Writes the version id back into mapper.target, because
                                // UpdateMetaData and BuildTargetRepeatTable read the target
                                // version id from the mapper they are given.
                                mapper.target.formversionid = target.formversionid;
                                // A mapping failure returns UpdateMetaData's own code. The lookup
                                // failures below are all collapsed to -1, so a caller never sees
                                // GetWorkflowModelXml's 601006 or GetModelXml's 171120.
                                _responsevalue = UpdateMetaData(rowid, mapper, wfModelXml, dmsModelXml, out dmsCheckinMetadata, updateFile);
                                if (_responsevalue != 0)
                                {
                                    errorlogger.logmessage("Error in UpdateMetaData");
                                    return _responsevalue;
                                }
                            }
                            else
                            {
                                errorlogger.logmessage("Error in getting target modelxml");
                                _responsevalue = -1;
                                return _responsevalue;
                            }
                        }
                        else
                        {
                            errorlogger.logmessage("Error in getting source instance xml");
                            _responsevalue = -1;
                            return _responsevalue;
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("Error in getting mapper class details");
                        _responsevalue = -1;
                        return _responsevalue;
                    }
                    // The copy happens only when metadata was produced. Otherwise the method ends
                    // with the 0 left by UpdateMetaData and creates nothing.
                    if (dmsCheckinMetadata != null && dmsCheckinMetadata != "")
                    {
                        // A nonzero result here skips the copy and becomes the return value; a
                        // mapper with no asset row returns 0 and leaves the XML as it was.
                        _responsevalue = UpdateAssetTypeVersionIdInMetadata(mapper.mappingid, ref dmsCheckinMetadata);
                        if (_responsevalue == 0)
                        {
                            // The target location comes from mapper.target. The source repository
                            // and package only go into the movement record written after the copy.
                            _responsevalue = MoveFiletoNewRepository(fileid, target.repositoryid, target.boxid, target.folderid, target.contenttypeid, dmsCheckinMetadata, source.repositoryid, source.packageid, out newFile);
                            if (_responsevalue != 0)
                            {
                                errorlogger.logmessage("Error in MoveFiletoNewRepository");
                                return _responsevalue;
                            }
                        }
                    }
                }
                else
                {
                    errorlogger.logmessage("File Id or rowid is Empty");
                    _responsevalue = -1;
                    return _responsevalue;
                }

            }
            catch (Exception ex)
            {
                // Returns the code of the last step that finished, which is -1 when the exception
                // comes before the first lookup returns.
                errorlogger.logmessage("MoveFileWorkflowToDms ::" + _responsevalue);
                errorlogger.logerror(ex);
                return _responsevalue;
            }
            return _responsevalue;
        }

        /// <summary>
        /// Reads the package's form data by joining wf_formdatalink to form_data_master on
        /// master_id for the package's item_id. Exactly one row must match. With zero or several
        /// rows the outputs stay empty, only a log line is written and 0 is still returned, because
        /// the code is the GetDataSet result. An empty modelxml then makes XmlDocument.LoadXml
        /// throw inside UpdateMetaData, which returns -1.
        /// </summary>
        private int GetWorkflowModelXml(string packageid, out string modelxml, out string formversionId)
        {
            int _responsevalue = -1;
            modelxml = string.Empty;
            formversionId = string.Empty;
            DataSet _objds = null;
            try
            {
                // A null or empty package id returns 601006 without querying.
                if (packageid != null && packageid != string.Empty)
                {
                    // Get the Model XML from the workflow Database
                    string _sqlExpression = "select form_data_master.model_xml,form_data_master.form_version_id from " + obj_db.datadb + " wf_formdatalink " + obj_db.nolock + " inner join " + obj_db.datadb + " form_data_master " + obj_db.nolock + " on wf_formdatalink.master_id = form_data_master.master_id where wf_formdatalink.item_id='" + escapesql(packageid) + "'";
                    // A nonzero GetDataSet result is returned as is, with empty outputs.
                    _responsevalue = obj_db.GetDataSet(_sqlExpression, out _objds);
                    if (_responsevalue == 0)
                    {
                        if (_objds != null)
                        {
                            // The row count is checked twice: zero rows and more than one row are
                            // each only logged.
                            if (_objds.Tables[0].Rows.Count > 0)
                            {
                                if (_objds.Tables[0].Rows.Count == 1)
                                {
                                    // This loop runs once, since the row count is exactly 1 here.
                                    for (int i = 0; i < _objds.Tables[0].Rows.Count; i++)
                                    {
                                        modelxml = _objds.Tables[0].Rows[i]["model_xml"].ToString();
                                        formversionId = _objds.Tables[0].Rows[i]["form_version_id"].ToString();
                                    }
                                }
                                else
                                {
                                    errorlogger.logmessage("Morethan one model xml for current package ::" + packageid);
                                }
                            }
                            else
                            {
                                errorlogger.logmessage("No model xml for current package ::" + packageid);
                            }
                        }
                        else
                        {
                            errorlogger.logmessage("Empty dataset for current package ::" + packageid);
                        }
                    }
                }
                else
                {
                    // Logs -1, because the code is assigned 601006 only on the next line.
                    errorlogger.logmessage("GetWorkflowModelXml ::" + _responsevalue);
                    _responsevalue = 601006;
                    return _responsevalue;
                }

            }
            catch (Exception ex)
            {
                errorlogger.logmessage("GetWorkflowModelXml ::" + _responsevalue);
                errorlogger.logerror(ex);
                return _responsevalue;
            }
            return _responsevalue;
        }

        /// <summary>
        /// Finds the target form's model and version id in form_version by table name. The name is
        /// built as "f_" + formname + "_v1", so formname "invoice" looks for table_name
        /// 'f_invoice_v1'. When several rows match, the first one returned is used. No match still
        /// returns 0 with empty outputs, and an empty target model then fails in UpdateMetaData's
        /// LoadXml.
        /// </summary>
        private int GetModelXml(string formname, out string modelXml, out string formversionid)
        {
            int _responsevalue = -1;
            modelXml = string.Empty;
            formversionid = string.Empty;
            try
            {
                // A null or empty form name returns 171120 without querying.
                if (formname != null && formname != string.Empty)
                {
                    DataSet _objds;
                    // Get the Model Xml from the Form Database
                    string sql = "Select form_model,version_id from " + obj_db.datadb + " form_version where table_name='f_" + escapesql(formname) + "_v1'";
                    _responsevalue = obj_db.GetDataSet(sql, out _objds);
                    if (_responsevalue == 0)
                    {
                        if (_objds != null)
                        {
                            if (_objds.Tables[0].Rows.Count > 0)
                            {
                                // Only row 0 is read, whatever the row count.
                                modelXml = _objds.Tables[0].Rows[0]["form_model"].ToString();
                                formversionid = _objds.Tables[0].Rows[0]["version_id"].ToString();
                            }
                            else
                            {
                                errorlogger.logmessage("No model xml for current formname ::" + formname);
                            }
                        }
                        else
                        {
                            errorlogger.logmessage("Empty dataset for current formname ::" + formname);
                        }
                    }
                }
                else
                {
                    errorlogger.logmessage("GetModelXml ::" + _responsevalue);
                    // The log line before it prints -1, not 171120.
                    _responsevalue = 171120;
                    return _responsevalue;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage("GetDmsModelXml: " + _responsevalue);
                return _responsevalue;
            }
            return _responsevalue;
        }

        /// <summary>
        /// Fills the mapper from its f_mapper_v1 row: mapping name, source and target form names,
        /// and source.doclookupname from source_rpttable. Several rows matching one mapping_id are
        /// read in turn, so the last row wins. An empty mappingid returns -1 without querying. Zero
        /// rows return 0 with the fields unchanged.
        /// </summary>
        private int GetMapperClassDetails(ref MapperClass mapper)
        {
            int _responsevalue = -1;
            try
            {
                if (mapper.mappingid != null && mapper.mappingid != string.Empty)
                {
                    DataSet _objds;
                    // mappingid is quote-escaped by escapesql before being placed in the literal.
                    string sql = "select mapping_name,sourceform_name,targetform_name,source_rpttable from " + obj_db.datadb + " f_mapper_v1 " + obj_db.nolock + " where mapping_id='" + escapesql(mapper.mappingid) + "'";
                    _responsevalue = obj_db.GetDataSet(sql, out _objds);
                    if (_responsevalue == 0)
                    {
                        if (_objds != null)
                        {
                            if (_objds.Tables[0].Rows.Count > 0)
                            {
                                // Each pass overwrites the same four fields.
                                for (int i = 0; i <= _objds.Tables[0].Rows.Count - 1; i++)
                                {
                                    mapper.mappingname = _objds.Tables[0].Rows[i]["mapping_name"].ToString();
                                    mapper.source.formname = _objds.Tables[0].Rows[i]["sourceform_name"].ToString();
                                    mapper.target.formname = _objds.Tables[0].Rows[i]["targetform_name"].ToString();
                                    mapper.source.doclookupname = _objds.Tables[0].Rows[i]["source_rpttable"].ToString();

                                }
                            }
                            else
                            {
                                errorlogger.logmessage("No Mapper for current mappingid ::" + mapper.mappingid);
                            }
                        }
                        else
                        {
                            errorlogger.logmessage("Empty dataset for current mappingid ::" + mapper.mappingid);
                        }
                    }
                }
                else
                {
                    // Only logs here; the code stays -1, which callers treat as a failed mapper
                    // lookup.
                    errorlogger.logmessage("Empty  mappingid ::" + mapper.mappingid);
                }
            }
            catch (Exception ex)
            {
                errorlogger.logmessage("GetMapperClassDetails ::" + _responsevalue);
                errorlogger.logerror(ex);
                return _responsevalue;
            }
            return _responsevalue;
        }

        /// <summary>
        /// Puts one object on the search queue through Fendetec.Search.searchqueue, sharing this
        /// object's connection and user. UpdateMetadataOnly calls it with type "2002" and a file
        /// id, or type "2010" and a version id, both under module "2". It returns the queue's add
        /// result, or -1 when an exception is caught.
        /// </summary>
        public int addsearchqueue(string str_objectid, string str_objecttype, string str_moduleid)
        {
            //search qeueu
            int _iResponseValue = -1;
            // A fixed event id sent with every entry queued here, together with priority 1.
            string str_eventid = "0012RGV3UYNIVTI767V7MFKW";
            int int_priority = 1;
            try
            {

                Fendetec.Search.searchqueue searchqueue = new Fendetec.Search.searchqueue();
                searchqueue.db = this.obj_db;
                searchqueue.loggedinuser = this.obj_loggedinuser;
                // The add result is returned unchanged; a nonzero value makes UpdateMetadataOnly
                // report failure.
                _iResponseValue = searchqueue.add(str_eventid, str_objectid, str_objecttype, str_moduleid, int_priority);
                searchqueue.Dispose();
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);

            }
            return _iResponseValue;
        }

        /// <summary>
        /// Copies a workflow file into the target repository as a new file and records the move. It
        /// loads the source file's content, name and current version id, confirms that the target
        /// repository and box exist, adds the file through addfileToRepository, then writes the
        /// movement row through MoveFileToRepository. The missing-box, missing-repository and
        /// missing-file cases return 209033, 201004 and 205007 as logged next to them; load
        /// failures return the load's own code.
        /// </summary>
        private int MoveFiletoNewRepository(string fileId, string repositoryId, string boxId, string folderId, string contenttypeId, string uploadmetadataXml, string workflowRepositoryId, string packageId, out sqlfile targetFile)
        {
            int _responsevalue = -1;
            string str_userkid = string.Empty;
            // Passed to addfileToRepository, where the new file keeps the source file's name.
            bool bool_renamefile = true;
            // addfileToRepository adds a file only when the doctype is 2.
            int int_doctype = 2;
            // Stays empty and is handed to updatecontent as the content type of the new file.
            string str_contenttype = string.Empty;
            string str_conversionErrorText = string.Empty;
            string new_fileid = string.Empty;
            string new_versionid = string.Empty;
            string filename = string.Empty;
            long sourceContentLength = 0;
            byte[] sourceContent = null;
            targetFile = null;
            try
            {
                sqlfile file = new sqlfile();
                file.db = this.obj_db;
                file.loggedinuser = this.obj_loggedinuser;
                _responsevalue = file.load(fileId);
                if (_responsevalue == 0)
                {
                    if (file.ifexists)
                    {
                        // The whole native content is held in memory and passed with its length.
                        sourceContent = file.nativecontent.content;
                        filename = file.name;
                        sourceContentLength = sourceContent.Length;
                        // The workflow file's current version id, which goes into the movement row
                        // as its workflow file version.
                        new_versionid = file.currentversion.id;

                        // Despite its name, this object loads the target repository, to confirm it
                        // exists before anything is added to it.
                        sqlrepository _objrepositorySource = new sqlrepository();
                        _objrepositorySource.db = this.obj_db;
                        _objrepositorySource.loggedinuser = this.obj_loggedinuser;
                        _responsevalue = _objrepositorySource.load(repositoryId);
                        if (_responsevalue == 0)
                        {
                            if (_objrepositorySource.ifexists)
                            {
                                sqlbox _objboxSource = new sqlbox();
                                _objboxSource.db = this.obj_db;
                                _objboxSource.loggedinuser = this.obj_loggedinuser;
                                _responsevalue = _objboxSource.load(boxId);
                                if (_responsevalue == 0)
                                {
                                    if (_objboxSource.ifexists)
                                    {
                                        // The new file is added on behalf of the logged-in user's
                                        // kid; addfileToRepository loads a separate user object
                                        // from it.
                                        str_userkid = this.obj_loggedinuser.user_kid;
                                        _responsevalue = addfileToRepository(str_userkid, repositoryId, boxId, folderId, contenttypeId, uploadmetadataXml, int_doctype, bool_renamefile, sourceContent, sourceContentLength, str_contenttype, filename, ref str_conversionErrorText, out new_fileid, true, out targetFile);
                                        if (_responsevalue == 0)
                                        {
                                            // A success without a new id is only logged. The
                                            // method then returns 0 without writing a movement
                                            // row.
                                            if (new_fileid == null || new_fileid == string.Empty)
                                            {
                                                errorlogger.logmessage("File Id is empty Move file to new repository");
                                            }
                                            else
                                            {
                                                // The target repository and the new file id fill the
                                                // artwork side of the record; the workflow
                                                // repository, the source file id, its version and
                                                // the package fill the workflow side.
                                                _responsevalue = MoveFileToRepository(repositoryId, workflowRepositoryId, new_fileid, fileId, new_versionid, packageId);
                                                if (_responsevalue != 0)
                                                {
                                                    errorlogger.logmessage("error in file movement :: MoveFiletoNewRepository");
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Reached only when the box loaded with code 0 but does
                                        // not exist.
                                        _responsevalue = 209033;
                                        errorlogger.logmessage("Box id doesnot exist :: MoveFiletoNewRepository");

                                    }
                                }
                                _objboxSource.Dispose();
                                _objboxSource = null;
                            }
                            else
                            {
                                _responsevalue = 201004;
                                errorlogger.logmessage("Repository id doesnot exist :: MoveFiletoNewRepository");

                            }
                        }
                    }
                    else
                    {
                        _responsevalue = 205007;
                        errorlogger.logmessage("Old File id doesnot exist :: MoveFiletoNewRepository");
                    }
                }
                else
                {
                    errorlogger.logmessage("File id doesnot Exists :: MoveFiletoNewRepository");
                }
                // The source file object is disposed on every path that does not throw.
                file.Dispose();
                file = null;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return _responsevalue;
        }

        /// <summary>
        /// Creates a file in a box and fills it. It loads the user by userkid and, for doctype 2
        /// only, loads the box, adds the file to the folder with the given content type id and
        /// metadata, then writes the content and sets the version title to the file name. fileID
        /// and obj_ifilep return the new file. Any nonzero result is appended to str_errortext as "
        /// name No :code Desc :text" followed by a backslash and an n.
        /// </summary>
        private int addfileToRepository(string userkid, string str_repositoryid, string str_boxid, string str_folderid, string str_contentypeid, string str_metadata, int int_doctype, bool bool_renamefile, byte[] content, long long_contentlength, string str_contenttype, string str_actualname, ref string str_errortext, out string fileID, bool publishFile, out sqlfile obj_ifilep)
        {

            #region decs
            int _iReturnValue = -1;
            string try_filename = "";

            // Stays empty unless addfile succeeds, which is how callers tell that no file was
            // created.
            fileID = "";

            bool bool_revision = false;
            string strNewVersionID = string.Empty;
            #endregion

            // load the object
            obj_ifilep = null;

            // Local copy of the shared data access object; it is the same object as the field.
            karomidb obj_db = this.obj_db;

            user obj_user = new user();
            obj_user.db = obj_db;
            _iReturnValue = obj_user.loaduser(userkid);
            // With any other doctype nothing is added and the loaduser result is returned, so the
            // result can be 0 while fileID stays empty; MoveFiletoNewRepository then only logs the
            // empty id.
            if (_iReturnValue == (int)constants.success && int_doctype == 2)
            {
                sqlbox obj_box = new sqlbox();
                obj_box.db = obj_db;
                obj_box.loggedinuser = obj_user;
                obj_box.load(str_boxid);



                // The new file always takes the source file's name; this name is also the version
                // title and the name in any error text.
                try_filename = str_actualname;

                if (bool_renamefile)
                {
                    // generating filename 
                    string filename = DateTime.Now.ToString().Replace("/", "-");
                    filename = filename.Replace(":", "-");
                    try_filename = str_actualname;
                }

                // Creates the file record in str_folderid with the metadata. obj_ifilep receives
                // the new file and is handed back to the caller.
                _iReturnValue = obj_box.addfile(str_folderid, try_filename, "", str_contentypeid, str_metadata, int_doctype, ref obj_ifilep);


                // Content and title are written only when the record was created; if updatecontent
                // then fails, fileID already holds the new id.
                if ((_iReturnValue == (int)constants.success) && obj_ifilep != null)
                {
                    // The id is captured before the content is written.
                    fileID = obj_ifilep.id;
                    // add the content
                    _iReturnValue = obj_ifilep.updatecontent(content, long_contentlength, str_contenttype);
                    if (_iReturnValue == (int)constants.success)
                    {
                        _iReturnValue = obj_ifilep.updateversiontitle(try_filename);
                    }

                }
                if (obj_box != null)
                {
                    obj_box.Dispose();
                }
                obj_box = null;
            }

            // Any nonzero result, including a failed user load, adds a line to the caller's error
            // text.
            if (_iReturnValue != (int)constants.success)
            {
                errorconstants errorconstant = new errorconstants();
                errorconstant.loadlanguage(obj_user.userculture, obj_db.serverconfig.installdir);

                if (_iReturnValue == -1)
                {
                    // -1 takes its description from obj_db.error; other codes take the localized
                    // status text. "\\n" appends the two characters backslash and n, not a line
                    // break.
                    str_errortext += " " + try_filename + " No :" + _iReturnValue + " Desc :" + obj_db.error.description + "\\n";
                }
                else
                {
                    str_errortext += " " + try_filename + " No :" + _iReturnValue + " Desc :" + errorconstant.getstatustext(_iReturnValue).ToString() + "\\n";
                }
                errorconstant.Dispose();
                errorconstant = null;
            }
            obj_user.Dispose();
            obj_user = null;
            return _iReturnValue;
        }

        /// <summary>
        /// Writes a "send" movement row for a file put into a DMS repository. It reads the newest
        /// version id of artworkfileId, fills an Artwork.fileMovement with both sides' ids and the
        /// package, and inserts it through addNewFileMovement. If the version lookup fails, nothing
        /// is inserted and that failure code is returned; otherwise the insert's result is
        /// returned.
        /// </summary>
        private int MoveFileToRepository(string dmsRepositoryId, string wfRepositoryId, string artworkfileId, string wffileId, string wffileversionId, string packageId)
        {
            errorconstants errorconstant = new errorconstants();
            string versionIdQuery = string.Empty;
            string versionid = string.Empty;
            Fendetec.Artwork.fileMovement _responseValue = null;
            int i_returnvalue = -1;

            try
            {
                _responseValue = new Fendetec.Artwork.fileMovement();
                _responseValue.artworkRepositoryID = dmsRepositoryId;
                _responseValue.artworkFileId = artworkfileId;
                // top(1) with descending version_no picks the latest version: for versions
                // numbered 1, 2 and 3 it returns the id of number 3.
                versionIdQuery = "select top(1) versionid from " + obj_db.datadb + " kb_version " + obj_db.nolock + " where fileid='" + escapesql(artworkfileId) + "' order by version_no desc";
                i_returnvalue = obj_db.GetSingleValue(versionIdQuery, 0, ref versionid);
                if (i_returnvalue == (int)constants.success)
                {
                    _responseValue.artworkFileversionID = versionid;
                    _responseValue.workflowRepositoryID = wfRepositoryId;
                    _responseValue.workflowFileId = wffileId;
                    _responseValue.workflowFileversionID = wffileversionId;
                    _responseValue.packageID = packageId;
                    _responseValue.movementStatus = Fendetec.Artwork.fileMovement.status.success;
                    _responseValue.movementType = Fendetec.Artwork.fileMovement.movement_type.send;
                    // The code is 0 at this point, so the stored error text is the status text for
                    // 0 and the stored error number is 0.
                    errorconstant.loadlanguage(this.obj_loggedinuser.userculture, obj_db.serverconfig.installdir);
                    _responseValue.error_text = errorconstant.getstatustext(i_returnvalue).ToString();
                    _responseValue.int_error_number = i_returnvalue;
                    // The insert result becomes the return value, so a failed insert is what the
                    // caller sees as failure.
                    i_returnvalue = addNewFileMovement(_responseValue);
                    if (i_returnvalue != (int)constants.success)
                        errorlogger.logmessage("Error in making file movement entry FileMovement");
                    errorconstant.Dispose();
                    errorconstant = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return i_returnvalue;
        }

        /// <summary>
        /// Inserts one artwork_filemovement row from the record. The string fields go in as N''
        /// literals, escaped with escapesql; the movement type and status go in as their integer
        /// values; transaction_date comes from getdate(). It returns whatever obj_db.Execute
        /// returns, which callers compare with success, or -1 after an exception.
        /// </summary>
        private int addNewFileMovement(Fendetec.Artwork.fileMovement data)
        {
            errorlogger.logmessage("addNewFileMovement");
            string str_sqlstatement = null;
            int rows_affected = 0;
            try
            {
                // The enum values are quoted, for example N'1', even though they are integers in
                // C#.
                str_sqlstatement = "Insert into " + obj_db.datadb + "artwork_filemovement"
                        + obj_db.rowlock + "(package_id," + "aw_repository_id,aw_file_id,aw_file_version_id,"
                        + "wf_repository_id,wf_file_id,wf_file_version_id,movement_type,status,transaction_date,"
                        + "error_number,error_text) values(N'" + escapesql(data.packageID) + "',N'" + escapesql(data.artworkRepositoryID) + "',N'"
                        + escapesql(data.artworkFileId) + "',N'" + escapesql(data.artworkFileversionID) + "',N'" + escapesql(data.workflowRepositoryID) + "',N'"
                        + escapesql(data.workflowFileId) + "',N'" + escapesql(data.workflowFileversionID) + "',N'" + ((int)data.movementType) + "',N'"
                        + ((int)data.movementStatus) + "',getdate()," + data.int_error_number + ",N'" + escapesql(data.error_text) + "')";
                // Execute's return value is passed straight back to the caller.
                rows_affected = obj_db.Execute(str_sqlstatement);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                rows_affected = -1;
            }
            return rows_affected;
        }

        /// <summary>
        /// Refreshes an existing DMS file from a workflow file. It runs the same metadata chain as
        /// MoveFileWorkflowToDms but with updateFile true, so only the filled instance element is
        /// produced. Then, when parentFileId and userKid are both given, it stamps asset type data
        /// and hands everything to UpdateFiletoDmsRepository, which checks out the parent, replaces
        /// its content and metadata and records the move. targetFile is the loaded parent file.
        /// </summary>
        public int UpdateFileWorkflowToDms(string fileid, string rowid, MapperClass mapper, string parentFileId, string userKid, out sqlfile targetFile)
        {
            int _responsevalue = -1;
            targetFile = null;

            string updateMetaData = string.Empty;
            string dmsModelXml = string.Empty;
            string wfModelXml = string.Empty;

            Source source = mapper.source;
            Target target = mapper.target;
            // True makes UpdateMetaData return only the instance element's XML; UpdateMetadataOnly
            // stores that as the form data.
            bool updateFile = true;
            try
            {
                if (fileid != null && fileid != "" && rowid != null && rowid != "")
                {

                    _responsevalue = GetMapperClassDetails(ref mapper);
                    if (_responsevalue == 0)
                    {
                        _responsevalue = GetWorkflowModelXml(source.packageid, out wfModelXml, out source.formversionid);
                        if (_responsevalue == 0)
                        {
                            _responsevalue = GetModelXml(target.formname, out dmsModelXml, out target.formversionid);
                            if (_responsevalue == 0)
                            {
                                mapper.target.formversionid = target.formversionid;
                                _responsevalue = UpdateMetaData(rowid, mapper, wfModelXml, dmsModelXml, out updateMetaData, updateFile);
                                if (_responsevalue != 0)
                                {
                                    errorlogger.logmessage("Error in UpdateMetaData");
                                    return _responsevalue;
                                }
                            }
                            else
                            {
                                errorlogger.logmessage("Error in getting target modelxml");
                                _responsevalue = -1;
                                return _responsevalue;
                            }
                        }
                        else
                        {
                            errorlogger.logmessage("Error in getting source instance xml");
                            _responsevalue = -1;
                            return _responsevalue;
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("Error in getting mapper class details");
                        _responsevalue = -1;
                        return _responsevalue;
                    }

                    // Without a parent file or user kid, the method returns the 0 from
                    // UpdateMetaData and changes no file.
                    if (parentFileId != null && parentFileId != "" && userKid != null && userKid != "")
                    {
                        _responsevalue = UpdateAssetTypeVersionIdInMetadata(mapper.mappingid, ref updateMetaData);
                        if (_responsevalue == 0)
                        {
                            // fileid is the workflow file whose content is copied; target.formname
                            // names the form table that UpdateMetadataOnly joins against.
                            _responsevalue = UpdateFiletoDmsRepository(parentFileId, target.repositoryid, target.boxid, target.folderid, updateMetaData, fileid, userKid, source.repositoryid, source.packageid, target.formname, out targetFile);
                            if (_responsevalue != 0)
                            {
                                errorlogger.logmessage("Error in UpdateFiletoDmsRepository");
                                return _responsevalue;
                            }
                        }
                    }
                }
                else
                {
                    errorlogger.logmessage("File Id or Rowid is Empty");
                    _responsevalue = -1;
                    return _responsevalue;
                }

            }
            catch (Exception ex)
            {
                errorlogger.logmessage("UpdateFileWorkflowToDms ::" + _responsevalue);
                errorlogger.logerror(ex);
                return _responsevalue;
            }
            return _responsevalue;
        }

        /// <summary>
        /// Checks the target location and drives the parent file update. It loads the workflow file
        /// only to read its current version id, confirms that the target repository and box exist,
        /// runs UpdateFileToRepository on the parent, then records the move with the parent as the
        /// DMS file. The error codes match those in MoveFiletoNewRepository.
        /// </summary>
        private int UpdateFiletoDmsRepository(string parentFileId, string repositoryId, string boxId, string folderId, string updateMetaData, string wfFileId, string userKid, string workflowRepositoryId, string packageId, string targetFormName, out sqlfile targetFile)
        {
            int _responsevalue = -1;
            string movementStatus = string.Empty;
            string str_conversionErrorText = string.Empty;
            string filename = string.Empty;
            long sourceContentLength = 0;
            byte[] sourceContent = null;
            string new_versionId = string.Empty;
            targetFile = null;
            try
            {

                sqlfile file = new sqlfile();
                file.db = this.obj_db;
                file.loggedinuser = this.obj_loggedinuser;
                // A nonzero load result is returned after only a log line.
                _responsevalue = file.load(wfFileId);
                if (_responsevalue == 0)
                {
                    if (file.ifexists)
                    {
                        sourceContent = file.nativecontent.content;
                        filename = file.name;
                        sourceContentLength = sourceContent.Length;
                        // The workflow file's current version id, stored as the workflow version
                        // in the movement row.
                        new_versionId = file.currentversion.id;

                        sqlrepository _objrepositorySource = new sqlrepository();
                        _objrepositorySource.db = this.obj_db;
                        _objrepositorySource.loggedinuser = this.obj_loggedinuser;
                        _responsevalue = _objrepositorySource.load(repositoryId);
                        if (_responsevalue == 0)
                        {
                            if (_objrepositorySource.ifexists)
                            {
                                sqlbox _objboxSource = new sqlbox();
                                _objboxSource.db = this.obj_db;
                                _objboxSource.loggedinuser = this.obj_loggedinuser;
                                _responsevalue = _objboxSource.load(boxId);
                                if (_responsevalue == 0)
                                {
                                    if (_objboxSource.ifexists)
                                    {
                                        string str_userkid = this.obj_loggedinuser.user_kid;
                                        // The checkout and update run as the user loaded from
                                        // userKid, not as obj_loggedinuser.
                                        _responsevalue = UpdateFileToRepository(parentFileId, updateMetaData, wfFileId, userKid, targetFormName, out targetFile);
                                        if (_responsevalue == 0)
                                        {
                                            // The movement row is written only after the parent
                                            // update succeeded; the parent file id fills the
                                            // artwork side.
                                            _responsevalue = MoveFileToRepository(repositoryId, workflowRepositoryId, parentFileId, wfFileId, new_versionId, packageId);
                                            if (_responsevalue != 0)
                                            {
                                                errorlogger.logmessage("error in file movement :: UpdateFiletoDmsRepository");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        _responsevalue = 209033;
                                        errorlogger.logmessage("Box id doesnot exist :: UpdateFiletoDmsRepository");

                                    }
                                }
                                _objboxSource.Dispose();
                                _objboxSource = null;
                            }
                            else
                            {
                                _responsevalue = 201004;
                                errorlogger.logmessage("Repository id doesnot exist :: UpdateFiletoDmsRepository");

                            }
                        }
                    }
                    else
                    {
                        _responsevalue = 205007;
                        errorlogger.logmessage("Old File id doesnot exist :: UpdateFiletoDmsRepository");
                    }
                }
                else
                {
                    errorlogger.logmessage("File id doesnot Exists :: UpdateFiletoDmsRepository");
                }
                file.Dispose();
                file = null;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return _responsevalue;
        }

        /// <summary>
        /// Replaces a DMS file's content and metadata from a workflow file inside a transaction on
        /// obj_db. It checks out the parent and, for doctype 2, copies the workflow file's content,
        /// content type and name after checking that its extension is supported. It then attaches
        /// the metadata to the parent's current version through UpdateMetadataOnly, sets the
        /// version title, and commits on success or rolls back otherwise. obj_file returns the
        /// loaded parent.
        /// </summary>
        private int UpdateFileToRepository(string parentFileID, string str_metadata, string str_wfFileId, string userkid, string targetFormName, out sqlfile obj_file)
        {
            #region decs
            int _iReturnValue = -1;
            obj_file = null;
            sqlfile _obj_source = null;
            byte[] bytcontent = null;
            long int_contentlength = 0;
            string str_contenttype = "";
            string str_newfilename = string.Empty;
            string str_conversionReport = string.Empty;
            bool bool_fileSupported = false;
            string new_versionid = string.Empty;
            // The file being checked out and updated is the parent, not the workflow file.
            string str_fileid = parentFileID;
            // Object type for UpdateMetadataOnly that marks objectID as a version id; "2002" would
            // mark a file id.
            string str_type = "2010";
            bool bool_iscurrentversion = false;

            #endregion

            karomidb obj_db = this.obj_db;

            user user = new user(); //loaded the logged in user
            user.db = obj_db;
            // The load result is not kept; the user is used as is for the loads, the checkout and
            // the error language.
            user.loaduser(userkid);


            #region load the file

            // load the file
            obj_file = new sqlfile();


            // load the source file
            _obj_source = new sqlfile();
            obj_file.db = this.obj_db;
            obj_file.loggedinuser = user;
            #endregion

            // loading the file
            _iReturnValue = obj_file.load(str_fileid);

            // Receives the version produced by checkout and is disposed near the end.
            sqlfileversion fversion = new sqlfileversion();

            // obj_file is never null here, so ifexists alone decides; a missing parent skips to
            // the else branch at the end.
            if (obj_file != null && obj_file.ifexists)
            {
                int int_type;

                int_type = obj_file.doctype;



                // The checkout result steers everything below. For a doctype other than 2 it goes
                // straight to the metadata step.
                _iReturnValue = obj_file.checkout("", ref fversion);

                // Only doctype 2 files get new content from the workflow file.
                if (int_type == 2)
                {
                    // load the source file
                    _obj_source.db = this.obj_db;
                    _obj_source.loggedinuser = user;
                    _obj_source.load(str_wfFileId);

                    // get the content of the source
                    bytcontent = (byte[])_obj_source.nativecontent.content;

                    // get  the length
                    int_contentlength = (long)_obj_source.nativecontent.content.Length;
                    // get the content type
                    str_contenttype = _obj_source.contenttype;

                    str_newfilename = _obj_source.name;


                    #region check if supported extension
                    // Only a successful checkout leads to the extension check; 205015 from
                    // checkout is kept as the result, and other codes are reported.
                    if (_iReturnValue == (int)constants.success)
                    {
                        _iReturnValue = this.issupportedext(glbfunctions.getFileExtension(str_newfilename), out bool_fileSupported);


                        if (_iReturnValue == (int)constants.success)
                        {
                            //if supported go ahead	
                            if (bool_fileSupported)
                            {
                                _iReturnValue = obj_file.updatecontent(bytcontent, int_contentlength, str_contenttype);
                                if (_iReturnValue == (int)constants.success)
                                {
                                    _iReturnValue = obj_file.updateversiontitle(str_newfilename);
                                }
                            }
                            else
                            {
                                _iReturnValue = 205016;
                            }
                        }
                        else
                        {
                            // A failed extension lookup is reported and its code kept, so the
                            // transaction is rolled back at the else branch further down.
                            reportstatus(_iReturnValue, str_metadata);
                        }
                    }
                    else if (_iReturnValue == 205015)
                    {
                        // Leaves 205015 as the result; it ends in the rollback branch like other
                        // failures.
                        _iReturnValue = 205015;
                    }
                    else
                    {
                        reportstatus(_iReturnValue, str_metadata);
                    }
                    #endregion

                }


                // A failure reported inside the doctype 2 branch is reported here a second time.
                if (_iReturnValue != (int)constants.success)
                {
                    reportstatus(_iReturnValue, str_metadata);

                }

                if (_iReturnValue == (int)constants.success)
                {
                    // migrate the metadata to a avaiable part
                    if (_iReturnValue == (int)constants.success)
                    {
                        // The current version id after the content update is passed as a version
                        // (type 2010) with IsCurrentVersion true, so UpdateMetadataOnly also
                        // rewrites the master form data.
                        new_versionid = obj_file.currentversion.id;
                        bool_iscurrentversion = true;


                        // targetFormName picks the f_<name>_v1 table that the version's form data
                        // must join to.
                        _iReturnValue = UpdateMetadataOnly(parentFileID, new_versionid, str_type, str_metadata, bool_iscurrentversion, targetFormName);

                        if (_iReturnValue != (int)constants.success)
                        {
                            // Rolls back right away; the code stays nonzero, so the rollback in
                            // the branch below runs as well.
                            this.obj_db.rollbacktran();
                        }
                    }

                    if (_iReturnValue == (int)constants.success)
                    {
                        //finally update the title

                        _iReturnValue = obj_file.updateversiontitle(str_newfilename);
                    }

                    // commit the transaction
                    if (_iReturnValue == (int)constants.success)
                    {
                        // The content, metadata and title changes are committed together only when
                        // every step returned success.
                        this.obj_db.committran();
                    }
                    else
                    {
                        this.obj_db.rollbacktran();
                    }

                    _obj_source.Dispose();
                    _obj_source = null;
                }
                else
                {
                    // Checkout or content failures end here without touching the metadata.
                    this.obj_db.rollbacktran();
                }
            }
            else if (_iReturnValue == (int)constants.success)
            {
                // A missing parent gives 205007 only when the load itself succeeded; a failed load
                // keeps its own code.
                _iReturnValue = 205007;
            }

            if (fversion != null)
            {
                fversion.Dispose();
            }
            fversion = null;

            // Every failure is logged: -1 with the database error description, other codes with
            // their localized status text.
            if (_iReturnValue != (int)constants.success)
            {
                errorconstants errorconstant = new errorconstants();
                errorconstant.loadlanguage(user.userculture, obj_db.serverconfig.installdir);

                if (_iReturnValue == -1)
                {
                    errorlogger.logmessage(obj_db.error.description);
                }
                else
                {
                    errorlogger.logmessage(errorconstant.getstatustext(_iReturnValue).ToString());
                }
                errorconstant.Dispose();
                errorconstant = null;
            }

            user.Dispose();
            user = null;

            return _iReturnValue;

        }

        /// <summary>
        /// Asks a temporary sqlfile whether an extension is supported and returns its status, or -1
        /// on exception with bool_issupported left false.
        /// </summary>
        private int issupportedext(string str_extension, out bool bool_issupported)
        {
            int _iReturnValue = -1;
            bool_issupported = false;
            try
            {
                sqlfile obj_file = new sqlfile();
                obj_file.db = this.obj_db;
                obj_file.loggedinuser = this.obj_loggedinuser;
                // The support flag comes back through the ref argument; the return value is only
                // the lookup status.
                _iReturnValue = obj_file.issupportedextension(str_extension, ref bool_issupported);
                obj_file.Dispose();
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return _iReturnValue;
        }

        /// <summary>
        /// Logs obj_db's error description for -1; for other codes it loads the error constants for
        /// the user's culture and disposes them without writing anything.
        /// </summary>
        private void reportstatus(int int_status, string str_metadata)
        {

            if (int_status == -1)
            {
                errorlogger.logmessage(this.obj_db.error.description);
            }
            else
            {
                // Needs obj_loggedinuser; UpdateFileToRepository loads its own user, yet this call
                // reads the logged-in one.
                errorconstants ec = new errorconstants();
                ec.loadlanguage(this.obj_loggedinuser.userculture, this.obj_db.serverconfig.installdir);
                ec.Dispose();
            }
        }

        /// <summary>
        /// Writes metadata into the form data linked to a file version. A file id (type "2002") is
        /// first turned into its current version id (type "2010"). A join then finds the version's
        /// form_data_master and form_data_version rows through kb_contentdatalink, limited to data
        /// held in the targetFormName table. When both load and belong together, the master data is
        /// updated and the file queued for search (current version only), then the version's
        /// model_xml is rewritten and the version queued. It returns -1 when no linked form data is
        /// found.
        /// </summary>
        private int UpdateMetadataOnly(string FileID, string objectID, string objectType, string metadataXml, bool IsCurrentVersion, string targetFormName)
        {
            int _iReturnValue = -1;
            string _sqlExpression = "";
            string formMasterID = "";
            string formDataVersionID = "";


            formdata formMasterData = null;
            sqlfile obj_file = null;
            DataSet _objDs = null;
            formdataversion versionData = null;

            try
            {
                // Resolving to the current version also forces IsCurrentVersion true, so the
                // master data is updated as well.
                if (objectType == "2002")
                {
                    obj_file = new sqlfile();
                    obj_file.db = this.obj_db;
                    obj_file.loggedinuser = this.obj_loggedinuser;
                    obj_file.load(objectID);
                    if (obj_file.ifexists)
                    {
                        objectID = obj_file.currentversion.id;
                        objectType = "2010";
                        IsCurrentVersion = true;
                    }
                }

                // The join runs repository → folder → file → version → content data link → form
                // master → form version, so only versions whose file sits in a folder of a
                // repository are found.
                _sqlExpression = "select form_data_master.master_id,kb_contentdatalink.version_id from " + obj_db.datadb + "kb_repository " + obj_db.nolock + " inner join " + obj_db.datadb + "kb_folder   " + obj_db.nolock + "   on kb_repository.repository_id = kb_folder.repository_id ";
                // Only files whose binflag is 0 take part.
                _sqlExpression = _sqlExpression + "inner join  " + obj_db.datadb + "kb_file   " + obj_db.nolock + "   on kb_folder.folderid=kb_file.folderid and kb_file.binflag=0 ";
                _sqlExpression = _sqlExpression + "inner join " + obj_db.datadb + "kb_version  " + obj_db.nolock + "  on kb_file.fileid=kb_version.fileid ";
                _sqlExpression = _sqlExpression + "inner join  " + obj_db.datadb + "kb_contentdatalink  " + obj_db.nolock + "   on kb_contentdatalink.item_id=kb_version.versionid ";
                // The link must match both the item id and its type, so a version id given as type
                // "2002" finds nothing.
                _sqlExpression = _sqlExpression + "and kb_contentdatalink.item_id='" + objectID.Replace("'", "''") + "' and kb_contentdatalink.item_type='" + objectType.Replace("'", "''") + "' ";
                _sqlExpression = _sqlExpression + "inner join  " + obj_db.datadb + "form_data_master   " + obj_db.nolock + "  on kb_contentdatalink.master_id=form_data_master.master_id ";
                _sqlExpression = _sqlExpression + "inner join  " + obj_db.datadb + "form_data_version  " + obj_db.nolock + " on form_data_master.master_id=form_data_version.master_id ";
                _sqlExpression = _sqlExpression + "and form_data_version.version_id=kb_contentdatalink.version_id ";
                // The final join limits matches to form data stored in the target form's table:
                // targetFormName "invoice" joins f_invoice_v1 on form_data_id.
                _sqlExpression = _sqlExpression + "inner join " + obj_db.datadb + "f_" + targetFormName + "_v1 " + obj_db.nolock + " on form_data_master.form_data_id=f_" + targetFormName + "_v1.form_data_id";

                // The query status is not used; only the returned rows decide what happens next.
                obj_db.GetDataSet(_sqlExpression, out _objDs);
                //get maste_id and version_id of that file.
                if (_objDs != null && _objDs.Tables[0].Rows.Count > 0)
                {
                    // Only the first row is used when several links match.
                    formMasterID = _objDs.Tables[0].Rows[0]["master_id"].ToString();
                    formDataVersionID = _objDs.Tables[0].Rows[0]["version_id"].ToString();
                    if (formDataVersionID != null && formDataVersionID != "" && formMasterID != null && formMasterID != "")
                    {
                        //then load the form master
                        formMasterData = new formdata();
                        formMasterData.db = this.obj_db;
                        formMasterData.loggedinuser = this.obj_loggedinuser;
                        formMasterData.load(formMasterID);
                        //load the form version
                        versionData = new formdataversion();
                        versionData.db = this.obj_db;
                        versionData.loggedinuser = this.obj_loggedinuser;
                        versionData.load(formDataVersionID);

                        // Both rows must exist and the version must belong to the loaded master
                        // before anything is written.
                        if (formMasterData.ifexists && versionData.ifexists && formMasterData.id == versionData.masterid)
                        {
                            if (IsCurrentVersion)
                            {
                                // A nonzero result from the master update or from queueing the
                                // file returns at once; the finally block still disposes
                                // everything.
                                _iReturnValue = formMasterData.updatedata(metadataXml, true);
                                if (_iReturnValue == (int)constants.success)
                                {
                                    _iReturnValue = this.addsearchqueue(FileID, "2002", "2");
                                }
                                if (_iReturnValue != (int)constants.success)
                                {
                                    return _iReturnValue;
                                }
                            }

                            // form_data_id is rewritten with the value the version already holds,
                            // and model_xml takes the new metadata with single quotes doubled.
                            _sqlExpression = "update " + obj_db.datadb + "form_data_version " + obj_db.rowlock + " set form_data_id = '" + versionData.formdataid + "',model_xml=N'" + metadataXml.Replace("'", "''") + "' Where master_id = '" + versionData.masterid + "' and  version_id='" + versionData.id + "'";
                            _iReturnValue = obj_db.Execute(_sqlExpression);

                            if (_iReturnValue == (int)constants.success)
                            {
                                // The version is queued for search only after its row update
                                // succeeded, and the queue result becomes the return value.
                                _iReturnValue = this.addsearchqueue(objectID, "2010", "2");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                // Runs on every exit, including the early return above, and releases the data set
                // and the objects loaded here.
                if (_objDs != null)
                {
                    _objDs.Dispose();
                }
                _objDs = null;
                if (obj_file != null)
                {
                    obj_file.Dispose();
                }
                obj_file = null;

                if (formMasterData != null)
                {
                    formMasterData.Dispose();
                }
                formMasterData = null;
                if (versionData != null)
                {
                    versionData.Dispose();
                }
                versionData = null;
            }


            return _iReturnValue;
        }

        /// <summary>
        /// Fills the target form's model with values from the source instance XML. It removes bind
        /// elements, marks the instance element with no="0", then handles each direct child of the
        /// instance by its element type: "doclook" children fill columns from the chosen source
        /// row, children with element children are treated as repeat tables, and other children are
        /// single fields. A data type mismatch, a failed type lookup or a failed mapping lookup
        /// stops the whole run with its code. The output is the whole document when updateFile is
        /// false, or only the instance element's XML when it is true.
        /// </summary>
        private int UpdateMetaData(string rowid, MapperClass mapper, string sourceInstanceXml, string targetModelXml, out string targetInstanceXml, bool updateFile)
        {
            int _responseValue = -1;
            targetInstanceXml = string.Empty;

            Source source = mapper.source;
            Target target = mapper.target;


            try
            {
                //store instance xml to xml document 
                XmlDocument sourceXml = new XmlDocument();
                // An empty or malformed source string throws here, and the catch returns -1.
                sourceXml.LoadXml(sourceInstanceXml);

                // store model xml to xml document, because we need to make no. of instance in instance xml.
                XmlDocument targetXml = new XmlDocument();
                targetXml.LoadXml(targetModelXml);

                //Need to remove all the bind element from targetXml
                XmlNodeList bindNodes = targetXml.SelectNodes("//bind");
                foreach (XmlNode bind in bindNodes)
                {
                    XmlNode bindParent = bind.ParentNode;
                    bindParent.RemoveChild(bind);
                }

                //Appending the No of Instant attributes to the instance xml
                XmlNode newInstanceXmlNode = targetXml.SelectSingleNode("//instance");
                XmlAttribute newinstanceXmlAttribute = targetXml.CreateAttribute("no");
                // The instance element is given no="0" before any field is filled.
                newinstanceXmlAttribute.Value = "0";
                newInstanceXmlNode.Attributes.Append(newinstanceXmlAttribute);

                //to get child node of target instance
                XmlNodeList targetInstanceChildNodes = newInstanceXmlNode.ChildNodes;

                if (targetInstanceChildNodes != null)
                {
                    #region foreach child node
                    foreach (XmlNode targetInstanceChildNode in targetInstanceChildNodes)
                    {
                        string targetInstanceNodeElementType = string.Empty;
                        // The element type comes from the target form's parameters; a child that
                        // is not registered there still counts as success with an empty type and
                        // falls to the default case.
                        _responseValue = GetElementType(target.formname, targetInstanceChildNode.Name, out targetInstanceNodeElementType);
                        if (_responseValue == (int)constants.success)
                        {

                            #region switch element type 

                            // Only "doclook" has its own case; every other type, including an
                            // empty one, uses the default case.
                            switch (targetInstanceNodeElementType)
                            {

                                case ("doclook"):
                                    #region if targetInstanceNodeElementType doclookup
                                    if (targetInstanceChildNode.HasChildNodes && targetInstanceChildNode.ChildNodes.Count > 0)
                                    {
                                        //need to get document node in targetmodelXmldocument.
                                        XmlNode instanceXmlChildNode = targetInstanceChildNode.ChildNodes[0];
                                        if (instanceXmlChildNode.HasChildNodes && instanceXmlChildNode.ChildNodes.Count > 0)
                                        {
                                            foreach (XmlNode columnChildNodes in instanceXmlChildNode.ChildNodes)
                                            {
                                                string sourceColumnChildName = string.Empty;
                                                // Returns the source field that the mapping links to
                                                // this target column; an empty name means the column
                                                // is not mapped.
                                                _responseValue = GetNewElementName(mapper, columnChildNodes.Name, out sourceColumnChildName);
                                                if (_responseValue == (int)constants.success)
                                                {
                                                    if (sourceColumnChildName != null && sourceColumnChildName != "")
                                                    {
                                                        //check for the datatype
                                                        if (ValidateDataType(sourceColumnChildName, columnChildNodes.Name, source.formversionid, target.formversionid))
                                                        {
                                                            // Takes the value from the source row whose id is
                                                            // rowid: doclookupname "docs", rowid "7" and column
                                                            // "title" give //docs/row[@id="7"]/title.
                                                            XmlNode _sourceInstanceChild = sourceXml.SelectSingleNode("//" + source.doclookupname + "/row[@id=" + xpathliteral(rowid) + "]/" + sourceColumnChildName);
                                                            if (_sourceInstanceChild!=null)
                                                            {
                                                                // A missing source row or column leaves the column's
                                                                // model text unchanged; a value that is found is
                                                                // decoded with glbfunctions.decodexml before being
                                                                // stored.
                                                                columnChildNodes.InnerText = glbfunctions.decodexml(_sourceInstanceChild.InnerText);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            errorlogger.logmessage("Miss match in datatype >>sourceColumnChildName :" + sourceColumnChildName + " ::columnChildNodes.Name  ::" + columnChildNodes.Name);
                                                            _responseValue = -1;
                                                            return _responseValue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Mapped but blank source names clear the column.
                                                        columnChildNodes.InnerText = "";//if mapping not found, blank should be updated.
                                                    }
                                                }
                                                else
                                                {
                                                    errorlogger.logmessage("Unable to Get the target mapped node ::" + _responseValue);
                                                    return _responseValue;
                                                }
                                            }
                                        }
                                    }
                                    #endregion
                                    break;
                                default:
                                    //get new element name of targetModelXmlChildNode
                                    string sourceInstanceChildName = string.Empty;
                                    // A child with element children is treated as a repeat table
                                    // and filled row by row from the mapped source repeat field.
                                    if (targetInstanceChildNode.ChildNodes.OfType<XmlElement>().Any())
                                    {
                                        _responseValue = GetNewElementName(mapper, targetInstanceChildNode.Name, out sourceInstanceChildName);
                                        // A repeat table without a mapping is left exactly as it
                                        // is in the model.
                                        if (_responseValue == (int)constants.success && sourceInstanceChildName != null && sourceInstanceChildName != string.Empty && targetInstanceChildNode.ChildNodes.Count > 0)
                                        {
                                            // mapper is passed by ref; BuildTargetRepeatTable
                                            // reads the version ids from it.
                                            _responseValue = BuildTargetRepeatTable(targetInstanceChildNode, ref mapper, sourceXml, sourceInstanceChildName);
                                            if (_responseValue != (int)constants.success)
                                            {
                                                errorlogger.logmessage("unable to build repeate table data");
                                                return _responseValue;
                                            }
                                        }
                                    }
                                    else
                                    {

                                        // Single fields use the direct mapping first and fall back
                                        // to the repeat field mapping when it is empty.
                                        _responseValue = GetNewElementNameForAllFeilds(mapper, targetInstanceChildNode.Name, out sourceInstanceChildName);
                                        XmlNode sourceInstanceChildNode = null;
                                        if (_responseValue == (int)constants.success)
                                        {
                                            if (sourceInstanceChildName != null && sourceInstanceChildName != "")
                                            {
                                                //check for the datatype
                                                if (ValidateDataType(sourceInstanceChildName, targetInstanceChildNode.Name, source.formversionid, target.formversionid))
                                                {
                                                    string parentElementid = string.Empty;
                                                    // Gives the source field's parent element id only
                                                    // when that parent repeats; a failed lookup leaves
                                                    // the node null, and the field is cleared below.
                                                    _responseValue = GetParentElementid(sourceInstanceChildName, source.formversionid, out parentElementid);
                                                    if (_responseValue == (int)constants.success)
                                                    { 
                                                             // A field whose repeating parent is the doclookup
                                                             // table is read from the row selected by rowid; any
                                                             // other field is read from its first match in the
                                                             // document.
                                                             if (parentElementid != string.Empty && parentElementid != null && parentElementid == source.doclookupname )
                                                             {
                                                                   sourceInstanceChildNode = sourceXml.SelectSingleNode("//" + source.doclookupname + "/row[@id=" + xpathliteral(rowid) + "]/" + sourceInstanceChildName);
                                                             }
                                                             else
                                                             {
                                                                 // "//" + name takes the first element with that name
                                                                 // anywhere in the source, in document order.
                                                                 sourceInstanceChildNode = sourceXml.SelectSingleNode("//" + sourceInstanceChildName);
                                                             }
                                                    }
                                                    

                                                    if (sourceInstanceChildNode!=null)
                                                    {
                                                        targetInstanceChildNode.InnerText = glbfunctions.decodexml(sourceInstanceChildNode.InnerText);
                                                    }
                                                    else
                                                    {
                                                        // A mapped field with no source node is cleared
                                                        // rather than keeping the model's default.
                                                        targetInstanceChildNode.InnerText = "";// blank should be updated
                                                    }
                                                }
                                                else
                                                {
                                                    errorlogger.logmessage("Miss match in datatype ::sourceInstanceChildName :" + sourceInstanceChildName + "targetInstanceChildNode.Name ::" + targetInstanceChildNode.Name);
                                                    _responseValue = -1;
                                                    return _responseValue;
                                                }
                                            }
                                            else
                                            {
                                                targetInstanceChildNode.InnerText = "";
                                            }
                                        }
                                        else
                                        {
                                            errorlogger.logmessage("Unable to get target mapped node ::" + _responseValue);
                                            return _responseValue;
                                        }
                                    }
                                    break;
                            }

                            #endregion

                        }
                        else
                        {
                            errorlogger.logmessage("Unable to Get the type of element ::" + _responseValue);
                            return _responseValue;
                        }
                    }
                    #endregion

                }
                else
                {
                    errorlogger.logmessage("Instance Xml is Empty ::" + _responseValue);
                    return _responseValue;

                }
                // The whole model document, with its instance, goes to a new check-in; the
                // instance element alone goes to UpdateMetadataOnly when a file is updated.
                if (!updateFile)
                {
                    targetInstanceXml = targetXml.OuterXml.ToString();
                }
                else
                {
                    // Outer XML of the instance element, including its no="0" attribute.
                    string instanceOuterXml = string.Empty;
                    instanceOuterXml = newInstanceXmlNode.OuterXml.ToString();
                    targetInstanceXml = instanceOuterXml;
                }

            }
            catch (Exception ex)
            {
                errorlogger.logmessage("UpdateMetaData ::" + _responseValue);
                errorlogger.logerror(ex);
                return _responseValue;
            }
            return _responseValue;
        }

        /// <summary>
        /// Fills a target repeat table from every row element found under the mapped source repeat
        /// field, wherever it appears. The first target row acts as the template. Source row 1
        /// fills it in place; each later row fills a clone that is appended at the end. Columns map
        /// through the repeat field mapping and must pass the data type check. No source rows
        /// returns success and leaves the table untouched. The result is the last column's lookup
        /// code, so a template row without children returns -1 even when source rows exist.
        /// </summary>
        private int BuildTargetRepeatTable(XmlNode targetInstanceChildNode, ref MapperClass mapper, XmlDocument sourceXml, string mappedSourceRepeatField)
        {
            int _responseValue = -1;
            string columnName = string.Empty;
            int countrepeat = 0;
            try
            {
                // "//field//row" collects row elements at any depth under every element with that
                // name; with three source rows the target ends up with three rows.
                XmlNodeList sourceInstanceRowNodes = sourceXml.SelectNodes("//" + mappedSourceRepeatField + "//row");
                XmlNodeList targetInstanceRowNodes = targetInstanceChildNode.ChildNodes;
                // With no source rows the table is not touched and success is returned.
                if (sourceInstanceRowNodes.Count > 0)
                {
                    // The template is copied before row 1 is filled, so later clones start from
                    // the model's default values rather than from row 1's values.
                    XmlNode targetTemplateRowNode = targetInstanceRowNodes[0].Clone();
                    foreach (XmlNode sourceRowNode in sourceInstanceRowNodes)
                    {
                        if (sourceRowNode.ChildNodes != null)
                        {
                            XmlNode targetInstanceChildRowChildNode = null;
                            if (countrepeat > 0)
                            {
                                // Source row 1 fills the template row in place. Every later source
                                // row gets a deep clone of that first row, taken before it was
                                // filled, with its id set to its 1-based position, so the third
                                // source row gets id "3".
                                targetInstanceChildRowChildNode = targetTemplateRowNode.Clone();
                                (targetInstanceChildRowChildNode as XmlElement).SetAttribute("id", (countrepeat+1).ToString());
                            }
                            else
                            {
                                // The first source row writes into the model's own first row,
                                // which keeps its existing id.
                                targetInstanceChildRowChildNode = targetInstanceRowNodes[0];
                            }
                            if (targetInstanceChildRowChildNode.HasChildNodes)
                            {
                                XmlNodeList targetInstanceChildColumnNodes = targetInstanceChildRowChildNode.ChildNodes;
                                if (targetInstanceChildColumnNodes != null)
                                {
                                    foreach (XmlNode targetInstanceChildColumnNode in targetInstanceChildColumnNodes)
                                    {
                                        string sourceInstanceChildColumnNodeName = string.Empty;
                                        // A failed name lookup skips only this column and leaves
                                        // its text unchanged; the loop goes on, and its code can
                                        // become the return value.
                                        _responseValue = GetNewRepeatElementName(mapper, targetInstanceChildColumnNode.Name, out sourceInstanceChildColumnNodeName);

                                        if (_responseValue == (int)constants.success)
                                        {
                                            if (sourceInstanceChildColumnNodeName != null && sourceInstanceChildColumnNodeName != "")
                                            {
                                                //check for type
                                                bool isCorrectType = ValidateDataType(sourceInstanceChildColumnNodeName, targetInstanceChildColumnNode.Name, mapper.source.formversionid, mapper.target.formversionid);
                                                if (isCorrectType)
                                                {
                                                    // The first child element of the source row with the
                                                    // mapped name, or null when that row has no such
                                                    // column.
                                                    XmlElement _sourceColumnNode = sourceRowNode[sourceInstanceChildColumnNodeName];
                                                    string _sourceColumnText = _sourceColumnNode != null ? _sourceColumnNode.InnerText : string.Empty;
                                                    // Empty source values leave the target column with
                                                    // its template text instead of clearing it.
                                                    if (_sourceColumnText != null && _sourceColumnText != string.Empty)
                                                    {
                                                        targetInstanceChildColumnNode.InnerText = _sourceColumnText;
                                                    }
                                                }
                                                else
                                                {
                                                    errorlogger.logmessage("Miss match in datatype  BuildTargetRepeatTable." + sourceInstanceChildColumnNodeName + ">> " + targetInstanceChildColumnNode.Name);
                                                    _responseValue = -1;
                                                    return _responseValue;
                                                }

                                            }
                                            else
                                            {
                                                targetInstanceChildColumnNode.InnerText = "";
                                            }
                                        }


                                    }

                                    // Row 1 is already in place; only clones are appended, after
                                    // any rows the model already had.
                                    if (countrepeat > 0)
                                    {
                                        targetInstanceChildNode.AppendChild(targetInstanceChildRowChildNode);
                                    }
                                }
                            }

                        }
                        // Counts every source row, so ids follow the source row order: the third
                        // source row gets id "3".
                        countrepeat++;

                    }
                }
                else
                {
                    // Success is set explicitly, because no column lookup ran.
                    _responseValue = (int)constants.success;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logmessage("BuildTargetRepeatTable ");
                errorlogger.logerror(ex);
            }
            return _responseValue;
        }

        /// <summary>
        /// Checks that two repeat tables have the same number of fields by subtracting the output
        /// parent's form_parameter count from the input parent's in one query. Counts of 4 and 4
        /// give 0 and true; 5 and 4 give 1 and false. A failed query or a non-numeric result gives
        /// false.
        /// </summary>
        private bool ValidateRepeatType(string inputParentType, string outputParentType, string inputFormVersionId, string outputFormVersionId)
        {
            bool _isCorrectType = false;
            string executeQuery = string.Empty;
            string count = string.Empty;
            int _responseValue = -1;
            try
            {
                // Both counts come from one statement, so the result is a single FieldDifference
                // value.
                executeQuery = "select (select count(*)  from " + obj_db.datadb + "form_parameter " + obj_db.nolock + " where  parent='" + escapesql(outputParentType) + "' and form_version_id='" + escapesql(outputFormVersionId) + "') - (select count(*)  from " + obj_db.datadb + " form_parameter " + obj_db.nolock + " where parent='" + escapesql(inputParentType) + "' and form_version_id='" + escapesql(inputFormVersionId) + "' ) as FieldDifference";
                _responseValue = obj_db.GetSingleValue(executeQuery, 0, ref count);
                if (_responseValue == (int)constants.success)
                {
                    // int.Parse throws on an empty or non-numeric value; the catch then leaves the
                    // result false.
                    if (int.Parse(count) == 0)
                    {
                        _isCorrectType = true;
                    }
                    else
                    {
                        _isCorrectType = false;
                    }
                }
                else
                {
                    errorlogger.logmessage("ValidateRepeatType Status" + _responseValue);
                    _isCorrectType = false;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logmessage("ValidateRepeatType Status" + _responseValue);
                errorlogger.logerror(ex);
            }
            return _isCorrectType;
        }

        /// <summary>
        /// Passes when the source and target elements have exactly one data type in common: source
        /// "amount" as decimal and target "total" as decimal give one row and true, while decimal
        /// against text gives no row and false. INTERSECT returns distinct types, so two rows
        /// appear only when both elements are registered with the same two types; that case is
        /// logged and fails too.
        /// </summary>
        private bool ValidateDataType(string inputElementType, string outputElementType, string inputFormVersionId, string outputFormVersionId)
        {
            bool _isSaveDatatype = false;
            string executeQuery = string.Empty;
            int _responceValue = -1;
            DataSet _dataSet = null;
            try
            {
                // Each side is filtered by its own form version id, so the source and target
                // version ids set by the chain must already be on the mapper.
                executeQuery = "select parameter_datatype  from " + obj_db.datadb + " form_parameter " + obj_db.nolock
                    + " where  element_id='" + escapesql(inputElementType) + "' and form_version_id='" + escapesql(inputFormVersionId) + "' "
                    + " intersect  select parameter_datatype  from " + obj_db.datadb + " form_parameter " + obj_db.nolock + " "
                    + " where element_id='" + escapesql(outputElementType) + "' and form_version_id='" + escapesql(outputFormVersionId) + "'";
                _responceValue = obj_db.GetDataSet(executeQuery, out _dataSet);
                if (_responceValue == (int)constants.success)
                {
                    if (_dataSet != null)
                    {
                        if (_dataSet.Tables[0].Rows.Count > 0)
                        {
                            // Only a single shared type counts as a match.
                            if (_dataSet.Tables[0].Rows.Count == 1)
                            {
                                _isSaveDatatype = true;
                            }
                            else
                            {
                                errorlogger.logmessage("Morethan one mapping to the element " + inputElementType + " and the count of mapping is " + _dataSet.Tables[0].Rows.Count.ToString());
                                _isSaveDatatype = false;
                            }

                        }
                        else
                        {
                            _isSaveDatatype = false;
                        }

                    }
                }
                else
                {
                    errorlogger.logmessage("ValidateDataType Status" + _responceValue);
                    errorlogger.logmessage(executeQuery);
                    _isSaveDatatype = false;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logmessage("ValidateDataType Status" + _responceValue);
                errorlogger.logerror(ex);
            }
            return _isSaveDatatype;
        }

        /// <summary>
        /// Reads an element's element_type from the form version whose table_name is "f_" +
        /// formName + "_v1". An element with no parameter row still gives the lookup's status with
        /// an empty type, which UpdateMetaData treats as the default case.
        /// </summary>
        private int GetElementType(string formName, string elementName, out string elementType)
        {
            int _responseValue = -1;
            elementType = string.Empty;
            try
            {
                // The form version is found by table name in a subquery, the same naming rule
                // GetModelXml uses.
                string execute_query = "select element_type from " + obj_db.datadb + " form_parameter " + obj_db.nolock + "  where element_id='" + escapesql(elementName) + "' and form_version_id = (select version_id from " + obj_db.datadb + " form_version " + obj_db.nolock + " where table_name='f_" + escapesql(formName) + "_v1' )";
                _responseValue = obj_db.GetSingleValue(execute_query, 0, ref elementType);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage("GetElementType: " + _responseValue);
                return _responseValue;
            }
            return _responseValue;
        }

        /// <summary>
        /// Despite its parameter names, looks up which source field feeds a target field: it reads
        /// sourcefield where targetfield equals the given name, within the mapper row for
        /// mapping_id. A target "customer" fed from "client_name" yields "client_name"; no mapping
        /// yields an empty string together with the lookup's status.
        /// </summary>
        private int GetNewElementName(MapperClass mapper, string sourceElement, out string targetElement)
        {
            int _responseValue = -1;
            targetElement = string.Empty;
            try
            {
                Source source = mapper.source;
                Target target = mapper.target;
                // The mapper's form_data_id links the mapping rows to the mapper found by
                // mapping_id.
                string execute_query = "select sourcefield from " + obj_db.datadb + " f_mapper_v1_map_source_target" + obj_db.nolock + " where targetfield ='" + escapesql(sourceElement) + "' and form_data_id=(select form_data_id from " + obj_db.datadb + "f_mapper_v1" + obj_db.nolock + " where mapping_id ='" + escapesql(mapper.mappingid) + "')";
                _responseValue = obj_db.GetSingleValue(execute_query, 0, ref targetElement);
            }
            catch (Exception ex)
            {
                errorlogger.logmessage("GetNewElementName ::" + _responseValue);
                errorlogger.logerror(ex);
                return _responseValue;
            }
            return _responseValue;
        }

        /// <summary>
        /// Tries the direct mapping and, when it yields an empty name, the repeat field mapping, so
        /// a single target field can take a value from a repeat table column.
        /// </summary>
        private int GetNewElementNameForAllFeilds(MapperClass mapper, string sourceElement, out string targetElement)
        {
            int _responseValue = -1;
            targetElement = string.Empty;
            try
            {
                _responseValue = GetNewElementName(mapper, sourceElement, out targetElement);
                if (_responseValue == (int)constants.success)
                {
                    // The fallback runs only after a successful lookup that found no name.
                    if (targetElement == null || targetElement == string.Empty)
                    {
                        _responseValue = GetNewRepeatElementName(mapper, sourceElement, out targetElement);
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logmessage("GetNewElementName ::" + _responseValue);
                errorlogger.logerror(ex);
                return _responseValue;
            }
            return _responseValue;
        }

        /// <summary>
        /// Same lookup as GetNewElementName, against the repeat field mapping table: it gives the
        /// source_repeat_field recorded for a target_repeat_fields name.
        /// </summary>
        private int GetNewRepeatElementName(MapperClass mapper, string sourceElement, out string targetElement)
        {
            int _responseValue = -1;
            targetElement = string.Empty;
            try
            {
                Source source = mapper.source;
                Target target = mapper.target;
                // Uses the same mapping_id subquery, so an unknown mapping gives an empty name.
                string execute_query = "select source_repeat_field from " + obj_db.datadb + " f_mapper_v1_map_repeat_fields" + obj_db.nolock + " where target_repeat_fields ='" + escapesql(sourceElement) + "' and form_data_id=(select form_data_id from " + obj_db.datadb + "f_mapper_v1" + obj_db.nolock + " where mapping_id ='" + escapesql(mapper.mappingid) + "')";
                _responseValue = obj_db.GetSingleValue(execute_query, 0, ref targetElement);
            }
            catch (Exception ex)
            {
                errorlogger.logmessage("GetNewElementName ::" + _responseValue);
                errorlogger.logerror(ex);
                return _responseValue;
            }
            return _responseValue;
        }

        /// <summary>
        /// Finds the parent of sourceElement in that form version and returns its element_id only
        /// when the parent repeats (isrepeat "1"); otherwise, or when there is no parent row, it
        /// gives an empty string. Only the first parent row is examined.
        /// </summary>
        private int GetParentElementid(string sourceElement, string formVersionId, out string parentElementId)
        {
            int _responseValue = -1;
            parentElementId = string.Empty;
            try
            {
                DataSet _objds = null;
                // The inner query gives the parent parameter ids of the element; the outer query
                // reads those parents' element ids and repeat flags.
                string execute_query = "select element_id,isrepeat from " + obj_db.datadb + " form_parameter " + obj_db.nolock + " where parameter_id in (select parent from " + obj_db.datadb + " form_parameter " + obj_db.nolock + " where element_id='" + escapesql(sourceElement) + "' and form_version_id='" + escapesql(formVersionId) + "')";
                _responseValue = obj_db.GetDataSet(execute_query, out _objds);
                if (_responseValue == (int)constants.success)
                {
                    if (_objds != null)
                    {
                        if (_objds.Tables[0].Rows.Count > 0)
                        {
                            // isrepeat is compared as text, so only a value that converts to "1"
                            // counts.
                            if (_objds.Tables[0].Rows[0]["isrepeat"].ToString() == "1")
                            {
                                parentElementId = _objds.Tables[0].Rows[0]["element_id"].ToString();
                            }
                            else
                            {
                                parentElementId = string.Empty;
                            }
                        }
                        else
                        {
                            parentElementId = string.Empty;
                        }
                    }
                }
                else
                {
                    errorlogger.logmessage("GetParentElementid ::" + _responseValue);
                    parentElementId = string.Empty;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logmessage("GetParentElementid ::" + _responseValue);
                errorlogger.logerror(ex);
                return _responseValue;
            }
            return _responseValue;
        }

        /// <summary>
        /// Updating Asset Type version id and Asset Type name in DMS Check-in Xml while Checkin call.
        /// </summary>
        /// <param name="mapperId">Mapper Id of the Workflow</param>
        /// <param name="metadataXml">DMS Metadata on which Asset Type need to be updated.</param>
        /// <returns>Return 0 for success and Error No in case of Error</returns>
        private int UpdateAssetTypeVersionIdInMetadata(string mapperId, ref string metadataXml)
        {
            // Starts at -1 and is replaced by the query status, which is what the method returns
            // unless an exception occurs first.
            int _responseValue = -1;
            string executeQuery = string.Empty;
            string assetVersionID = string.Empty;
            string assetName = string.Empty;
            string assetId = string.Empty;
            XmlDocument metadataXmlDoc = new XmlDocument();
            DataSet _objds = null;
            try
            {
                // Joins the mapper row to asset_version on the asset type version id, to read that
                // version's id, name and asset id together.
                executeQuery = "select assettypevid,asset_version.assetname,asset_version.assetid from " + obj_db.datadb + "f_mapper_v1  " + obj_db.nolock + " inner join asset_version on asset_version.versionid=f_mapper_v1.assettypevid and  mapping_id='" + escapesql(mapperId) + "'"; _responseValue = obj_db.GetDataSet(executeQuery, out _objds);
                // When the mapper has no asset row, the XML is left unchanged and the query's 0 is
                // returned.
                if (_responseValue == (int)constants.success && _objds != null && _objds.Tables[0].Rows.Count > 0)
                {
                    assetVersionID = _objds.Tables[0].Rows[0]["assettypevid"].ToString();
                    assetName = _objds.Tables[0].Rows[0]["assetname"].ToString();
                    assetId = _objds.Tables[0].Rows[0]["assetid"].ToString();
                    metadataXmlDoc.LoadXml(metadataXml);
                    // All three elements must exist in the metadata; if one is missing, the
                    // exception is logged, metadataXml stays unchanged because the assignment
                    // below is not reached, and the query's code is returned.
                    metadataXmlDoc.SelectSingleNode("//assettypevid").InnerText = assetVersionID;
                    metadataXmlDoc.SelectSingleNode("//assetversionname").InnerText = assetName;
                    metadataXmlDoc.SelectSingleNode("//assetid").InnerText = assetId;
                    metadataXml = metadataXmlDoc.OuterXml;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                errorlogger.logmessage(ex.Message);

            }

            return _responseValue;
        }

        /// <summary>
        /// Produces the target form's field values without touching any file. It runs the same
        /// metadata chain as MoveFileWorkflowToDms, then converts the instance element of the
        /// filled model into a Fieldset through JsonXmlConversion, using the target form version
        /// id. A rowid is not checked here; an empty one simply matches no lookup row. On failure,
        /// fieldSet stays as whatever the failing step left.
        /// </summary>
        public int MoveFormData(string rowid, MapperClass mapper, out Fieldset fieldSet)
        {
            int _responsevalue = -1;
            Source source = mapper.source;
            Target target = mapper.target;
            string dmsCheckinMetadata = string.Empty;
            string wfModelXml = string.Empty;
            string dmsModelXml = string.Empty;
            bool updateFile = false;
            // fieldSet starts as an empty Fieldset, so callers get an object even when a step
            // fails.
            fieldSet = new Fieldset();
            JsonXmlConversion jsonXmlObj;
            try
            {
                _responsevalue = GetMapperClassDetails(ref mapper);
                if (_responsevalue == 0)
                {
                    _responsevalue = GetWorkflowModelXml(source.packageid, out wfModelXml, out source.formversionid);
                    if (_responsevalue == 0)
                    {
                        _responsevalue = GetModelXml(target.formname, out dmsModelXml, out target.formversionid);
                        if (_responsevalue == 0)
                        {
                            mapper.target.formversionid = target.formversionid;
                            _responsevalue = UpdateMetaData(rowid, mapper, wfModelXml, dmsModelXml, out dmsCheckinMetadata, updateFile);
                            if (_responsevalue == 0)
                            {
                                #region Json Fieldset 
                                XmlDocument checkInMeta = new XmlDocument();
                                // With updateFile false the metadata is the whole model document,
                                // so the instance element is looked up inside it.
                                checkInMeta.LoadXml(dmsCheckinMetadata);
                                XmlNode _responseXml = checkInMeta.SelectSingleNode("//instance");
                                jsonXmlObj = new JsonXmlConversion();
                                //_responseXml - instance xml inputting in to  MoveFormData
                                jsonXmlObj.db = obj_db;
                                jsonXmlObj.loggedinuser = obj_loggedinuser;
                                // The conversion's code becomes the result; any nonzero value also
                                // reaches the check at 1695 and is returned.
                                _responsevalue = jsonXmlObj.XmltoJsonConversion(_responseXml, target.formversionid, "", out fieldSet);
                                if (_responsevalue == -1)
                                {
                                    errorlogger.logmessage("Error in MoveFormData --> XmltoJsonConversion :" + _responsevalue);
                                }
                                jsonXmlObj.Dispose();
                                _responseXml = null;
                                #endregion
                            }
                            // Catches both a failed UpdateMetaData and a failed conversion.
                            if (_responsevalue != 0)
                            {
                                errorlogger.logmessage("Error in MoveFormData --> UpdateMetaData");
                                return _responsevalue;
                            }
                            
                        }
                        else
                        {
                            errorlogger.logmessage("Error in MoveFormData --> getting target modelxml "+_responsevalue);
                            _responsevalue = -1;
                            return _responsevalue;
                        }
                    }
                    else
                    {
                        errorlogger.logmessage("Error in MoveFormData --> getting source instance xml "+_responsevalue);
                        _responsevalue = -1;
                        return _responsevalue;
                    }
                }
                else
                {
                    errorlogger.logmessage("Error in MoveFormData --> getting mapper class details "+_responsevalue);
                    _responsevalue = -1;
                    return _responsevalue;
                }
            }
            catch (Exception ex)
            {
                // Returns the code of the last finished step after logging the exception.
                errorlogger.logerror(ex, "MoveFormData :: "+ex.Message);
            }
            return _responsevalue;
        }

        /// <summary>
        /// MoveFileForRevision
        /// </summary>
        public int MoveFileForRevision(string existingFile, MapperClass mapper, out sqlfile targetFile)
        {
            // Copies an existing DMS file, with its content, name and its own metadata XML, to the
            // mapper's target repository, box and folder as a new file, then writes a "create"
            // movement row. All four target ids must be given, otherwise -1 is returned at once.
            // No form mapping is applied. Error codes follow the other copy paths, except that a
            // failed repository load also gives 201004.
            int _responsevalue = -1;
            string str_userkid = string.Empty;
            bool bool_renamefile = true;
            int int_doctype = 2;
            string str_contenttype = string.Empty;
            string str_conversionErrorText = string.Empty;
            string new_fileid = string.Empty;
            string new_versionid = string.Empty;
            string filename = string.Empty;
            string mappingid = string.Empty;
            long sourceContentLength = 0;
            byte[] sourceContent = null;
            targetFile = null;
            string sourceRepositoryId = string.Empty;
            string targetRepositoryId = string.Empty;
            string targetBoxId = string.Empty;
            string targetFolderId = string.Empty;
            string targetContentTypeId = string.Empty;
            string metadataXml = string.Empty;
            try
            {
                // A null or empty file id returns 205007.
                if (existingFile != string.Empty && existingFile != null)
                {
                    // The target repository, box, folder and content type must all be non-empty;
                    // any one missing returns -1 before a file is loaded.
                    if (mapper.target.repositoryid != null && mapper.target.repositoryid != string.Empty &&
                        mapper.target.boxid != null && mapper.target.boxid != string.Empty &&
                        mapper.target.folderid != null && mapper.target.folderid != string.Empty &&
                        mapper.target.contenttypeid != null && mapper.target.contenttypeid != string.Empty)
                    {
                        targetRepositoryId = mapper.target.repositoryid;
                        targetBoxId = mapper.target.boxid;
                        targetFolderId = mapper.target.folderid;
                        targetContentTypeId = mapper.target.contenttypeid;
                    }
                    else
                    {
                        return _responsevalue;
                    }

                    sqlfile file = new sqlfile();
                    file.db = this.obj_db;
                    file.loggedinuser = this.obj_loggedinuser;
                    _responsevalue = file.load(existingFile);
                    if (_responsevalue == (int)constants.success)
                    {
                        if (file.ifexists)
                        {
                            sourceContent = file.nativecontent.content;
                            filename = file.name;
                            sourceContentLength = sourceContent.Length;
                            new_versionid = file.currentversion.id;
                            // The existing file's metadata XML is reused unchanged for the copy.
                            metadataXml = file.metadataxml;
                            // The existing file's repository, written as the artwork side of the
                            // movement row.
                            sourceRepositoryId = file.repositoryid;

                            sqlrepository _objrepositorySource = new sqlrepository();
                            _objrepositorySource.db = this.obj_db;
                            _objrepositorySource.loggedinuser = this.obj_loggedinuser;
                            _responsevalue = _objrepositorySource.load(targetRepositoryId);
                            if (_responsevalue == (int)constants.success)
                            {
                                if (_objrepositorySource.ifexists)
                                {
                                    sqlbox _objboxSource = new sqlbox();
                                    _objboxSource.db = this.obj_db;
                                    _objboxSource.loggedinuser = this.obj_loggedinuser;
                                    _responsevalue = _objboxSource.load(targetBoxId);
                                    if (_responsevalue == (int)constants.success)
                                    {
                                        if (_objboxSource.ifexists)
                                        {
                                            str_userkid = this.obj_loggedinuser.user_kid;
                                            // Same creation call as MoveFiletoNewRepository, so
                                            // the copy keeps the existing file's name and uses
                                            // doctype 2.
                                            _responsevalue = addfileToRepository(str_userkid, targetRepositoryId, targetBoxId, targetFolderId, targetContentTypeId, metadataXml, int_doctype, bool_renamefile, sourceContent, sourceContentLength, str_contenttype, filename, ref str_conversionErrorText, out new_fileid, true, out targetFile);
                                            if (_responsevalue == (int)constants.success)
                                            {
                                                if (new_fileid == null || new_fileid == string.Empty)
                                                {
                                                    errorlogger.logmessage("File Id is empty Move file to new repository");
                                                }
                                                else
                                                {
                                                    // The existing file fills the artwork side, and its
                                                    // newest version is looked up; the new file and the
                                                    // existing file's version fill the workflow side;
                                                    // the package id is empty.
                                                    _responsevalue = MoveFileToWFRepository(sourceRepositoryId, targetRepositoryId, existingFile, new_fileid, new_versionid, "");
                                                    if (_responsevalue != (int)constants.success)
                                                    {
                                                        errorlogger.logmessage("error in file movement :: MoveFileForRevision");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            _responsevalue = 209033;
                                            errorlogger.logmessage("Box id doesnot exist :: MoveFileForRevision");

                                        }
                                    }
                                    _objboxSource.Dispose();
                                    _objboxSource = null;
                                }
                                else
                                {
                                    _responsevalue = 201004;
                                    errorlogger.logmessage("Repository id doesnot exist :: MoveFileForRevision");

                                }
                            }
                            else
                            {
                                // A failed repository load is reported as 201004, the same code as
                                // a missing repository.
                                _responsevalue = 201004;
                                errorlogger.logmessage("Repository id doesnot exist :: MoveFileForRevision");

                            }
                        }
                        else
                        {
                            _responsevalue = 205007;
                            errorlogger.logmessage("File id doesnot exist :: MoveFileForRevision");
                        }
                        file.Dispose();
                        file = null;
                    }
                    else
                    {
                        _responsevalue = 205007;
                        errorlogger.logmessage("File id doesnot exist :: MoveFileForRevision");
                    }
                }
                else
                {
                    _responsevalue = 205007;
                    errorlogger.logmessage("File id doesnot exist :: MoveFileForRevision");
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "MoveFileForRevision :: "+ex.Message);
            }
            return _responsevalue;
        }

        /// <summary>
        /// Same as MoveFileToRepository, except that the row is recorded with movement type create.
        /// </summary>
        private int MoveFileToWFRepository(string dmsRepositoryId, string wfRepositoryId, string artworkfileId, string wffileId, string wffileversionId, string packageId)
        {
            errorconstants errorconstant = new errorconstants();
            Fendetec.Artwork.fileMovement _responseValue = null;
            int i_returnvalue = -1;
            string versionIdQuery = string.Empty;
            string versionid = string.Empty;
            try
            {
                _responseValue = new Fendetec.Artwork.fileMovement();
                _responseValue.artworkRepositoryID = dmsRepositoryId;
                _responseValue.artworkFileId = artworkfileId;
                versionIdQuery = "select top(1) versionid from " + obj_db.datadb + " kb_version " + obj_db.nolock + " where fileid='" + escapesql(artworkfileId) + "' order by version_no desc";
                i_returnvalue = obj_db.GetSingleValue(versionIdQuery, 0, ref versionid);
                if (i_returnvalue == (int)constants.success)
                {
                    _responseValue.artworkFileversionID = versionid;
                    _responseValue.workflowRepositoryID = wfRepositoryId;
                    _responseValue.workflowFileId = wffileId;
                    _responseValue.workflowFileversionID = wffileversionId;
                    _responseValue.packageID = packageId;
                    _responseValue.movementStatus = Fendetec.Artwork.fileMovement.status.success;
                    // The only field that differs from MoveFileToRepository's record.
                    _responseValue.movementType = Fendetec.Artwork.fileMovement.movement_type.create;
                    errorconstant.loadlanguage(this.obj_loggedinuser.userculture, obj_db.serverconfig.installdir);
                    _responseValue.error_text = errorconstant.getstatustext(i_returnvalue).ToString();
                    _responseValue.int_error_number = i_returnvalue;
                    i_returnvalue = addNewFileMovement(_responseValue);
                    if (i_returnvalue != (int)constants.success)
                        errorlogger.logmessage("Error in making file movement entry FileMovement");
                    errorconstant.Dispose();
                    errorconstant = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return i_returnvalue;
        }

        /// <summary>
        /// Escapes a value for a single-quoted SQL literal by doubling quotes: O'Brien becomes
        /// O''Brien. null stays null, and concatenating null gives an empty string, so a null id
        /// appears as '' in the query.
        /// </summary>
        private static string escapesql(string value)
        {
            if (value == null)
            {
                return null;
            }
            // Doubling is the only escaping done; everything else in the value is copied as is.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Builds an XPath string literal for any value. null gives "", 7 gives "7", a value
        /// holding only double quotes is wrapped in single quotes, and a value holding both kinds
        /// is split with concat: a"b'c gives concat("a", '"', "b'c").
        /// </summary>
        private static string xpathliteral(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }
            if (!value.Contains("\""))
            {
                // With no double quote inside, wrapping in double quotes is enough.
                return "\"" + value + "\"";
            }
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            // Each double quote becomes a separate single-quoted '"' piece between double-quoted
            // pieces, joined with concat.
            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }

        /// <summary>
        /// Releases nothing; it only drops the references to the data access object and the user so
        /// later calls cannot use them. With false, as from the finalizer, it does nothing and
        /// leaves IsDisposed false.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                // Only the Dispose() path clears the references and marks the object as disposed.
                if (disposedStatus)
                {
                    // Dispose Managed Objects
                    obj_loggedinuser = null;
                    obj_db = null;
                    IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// Clears the references and suppresses finalization, since the finalizer would have
        /// nothing left to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was never called, and passes false, which changes nothing.
        /// </summary>
        ~FileMovement()
        {
            Dispose(false);
        }
    }

}
