/*
 * Creates content types for applications, together with the form behind each one, and reads back
 * content type, form view, view parameter, control type and authorised view details. Callers set
 * db and loggedinuser first, because the queries and the helper objects created here read them.
 * AddContentType runs AddForm, AddDefaultField, PublishForm, the content type add,
 * AddContentTypeItems and LinkContentType in one transaction on the shared handle. AddNewField
 * extends an existing form through EditFormXml and PublishForm. Model XML is built as text: an
 * empty skeleton first, then one instance element and its bind nodes per field. Results are
 * errorval codes, and exceptions are caught and logged.
 */
using System;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Fendetec.Util;
using Fendetec.Security;
using System.Collections.Generic;
using Fendetec.DMS;
using System.Xml;
using System.Security;
using Fendetec.Application;

namespace Fendetec.Version5.ContentType
{
    /// <summary>
    /// State is the caller-supplied database handle and user, a message string and a disposed flag.
    /// Both handles must be set before any method that queries runs, and nothing here creates or
    /// checks them.
    /// </summary>
    public class ContentType : IDisposable
    {
       
        /// <summary>
        /// Database handle. The db property reads and writes this same field, so the code uses the
        /// two names interchangeably. It is passed to every helper object, so AddContentType begins
        /// and ends its transaction on the very instance the helpers are given.
        /// </summary>
        karomidb obj_db;
        /// <summary>
        /// User behind loggedinuser. Its user_kid seeds the new form id, is written as added_by on
        /// the application link row and selects the authorised views, so a null user makes those
        /// steps throw and log.
        /// </summary>
        user obj_user;
        
        /// <summary>
        /// Backing field of message. AddContentType clears it on entry and sets it when validation,
        /// the application lookup or the duplicate check rejects the request; the other methods
        /// leave it untouched.
        /// </summary>
        private string str_message = string.Empty;
        public ContentType()
        {
        }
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
        public string message
        {
            get
            {
                return str_message;
            }
            set
            {
                str_message = value;
            }
        }
        #region Methods

        /// <summary>
        /// Finds the form, form version and content type linked to an application: form_version
        /// joins kb_contenttype_items on version id, which joins kb_appl_contenttype for the given
        /// application. objElements is filled only when exactly one row comes back. With no rows or
        /// several rows it stays a fresh ParentElements while retVal can still be success, so check
        /// its fields as well as the code.
        /// </summary>
        public int loadByApplicationId(string applicationId, out ParentElements objElements)
        {
            int retVal = -1;
            objElements = new ParentElements();
            DataSet objDs = null;
            string strSQL = string.Empty;
            try
            {
                objDs = new DataSet();
                //getitems with application id
                strSQL = " select form_version.form_id as formId,form_version.version_id as formVersionId,kb_appl_contenttype.application_id as applicationId,kb_contenttype_items.content_typeid as contenttypeId "
                       + " from " + db.datadb + " form_version " + db.nolock
                       + " inner join " + db.datadb + " kb_contenttype_items " + db.nolock + " on form_version.version_id=kb_contenttype_items.item_id"
                       + " inner join " + db.datadb + " kb_appl_contenttype " + db.nolock + " on kb_contenttype_items.content_typeid = kb_appl_contenttype.content_typeid "
                       + " and kb_appl_contenttype.application_id = '" + (applicationId ?? string.Empty).Replace("'", "''") + "'";

                // applicationId has its single quotes doubled before it goes into the literal, and
                // a null id is searched for as an empty string.
                retVal = obj_db.GetDataSet(strSQL, out objDs);
                // The two row-count tests together require exactly one row.
                if (retVal == (int)errorval.returnval.success && objDs.Tables[0] != null && objDs.Tables[0].Rows.Count > 0 
                    && objDs.Tables[0].Rows.Count == 1)
                {
                    DataRow dr = objDs.Tables[0].Rows[0];

                    objElements.contentTypeId = dr["contenttypeId"].ToString();
                    objElements.formId = dr["formId"].ToString();
                    objElements.formVersionId = dr["formVersionId"].ToString();
                   
                }

            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
            }
            finally
            {
                // GetDataSet hands the DataSet back through its out parameter, so the instance
                // cleared and disposed here is the one it returned.
                if (objDs != null)
                {
                    objDs.Clear();
                    objDs.Dispose();
                }
                objDs = null;

            }
            return retVal;
        }

        /// <summary>
        /// Reads an application's content type: kb_appl_contenttype joins kb_contenttypes for id,
        /// name and description, then kb_contenttype_items and form_version lead to form_master for
        /// the form's display name. Every row writes into the same contentDetails, so with several
        /// rows it ends up holding the last row's values. With no rows its fields keep their
        /// defaults, while retVal is still the query's code.
        /// </summary>
        public int GetContentType(string applicationId, out ContentTypeDetails contentDetails)
        {
            int retVal = -1;
            contentDetails = new ContentTypeDetails();
            string strSql = string.Empty;
            DataSet objDs=null;
            try
            {
                objDs = new DataSet();
                strSql = " select kb_appl_contenttype.content_typeid as id,type_name as name,description as description ,form_master.display_name as displayName from "
                       + " " + obj_db.datadb + " kb_appl_contenttype " + obj_db.nolock + " inner join "
                       + " " + obj_db.datadb + " kb_contenttypes " + obj_db.nolock + " on "
                       + " kb_appl_contenttype.content_typeid=kb_contenttypes.content_typeid and kb_appl_contenttype.application_id='" + (applicationId ?? string.Empty).Replace("'", "''") + "' "
                       + " inner join " + obj_db.datadb + " kb_contenttype_items " + obj_db.nolock + " on "
                       + " kb_contenttypes.content_typeid = kb_contenttype_items.content_typeid inner join " + obj_db.datadb + " form_version " + obj_db.nolock + " "
                       + " on kb_contenttype_items.item_id=form_version.version_id inner join " + obj_db.datadb + " form_master " + obj_db.nolock + " on form_version.form_id =form_master.form_id";

                retVal = obj_db.GetDataSet(strSql, out objDs);
                if (retVal == (int)errorval.returnval.success && objDs.Tables[0] != null && objDs.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in objDs.Tables[0].Rows)
                    {
                        contentDetails.id = dr["id"].ToString();
                        contentDetails.name = dr["name"].ToString();
                        contentDetails.description = dr["description"].ToString();
                        contentDetails.displayName = dr["displayName"].ToString();
                    }
                }

            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
            }
            finally
            {
                if (objDs != null)
                {
                    objDs.Clear();
                    objDs.Dispose();
                }
                objDs = null;
            }
            return retVal;
        }

