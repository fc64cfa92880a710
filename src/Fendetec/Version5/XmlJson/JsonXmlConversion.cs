/*
 * Converts form data between an XML instance and a Fieldset object model made of root attributes,
 * single fields and repeated tables of rows, and also serializes arbitrary objects to and from
 * JSON with JavaScriptSerializer. The XML-to-object path loads a bind document for the version,
 * asks form_parameter whether each child is a repeat table and what its element type is, and
 * attaches matching bind attributes. The object-to-XML path builds elements from a caller-supplied
 * XmlDocument and appends them under a caller-supplied instance element. db, and for file and
 * auto-suggest lookups loggedinuser, must be set before the database-backed methods run. Most
 * methods catch exceptions, log them, and return a status code or a partly filled result.
 */
using Fendetec.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Fendetec.Version5.DMS.Assets;
using Fendetec.Artwork;
using Fendetec.DMS.SqlStorage;
using System.Data;
using Fendetec.Version5.User;
namespace Fendetec.Version5.XmlJson
{
    /// <summary>
    /// Holds the database and user context for one conversion and the assetXmlType switch. Dispose
    /// only drops these references.
    /// </summary>
    public class JsonXmlConversion :IDisposable 
    {
        /// <summary>
        /// Backing field for db. It is read directly by every query in this class, so it must be
        /// assigned before XmltoJsonConversion, IsRepeatField or GetFileDetails is called.
        /// </summary>
        Fendetec.Util.karomidb obj_db;
        /// <summary>
        /// Backing field for loggedinuser. It is copied onto the storage, auto-suggest and user
        /// helper objects before they are used.
        /// </summary>
        Fendetec.Security.user obj_user;
        private bool IsDisposed;
        /// <summary>
        /// Public field that holds the same flag as assetXmlType. Writing either one changes the
        /// behaviour of GetBindXML, CheckBindAttribute and the version id used in
        /// XmltoJsonConversion.
        /// </summary>
        public bool assetType;
        public JsonXmlConversion()
        {
        }

        public Fendetec.Util.karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }
        public Fendetec.Security.user loggedinuser
        {
            get { return obj_user; }
            set { obj_user = value; }
        }
        /// <summary>
        /// When true, the bind document comes from asset_version, element lookups use the data
        /// version id, and bind attributes are kept except nodeset. When false, it comes from
        /// form_version and classification, maxlength and type are also dropped.
        /// </summary>
        public bool assetXmlType
        {
            get
            {
                return assetType;
            }
            set
            {
                assetType = value;
            }
        }
        /// <summary>
        /// JsontoXmlConversion
        /// </summary>
        /// <param name="fieldset"></param>
        /// <returns></returns>
        public int JsontoXmlConversion(Fieldset formFieldset,ref XmlElement instance, ref XmlDocument xmlDoc)
        {
            int status = -1;
            try
            {
                if (formFieldset != null)
                {
                    List<Attributes> instanceAttributes = new List<Attributes>();
                    instanceAttributes = formFieldset.attributes;
                    if (instanceAttributes != null)
                    {
                        foreach (Attributes instanceAttribute in instanceAttributes)
                        {
                            if (instanceAttribute != null)
                            {
                                // XmltoJsonConversion adds a formversionid attribute that did not
                                // come from the XML. Skipping it here, together with
                                // dataversionid, keeps that attribute from being written back onto
                                // the instance element on a round trip.
                                if (instanceAttribute.attribute != "formversionid" && instanceAttribute.attribute != "dataversionid")
                                {
                                    status = SetAttribute(instanceAttribute, ref instance);
                                    if (status != 0)
                                    {
                                        errorlogger.logmessage("JsontoXmlConversion: SetAttribute instance element");
                                    }
                                }
                            }
                        }
                    }
                    List<Field> fields = new List<Field>();
                    fields = formFieldset.fields;
                    if (fields != null)
                    {
                        foreach (Field field in fields)
                        {
                            // Fields with no element name are skipped, because CreateElement
                            // cannot create an unnamed element.
                            if (field.element != null)
                            {
                                status = CreateSingleXmlElement(field, ref instance, ref xmlDoc);
                                if (status != 0)
                                {
                                    errorlogger.logmessage("JsontoXmlConversion: CreateSingleXmlElement" + field.element);
                                }
                            }
                        }
                    }
                    List<RepeatedField> repeatFields = new List<RepeatedField>();
                    repeatFields = formFieldset.repeatfields;
                    if (repeatFields != null)
                    {
                        foreach (RepeatedField repeatField in repeatFields)
                        {
                            if (repeatField != null)
                            {
                                // Each repeat table is built completely and then appended after
                                // all single fields. A table therefore always follows the plain
                                // fields in the output, even if it came first in the source XML.
                                status = CreateRepeatFieldXmlElement(repeatField, ref instance, ref xmlDoc);
                                if (status != 0)
                                {
                                    errorlogger.logmessage("JsontoXmlConversion: CreateRepeatFieldXmlElement" + repeatField.tablename);
                                }
                            }
                        }
                    }
                    // Forced to 0 here, so a fieldset where, say, one of two attributes failed
                    // still returns 0. The failure is visible only in the log.
                    status = 0;

                    //DISPOSE
                    instanceAttributes = null;
                    fields = null;
                    repeatFields = null;
                }
                else
                {
                    // A null fieldset is the only case that returns 501001 from this method, and
                    // nothing is added to instance.
                    status = 501001;
                    errorlogger.logmessage("JsontoXmlConversion : Error in Json Structure(instance)" + status);
                }
            }
            catch (Exception ex)
            {
                // The catch leaves status as it stood when the exception happened. That is -1 if
                // it came before any item, otherwise the last per-item result.
                errorlogger.logerror(ex);
                errorlogger.logmessage("JsontoXmlConversion: " + ex);
            }
            return status;
        }

