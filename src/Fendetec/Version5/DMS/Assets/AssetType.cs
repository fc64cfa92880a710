/*
 * Manages an application's asset types. It lists them, builds each new version's schema out of the
 * application's content form, rewrites field settings in a version's schema, and pages through a
 * version's fields. It also reads and writes a file's metadata against an asset version's schema.
 * The db and loggedinuser properties must be set before any call, because every query and every
 * helper object created here takes them. Schemas move through the class as follows: loadform reads
 * the form model, AddAssetType copies instance elements and their binds into a new model,
 * setproperties rewrites binds, fields and field turn a model back into MetadataFields, and
 * viewerdata turns those into viewer rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Fendetec.Artwork;
using Fendetec.DMS.SqlStorage;
using Fendetec.Util;
using Fendetec.Version5.Application;
using Fendetec.Version5.Object;
using Fendetec.Version5.Xml;

namespace Fendetec.Version5.DMS.Assets
{
    /// <summary>
    /// Asset types: the metadata schemas of an application's files. An asset type (asset_master) takes some fields of
    /// the application's content form (its parent form version, asset_parentversionid); each version of it
    /// (asset_version) keeps its schema as the form's model: the instance with the system elements and the chosen
    /// fields, and the binds (one setting a bind) of those fields. A file stored under an asset type keeps its values
    /// as form data of the content form (FileUpload, sqlfolder.addfile). Methods that return int give 0 when done and
    /// -1 when not.
    /// </summary>
    public class AssetType : IDisposable
    {
        #region variables
        /// <summary>
        /// Every query goes through this object, and its datadb and nolock texts are spliced into
        /// the SQL as the table prefix and table hint. It is null until db is set.
        /// </summary>
        private karomidb obj_db;
        /// <summary>
        /// Its user_kid seeds the ids made by getuniquenumber and fills created_by, so AddAssetType
        /// needs it set.
        /// </summary>
        private Fendetec.Security.user obj_user;
        /// <summary>The elements every asset type's instance holds, which the upload fills (XmlConversion.CreateSingleElement).</summary>
        private static readonly string[] str_systemelements = { "assetid", "assettypeid", "assettypevid", "assetversionname" };
        #endregion variables

        #region properties
        public karomidb db { get { return obj_db; } set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { get { return obj_user; } set { obj_user = value; } }
        #endregion properties

        #region asset types
        /// <summary>The asset types of an application, each at its current version.</summary>
        public response<List<Assets>> GetAssetTypes(string applicationId)
        {
            response<List<Assets>> resp = new response<List<Assets>>();
            DataSet obj_ds = null;
            // The list is created before the query, so a failed query still hands back an empty
            // list rather than null.
            resp.data = new List<Assets>();
            // The join on currentversionno yields one row for each asset type, at its current
            // version. issystem=0 leaves out system asset types, and the rows are sorted by the
            // version's name.
            if (obj_db.GetDataSet("select " + assetcolumns + " from " + obj_db.datadb + "asset_master" + obj_db.nolock + "inner join " + obj_db.datadb + "asset_version" + obj_db.nolock +
                "on asset_version.assetid=asset_master.assetid and asset_version.versionno=asset_master.currentversionno where asset_master.applicationid=@p0 and asset_master.tenant_id=@p1 and asset_master.issystem=0 order by asset_version.assetname",
                out obj_ds, applicationId, obj_db.tenantid) != 0)
            {
                resp.requeststatus = status.error;
                resp.errormessage = "Error while getting asset types";
                return resp;
            }
            // Each row becomes an Assets through toassets, in the query's name order.
            foreach (DataRow obj_row in obj_ds.Tables[0].Rows)
            {
                resp.data.Add(toassets(obj_row));
            }
            resp.requeststatus = status.ok;
            return resp;
        }

        /// <summary>
        /// The current version of asset type assetId as the structure an upload fills: the asset and its fields, with
        /// their bindings (fileName is the asset type's name).
        /// </summary>
        public AssetTypeStructure GetLatestAssetType(string assetId, out string fileName)
        {
            // fileName stays empty on every path that returns null.
            fileName = string.Empty;
            DataSet obj_ds = null;
            // This is the same join as GetAssetTypes, with schemaxml added. A failed query, or an
            // assetId unknown for this tenant, gives null.
            if (obj_db.GetDataSet("select " + assetcolumns + ", asset_version.schemaxml from " + obj_db.datadb + "asset_master" + obj_db.nolock + "inner join " + obj_db.datadb + "asset_version" + obj_db.nolock +
                "on asset_version.assetid=asset_master.assetid and asset_version.versionno=asset_master.currentversionno where asset_master.assetid=@p0 and asset_master.tenant_id=@p1", out obj_ds, assetId, obj_db.tenantid) != 0 || obj_ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            AssetTypeStructure obj_structure = new AssetTypeStructure();
            obj_structure.assetDetails = toassets(obj_ds.Tables[0].Rows[0]);
            // The name comes from asset_version.assetname, so it is the current version's name.
            fileName = obj_structure.assetDetails.assetName;
            XmlConversion obj_conversion = new XmlConversion();
            obj_conversion.db = obj_db;
            obj_conversion.loggedinuser = obj_user;
            Fieldset obj_fieldset = null;
            // XmlConversion turns the stored schema into a Fieldset, read against the parent form
            // version. A nonzero return gives null.
            if (obj_conversion.XmlToJsonConversion(obj_ds.Tables[0].Rows[0]["schemaxml"].ToString(), obj_structure.assetDetails.parentFormVid, out obj_fieldset) != 0)
            {
                return null;
            }
            // The structure's instance list gets exactly one fieldset, the one built from the
            // current version's schema.
            obj_structure.instance.Add(obj_fieldset);
            obj_conversion.Dispose();
            return obj_structure;
        }

        /// <summary>The fields of an application's content form that an asset type can take.</summary>
        public response<MasterFormFields> GetMasterAssetFields(string applicationId)
        {
            response<MasterFormFields> resp = new response<MasterFormFields>();
            string str_contenttypeid, str_formversionid, str_formname;
            XmlDocument obj_form = null;
            applicationsetting obj_setting = new applicationsetting();
            obj_setting.db = obj_db;
            obj_setting.loggedinuser = obj_user;
            // Its return is not checked. A failed lookup only shows up when loadform finds no form
            // for the id it produced.
            obj_setting.GetApplicationContentType(applicationId, out str_contenttypeid, out str_formversionid);
            obj_setting.Dispose();
            if (loadform(str_formversionid, out obj_form, out str_formname) != 0)
            {
                resp.requeststatus = status.error;
                resp.errormessage = "Error while Getting MasterAssetFields";
                return resp;
            }
            resp.data = new MasterFormFields();
            resp.data.applicationId = applicationId;
            resp.data.contentTypeId = str_contenttypeid;
            resp.data.formVersionId = str_formversionid;
            // The fields come from the whole form instance, with the system elements left out by
            // fields().
            resp.data.fieldList = fields(obj_form, str_formname);
            // These are the property names that setproperties understands, and so the ones
            // UpdateFieldProperty can be given.
            resp.data.propertyList = new List<string> { "displayname", "elementType", "isMandatory", "uniqueField", "length", "maxLength", "facetName", "ismultiValue" };
            resp.data.totalCount = resp.data.fieldList.Count;
            resp.requeststatus = status.ok;
            return resp;
        }

        /// <summary>
        /// Adds an asset type with the fields of fieldList (or, with actionToPerform update and assetId, a new version
        /// of that asset type). Its schema takes from the content form the system elements and the chosen fields with
        /// their binds; a field's displayname, isMandatory, uniqueField, length and maxLength, where given, replace
        /// the form's. The answer carries the new asset id and version id.
        /// </summary>
        public response<MasterFormFields> AddAssetType(MasterFormFields assetFields)
        {
            response<MasterFormFields> resp = new response<MasterFormFields>();
            resp.data = assetFields;
            // Error is set before anything else, so every early return and the catch report an
            // error; only the success path switches it to ok.
            resp.requeststatus = status.error;
            try
            {
                string str_contenttypeid = assetFields.contentTypeId, str_formversionid = assetFields.formVersionId, str_formname;
                // A form version sent by the client is used as it is, together with the client's
                // contentTypeId. Otherwise both come from the application's content type.
                if (string.IsNullOrEmpty(str_formversionid))
                {
                    applicationsetting obj_setting = new applicationsetting();
                    obj_setting.db = obj_db;
                    obj_setting.loggedinuser = obj_user;
                    obj_setting.GetApplicationContentType(assetFields.applicationId, out str_contenttypeid, out str_formversionid);
                    obj_setting.Dispose();
                }
                XmlDocument obj_form = null;
                // A blank name, a missing field list and a form that cannot be loaded all give the
                // same error.
                if (string.IsNullOrWhiteSpace(assetFields.assetName) || assetFields.fieldList == null || loadform(str_formversionid, out obj_form, out str_formname) != 0)
                {
                    resp.errormessage = "Error while Adding AssetType";
                    return resp;
                }
                XmlDocument obj_schema = new XmlDocument();
                // A bare skeleton. DocumentElement.FirstChild is the empty instance that the
                // copied elements go into below.
                obj_schema.LoadXml("<model><instance/></model>");
                // A form model without an instance element makes the lambdas below throw, and the
                // catch turns that into the error response.
                XmlNode obj_forminstance = obj_form.SelectSingleNode("//instance");
                // The system elements come first, in their fixed order, but only those the form's
                // instance actually has.
                List<string> str_elements = str_systemelements.Where(e => obj_forminstance.SelectSingleNode(e) != null).ToList();
                // The chosen field ids follow in the client's order. Null ids, ids the form's
                // instance lacks, and ids already among the system elements are skipped.
                str_elements.AddRange(assetFields.fieldList.Select(f => f.elementId).Where(e => !str_elements.Contains(e) && e != null && obj_forminstance.SelectSingleNode(e) != null));
                foreach (string str_element in str_elements)
                {
                    // ImportNode with deep=true copies the element from the form document together
                    // with its children, so a repeated group arrives with its row and column
                    // elements.
                    obj_schema.DocumentElement.FirstChild.AppendChild(obj_schema.ImportNode(obj_forminstance.SelectSingleNode(str_element), true));
                    foreach (XmlNode obj_bind in obj_form.SelectNodes("//bind"))
                    {
                        // A bind without a nodeset attribute is read as "" and so never matches an
                        // element.
                        string str_nodeset = obj_bind.Attributes["nodeset"] == null ? "" : obj_bind.Attributes["nodeset"].Value;
                        // The "/" keeps element "name" from taking the binds of "namefull" while
                        // still taking "name/first". Example: element "authors" matches nodesets
                        // "authors" and "authors/role", but not "authorsx".
                        if (str_nodeset == str_element || str_nodeset.StartsWith(str_element + "/"))
                        {
                            // Binds are appended to the model root after the instance, next to it,
                            // as they are in the form.
                            obj_schema.DocumentElement.AppendChild(obj_schema.ImportNode(obj_bind, true));
                        }
                    }
                }
                // elementType, facetName and ismultiValue are not on this list, so a new version
                // always keeps the form's binds for those.
                List<string> str_properties = new List<string> { "displayname", "isMandatory", "uniqueField", "length", "maxLength" };
                // Only fields that made it into the schema get their settings rewritten.
                foreach (MetadataFields obj_field in assetFields.fieldList.Where(f => str_elements.Contains(f.elementId)))
                {
                    // given() counts a flag only when it is true. So an unchecked isMandatory
                    // leaves the form's required bind in place, while a checked one replaces it.
                    setproperties(obj_schema, obj_field, str_properties.Where(p => given(obj_field, p)).ToList());
                }

                string str_assetid = assetFields.assetId;
                // A new asset type starts at version 1. The update path below overwrites this
                // value.
                int int_versionno = 1;
                int int_return;
                // On update, the stored version number is raised by one and the master is renamed.
                // A new version row is still inserted below, just as for a new type.
                if (assetFields.actionToPerform == (int)action.update && !string.IsNullOrEmpty(str_assetid))
                {
                    string str_versionno = "";
                    // The return is not checked. An unknown assetId leaves str_versionno as "",
                    // TryParse fails, and the error is returned before anything is written.
                    obj_db.GetSingleValue("select currentversionno from " + obj_db.datadb + "asset_master" + obj_db.nolock + "where assetid=@p0 and tenant_id=@p1", 0, ref str_versionno, str_assetid, obj_db.tenantid);
                    if (!int.TryParse(str_versionno, out int_versionno))
                    {
                        resp.errormessage = "Error while Adding AssetType";
                        return resp;
                    }
                    int_versionno++;
                    // currentversionno now names the version row inserted below, which is what the
                    // join in GetAssetTypes and GetLatestAssetType relies on.
                    int_return = obj_db.Execute("update " + obj_db.datadb + "asset_master set assetname=@p0, currentversionno=@p1 where assetid=@p2", assetFields.assetName, int_versionno, str_assetid);
                }
                else
                {
                    // New ids come from getuniquenumber, seeded with the user's id.
                    str_assetid = glbfunctions.getuniquenumber(obj_user.user_kid);
                    // New rows get issystem 0, so GetAssetTypes lists them. indexAsset and
                    // isSearch default to "0" when null. The parent form version and content type
                    // are those worked out above.
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "asset_master (assetid, assetname, applicationid, currentversionno, issystem, active, indexasset, issearch, scope_objecttype, scope_objectid, asset_parentversionid, content_typeid, tenant_id) " +
                        "values (@p0, @p1, @p2, 1, 0, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                        str_assetid, assetFields.assetName, assetFields.applicationId, assetFields.assetActiveStatus, assetFields.indexAsset ?? "0", assetFields.isSearch ?? "0", assetFields.assetScopeType, assetFields.assetScopeTypeId, str_formversionid, str_contenttypeid, obj_db.tenantid);
                }
                // The version id is generated even when the master write failed, but it is used
                // only when int_return is 0.
                string str_versionid = glbfunctions.getuniquenumber(obj_user.user_kid);
                if (int_return == 0)
                {
                    // The version row stores the built schema's OuterXml with the same versionno
                    // as the master's currentversionno.
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "asset_version (assetid, versionid, versionno, assetname, schemaxml, applicationid, tenantid, created_by, created_date) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, getdate())",
                        str_assetid, str_versionid, int_versionno, assetFields.assetName, obj_schema.OuterXml, assetFields.applicationId, obj_db.tenantid, obj_user.user_kid);
                }
                // On success the ids are written back into assetFields, which is the same object
                // as resp.data, so the caller sees them.
                if (int_return == 0)
                {
                    assetFields.assetId = str_assetid;
                    assetFields.assetVId = str_versionid;
                    assetFields.formVersionId = str_formversionid;
                    assetFields.contentTypeId = str_contenttypeid;
                    resp.requeststatus = status.ok;
                }
                else
                {
                    resp.errormessage = "Error while Adding AssetType";
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown from the XML steps, is logged and answered
                // with the error response.
                errorlogger.logerror(ex, "AssetType.AddAssetType");
                resp.errormessage = "Error while Adding AssetType";
            }
            return resp;
        }

        /// <summary>
        /// Sets, in the schema of asset version assetVersionId, the properties fieldProperties (names of MetadataFields
        /// members: displayname, elementType, isMandatory, uniqueField, length, maxLength, facetName, ismultiValue) of
        /// each field of fields to the field's values.
        /// </summary>
        public int UpdateFieldProperty(string applicationId, string assetVersionId, List<MetadataFields> fields, List<string> fieldProperties)
        {
            try
            {
                string str_schema = "";
                // The schema is looked up by version id, limited to this application and tenant. A
                // missing or empty schema, or a null fields list, gives -1 before anything
                // changes.
                if (obj_db.GetSingleValue("select schemaxml from " + obj_db.datadb + "asset_version" + obj_db.nolock + "where versionid=@p0 and applicationid=@p1 and tenantid=@p2", 0, ref str_schema, assetVersionId, applicationId, obj_db.tenantid) != 0 || str_schema == "" || fields == null)
                {
                    return -1;
                }
                XmlDocument obj_schema = new XmlDocument();
                // With no resolver, loading the stored XML fetches no external DTDs or entities.
                obj_schema.XmlResolver = null;
                obj_schema.LoadXml(str_schema);
                foreach (MetadataFields obj_field in fields)
                {
                    // A null fieldProperties acts as an empty list, so the schema is written back
                    // unchanged.
                    setproperties(obj_schema, obj_field, fieldProperties ?? new List<string>());
                }
                // The method's result is Execute's result: 0 when the update ran.
                return obj_db.Execute("update " + obj_db.datadb + "asset_version set schemaxml=@p0 where versionid=@p1", obj_schema.OuterXml, assetVersionId);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "AssetType.UpdateFieldProperty");
                return -1;
            }
        }

        /// <summary>Makes asset type assetId active (1) or inactive (0).</summary>
        public int UpdateAssetStatus(string assetId, int activeStatus)
        {
            string str_count = "";
            // A count of "0" (an unknown id, or one belonging to another tenant) gives -1 without
            // updating.
            if (obj_db.GetSingleValue("select count(*) from " + obj_db.datadb + "asset_master" + obj_db.nolock + "where assetid=@p0 and tenant_id=@p1", 0, ref str_count, assetId, obj_db.tenantid) != 0 || str_count == "0")
            {
                return -1;
            }
            // activeStatus is stored as given; the code does not check that it is 0 or 1.
            return obj_db.Execute("update " + obj_db.datadb + "asset_master set active=@p0 where assetid=@p1", activeStatus, assetId);
        }

        /// <summary>
        /// The fields of asset version assetVersionId, a page of them for a table: those whose id or name holds the
        /// search value, ordered by the first order's column (0 id, 1 name, 2 type), from start, length of them (all
        /// when length is 0); totalCount is the number found and draw is echoed.
        /// </summary>
        public int GetAssetViewFields(AssetFields assetFields, out MasterFormFields fields)
        {
            // fields is never null, even when -1 is returned.
            fields = new MasterFormFields();
            DataSet obj_ds = null;
            // A null assetFields short-circuits before its members are read. The join goes by
            // assetid only, so any version can be shown, not just the current one.
            if (assetFields == null || obj_db.GetDataSet("select " + assetcolumns + ", asset_version.schemaxml from " + obj_db.datadb + "asset_version" + obj_db.nolock + "inner join " + obj_db.datadb + "asset_master" + obj_db.nolock +
                "on asset_master.assetid=asset_version.assetid where asset_version.versionid=@p0 and asset_version.tenantid=@p1", out obj_ds, assetFields.assetVersionId, obj_db.tenantid) != 0 || obj_ds.Tables[0].Rows.Count == 0)
            {
                return -1;
            }
            Assets obj_asset = toassets(obj_ds.Tables[0].Rows[0]);
            XmlDocument obj_schema = new XmlDocument();
            obj_schema.XmlResolver = null;
            obj_schema.LoadXml(obj_ds.Tables[0].Rows[0]["schemaxml"].ToString());
            XmlDocument obj_form;
            string str_formname;
            // The form is loaded only for its name, and the return is ignored; on failure
            // str_formname stays "".
            loadform(obj_asset.parentFormVid, out obj_form, out str_formname);
            // this. is needed because the out parameter named fields hides the method of the same
            // name.
            IEnumerable<MetadataFields> obj_fields = this.fields(obj_schema, str_formname);
            // A null search or null value becomes "", which matches every field.
            string str_search = assetFields.search == null ? "" : (assetFields.search.value ?? "").ToLower();
            // The search is a case-insensitive substring match on the id or the display name.
            // Example: "tit" matches the id "doc_title" and the display name "Title".
            obj_fields = obj_fields.Where(f => str_search == "" || (f.elementId ?? "").ToLower().Contains(str_search) || (f.displayname ?? "").ToLower().Contains(str_search));
            if (assetFields.order != null && assetFields.order.Count > 0)
            {
                // Only the first order entry is used. Column 1 sorts by displayname, 2 by
                // elementType, and any other value by elementId.
                Func<MetadataFields, string> obj_key = f => assetFields.order[0].column == 1 ? f.displayname : assetFields.order[0].column == 2 ? f.elementType : f.elementId;
                // Only the exact text "desc" sorts descending; anything else sorts ascending.
                obj_fields = assetFields.order[0].dir == "desc" ? obj_fields.OrderByDescending(obj_key) : obj_fields.OrderBy(obj_key);
            }
            List<MetadataFields> obj_found = obj_fields.ToList();
            // A negative start counts as 0, and a length of 0 or less takes everything. Example:
            // with 25 found, start 20 and length 10, 5 fields are returned.
            fields.fieldList = obj_found.Skip(Math.Max(assetFields.start, 0)).Take(assetFields.length > 0 ? assetFields.length : obj_found.Count).ToList();
            // totalCount is the number left after the search filter and before paging.
            fields.totalCount = obj_found.Count;
            fields.draw = assetFields.draw;
            fields.assetId = obj_asset.assetId;
            fields.assetVId = obj_asset.assetVersionId;
            fields.assetName = obj_asset.assetName;
            fields.applicationId = obj_asset.applicationId;
            fields.formVersionId = obj_asset.parentFormVid;
            fields.contentTypeId = obj_asset.contentTypeId;
            fields.assetActiveStatus = obj_asset.active;
            return 0;
        }
        #endregion asset types

        #region file metadata
        /// <summary>
        /// The metadata of a file (objectType 2002) or of one of its versions (2010) under asset version assetVId:
        /// the file's details and, for each field of the asset type, its name, its values (one a row for the columns
        /// of a repeated group), its display name, type and settings; securityAccess is the user's DMS rights on
        /// the file's box.
        /// </summary>
        public response<AssetSmarttag> GetAssetFileDetails(string fileId, string assetVId, string fileVersionId, string objectType, bool isWorkflow)
        {
            response<AssetSmarttag> resp = new response<AssetSmarttag>();
            resp.requeststatus = status.error;
            AssetSmarttag obj_tag = new AssetSmarttag { fileId = fileId, assetVId = assetVId, objectType = objectType, isWorkflow = isWorkflow };
            resp.data = obj_tag;
            // Only "2010" means a file version; any other objectType is read as a file, 2002.
            bool bool_version = objectType == "2010";
            WfFile obj_file;
            string str_metadataxml;
            XmlJson.JsonXmlConversion obj_conversion = new XmlJson.JsonXmlConversion();
            obj_conversion.db = obj_db;
            obj_conversion.loggedinuser = obj_user;
            // The id and type passed depend on bool_version, and isWorkflow picks "WORKFLOW" or
            // "DMS" as the source.
            int int_return = obj_conversion.GetFileDetails(bool_version ? fileVersionId : fileId, bool_version ? "2010" : "2002", isWorkflow ? "WORKFLOW" : "DMS", out obj_file, out str_metadataxml);
            obj_conversion.Dispose();
            AssetTypeVersion obj_asset = new AssetTypeVersion();
            obj_asset.db = obj_db;
            obj_asset.loggedinuser = obj_user;
            obj_asset.load(assetVId);
            // A nonzero return is checked first, so obj_file.ID is read only after GetFileDetails
            // reported success.
            if (int_return != 0 || string.IsNullOrEmpty(obj_file.ID) || !obj_asset.ifexists)
            {
                resp.errormessage = "Error in getting file details";
                return resp;
            }
            string str_formversionid, str_formname;
            // The form is loaded only for its name, which fields() passes on. The return of
            // loadform is ignored.
            obj_asset.GetFormVersion(out str_formversionid);
            XmlDocument obj_form;
            loadform(str_formversionid, out obj_form, out str_formname);
            obj_tag.fileId = obj_file.ID;
            // This is the file's current version id, even when a specific version was asked for.
            obj_tag.fileVersionId = obj_file.CurrentVersionID;
            obj_tag.formVersionId = str_formversionid;
            obj_tag.fileDetails = obj_file;
            obj_tag.metaData = new ViewerMetaData { metadatalist = new List<DmsViewerData>(), buttons = new List<ViewerButtons>() };

            XmlDocument obj_schema = new XmlDocument();
            obj_schema.XmlResolver = null;
            // The asset version's schema decides which fields appear. The values come from the
            // file's own metadata XML.
            obj_schema.LoadXml(obj_asset.schemaxml);
            // When the file has no metadata, obj_values is null and every value below becomes "".
            XmlNode obj_values = instance(str_metadataxml);
            foreach (MetadataFields obj_field in fields(obj_schema, str_formname))
            {
                if (!obj_field.isRepeatField)
                {
                    // A plain field gets a single value: the InnerText of the instance element of
                    // the same name, or "" when that element is missing.
                    XmlNode obj_value = obj_values == null ? null : obj_values.SelectSingleNode(obj_field.elementId);
                    obj_tag.metaData.metadatalist.Add(viewerdata(obj_field, new List<string> { obj_value == null ? "" : obj_value.InnerText }, ""));
                    continue;
                }
                // A repeated group yields one viewer entry for each column. Each entry's value
                // list holds one entry per group row, with parent set to the group's id.
                foreach (MetadataFields obj_column in obj_field.repeatFields.columnList)
                {
                    List<string> str_values = new List<string>();
                    XmlNode obj_group = obj_values == null ? null : obj_values.SelectSingleNode(obj_field.elementId);
                    // A missing group node gives no rows, so each column gets an empty value list.
                    foreach (XmlNode obj_row in obj_group == null ? (IEnumerable<XmlNode>)new XmlNode[0] : obj_group.ChildNodes.Cast<XmlNode>())
                    {
                        XmlNode obj_cell = obj_row.SelectSingleNode(obj_column.elementId);
                        // Example: group "authors" with 2 rows and columns name and role gives two
                        // entries, each with 2 values, and "" where a row lacks that cell.
                        str_values.Add(obj_cell == null ? "" : obj_cell.InnerText);
                    }
                    obj_tag.metaData.metadatalist.Add(viewerdata(obj_column, str_values, obj_field.elementId));
                }
            }
            sqlfile obj_sqlfile = new sqlfile();
            obj_sqlfile.db = obj_db;
            obj_sqlfile.loggedinuser = obj_user;
            // The file row is loaded only to find its box, whose rights are read next.
            obj_sqlfile.load(obj_file.ID);
            DataSet obj_security = null;
            int int_rights = 0;
            Security.MetadataSecurity obj_metadatasecurity = new Security.MetadataSecurity();
            obj_metadatasecurity.db = obj_db;
            obj_metadatasecurity.loggedinuser = obj_user;
            // The rights are those of the box the file is stored in, not of the file alone.
            obj_metadatasecurity.GetNonMetadataSecurityCollection(obj_sqlfile.boxid, out obj_security, out int_rights);
            obj_metadatasecurity.Dispose();
            obj_sqlfile.Dispose();
            obj_tag.securityAccess = int_rights;
            resp.requeststatus = status.ok;
            return resp;
        }

        /// <summary>
        /// Saves the values of metaData.metadatalist as the metadata of the file: each field's first value into its
        /// element, and the values of the columns of a repeated group (parent) as the group's rows, one a value. The
        /// file's form data and its current version's metadata then hold them (FileUpload.UpdateMetaDataOnly).
        /// </summary>
        public response<AssetSmarttag> SaveMetaData(AssetSmarttag smarttag, WfFile fileView)
        {
            response<AssetSmarttag> resp = new response<AssetSmarttag>();
            resp.data = smarttag;
            resp.requeststatus = status.error;
            // The error message is preset and cleared only on success, so every early return
            // reports it.
            resp.errormessage = "Error in saving metadata";
            if (fileView == null || smarttag.metaData == null || smarttag.metaData.metadatalist == null)
            {
                return resp;
            }
            sqlfile obj_file = new sqlfile();
            obj_file.db = obj_db;
            obj_file.loggedinuser = obj_user;
            // The current metadata is read from the stored file, not taken from the client. An
            // unknown file, or metadata with no instance, gives the error.
            obj_file.load(fileView.ID);
            XmlNode obj_instance = obj_file.ifexists ? instance(obj_file.metadataxml) : null;
            obj_file.Dispose();
            if (obj_instance == null)
            {
                return resp;
            }
            // Plain fields: the values are joined by commas into the element of that name.
            // Example: ["a","b"] becomes "a,b". Names the instance lacks, and null values, leave
            // the instance untouched.
            foreach (DmsViewerData obj_data in smarttag.metaData.metadatalist.Where(d => string.IsNullOrEmpty(d.parent)))
            {
                XmlNode obj_node = obj_instance.SelectSingleNode(obj_data.name);
                if (obj_node != null && obj_data.value != null)
                {
                    obj_node.InnerText = string.Join(",", obj_data.value);
                }
            }
            // Repeated groups: entries are grouped by parent, and each group's rows are rebuilt
            // from scratch.
            foreach (IGrouping<string, DmsViewerData> obj_group in smarttag.metaData.metadatalist.Where(d => !string.IsNullOrEmpty(d.parent)).GroupBy(d => d.parent))
            {
                XmlNode obj_groupnode = obj_instance.SelectSingleNode(obj_group.Key);
                if (obj_groupnode == null)
                {
                    continue;
                }
                // The existing row element name is reused. A group with no rows gets rows named
                // "row".
                string str_rowname = obj_groupnode.FirstChild == null ? "row" : obj_groupnode.FirstChild.Name;
                // RemoveAll also drops the group element's attributes, not only its rows.
                obj_groupnode.RemoveAll();
                // The row count is that of the longest column. Example: name with 3 values and
                // role with 1 gives 3 rows, with role "" in rows 2 and 3.
                int int_rows = obj_group.Max(d => d.value == null ? 0 : d.value.Count);
                for (int i = 0; i < int_rows; i++)
                {
                    XmlNode obj_row = obj_groupnode.AppendChild(obj_instance.OwnerDocument.CreateElement(str_rowname));
                    foreach (DmsViewerData obj_column in obj_group)
                    {
                        // Every row gets one element for each column in the group, in list order.
                        obj_row.AppendChild(obj_instance.OwnerDocument.CreateElement(obj_column.name)).InnerText = obj_column.value != null && i < obj_column.value.Count ? obj_column.value[i] : "";
                    }
                }
            }
            FileUpload obj_upload = new FileUpload();
            obj_upload.db = obj_db;
            obj_upload.loggedinuser = obj_user;
            // The metadata update runs inside a transaction. It is committed on 0, and rolled back
            // only when transactionstatus is 1.
            obj_db.begintran();
            // The instance is wrapped in a model root, the same shape that instance() accepts.
            if (obj_upload.UpdateMetaDataOnly(fileView.ID, "2002", "<model>" + obj_instance.OuterXml + "</model>") == 0)
            {
                obj_db.committran();
                resp.requeststatus = status.ok;
                resp.errormessage = null;
            }
            else if (obj_db.transactionstatus == 1)
            {
                obj_db.rollbacktran();
            }
            obj_upload.Dispose();
            return resp;
        }

        /// <summary>
        /// The values stored for element elementName of form version formVersionId, each once: those that start with
        /// text when startsWith, else those that hold it (all when text is empty).
        /// </summary>
        public List<string> GetAutoSuggest(string elementName, string formVersionId, bool startsWith, string text)
        {
            List<string> str_values = new List<string>();
            string str_column = "";
            // The return is ignored. An unknown element leaves str_column as "", which fails the
            // dot test below.
            obj_db.GetSingleValue("select column_name from " + obj_db.datadb + "form_parameter" + obj_db.nolock + "where form_version_id=@p0 and element_id=@p1", 0, ref str_column, formVersionId, elementName);
            // column_name must read table.column, and the table is the part before the first dot.
            if (str_column.IndexOf('.') < 0)
            {
                return str_values;
            }
            DataSet obj_ds = null;
            string str_table = str_column.Substring(0, str_column.IndexOf('.'));
            // With startsWith the pattern is "text%", otherwise "%text%"; an empty text gives "%",
            // which matches every non-null value. Example: "ab" without startsWith matches "cab".
            if (obj_db.GetDataSet("select distinct " + str_column + " as value from " + obj_db.datadb + str_table + obj_db.nolock + "where " + str_column + " is not null and " + str_column + " like @p0 order by 1",
                out obj_ds, (startsWith ? "" : "%") + (text ?? "") + "%") == 0)
            {
                // distinct and order by 1 give each value once, sorted, and empty strings are
                // dropped.
                str_values = obj_ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["value"].ToString()).Where(v => v != "").ToList();
            }
            return str_values;
        }
        #endregion file metadata

        #region helpers
        private string assetcolumns
        {
            get
            {
                // assetname is read from the version row, so renames show per version.
                return "asset_master.assetid, asset_version.assetname, asset_version.versionid, asset_version.versionno, asset_master.applicationid, asset_master.asset_parentversionid, asset_master.content_typeid, asset_master.active";
            }
        }

        private static Assets toassets(DataRow obj_row)
        {
            Assets obj_asset = new Assets();
            obj_asset.assetId = obj_row["assetid"].ToString();
            obj_asset.assetName = obj_row["assetname"].ToString();
            obj_asset.assetVersionId = obj_row["versionid"].ToString();
            obj_asset.assetVersionNo = obj_row["versionno"].ToString();
            obj_asset.applicationId = obj_row["applicationid"].ToString();
            obj_asset.parentFormVid = obj_row["asset_parentversionid"].ToString();
            obj_asset.contentTypeId = obj_row["content_typeid"].ToString();
            // A non-numeric active column leaves active at 0.
            int.TryParse(obj_row["active"].ToString(), out obj_asset.active);
            return obj_asset;
        }

        /// <summary>The model of form version str_formversionid (form_version.form_model) and the form's name.</summary>
        private int loadform(string str_formversionid, out XmlDocument obj_form, out string str_formname)
        {
            obj_form = null;
            str_formname = "";
            DataSet obj_ds = null;
            // A null id is sent as "", so the query finds no row and -1 is returned instead of the
            // call failing on a null parameter.
            if (obj_db.GetDataSet("select form_model, form_name from " + obj_db.datadb + "form_version" + obj_db.nolock + "where version_id=@p0", out obj_ds, str_formversionid ?? "") != 0 || obj_ds.Tables[0].Rows.Count == 0)
            {
                return -1;
            }
            str_formname = obj_ds.Tables[0].Rows[0]["form_name"].ToString();
            obj_form = new XmlDocument();
            obj_form.XmlResolver = null;
            obj_form.LoadXml(obj_ds.Tables[0].Rows[0]["form_model"].ToString());
            return 0;
        }

        /// <summary>The instance of a model or instance XML (null when there is none).</summary>
        private static XmlNode instance(string str_xml)
        {
            if (string.IsNullOrEmpty(str_xml))
            {
                return null;
            }
            XmlDocument obj_xml = new XmlDocument();
            obj_xml.XmlResolver = null;
            obj_xml.LoadXml(str_xml);
            // Either an instance root or any document that contains an instance is accepted; the
            // first instance found is used.
            return obj_xml.DocumentElement.Name == "instance" ? obj_xml.DocumentElement : obj_xml.SelectSingleNode("//instance");
        }

        /// <summary>
        /// The fields of a model's instance, system elements left out, with the settings of their binds; an element
        /// with child elements is a repeated group whose columns are those of its first row.
        /// </summary>
        private List<MetadataFields> fields(XmlDocument obj_model, string str_formname)
        {
            List<MetadataFields> obj_fields = new List<MetadataFields>();
            XmlConversion obj_conversion = new XmlConversion();
            obj_conversion.db = obj_db;
            obj_conversion.loggedinuser = obj_user;
            // Only the direct children of the first instance are read. Text and comment nodes, and
            // system elements, are skipped.
            foreach (XmlNode obj_node in obj_model.SelectSingleNode("//instance").ChildNodes)
            {
                if (obj_node.NodeType != XmlNodeType.Element || str_systemelements.Contains(obj_node.Name))
                {
                    continue;
                }
                // A top-level field's nodeset is its own name, and it has no parent.
                MetadataFields obj_field = field(obj_conversion, obj_model, str_formname, obj_node.Name, obj_node.Name, "");
                // The group's first child element is taken as its row, and columns come from that
                // row alone, so a group element with no rows is shown as a plain field.
                XmlNode obj_row = obj_node.SelectSingleNode("*");
                if (obj_row != null)
                {
                    obj_field.isrepeat = true;
                    obj_field.isRepeatField = true;
                    obj_field.repeatFields = new RptFieldRow { columnList = new List<MetadataFields>() };
                    foreach (XmlNode obj_column in obj_row.SelectNodes("*"))
                    {
                        // A column's nodeset is "group/column", so GetBindings finds the column's
                        // own binds, and its parent is the group.
                        obj_field.repeatFields.columnList.Add(field(obj_conversion, obj_model, str_formname, obj_column.Name, obj_node.Name + "/" + obj_column.Name, obj_node.Name));
                    }
                }
                obj_fields.Add(obj_field);
            }
            obj_conversion.Dispose();
            return obj_fields;
        }

        private static MetadataFields field(XmlConversion obj_conversion, XmlDocument obj_model, string str_formname, string str_element, string str_nodeset, string str_parent)
        {
            string str_controltype;
            Bindings obj_binding = obj_conversion.GetBindings(obj_model, str_formname, str_nodeset, out str_controltype);
            return new MetadataFields
            {
                elementId = str_element,
                displayname = obj_binding.displayName == "" ? str_element : obj_binding.displayName,
                elementType = str_controltype,
                isMandatory = obj_binding.isMandatory,
                uniqueField = obj_binding.isUnique,
                length = obj_binding.length.ToString(),
                maxLength = obj_binding.maxlength.ToString(),
                facetName = obj_binding.classificationName,
                ismultiValue = obj_binding.multivalue,
                isrepeat = str_parent != "",
                parent = str_parent
            };
        }

        private static DmsViewerData viewerdata(MetadataFields obj_field, List<string> str_values, string str_parent)
        {
            int int_length;
            // A non-numeric maxLength gives length 0.
            int.TryParse(obj_field.maxLength, out int_length);
            return new DmsViewerData
            {
                name = obj_field.elementId,
                value = str_values,
                displayName = obj_field.displayname,
                type = obj_field.elementType,
                isrepeat = str_parent != "",
                parent = str_parent,
                config = new SmartTagConfig { isMandatory = obj_field.isMandatory, isrepeat = str_parent != "", ismultivalue = obj_field.ismultiValue, length = int_length, isHidden = obj_field.elementType.ToLower() == "hidden" }
            };
        }

        /// <summary>Whether the client gave property str_property of a field (a true flag or a text).</summary>
        private static bool given(MetadataFields obj_field, string str_property)
        {
            // Flags count only when true and texts only when non-empty. Any other property name is
            // never given, so AddAssetType never overrides it.
            switch (str_property)
            {
                case "isMandatory": return obj_field.isMandatory;
                case "uniqueField": return obj_field.uniqueField;
                case "displayname": return !string.IsNullOrEmpty(obj_field.displayname);
                case "length": return !string.IsNullOrEmpty(obj_field.length);
                case "maxLength": return !string.IsNullOrEmpty(obj_field.maxLength);
            }
            return false;
        }

        /// <summary>
        /// Writes properties str_properties of a field into the binds of obj_schema: each is one bind of the field's
        /// nodeset (a repeated group's column: "group/column"), replacing the field's bind of that setting; a flag
        /// that is false and an empty text remove it.
        /// </summary>
        private static void setproperties(XmlDocument obj_schema, MetadataFields obj_field, List<string> str_properties)
        {
            // Example: column "role" with parent "authors" gives nodeset "authors/role".
            string str_nodeset = string.IsNullOrEmpty(obj_field.parent) ? obj_field.elementId : obj_field.parent + "/" + obj_field.elementId;
            foreach (string str_property in str_properties)
            {
                string str_attribute = null, str_value = null;
                switch (str_property)
                {
                    case "displayname": str_attribute = "displayname"; str_value = obj_field.displayname; break;
                    case "elementType": str_attribute = "etype"; str_value = obj_field.elementType; break;
                    // Flags are written as the XPath "true()". A false flag gives null, so the old
                    // bind is removed and no new one is added.
                    case "isMandatory": str_attribute = "required"; str_value = obj_field.isMandatory ? "true()" : null; break;
                    case "uniqueField": str_attribute = "unique"; str_value = obj_field.uniqueField ? "true()" : null; break;
                    case "length": str_attribute = "length"; str_value = obj_field.length; break;
                    case "maxLength": str_attribute = "maxlength"; str_value = obj_field.maxLength; break;
                    case "facetName": str_attribute = "classification"; str_value = obj_field.facetName; break;
                    case "ismultiValue": str_attribute = "multivalue"; str_value = obj_field.ismultiValue ? "true()" : null; break;
                }
                if (str_attribute == null)
                {
                    continue;
                }
                // Only binds directly under /model match. Single quotes are stripped so the
                // nodeset fits the XPath literal. ToList is taken before removing so the removals
                // do not disturb the node list. A matched bind goes whole, with any other settings
                // it carried.
                foreach (XmlNode obj_bind in obj_schema.SelectNodes("/model/bind[@nodeset='" + str_nodeset.Replace("'", "") + "' and @" + str_attribute + "]").Cast<XmlNode>().ToList())
                {
                    obj_bind.ParentNode.RemoveChild(obj_bind);
                }
                if (!string.IsNullOrEmpty(str_value))
                {
                    // Each setting gets its own bind with a single attribute, appended at the end
                    // of the model.
                    XmlElement obj_bind = obj_schema.CreateElement("bind");
                    obj_bind.SetAttribute("nodeset", str_nodeset);
                    obj_bind.SetAttribute(str_attribute, str_value);
                    obj_schema.DocumentElement.AppendChild(obj_bind);
                }
            }
        }

        public void Dispose()
        {
            // Dispose only drops the references; it does not dispose the db or the user.
            obj_db = null;
            obj_user = null;
        }
        #endregion helpers
    }
}
