/*
 * Tests the DMS administration endpoints through the site's JSON API and checks each change in the
 * API answers and, where it matters, directly in the database through Site.Sql. Every call goes
 * through post, which signs in as the administrator once, keeps the session id in a static field,
 * and wraps the payload in the companyid/sessionid/data envelope. The names helper flattens
 * returned lists to "id:name" text so a whole list can be compared in one assertion. Tests find
 * the rows they add again by a unique name, and several remove them through the API or a finally
 * block.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>
    /// The DMS administration: J28 content types, J29 display fields, J30 browse settings, J31 convertors, J32
    /// profiles, J33 renditions, J35 asset-processor extensions, over the pick-lists of db/seed.sql.
    /// </summary>
    [Collection("site")]
    public class DmsAdminTests
    {
        /// <summary>
        /// Application that already has a content type named "Artwork"; the refusal test relies on
        /// this.
        /// </summary>
        private const string Artwork = "APP000000000000000000000000001";
        /// <summary>
        /// Application used for the display-field and browse-setting tests; browsefields always
        /// queries this one.
        /// </summary>
        private const string Labels = "APP000000000000000000000000002";
        /// <summary>
        /// Asset-processor id passed as processorid; the extension test expects it listed by the
        /// name "Images".
        /// </summary>
        private const string Images = "001YV85UMR3BJV34";
        /// <summary>
        /// Asset-processor id that convertors and profiles are attached to; GetProfilelists is also
        /// queried by it.
        /// </summary>
        private const string Pdf = "001YV85UMR3BJPDF";

        /// <summary>
        /// Static, so the sign-in is done once and reused by every test in the class, even though
        /// xUnit creates a new instance for each test.
        /// </summary>
        private static string session;

        /// <summary>
        /// Sends one API call. Signs in first if no session is cached yet, then wraps data in the
        /// request envelope and parses the JSON answer.
        /// </summary>
        private static JObject post(string action, string data)
        {
            if (session == null)
            {
                string location = new Browser().SignIn("admin", "Admin@123").Location;
                // Takes everything after the first "kid=" to the end of the redirect Location.
                // This works only while kid is the last parameter there.
                session = location.Substring(location.IndexOf("kid=") + 4);
            }
            // data is spliced into the JSON unescaped, so callers must pass valid JSON text: an
            // object, or a string built with quote.
            return JObject.Parse(new Browser().PostJson("api/" + action, "{\"companyid\":\"0001\",\"sessionid\":\"" + session + "\",\"data\":" + data + "}"));
        }

        /// <summary>
        /// Wraps text in double quotes to make a JSON string literal. No escaping is done, so any
        /// quotes inside must already be escaped, as rights does.
        /// </summary>
        private static string quote(string text)
        {
            return "\"" + text + "\"";
        }

        /// <summary>
        /// Joins the id and name of each list entry as "id:name", comma-separated, in the order the
        /// API returned them. For example, the two convertor entries give "0:All,CNV…:J31 stamp".
        /// </summary>
        private static string names(JToken list, string id, string name)
        {
            return string.Join(",", list.Select(i => i[id] + ":" + i[name]));
        }

        [Fact]
        public void ContentTypeWithAFieldAndViewsIsAddedToAnApplication()
        {
            // A fresh application and version make sure the application starts with no content
            // type; the finally block deletes both rows again.
            Site.Sql("insert into appl_master (appl_id, appl_name, disp_name, tenant_id) values ('APPJ28', 'Proofs', 'Proofs', 'T0001')");
            Site.Sql("insert into appl_version (version_id, appl_id) values ('APVJ28', 'APPJ28')");
            try
            {
                JObject apps = post("contenttype/contenttype/GetApplicationDetails", quote(""));
                // requeststatus is an int cast to the status enum, so a clean answer reads
                // "SUCCESS/" with an empty errormessage.
                Assert.Equal("SUCCESS/", ((Fendetec.Artwork.status)(int)apps["requeststatus"]) + "/" + apps["errormessage"]);
                Assert.Contains("APPJ28:Proofs", names(apps["data"], "applicationId", "applicationName"));
                Assert.Equal("", post("contenttype/contenttype/AddContentType", "{\"parentElements\":{\"applicationId\":\"APPJ28\"},\"name\":\"Proof\",\"description\":\"Proof sheets\",\"displayName\":\"Proof sheet\"}")["errormessage"].ToString());
                JObject has = post("contenttype/contenttype/HasContentType", quote("APPJ28"));
                // For an application that has a content type, HasContentType is expected to answer
                // errorcode 203005 together with the content type's fields.
                Assert.Equal("203005", has["errorcode"].ToString());
                Assert.Equal("Proof/Proof sheets/Proof sheet", has["data"]["name"] + "/" + has["data"]["description"] + "/" + has["data"]["displayName"]);

                JObject field = post("contenttype/contenttype/AddNewMetadataField", "{\"parentElements\":{\"applicationId\":\"APPJ28\"},\"field\":{\"name\":\"colour\",\"controltype\":\"textbox\",\"properties\":[{\"name\":\"displayname\",\"value\":\"Colour\"}],\"languages\":[{\"name\":\"de-DE\",\"value\":\"Farbe\"}]}}");
                Assert.Equal("SUCCESS", ((Fendetec.Artwork.status)(int)field["requeststatus"]).ToString());
                // Walks from the application through kb_appl_contenttype and kb_contenttype_items
                // to the form version that holds the content type's fields.
                string form = "select form_version.version_id from kb_appl_contenttype inner join kb_contenttype_items on kb_contenttype_items.content_typeid = kb_appl_contenttype.content_typeid inner join form_version on form_version.version_id = kb_contenttype_items.item_id where kb_appl_contenttype.application_id = 'APPJ28'";
                // Lists the form's elements sorted by element_id, adding ":display_name" only for
                // colour. The three built-in elements come first, then the new field carries the
                // "displayname" property value "Colour".
                Assert.Equal("assettypeid,assettypevid,assetversionname,colour:Colour", Site.Sql("select group_concat(element_id || case when element_id = 'colour' then ':' || display_name else '' end) from (select element_id, display_name from form_parameter where form_version_id = (" + form + ") order by element_id)"));
                // The de-DE translation is stored as a tag on the form version, keyed by the field
                // name.
                Assert.Equal("Farbe", Site.Sql("select tag_value from portal_globaltagbytag where object_id = (" + form + ") and tag_name = 'colour'"));
                // A field with no properties and an empty translation value is still accepted.
                Assert.Equal("SUCCESS", ((Fendetec.Artwork.status)(int)post("contenttype/contenttype/AddNewMetadataField", "{\"parentElements\":{\"applicationId\":\"APPJ28\"},\"field\":{\"name\":\"size\",\"controltype\":\"textbox\",\"properties\":[],\"languages\":[{\"name\":\"de-DE\",\"value\":\"\"}]}}")["requeststatus"]).ToString());

                // The first language entry has no name, which the test expects to fail the whole
                // request.
                JObject untranslated = post("contenttype/contenttype/AddNewMetadataField", "{\"parentElements\":{\"applicationId\":\"APPJ28\"},\"field\":{\"name\":\"shade\",\"controltype\":\"textbox\",\"properties\":[],\"languages\":[{\"value\":\"Ton\"},{\"name\":\"fr-FR\",\"value\":\"Teinte\"}]}}");
                Assert.Equal("GENERIC_FAILURE", ((Fendetec.Artwork.status)(int)untranslated["requeststatus"]).ToString());
                // Counts shade across all forms, so this proves that no partial field row was left
                // behind by the failed add.
                Assert.Equal("0", Site.Sql("select count(*) from form_parameter where element_id = 'shade'"));

                // A view selected with a null applicationVersionId is refused, while the same view
                // with a version is accepted below.
                Assert.Equal("GENERIC_FAILURE", ((Fendetec.Artwork.status)(int)post("contenttype/contenttype/AddDataset", "{\"applicationId\":\"APPJ28\",\"selectedItems\":[{\"viewId\":\"VIW000000000000000000000000001\",\"applicationVersionId\":null}]}")["requeststatus"]).ToString());
                Assert.Equal("SUCCESS", ((Fendetec.Artwork.status)(int)post("contenttype/contenttype/AddDataset", "{\"applicationId\":\"APPJ28\",\"selectedItems\":[{\"viewId\":\"VIW000000000000000000000000001\",\"applicationVersionId\":\"APV000000000000000000000000001\"}]}")["requeststatus"]).ToString());
                JObject datasets = post("contenttype/contenttype/GetDatasetMasterDetails", quote("APPJ28"));
                // The added view is reported with its view name.
                Assert.Equal("VIW000000000000000000000000001:My tasks", names(datasets["data"]["selectedItems"], "viewId", "viewName"));
                JObject master = post("contenttype/contenttype/GetMasterDetails", quote("APPJ28"));
                // Parameters of the first view, in the order the API returns them.
                Assert.Equal("package_id,definition_name,activity_name,package_createddate,workitem_id", string.Join(",", master["data"]["viewParamList"][0]["paramList"].Select(p => p["paramName"])));
                Assert.Equal(3, master["data"]["controlList"].Count());
            }
            finally
            {
                Site.Sql("delete from appl_master where appl_id = 'APPJ28'");
                Site.Sql("delete from appl_version where appl_id = 'APPJ28'");
            }
        }

        [Fact]
        public void ContentTypeIsRefusedForAnApplicationThatHasOneOrDoesNotExist()
        {
            // Row count taken before the two refused adds, so the check at the end shows that
            // neither one wrote a content type.
            string types = Site.Sql("select count(*) from kb_contenttypes");
            JObject second = post("contenttype/contenttype/AddContentType", "{\"parentElements\":{\"applicationId\":\"" + Artwork + "\"},\"name\":\"Second\"}");
            Assert.Equal("Application Already contains content type", second["errormessage"].ToString());
            Assert.NotEqual("SUCCESS", ((Fendetec.Artwork.status)(int)second["requeststatus"]).ToString());
            JObject missing = post("contenttype/contenttype/AddContentType", "{\"parentElements\":{\"applicationId\":\"APP000000000000000000000000999\"},\"name\":\"Second\"}");
            Assert.Equal("Application Doesn't Exists", missing["errormessage"].ToString());
            Assert.NotEqual("SUCCESS", ((Fendetec.Artwork.status)(int)missing["requeststatus"]).ToString());
            Assert.Equal(types, Site.Sql("select count(*) from kb_contenttypes"));
            // The existing content type of that application is unchanged after the refused second
            // add.
            Assert.Equal("Artwork", post("contenttype/contenttype/HasContentType", quote(Artwork))["data"]["name"].ToString());
        }

        [Fact]
        public void DisplayFieldsAreSavedListedAndDeleted()
        {
            // Tile display with two asset types. metadataId "brand,0" and position "1,2" are
            // pairs, and only their first parts, "brand" and "1", are expected back in the saved
            // lists.
            string tile = "{\"displayType\":1,\"assetTypeList\":[\"AST000000000000000000000000003\",\"AST000000000000000000000000004\"],\"metadataId\":\"brand,0\",\"position\":\"1,2\"}";
            // SaveDisplayField answers with a message text in data rather than a status code.
            Assert.Equal("Saved Successfully", post("displayfield/displayfield/SaveDisplayField", "{\"application\":{\"applicationId\":\"" + Labels + "\"},\"fields\":[" + tile + "]}")["data"].ToString());
            JObject saved = post("displayfield/displayfield/GetSavedDisplayFields", quote(Labels));
            JToken group = saved["data"]["tileView"].Single();
            Assert.Equal("AST000000000000000000000000003,AST000000000000000000000000004/brand/1", string.Join(",", group["assetList"]) + "/" + string.Join(",", group["metaDataList"]) + "/" + string.Join(",", group["positionList"]));
            // The common metadata offered for the application also lists assetversionname besides
            // brand.
            Assert.Equal("brand:Brand,assetversionname:Asset type", names(saved["data"]["allCommonMetaData"], "metaDataId", "metaDataName"));

            // Delete takes the same tile, under the singular key "field", and identifies it by its
            // content.
            Assert.Equal("Deleted Successfully", post("displayfield/displayfield/DeleteDisplayField", "{\"application\":{\"applicationId\":\"" + Labels + "\"},\"field\":" + tile + "}")["data"].ToString());
            // With the only tile removed, the tileView list comes back empty.
            Assert.Empty(post("displayfield/displayfield/GetSavedDisplayFields", quote(Labels))["data"]["tileView"]);
        }

        /// <summary>
        /// Builds a browse setting on a fixed form version with the fields brand (length 1) and
        /// description (length 2). ADD expects an empty id, UPDATE an existing one, and isDefault
        /// is "on" or "off".
        /// </summary>
        private static JObject browse(string application, string name, string action, string id, string isDefault)
        {
            return post("dms/BrowseSetting/AddBrowseSetting", "{\"type\":\"BrowseFieldsSetting\",\"data\":{\"formVersionId\":\"FRV000000000000000000000000001\",\"applicationId\":\"" + application + "\",\"browseId\":\"" + id + "\",\"browseName\":\"" + name + "\",\"actionToPerform\":\"" + action + "\",\"isDefault\":\"" + isDefault + "\",\"browseActiveStatus\":1,\"collectionID\":\"\",\"fieldList\":[{\"elementId\":\"brand\",\"length\":\"1\"},{\"elementId\":\"description\",\"length\":\"2\"}]}}");
        }

        private static JObject browsefields(string id)
        {
            return post("dms/BrowseSetting/GetBrowseFields", "{\"browseID\":\"" + id + "\",\"applicationID\":\"" + Labels + "\"}");
        }

        [Fact]
        public void BrowseSettingIsAddedUpdatedDeactivatedAndDeleted()
        {
            // An errorcode of "0" means accepted. The new id is not taken from the answer but read
            // back by its unique name.
            Assert.Equal("0", browse(Labels, "J30 by brand", "ADD", "", "off")["errorcode"].ToString());
            string id = Site.Sql("select browseid from kb_browse_setting where browsename = 'J30 by brand'");
            JObject fields = browsefields(id);
            // Each field is shown as "elementId:displayname:facetName"; both facet names equal
            // their element ids.
            Assert.Equal("brand:Brand:brand,description:Description:description", string.Join(",", fields["data"]["fieldList"].Select(f => f["elementId"] + ":" + f["displayname"] + ":" + f["facetName"])));

            Assert.Equal("0", browse(Labels, "J30 by brand and text", "UPDATE", id, "off")["errorcode"].ToString());
            // A browseStatus of "0" deactivates the setting without deleting it; the answer is not
            // checked here but through browsefields below.
            post("dms/BrowseSetting/UpdateBrowseStatus", "{\"browseID\":\"" + id + "\",\"browseStatus\":\"0\"}");
            fields = browsefields(id);
            // Checks the rename from the UPDATE and the status "0" from the deactivation together.
            Assert.Equal("J30 by brand and text:0", fields["data"]["browseName"] + ":" + fields["data"]["browseActiveStatus"]);

            post("dms/BrowseSetting/DeleteBrowseItem", quote(id));
            // After deletion, the lookup answers with this error message instead of fields.
            Assert.Equal("Browse setting doesnot exists", browsefields(id)["errormessage"].ToString());
        }

        [Fact]
        public void BrowseAddRefusesATakenNameOrASecondDefaultWhileUpdateKeepsItsOwn()
        {
            Assert.Equal("0", browse(Artwork, "J30 default", "ADD", "", "on")["errorcode"].ToString());
            string id = Site.Sql("select browseid from kb_browse_setting where browsename = 'J30 default'");
            // Adding the same name again is refused with errorcode 62.
            Assert.Equal("62", browse(Artwork, "J30 default", "ADD", "", "off")["errorcode"].ToString());
            // A second default setting with a new name is refused with errorcode 203005.
            Assert.Equal("203005", browse(Artwork, "J30 second", "ADD", "", "on")["errorcode"].ToString());
            // Updating the existing default, keeping its own name and default flag, is accepted.
            Assert.Equal("0", browse(Artwork, "J30 default", "UPDATE", id, "on")["errorcode"].ToString());
            // Exactly one row is left for the application, so neither refused add was stored and
            // the update added none.
            Assert.Equal("1", Site.Sql("select count(*) from kb_browse_setting where applicationid = @p0", Artwork));
        }

        [Fact]
        public void ConvertorIsAddedEditedListedAndDeleted()
        {
            // {0} and {1} are placeholders for the id and name. They are filled with Replace
            // because string.Format would reject the JSON braces.
            string convertor = "{\"type\":\"convertordetail\",\"data\":{\"convertorid\":\"{0}\",\"convertorname\":\"{1}\",\"documentid\":\"pdf\",\"processorid\":\"" + Pdf + "\",\"profileid\":\"0\",\"assettypeid\":\"0\",\"eventid\":\"20\",\"convertortype\":\"35\",\"repositoryid\":\"\",\"boxid\":\"\"}}";
            // An empty convertorid means add; the second identical add is refused as a duplicate.
            Assert.Equal("CONVERTOR_ADD_SUCCESS", post("dms/Convertor/AddConvertor", convertor.Replace("{0}", "").Replace("{1}", "J31 watermark"))["errormessage"].ToString());
            Assert.Equal("CONVERTOR_ALREADYEXISTS", post("dms/Convertor/AddConvertor", convertor.Replace("{0}", "").Replace("{1}", "J31 watermark"))["errormessage"].ToString());
            string id = Site.Sql("select convertor_id from kb_convertor where convertor_name = 'J31 watermark'");

            // The same endpoint with the existing id updates that convertor; here it renames it.
            Assert.Equal("CONVERTOR_UPDATE_SUCCESS", post("dms/Convertor/AddConvertor", convertor.Replace("{0}", id).Replace("{1}", "J31 stamp"))["errormessage"].ToString());
            // Convertors for document type "pdf" list the entry "0:All" first, then the renamed
            // convertor.
            Assert.Equal("0:All," + id + ":J31 stamp", names(post("dms/Rendition/getconvertorlists", quote("pdf"))["data"]["convertorlist"], "convertor_id", "convertor_name"));

            Assert.Equal("CONVERTOR_DELETE_SUCCESS", post("dms/Convertor/DeleteConvertor", quote(id))["errormessage"].ToString());
            // After the delete, only the "All" entry remains.
            Assert.Equal("0:All", names(post("dms/Rendition/getconvertorlists", quote("pdf"))["data"]["convertorlist"], "convertor_id", "convertor_name"));
        }

        [Fact]
        public void ProfileIsAddedListedDisabledAndDeleted()
        {
            // Profile template with {0} as the id and {1} as the EnableToggle value ("on" or
            // "off"), filled with Replace for the same reason as the convertor template.
            string profile = "{\"type\":\"profiledetail\",\"data\":{\"profileid\":\"{0}\",\"profilename\":\"J32 proof\",\"assetprocessorid\":\"" + Pdf + "\",\"content\":\"PROOF\",\"opacity\":30,\"horizontal\":\"center\",\"vertical\":\"middle\",\"EnableToggle\":\"{1}\"}}";
            Assert.Equal("PROFILE_ADD_SUCCESS", post("dms/Profile/addprofile", profile.Replace("{0}", "").Replace("{1}", "on"))["errormessage"].ToString());
            string id = Site.Sql("select profile_id from kb_profilemaster where profile_name = 'J32 proof'");
            // Enabled profiles of the processor are listed after the fixed entry "0:None".
            Assert.Equal("0:None," + id + ":J32 proof", names(post("dms/Convertor/GetProfilelists", quote(Pdf))["data"]["profilelist"], "profile_id", "profile_name"));
            // Settings are stored as XML text: opacity 30 is saved as textopacity.
            Assert.Contains("<content>PROOF</content><textopacity>30</textopacity>", Site.Sql("select settings from kb_profilemaster where profile_id = @p0", id));

            // Updating with EnableToggle "off" keeps the profile but drops it from the list below.
            Assert.Equal("PROFILE_UPDATE_SUCCESS", post("dms/Profile/addprofile", profile.Replace("{0}", id).Replace("{1}", "off"))["errormessage"].ToString());
            Assert.Equal("0:None", names(post("dms/Convertor/GetProfilelists", quote(Pdf))["data"]["profilelist"], "profile_id", "profile_name"));

            post("dms/Profile/deleteprofile", quote(id));
            Assert.Equal("0", Site.Sql("select count(*) from kb_profilemaster where profile_id = @p0", id));
        }

        /// <summary>
        /// Reads the rights a user access type has on a rendition as "permission:input/output"
        /// entries.
        /// </summary>
        private static string rights(string access, string rendition)
        {
            // The data is a JSON string whose text is itself JSON. The C# "\\\"" puts a \" into
            // the payload, so the server receives quoted JSON.
            JObject list = post("dms/Rendition/getfinegrainlist", quote("{\\\"accesstype\\\":\\\"" + access + "\\\",\\\"renditionid\\\":\\\"" + rendition + "\\\"}"));
            return string.Join(",", list["data"]["finegrainlist"].Select(r => r["permission_name"] + ":" + r["inputcontent"] + "/" + r["outputcontent"]));
        }

        [Fact]
        public void RenditionIsAddedWithItsContentPerEventAndDeleted()
        {
            // The view, download and share inputs and outputs set the rights; only downloadoutput
            // varies, through {1}. "viewintput" is the key name the endpoint takes.
            string rendition = "{\"type\":\"renditiondetail\",\"data\":{\"renditionid\":\"{0}\",\"renditionname\":\"J33 pdf\",\"documentid\":\"pdf\",\"convertorid\":\"CNV000000000000000000000000901\",\"useraccesstype\":\"2017\",\"viewerid\":\"VIW000000000000000000000000801\",\"renditiontype\":\"35\",\"viewintput\":\"1\",\"viewoutput\":\"2\",\"downloadinput\":\"1\",\"downloadoutput\":\"{1}\",\"shareinput\":\"2\",\"shareoutput\":\"2\",\"repositoryid\":\"\",\"boxid\":\"\"}}";
            Assert.Equal("RENDITION_ADD_SUCCESS", post("dms/Rendition/addrendition", rendition.Replace("{0}", "").Replace("{1}", "1"))["errormessage"].ToString());
            Assert.Equal("RENDITION_ALREADYEXISTS", post("dms/Rendition/addrendition", rendition.Replace("{0}", "").Replace("{1}", "1"))["errormessage"].ToString());
            string id = Site.Sql("select rendition_id from kb_rendition where rendition_name = 'J33 pdf'");
            // Queried with access type 2019, the rights are expected to mirror the template: view
            // 1/2, download 1/1, share 2/2.
            Assert.Equal("view:1/2,download:1/1,share:2/2", rights("2019", id));

            Assert.Equal("RENDITION_UPDATE_SUCCESS", post("dms/Rendition/addrendition", rendition.Replace("{0}", id).Replace("{1}", "2"))["errormessage"].ToString());
            // The update changed only downloadoutput from 1 to 2.
            Assert.Equal("view:1/2,download:1/2,share:2/2", rights("2019", id));

            Assert.Equal("Rendition Deleted successfully", post("dms/Rendition/deleterendition", quote(id))["errormessage"].ToString());
            // After the delete, all three permissions are still listed but with 0/0.
            Assert.Equal("view:0/0,download:0/0,share:0/0", rights("2019", id));
            // Deleting the same id again reports an error.
            Assert.Equal("Error occured while Deleting rendition", post("dms/Rendition/deleterendition", quote(id))["errormessage"].ToString());
        }

        [Fact]
        public void RenditionRightsFollowTheAccessOfTheUser()
        {
            // On the same rendition, access type 2016 sees view and share but no download, and
            // 2017 adds download.
            Assert.Equal("view:1/2,share:0/0", rights("2016", "REN000000000000000000000000901"));
            Assert.Equal("view:1/2,download:1/1,share:0/0", rights("2017", "REN000000000000000000000000901"));
            // An access type with no rights answers an empty list rather than an error.
            Assert.Empty(post("dms/Rendition/getfinegrainlist", quote("{\\\"accesstype\\\":\\\"2099\\\",\\\"renditionid\\\":\\\"REN000000000000000000000000901\\\"}"))["data"]["finegrainlist"]);
        }

        [Fact]
        public void AssetProcessorExtensionsAreReplacedAndOfferTheProcessor()
        {
            // Sets the extensions of the processor to one extension group id and the plain
            // extension "jpg"; the answer is not checked.
            post("dms/AssetProcessor/AddAssetExtension", "{\"type\":\"AssetprocessorExtensions\",\"data\":{\"processorid\":\"" + Images + "\",\"processorname\":\"Images\",\"selectExtension\":[{\"extension_id\":\"DGR000000000000000000000000902\"},{\"extension_id\":\"jpg\"}]}}");
            JObject extensions = post("dms/AssetProcessor/GetAssetprocessorExtensions", quote(Images));
            // The group is listed under its group name "Documents", while the plain extension is
            // listed under itself.
            Assert.Equal("DGR000000000000000000000000902:Documents,jpg:jpg", names(extensions["data"]["extensionlist"], "extension_id", "extension_name"));
            // A processor that handles jpg is offered after "0:All" for that extension, while png,
            // which it does not handle, gets only "All".
            Assert.Equal("0:All," + Images + ":Images", names(post("dms/Convertor/GetAssetprocessorlists", quote("jpg"))["data"]["assetprocessorlist"], "processor_id", "processor_name"));
            Assert.Equal("0:All", names(post("dms/Convertor/GetAssetprocessorlists", quote("png"))["data"]["assetprocessorlist"], "processor_id", "processor_name"));
        }
    }
}
