/*
 * Tests viewing and sharing of uploaded files against the running site. Each test signs in,
 * uploads a file through UploadFiles, and uses the returned file id or version id. The checks
 * cover the viewer URL, viewer extensions, sharing by mail, the anonymous shared link and its
 * expiry, the preview fragment, the video stream, and the base64 page. Shared links are read back
 * from the queued mail in portal_msg_email and rebased onto Site.BaseUrl before use.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>
    /// J18 viewer URL, J34 registered-viewer extensions, J19 share by mail, J20 the shared link, J21 the preview
    /// fragment, J22 video, J23 a version as base64, over files uploaded through J16 by jsmith into application APP…2.
    /// </summary>
    [Collection("site")]
    public class ShareViewTests
    {
        private const string App = "APP000000000000000000000000002";
        private const string PdfViewer = "/fendetec/viewerlibrary/pages/pdfviewer.aspx";
        /// <summary>
        /// A minimal PDF-like byte content, compared byte for byte with what the site serves back.
        /// </summary>
        private static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Page >> endobj\n%%EOF\n");

        /// <summary>
        /// Returns the session id as the text after "kid=" in the sign-in redirect.
        /// </summary>
        private static string signin()
        {
            string location = new Browser().SignIn("jsmith", "User@1234").Location;
            return location.Substring(location.IndexOf("kid=") + 4);
        }

        /// <summary>Uploads a Carton file through J16; gives its file id and version id.</summary>
        private static string[] upload(string kid, string name, byte[] content, string fields = "")
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent(kid), "sessionid");
            form.Add(new StringContent("0001"), "companyid");
            form.Add(new StringContent(App), "app");
            form.Add(new StringContent("app"), "assetName_0");
            // The metadata part is named by the file name and sets brand to Acme. fields is
            // appended inside the fields array, so it must start with a comma.
            form.Add(new StringContent("{\"assetDetails\":{\"applicationId\":\"" + App + "\",\"assetVersionId\":\"ASV000000000000000000000000003\"},\"instance\":[{\"fields\":[{\"element\":\"brand\",\"value\":\"Acme\"}" + fields + "],\"repeatfields\":[]}]}"), name);
            form.Add(new ByteArrayContent(content), "file0", name);
            using (HttpClient client = new HttpClient())
            {
                // The answer's data holds the stored file: ID is the file id and CurrentVersionID
                // its version id, returned in that order.
                JToken file = JObject.Parse(client.PostAsync(Site.BaseUrl + "api/dms/AssetType/UploadFiles", form).Result.Content.ReadAsStringAsync().Result)["data"];
                return new[] { file["ID"].ToString(), file["CurrentVersionID"].ToString() };
            }
        }

        private static JObject post(string kid, string api, string data)
        {
            return JObject.Parse(new Browser().PostJson("api/dms/" + api, "{\"companyid\":\"0001\",\"sessionid\":\"" + kid + "\",\"data\":" + data + "}"));
        }

        /// <summary>Shares the version with the mail ids through J19; gives the link mailed to the first, on this site's port.</summary>
        private static string share(string kid, string[] file, params string[] mailids)
        {
            // fileVersionId is a JSON string containing a JSON array with the version id.
            post(kid, "Share/ShareFile", "{\"fileId\":\"" + file[0] + "\",\"fileVersionId\":\"[\\\"" + file[1] + "\\\"]\",\"emailId\":[\"" + string.Join("\",\"", mailids) + "\"],\"applicationId\":\"" + App + "\"}");
            // The href in the mail is unquoted, so the link runs up to the closing ">".
            string link = Regex.Match(Site.Sql("select body from portal_msg_email where to_address=@p0", mailids[0]), "href=([^>]+)>").Groups[1].Value;
            // Keeps only the path after "/fendetec/" (10 characters) and puts it onto
            // Site.BaseUrl. For example, ".../fendetec/dms/resolve.aspx?…" becomes Site.BaseUrl +
            // "dms/resolve.aspx?…".
            return Site.BaseUrl + link.Substring(link.IndexOf("/fendetec/") + 10);
        }

        [Fact]
        public void ViewerUrlIsTheRegisteredViewerOfTheFilesExtension()
        {
            string kid = signin();
            string version = upload(kid, "j18.pdf", Pdf)[1];
            JToken viewer = post(kid, "RegisteredViewer/GetViewerUrl", "\"" + version + "\"")["data"];
            // A PDF is mapped to the PDF viewer as native content, and systemfilename is the
            // version id itself.
            Assert.Equal(PdfViewer + "|True|" + version, viewer["viewerurl"] + "|" + viewer["isnativecontent"] + "|" + viewer["systemfilename"]);
            // An empty version id gives the FAILED status.
            Assert.Equal((int)Fendetec.Artwork.status.FAILED, post(kid, "RegisteredViewer/GetViewerUrl", "\"\"").Value<int>("requeststatus"));
        }

        [Fact]
        public void ExtensionsAddedToAViewerAreListed()
        {
            string kid = signin();
            JObject added = post(kid, "RegisteredViewer/AddExtension", "{\"type\":\"RegviewerExtensions\",\"data\":{\"viewerid\":\"VIW000000000000000000000000802\",\"viewername\":\"Image viewer\",\"EnableToggle\":\"on\",\"selectExtension\":[{\"extension_id\":\"DGP000000000000000000000000801\"},{\"extension_id\":\"txt\"}]}}");
            Assert.Null(added["errormessage"].Value<string>());
            JToken listed = post(kid, "RegisteredViewer/GetProfileExtensions", "\"VIW000000000000000000000000802\"")["data"]["extensionlist"];
            // Each listed entry is "extension_name:extension_type": the group shows as Images and
            // the plain extension as txt.
            Assert.Equal("Images:2015,txt:2014", string.Join(",", listed.Select(e => e["extension_name"] + ":" + e["extension_type"])));
            Assert.Contains("Images", post(kid, "RegisteredViewer/GetExtensionlists", "\"\"")["data"]["extensionlist"].Select(e => e["extension_name"].ToString()));
        }

        [Fact]
        public void ShareQueuesOneMailPerRecipient()
        {
            string kid = signin();
            string[] file = upload(kid, "j19.pdf", Pdf);
            // The first recipient's link is anonymous and carries the tenant database id as tdid.
            Assert.Contains("/fendetec/dms/resolve.aspx?kid=ANONYMOUS&tdid=", share(kid, file, "ann@j19.test", "bob@j19.test"));
            Assert.Equal("2", Site.Sql("select count(*) from portal_msg_email where to_address like '%@j19.test' and subject='Artwork shared by John Smith' and body like '%Carton file - j19.pdf%'"));
            // One share link row is stored per recipient, for the same file and sharing user.
            Assert.Equal("2", Site.Sql("select count(*) from artwork_sharelink where object_id=@p0 and link_userid='U0002'", file[0]));
        }

        [Fact]
        public void MailedLinkDownloadsTheSharedVersionWithoutSigningIn()
        {
            string kid = signin();
            string link = share(kid, upload(kid, "j20.pdf", Pdf), "carl@j20.test");
            string log = System.IO.Path.Combine(Site.Root, "web/App_Data/logs/error.log");
            // The length of the error log before the request, so only the text appended during the
            // download is searched below.
            int logged = System.IO.File.Exists(log) ? System.IO.File.ReadAllText(log).Length : 0;
            Browser anonymous = new Browser().Get(link);
            // The link serves the file as an attachment under its uploaded name, without any
            // session.
            Assert.Equal("attachment; filename=\"j20.pdf\"", anonymous.Response.Content.Headers.ContentDisposition.ToString());
            Assert.Equal(Pdf, anonymous.Response.Content.ReadAsByteArrayAsync().Result);
            // the tenant ids' base64 (with its + / and = padding) reaches resolve.decodeid whole
            Assert.DoesNotContain("resolve.decodeid", System.IO.File.Exists(log) ? System.IO.File.ReadAllText(log).Substring(logged) : "");
        }

        [Fact]
        public void PropertiesAnswersThePreviewFragmentOfAStoredFile()
        {
            string kid = signin();
            // The extra field sets the file type that the preview's image fallback is expected to
            // show.
            string file = upload(kid, "j21.pdf", Pdf, ",{\"element\":\"smtag_file_type\",\"value\":\"Proof report\"}")[0];
            string fragment = new Browser().Get("custom/ManageArtworksDev/pages/default/FileProperties.aspx?kid=" + kid + "&oid=" + file + "&otype=2002&getContent=true").Html;
            Assert.Contains("<img onerror=\"imgError(this,&#39;Proof report&#39;,&#39;PRF&#39;);\"", fragment);
            // The icon src is resolved against the site base URL, so a relative path can be
            // fetched.
            string icon = new Uri(new Uri(Site.BaseUrl), Regex.Match(fragment, "<img[^>]* src=\"([^\"]+)\"").Groups[1].Value).ToString();
            Assert.Equal(HttpStatusCode.OK, new Browser().Get(icon).Response.StatusCode);
            // The answer is a fragment to insert into a page, not a whole HTML page.
            Assert.DoesNotContain("<html", fragment);
        }

        [Fact]
        public void VideoViewerStreamsTheStoredVideo()
        {
            string kid = signin();
            // 5000 bytes whose values wrap when cast to byte: for example, i = 20 gives 260, which
            // becomes 4.
            byte[] video = Enumerable.Range(0, 5000).Select(i => (byte)(i * 13)).ToArray();
            string version = upload(kid, "j22.mp4", video)[1];
            // The source URL is HTML-encoded in the attribute, so it is decoded before it is
            // requested.
            string source = WebUtility.HtmlDecode(Regex.Match(new Browser().Get("video/videoviewer.aspx?kid=" + kid + "&filevid=" + version).Html, "<source src=\"([^\"]+)\"").Groups[1].Value);
            Browser stream = new Browser().Get(source);
            Assert.Equal("video/mp4", stream.Response.Content.Headers.ContentType.MediaType);
            Assert.Equal(video, stream.Response.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void SavePdfUtilCarriesTheVersionAsBase64()
        {
            string kid = signin();
            string version = upload(kid, "j23.pdf", Pdf)[1];
            string page = new Browser().Get("viewerlibrary/pages/SavePdfUtil.aspx?kid=" + kid + "&FileVersionID=" + version + "&companyid=0001").Html;
            // The page embeds the whole stored version as base64 in the FileBase64 field.
            Assert.Contains("id=\"FileBase64\" value=\"" + Convert.ToBase64String(Pdf) + "\"", page);
        }

        [Fact]
        public void LinkCarriesTheTenantThrough3DesAndExpiresAfterLinkValidDays()
        {
            string kid = signin();
            string link = share(kid, upload(kid, "j20-old.pdf", Pdf), "dan@j20.test");
            // The link id is also the key that decodeid uses for both encoded ids below.
            string linkid = Regex.Match(link, "linkid=([^&]+)").Groups[1].Value;
            string tenant, tenantdb;
            resolve decoder = new resolve();
            decoder.decodeid(Regex.Match(link, "teid=([^&]+)").Groups[1].Value, linkid, out tenant);
            decoder.decodeid(Regex.Match(link, "tdid=([^&]+)").Groups[1].Value, linkid, out tenantdb);
            // teid decodes to the tenant T0001, while tdid decodes to an empty text.
            Assert.Equal("T0001|", tenant + "|" + tenantdb);

            // Moving the link's creation date back four days makes it expired when it is opened
            // again.
            Site.Sql("update artwork_sharelink set createddate=dateadd(day, -4, getdate()) where link_id=@p0", linkid);
            Browser expired = new Browser().Get(link);
            Assert.Equal("<h1></h1>", expired.Html);
            // An expired link serves an empty heading and no file attachment.
            Assert.Null(expired.Response.Content.Headers.ContentDisposition);
        }

        [Fact]
        public void ViewerShowsANativePdfUnlessItWasEditedAndWithholdsOtherTypes()
        {
            string kid = signin();
            string png = upload(kid, "j18.png", new byte[] { 137, 80, 78, 71 })[1];
            JToken image = post(kid, "RegisteredViewer/GetViewerUrl", "\"" + png + "\"")["data"];
            // A file type with no registered viewer gets an empty viewer URL, with
            // fileNotGenerated set.
            Assert.Equal("|True|True", image["viewerurl"] + "|" + image["isnativecontent"] + "|" + image["fileNotGenerated"]);

            string pdf = upload(kid, "j18-edited.pdf", Pdf)[1];
            // A _pdf system-folder row for the version stands for an edited copy, so the viewer is
            // expected to show that copy as non-native content.
            Site.Sql("insert into kb_sysfolder (sysfolderid, versionid, folder_name, filename, contentlength, storage_file) values ('SYS000000000000000000000000801', @p0, '_pdf', 'edited.pdf', 4, 'edited.pdf')", pdf);
            JToken edited = post(kid, "RegisteredViewer/GetViewerUrl", "\"" + pdf + "\"")["data"];
            Assert.Equal(PdfViewer + "|False|_pdf", edited["viewerurl"] + "|" + edited["isnativecontent"] + "|" + edited["sysfoldername"]);
        }
    }
}