        /// <summary>
        /// Validates the inputs, loads the application, and refuses an application that already has
        /// a content type. It then runs in one transaction: add the form, build the default model,
        /// publish it, add the content type, link the form version, and link the application. Each
        /// step runs only when every earlier one returned success. contentTypeId is set only after
        /// the commit. When the application is missing or already has a content type, message is
        /// set and retVal is -1.
        /// </summary>
        public int AddContentType(ContentTypeDetails contentDetails, out string contentTypeId)
        {
            contentTypeId = string.Empty;
            message = "";
            int retVal = -1;
            contenttype obj_contenttype = null;
            Fendetec.Application.application obj_application = null;
            try
            {
                //Check for valid appplication id and name
                if (db.serverconfig.checkinput(contentDetails.parentElements.applicationId, true, (int)inputtype.applicationid) != (int)errorval.returnval.inputvalid)
                {
                    // Invalid input returns before the application is loaded or any transaction
                    // begins, so there is nothing to roll back.
                    retVal = (int)errorval.returnval.inputinvalid;
                    str_message = "Application Id Invalid";
                    return retVal;
                }
                if (db.serverconfig.checkinput(contentDetails.name, true, (int)inputtype.name) != (int)errorval.returnval.inputvalid)
                {
                    retVal = (int)errorval.returnval.inputinvalid;
                    str_message = "Content Type Name Invalid";
                    return retVal;
                }

                obj_application = new Fendetec.Application.application();
                obj_application.db = db;
                obj_application.loggedinuser = loggedinuser;


                // This return code is replaced by later steps; whether to continue is decided by
                // ifexists alone.
                retVal = obj_application.load(contentDetails.parentElements.applicationId);

                //Check application exists. Continue validation
                if (obj_application.ifexists)
                {
                   
                        // Refuses a second content type by counting the application's
                        // kb_appl_contenttype rows. HasContenttype also returns false when its
                        // query fails, which lets creation proceed.
                        if (!HasContenttype(contentDetails.parentElements.applicationId))
                        {
                                obj_contenttype = new Fendetec.DMS.contenttype();
                                obj_contenttype.db = db;
                                obj_contenttype.loggedinuser = loggedinuser;
                                // The content type is always created in the default category and
                                // not viewable, with the four string arguments of add left blank.
                                int contentTypeCategoryType = (int)Fendetec.DMS.contenttypecategorytype.defaulttype;
                                int viewable = 0;
                                string formId = string.Empty;
                                string formVersionId = string.Empty;

                                // The transaction starts only after validation and both existence
                                // checks, so rejected requests never touch it. Every step below
                                // runs on this same obj_db.
                                obj_db.begintran();
                                //Add Form
                                retVal = AddForm(contentDetails, out formId);
                                // AddDefaultField's out value is the default model XML, not a
                                // version id, even though it is stored in formVersionId.
                                if (retVal == (int)errorval.returnval.success)
                                {
                                    //Add Default Fields
                                    retVal = AddDefaultField(contentDetails.name, formId, out formVersionId);
                                }
                                else
                                {
                                    obj_db.rollbacktran();
                                }

                                //Publish Form
                                if (retVal == (int)errorval.returnval.success)
                                {
                                    // formVersionId enters holding that model XML and leaves
                                    // holding the id of the version just published, which
                                    // AddContentTypeItems links to the content type.
                                    retVal = PublishForm(formId, formVersionId, out formVersionId);
                                }
                                else
                                {
                                    obj_db.rollbacktran();
                                }

                                //Add Content Type
                                if (retVal == (int)errorval.returnval.success)
                                {
                                    // obj_contenttype is passed by ref to its own add.
                                    // AddContentTypeItems and LinkContentType read its id
                                    // afterwards, so those steps rely on add having filled it.
                                    retVal = obj_contenttype.add(contentDetails.name, contentDetails.description, contentTypeCategoryType, "", "", "", "", viewable, ref obj_contenttype);
                                }
                                else
                                {
                                    obj_db.rollbacktran();
                                }

                                //Add ContentType Items 
                                if (retVal == (int)errorval.returnval.success)
                                {
                                    // AddContentTypeItems reloads the content type by that id and
                                    // returns -1 if it is not found, which leads to the rollback
                                    // below.
                                    retVal = AddContentTypeItems(formVersionId, obj_contenttype.id);
                                }
                                else
                                {
                                    obj_db.rollbacktran();
                                }

                                //Attach Content type
                                if (retVal == (int)errorval.returnval.success)
                                {
                                    // This writes the kb_appl_contenttype row that HasContenttype
                                    // counts, so a committed run blocks later calls for the same
                                    // application.
                                    retVal = LinkContentType(obj_contenttype.id, contentDetails.parentElements.applicationId);
                                }
                                else
                                {
                                    obj_db.rollbacktran();
                                }
                                if (retVal == (int)errorval.returnval.success)
                                {
                                    obj_db.committran();
                                    contentTypeId = obj_contenttype.id;
                                }
                                else
                                {
                                    obj_db.rollbacktran();
                                }
                        }
                        else
                        {
                            retVal = -1;
                            str_message = "Application Already contains content type";
                            errorlogger.logmessage(str_message);
                        }
                   
                }
                else
                {
                    retVal = -1;
                    str_message = "Application Doesn't Exists";
                    errorlogger.logmessage(str_message);
                }

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                // An exception in any step is logged and the transaction is rolled back. retVal
                // keeps whatever code was last assigned before the throw.
                obj_db.rollbacktran();
            }
            finally
            {
                // Both helper objects are disposed on every path, including the early returns; db
                // and loggedinuser are not disposed here.
                if (obj_application != null)
                {
                    obj_application.Dispose();
                }
                obj_application = null;

                if (obj_contenttype != null)
                {
                    obj_contenttype.Dispose();
                }
                obj_contenttype = null;

            }
            return retVal;
        }