        /// <summary>
        /// XmltoJsonConversion
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public int XmltoJsonConversion(XmlNode instance,string formVersionId,string dataVersionId,out Fieldset fieldSet)
        {
            int status = 0;
            // Assigned before anything can fail, so the caller always receives a non-null Fieldset
            // through the out parameter.
            fieldSet = new Fieldset();
            XmlDocument bindxmlDoc = new XmlDocument();
            try
            {
                // The bind document is fetched with formVersionId as passed in, before the
                // asset-mode swap below. In asset mode this is the id looked up in asset_version.
                status = GetBindXML(formVersionId, out bindxmlDoc);
                List<Field> fieldCollection = new List<Field>();
                List<RepeatedField> repeatFieldCollection = new List<RepeatedField>();
                List<Attributes> instanceAttributes = new List<Attributes>();
                AssetType AssetTypeTabs = new AssetType();

                if (instance != null)
                {
                    // Attribute values come back passed through glbfunctions.encodexml by
                    // CheckAttribute. SetAttribute decodes them again when the fieldset is turned
                    // back into XML.
                    instanceAttributes = CheckAttribute(instance);
                    Attributes formversionidattr = new Attributes();
                    if (assetXmlType)
                    {
                    // In asset mode, every later step uses the data version id: the formversionid
                    // attribute, the repeat checks, the element type lookups and the auto-suggest
                    // query.
                    formVersionId = dataVersionId;
                    }
                    // A null or empty id adds no formversionid attribute, so the fieldset then
                    // carries only the XML's own root attributes.
                    if (formVersionId != null && formVersionId != string.Empty)
                    {
                        formversionidattr.attribute = "formversionid";
                        formversionidattr.value = formVersionId;
                        instanceAttributes.Add(formversionidattr);
                    }
                    else
                    {
                        formversionidattr = null;
                    }
                    fieldSet.attributes = instanceAttributes;

                    // ChildNodes holds every child node type, not only elements, so any text or
                    // comment node under instance is also looked up and converted by its Name.
                    XmlNodeList instanceChildren = instance.ChildNodes;

                    if (instanceChildren != null)
                    {
                        foreach (XmlNode instanceChild in instanceChildren)
                        {
                            if (instanceChild != null)
                            {
                                XmlNodeList instanceChildNodeList = instanceChild.ChildNodes;
                                #region Check for Repeat Field

                                // Whether a child is a repeat table is decided by the database
                                // flag for this element and version, not by the shape of the XML.
                                // This uses formVersionId, which is the data version id in
                                // asset mode.
                                if (IsRepeatField(instanceChild.Name, formVersionId))
                                {
                                    RepeatedField repeatedField = new RepeatedField();
                                    // The table's own name is used both as the table name and as
                                    // the bind nodeset key. Column bindings are looked up as
                                    // "table/column".
                                    repeatedField = RepeatedValueXmltoJson(instanceChild,ref bindxmlDoc,ref formVersionId);
                                    if (repeatedField != null)
                                    {
                                        repeatFieldCollection.Add(repeatedField);
                                    }
                                    repeatedField = null;
                                }
                                #endregion
                                #region Not a Repeat Field
                                else
                                {
                                    Field charField = new Field();
                                    // The child's own name is passed as the bind key, so only a
                                    // bind whose nodeset equals exactly this name is attached.
                                    charField = OneValueXmltoJson(instanceChild, instanceChild.Name,ref bindxmlDoc, ref formVersionId);
                                    if (charField != null)
                                    {
                                        // The helper gets the current db and user before each use,
                                        // because GetAutoSuggest runs against them.
                                        AssetTypeTabs.db = obj_db;
                                        AssetTypeTabs.loggedinuser = obj_user;
                                        // Only fields whose element_type is TEXT, in any letter
                                        // case, get an auto-complete list. The list is fetched per
                                        // field with the current version id.
                                        if (charField.elementType.ToUpper() == "TEXT")
                                        {
                                            charField.autoCompleteList = AssetTypeTabs.GetAutoSuggest(instanceChild.Name, formVersionId, false, "");
                                        }
                                        fieldCollection.Add(charField);
                                    }
                                    charField = null;
                                }
                                #endregion
                            }
                            else
                            {
                                // The loop carries on after this. The remaining children are still
                                // converted, and 172504 is returned at the end unless a later step
                                // overwrites it.
                                status = 172504;
                                errorlogger.logmessage("XmltoJsonConversion: Error in getting xml node" + status);
                            }

                        }
                    }
                    else
                    {
                        status = 172504;
                        errorlogger.logmessage("XmltoJsonConversion: Error in getting xml node" + status);
                    }
                    // Assigned even when there were no children, so fields and repeatfields are
                    // empty lists rather than null.
                    fieldSet.fields = fieldCollection;
                    fieldSet.repeatfields = repeatFieldCollection;

                    //dispose
                    fieldCollection = null;
                    repeatFieldCollection = null;
                    instanceAttributes = null;
                    instanceChildren = null;
                }
            }
            catch (Exception exObj) { errorlogger.logerror(exObj); }
            return status;
        }

