/*
 * Converts form records between stored XML models and a FormStructure object made of ids plus a
 * Fieldset, and saves new or edited form data through the forms layer. The read methods fetch a
 * model XML string by id, select its instance element and pass it to JsonXmlConversion to build a
 * Fieldset. The write methods go the other way: FormJsontoXmlConversion builds the model XML, then
 * formversion or formdata store it inside a database transaction. Every query and every helper
 * object uses the db and loggedinuser properties, so both must be set before any method is called.
 * Results are integer status codes, 0 for most successful steps, and the public methods log
 * exceptions instead of rethrowing them.
 */
using Fendetec.Forms;
using Fendetec.Util;
using Fendetec.Version5.XmlJson;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace Fendetec.Version5.Form
{
    /// <summary>
    /// Keeps no state of its own beyond the database wrapper and the user. Both are handed on to
    /// each helper object that a method creates.
    /// </summary>
    public class FormConversion
    {
        /// <summary>
        /// Database wrapper used for every query, transaction and helper object. It is null until
        /// the db property is set, and Dispose(true) resets it to null.
        /// </summary>
        private karomidb obj_db;

        public karomidb db
        {
            set { this.obj_db = value; }
            get { return this.obj_db; }
        }

        /// <summary>
        /// Current user passed to each helper. reportstatus reads its culture, and Edit compares
        /// its user_kid with the user who checked the record out.
        /// </summary>
        private Fendetec.Security.user obj_user;

        public Fendetec.Security.user loggedinuser
        {
            set { this.obj_user = value; }
            get { return this.obj_user; }
        }

        /// <summary>
        /// Nothing is initialised here; callers assign db and loggedinuser after construction.
        /// </summary>
        public FormConversion()
        { }


        /// <summary>
        /// Looks up the item_id stored for a view in portal_sys_views and returns it through
        /// formVersionId. Both the incoming view id and the fetched value go through checkinput. If
        /// either returns 30000 the method throws, and the catch logs the error and returns -1.
        /// Otherwise the status is whatever GetSingleValue returned.
        /// </summary>
        public int GetFormVersionid(string viewId, out string formVersionId)
        {
            int int_status = -1;
            formVersionId = string.Empty;
            try
            {
                // The true flag and the limit 30 are passed as they stand; only a return value of
                // 30000 is acted on.
                if (obj_db.serverconfig.checkinput(viewId, true, 30) == 30000)
                {
                    int_status = -1;
                    throw new System.Exception("View ID is Not valid");

                }
                // EscapeSqlValue doubles single quotes, so a view id a'b is written into the
                // literal as a''b.
                string str_query = "select item_id as formVersionId from " + obj_db.datadb + " portal_sys_views "
                    + obj_db.nolock + " where view_id='" + EscapeSqlValue(viewId) + "'";
                int_status = obj_db.GetSingleValue(str_query, 0, ref formVersionId);
                // The fetched id gets the same check, so a value that checkinput rejects ends as
                // -1 even when the query itself succeeded.
                if (obj_db.serverconfig.checkinput(formVersionId, true, 30) == 30000)
                {
                    int_status = -1;
                    throw new System.Exception("formVersionId is Not valid.");


                }
                return int_status;

            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError, objError.StackTrace);
                int_status = -1;
                return int_status;
            }
        }

        /// <summary>
        /// Builds the structure for a blank form. It reads the version's form_model XML, takes the
        /// first instance element and converts it to a Fieldset. The returned status is the one
        /// from GetEmptyModelXml. A non-zero status is only logged, and conversion still runs if
        /// any XML came back. When no XML is found, instance stays null and only formelements
        /// carries the version id.
        /// </summary>
        public int NewFormJson(string formVersionId, out FormStructure formJson)
        {
            int int_status = -1;
            formJson = new FormStructure();
            string modelXml = string.Empty;
            XmlDocument doc = new XmlDocument();
            Fieldset fieldSet = new Fieldset();
            FormElements formElements = new FormElements();
            JsonXmlConversion objJsonXmlCon = new JsonXmlConversion();
            try
            {
                // The converter is given this object's connection and user before any conversion
                // runs.
                objJsonXmlCon.db = this.db;
                objJsonXmlCon.loggedinuser = this.loggedinuser;

                formElements.formversionid = formVersionId;
                int_status = this.GetEmptyModelXml(formVersionId, out modelXml);
                if (int_status != 0)
                {
                    Fendetec.Util.errorlogger.logmessage("NewFormJson : GetEmptyModelXml" + modelXml + " -- " + int_status);


                }
                // Both tests compare against the same empty string. Whitespace-only text therefore
                // still reaches LoadXml, which throws, and the catch logs the exception.
                if (modelXml != string.Empty && modelXml != "")
                {

                    doc.LoadXml(modelXml);
                    // "//instance" selects the first instance element at any depth. If there is
                    // none, null is passed to the converter.
                    XmlNode instanceNode = doc.SelectSingleNode("//instance");
                    objJsonXmlCon.XmltoJsonConversion(instanceNode, formVersionId, "", out fieldSet);

                    formJson.instance = fieldSet;

                }

                // This is assigned after the conversion. An exception while loading or converting
                // the XML therefore leaves formelements null in the returned structure, and the
                // status stays the one from GetEmptyModelXml.
                formJson.formelements = formElements;
            }
            catch (System.Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            return int_status;
        }

        /// <summary>
        /// Same flow as NewFormJson, but for saved data. The model XML comes from form_data_master
        /// for the version and master id pair, and formelements carries both ids. The finally block
        /// disposes the converter on every path, including after an exception.
        /// </summary>
        public int EditFormJson(string formVersionId, string masterId, out FormStructure formJson)
        {
            int int_status = -1;
            formJson = new FormStructure();
            string modelXml = string.Empty;
            XmlDocument doc = new XmlDocument();
            Fieldset fieldSet = new Fieldset();
            FormElements formElements = new FormElements();
            JsonXmlConversion objJsonXmlCon = new JsonXmlConversion();
            try
            {
                objJsonXmlCon.db = this.db;
                objJsonXmlCon.loggedinuser = this.loggedinuser;

                formElements.formversionid = formVersionId;
                formElements.formmasterid = masterId;
                // If the lookup leaves modelXml empty, the conversion is skipped and only
                // formelements is filled.
                int_status = this.GetDataModelXml(formVersionId, masterId, out modelXml);
                if (int_status != 0)
                {
                    Fendetec.Util.errorlogger.logmessage("EditFormJson : GetDataModelXml" + modelXml + "  --  " + int_status);
                }
                if (modelXml != string.Empty && modelXml != "")
                {

                    doc.LoadXml(modelXml);
                    XmlNode instanceNode = doc.SelectSingleNode("//instance");
                    objJsonXmlCon.XmltoJsonConversion(instanceNode, formVersionId, "", out fieldSet);

                    formJson.instance = fieldSet;
                    instanceNode = null;
                }

                formJson.formelements = formElements;
            }
            catch (System.Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                doc = null;
                fieldSet = null;
                formElements = null;
                // The converter is disposed here, after the Fieldset it produced has been stored
                // in formJson.
                objJsonXmlCon.Dispose();
                objJsonXmlCon = null;
            }
            return int_status;
        }


        /// <summary>
        /// Serialises a FormStructure into a string shaped as
        /// &lt;model&gt;&lt;instance&gt;…&lt;/instance&gt;&lt;/model&gt;. JsontoXmlConversion fills
        /// newInst with the instance children. The instance is attached and str_xml is set only
        /// when that call returns 0. A null structure or a null instance gives status 501001 and an
        /// empty str_xml. An exception leaves the status at its last value: -1 if the converter
        /// never returned.
        /// </summary>
        public int FormJsontoXmlConversion(FormStructure formStructure, out string str_xml)
        {
            XmlDocument doc = new XmlDocument();
            str_xml = "";
            int int_status = -1;

            try
            {
                if (formStructure != null)
                {
                    // The new Fieldset is replaced at once by formStructure.instance, so fSet is
                    // null whenever the structure has no instance.
                    Fieldset fSet = new Fieldset();
                    fSet = formStructure.instance;

                    XmlElement newModel = doc.CreateElement("model");
                    doc.AppendChild(newModel);

                    if (fSet != null)
                    {
                        XmlElement newInst = doc.CreateElement("instance");
                        JsonXmlConversion objJsonXmlConversion = new JsonXmlConversion();
                        // newInst and doc are passed by ref so the child nodes are created by the
                        // same XmlDocument. XmlDocument refuses to append nodes created by a
                        // different document.
                        int_status = objJsonXmlConversion.JsontoXmlConversion(fSet, ref newInst, ref doc);

                        if (int_status == 0)
                        {
                            newModel.AppendChild(newInst);
                            // OuterXml covers the whole document. Since no declaration was added,
                            // the string starts directly with the model element.
                            str_xml = doc.OuterXml.ToString();
                        }
                        newInst = null;
                        objJsonXmlConversion.Dispose();
                    }
                    else
                    {
                        int_status = 501001;
                        Fendetec.Util.errorlogger.logmessage("FormJsontoXmlConversion : Error in Json Structure(instancelist)" + int_status);


                    }
                    fSet = null;
                    newModel = null;
                }
                else
                {
                    int_status = 501001;
                    Fendetec.Util.errorlogger.logmessage("FormJsontoXmlConversion : Error in Json Structure(formStructure)" + int_status);
                }
            }
            catch (System.Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
                Fendetec.Util.errorlogger.logmessage("FormJsontoXmlConversion: " + ex);
            }
            finally
            {
                doc = null;
            }
            return int_status;

        }

        /// <summary>
        /// Creates a new form data record from a FormStructure, then writes a collection entry for
        /// each field that has metadata. It first converts the structure to model XML and loads the
        /// version named in formelements. If the version exists, formversion.add stores the XML
        /// inside a transaction and fills objformdata. Success returns 1, not 0, with masterId set.
        /// If the version does not exist, 0 is returned with masterId and str_message empty.
        /// </summary>
        public int Add(FormStructure formStructure, out string masterId, out string str_message)
        {
            Fendetec.Version5.Collection.Collection objColl = new Fendetec.Version5.Collection.Collection();
            int int_status = -1;
            string str_xml = string.Empty;
            masterId = string.Empty;
            str_message = string.Empty;
            string str_collectionid = string.Empty;
            try
            {
                int_status = this.FormJsontoXmlConversion(formStructure, out  str_xml);
                if (int_status == 0)
                {
                    Fendetec.Forms.formversion objformversion = new Fendetec.Forms.formversion();
                    objformversion.db = this.obj_db;
                    objformversion.loggedinuser = this.loggedinuser;
                    objformversion.load(formStructure.formelements.formversionid);
                    if (objformversion.ifexists == true)
                    {
                        Fendetec.Forms.formdata objformdata = new Fendetec.Forms.formdata();
                        objformdata.db = this.obj_db;
                        objformdata.loggedinuser = loggedinuser;
                        // The transaction covers only formversion.add; it is committed before any
                        // collection entry is written.
                        obj_db.begintran();
                        int_status = objformversion.add(str_xml, "0", true, ref objformdata);
                        if (int_status == 0)
                        {
                            // Because the commit comes first, an exception in the field loop
                            // leaves the form record saved and masterId set. The catch then
                            // returns the status of the last call made.
                            db.committran();
                            masterId = objformdata.id;
                            if (formStructure.instance != null)
                            {
                                objColl.db = obj_db;
                                objColl.loggedinuser = loggedinuser;
                                // Each field is checked with IsValidForSecurity. Fields with no
                                // metadata_collections row for this version are skipped.
                                foreach (Fendetec.Version5.XmlJson.Field field in formStructure.instance.fields)
                                {
                                    string fieldValue = string.Empty;
                                    string elementName = field.element;
                                    if (this.IsValidForSecurity(formStructure.formelements.formversionid, elementName))
                                    {
                                        fieldValue = field.value;
                                        string str_attributeid = string.Empty;

                                        // The element name is passed through encodexml and then
                                        // quote-doubled before it is matched against
                                        // attributename.
                                        string str_query = "select attribute_id from " + obj_db.datadb + "portal_collection_attribute_master "
                                                     + obj_db.nolock + " where attributename='" + EscapeSqlValue(Fendetec.Util.glbfunctions.encodexml(elementName)) + "'";
                                        int_status = obj_db.GetSingleValue(str_query, 0, ref str_attributeid);
                                        // A field with no matching attribute throws. The remaining
                                        // fields get no collection entry.
                                        if (str_attributeid == "" || str_attributeid == null)
                                        {
                                            throw new Exception("Error in creating default collection for attribute. No attribute exist for this data");
                                        }
                                        fieldValue = Fendetec.Util.glbfunctions.encodexml(fieldValue);
                                        // The field value is XML-encoded the same way before
                                        // AddCollection stores it. Only a -1 return counts as
                                        // failure; other non-zero statuses move on to the next
                                        // field.
                                        int_status = objColl.AddCollection(fieldValue, "4", str_attributeid, "", "",
                                            "1", "", out str_collectionid);
                                        if (int_status == -1)
                                        {
                                            throw new Exception("Error in creating default collection for attribute");
                                        }
                                    }

                                }
                            }
                            // This overwrites the statuses from the loop, so any completed run
                            // reports 1, which reportstatus then turns into a message.
                            int_status = 1;
                        }
                        else
                        {
                            db.rollbacktran();
                        }
                        // reportstatus runs for both outcomes, so a failed add also fills
                        // str_message or logs the database error fields.
                        str_message = this.reportstatus(int_status);
                        objformdata.Dispose();
                        objformdata = null;
                    }
                    objformversion.Dispose();
                    objformversion = null;
                }
            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError, objError.StackTrace);
            }
            return int_status;
        }

        /// <summary>
        /// Turns a status into user-facing text. For -1 it logs the four error fields of the
        /// database wrapper and returns an empty string. Any other value, success codes included,
        /// is looked up in errorconstants for the user's culture, then logged and returned.
        /// </summary>
        private string reportstatus(int int_status)
        {
            string str_message = string.Empty;

            if (int_status == -1)
            {
                Fendetec.Util.errorlogger.logmessage("Error message : " + this.obj_db.error.errormessage + "<br/>");
                Fendetec.Util.errorlogger.logmessage("Source : " + this.obj_db.error.source + "<br/>");
                Fendetec.Util.errorlogger.logmessage("Functionname : " + this.obj_db.error.functionname + "<br/>");
                Fendetec.Util.errorlogger.logmessage("Description : " + this.obj_db.error.description + "<br/>");
            }
            else
            {
                Fendetec.Global.errorconstants obj_error = new Fendetec.Global.errorconstants();
                obj_error.loadlanguage(this.loggedinuser.userculture, this.obj_db.serverconfig.installdir);
                str_message = obj_error.getstatustext(int_status).ToString();
                Fendetec.Util.errorlogger.logmessage(obj_error.getstatustext(int_status).ToString() + "<br/>");
                obj_error.Dispose();
            }
            return str_message;
        }

        /// <summary>
        /// Saves edited form data. It converts the structure to XML, loads the version and the
        /// record named by formmasterid, then checks out, updates and checks in the record within
        /// one transaction. A record that is checked out or improper and was locked by another user
        /// is left alone, and its datastatus is returned. Success returns datastates.checkedin as
        /// an integer. A failing step rolls back and returns that step's status.
        /// </summary>
        public int Edit(FormStructure formStructure, out string str_message)
        {
            int int_status = -1;
            string str_xml = string.Empty;
            str_message = string.Empty;
            try
            {
                // This is read before the conversion, so a null formStructure throws here and the
                // catch returns -1.
                FormElements formElements = formStructure.formelements;
                int_status = this.FormJsontoXmlConversion(formStructure, out  str_xml);
                if (int_status == 0)
                {
                    Fendetec.Forms.formversion objformversion = new Fendetec.Forms.formversion();
                    objformversion.db = this.obj_db;
                    objformversion.loggedinuser = this.loggedinuser;
                    objformversion.load(formElements.formversionid);
                    if (objformversion.ifexists == true)
                    {
                        Fendetec.Forms.formdata objformdata = new Fendetec.Forms.formdata();
                        objformdata.db = this.obj_db;
                        objformdata.loggedinuser = this.loggedinuser;
                        objformdata.load(formElements.formmasterid);

                        if (objformdata.ifexists == true)
                        {
                            bool checkoutStatus = false;
                            // Editing is allowed when the record is not locked, or when the
                            // current user holds the lock.
                            if (objformdata.datastatus == (int)datastates.checkedout || objformdata.datastatus == (int)datastates.improper)
                            {
                                if (objformdata.lastcheckedoutby != this.loggedinuser.user_kid)
                                {
                                    int_status = objformdata.datastatus;
                                    checkoutStatus = false;
                                    // This early return skips reportstatus and the Dispose calls
                                    // below, so str_message stays empty.
                                    return int_status;    //  if the document is checked out by another user

                                }
                                else
                                {
                                    checkoutStatus = true;
                                }

                            }
                            else
                            {
                                checkoutStatus = true;
                            }

                            if (checkoutStatus == true)
                            {
                                obj_db.begintran();
                                // checkout is called even when the current user already holds the
                                // lock, before updatedata and checkin.
                                int_status = objformdata.checkout();
                                if (int_status == 0)
                                {
                                    int_status = objformdata.updatedata(str_xml);
                                    if (int_status == 0)
                                    {
                                        int_status = objformdata.checkin();
                                    }
                                }
                                if (int_status == 0)
                                {
                                    obj_db.committran();
                                    // Callers test for datastates.checkedin rather than 0 to
                                    // detect success; UpdateWfFormData maps it back to 0.
                                    int_status = (int)datastates.checkedin;
                                }
                                else
                                {
                                    obj_db.rollbacktran();
                                }

                            }
                        }

                        str_message = this.reportstatus(int_status);
                        objformdata.Dispose();
                        objformdata = null;
                    }
                    objformversion.Dispose();
                    objformversion = null;
                }
                // This reference was taken before the conversion, so clearing it affects only the
                // local, not formStructure.
                formElements = null;
            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError);
            }
            return int_status;
        }

        /// <summary>
        /// Update Formdata using WF completion service.
        /// </summary>
        /// <param name="formInstance"></param>
        /// <param name="packageID"></param>
        /// <returns></returns>
        public int UpdateWfFormData(List<Fieldset> formInstance, string packageID,out string str_message)
        {
            // Workflow entry point. GetDataSetbyPackageId finds the form version and master id
            // linked to a package. A FormStructure is built from the supplied fieldsets and saved
            // with EditWfForm. Only the first result row is used. A missing row, null DataSet or
            // blank id gives 172508 with a fixed message. A checked-in result becomes 0; any other
            // result is returned as is with the same message.
            int int_status = -1;
            DataSet ds = null;
            str_message = string.Empty;
            try
            {
                int_status = this.GetDataSetbyPackageId(packageID, out ds);
                if (int_status == 0)
                {
                    if (ds != null)
                    {
                        // A DataSet with no tables would throw here, and the catch returns the
                        // status from the lookup, which is 0 at this point.
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            FormStructure formStructure = new FormStructure();

                            // Each iteration overwrites instance, so only the last Fieldset is
                            // kept. An empty list leaves instance null, and
                            // FormJsontoXmlConversion then returns 501001.
                            foreach (Fieldset fld in formInstance)
                            {
                                formStructure.instance = fld;
                            }
                            formStructure.formelements = new FormElements();
                            // A DBNull column converts to an empty string, so the second test also
                            // covers nulls from the database.
                            if ((ds.Tables[0].Rows[0]["formVersionId"] != null) && (ds.Tables[0].Rows[0]["formVersionId"].ToString() != string.Empty))
                            {
                                formStructure.formelements.formversionid = ds.Tables[0].Rows[0]["formVersionId"].ToString();
                            }
                            else
                            {
                                int_status = 172508;
                                str_message = "Error in updating the form data";
                                Fendetec.Util.errorlogger.logmessage("UpdateWfFormData :: No form version Id");
                            }
                            if ((ds.Tables[0].Rows[0]["masterID"] != null) && (ds.Tables[0].Rows[0]["masterID"].ToString() != string.Empty))
                            {
                                formStructure.formelements.formmasterid = ds.Tables[0].Rows[0]["masterID"].ToString();
                            }
                            else
                            {
                                int_status = 172508;
                                str_message = "Error in updating the form data";
                                Fendetec.Util.errorlogger.logmessage("UpdateWfFormData :: No master id");
                            }
                            // Both id checks run before this test, so either missing id stops the
                            // save.
                            if (int_status == 0)
                            {
                                int_status = this.EditWfForm(formStructure, out str_message);
                                // Only datastates.checkedin counts as success. A conversion status
                                // such as 501001 is passed back with the generic message.
                                if (int_status == (int)datastates.checkedin)
                                {
                                    int_status = 0;
                                }
                                else
                                {
                                    str_message = "Error in updating the form data";
                                    Fendetec.Util.errorlogger.logmessage("UpdateWfFormData :: Error in editing the form data");
                                }
                            }
                        }
                        else
                        {
                            int_status = 172508;
                            str_message = "Error in updating the form data";
                            Fendetec.Util.errorlogger.logmessage("UpdateWfFormData :: No form details");
                        }
                    }
                    else
                    {
                        int_status = 172508;
                        str_message = "Error in updating the form data";
                        Fendetec.Util.errorlogger.logmessage("UpdateWfFormData :: Null form details");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, "UpdateWfFormData : " + ex.Message);
            }
            return int_status;
        }

        /// <summary>
        /// Get empty/new Form xml
        /// </summary>
        /// <param name="formVersionId"></param>
        /// <param name="instanceXml"></param>
        /// <returns></returns>
        private int GetEmptyModelXml(string formVersionId, out string instanceXml)
        {
            // Reads form_model, the template XML of one version, into instanceXml. It returns
            // GetSingleValue's status, or -1 after logging if an exception is thrown.
            int int_status = -1;
            instanceXml = string.Empty;
            try
            {
                //get new form xml from form_version table
                string str_query = "select form_model as modelXml from " + obj_db.datadb + " form_version "
                    + obj_db.nolock + " where version_id='" + EscapeSqlValue(formVersionId) + "'";
                int_status = obj_db.GetSingleValue(str_query, 0, ref instanceXml);
                return int_status;
            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError);
                return int_status;
            }

        }

        /// <summary>
        /// Same pattern against form_data_master, matching both version id and master id; quotes in
        /// either id are doubled.
        /// </summary>
        private int GetDataModelXml(string formVersionId, string masterId, out string instanceXml)
        {
            int int_status = -1;
            instanceXml = string.Empty;
            try
            {
                //get form xml from form_data_master table
                string str_query = "select model_xml as modelXml from " + obj_db.datadb + " form_data_master "
                    + obj_db.nolock + " where form_version_id='" + EscapeSqlValue(formVersionId) + "' and master_id='" + EscapeSqlValue(masterId) + "'";
                int_status = obj_db.GetSingleValue(str_query, 0, ref instanceXml);
                return int_status;
            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError);
                return int_status;
            }

        }
        /// <summary>
        /// Returns true only when metadata_collections has at least one row for this version and
        /// field name. A blank or non-numeric result, or any exception, yields false. The status of
        /// GetSingleValue is not checked.
        /// </summary>
        private bool IsValidForSecurity(string formVersionId, string elementName)
        {
            bool isValidForSecurity = false;
            string str_query = string.Empty;
            int count = 0;
            string str_Output = string.Empty;
            try
            {
                str_query = "select count(fieldname) from " + obj_db.datadb + "metadata_collections "
                     + obj_db.nolock + " where formversionid='" + EscapeSqlValue(formVersionId) + "' and fieldname='" + EscapeSqlValue(elementName) + "'";
                obj_db.GetSingleValue(str_query, 0, ref str_Output);

                if (!string.IsNullOrWhiteSpace(str_Output))
                {
                    // TryParse leaves count at 0 for text that is not an integer, e.g. "abc" gives
                    // 0 and therefore false.
                    int.TryParse(str_Output, out count);
                    if (count > 0)
                    {
                        isValidForSecurity = true;
                    }
                }
            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError);

            }
            return isValidForSecurity;
        }

        /// <summary>
        /// Maps a rights code to one resolvesecurity check: 1 create, 2 read, 3 write, 5 delete.
        /// Create ignores str_masterid. Any other code, 4 included, runs no check and returns
        /// false. Exceptions from the checks are not caught here and reach the caller's handler.
        /// </summary>
        private bool form_datasecurity(string str_formversionid, int int_type, string str_masterid)
        {
            bool bool_returnvalue = false;
            Fendetec.Forms.resolvesecurity objresolve = new resolvesecurity();
            objresolve.db = this.obj_db;
            objresolve.loggedinuser = this.loggedinuser;
            objresolve.formversionid = str_formversionid;

            if (int_type == 1)
            {
                objresolve.check_create(ref bool_returnvalue);
            }
            else if (int_type == 2)
            {
                objresolve.check_read(str_masterid, ref bool_returnvalue);
            }
            else if (int_type == 3)
            {
                objresolve.check_write(str_masterid, ref bool_returnvalue);
            }
            else if (int_type == 5)
            {
                objresolve.check_delete(str_masterid, ref bool_returnvalue);
            }

            objresolve.Dispose();
            objresolve = null;
            return bool_returnvalue;
        }

        /// <summary>
        /// Delete the Form.
        /// </summary>
        /// <param name="formVersionId"></param>
        /// <param name="masterId"></param>
        /// <returns></returns>
        public int DeleteFormJSON(string formVersionId, string masterId)
        {
            Fendetec.Forms.formdata objFormdata = new formdata();
            int int_status = -1;
            try
            {
                // Either id failing checkinput throws, and the catch logs it and returns -1.
                if ((obj_db.serverconfig.checkinput(formVersionId, true, 30) == 30000) ||
                    (obj_db.serverconfig.checkinput(masterId, true, 30) == 30000))
                {
                    int_status = -1;
                    throw new System.Exception("Version Id or master Id is empty in DeleteFormJSON");
                }

                objFormdata.db = obj_db;
                objFormdata.loggedinuser = obj_user;
                // The record is loaded by master id alone. The rights check uses the version id
                // stored on the loaded record, so the formVersionId argument is only validated,
                // never compared.
                objFormdata.load(masterId);
                
                if (objFormdata.ifexists == true)
                {
                    if (this.form_datasecurity(objFormdata.formversionid, (int)formdata_rights.delete,
                        masterId))
                    {
                        // trash()'s status is returned unchanged.
                        int_status = objFormdata.trash();    //delete the current document  

                    }
                    else
                    {
                        // A denied delete returns -1 without writing a log entry.
                        int_status = -1;
                        return int_status;
                    }
                }
                else
                {
                    errorlogger.logmessage("FormData Not Exists");
                    int_status = -1;
                    return int_status;
                }
                return int_status;
            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError, objError.StackTrace);
                return int_status;
            }
        }

        /// <summary>
        /// Get Form List.
        /// </summary>
        /// <returns></returns>
        public List<Forms> GetFormList()
        {
            // Returns one Forms entry per row from get_formlist, which is called with an empty
            // first argument. Columns are read by position: 7 for the name, 1 for the form id, 8
            // for the version id. After an exception the entries added so far are returned, so the
            // result is never null.
            List<Forms> lstForms = new List<Forms>();
            Fendetec.Forms.karomiforms objformlist = new Fendetec.Forms.karomiforms();
            DataSet ds = null;

            try
            {
                objformlist.db = this.obj_db;
                objformlist.loggedinuser = this.loggedinuser;
                objformlist.get_formlist("", ref ds);

                if (ds != null)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            Forms objForm = new Forms();

                            // Convert.ToString turns a DBNull cell into an empty string instead of
                            // throwing.
                            objForm.displayName = Convert.ToString(row[7]);
                            objForm.formId = Convert.ToString(row[1]);
                            objForm.formVersionId = Convert.ToString(row[8]);
                            

                            lstForms.Add(objForm);
                        }
                    }
                }

                return lstForms;
            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError, objError.StackTrace);
                return lstForms;
            }
        }

        /// <summary>
        /// Get Application Object List by Module Version Id
        /// </summary>
        /// <param name="obj_appversion"></param>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        public List<ApplicationObjects> GetApplicationObjectList(ref Fendetec.Application.version obj_appversion, int moduleId)
        {
            // Lists the objects of one module in the given application version. getobjectbymodule
            // receives moduleId as text, and columns 0, 1 and 3 become object id, version id and
            // name. The db and user of the passed version are overwritten with this object's own
            // before the call. A non-zero status, a null DataSet or an empty table gives an empty
            // list.
            List<ApplicationObjects> lstApplicationObjects = new List<ApplicationObjects>();
            Fendetec.Forms.karomiforms objformlist = new Fendetec.Forms.karomiforms();
            DataSet ds = null;
            Fendetec.Version5.Application.applicationsetting objappsetting = new Fendetec.Version5.Application.applicationsetting();

            try
            {
                objappsetting.db = this.db;
                objappsetting.loggedinuser = this.loggedinuser;

                obj_appversion.db = this.db;
                obj_appversion.loggedinuser = this.loggedinuser;

                int int_status = obj_appversion.getobjectbymodule(moduleId.ToString(), ref ds);
                if (int_status == 0)
                {
                    if (ds != null)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow row in ds.Tables[0].Rows)
                            {
                                ApplicationObjects objApplicationObjects = new ApplicationObjects();
                                objApplicationObjects.displayName = Convert.ToString(row[3]);
                                objApplicationObjects.objectId = Convert.ToString(row[0]);
                                objApplicationObjects.VersionId = Convert.ToString(row[1]);

                                lstApplicationObjects.Add(objApplicationObjects);
                            }
                        }
                    }
                }

                return lstApplicationObjects;
            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError, objError.StackTrace);
                return lstApplicationObjects;
            }
        }

        /// <summary>
        /// Get List of Application Objects by applicationId and module
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        public List<ApplicationObjects> GetApplicationObject(string applicationId, int moduleId)
        {
            // This starts as null, so a failed application load returns null. A loaded but missing
            // application, a blank or unloadable version, or any module other than 17, 9 or 25
            // returns an empty list.
            List<ApplicationObjects> lstApplicationObject = null;
            Fendetec.Application.application objApp = new Fendetec.Application.application();
            Fendetec.Application.version objappversion = new Fendetec.Application.version();
            string versionId = String.Empty;

            try
            {
                objApp.db = this.db;
                objApp.loggedinuser = this.loggedinuser;

                objappversion.db = this.db;
                objappversion.loggedinuser = this.loggedinuser;

                if (objApp.load(applicationId) == 0)
                {
                    lstApplicationObject = new List<ApplicationObjects>();
                    if (objApp.ifexists)
                    {
                        versionId = objApp.versionid;
                        if ((!string.IsNullOrWhiteSpace(versionId)) && (objappversion.load(versionId) == 0))
                        {
                            if (objappversion.ifexists)
                            {
                                // All three module branches make the same call; moduleId only
                                // decides whether the call is made.
                                if (moduleId == 17)//For Forms
                                {
                                    lstApplicationObject = this.GetApplicationObjectList(ref objappversion, moduleId);
                                }
                                if (moduleId == 9)//For Workflow
                                {
                                    lstApplicationObject = this.GetApplicationObjectList(ref objappversion, moduleId);
                                }
                                if (moduleId == 25)//For Views
                                {
                                    lstApplicationObject = this.GetApplicationObjectList(ref objappversion, moduleId);
                                }
                            }
                        }
                    }
                }

                return lstApplicationObject;
            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError, objError.StackTrace);
                return lstApplicationObject;
            }
            finally
            {
                // The value a return statement already chose is not affected by clearing the local
                // here, so the caller still receives the list.
                lstApplicationObject = null;
                objApp.Dispose();
                objApp = null;

            }
        }

        /// <summary>
        /// Get Form Details from package_id
        /// </summary>
        /// <param name="packageId"></param>
        /// <param name="formDetails"></param>
        /// <returns></returns>
        private int GetDataSetbyPackageId(string packageId, out DataSet formDetails)
        {
            // Joins wf_instance to wf_formdatalink on the package id, then to form_data_master on
            // the master id. It returns the columns definitionId, formVersionId, packageId,
            // masterID and modelXml. UpdateWfFormData reads formVersionId and masterID by these
            // aliases, so renaming them breaks that method. After an exception formDetails may
            // stay null.
            formDetails = null;
            int int_status = -1;

            try
            {

                string str_query = "select wf_instance.process_id as definitionId,wf_formdatalink.form_version_id as formVersionId,wf_instance.package_id as packageId,"
                                 + "form_data_master.master_id as masterID,form_data_master.model_xml as modelXml "
                                 + "from " + obj_db.datadb + " wf_instance " + obj_db.nolock + " join " + obj_db.datadb + " wf_formdatalink" + obj_db.nolock
                                 + " on wf_instance.package_id =wf_formdatalink.item_id "
                                 + "join " + obj_db.datadb + " form_data_master" + obj_db.nolock + " on wf_formdatalink.master_id=form_data_master.master_id "
                                 + "where wf_instance.package_id='" + EscapeSqlValue(packageId) + "'";
                int_status = obj_db.GetDataSet(str_query, out formDetails);
            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError);
                Fendetec.Util.errorlogger.logmessage("GetDataSetbyPackageId: " + int_status);
            }
            return int_status;
        }

        /// <summary>
        /// Edit form data from workflow
        /// </summary>
        /// <param name="formStructure"></param>
        /// <param name="str_message"></param>
        /// <returns></returns>
        private int EditWfForm(FormStructure formStructure, out string str_message)
        {
            // Workflow variant of Edit. It does not compare lastcheckedoutby: a record locked by
            // any user is updated without a new checkout, while an unlocked record is checked out
            // first. updatedata receives true as a second argument. Unlike Edit, the load statuses
            // of the version and the record are checked. Success returns datastates.checkedin,
            // which UpdateWfFormData turns into 0.
            int int_status = -1;
            string str_xml = string.Empty;
            str_message = string.Empty;
            try
            {
                FormElements formElements = formStructure.formelements;
                int_status = this.FormJsontoXmlConversion(formStructure, out  str_xml);
                if (int_status == 0)
                {
                    Fendetec.Forms.formversion objformversion = new Fendetec.Forms.formversion();
                    objformversion.db = this.obj_db;
                    objformversion.loggedinuser = this.loggedinuser;
                    int_status = objformversion.load(formElements.formversionid);
                    if (int_status == 0 && (objformversion.ifexists == true))
                    {
                        Fendetec.Forms.formdata objformdata = new Fendetec.Forms.formdata();
                        objformdata.db = this.obj_db;
                        objformdata.loggedinuser = this.loggedinuser;
                        int_status = objformdata.load(formElements.formmasterid);

                        if (int_status == 0 && (objformdata.ifexists == true))
                        {
                            bool checkoutStatus = false;
                            if (objformdata.datastatus == (int)datastates.checkedout || objformdata.datastatus == (int)datastates.improper)
                            {
                                checkoutStatus = true;
                            }
                            else
                            {
                                checkoutStatus = false;
                            }

                            if (checkoutStatus == true)
                            {
                                obj_db.begintran();
                                // int_status is always 0 here, because the record load had to
                                // return 0 to reach this branch.
                                if (int_status == 0)
                                {
                                    int_status = objformdata.updatedata(str_xml, true);
                                    if (int_status == 0)
                                    {
                                        int_status = objformdata.checkin();
                                    }
                                }
                                if (int_status == 0)
                                {
                                    obj_db.committran();
                                    int_status = (int)datastates.checkedin;
                                }
                                else
                                {
                                    obj_db.rollbacktran();
                                }

                            }
                            else if (checkoutStatus == false)
                            {
                                // Unlocked records take the same path as Edit: checkout,
                                // updatedata, checkin, all in one transaction.
                                obj_db.begintran();
                                int_status = objformdata.checkout();
                                if (int_status == 0)
                                {
                                    int_status = objformdata.updatedata(str_xml, true);
                                    if (int_status == 0)
                                    {
                                        int_status = objformdata.checkin();
                                    }
                                }
                                if (int_status == 0)
                                {
                                    obj_db.committran();
                                    int_status = (int)datastates.checkedin;
                                }
                                else
                                {
                                    obj_db.rollbacktran();
                                }
                            }
                        }

                        // This also runs when the record failed to load. A load status of -1
                        // therefore writes the database error fields to the log.
                        str_message = this.reportstatus(int_status);
                        objformdata.Dispose();
                        objformdata = null;
                    }
                    objformversion.Dispose();
                    objformversion = null;
                }
                formElements = null;
            }
            catch (System.Exception objError)
            {
                Fendetec.Util.errorlogger.logerror(objError);
            }
            return int_status;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Null is returned unchanged, and string concatenation in the queries then inserts it
            // as empty text.
            if (value == null)
            {
                return value;
            }
            return value.Replace("'", "''");
        }

        #region IDisposable Members
        /// <summary>
        /// Set only by Dispose(true), so repeated Dispose calls do nothing; the finalizer path
        /// never sets it.
        /// </summary>
        private bool IsDisposed;

        /// <summary>
        /// Releases the references to the database wrapper and the user without calling Dispose on
        /// either. Called with false, from the finalizer, it changes nothing.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    // clean up all managed objects
                    obj_user = null;
                    obj_db = null;
                    IsDisposed = true;
                }
            }
        }
        /// <summary>
        /// After this, db and loggedinuser are null, so later calls on this object no longer have a
        /// connection or a user.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);  // take this object off the finalization queue and prevent finalization code for this object from executing a second time
        }


        /// <summary>
        /// The finalizer calls Dispose(false), which releases nothing.
        /// </summary>
        ~FormConversion()
        {
            Dispose(false);                 // Do not reclaim the managed objects
        }
        #endregion IDisposable Members
    }

    //Form class
    public class FormStructure
    {
        //FormElements class. Consist of the reference Ids used in the form.
        public FormElements formelements;
        //instance. This contains form structure.
        public Fieldset instance;
    }

    /// <summary>
    /// FormElements class. Consist of the reference Ids used in the form.
    /// </summary>
    public class FormElements
    {
        /// <summary>
        /// Item Id for form version.
        /// </summary>
        public string formversionid;
        /// <summary>
        /// Master Id for Form Data.
        /// </summary>
        public string formmasterid;
        /// <summary>
        /// View id.(Optional)
        /// </summary>
        public string formviewid;
    }

    /// <summary>
    /// Form Class to fetch form list
    /// </summary>
    public class Forms
    {
        /// <summary>
        /// Form Id.
        /// </summary>
        public string formId { get; set; }

        /// <summary>
        /// Form Version Id.
        /// </summary>
        public string formVersionId { get; set; }

        /// <summary>
        /// Form Name.
        /// </summary>
        public string displayName { get; set; }
    }

    /// <summary>
    /// One row returned by GetApplicationObjectList: objectId comes from column 0, VersionId from
    /// column 1 and displayName from column 3 of the module object query.
    /// </summary>
    public class ApplicationObjects
    {
        public string objectId { get; set; }

        public string VersionId { get; set; }

        public string displayName { get; set; }
    }
}
