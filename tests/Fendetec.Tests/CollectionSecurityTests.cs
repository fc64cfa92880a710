/*
 * Integration tests that drive the running site over HTTP and check collections, rights, the Solr
 * probe and form records against the seeded database. The helpers sign a user in, take the session
 * key from the sign-in redirect, and send it in each request: as a JSON envelope with company
 * "0001", as multipart form fields, or as a url-encoded "data" field. The rights helpers read an
 * object's security XML, add an item to it and save the whole XML back. The tests change shared
 * database state, so each adds its own users and lists and gives each right to a distinct user id.
 * Some tests, such as the Box ones, grant rights on the same object.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>
    /// J36-J38 collections, J39-J40 security, J41 the Solr probe, J42 form records, over db/seed.sql: the attributes
    /// brand (lists Acme, Zenith; the view VIW…1002 lists them) and market (Europe, Asia; the aggregate Global), the
    /// tenant's box BOX…1 where Asia may view and download, Labels (APP…2) for Europe, and the form brandmaster with
    /// its view "Brands" (VIW…1001).
    /// </summary>
    [Collection("site")]
    public class CollectionSecurityTests
    {
        /// <summary>
        /// Box and Labels are the objects whose rights the tests change: Box with object type
        /// "2024" and module "2", Labels with "21" and "1". Labels is also the application that
        /// uploads go to.
        /// </summary>
        private const string Box = "BOX000000000000000000000000001";
        private const string Labels = "APP000000000000000000000000002";
        private const string Zenith = "COL000000000000000000000001001";

        /// <summary>
        /// The default password is the one the tests use for non-admin users. The session key is
        /// everything after the first "kid=" in the Location of the sign-in answer, up to its end.
        /// </summary>
        private static string signin(string user, string password = "User@1234")
        {
            string location = new Browser().SignIn(user, password).Location;
            return location.Substring(location.IndexOf("kid=") + 4);
        }

        /// <summary>
        /// The data is put into the envelope as it stands, so it must already be JSON: an object,
        /// or a quoted string such as "\"U0003\"". The answer is parsed as a JSON object.
        /// </summary>
        private static JObject post(string kid, string action, string data)
        {
            return JObject.Parse(new Browser().PostJson("api/" + action, "{\"companyid\":\"0001\",\"sessionid\":\"" + kid + "\",\"data\":" + data + "}"));
        }

        /// <summary>
        /// Blocks on .Result, so a network failure surfaces as an AggregateException. The client is
        /// disposed after each call.
        /// </summary>
        private static JObject multipart(string url, MultipartFormDataContent form)
        {
            using (HttpClient client = new HttpClient())
            {
                return JObject.Parse(client.PostAsync(Site.BaseUrl + url, form).Result.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>Adds a collection list (and its icon) as the administration's form does; gives its id.</summary>
        private static string addList(string kid, string name, string attribute, byte[] icon = null)
        {
            // The request JSON travels as the form field "collectiondata". The name and attribute
            // are pasted in unescaped, so they must hold no quote or backslash.
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent("{\"companyid\":\"0001\",\"sessionid\":\"" + kid + "\",\"data\":{\"type\":\"CollectionInfo\",\"data\":{\"collectionName\":\"" + name + "\",\"attributeId\":\"" + attribute + "\",\"collectionTypeId\":\"3\",\"applicationId\":\"ALL\",\"activeStatus\":\"1\"}}}"), "collectiondata");
            form.Add(new StringContent("{\"assetDetails\":{}}"), "metadata");
            // The icon part is added only when bytes are given. Its file name, name + ".png", is
            // what the read-back test expects as collectionIconName.
            if (icon != null)
            {
                form.Add(new ByteArrayContent(icon), "icon", name + ".png");
            }
            return multipart("api/admin/Collections/AddCollectionList", form)["data"]["collectionId"].ToString();
        }

        /// <summary>Uploads a file to Labels as J16 does; gives the answer's error code (0 when stored).</summary>
        private static string upload(string kid, string fileName)
        {
            // The session, company and application go as plain form fields. The metadata part is
            // named after the file name so that it pairs with "file0", which carries the same file
            // name.
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent(kid), "sessionid");
            form.Add(new StringContent("0001"), "companyid");
            form.Add(new StringContent(Labels), "app");
            form.Add(new StringContent("app"), "assetName_0");
            form.Add(new StringContent("{\"assetDetails\":{\"applicationId\":\"" + Labels + "\",\"assetVersionId\":\"ASV000000000000000000000000003\"},\"instance\":[{\"fields\":[{\"element\":\"brand\",\"value\":\"Acme\"}],\"repeatfields\":[]}]}"), fileName);
            // The four ASCII bytes "%PDF", the opening of a PDF header.
            form.Add(new ByteArrayContent(new byte[] { 37, 80, 68, 70 }), "file0", fileName);
            // The tests read "0" as stored and expect "209030" when the user holds no right to
            // upload.
            return multipart("api/dms/AssetType/UploadFiles", form)["errorcode"].ToString();
        }

        /// <summary>The rights on an object as GetAttributes reads them (its security XML).</summary>
        private static string rights(string kid, string objectId, string objectType, string module)
        {
            // The applicationId is always Labels, even when the rights of Box are read.
            return post(kid, "security/Security/GetAttributes", "{\"objectId\":\"" + objectId + "\",\"objectType\":\"" + objectType + "\",\"securityLevel\":0,\"applicationId\":\"" + Labels + "\",\"moduleType\":\"" + module + "\"}")["data"]["securityXml"].ToString();
        }

        /// <summary>Adds an item to the rights on an object as the security page saves them.</summary>
        private static void grant(string kid, string objectId, string objectType, string module, string item)
        {
            // Read, change and write back: the item is put just before "</items>", so the existing
            // items stay. If the XML holds no "</items>", Replace changes nothing and the save
            // leaves the rights as they were. JValue.ToString gives the XML as an escaped JSON
            // string.
            string xml = rights(kid, objectId, objectType, module).Replace("</items>", item + "</items>");
            Assert.Equal(((int)Fendetec.Artwork.status.success).ToString(), post(kid, "security/Security/Addsecurity", "{\"securityType\":\"u\",\"objectType\":\"" + objectType + "\",\"objectId\":\"" + objectId + "\",\"objectModuleType\":\"" + module + "\",\"securityXml\":" + new JValue(xml).ToString(Newtonsoft.Json.Formatting.None) + ",\"collectionSecurity\":[]}")["requeststatus"].ToString());
        }

        private static string securityOf(string kid, string objectId, string objectType, string module, string entity)
        {
            // First throws if the entity has no entry in the module's security list.
            JToken list = post(kid, "security/Security/LoadModuleSecurity", "{\"objectId\":\"" + objectId + "\",\"objectType\":\"" + objectType + "\",\"objectModuleType\":\"" + module + "\"}")["data"];
            return list.First(s => s.Value<string>("user_collection_id") == entity).Value<string>("securityId");
        }

        /// <summary>The rows of a view (GetViewJson takes its request as the form field "data").</summary>
        private static JToken view(string kid, string viewId)
        {
            // Only the first 100 rows are asked for, so a row beyond them is not found.
            FormUrlEncodedContent form = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("data", "{\"companyid\":\"0001\",\"sessionid\":\"" + kid + "\",\"data\":{\"viewId\":\"" + viewId + "\",\"datatableParam\":{\"draw\":1,\"start\":0,\"length\":100}}}") });
            using (HttpClient client = new HttpClient())
            {
                return JObject.Parse(client.PostAsync(Site.BaseUrl + "api/admin/adminSetting/GetViewJson", form).Result.Content.ReadAsStringAsync().Result)["data"]["data"];
            }
        }

        /// <summary>
        /// The view row gives collection_icon_id, which the template call takes as its objectid.
        /// </summary>
        [Fact]
        public void ListIsAddedWithAnIconThatIsReadBack()
        {
            string admin = signin("admin", "Admin@123");
            // The byte cast wraps: for i = 86, 258 becomes 2. So the icon covers most byte values
            // and shows the Base64 round trip is exact.
            byte[] icon = Enumerable.Range(0, 500).Select(i => (byte)(i * 3)).ToArray();
            string list = addList(admin, "J36 Initech", "ATT000000000000000000000000001", icon);

            JToken row = view(admin, "VIW000000000000000000000001002").First(r => r.Value<string>("collection_id") == list);
            JToken template = post(admin, "admin/Collections/GetCollectionListTemplate", "{\"viewId\":\"VIW000000000000000000000001002\",\"objectid\":\"" + row["collection_icon_id"] + "\",\"requesttype\":\"UPDATE\"}")["data"];

            Assert.Equal("brand", template["collectionAttribute"]["attributeName"].ToString());
            Assert.Equal("J36 Initech.png", template["collectionIconName"].ToString());
            Assert.Equal(icon, Convert.FromBase64String(template["collectionIconContent"].ToString()));
        }

        [Fact]
        public void AttributeNameIsTakenOnce()
        {
            string admin = signin("admin", "Admin@123");
            // "{0}" is filled with Replace rather than string.Format, because the JSON's own
            // braces would break Format. Both adds use attributeName "Print Run", and only the
            // display name differs.
            string attribute = "{\"type\":\"Fendetec.Version5.Collection.CollectionType\",\"data\":{\"attributeName\":\"Print Run\",\"displayName\":\"{0}\",\"collectionTypeId\":3,\"tenantId\":\"T0001\",\"actionType\":\"ADD\"}}";
            try
            {
                Assert.Equal("ATTRIBUTE_ADD_SUCCESS", post(admin, "admin/Collections/AddCollectionAttribute", attribute.Replace("{0}", "Print run"))["errormessage"].ToString());
                Assert.Equal("ATTRIBUTENAME_EXISTS", post(admin, "admin/Collections/AddCollectionAttribute", attribute.Replace("{0}", "Print run 2"))["errormessage"].ToString());
            }
            finally
            {
                // Runs even when an assert fails, so the test can be run again without the name
                // being taken already.
                Site.Sql("delete from portal_collection_attribute_master where attributename = 'printrun'");
            }
        }

        [Fact]
        public void UserPutInACollectionIsReadBothWays()
        {
            string admin = signin("admin", "Admin@123");
            // The read-back compares last names, sorted, so the order of the answer does not
            // matter.
            Assert.Equal("USERS_ASSIGN_COMPLETED", post(admin, "admin/Collections/AddUsersCollections", "{\"type\":\"CollectionUsers\",\"data\":{\"collectionId\":\"" + Zenith + "\",\"selectUser\":[{\"userId\":\"U0001\"},{\"userId\":\"U0003\"}]}}")["errormessage"].ToString());

            Assert.Equal("Administrator,New User", string.Join(",", post(admin, "admin/Collections/GetCollectionUsers", "\"" + Zenith + "\"")["data"].Select(u => u.Value<string>("user_lastname")).OrderBy(n => n)));
            Assert.Contains("Zenith", post(admin, "admin/Collections/GetCollectionsByUser", "\"U0003\"")["data"].Select(c => c.Value<string>("collectionName")));
        }

        [Fact]
        public void ExpiredSessionIsToldSo()
        {
            // "J36EXPIRED" was never issued by a sign-in, so it stands for a session the server
            // does not hold.
            Assert.Equal("DMS.SESSIONDB_INVALID", post("J36EXPIRED", "admin/Collections/GetCollectionUsers", "\"" + Zenith + "\"")["errormessage"].ToString());
        }

        [Fact]
        public void AggregateHoldsTheListsGiven()
        {
            string admin = signin("admin", "Admin@123");
            Assert.Contains("Global", post(admin, "admin/Collections/GetAggregates", "\"\"")["data"]["aggregateList"].Select(a => a.Value<string>("Name")));

            // The answer is not checked. The assert after it shows that COL…0001 is read back
            // under the name "Europe".
            post(admin, "admin/Collections/AddAggregates", "{\"type\":\"AggregateCollection\",\"data\":{\"aggregateCollectionId\":\"COL000000000000000000000001002\",\"collectionList\":[{\"Id\":\"COL000000000000000000000000001\"},{\"Id\":\"" + Zenith + "\"}]}}");

            Assert.Equal("Europe,Zenith", string.Join(",", post(admin, "admin/Collections/AggregateCollections", "\"COL000000000000000000000001002\"")["data"].Select(c => c.Value<string>("Name")).OrderBy(n => n)));
        }

        [Fact]
        public void GrantedBoxRightIsReadAndLetsTheUserUpload()
        {
            // The first upload must be refused. This shows the new user has no right until the
            // grant.
            SignInTests.AddUser("U1039", "j39user", 4);
            string admin = signin("admin", "Admin@123"), user = signin("j39user");
            Assert.Equal("209030", upload(user, "j39-before.pdf"));

            grant(admin, Box, "2024", "2", "<item type=\"u\" value=\"U1039\" security=\"1\" extendedsecurity=\"3\"/>");

            // The server writes the item back in its own attribute order and spacing, so the test
            // looks for that form rather than the granted text. The market_id check shows the
            // items already held were kept.
            Assert.Contains("value=\"U1039\" type=\"u\" extendedsecurity = \"3\"", rights(admin, Box, "2024", "2"));
            Assert.Contains("market_id=\"COL000000000000000000000000002\"", rights(admin, Box, "2024", "2"));
            Assert.Equal("0", upload(user, "j39-after.pdf"));

            // security="read" is not a number. The save must fail, and the earlier grant must
            // still be there afterwards.
            string typo = rights(admin, Box, "2024", "2").Replace("<items>", "<items><item type=\"u\" value=\"U0002\" security=\"read\" extendedsecurity=\"3\"/>");
            Assert.Equal(((int)Fendetec.Artwork.status.failure).ToString(), post(admin, "security/Security/Addsecurity", "{\"securityType\":\"u\",\"objectType\":\"2024\",\"objectId\":\"" + Box + "\",\"objectModuleType\":\"2\",\"securityXml\":" + new JValue(typo).ToString(Newtonsoft.Json.Formatting.None) + ",\"collectionSecurity\":[]}")["requeststatus"].ToString());
            Assert.Contains("value=\"U1039\" type=\"u\" extendedsecurity = \"3\"", rights(admin, Box, "2024", "2"));
        }

        [Fact]
        public void RemovedRightNoLongerLetsTheUserUpload()
        {
            // A separate user from the one in the test above, so each test's right on the same Box
            // is judged alone.
            SignInTests.AddUser("U1139", "j39removed", 4);
            string admin = signin("admin", "Admin@123"), user = signin("j39removed");
            grant(admin, Box, "2024", "2", "<item type=\"u\" value=\"U1139\" security=\"1\" extendedsecurity=\"3\"/>");
            Assert.Equal("0", upload(user, "j39-granted.pdf"));

            // The answer is not checked. The removal is verified by the rights XML and by a
            // refused upload.
            post(admin, "security/Security/RemoveSecuritybyId", "{\"securityArray\":[\"" + securityOf(admin, Box, "2024", "2", "U1139") + "\"],\"moduleType\":\"2\"}");

            Assert.DoesNotContain("U1139", rights(admin, Box, "2024", "2"));
            Assert.Equal("209030", upload(user, "j39-removed.pdf"));
        }

        [Fact]
        public void InactiveListGivesNoRight()
        {
            // The right is given to the list (type "c") rather than to the user, so the upload
            // succeeds only through membership of the list.
            SignInTests.AddUser("U1036", "j36member", 4);
            string admin = signin("admin", "Admin@123"), user = signin("j36member");
            string list = addList(admin, "J36 Oceania", "ATT000000000000000000000000002");
            post(admin, "admin/Collections/AddUsersCollections", "{\"type\":\"CollectionUsers\",\"data\":{\"collectionId\":\"" + list + "\",\"selectUser\":[{\"userId\":\"U1036\"}]}}");
            grant(admin, Box, "2024", "2", "<item type=\"c\" security=\"1\" extendedsecurity=\"2\" market_id=\"" + list + "\"/>");
            Assert.Equal("0", upload(user, "j36-active.pdf"));

            // Setting activeStatus to "0" keeps the list and its members, yet the next upload is
            // expected to be refused.
            Assert.Equal("ACTIVESTATUS_UPDATE_SUCCESS", post(admin, "admin/Collections/CollectionActiveStatus", "{\"type\":\"CollectionInfo\",\"data\":{\"collectionId\":\"" + list + "\",\"activeStatus\":\"0\"}}")["errormessage"].ToString());

            Assert.Equal("209030", upload(user, "j36-inactive.pdf"));
        }

        [Fact]
        public void ExtendedRightIsSetAndRemoved()
        {
            SignInTests.AddUser("U1040", "j40user", 4);
            string admin = signin("admin", "Admin@123"), user = signin("j40user");
            // An extended right can only be set on an existing entry, so the user is granted
            // first. Its securityId is looked up to address it.
            grant(admin, Labels, "21", "1", "<item type=\"u\" value=\"U1040\" security=\"1\" extendedsecurity=\"1\"/>");
            string security = securityOf(admin, Labels, "21", "1", "U1040");

            // secondaryValue 19 is what the user is expected to read back as DMSSecurity.
            post(admin, "security/Security/AddDMSExtendedSecurity", "{\"objectId\":\"" + Labels + "\",\"securityId\":\"" + security + "\",\"securityType\":\"u\",\"user_collection_id\":\"U1040\",\"primaryValue\":1,\"secondaryValue\":19}");
            JToken rights = post(user, "security/Security/GetAppl_ExtendedSecurity", "{\"objectId\":\"" + Labels + "\",\"objectType\":\"21\"}")["data"];
            Assert.True(rights.Value<bool>("hasDMS"));
            Assert.Equal(19, rights.Value<int>("DMSSecurity"));

            Assert.Equal("0", post(admin, "security/Security/RemoveExtendedSecurity", "{\"objectId\":\"" + Labels + "\",\"objectType\":\"21\",\"userId\":\"U1040\"}")["data"].ToString());

            // After removal the user's extended security reads as JSON null, not as an empty
            // object.
            Assert.Equal(JTokenType.Null, post(user, "security/Security/GetAppl_ExtendedSecurity", "{\"objectId\":\"" + Labels + "\",\"objectType\":\"21\"}")["data"].Type);
            // Checks that another signed-in user's workflow right through view VIW…0001 reads "3"
            // at this point.
            Assert.Equal("3", post(signin("jsmith"), "security/Security/GetWorkflowSecurityUsingViewID", "\"VIW000000000000000000000000001\"")["data"].ToString());
        }

        [Fact]
        public void SolrProbeReachesTheStandInWithItsQuery()
        {
            // Remembers the log's length first, so only lines written by this request are checked.
            // A missing log counts as length 0.
            string log = Path.Combine(Site.Root, "run/solr.log");
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;

            Assert.Equal((int)Fendetec.Artwork.status.ok, post(signin("jsmith"), "admin/SolrSecurity/SolrQuery", "{}").Value<int>("requeststatus"));

            string query = File.ReadAllText(log).Substring((int)before);
            // The filter query is expected to name both markets joined by "and".
            Assert.Contains("GET /solr/0012I4OZ4Z8GY31JY12PFTZ4/select ", query);
            Assert.Contains("q=*&rows=50&fq=(", query);
            Assert.Contains("Europe and ", query);
            Assert.Contains("Asia)", query);
        }

        [Fact]
        public void RecordIsAddedEditedAndReadBack()
        {
            string kid = signin("jsmith");
            // Fields are filled by position: the first holds the brand, which is later used to
            // find the record in the view.
            JObject form = (JObject)post(kid, "form/Form/GetEmptyJson", "\"VIW000000000000000000000001001\"")["data"];
            form["instance"]["fields"][0]["value"] = "J42 Initech";
            form["instance"]["fields"][1]["value"] = "Initech Ltd";
            Assert.Equal("Record added", post(kid, "form/Form/AddData", form.ToString())["errormessage"].ToString());

            string record = view(kid, "VIW000000000000000000000001001").First(r => r.Value<string>("brand") == "J42 Initech").Value<string>("master_id");
            form = (JObject)post(kid, "form/Form/GetDataJson", "{\"formviewid\":\"VIW000000000000000000000001001\",\"formmasterid\":\"" + record + "\"}")["data"];
            form["instance"]["fields"][1]["value"] = "Initech Group";
            // An edit sends back the whole form read by GetDataJson with one field changed.
            Assert.Equal(((int)Fendetec.Artwork.status.success).ToString(), post(kid, "form/Form/EditData", form.ToString())["requeststatus"].ToString());

            form = (JObject)post(kid, "form/Form/GetDataJson", "{\"formviewid\":\"VIW000000000000000000000001001\",\"formmasterid\":\"" + record + "\"}")["data"];
            Assert.Equal("J42 Initech/Initech Group", form["instance"]["fields"][0]["value"] + "/" + form["instance"]["fields"][1]["value"]);
            // One add and one edit give version 2.
            Assert.Equal("2", Site.Sql("select current_versionno from form_data_master where master_id=@p0", record));
            // The record also shows up as a collection list named after its brand.
            Assert.Equal("4", Site.Sql("select collectiontypeid from portal_collection_list where collectionname='J42 Initech'"));

            // The delete is sent by the admin with an empty view id. Its answer is not checked,
            // and the master row is expected to stay.
            post(signin("admin", "Admin@123"), "form/Form/GetDeleteJson", "{\"formviewid\":\"\",\"formmasterid\":\"" + record + "\"}");
            Assert.Equal("1", Site.Sql("select count(*) from form_data_master where master_id=@p0", record));
        }
    }
}