        /// <summary>
        /// ObjecttoJsonConversion
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string ObjecttoJsonConversion(object obj)
        {
            string json = string.Empty;
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer jsSer = new System.Web.Script.Serialization.JavaScriptSerializer();
                json = jsSer.Serialize(obj);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return json;
        }

        /// <summary>
        /// JsontoObjectConversion
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public int JsontoObjectConversion<T>(string json, out T obj)
        {
            obj = default(T);
            int status = -1;
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer jsSer = new System.Web.Script.Serialization.JavaScriptSerializer();
                obj = jsSer.Deserialize<T>(json);
                status = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                status = 501001;
                errorlogger.logmessage("JsontoObjectConversion : Error in Json Structure" + status);
            }

            return status;
        }
        #region Xml to json
        /// <summary>
        /// ONE VALUE XML TO JSON MINIMAL CONVERSION
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Field OneValueXmltoJson(XmlNode node, string nodeName, ref XmlDocument bindxml, ref string formVersionId)
        {
            List<Attributes> attributes = new List<Attributes>();
            Field field = new Field();
            string type = string.Empty;
            try
            {
                field.element = node.Name;
                string encodedData = node.InnerText;
                // Decoded with glbfunctions.decodexml here and encoded again with encodexml in
                // CreateSingleXmlElement, so the two directions mirror each other.
                field.value = glbfunctions.decodexml(encodedData);

                attributes = CheckAttribute(node);
                field.attributes = attributes;
                // IsDataSetElement returns true whenever its query step did not throw, so a
                // binding is normally attached. type is filled even when the result is false.
                if (IsDataSetElement(node, out type, ref formVersionId))
                {
                    Binding binding = new Binding();
                    binding = XMLBindings(nodeName, ref bindxml);
                    field.elementBinding = binding;
                }
                field.elementType = type;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally { attributes = null; }
            return field;
        }

        /// <summary>
        /// Looks up element_type for this element name and version and returns it through
        /// elementType. Both branches of the assetXmlType check set true, so the result is true
        /// unless an exception occurs first. Single quotes are doubled before the values are
        /// embedded in the SQL text.
        /// </summary>
        private bool IsDataSetElement(XmlNode node, out string elementType, ref string formVersionId)
        {
            bool IsDataset = false;
            string query = string.Empty;
            elementType = string.Empty;

            try
            {
                query = "select element_type from form_parameter where form_version_id='" + formVersionId.Replace("'", "''") + "' and element_id='" + node.Name.Replace("'", "''") + "'";
                obj_db.GetSingleValue(query, 0, ref elementType);
                if (assetXmlType)
                {
                    IsDataset = true;
                }
                else { IsDataset = true; }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return IsDataset;

        }

        /// <summary>
        /// Returns true only when the query succeeds and isrepeat parses to exactly 1. For example,
        /// "1" gives true, while "0", "2", "true", an empty value or a failed query all give false.
        /// A null name or id throws inside the try, is logged, and also gives false.
        /// </summary>
        public bool IsRepeatField(string inputParentType, string inputFormVersionId)
        {
            bool isrepeat = false;
            string query = string.Empty;
            string valdata = string.Empty;
            int retval = -1;
            int isRepeatFlag = 0;
            try
            {
                query = @"select isrepeat  from " + obj_db.datadb + "form_parameter " + obj_db.nolock + " where  element_id='" + inputParentType.Replace("'", "''") + "' and form_version_id='" + inputFormVersionId.Replace("'", "''") + "'";
                retval = obj_db.GetSingleValue(query, 0, ref valdata);
                if (retval == 0)
                {
                    if (int.TryParse(valdata, out isRepeatFlag))
                    {
                        if (isRepeatFlag == 1)
                        {
                            isrepeat = true;
                        }
                        else
                        {
                            isrepeat = false;
                        }
                    }
                    else
                    {
                        isrepeat = false;
                    }
                }
                else
                {
                    isrepeat = false;
                }
            }
            catch (Exception ex)
            {
                // retval is still -1 here if the exception happened before GetSingleValue
                // returned.
                errorlogger.logmessage("IsRepeatField Status" + retval);
                errorlogger.logerror(ex);
            }
            return isrepeat;
        }
        /// <summary>
        /// Re-reads bindxml into an XElement on every call and collects the attributes of each
        /// direct child of the root that is named bind (in no namespace) and whose nodeset equals
        /// nodeName exactly. Several matching binds have their attributes concatenated. If there is
        /// no match, the list is empty. If loading throws, the Binding is returned with its list
        /// left unassigned.
        /// </summary>
        private Binding XMLBindings(string nodeName, ref XmlDocument bindxml)
        {
            Binding bindings = new Binding();
            List<Attributes> bindSubCollection = new List<Attributes>();
            try
            {
                XElement root = XElement.Load(new XmlNodeReader(bindxml));
                var result = from el in root.Elements("bind")
                             where (string)el.Attribute("nodeset") == nodeName
                             select el;
                foreach (XElement node in result)
                {
                    List<Attributes> temAttributes = new List<Attributes>();
                    temAttributes = CheckBindAttribute(node);
                    bindSubCollection.AddRange(temAttributes);
                }
                bindings.bindings = bindSubCollection;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return bindings;
        }
        /// <summary>
        /// CHECKS FOR BINDING ATTRIBUTE
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private List<Attributes> CheckBindAttribute(XElement field)
        {
            List<Attributes> attributeCollection = new List<Attributes>();
            try
            {
                if (field != null)
                {
                    foreach (XAttribute attr in field.Attributes())
                    {
                        if (attr != null)
                        {
                            if (assetXmlType)
                            {
                                if (attr.Name.LocalName != "nodeset")
                                {
                                    Attributes attribute = new Attributes();
                                    attribute.attribute = attr.Name.LocalName;
                                    string rawdata = attr.Value;
                                    attribute.value = rawdata;
                                    attributeCollection.Add(attribute);
                                }
                            }
                            else
                            {
                                if (attr.Name.LocalName != "nodeset" && attr.Name.LocalName != "classification" && attr.Name.LocalName != "maxlength" && attr.Name.LocalName != "type")
                                {
                                    Attributes attribute = new Attributes();
                                    attribute.attribute = attr.Name.LocalName;
                                    string rawdata = attr.Value;
                                    attribute.value = rawdata;
                                    attributeCollection.Add(attribute);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return attributeCollection;
        }

        /// <summary>
        /// REPEATED VALUE XML TO JSON MINIMAL CONVERSION
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private RepeatedField RepeatedValueXmltoJson(XmlNode node, ref XmlDocument bindxml, ref string formVersionId)
        {
            RepeatedField repeatedField = new RepeatedField();
            string bindXmlFileID = "2002";
            string assettype = string.Empty;
            try
            {
                XmlNodeList nodeCollection = node.ChildNodes;
                repeatedField.tablename = node.Name;
                repeatedField.element = node.Name;
                string type = string.Empty;
                if (IsDataSetElement(node, out type, ref formVersionId))
                {
                    Binding binding = new Binding();
                    binding = XMLBindings(node.Name, ref bindxml);
                    repeatedField.elementBinding = binding;
                }
                repeatedField.elementType = type;
                List<Row> rowCollection = new List<Row>();
                if (nodeCollection != null)
                {
                    foreach (XmlNode nodeCol in nodeCollection)
                    {
                        if (nodeCol != null)
                        {
                            Row rowSubCollection = new Row();
                            List<Attributes> rowSubAttributes = new List<Attributes>();
                            rowSubAttributes = CheckAttribute(nodeCol);
                            rowSubCollection.attributes = rowSubAttributes;
                            rowSubAttributes = null;
                            List<Field> singleValues = new List<Field>();
                            XmlNodeList nodeColNodeList = nodeCol.ChildNodes;
                            if (nodeColNodeList != null)
                            {
                                foreach (XmlNode singleValueNode in nodeColNodeList)
                                {
                                    string complex = repeatedField.element + "/" + singleValueNode.Name;
                                    Field oneValue = new Field();
                                    oneValue = OneValueXmltoJson(singleValueNode, complex,ref bindxml,ref formVersionId);
                                    // The inner if has no braces and is the body of this if, so
                                    // the file lookup runs only when the table type is doclook and
                                    // the column name contains "_id". singleValues.Add below runs
                                    // for every column either way.
                                    if (type == "doclook")//IMPLEMENTED FOR DOCLOOK
                                    if (singleValueNode.Name.Contains("_id"))
                                    {
                                        String val = singleValueNode.InnerText;
                                        int refFileID = 0;
                                        string metaData = string.Empty;
                                        Fendetec.Artwork.WfFile design=null;
                                        // The column's text is used as a file id with object type
                                        // "2002" and module "WORKFLOW". Details are attached only
                                        // when GetFileDetails returns 0.
                                        if(val != String.Empty && val != null && GetFileDetails(val, bindXmlFileID, "WORKFLOW", out design, out metaData)==0 && design!=null)
                                        {
                                            // Re-parses the row's XML and takes the first element
                                            // named after the table plus "_isref". For a table
                                            // "docs" this is "docs_isref". The search also
                                            // considers the row element itself, since
                                            // XDocument.Descendants includes the root.
                                            XElement root = XDocument.Parse(nodeCol.OuterXml).Descendants().Where(n => n.Name ==repeatedField.element+"_isref").FirstOrDefault();
                                            
                                            string refFileVal = string.Empty;
                                            if (root != null)
                                            {
                                                refFileVal =root.Value;
                                            }
                                            // A missing or non-numeric isref value leaves
                                            // refFileID at 0, because TryParse sets its out value
                                            // to 0 on failure.
                                            int.TryParse(refFileVal, out refFileID);
                                            design.refFile=refFileID;
                                            // If a row has more than one "_id" column that
                                            // resolves to a file, the later one overwrites
                                            // customData.
                                            rowSubCollection.customData = design;
                                        }
                                    }
                                    singleValues.Add(oneValue);
                                }
                            }
                            rowSubCollection.cols = singleValues;
                            rowCollection.Add(rowSubCollection);
                            singleValues = null;
                            nodeColNodeList = null;
                        }
                    }
                    nodeCollection = null;
                }
                repeatedField.rows = rowCollection;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return repeatedField;
        }
        /// <summary>
        /// Fills a WfFile from storage. objectType "2002" treats value as a file id, whose current
        /// version is also the highest. "2010" treats value as a version id and then loads its
        /// parent file for the highest version. The version list is added either way. The returned
        /// status is the one from getallversion, unless an exception returns the status as it
        /// stood.
        /// </summary>
        public int GetFileDetails(string value, string objectType, string module, out Fendetec.Artwork.WfFile file, out string fileMetaData)
        {
            int status = -1;


            file = new Fendetec.Artwork.WfFile();
            Fendetec.Artwork.WfFile.FileProperty fileProperty = new Fendetec.Artwork.WfFile.FileProperty();
            Fendetec.DMS.SqlStorage.sqlfileversionlist fileversionlist = new Fendetec.DMS.SqlStorage.sqlfileversionlist();
            Fendetec.DMS.SqlStorage.sqlfile storageFile = new Fendetec.DMS.SqlStorage.sqlfile();
            Fendetec.DMS.SqlStorage.sqlfileversion fileversion = new Fendetec.DMS.SqlStorage.sqlfileversion();

            string cversionId = string.Empty;
            string versionNumber = string.Empty;
            string hversionId = string.Empty;
            string hVersionNumber = string.Empty;
            string fileId = string.Empty;
            string addedByUserId = string.Empty;
            string addedByUserName = string.Empty;
            string lastCheckedInByUserName = string.Empty;
            string lastCheckedIndByUserId = string.Empty;
            string fileName = string.Empty;
            string createdDate = string.Empty;
            string lastEditDate = string.Empty;
            string lastEditUserId = string.Empty;
            string archiveStatus = string.Empty;
            fileMetaData = string.Empty;


            try
            {
                // An empty or whitespace value is thrown and caught below. The method then returns
                // -1 with an empty WfFile and empty metadata.
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new Exception("In GetFileDetails FileId is Null or Empty");
                }
                storageFile.db = obj_db;
                storageFile.loggedinuser = obj_user;
                fileversion.db = obj_db;
                fileversion.loggedinuser = loggedinuser;
                fileversionlist.db = obj_db;
                fileversionlist.loggedinuser = loggedinuser;
                UserJson CommonObj = new UserJson();
                CommonObj.db = db;
                CommonObj.loggedinuser = loggedinuser;

                if (!string.IsNullOrWhiteSpace(objectType) && objectType == "2002")
                {
                    objectType = "2002";
                    status = storageFile.load(value);
                    if (status == 0)
                    {
                        if (storageFile.ifexists)
                        {
                            cversionId = storageFile.currentversion.id;
                            versionNumber = storageFile.currentversion.versionno.ToString();
                            hversionId = storageFile.currentversion.id;
                            hVersionNumber = storageFile.currentversion.versionno.ToString();
                            fileId = storageFile.id;
                            addedByUserId = storageFile.addedbyuser.user_fendetec_id;
                            addedByUserName = storageFile.addedbyuser.lastname;
                            lastCheckedInByUserName = storageFile.lastcheckedinbyuser.lastname;
                            lastCheckedIndByUserId = storageFile.lastcheckedinbyuser.user_kid;

                            fileName = storageFile.name;
                            fileMetaData = storageFile.currentversion.metadataxml;
                            archiveStatus = storageFile.archiveStatus;
                            // The last edit date prefers the published date and falls back to the
                            // checked-in date. Both are converted from the ISO format. If both are
                            // empty, lastEditDate stays empty.
                            if (storageFile.currentversion.publisheddate != null && storageFile.currentversion.publisheddate != string.Empty)
                            {
                                CommonObj.ConvertDateFormat(storageFile.currentversion.publisheddate, InputDateFormat.isodateformat, out lastEditDate);
                            }
                            else if (storageFile.currentversion.checkedindate != null && storageFile.currentversion.checkedindate != string.Empty)
                            {
                                CommonObj.ConvertDateFormat(storageFile.currentversion.checkedindate, InputDateFormat.isodateformat, out lastEditDate);
                            }
                        }
                    }
                }
                else if (!string.IsNullOrWhiteSpace(objectType) && objectType == "2010")
                {
                    status = fileversion.load(value);
                    if (status == 0)
                    {
                        if (fileversion.ifexists)
                        {
                            cversionId = fileversion.id;
                            versionNumber = fileversion.versionno;
                            fileId = fileversion.fileid;
                            fileName = fileversion.versiontitle;
                            addedByUserId = fileversion.@file.addedbyuser.user_kid;
                            addedByUserName = fileversion.@file.addedbyuser.lastname;
                            lastCheckedIndByUserId = fileversion.@file.lastcheckedinbyuser.user_kid;
                            lastCheckedInByUserName = fileversion.@file.lastcheckedinbyuser.lastname;
                            // The parent file is loaded here so that the highest version fields,
                            // the created date and the version list below all come from the file,
                            // not from the requested version.
                            status = storageFile.load(fileId);
                            hversionId = storageFile.currentversion.id;
                            hVersionNumber = storageFile.currentversion.versionno.ToString();
                            fileMetaData = fileversion.metadataxml;

                            if (fileversion.publisheddate != null && fileversion.publisheddate != string.Empty)
                            {
                                CommonObj.ConvertDateFormat(fileversion.publisheddate, InputDateFormat.isodateformat, out lastEditDate);
                            }
                            else if (fileversion.checkedindate != null && fileversion.checkedindate != string.Empty)
                            {
                                CommonObj.ConvertDateFormat(fileversion.checkedindate, InputDateFormat.isodateformat, out lastEditDate);
                            }
                        }
                    }
                }
                // The created date always comes from storageFile, which both branches have loaded
                // by this point.
                CommonObj.ConvertDateFormat(storageFile.addeddate, InputDateFormat.isodateformat, out createdDate);

                fileProperty.fileName = fileName;
                fileProperty.highestVersionId = hversionId;
                fileProperty.highestVersionNo = hVersionNumber;
                fileProperty.addedOn = createdDate;
                fileProperty.updatedOn = lastEditDate;


                file.fileProperty = fileProperty;
                file.CurrentVersionID = cversionId;
                file.CurrentVersionNo = versionNumber;
                file.ID = fileId;
                // file.Name is the storage file's name, while fileProperty.fileName above is the
                // version title when objectType is "2010".
                file.Name = storageFile.name;
                file.AddedBy.id = addedByUserId;
                file.AddedBy.name = addedByUserName;
                file.AddedOn = createdDate;

                // Reads every version of the storage file. Each one is turned into a FileVersion
                // with its page count, derived from its native content.
                status = storageFile.getallversion(ref fileversionlist);
                if (status == 0 && fileversionlist != null)
                {
                    foreach (Fendetec.DMS.SqlStorage.sqlfileversion versionlistobj in fileversionlist)
                    {
                        WfFile.FileVersion fileVersion = new WfFile.FileVersion();
                        fileVersion.VersionID = versionlistobj.id;
                        fileVersion.VersionNumber = versionlistobj.versionno;
                        fileVersion.Name = versionlistobj.versiontitle;
                        fileVersion.CreatedBy.id = versionlistobj.userkid;
                        fileVersion.CreatedBy.name = versionlistobj.username;
                        fileVersion.versionArchiveStatus = versionlistobj.archiveStatus;
                        Fendetec.Artwork.VersionPageCount  _versionpagecount  = new Fendetec.Artwork.VersionPageCount();
                        fileVersion.pageCount=_versionpagecount.pageCount(versionlistobj.nativecontent.content);
                        _versionpagecount=null;
                        // The current version reuses lastEditDate, which is already converted from
                        // the ISO format. Other versions convert their own published or checked-in
                        // date with jsondateformat.
                        if (fileVersion.VersionID == cversionId)
                        {
                            fileVersion.CreatedOn = lastEditDate;
                        }
                        else
                        {
                            if (versionlistobj.publisheddate != null && versionlistobj.publisheddate != string.Empty)
                            {
                                CommonObj.ConvertDateFormat(versionlistobj.publisheddate, InputDateFormat.jsondateformat, out fileVersion.CreatedOn);
                            }
                            else if (versionlistobj.checkedindate != null && versionlistobj.checkedindate != string.Empty)
                            {
                                CommonObj.ConvertDateFormat(versionlistobj.checkedindate, InputDateFormat.jsondateformat, out fileVersion.CreatedOn);
                            }
                        }
                        // With module "DMS", only versions whose status is 4 are listed. Any other
                        // module, such as "WORKFLOW" used by RepeatedValueXmltoJson, lists every
                        // version.
                        if (module == "DMS" && versionlistobj.status != 4)
                        {
                            //do not add
                        }

                        else
                        {
                            file.Versions.Add(fileVersion);
                        }
                    }
                }
                CommonObj.Dispose();
                CommonObj = null;


            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
                errorlogger.logerror(e, "XmlJsonConversion.GetFileDetails :: " + e.StackTrace);
                return status;
            }
            return status;
        }

        /// <summary>
        /// CHECKS FOR ATTRIBUTE
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private List<Attributes> CheckAttribute(XmlNode field)//xmlnode
        {
            List<Attributes> attributeCollection = new List<Attributes>();
            try
            {
                XmlAttributeCollection xmlAttributes = field.Attributes;
                if (xmlAttributes != null)
                {
                    foreach (XmlAttribute attr in xmlAttributes)//XML NODE
                    {
                        Attributes attribute = new Attributes();
                        attribute.attribute = attr.Name;
                        string encodedData = glbfunctions.encodexml(attr.Value);
                        attribute.value = encodedData;
                        attributeCollection.Add(attribute);
                        attribute = null;
                    }
                }
                xmlAttributes = null;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return attributeCollection;
        }
        #endregion
        #region Json to Xml
        /// <summary>
        /// CreateSingleXmlElement
        /// </summary>
        /// <param name="field"></param>
        /// <param name="instance"></param>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        private int CreateSingleXmlElement(Field field, ref XmlElement instance, ref XmlDocument xmlDoc)
        {
            int status = -1;
            XmlElement fieldElement = null;
            try
            {
                fieldElement = xmlDoc.CreateElement(field.element);
                List<Attributes> fieldAttributes = new List<Attributes>();
                fieldAttributes = field.attributes;
                if (fieldAttributes != null)
                {
                    foreach (Attributes fieldAttribute in fieldAttributes)
                    {
                        status = SetAttribute(fieldAttribute, ref fieldElement);
                        // A failed attribute is only logged. The element is still built and
                        // appended, and the method still returns 0.
                        if (status != 0)
                        {
                            errorlogger.logmessage("CreateSingleXmlElement: SetAttribute: Attibute not set:" + field.element);
                        }
                    }
                }
                fieldAttributes = null;
                string encodedData = glbfunctions.encodexml(field.value);
                // Setting InnerText replaces any content with a single text node, so a field
                // always becomes a leaf element.
                fieldElement.InnerText = encodedData;
                instance.AppendChild(fieldElement);
                status = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return status;
        }

        /// <summary>
        /// CreateRepeatFieldXmlElement
        /// </summary>
        /// <param name="repeatedField"></param>
        /// <param name="instance"></param>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        private int CreateRepeatFieldXmlElement(RepeatedField repeatedField, ref XmlElement instance, ref XmlDocument xmlDoc)
        {
            int status = -1;
            try
            {
                XmlElement tableElement = xmlDoc.CreateElement(repeatedField.tablename);
                List<Row> rows = new List<Row>();
                rows = repeatedField.rows;
                XmlElement rowElement = null;
                if (rows != null)
                {
                    foreach (Row row in rows)
                    {
                        if (row != null)
                        {
                            rowElement = xmlDoc.CreateElement("row");
                            // Attaching the row before filling it is harmless, because the table
                            // is not yet part of instance.
                            tableElement.AppendChild(rowElement);
                            List<Attributes> rowAttributes = new List<Attributes>();
                            rowAttributes = row.attributes;
                            if (rowAttributes != null)
                            {
                                foreach (Attributes rowAttribute in rowAttributes)
                                {
                                    status = SetAttribute(rowAttribute, ref rowElement);
                                    if (status != 0)
                                    {
                                        errorlogger.logmessage("CreateRepeatFieldXmlElement: SetAttribute rowElement"
                                            + repeatedField.tablename);
                                    }
                                }
                            }
                            rowAttributes = null;
                            List<Field> fields = new List<Field>();
                            fields = row.cols;
                            if (fields != null)
                            {
                                foreach (Field field in fields)
                                {
                                    // Columns with no element name are skipped, as in
                                    // JsontoXmlConversion. A failed column is logged and the
                                    // remaining columns are still added.
                                    if (field.element != null)
                                    {
                                        status = CreateSingleXmlElement(field, ref rowElement, ref xmlDoc);
                                        if (status != 0)
                                        {
                                            errorlogger.logmessage("CreateRepeatFieldXmlElement: CreateSingleXmlElement "
                                                + repeatedField.tablename + " -- " + field.element);
                                        }
                                    }
                                }
                            }
                            fields = null;
                        }
                    }
                }
                instance.AppendChild(tableElement);
                status = 0;
                rows = null;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return status;
        }

        /// <summary>
        /// Set Attribute in XmlElement
        /// </summary>
        /// <param name="attr"></param>
        /// <param name="fieldElement"></param>
        /// <returns></returns>
        public int SetAttribute(Attributes attr, ref XmlElement fieldElement)
        {
            int status = -1;
            try
            {
                string decodedData = glbfunctions.decodexml(attr.value);
                fieldElement.SetAttribute(attr.attribute, decodedData);
                status = 0;

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return status;
        }
        #endregion

        #region Database Call
        /// <summary>
        /// GET BINDINGS OF THE FORM FROM DATABASE
        /// </summary>
        /// <returns></returns>
        private int GetBindXML(string fomrVersionID, out XmlDocument bindxmlDoc)
        {
            int status = -1;
            string query = string.Empty;
            string bindingsXml = string.Empty;
            bindxmlDoc = new XmlDocument();
            // With XmlResolver cleared, LoadXml does not fetch external DTDs or entities
            // referenced by the stored text.
            bindxmlDoc.XmlResolver = null;
            try
            {
                if (assetXmlType)
                {
                    //Getting BindXml For asset
                    query = @"select schemaxml from " + obj_db.datadb + "asset_version " + obj_db.nolock + " where versionid='" + fomrVersionID.Replace("'", "''") + "'";
                    status = obj_db.GetSingleValue(query, 0, ref bindingsXml);
                }
                else
                {
                    //Getting BindXml For dms
                    query = @"select form_model from " + obj_db.datadb + "form_version " + obj_db.nolock + " where version_id='" + fomrVersionID.Replace("'", "''") + "'" + " and " + "tenant_id='"
                    + db.tenantid.Replace("'", "''") + "'";
                    status = obj_db.GetSingleValue(query, 0, ref bindingsXml);
                }
                if (status == 0)
                {
                    // status is already 0 here. If the stored text is empty or invalid, LoadXml
                    // throws and the method still returns 0 with an empty document. Later
                    // XMLBindings calls then fail to load it and attach no bind attributes.
                    bindxmlDoc.LoadXml(bindingsXml);
                    XmlNode instanceNode = bindxmlDoc.SelectSingleNode("//instance");
                    // If the document has no instance element, SelectSingleNode returns null and
                    // this line throws. The catch logs it, and the document is returned with
                    // everything else intact.
                    instanceNode.ParentNode.RemoveChild(instanceNode);

                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return status;
        }
        #endregion
        #region Base Dispose Member

        /// <summary>
        /// Only the managed path (true) clears the db and user references and sets IsDisposed. The
        /// finalizer path does nothing, and nothing here closes or disposes the database object
        /// itself.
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
            Dispose(true);
            // The finalizer's Dispose(false) does no work, so it is skipped after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }

        #endregion
        /// <summary>
        /// Calls Dispose(false), which leaves every field unchanged.
        /// </summary>
        ~JsonXmlConversion()
        {
            Dispose(false);
        }
    }
}