        /// <summary>
        /// Appends one field to an existing form in one transaction. EditFormXml reads the form's
        /// saved model, adds the field and stores any language entries, then PublishForm publishes
        /// the new model as a fresh version. details.parentElements must carry both formId and
        /// formVersionId. The language entries are tagged against that existing version id, and the
        /// id of the newly published version is not returned.
        /// </summary>
        public int AddNewField(MetadataDetails details)
        {

            int retVal = -1;
            string xml = string.Empty;
            string formVersionId = string.Empty;

            try
            {
                obj_db.begintran();
                //Build New Model AndDatabind XMLFrag
                retVal = EditFormXml(details.parentElements.formId, details.parentElements.formVersionId,details.field, out xml);
                //Create New Publish Version
                
                if (retVal == (int)errorval.returnval.success)
                {
                    // The XML passed on is the whole stored model plus the new field, so the
                    // published version holds the earlier fields as well.
                    retVal = PublishForm(details.parentElements.formId, xml, out formVersionId);
                }
                else
                {
                    obj_db.rollbacktran();
                }

                if (retVal == (int)errorval.returnval.success)
                {
                    obj_db.committran();
                }
                else
                {
                    obj_db.rollbacktran();
                }

            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
            }
            return retVal;
        }

        /// <summary>
        /// True when kb_appl_contenttype holds at least one row for the application. GetSingleValue
        /// writes the count as text into count. If that text is empty or not a number,
        /// Convert.ToInt32 throws, the error is logged and false is returned.
        /// </summary>
        public bool HasContenttype(string applicationId)
        {
            bool hasContentType = false;
            string count = string.Empty;
            string strSQL = string.Empty;
            try
            {
                // Quotes in the id are doubled, and null is searched for as an empty string.
                strSQL = "select count(content_typeid) from " + obj_db.datadb + " kb_appl_contenttype " + obj_db.nolock + " where application_id='" + (applicationId ?? string.Empty).Replace("'", "''") + "'";
                obj_db.GetSingleValue(strSQL, 0, ref count);

                if (Convert.ToInt32(count) > 0)
                {
                    hasContentType = true;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }

            return hasContentType;
        }
     

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the form record that will carry the content type's model. A new form id comes
        /// from getuniquenumber with the user's user_kid, and addform stores it under details.name
        /// and details.displayName with the user's locale. formId is assigned before addform runs,
        /// so it is non-empty even when that call fails; check retVal before using it.
        /// </summary>
        private int AddForm(ContentTypeDetails details, out string formId)
        {
            formId = string.Empty;
            int retVal = -1;
            Fendetec.Forms.publishform obj_publishform = null;
            try
            {
                obj_publishform = new Fendetec.Forms.publishform();
                obj_publishform.db = db;
                obj_publishform.loggedinuser = loggedinuser;
                
                formId = Fendetec.Util.glbfunctions.getuniquenumber(obj_user.user_kid);
                retVal = obj_publishform.addform(details.name,details.displayName, formId, obj_user.user_kid, "2", "", "", loggedinuser.localeid.ToString(), 0);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (obj_publishform != null)
                {
                    obj_publishform.Dispose();
                }
                obj_publishform = null;
            }
            return retVal;
        }

        /// <summary>
        /// Loads the form by id, writes a placeholder body made of an empty html element, an empty
        /// script and the given model XML, then publishes a new version. Each step runs only after
        /// the previous one succeeded. formVersionId is set only once publish_version succeeds; on
        /// any failure it stays empty and retVal carries the failing step's code.
        /// </summary>
        private int PublishForm(string formId, string modelXml, out string formVersionId)
        {
            int retVal = -1;
            formVersionId = string.Empty;
            Fendetec.Forms.publishform obj_publishform = null;
            try
            {
                obj_publishform = new Fendetec.Forms.publishform();
                obj_publishform.db = db;
                obj_publishform.loggedinuser = loggedinuser;

                retVal = obj_publishform.loadby_form(formId);

                if (retVal == (int)errorval.returnval.success)
                {
                    // Body and script are reset on each publish made through this method, so the
                    // model is the only content supplied.
                    retVal = obj_publishform.save_formhtml("<html></html>");
                }

                if (retVal == (int)errorval.returnval.success)
                {
                    retVal = obj_publishform.save_formscript("");
                }
                if (retVal == (int)errorval.returnval.success)
                {
                    retVal = obj_publishform.save_formmodel(modelXml);
                }

                if (retVal == (int)errorval.returnval.success)
                {
                    retVal = obj_publishform.publish_version(false);
                }
                if (retVal == (int)errorval.returnval.success)
                {
                    formVersionId = obj_publishform.versionid;

                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (obj_publishform != null)
                {
                    obj_publishform.Dispose();
                }

                obj_publishform = null;
            }

            return retVal;
        }
        
        /// <summary>
        /// Reloads the content type by id and, when it exists, adds the form version as one of its
        /// items with the assetversionname value. When nothing is found, retVal stays -1, which
        /// AddContentType treats as failure.
        /// </summary>
        private int AddContentTypeItems(string formVersionId, string contentTypeId)
        {
            int retVal = -1;
            contenttype obj_contenttype = null;
            try
            {
                obj_contenttype = new contenttype();
                obj_contenttype.db = db;
                obj_contenttype.loggedinuser = loggedinuser;
                //Load Content Type
                obj_contenttype.load(contentTypeId);
                //Validate Content Type load status
                if (obj_contenttype.ifexists)
                {
                    //assetversionname=1702
                    retVal = obj_contenttype.addcontenttypeitems(formVersionId, ((int)contenttypevalue.assetversionname).ToString());
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (obj_contenttype != null)
                {
                    obj_contenttype.Dispose();
                }
                obj_contenttype = null;
            }
            return retVal;
        }

        /// <summary>
        /// Inserts the kb_appl_contenttype row tying the content type to the application, stamped
        /// with the user, the server time and the tenant. It then associates the content type with
        /// the primary repository, box and folder from the application version's settings. retVal
        /// comes from the insert alone, and the three association calls' results are not read, so a
        /// failed association still returns success.
        /// </summary>
        private int LinkContentType(string contentTypeId, string applicationId)
        {
            int retVal = -1;
            contenttypeassociation objAssociation = null;
            string strAppVersionId = String.Empty;
            string strSQL = String.Empty;
            Fendetec.Application.application objApplication = null;
            Fendetec.Version5.Application.applicationsetting objAppSetting = null;

            try
            {
                objAssociation = new contenttypeassociation();
                // Application id, content type id and user_kid go in as N'' literals with single
                // quotes doubled, and null becomes an empty string. added_date comes from the
                // server's GETDATE().
                strSQL = "insert into " + obj_db.datadb + " kb_appl_contenttype " + obj_db.rowlock + " (application_id,content_typeid,added_by,added_date,tenant_id) values(" +
                         "N'" + (applicationId ?? string.Empty).Replace("'", "''") + "',"+
                         "N'" + (contentTypeId ?? string.Empty).Replace("'", "''") + "',"+
                         "N'" + (loggedinuser.user_kid ?? string.Empty).Replace("'", "''") + "',GETDATE(),'" + obj_db.tenantid + "')";

                retVal = obj_db.Execute(strSQL);
               
                if (retVal == (int)errorval.returnval.success)
                {
                    objAssociation.db = db;
                    objAssociation.loggedinuser = loggedinuser;
                    
                    objApplication = new Fendetec.Application.application();
                    objAppSetting = new Fendetec.Version5.Application.applicationsetting();

                    objAppSetting.db = db;
                    objAppSetting.loggedinuser = loggedinuser;
                    objApplication.db = db;
                    objApplication.loggedinuser = loggedinuser;

                    //Load Application
                    objApplication.load(applicationId);
                    //Check Application load status
                    if (objApplication.ifexists)
                    {
                        // Settings are looked up by the loaded application's version id, not by
                        // its application id.
                        strAppVersionId = objApplication.versionid;
                        
                        //Load Application Setting
                        // The associations are made only when the application version has
                        // settings. Otherwise the link row exists without them.
                        if (objAppSetting.load(strAppVersionId) == (int)errorval.returnval.success && objAppSetting.ifexists)
                        {
                            //Add Association for Primary Repository
                            objAssociation.addcontenttype(contentTypeId, objAppSetting.primaryRepositoryId, ((int)objecttype.repository).ToString(), loggedinuser.user_kid);
                            //Add Association for Primary Box
                            objAssociation.addcontenttype(contentTypeId, objAppSetting.primaryBoxId, ((int)objecttype.box).ToString(), loggedinuser.user_kid);
                            //Add Association for Primary Folder
                            objAssociation.addcontenttype(contentTypeId, objAppSetting.primaryFolderId, ((int)objecttype.folder).ToString(), loggedinuser.user_kid);
                        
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
                if (objAssociation != null)
                {
                    objAssociation.Dispose();
                }
                objAssociation = null;
                if (objApplication != null)
                {
                    objApplication.Dispose();
                }
                objApplication = null;
                if (objAppSetting != null)
                {
                    objAppSetting.Dispose();
                }
                objAppSetting = null;
            }
            return retVal;
        }

        /// <summary>
        /// Starts from an empty model named after the form and appends three system fields in
        /// order: assettypevid, assetversionname, then assettypeid. Each is a string of at most 100
        /// characters whose display name is its own name. Each BuildModelXml call takes the
        /// previous output as its input, and each also creates a classification for the field.
        /// retVal is overwritten by every call, so only the last field's result is returned. A
        /// middle field that fails is left out, because BuildModelXml then returns its input
        /// unchanged.
        /// </summary>
        private int AddDefaultField(string formName, string formId, out string updatedModelXml)
        {
            int retVal = -1;
            updatedModelXml = string.Empty;
            string formXml = string.Empty;
            FieldDetails fieldDetail=null;
            FieldDetails fieldDetail1 = null;
            FieldDetails fieldDetail2 =null;
            try
            {
                 formXml=BuildEmptyModelXml(formName);

                 fieldDetail = new FieldDetails();
                // The enum member's name, from ToString, becomes both the XML element name under
                // instance and the nodeset of its bind nodes.
                fieldDetail.name = Fendetec.Version5.Forms.MetadataOperation.systemMetadataList.assettypevid.ToString();
                fieldDetail.controltype = "system";
                
                fieldDetail.properties.Add(BuildDefaultFieldPropety("displayname", Fendetec.Version5.Forms.MetadataOperation.systemMetadataList.assettypevid.ToString()));
                fieldDetail.properties.Add(BuildDefaultFieldPropety("etype", "system"));
                fieldDetail.properties.Add(BuildDefaultFieldPropety("type", "string"));
                fieldDetail.properties.Add(BuildDefaultFieldPropety("maxlength", "100"));

                retVal = BuildModelXml(formXml, fieldDetail, out updatedModelXml);

                fieldDetail1 = new FieldDetails();
                fieldDetail1.name = Fendetec.Version5.Forms.MetadataOperation.systemMetadataList.assetversionname.ToString();
                fieldDetail1.controltype = "system";

                fieldDetail1.properties.Add(BuildDefaultFieldPropety("displayname", Fendetec.Version5.Forms.MetadataOperation.systemMetadataList.assetversionname.ToString()));
                fieldDetail1.properties.Add(BuildDefaultFieldPropety("etype", "system"));
                fieldDetail1.properties.Add(BuildDefaultFieldPropety("type", "string"));
                fieldDetail1.properties.Add(BuildDefaultFieldPropety("maxlength", "100"));

                retVal = BuildModelXml(updatedModelXml, fieldDetail1, out updatedModelXml);

                fieldDetail2 = new FieldDetails();
                fieldDetail2.name = Fendetec.Version5.Forms.MetadataOperation.systemMetadataList.assettypeid.ToString();
                fieldDetail2.controltype = "system";

                fieldDetail2.properties.Add(BuildDefaultFieldPropety("displayname", Fendetec.Version5.Forms.MetadataOperation.systemMetadataList.assettypeid.ToString()));
                fieldDetail2.properties.Add(BuildDefaultFieldPropety("etype", "system"));
                fieldDetail2.properties.Add(BuildDefaultFieldPropety("type", "string"));
                fieldDetail2.properties.Add(BuildDefaultFieldPropety("maxlength", "100"));

                retVal = BuildModelXml(updatedModelXml, fieldDetail2, out updatedModelXml);

            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
            }
            finally
            {
                fieldDetail2 = null;
                fieldDetail = null;
                fieldDetail1 = null;

            }
            return retVal;
        }

        /// <summary>
        /// Wraps one name and value pair. In BuildBindXmlString the name becomes a bind attribute
        /// and the value becomes that attribute's text.
        /// </summary>
        private FieldProperty BuildDefaultFieldPropety(string name, string value)
        {
            FieldProperty property = new FieldProperty();
            try
            {
                property.name = name;
                property.value = value;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return property;

        }

        /// <summary>
        /// Reads the saved model for formId, appends field, and, when the field has language
        /// entries, saves them against formVersionId. Language entries are saved only after the XML
        /// was built successfully. A field with an empty languages list returns BuildModelXml's
        /// result unchanged.
        /// </summary>
        private int EditFormXml(string formId, string formVersionId, FieldDetails field,out string updatedModelXml)
        {
            int retVal = -1;
            updatedModelXml = string.Empty;
            
            try
            {
                string modelXml=string.Empty;
                retVal = GetModelXml(formId,out modelXml);
                if (retVal == (int)errorval.returnval.success)
                {
                    retVal=BuildModelXml(modelXml, field, out updatedModelXml);
                }
                // languages.Count is evaluated before retVal, so a null list throws here.
                // FieldDetails creates an empty list, so this happens only if a caller replaces it
                // with null.
                if (field.languages.Count > 0 && retVal == (int)errorval.returnval.success)
                {
                    retVal=SaveLanguage(field.name, field.languages, formVersionId);
                }
            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
            }
            return retVal;

        }

        /// <summary>
        /// Entries with an empty value are skipped, while a null value is not equal to string.Empty
        /// and is passed on. After a failed add the rest are skipped and its result is returned, so a
        /// list whose values are all empty saves nothing and returns success.
        /// </summary>
        private int SaveLanguage(string fieldName, List<FieldProperty> languagesValue, string formVersionId)
        {
            int retVal = -1;
            global::Fendetec.Global.globaltagbytag globaltag =null;
            try
            {
                 globaltag = new global::Fendetec.Global.globaltagbytag();
                globaltag.db = db;
                globaltag.loggedinuser = loggedinuser;
                // The tags belong to the form version: objectid is the version id and objecttype
                // is the formversion code.
                globaltag.objectid = formVersionId;
                globaltag.objecttype = ((int)objecttype.formversion).ToString();
                // Starting at success lets the loop run, and an empty list returns success without
                // any add.
                retVal = (int)errorval.returnval.success;

                foreach (FieldProperty lang in languagesValue)
                {
                    if (lang.value != string.Empty && retVal == (int)errorval.returnval.success)
                    {
                        // Each tag is keyed by the field name and the entry's name, with the
                        // entry's value as its text.
                        retVal = globaltag.add(fieldName, lang.name, lang.value);
                    }
                }

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (globaltag != null)
                {
                    globaltag.Dispose();
                }
                globaltag = null;
            }

            return retVal;
        }


        /// <summary>
        /// Loads the form and returns its stored model XML. retVal is the load's code, and modelXml
        /// is filled only when the form exists. A success code can therefore come with an empty
        /// string, which BuildModelXml then cannot parse.
        /// </summary>
        private int GetModelXml(string formId, out string modelXml)
        {
            int retVal = -1;
            modelXml = string.Empty;
            Fendetec.Forms.karomiforms karomiform = null;
            try
            {
                karomiform = new Fendetec.Forms.karomiforms();

                karomiform.db = db;
                karomiform.loggedinuser = loggedinuser;

                retVal = karomiform.load(formId);
                if (karomiform.ifexists)
                {
                    modelXml = karomiform.formmodel;
                }

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (karomiform != null)
                {
                    karomiform.Dispose();
                }
                karomiform = null;
            }
            return retVal;

        }

        /// <summary>
        /// Parses the model and appends an empty element named after the field under the first
        /// instance node. It then appends the field's bind nodes under the first model node and
        /// returns the re-serialised document. For example, a model whose instance has id Invoice,
        /// given a field title with property maxlength 100, gains an empty title element inside
        /// instance plus a maxlength bind and a classification bind for title after it. updatedXml
        /// starts as the input, so unparsable XML, a field name that is not a valid XML name, or a
        /// missing instance or model node hands the input back with retVal -1.
        /// </summary>
        private int BuildModelXml(string xml, FieldDetails field, out string updatedXml)
        {
            updatedXml = xml;
            int retVal = -1;
            string modelString = string.Empty;
            XmlDocument objModelXml=null;
            XmlNode objModelNode = null;
            XmlNode objModelInstance = null;
            XmlElement objParentNode = null;
            XmlDocumentFragment objBindFrag=null;

            try
            {
                objModelXml = new XmlDocument();
                objModelXml.LoadXml(xml); //load the model xml
                // Both XPath queries search the whole document and take the first match, so a
                // model with several instance nodes gains the element in the first one only.
                objModelNode = objModelXml.SelectSingleNode("//model"); // single node contain model node
                objModelInstance = objModelXml.SelectSingleNode("//instance"); // single node contain instance node
                objParentNode = objModelXml.CreateElement(field.name); // create parent node
                objModelInstance.AppendChild(objParentNode); // add parent node in instance nodeset
                modelString = BuildBindXmlString(field);
                objBindFrag = objModelXml.CreateDocumentFragment();
                // Assigning InnerXml parses the concatenated bind elements as siblings, so all of
                // them are appended in one step; malformed text throws here.
                objBindFrag.InnerXml = modelString;
                objModelNode.AppendChild(objBindFrag); // add bind node fragement in model node
                updatedXml = objModelXml.OuterXml;
                retVal = (int)errorval.returnval.success;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                // These assignments only drop references; XmlDocument and its nodes hold nothing
                // to dispose.
                if (objModelXml != null)
                {
                    objModelXml = null;
                }
                if (objModelNode != null)
                {
                    objModelNode = null;
                }
                if (objModelInstance != null)
                {
                    objModelInstance = null;
                }
                if (objParentNode != null)
                {
                    objParentNode = null;
                }
                if (objBindFrag != null)
                {
                    objBindFrag = null;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Emits one bind element per property, each repeating the field name as nodeset, then one
        /// bind that names the field as its own classification. Property names pass through
        /// XmlConvert.EncodeName so they become valid attribute names, and the field name and
        /// values are escaped with SecurityElement.Escape. It also creates a classification record
        /// named after the field through AddClassification, whose result is not checked. On an
        /// exception it returns an empty string, which BuildModelXml appends as an empty fragment.
        /// </summary>
        private string BuildBindXmlString(FieldDetails field)
        {
            string xmlString = string.Empty;
            StringBuilder stringBuilder = new StringBuilder();
            List<FieldProperty> listFieldProperty = null;

            try
            {
                listFieldProperty = field.properties;
                foreach (FieldProperty propertyData in listFieldProperty)
                {

                    // With field title and property maxlength set to 100, this appends a bind
                    // element with nodeset title and attribute maxlength equal to 100. A property
                    // named max length would become the attribute max_x0020_length.
                    stringBuilder.Append("<bind nodeset=\"" + SecurityElement.Escape(field.name) + "\" " + XmlConvert.EncodeName(propertyData.name) + "=\"" + SecurityElement.Escape(propertyData.value) + "\"/>");
                }

                // The closing bind names the field as its own classification, matching the record
                // that AddClassification creates next.
                stringBuilder.Append("<bind nodeset=\"" + SecurityElement.Escape(field.name) + "\" classification=\"" + SecurityElement.Escape(field.name) + "\"/>");

                //Add inside the Classification
                AddClassification(field.name);
                xmlString = stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (stringBuilder != null)
                {
                    stringBuilder.Clear();
                }
                stringBuilder = null;

                if (listFieldProperty != null)
                {
                    listFieldProperty = null;
                }

            }

            return xmlString;
        }

        /// <summary>
        /// Add field in classification for 5.0 methods
        /// </summary>
        /// <param name="str_classificationname"></param>
        /// <returns>int value</returns>
        private int AddClassification(string str_classificationname)
        {
            int retVal = -1;
            string str_synonyms = "";
            string str_parentid = "";
            int int_level = 0;
            int int_translate = 0;
            string str_language = "";
            string str_reference = "";
            string str_abbreviation = "";
            string str_metatag = "";
            string str_properties = "";
            string str_url = "";
            int int_viewable = 0;
            string str_classificationid="";
            string str_keywords = "";
            string str_metadesc = "";
            int int_expired = 0;
            Fendetec.Global.classification objclassification=null;
            try
            {
                objclassification = new global::Fendetec.Global.classification();
                objclassification.db = this.obj_db;
                objclassification.loggedinuser = this.obj_user;
                // Every attribute except the name is blank or zero. The new classification's id
                // comes back in str_classificationid and is not passed on.
                retVal = objclassification.add(str_classificationname,str_synonyms,str_parentid,int_level,int_translate,str_language,str_reference,
                    str_abbreviation,str_metatag,int_viewable,str_properties,str_url,str_metadesc,str_keywords,int_expired,out str_classificationid);                
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (objclassification != null)
                {
                    objclassification.Dispose();
                }
                objclassification = null;
            }
            return retVal;
        }

        /// <summary>
        /// Builds the starting model: one instance element with the escaped name as its id and no
        /// children, so the name Invoice gives a model holding an empty instance with id Invoice.
        /// SecurityElement.Escape turns an apostrophe into &amp;apos;, which keeps the
        /// single-quoted attribute well formed.
        /// </summary>
        private string BuildEmptyModelXml(string name)
        {
            string modelXml = string.Empty;
            try
            {
                modelXml = "<model><instance id='" + SecurityElement.Escape(name) + "'/></model>";
            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
            }
            return modelXml;
        }

        
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only sets IsDisposed. The class releases nothing itself, and the db and user supplied by
        /// the caller are left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    IsDisposed = true;
                }

            }
        }
        /// <summary>
        /// SuppressFinalize stops the finalizer from running once Dispose has been called.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose(false) changes no state, so a finalized instance keeps IsDisposed false.
        /// </summary>
        ~ContentType()
        {
            Dispose(false);
        }
        #endregion

        #region Declarations
        /// <summary>
        /// Set by Dispose(true). No method here checks it before doing work, so calls made after
        /// Dispose still run.
        /// </summary>
        private bool IsDisposed = false;

        #endregion

        /// <summary>
        /// Replaces the form's view links: every existing link is truncated before the given ones
        /// are added. An empty list leaves the form with no views. Returns 0 only when the truncate
        /// and every add succeeded.
        /// </summary>
        public int AddView(string formId, List<FormViewDetails> selectedViewList)
        {

            int retVal = -1;
            Fendetec.Forms.formview objFormView = null;
            try
            {

                objFormView = new Fendetec.Forms.formview();
                objFormView.db = db;
                objFormView.loggedinuser = loggedinuser;
                objFormView.id = formId;
                // Existing links are removed first, and truncate's code becomes the starting
                // result. The adds below run even if the truncate failed, and any failing add
                // turns the result into -1.
                retVal = objFormView.truncate();
                // A null list throws here after the truncate has already run; the exception is
                // logged and the truncate's code is returned.
                if (selectedViewList.Count > 0)
                {
                    foreach (FormViewDetails formView in selectedViewList)
                    {
                        // The caller's objects are changed: every loadStatus is forced to
                        // allwaysload before it is stored.
                        formView.loadStatus = (int)formviewload.allwaysload;
                        if (objFormView.add(formView.applicationVersionId, formView.viewId, formView.loadStatus) != (int)errorval.returnval.success)
                        {
                            retVal = -1;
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
                if (objFormView != null)
                {
                    objFormView.Dispose();
                }
                objFormView = null;
            }

            return retVal;

        }

        /// <summary>
        /// Lists the views linked to formId, one FormViewDetails per row from formview.getviews,
        /// carrying the application version id, application display name, view id and view display
        /// name. The list is created before the query, so a failure or an empty result returns an
        /// empty list, never null. loadStatus is left unset.
        /// </summary>
        public int GetFormViewDetails(string formId, out List<FormViewDetails> selectedViewList)
        {
            int retVal=-1;
            selectedViewList=new List<FormViewDetails>();
            DataSet objDs=null;
            Fendetec.Forms.formview objFormView=null;
            FormViewDetails viewDetail=null;
            try
            {
                objDs=new DataSet();
                objFormView=new Fendetec.Forms.formview();
                objFormView.db = db;
                objFormView.loggedinuser = loggedinuser;
                objFormView.id = formId;

               retVal= objFormView.getviews(ref objDs);
               if (retVal == (int)errorval.returnval.success && objDs != null && objDs.Tables[0]!=null && objDs.Tables[0].Rows.Count > 0)
               {
                   foreach (DataRow dr in objDs.Tables[0].Rows)
                   {
                       viewDetail = new FormViewDetails();
                       viewDetail.applicationVersionId = dr["version_id"].ToString();
                       viewDetail.applicationName = dr["disp_name"].ToString();
                       viewDetail.viewId = dr["view_id"].ToString();
                       viewDetail.viewName = dr["display_name"].ToString();

                       selectedViewList.Add(viewDetail);
                   }
               }
            }
            catch (Exception ex)
            {
                
                errorlogger.logerror(ex);
            }
            finally
            {
                if (objDs != null)
                {
                    objDs.Clear();
                    objDs.Dispose();
                }
                objDs = null;
                if (objFormView != null)
                {
                    objFormView.Dispose();
                }
                objFormView = null;
                if (viewDetail != null)
                {
                    viewDetail = null;
                }

            }

            return retVal;

        }

        /// <summary>
        /// Lists the same views as GetFormViewDetails, each with its parameters fetched by a
        /// separate GetParameterList call, so the number of lookups grows with the number of views.
        /// A view whose parameter lookup fails still appears, with whatever parameters were read,
        /// possibly none. retVal reflects getviews only.
        /// </summary>
        public int GetViewParamDetails(string formId, out List<ViewParamDetails> viewParamList)
        {
            int retVal = -1;
            viewParamList = new List<ViewParamDetails>();
            DataSet objDs = null;
            Fendetec.Forms.formview objFormView = null;
            ViewParamDetails viewDetail = null;
            try
            {
                objDs = new DataSet();
                objFormView = new Fendetec.Forms.formview();
                objFormView.db = db;
                objFormView.loggedinuser = loggedinuser;
                objFormView.id = formId;

                retVal = objFormView.getviews(ref objDs);
                if (retVal == (int)errorval.returnval.success && objDs != null && objDs.Tables[0] != null && objDs.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in objDs.Tables[0].Rows)
                    {
                        viewDetail = new ViewParamDetails();
                        viewDetail.viewId = dr["view_id"].ToString();
                        viewDetail.viewName = dr["display_name"].ToString();
                        //Request to get Parameter Id and Param Name for each view
                        viewDetail.paramList = GetParameterList(viewDetail.viewId);
                        viewParamList.Add(viewDetail);
                    }
                }
            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
            }
            finally
            {
                if (objDs != null)
                {
                    objDs.Dispose();
                }
                objDs = null;
                if (objFormView != null)
                {
                    objFormView.Dispose();
                }
                objFormView = null;
                if (viewDetail != null)
                {
                    viewDetail = null;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Loads the view and reads its parameters, mapping parameter_id to paramId and element_id
        /// to paramName. Neither the load's nor getparameters' result is checked. With no rows, or
        /// an exception before any row is read, an empty list comes back rather than null.
        /// </summary>
        public List<ViewParamDetails.ParamDetails> GetParameterList(string viewId)
        {
            List<ViewParamDetails.ParamDetails> paramList =null;
            Fendetec.Application.view obj_view =null;
            DataSet objDs = null;
            try
            {
                paramList = new List<ViewParamDetails.ParamDetails>();
                obj_view = new Fendetec.Application.view();
                obj_view.db = db;
                obj_view.loggedinuser = loggedinuser;
                obj_view.load(viewId);

                objDs = new DataSet();
                obj_view.getparameters(ref objDs);
                if (objDs.Tables[0] != null && objDs.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in objDs.Tables[0].Rows)
                    {
                        ViewParamDetails.ParamDetails param = new ViewParamDetails.ParamDetails();
                        param.paramId = dr["parameter_id"].ToString();
                        param.paramName = dr["element_id"].ToString();
                        paramList.Add(param);
                        // Setting the local to null only drops this reference; the object stays in
                        // paramList.
                        if (param != null)
                        {
                            param = null;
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
                if (obj_view != null)
                {
                    obj_view.Dispose();
                }
                obj_view = null;
                if (objDs != null)
                {
                    objDs.Clear();
                    objDs.Dispose();
                }
                objDs = null;
            }
            return paramList;
        }

        /// <summary>
        /// Returns the control types whose active_status is '1', which is why isActive is set to
        /// true for each row without reading the column. Rows are read whenever the DataSet has
        /// any, whatever retVal says, and retVal is the query's code.
        /// </summary>
        public int GetControlTypeDetails(out List<ControlTypeDetails> controlTypeDetailsList)
        {
            int retVal = -1;
            controlTypeDetailsList = new List<ControlTypeDetails>();
            DataSet objDs = null;
            string strSQL = string.Empty;
            ControlTypeDetails objControlType = null;
            try
            {
                objDs = new DataSet();
                strSQL = " select controltypeid as controlTypeId, controltypename as controlTypeName,description,active_status as isActive,displayname as displayName from " 
                       + obj_db.datadb + " portal_sys_controltypes " + obj_db.nolock + " where portal_sys_controltypes.active_status='1'";
               
                retVal = obj_db.GetDataSet(strSQL, out objDs);
                if (objDs != null && objDs.Tables[0] != null && objDs.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in objDs.Tables[0].Rows)
                    {
                        objControlType = new ControlTypeDetails();
                        objControlType.id = dr["controlTypeId"].ToString();
                        objControlType.name = dr["controlTypeName"].ToString();
                        objControlType.displayName = dr["displayName"].ToString();
                        objControlType.description = dr["description"].ToString();
                        objControlType.isActive = true;
                        controlTypeDetailsList.Add(objControlType);
                    }
                }
            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
            }
            finally
            {
                if (objDs != null)
                {
                    objDs.Clear();
                    objDs.Dispose();
                }
                objDs = null;

                if (objControlType != null)
                {
                    objControlType = null;
                }

            }
            return retVal;
        }

        /// <summary>
        /// Lists every application from getallitems together with the views the logged-in user is
        /// authorised for in that application's version. One viewlist object serves all
        /// applications. An application with no authorised views is still added, with an empty
        /// viewList. retVal is overwritten by each view query, so after the loop it reports the
        /// last application's lookup.
        /// </summary>
        public int GetApplicationViewDetails(out List<ApplicationViewList> applicationViewDetails)
        {
            int retVal = -1;
            applicationViewDetails = new List<ApplicationViewList>();
            try
            {

                Fendetec.Application.application application = new Fendetec.Application.application();
                application.db = db;
                application.loggedinuser = loggedinuser;

                DataSet objDs = new DataSet();

                Fendetec.Application.viewlist viewList = new Fendetec.Application.viewlist();
                viewList.db = db;
                viewList.loggedinuser = loggedinuser;

                retVal = application.getallitems(ref objDs);
                if (retVal == (int)errorval.returnval.success && objDs != null && objDs.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in objDs.Tables[0].Rows)
                    {
                        ApplicationViewList applicationView = new ApplicationViewList();
                        applicationView.appicationId = dr["appl_id"].ToString();
                        applicationView.appicationName = dr["disp_name"].ToString();
                        applicationView.applicationVersionId = dr["version_id"].ToString();
                        applicationView.viewList = new List<ApplicationViewList.ViewDetails>();
                        DataSet objDataSet = new DataSet();
                        // Because the one viewlist is reused, versionid is set afresh and objectid
                        // and moduleid are cleared here, so nothing from the previous application
                        // carries into this call.
                        viewList.versionid = applicationView.applicationVersionId;
                        viewList.objectid = string.Empty;
                        viewList.moduleid = string.Empty;
                        // Authorisation is checked for the current user's user_kid against this
                        // application's version.
                        retVal = viewList.getauthorisedviews(loggedinuser.user_kid, ref objDataSet);
                        if (retVal == (int)errorval.returnval.success && objDataSet != null && objDataSet.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drdata in objDataSet.Tables[0].Rows)
                            {
                                ApplicationViewList.ViewDetails viewDetails = new ApplicationViewList.ViewDetails();
                                viewDetails.viewId = drdata["view_id"].ToString();
                                viewDetails.viewName = drdata["display_name"].ToString();
                                applicationView.viewList.Add(viewDetails);
                            }
                        }
                        applicationViewDetails.Add(applicationView);
                        objDataSet.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
            }
            return retVal;
        }
    }
}
