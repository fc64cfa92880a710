/*
 * Converts form XML into a JSON-shaped object model and writes that model back into XML.
 * XmlToJsonConversion takes the first instance element, looks up the form name and each child's
 * repeat flag in the database, and builds a Fieldset of attributes, single fields and repeated
 * tables. Every field and column gets a Bindings object read from the bind elements whose nodeset
 * matches its path. CreateSingleElement and RepeatFieldElement go the other way: they copy values
 * from an AssetTypeStructure into the children of /model/instance in a content document. db and
 * loggedinuser must be set before any method that queries the database.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Fendetec.Util;
using Fendetec.Application;
using System.Data;
using System.Xml;
using Fendetec.Version5.DMS;
using Fendetec.Security;
using Fendetec.Version5.DMS.Assets;

namespace Fendetec.Version5.Xml {
    /// <summary>
    /// Holds a database handle and a user that it passes to helper objects. It also holds the form
    /// name of the last conversion, so one instance should serve one conversion at a time.
    /// </summary>
    public class XmlConversion {
        // members
        private Fendetec.Util.karomidb obj_db;
        private user obj_user;
        /// <summary>
        /// Set only by Dispose(true), so later Dispose calls do nothing.
        /// </summary>
        private bool IsDisposed;
        public bool assetType;
        /// <summary>
        /// Written by XmlToJsonConversion and read by GetRows to build row cell bindings, so
        /// GetRows depends on that call having run first.
        /// </summary>
        private string form_Name {
            get;
            set;
        }
        public XmlConversion() {
        }
        // version 5 Properties
        public Fendetec.Util.karomidb db {
            get {
                return this.obj_db;
            }
            set {
                this.obj_db = value;
            }
        }
        public Fendetec.Security.user loggedinuser {
            get {
                return this.obj_user;
            }
            set {
                this.obj_user = value;
            }
        }
        // Conversion XmlToJson
        public int XmlToJsonConversion(string xml, string formVersionId, out Fieldset fieldSet) {
            // Returns 0 once every instance child is processed and -1 when no instance node exists
            // or anything throws. fieldSet is assigned before the try block, so callers always get
            // a non-null object even on failure.
            int iReturn = -1;
            fieldSet = new Fieldset();
            string formName = string.Empty;
            XmlDocument xDoc = null;
            XmlNode instanceNode = null;
            List<Field> fieldList = null;
            List<RepeatedField> repeatFieldList = null;
            List<Attributes> attributeList = null;
            Attributes attributes = null;
            XmlNodeList nodeListInstace = null;
            XmlNodeList valueList = null;
            RepeatedField repeatfields = null;
            Field fields = null;
            try {
                // form name
                formName = GetFormName(formVersionId);
                // Kept on the instance because GetRows has no formName parameter and reads this
                // property.
                this.form_Name = formName;
                xDoc = new XmlDocument();
                // Malformed XML throws here; the catch logs it and returns -1 with fieldSet still
                // empty.
                xDoc.LoadXml(xml);
                // The descendant axis picks the first element named instance at any depth in the
                // document.
                instanceNode = xDoc.SelectSingleNode("//instance");
                attributeList = new List<Attributes>();
                // CheckAttribute never returns null; a null instanceNode makes it log an exception
                // and return an empty list, so fieldSet.attributes is still set before the null
                // check below.
                attributeList = CheckAttribute(instanceNode);
                //getting attribute from instance
                fieldSet.attributes = attributeList ;
                if (instanceNode != null) {
                    // The attributes are read again to get a new list, so the extra formversionid
                    // entry is added only to the list stored in the else-less path below.
                    attributeList = CheckAttribute(instanceNode);
                    attributes = new Attributes();
                    // formVersionId
                    if (formVersionId != null && formVersionId != string.Empty) {
                        attributes.attribute = "formversionid";
                        attributes.value = formVersionId;
                        attributeList.Add(attributes);
                    } else {
                        attributes = null;
                    }
                    fieldSet.attributes = attributeList;
                    // get child nodes
                    nodeListInstace = instanceNode.ChildNodes;
                    if (nodeListInstace != null) {
                        fieldList = new List<Field>();
                        repeatFieldList = new List<RepeatedField>();
                        // Each child costs one IsRepeatField query; repeat children become
                        // RepeatedField tables and all other children become single Field entries.
                        foreach (XmlNode node in nodeListInstace) {
                            if (node != null) {
                                valueList = node.ChildNodes;
                                if (IsRepeatField(node.Name, formVersionId)) {
                                    repeatfields = new RepeatedField();
                                    repeatfields = RepeatedValueXmltoJson(node, ref xDoc, formVersionId, formName);
                                    // The helpers build their object before any step that can
                                    // throw, so a partly filled object is usually returned and
                                    // added rather than null.
                                    if (repeatfields != null) {
                                        repeatFieldList.Add(repeatfields);
                                    }
                                    repeatfields = null;
                                } else {
                                    fields = new Field();
                                    fields = OneValueXmltoJson(node, formName, ref xDoc);
                                    if (fields != null) {
                                        fieldList.Add(fields);
                                    }
                                    fields = null;
                                }
                                valueList = null;
                            } else {
                                errorlogger.logmessage("XmltoJsonConversion: Error in getting xml node No xml");
                            }
                        }
                        // Both lists are set even when empty, so an instance with no children
                        // yields empty, non-null fields and repeatfields.
                        fieldSet.fields = fieldList;
                        fieldSet.repeatfields = repeatFieldList;
                        // 0 is set only here, after the whole loop has run.
                        iReturn = 0;
                    }
                } else {
                    iReturn = -1;
                    errorlogger.logmessage("Instance is NULL");
                    return iReturn;
                }
            } catch (Exception ex) {
                iReturn = -1;
                errorlogger.logerror(ex);
                return iReturn;
            } finally {
                if (xDoc != null) {
                    xDoc = null;
                }
                if (instanceNode != null) {
                    instanceNode = null;
                }
                if (fieldList != null) {
                    fieldList = null;
                }
                if (repeatFieldList != null) {
                    repeatFieldList = null;
                }
                if (attributeList != null) {
                    attributeList = null;
                }
                if (attributes != null) {
                    attributes = null;
                }
                if (nodeListInstace != null) {
                    nodeListInstace = null;
                }
                if (valueList != null) {
                    valueList = null;
                }
                if (fields != null) {
                    fields = null;
                }
                if (repeatfields != null) {
                    repeatfields = null;
                }
            }
            return iReturn;
        }
        /// <summary>
        /// Formnames form 5.0
        /// </summary>
        /// <param name="formVersionId"></param>
        /// <returns></returns>
        private string GetFormName(string formVersionId) {
            // Stays empty if the query finds no row or anything throws, so callers cannot tell a
            // missing form from a failed lookup.
            string strformName = string.Empty;
            string strQuery = string.Empty;
            try {
                // Single quotes in the id are doubled before it goes into the SQL text; a null id
                // throws, which is logged, and the empty name is returned.
                strQuery = "select form_master.form_name from " + this.obj_db.datadb + " form_version " + this.obj_db.nolock + " inner join " + this.obj_db.datadb + " form_master " + this.obj_db.nolock + " on form_version.form_id =form_master.form_id and form_version.version_id='" + formVersionId.Replace("'", "''") + "' ";
                this.obj_db.GetSingleValue(strQuery, 0, ref strformName);
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            }
            return strformName;
        }
        /// <summary>
        /// Checking element is repeat
        /// </summary>
        /// <param name="name"></param>
        /// <param name="inputFormVersionId"></param>
        /// <returns></returns>
        public bool IsRepeatField(string name, string inputFormVersionId) {
            bool isRepeatStatus = false;
            string strQuery = string.Empty;
            string strIsRepeat = string.Empty;
            int iReturn = -1;
            try {
                // Reads the isrepeat flag for this element name within this form version.
                strQuery = "select isrepeat  from " + this.obj_db.datadb + "form_parameter " + this.obj_db.nolock + " where  element_id='" + name.Replace("'", "''") + "' and form_version_id='" + inputFormVersionId.Replace("'", "''") + "'";
                iReturn = this.obj_db.GetSingleValue(strQuery, 0, ref strIsRepeat);
                if (iReturn == 0) {
                    // Only a stored value that parses to exactly 1 counts as a repeat; a
                    // non-numeric value throws FormatException, which is logged, and false is
                    // returned.
                    if (Int32.Parse(strIsRepeat) == 1) {
                        isRepeatStatus = true;
                    } else {
                        isRepeatStatus = false;
                    }
                } else {
                    isRepeatStatus = false;
                }
            } catch (Exception ex) {
                // Logs the GetSingleValue status with the error so a failed query can be told
                // apart from a bad parse.
                errorlogger.logmessage("IsRepeatField Status" + iReturn);
                errorlogger.logerror(ex);
            }
            return isRepeatStatus;
        }
        /// <summary>
        /// Getting single value
        /// </summary>
        /// <param name="node"></param>
        /// <param name="formName"></param>
        /// <param name="bindxml"></param>
        /// <returns></returns>
        private Field OneValueXmltoJson(XmlNode node, string formName, ref XmlDocument bindxml) {
            List<Attributes> attributeList = null;
            Field field = null;
            string controlType = string.Empty;
            try {
                // Both element and displayname take the node name. value is InnerText, which joins
                // the text of every descendant node.
                field = new Field();
                field.element = node.Name;
                field.displayname = node.Name;
                field.value = node.InnerText;
                attributeList = new List<Attributes>();
                attributeList = CheckAttribute(node);
                // The node name is used as the bind path, so node "age" matches bind
                // nodeset='age'; controlType comes back through the out parameter.
                field.binding = GetBindings(bindxml, formName, node.Name, out controlType);
                field.controltype = controlType;
                field.attributes = attributeList;
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            } finally {
                attributeList = null;
            }
            return field;
        }
        /// <summary>
        /// Getting RepeatedField
        /// </summary>
        /// <param name="node"></param>
        /// <param name="bindxml"></param>
        /// <param name="formversionid"></param>
        /// <returns></returns>
        private RepeatedField RepeatedValueXmltoJson(XmlNode node, ref XmlDocument bindxml, string formversionid, string formName) {
            RepeatedField repeatField = null;

            try {
                // The object is created first, so a failure in a later step still returns a table
                // with the parts filled so far.
                repeatField = new RepeatedField();
                repeatField.tablename = node.Name;
                repeatField.tablebinding = GetTableBindings(bindxml, node.Name);
                // Repeat tables always carry the fixed control type "repeattable".
                repeatField.controltype = "repeattable";
                // Headers come from form_parameter rows, not from the XML rows, so a table with no
                // rows in the data still has its columns.
                repeatField.columnheader = GetColumnDetails(bindxml, node.Name, formversionid,formName);
                // Cell values come from the XML: each child of the table node is one row.
                repeatField.rows = GetRows(node, bindxml);
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            }
            return repeatField;
        }
        /// <summary>
        /// Get rows from Repeated field
        /// </summary>
        /// <param name="node"></param>
        /// <param name="bindXml"></param>
        /// <returns></returns>
        private List<Row> GetRows(XmlNode node, XmlDocument bindXml) {
            // Returns null if the node's children cannot be read, otherwise a list with one Row
            // per child of the table node.
            List<Row> rowList = null;
            XmlNodeList nodeList = null;
            List<Attributes> attributeList = null;
            Row rows = null;
            List<Field> fieldList = null;
            XmlNodeList fieldValueList = null;
            Field field = null;
            try {
                nodeList = node.ChildNodes;
                if (nodeList != null) {
                    rowList = new List<Row>();
                    foreach (XmlNode subNode in nodeList) {
                        if (subNode != null) {
                            rows = new Row();
                            attributeList = new List<Attributes>();
                            // Row attributes are copied as-is, for example a row's index
                            // attribute.
                            attributeList = CheckAttribute(subNode);
                            rows.attributes = attributeList;
                            attributeList = null;
                            fieldList = new List<Field>();
                            fieldValueList = subNode.ChildNodes;
                            if (fieldValueList != null) {
                                foreach (XmlNode fieldNode in fieldValueList) {
                                    string controlType = string.Empty;
                                    string nodeName = string.Empty;
                                    field = new Field();
                                    field.element = fieldNode.Name;
                                    field.value = fieldNode.InnerText;
                                    // Cell bindings use the path table/column, for example
                                    // "items/qty", the same path GetColumnDetails uses for
                                    // headers.
                                    nodeName = node.Name + "/" + fieldNode.Name;
                                    // Depends on form_Name from XmlToJsonConversion; when called
                                    // on its own the form name is whatever that property last
                                    // held.
                                    field.binding = GetBindings(bindXml, this.form_Name, nodeName, out controlType);
                                    field.controltype = controlType;
                                    fieldList.Add(field);
                                    // The same list is assigned on each pass, so cols is set only
                                    // when the row has at least one child.
                                    rows.cols = fieldList;

                                }
                            }
                            // Rows with no children are still added, with attributes but no
                            // assigned cols.
                            rowList.Add(rows);
                        }
                    }
                }
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            } finally {
                if (nodeList != null) {
                    nodeList = null;
                }
                if (attributeList != null) {
                    attributeList = null;
                }
                if (rows != null) {
                    rows = null;
                }
                if(fieldList != null) {
                    fieldList = null;
                }
                if (fieldValueList != null) {
                    fieldValueList = null;
                }
                if (field != null) {
                    field = null;
                }
            }
            return rowList;
        }
        /// <summary>
        /// Checking Attribute of field
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private List<Attributes> CheckAttribute(XmlNode field) {
            // Created before the try block, so the result is never null even when field is null
            // and the access below throws.
            List<Attributes> attributeList = new List<Attributes>();
            XmlAttributeCollection attributeCollection = null;
            Attributes attributes = null;

            try {
                attributeCollection = field.Attributes;
                if (attributeCollection != null) {
                    // Entries follow the attribute order in the source element.
                    foreach (XmlAttribute attr in attributeCollection) {
                        attributes = new Attributes();
                        attributes.attribute = attr.Name;
                        attributes.value = attr.Value;
                        attributeList.Add(attributes);
                    }
                }
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            } finally {
                if (attributeCollection != null) {
                    attributeCollection = null;
                }
                if (attributes != null) {
                    attributes = null;
                }
            }
            return attributeList;
        }
        /// <summary>
        /// Getting Binding
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="formName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public Bindings GetBindings(XmlDocument xml, string formName, string nodeName, out string controlType) {
            // A fresh Bindings is returned even if no bind matches, so callers always get an
            // object with its default values.
            Bindings binding = new Bindings();
            controlType = string.Empty;
            // Every bind element whose nodeset equals the path is read in document order; a
            // field's rules may be split across several bind elements.
            XmlNodeList xmlNodeLists = xml.SelectNodes("//bind[@nodeset='" + nodeName + "']");
            bool isDataSourceSet = false;
            bool isMappedValue = false;
            List<string> autocompleteList=null ;
            try {
                // For each bind element, the if/else chain reads only one attribute, in the order
                // maxlength, etype, type, readonly, autosuggest, mask, dataset, dataset_value,
                // dataset_text, required, unique, length, displayname, classification, validation,
                // multivalue. A bind with both maxlength and required only sets maxlength.
                foreach (XmlNode node in xmlNodeLists) {
                    XmlDocument xmlDoc = new XmlDocument();
                    // Each bind is re-parsed on its own, so DocumentElement is the bind element
                    // itself and HasAttribute reads only its attributes.
                    xmlDoc.LoadXml(node.OuterXml);
                    XmlElement xmlElement = xmlDoc.DocumentElement;
                    if (xmlElement.HasAttribute("maxlength")) {
                        int maxlength;
                        // TryParse leaves 0 when the text is not a number, so maxlength="abc" sets
                        // 0.
                        Int32.TryParse(xmlElement.GetAttribute("maxlength").ToString(), out maxlength);
                        binding.maxlength = maxlength;
                    } else {
                        if (xmlElement.HasAttribute("etype")) {
                            string etype = xmlElement.GetAttribute("etype").ToString();
                            // Once a type="date" bind has set datetime, a later etype does not
                            // replace it; an etype read before the date bind is still replaced by
                            // datetime.
                            if (controlType != "datetime") {
                                controlType = etype;
                            }
                            if (etype.ToLower() == "hidden") {
                                binding.ishidden = true;
                            }
                        } else {
                            if (xmlElement.HasAttribute("type")) {
                                string type = xmlElement.GetAttribute("type").ToString();
                                if (type == "date") {
                                    controlType = "datetime";
                                }
                                if (type.ToLower() == "hidden") {
                                    binding.ishidden = true;
                                }
                            } else {
                                if (xmlElement.HasAttribute("readonly")) {
                                    // Flags use the XPath-style literal "true()", compared
                                    // case-insensitively; any other value leaves the flag false.
                                    if (xmlElement.GetAttribute("readonly").ToString().ToLower() == "true()") {
                                        binding.isreadonly = true;
                                    }
                                } else {
                                    if (xmlElement.HasAttribute("autosuggest")) {
                                        if (xmlElement.GetAttribute("autosuggest").ToString().ToLower() == "true()") {
                                            binding.isautosuggest = true;
                                            // The source table is named "f_" + form name + "_V1"
                                            // and the column is the bind path; for example form
                                            // Claims and field city read column city from
                                            // f_Claims_V1.
                                            if (GetAutocompleteList("f_" + formName + "_V1", nodeName, out autocompleteList) == 0) {
                                                binding.autocompletelist = autocompleteList;
                                            } else {
                                                errorlogger.logmessage("error in getting auto suggest");
                                            }

                                        }
                                    } else {
                                        if (xmlElement.HasAttribute("mask")) {
                                            binding.mask = xmlElement.GetAttribute("mask").ToString();
                                        } else {
                                            if (xmlElement.HasAttribute("dataset")) {
                                                binding.datasetid = xmlElement.GetAttribute("dataset").ToString();
                                                // Recorded so the list can be loaded from the view
                                                // after all binds are read, once dataset_value and
                                                // dataset_text are known.
                                                isDataSourceSet = true;
                                            } else {
                                                if (xmlElement.HasAttribute("dataset_value")) {
                                                    binding.mappedvalue.idfield = xmlElement.GetAttribute("dataset_value").ToString();
                                                    // A mapped id field stops the view lookup below,
                                                    // since the list is then not built from the text
                                                    // field.
                                                    isMappedValue = true;
                                                } else if (xmlElement.HasAttribute("dataset_text")) {
                                                    binding.mappedvalue.textfield = xmlElement.GetAttribute("dataset_text").ToString();
                                                } else if (xmlElement.HasAttribute("required")) {
                                                    if (xmlElement.GetAttribute("required").ToString().ToLower() == "true()") {
                                                        binding.isMandatory = true;
                                                    }
                                                } else if (xmlElement.HasAttribute("unique")) {
                                                    if (xmlElement.GetAttribute("unique").ToString().ToLower() == "true()") {
                                                        binding.isUnique = true;
                                                    }
                                                } else if (xmlElement.HasAttribute("length")) {
                                                    string len = xmlElement.GetAttribute("length").ToString();
                                                    if (string.IsNullOrWhiteSpace(len)) {
                                                        // A blank length falls back to the maxlength already
                                                        // read; this works only if a maxlength bind came
                                                        // earlier in document order, otherwise it copies 0.
                                                        binding.length = binding.maxlength;
                                                    } else {
                                                        // Non-numeric text throws here; the catch logs it,
                                                        // later binds are skipped, and the partly filled
                                                        // binding is still returned.
                                                        binding.length = Convert.ToInt32(len);
                                                    }
                                                }
                                                else if (xmlElement.HasAttribute("displayname"))
                                                {
                                                    string displayName = xmlElement.GetAttribute("displayname").ToString();
                                                    if (!string.IsNullOrWhiteSpace(displayName))
                                                    {
                                                        binding.displayName = displayName;
                                                    }
                                                    else {
                                                        // A blank displayname falls back to the bind path,
                                                        // for example "items/qty" for a column.
                                                        binding.displayName = nodeName;
                                                     }
                                                }
                                                else if (xmlElement.HasAttribute("classification")) {
                                                    string classificationName = xmlElement.GetAttribute("classification").ToString();
                                                    if (!string.IsNullOrWhiteSpace(classificationName))
                                                    {
                                                        binding.classificationName = classificationName;
                                                    }
                                                }
                                                else if (xmlElement.HasAttribute("validation")) {
                                                    string validation = xmlElement.GetAttribute("validation").ToString();
                                                    if (!string.IsNullOrWhiteSpace(validation))
                                                    {
                                                        binding.validation = validation;
                                                    }
                                                }
                                                else if (xmlElement.HasAttribute("multivalue")) {
                                                    string multivalue = xmlElement.GetAttribute("multivalue").ToString();
                                                    // Unlike the other flags, this match is
                                                    // case-sensitive: only exactly "true()" sets
                                                    // multivalue.
                                                    if (!string.IsNullOrWhiteSpace(multivalue) && multivalue == "true()")
                                                    {
                                                        binding.multivalue = true;
                                                    }
                                                }
                                                
                                               }

                                     }
                                  }
                               }
                            }

                        }

                    }
                }
                // After all binds are read, a dataset without a dataset_value loads the list from
                // the view, using dataset_text as the column. If no dataset_text bind was present,
                // the column name is whatever textfield holds by default.
                if (isDataSourceSet) {
                    string tableName = string.Empty;
                    string columnName = string.Empty;
                    tableName = GetTableName(binding.datasetid);
                    if (!isMappedValue) {
                       autocompleteList = new List<string>();
                        columnName = binding.mappedvalue.textfield;
                        if (GetAutocompleteListbyViewId(binding.datasetid, columnName, out autocompleteList) == 0) {
                            binding.autocompletelist = autocompleteList;
                        } else {
                            errorlogger.logmessage("error in getting auto suggest");
                        }
                    }
                }
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            } finally {
                if (xmlNodeLists != null) {
                    xmlNodeLists = null;
                }
                if (autocompleteList != null) {
                    autocompleteList = null;
                }
            }
            return binding;
        }
        /// <summary>
        /// Finds the table name of the form version that a view points to by joining
        /// portal_sys_views on item_id; returns an empty string when nothing matches or the query
        /// throws.
        /// </summary>
        private string GetTableName(string viewId) {
            string tableName = string.Empty;
            string strQry = string.Empty;
            try {
                strQry = "select form_version.table_name from " + this.obj_db.datadb + " portal_sys_views " + this.obj_db.nolock + " inner join " + this.obj_db.datadb + " form_version " + this.obj_db.nolock + " on portal_sys_views.item_id=form_version.version_id and portal_sys_views.view_id='" + viewId.Replace("'", "''") + "' ";
                this.obj_db.GetSingleValue(strQry, 0, ref tableName);
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            }
            return tableName;

        }
        /// <summary>
        /// Mapping table level binding
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private RepeatFieldBinding GetTableBindings(XmlDocument xml, string nodeName) {
            // Returned even when no bind matches, with the object's own default minoccurs and
            // maxoccurs.
            RepeatFieldBinding repeatFieldBinding = new RepeatFieldBinding();
            XmlNodeList xmlNodeLists = null;
            XmlDocument xmlDoc = null;
            XmlElement xmlElement = null;
            int minoccurss = 0;
            // TryParse overwrites these locals before they are stored, so a value that fails to
            // parse becomes 0, not the initial value.
            int maxoccurss = 100;
            try {
                xmlNodeLists = xml.SelectNodes("//bind[@nodeset='" + nodeName + "']");
                foreach (XmlNode node in xmlNodeLists) {
                    xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(node.OuterXml);
                    xmlElement = xmlDoc.DocumentElement;
                    // minoccurs is checked first, so a bind carrying both attributes sets only
                    // minoccurs; maxoccurs needs its own bind element.
                    if (xmlElement.HasAttribute("minoccurs")) {
                        Int32.TryParse(xmlElement.GetAttribute("minoccurs").ToString(), out minoccurss);
                        repeatFieldBinding.minoccurs = minoccurss;

                    } else {
                        if (xmlElement.HasAttribute("maxoccurs")) {
                            Int32.TryParse(xmlElement.GetAttribute("maxoccurs").ToString(), out maxoccurss);
                            repeatFieldBinding.maxoccurs = maxoccurss;
                        }
                    }
                }
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            } finally {
                if (xmlNodeLists != null) {
                    xmlNodeLists = null;
                }
                if (xmlDoc != null) {
                    xmlDoc = null;
                }
                if (xmlElement != null) {
                    xmlElement = null;
                }
            }
            return repeatFieldBinding;
        }
        /// <summary>
        /// Getting child ColumnDetaild
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="parentName"></param>
        /// <param name="formversionid"></param>
        /// <returns></returns>
        private List<ColumnDetails> GetColumnDetails(XmlDocument xml, string parentName, string formversionid,string formName) {
            // Never null; any failure returns whatever columns were built before it.
            List<ColumnDetails> columnDetailsList = new List<ColumnDetails>();
            List<string> elementList = null;
            string controlType = string.Empty;
            ColumnDetails columns = null;
            try {
                elementList = new List<string>();
                // Column names come from the database, so the header order is the order of the
                // returned rows.
                elementList = GetRepeatColumns(formversionid, parentName, formName);
                foreach (string element in elementList) {
                    columns = new ColumnDetails();
                    columns.element = element;
                    columns.displayname = element;
                    // The same table/column path as GetRows, so headers and cells read the same
                    // bind elements.
                    columns.binding = GetBindings(xml, formName, parentName + "/" + element, out controlType);
                    columns.controltype = controlType;
                    columnDetailsList.Add(columns);
                }


            } catch (Exception ex) {
                errorlogger.logerror(ex);
            } finally {
                if (elementList != null) {
                    elementList = null;
                }
                if (columns != null) {
                    columns = null;
                }
            }
            return columnDetailsList;
        }
        /// <summary>
        /// Getting Repeatcolumns
        /// </summary>
        /// <param name="formversionid"></param>
        /// <param name="parentName"></param>
        /// <returns></returns>
        private List<string> GetRepeatColumns(string formversionid, string parentName, string formName) {
            List<string> stringList = new List<string>();
            DataSet dsRepeat = null;
            string strqry = string.Empty;
            
            try {
                dsRepeat = new DataSet();
                // Columns are matched on a parent value of the form "formName.tableName", for
                // example "Claims.items".
                strqry = "select element_id from " + this.obj_db.datadb + " form_parameter " + this.obj_db.nolock + " where parent='" + formName.Replace("'", "''") + "." + parentName.Replace("'", "''") + "'";
                this.obj_db.GetDataSet(strqry, out dsRepeat);
                // A result with no tables throws on Tables[0]; the catch logs it and an empty list
                // is returned.
                if (dsRepeat.Tables[0] != null && dsRepeat.Tables[0].Rows.Count > 0) {
                    foreach (DataRow row in dsRepeat.Tables[0].Rows) {
                        stringList.Add(row["element_id"].ToString());
                    }
                }
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            } finally {
                if (dsRepeat != null) {
                    // The DataSet is cleared and disposed on every path.
                    dsRepeat.Clear();
                    dsRepeat.Dispose();
                }
                dsRepeat = null;
            }
            return stringList;
        }
        /// <summary>
        /// Loads the view through a clientview that shares this object's db and user, runs it, and
        /// collects one column's values. Returns -1 when the view does not exist, otherwise the
        /// code from getviewdataset.
        /// </summary>
        private int GetAutocompleteListbyViewId(string viewId, string columnName, out List<string> autocompleteList) {
            autocompleteList = new List<string>();
            int iReturn = -1;
            Fendetec.Application.clientview obj_view = null;
            DataSet dsView = null;
            string objErrString = string.Empty;
            string outErrorString = string.Empty;
            try {
                obj_view = new clientview();
                obj_view.db = db;
                obj_view.loggedinuser= loggedinuser;
                // load only fills the object; ifexists must be checked before running the view.
                obj_view.load(viewId);
                if(obj_view.ifexists) {
                    dsView = new DataSet();
                    iReturn = obj_view.getviewdataset(true, 0, 0, ref objErrString, ref dsView, ref outErrorString);
                    // Rows are read only when the view ran with code 0 and returned at least one
                    // row; otherwise the list stays empty.
                    if(iReturn==0 && dsView.Tables[0]!=null && dsView.Tables[0].Rows.Count>0) {
                        foreach (DataRow row in dsView.Tables[0].Rows) {
                            // A column name the view does not return throws here; the catch logs
                            // it and the values collected so far stay in the list.
                            autocompleteList. Add( row[columnName].ToString());
                        }
                    }
                
                }
                } catch (Exception ex) {
                errorlogger.logerror(ex);
            } finally {
                if (obj_view != null) {
                    // Both the view object and the DataSet are released on every path.
                    obj_view.Dispose();
                }
                obj_view = null;
                if (dsView != null) {
                    dsView.Clear();
                    dsView.Dispose();
                }
                dsView = null;
            }
            return iReturn;
        }
        /// <summary>
        /// Getting auto complete list to from data base
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="autocompleteList"></param>
        /// <returns></returns>
        private int GetAutocompleteList(string tableName, string columnName, out List<string> autocompleteList) {
            // Returns -1 when a name fails the check or the query fails, otherwise the GetDataSet
            // code; the out list is created first, so it is never null.
            int iReturn = -1;
            autocompleteList = new List<string>();
            DataSet dsList = new DataSet();
            string strQry = string.Empty;
            try {
                // Both names are joined directly into the SQL text, so each must pass the
                // character check first; a failure returns -1 with an empty list.
                if (!IsSafeIdentifier(tableName) || !IsSafeIdentifier(columnName)) {
                    errorlogger.logmessage("GetAutocompleteList: invalid table or column name");
                    return iReturn;
                }
                // The alias lets the loop read the value as "columnName" whatever the real column
                // is called.
                strQry = "select " + columnName + " as columnName from " + this.obj_db.datadb + " " + tableName + " " + this.obj_db.nolock;
                iReturn = this.obj_db.GetDataSet(strQry, out dsList);
                if (iReturn == 0 && dsList.Tables[0] != null && dsList.Tables[0].Rows.Count > 0) {
                    foreach (DataRow row in dsList.Tables[0].Rows) {
                        autocompleteList.Add(row["columnName"].ToString());
                    }
                }
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            } finally {
                if (dsList != null) {
                    dsList.Clear();
                    dsList.Dispose();
                }
                dsList = null;
            }
            return iReturn;
        }
        /// <summary>
        /// Checks that a table or column name holds only identifier characters
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool IsSafeIdentifier(string name) {
            // Allows only letters, digits, underscore, dot and slash, and rejects null or empty
            // input; "f_Claims_V1" passes, "a b" and "x;y" fail.
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[A-Za-z0-9_./]+$");
        }
        /// <summary>
        /// Attributes
        /// </summary>
        /// <param name="attr"></param>
        /// <param name="fieldElement"></param>
        /// <returns></returns>
        public int SetAttribute(Attributes attr, ref XmlElement fieldElement) {
            // Returns 0 when the attribute is set and -1 when anything throws, for example an
            // invalid attribute name.
            int iReturn = -1;
            try {
                // The stored value is passed through decodexml before it is set on the element.
                string value = Fendetec.Util.glbfunctions.decodexml(attr.value);
                fieldElement.SetAttribute(attr.attribute, value);
                iReturn = 0;
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            }
            return iReturn;
        }
/// <summary>
/// Ceating single XML element for Json to XMl conversion
/// </summary>
/// <param name="field"></param>
/// <param name="instance"></param>
/// <param name="xmlDoc"></param>
/// <returns></returns>
        private int CreateSingleXmlElement(Field field, ref XmlElement instance, ref XmlDocument xmlDoc)
        {
            // Returns 0 once the element is appended and -1 if creating it throws, for example on
            // an element name that is not valid XML.
            int iReturn = -1;
            XmlElement generalElementNode = null;
            try {
                // Create node for general
                generalElementNode  = xmlDoc.CreateElement(field.element);
                List<Attributes> attributeList = new List<Attributes>();
                attributeList = field.attributes;
                if (attributeList != null) {
                    foreach (Attributes attributes in attributeList) {
                        // A failed attribute is logged and the loop goes on; it does not change
                        // the final return value.
                        iReturn = SetAttribute(attributes, ref generalElementNode);
                        if (iReturn != 0) {
                            errorlogger.logmessage("CreateSingleXmlElement: SetAttribute: Attibute not set:" + field.element);
                        }
                    }
                }
                attributeList = null;
                string value = field.value;
                // Setting InnerText escapes markup characters, so the value is stored as text and
                // not parsed as XML.
                generalElementNode.InnerText = value;
                // The new element becomes the last child of instance.
                instance.AppendChild(generalElementNode);
                iReturn = 0;
            } catch (Exception ex) {
                errorlogger.logerror(ex);
            }
            return iReturn;
        }
/// <summary>
/// Crreating single element from Json to XML
/// </summary>
/// <param name="doc_content"></param>
/// <param name="assetStructure"></param>
/// <returns></returns>
        public int CreateSingleElement(ref XmlDocument doc_content, AssetTypeStructure assetStructure)
        {
            // Used only to fill in the asset id and name for the version named in assetDetails.
            AssetTypeVersion objAssetTypeVsn = new AssetTypeVersion();
            int iReturn = -1;
            bool isUpdated = false;
            string assetTypeVersionId = string.Empty;
            int iLength = 0;
            try {
                // The incoming assetVersionId is treated as an asset type version id and looked up
                // as such.
                assetTypeVersionId = assetStructure.assetDetails.assetVersionId;
                //getting AssetTypeVersion from asset version id
                objAssetTypeVsn.db = this.db;
                objAssetTypeVsn.loggedinuser = this.loggedinuser;
                objAssetTypeVsn.load(assetTypeVersionId);
                // When the version is not found, assetId and assetName keep the values the caller
                // passed in.
                if(objAssetTypeVsn.ifexists) {
                    //getting values from created object added in technical tab
                    assetStructure.assetDetails.assetId = objAssetTypeVsn.assetid;
                    assetStructure.assetDetails.assetName = objAssetTypeVsn.assetname;
                } 
                //Loop for reading elempent from content.xml
                XmlNodeList modelInstanceList = doc_content.SelectNodes("/model/instance");
                iLength = modelInstanceList[0].ChildNodes.Count;
                // Each instance child is matched by name: assettypevid, assetversionname and
                // assetid take values from assetDetails, and any other name takes the value of the
                // first field with the same element name.
                for (int i = 0; i < iLength; i++) {
                    isUpdated = false;
                    string instanceNodeRef = modelInstanceList[0].ChildNodes[i].Name;
                    //Loop for getting structure from data object
                    for (int j=0; j< assetStructure.instance.Count; j++) {
                        if (assetStructure.instance[j].fields != null &&
                            assetStructure.instance[j].fields.Count > 0) {
                            for (int k = 0; k < assetStructure.instance[j].fields.Count; k++) {
                                if (instanceNodeRef == "assettypevid") {
                                    modelInstanceList[0].ChildNodes[i].InnerText = assetTypeVersionId;
                                    break;
                                }
                                if (instanceNodeRef == "assetversionname") {
                                    modelInstanceList[0].ChildNodes[i].InnerText = assetStructure.assetDetails.assetName;
                                    break;
                                }
                                if (instanceNodeRef == "assetid") {
                                    modelInstanceList[0].ChildNodes[i].InnerText = assetStructure.assetDetails.assetId;
                                    break;
                                }
                                //changing value for matching element
                                if (instanceNodeRef == assetStructure.instance[j].fields[k].element &&
                                    assetStructure.instance[j].fields[k].value != null && assetStructure.instance[j].fields[k].value != "") {
                                    modelInstanceList[0].ChildNodes[i].InnerText = assetStructure.instance[j].fields[k].value;
                                    // Setting isUpdated ends the search over later instance
                                    // entries, so the first non-empty match wins.
                                    isUpdated = true;
                                    break;
                                }

                            }
                            if (isUpdated) {
                                break;
                            }
                        }   
                    }
                }
                // 0 means no exception occurred, whether or not any element was changed.
                iReturn = 0;
            } catch (Exception ex) {
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return iReturn;
        }
        // for Creating Repeatd  Element for Content.xml
        public int RepeatFieldElement(ref XmlDocument doc_content, AssetTypeStructure assetStructure)
        {
            // Returns 0 when the loop finishes and -1 on an exception; per-attribute results from
            // SetAttribute do not affect the final value.
            int iReturn = -1;
            int iLength = 0;
            bool isUpdated = false;
            try {
                //Loop for repeated table elemnts
                XmlNodeList modelInstanceList = doc_content.SelectNodes("/model/instance");
                iLength = modelInstanceList[0].ChildNodes.Count;
                for (int i = 0; i < iLength; i++) {
                    isUpdated = false;
                    string instanceNodeRef = modelInstanceList[0].ChildNodes[i].Name;
                    //Loop for getting structure from data object
                    for (int j = 0; j < assetStructure.instance.Count; j++) {
                        if (assetStructure.instance[j].repeatfields != null &&
                            assetStructure.instance[j].repeatfields.Count > 0) {
                            foreach (RepeatedField repeatField in assetStructure.instance[j].repeatfields) {
                                string tableName = repeatField.tablename;
                                //Loop for  comapring xml element with data object
                                if (instanceNodeRef == tableName) {
                                   // Clearing InnerText removes every existing row, so the table's
                                   // rows are fully replaced, not merged.
                                   modelInstanceList[0].ChildNodes[i].InnerText = "";
                                    if (repeatField.rows != null && repeatField.rows.Count > 0) {
                                        foreach (Row row in repeatField.rows) {
                                            XmlElement tableRowNode = null;
                                                List<Field> colList = new List<Field>();
                                                // Each Row becomes a row element with its
                                                // attributes, and each column becomes a child
                                                // element named after col.element.
                                                tableRowNode = doc_content.CreateElement("row");
                                                if (row.attributes != null) {
                                                    foreach (Attributes attributes in row.attributes) {
                                                        iReturn = SetAttribute(attributes, ref tableRowNode);
                                                    }
                                                }
                                                colList = row.cols;
                                                if (colList != null) {
                                                    if (colList.Count > 0) {
                                                        foreach (Field col in colList) {
                                                            string colName = col.element;
                                                            XmlElement colValue = null;
                                                            colValue = doc_content.CreateElement(colName);
                                                            if (col.attributes != null && col.attributes.Count > 0) {
                                                                foreach (Attributes attributes in col.attributes) {
                                                                    iReturn = SetAttribute(attributes, ref colValue);
                                                                }
                                                            }
                                                            // The cell text is set as escaped text, like the
                                                            // single-field case.
                                                            colValue.InnerText = col.value;
                                                            tableRowNode.AppendChild(colValue);

                                                        }
                                                    }
                                               colList=null;
                                            }

                                            // A row is appended even when it has no columns,
                                            // giving an empty row element.
                                            modelInstanceList[0].ChildNodes[i].AppendChild(tableRowNode);

                                        }
                                    }
                                    // Set even when the table has no rows, so a matched table with
                                    // an empty row list is left cleared.
                                    isUpdated = true;
                                    break;

                                }
                            }
                            if (isUpdated) {
                                break;
                            }

                        }
                        // Stops scanning later instance entries once this child is written.
                        if (isUpdated) {
                            break;
                        }


                    }
                }
                iReturn = 0;
            } catch (Exception ex) {
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return iReturn;
        }

        #region IDisposable Support
        /// <summary>
        /// Only the disposing call clears the db and user references and sets the flag; a call from
        /// the finalizer changes nothing.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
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
        public void Dispose()
        {
            Dispose(true);
            // No finalizer run is needed after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs Dispose(false), which leaves every field as it is.
        /// </summary>
        ~XmlConversion()
        {
            Dispose(false);
        }
        #endregion
    }
}
