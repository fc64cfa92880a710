/*
 * Exercises the document store's asset type API over HTTP: multipart uploads with metadata for
 * each file, metadata edits read back, and asset types that are added, deactivated and have a
 * field renamed. Results are checked both in the JSON answers and in the database and storage
 * folder. stored maps a file name to its stored bytes, and the query in the upload test ties a
 * file to its form data row. upload and metadata build the same form fields the upload page posts,
 * and post wraps JSON data text in the session envelope.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>
    /// J16 upload files as assets, J17 a file's metadata, J27 asset types, over application APP…2 ("Labels") of
    /// db/seed.sql: its folder FLD…2, the asset types Carton (ASV…3) and Leaflet (ASV…4), and the upload right of
    /// jsmith's collection.
    /// </summary>
    [Collection("site")]
    public class DmsTests
    {
        private const string App = "APP000000000000000000000000002";
        private const string Carton = "ASV000000000000000000000000003";
        private const string Leaflet = "ASV000000000000000000000000004";
        /// <summary>
        /// The numeric ok status as text, matching how requeststatus reads back through ToString.
        /// </summary>
        private static readonly string Ok = ((int)Fendetec.Artwork.status.ok).ToString();

        private static string signin(string user, string password)
        {
            string location = new Browser().SignIn(user, password).Location;
            return location.Substring(location.IndexOf("kid=") + 4);
        }

        /// <summary>
        /// data is inserted as raw JSON text, so a plain string value must come already quoted, as
        /// LoadAssetType's application id does.
        /// </summary>
        private static JObject post(string session, string action, string data)
        {
            return JObject.Parse(new Browser().PostJson("api/dms/AssetType/" + action, "{\"companyid\":\"0001\",\"sessionid\":\"" + session + "\",\"data\":" + data + "}"));
        }

        /// <summary>
        /// One form instance with the given fields and repeat tables, tied to the application and
        /// the asset type; repeatfields defaults to an empty table list.
        /// </summary>
        private static string metadata(string assetVersion, string fields, string repeatfields = "[]")
        {
            return "{\"assetDetails\":{\"applicationId\":\"" + App + "\",\"assetVersionId\":\"" + assetVersion + "\"},\"instance\":[{\"fields\":" + fields + ",\"repeatfields\":" + repeatfields + "}]}";
        }

        /// <summary>Posts the files (name, content, metadata) as the upload form does.</summary>
        private static JObject upload(string session, params Tuple<string, byte[], string>[] files)
        {
            // For each file i, the form carries assetName_i, a text part named after the file that
            // holds its metadata, and the bytes as part file i with the file name, e.g. the second
            // file is sent as file1.
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent(session), "sessionid");
            form.Add(new StringContent("0001"), "companyid");
            form.Add(new StringContent(App), "app");
            for (int i = 0; i < files.Length; i++)
            {
                form.Add(new StringContent("app"), "assetName_" + i);
                form.Add(new StringContent(files[i].Item3), files[i].Item1);
                form.Add(new ByteArrayContent(files[i].Item2), "file" + i, files[i].Item1);
            }
            // Posts directly rather than through Browser because the body is multipart; the
            // blocking Result waits for the answer.
            using (HttpClient client = new HttpClient())
            {
                return JObject.Parse(client.PostAsync(Site.BaseUrl + "api/dms/AssetType/UploadFiles", form).Result.Content.ReadAsStringAsync().Result);
            }
        }

        private static byte[] stored(string fileName)
        {
            // Follows the file name to its version and then its content row to get the storage
            // file name, and reads that file from the tenant folder under App_Data.
            string file = Site.Sql("select kb_content.storage_file from kb_file inner join kb_version on kb_version.fileid = kb_file.fileid inner join kb_content on kb_content.rowguid = kb_version.contentguid where kb_file.file_name = @p0", fileName);
            return File.ReadAllBytes(Path.Combine(Site.Root, "web/App_Data/dms/Fendetec demo", file));
        }

        [Fact]
        public void UploadStoresEachFileWithItsMetadataAndContent()
        {
            // A minimal PDF and a binary image body. The image bytes are i*7 cut to a byte, e.g. i
            // = 37 gives 259, stored as 3, so the bytes cover non-text values and any change in
            // storage shows.
            byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Page >> endobj\n%%EOF\n");
            byte[] png = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            JObject answer = upload(signin("jsmith", "User@1234"),
                Tuple.Create("j16-carton.pdf", pdf, metadata(Carton, "[{\"element\":\"brand\",\"value\":\"Acme\"},{\"element\":\"description\",\"value\":\"Front panel\"}]")),
                Tuple.Create("j16-leaflet.png", png, metadata(Leaflet, "[{\"element\":\"brand\",\"value\":\"Zenith\"}]", "[{\"tablename\":\"markets\",\"rows\":[{\"cols\":[{\"element\":\"market\",\"value\":\"COL000000000000000000000000001\"}]}]}]")));

            Assert.Equal(Ok, answer["requeststatus"].ToString());
            // The answer's data describes the last file uploaded, the leaflet.
            Assert.Equal("j16-leaflet.png", answer["data"]["Name"].ToString());
            Assert.Equal(pdf, stored("j16-carton.pdf"));
            Assert.Equal(png, stored("j16-leaflet.png"));
            // Joins a file in folder FLD…2 to its form data through the content link of item type
            // 2002. ifnull turns a missing description into an empty string, so the leaflet reads
            // Leaflet/Zenith/ with a trailing slash.
            string row = "select f_v5appform_v1.assetversionname || '/' || f_v5appform_v1.brand || '/' || ifnull(f_v5appform_v1.description, '') from kb_file inner join kb_contentdatalink on kb_contentdatalink.item_id = kb_file.fileid and kb_contentdatalink.item_type = '2002' inner join form_data_master on form_data_master.master_id = kb_contentdatalink.master_id inner join f_v5appform_v1 on f_v5appform_v1.form_data_id = form_data_master.form_data_id where kb_file.file_name = @p0 and kb_file.folderid = 'FLD000000000000000000000000002'";
            Assert.Equal("Carton/Acme/Front panel", Site.Sql(row, "j16-carton.pdf"));
            Assert.Equal("Leaflet/Zenith/", Site.Sql(row, "j16-leaflet.png"));
            // Counts the search queue rows for the leaflet file or its version; three are
            // expected.
            Assert.Equal("3", Site.Sql("select count(*) from kb_searchqueue inner join kb_file on kb_file.fileid = @p0 and kb_searchqueue.object_id in (kb_file.fileid, (select versionid from kb_version where fileid = kb_file.fileid))", answer["data"]["ID"].ToString()));
        }

        [Fact]
        public void UploadRefusesAnUnsupportedExtensionAndAUserWithoutTheRight()
        {
            // File count before the uploads; the last assert checks that none of the three refused
            // uploads added a file row.
            string files = Site.Sql("select count(*) from kb_file");
            // A file name ending in .exe is refused with its own error code.
            JObject exe = upload(signin("jsmith", "User@1234"), Tuple.Create("j16-tool.exe", new byte[] { 77, 90 }, metadata(Carton, "[]")));
            Assert.Equal("205016", exe["errorcode"].ToString());

            // admin lacks the upload right, so the upload is refused with a different code.
            JObject admin = upload(signin("admin", "Admin@123"), Tuple.Create("j16-admin.pdf", new byte[] { 37, 80 }, metadata(Carton, "[]")));
            Assert.Equal("209030", admin["errorcode"].ToString());

            // Replace swaps the application id inside the metadata for one that does not exist,
            // and the request then fails with the error status.
            JObject unknown = upload(signin("jsmith", "User@1234"), Tuple.Create("j16-unknown.pdf", new byte[] { 37, 80 }, metadata(Carton, "[]").Replace(App, "APP000000000000000000000000099")));
            Assert.Equal(((int)Fendetec.Artwork.status.error).ToString(), unknown["requeststatus"].ToString());
            Assert.Equal(files, Site.Sql("select count(*) from kb_file"));
        }

        [Fact]
        public void EditedMetadataReadsBack()
        {
            string session = signin("jsmith", "User@1234");
            string fileId = upload(session, Tuple.Create("j17-carton.txt", Encoding.ASCII.GetBytes("carton"), metadata(Carton, "[{\"element\":\"brand\",\"value\":\"Acme\"}]")))["data"]["ID"].ToString();

            // Metadata values are sent as arrays, so the detail read below takes the first
            // element.
            JObject saved = post(session, "MetaDataEdit", "{\"assetVersionId\":\"" + Carton + "\",\"fileDetails\":{\"ID\":\"" + fileId + "\"},\"jsonData\":{\"metadatalist\":[{\"name\":\"brand\",\"value\":[\"Globex\"]}]}}");
            Assert.Equal(Ok, saved["requeststatus"].ToString());

            // objectType 2002 is the same item type that the content link rows use.
            JObject details = post(session, "GetDMSFileDetails", "{\"objectType\":\"2002\",\"assetVId\":\"" + Carton + "\",\"fileId\":\"" + fileId + "\"}");
            Assert.Equal("Globex", details["data"]["metaData"]["metadatalist"].First(m => m["name"].ToString() == "brand")["value"][0].ToString());
            Assert.Equal("j17-carton.txt", details["data"]["fileDetails"]["Name"].ToString());
        }

        [Fact]
        public void AssetTypeIsAddedDeactivatedAndListed()
        {
            string session = signin("jsmith", "User@1234");
            // The answer holds both the new asset id and its version id; the field calls below
            // take the version id.
            JObject added = post(session, "AddAssetType", "{\"type\":\"MasterFormFields\",\"data\":{\"applicationId\":\"" + App + "\",\"assetName\":\"J27 sticker\",\"assetActiveStatus\":1,\"fieldList\":[{\"elementId\":\"description\",\"displayname\":\"Sticker text\"}]}}");
            string assetId = added["data"]["assetId"].ToString();

            Assert.Equal(Ok, post(session, "UpdateActiveStatusOfAsset", "{\"assetId\":\"" + assetId + "\",\"assetStatus\":0}")["requeststatus"].ToString());

            // LoadAssetType takes the bare application id as a JSON string, hence the added
            // quotes; the new type is still listed while inactive, with active 0.
            JToken listed = post(session, "LoadAssetType", "\"" + App + "\"")["data"].First(a => a["assetId"].ToString() == assetId);
            Assert.Equal("J27 sticker:0", listed["assetName"] + ":" + listed["active"]);
            // FieldProperties names which properties of each field to change, here only
            // displayname.
            JObject updated = post(session, "UpdateAssetField", "{\"applicationId\":\"" + App + "\",\"assetVersionId\":\"" + added["data"]["assetVId"] + "\",\"field\":[{\"elementId\":\"description\",\"displayname\":\"Label text\"}],\"FieldProperties\":[\"displayname\"]}");
            Assert.Equal(Ok + ":Label text", updated["requeststatus"] + ":" + updated["data"][0]["displayname"]);
            // The view fields, paged from 0 with length 10, show the renamed field.
            JObject fields = post(session, "GetAssetViewFields", "{\"assetVersionId\":\"" + added["data"]["assetVId"] + "\",\"start\":0,\"length\":10,\"draw\":1}");
            Assert.Equal("description:Label text", string.Join(",", fields["data"]["fieldList"].Select(f => f["elementId"] + ":" + f["displayname"])));
        }
    }
}
