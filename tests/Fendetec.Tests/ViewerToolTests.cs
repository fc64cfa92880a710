/*
 * Runs the viewer's annotation page methods and the image-compare page methods against PDFs that
 * the tests build in memory and upload as assets. pdf writes a minimal PDF around a content
 * stream, and upload posts it through the asset upload API and returns the new file version id.
 * Every later call passes that id together with a session from a fresh sign-in. call posts JSON to
 * a page method and unwraps the "d" result of an ASP.NET page method, falling back to the whole
 * answer on error. Results are checked through the answers, the database, the files the compare
 * writes and the bytes of downloaded PDFs.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>
    /// J24 annotations, J25 annotations burned into a PDF, J26 image compare and its report: the page methods of
    /// viewerAnnotations.aspx and ICPython.aspx over PDFs that jsmith uploads through J16. admin holds the roles
    /// View WF Annotation and View WF Others Annotation of db/seed.sql; jsmith holds none.
    /// </summary>
    [Collection("site")]
    public class ViewerToolTests
    {
        /// <summary>
        /// Annotations has no trailing slash, so its method names are appended with one; Compare
        /// already ends in a slash, so its method names follow directly.
        /// </summary>
        private const string Annotations = "valrilio/viewerlibrary/pages/viewerAnnotations.aspx";
        private const string Compare = "viewerlibrary/pages/ICPython/ICPython.aspx/";

        private static string signin(string user, string password)
        {
            string location = new Browser().SignIn(user, password).Location;
            // Keeps everything after the first kid= as the session id.
            return location.Substring(location.IndexOf("kid=") + 4);
        }

        /// <summary>A PDF of one 200 x 200 point page drawn by the content stream.</summary>
        private static byte[] pdf(string content, int pages = 1)
        {
            // Page objects are numbered from 3, so with pages 2 kids is "3 0 R 4 0 R", and the
            // content stream follows as object pages + 3.
            string kids = string.Join(" ", Enumerable.Range(0, pages).Select(i => (i + 3) + " 0 R"));
            // In order, the objects are the catalog, the page tree, one page per count, and one
            // content stream that every page shares, so all pages draw the same thing.
            // content.Length is also the byte length because the text is written as ASCII.
            string[] objects = new[] { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [" + kids + "] /Count " + pages + " >>" }
                .Concat(Enumerable.Range(0, pages).Select(i => "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] /Contents " + (pages + 3) + " 0 R >>"))
                .Concat(new[] { "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream" }).ToArray();
            StringBuilder text = new StringBuilder("%PDF-1.4\n");
            // The cross-reference table starts with the free entry for object 0, so it holds
            // objects.Length + 1 entries.
            StringBuilder xref = new StringBuilder("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
            {
                // The offset is taken before the object is appended, so each entry points at the
                // start of its own obj line, padded to ten digits as the xref format requires.
                xref.Append(text.Length.ToString("D10") + " 00000 n \n");
                text.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            // startxref must give the byte offset of the xref keyword, which is the text length
            // once every object is written.
            int start = text.Length;
            text.Append(xref).Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + start + "\n%%EOF\n");
            // ASCII keeps characters and bytes one to one, which the recorded offsets depend on.
            return Encoding.ASCII.GetBytes(text.ToString());
        }

        /// <summary>Uploads a Carton PDF through J16 as jsmith; gives its version id.</summary>
        private static string upload(string name, byte[] content)
        {
            // The metadata travels in a form field named after the file itself, and the file goes
            // under file0.
            const string app = "APP000000000000000000000000002";
            MultipartFormDataContent form = new MultipartFormDataContent();
            // Every upload signs in anew, so each upload has its own session.
            form.Add(new StringContent(signin("jsmith", "User@1234")), "sessionid");
            form.Add(new StringContent("0001"), "companyid");
            form.Add(new StringContent(app), "app");
            form.Add(new StringContent("app"), "assetName_0");
            form.Add(new StringContent("{\"assetDetails\":{\"applicationId\":\"" + app + "\",\"assetVersionId\":\"ASV000000000000000000000000003\"},\"instance\":[{\"fields\":[{\"element\":\"brand\",\"value\":\"Acme\"}],\"repeatfields\":[]}]}"), name);
            form.Add(new ByteArrayContent(content), "file0", name);
            using (HttpClient client = new HttpClient())
            {
                // Blocks on the request and reads data.CurrentVersionID from the answer.
                return JObject.Parse(client.PostAsync(Site.BaseUrl + "api/dms/AssetType/UploadFiles", form).Result.Content.ReadAsStringAsync().Result)["data"]["CurrentVersionID"].ToString();
            }
        }

        /// <summary>Calls a page method; gives its answer ("d") or, for an error, the error.</summary>
        private static JToken call(Browser browser, string method, object arguments)
        {
            // A failed page method answers without d, so the whole object is returned, holding the
            // ExceptionType that the report test reads.
            JObject answer = JObject.Parse(browser.PostJson(method, JObject.FromObject(arguments).ToString()));
            return answer["d"] ?? answer;
        }

        /// <summary>An annotation as the viewer sends it (viewerAnnotations.ArtworkAnnotation, ObjectState 1 = new).</summary>
        private static object annotation(int type, int x, int y, string color, string participant = "PIN000000000000000000000001401", string state = "1")
        {
            // The page is 400 by 400, and the shape is 100 by 60 at x, y, with empty drawing,
            // highlight and comment lists.
            JObject json = new JObject
            {
                ["annotationType"] = type, ["id"] = -1, ["pageIndex"] = 0, ["pageWidth"] = 400, ["pageHeight"] = 400,
                ["measurementType"] = 0, ["text"] = "Check", ["fontSize"] = 12, ["font"] = "Arial", ["color"] = color,
                ["backgroundColor"] = "", ["iconSrc"] = "note.png", ["docId"] = 1, ["readOnly"] = 0,
                ["origX"] = x, ["origY"] = y, ["origW"] = 100, ["origH"] = 60,
                ["drawingPositions"] = new JArray(), ["highlightTextRects"] = new JArray(), ["comments"] = new JArray()
            };
            // Each call gets a fresh GUID, so annotations sent together never share one;
            // Object_Json travels as a string of JSON text, not as a nested object.
            return new { Object_Guid = Guid.NewGuid().ToString("N"), Object_Json = json.ToString(), AddedDate = "2026-01-05 10:15:00", page = "1", ObjectType = "annotation", ObjectState = state, WorkItemId = "", ParticipantInstanceId = participant };
        }

        private static JToken save(string kid, string version, params object[] annotations)
        {
            // The annotations array is sent as given, with annotationstatus hold.
            return call(new Browser(), Annotations + "/SaveAnnotations", new { annotations, fileversionid = version, sessionid = kid, companyid = "0001", annotationstatus = "hold" });
        }

        private static JToken details(string kid, string version, string participant = "PIN000000000000000000000001401")
        {
            // participantInstanceID selects the participant instance the annotations are judged
            // against; the default matches the one annotation() saves with.
            return call(new Browser(), Annotations + "/GetAnnotationDetails", new { FileversionId = version, sessionid = kid, companyid = "0001", participantInstanceID = participant });
        }

        private static string[] users(JToken details)
        {
            // Returns the userKid of each UserList entry, in the answer's order.
            return details["UserList"].Select(u => u["userKid"].ToString()).ToArray();
        }

        [Fact]
        public void AnnotationsAreSavedListedForAuthorAndOthersAndDeleted()
        {
            string version = upload("j24.pdf", pdf("0 0 1 rg 20 20 50 50 re f"));
            string admin = signin("admin", "Admin@123"), jsmith = signin("jsmith", "User@1234");

            // Two annotations are saved in one call, and the answer echoes them with their GUIDs
            // in the order sent.
            JToken saved = save(admin, version, annotation(1, 200, 200, "#ff0000"), annotation(2, 40, 40, "#0000ff"));
            Assert.Equal("insert Success", saved["errormessage"].ToString());
            string[] guids = saved["data"].Select(a => a["Object_Guid"].ToString()).ToArray();

            JToken asAuthor = details(admin, version);
            // The author sees both annotations as editable, and a user list of himself followed by
            // all.
            Assert.Equal(new[] { false, false }, asAuthor["allAnnotationList"].Select(a => (bool)a["isreadonly"]));
            Assert.Equal(new[] { "U0001", "all" }, users(asAuthor));
            JToken asOther = details(jsmith, version);
            // Without either role, the plain user is offered no users and sees both annotations as
            // read-only.
            Assert.Empty(users(asOther));
            Assert.Equal(new[] { true, true }, asOther["allAnnotationList"].Select(a => (bool)a["isreadonly"]));
            // Get_Annotations filtered to the author's kid returns both GUIDs in save order, even
            // under another user's session.
            JToken own = call(new Browser(), Annotations + "/Get_Annotations", new { FileVersionId = version, User_kid = "U0001", sessionid = jsmith, companyid = "0001" });
            Assert.Equal(guids, own["data"]["annotationList"].Select(a => a["Object_Guid"].ToString()));

            JToken deleted = call(new Browser(), Annotations + "/DeleteAnnotation", new { ObjectID = guids[0], sessionid = admin, companyid = "0001" });
            // requeststatus is a number, so it is compared with the integer value of the status
            // enum's success.
            Assert.Equal((int)Fendetec.Artwork.status.success, (int)deleted["requeststatus"]);
            // group_concat over the remaining rows equals the second GUID alone, so exactly one
            // row is left.
            Assert.Equal(guids[1], Site.Sql("select group_concat(object_guid) from artwork_annotations where file_versionid=@p0", version));
        }

        [Fact]
        public void SavedPdfHoldsTheDrawnAnnotation()
        {
            byte[] source = pdf("0 0 1 rg 20 20 50 50 re f");
            string version = upload("j25.pdf", source);
            string kid = signin("jsmith", "User@1234");

            JToken saved = call(new Browser(), Annotations + "/SavePdfAnnotations", new { annotationsList = new[] { annotation(1, 200, 200, "#00ff00") }, rotateAngle = 0, FileVersionId = version, User_kid = "U0002", sessionid = kid, companyid = "0001" });
            // data.FileVersionId comes back as the uploaded file name.
            Assert.Equal("j25.pdf", saved["data"]["FileVersionId"].ToString());

            // The burned PDF is fetched by passing annotationFileVersionId as tempdestid to the
            // viewer page.
            Browser browser = new Browser().Get(Annotations + "?kid=" + kid + "&companyid=0001&tempdestid=" + saved["data"]["annotationFileVersionId"] + "&filename=j25.pdf");
            byte[] download = browser.Response.Content.ReadAsByteArrayAsync().Result;
            string text = Encoding.ASCII.GetString(download);
            Assert.Equal("application/pdf", browser.Response.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("%PDF", text);
            // The source's blue fill operator survives in the output.
            Assert.Contains("0 0 1 rg", text);
            // #00ff00 becomes the stroke colour 0 1 0 RG. It is absent from the source, so finding
            // it in the output shows the annotation was drawn into the page.
            Assert.DoesNotContain("0 1 0 RG", Encoding.ASCII.GetString(source));
            Assert.Contains("0 1 0 RG", text);
        }

        [Fact]
        public void ImageCompareStoresTheDifferenceAndTheReportStopsAtTheLicence()
        {
            string source = upload("j26-source.pdf", pdf("0 0 1 rg 20 20 50 50 re f"));
            string target = upload("j26-target.pdf", pdf("0 0 1 rg 20 20 50 50 re f 1 0 0 rg 120 120 40 30 re f"));
            string kid = signin("jsmith", "User@1234");
            Browser browser = new Browser();

            // Writes the source into the compare folder and counts its single page.
            Assert.Equal(1, (int)call(browser, Compare + "writePDFToTempandCountPages", new { sessionid = kid, companyid = "0001", filevid = source, uniqFolderName = "j26", fileName = "j26-source.pdf" }));
            string proof = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // cmpFileType ends in shell command-substitution text that would create the proof file
            // if a shell ran it.
            JToken compared = call(browser, Compare + "ICPythonNew", new { sessionid = kid, companyid = "0001", file1vid = source, file2vid = target, uniqFolderName = "j26", minPageCount = 1, pageMap = "1:1", isCusPaging = false, isCmpManuval = false, isDesktop = false, cmpFileType = "pdf$(touch " + proof + ")" });
            Assert.True((bool)compared["isSuccess"], compared.ToString());
            Assert.False(System.IO.File.Exists(proof)); // the shell passes the value as text

            // the red 40 x 30 point box at (120, 120) of the target, in pixels of the page at 600 dpi from the top left
            JArray stored = JArray.Parse(Site.Sql("select deviJson from artwork_autodiff where srcfvid=@p0 and trgfvid=@p1 and pagecount=1 and created_by='U0002'", source, target));
            // BOX is the text x1,y1,x2,y2, and Single requires exactly one difference on the page.
            int[] box = stored[0]["DIFFS"].Single()["BOX"].ToString().Split(',').Select(int.Parse).ToArray();
            // At 600 dpi a point is 600/72 pixels. So x 120 pt gives 1000 px, the box top at 200 -
            // 150 = 50 pt from the top gives about 417 px, and 40 by 30 pt gives about 333 by 250
            // px.
            Assert.InRange(box[0], 990, 1010);
            Assert.InRange(box[1], 405, 425);
            Assert.InRange(box[2] - box[0], 320, 350);
            Assert.InRange(box[3] - box[1], 240, 265);
            Assert.True((bool)call(browser, Compare + "runICPython", new { sessionid = kid, companyid = "0001", file1vid = source, file2vid = target, desktopCompare = false, uniqFolderName = "j26" })["isFilessaved"]); // answered from the stored compare

            // The report is built from the compare's output folder and a data array holding the
            // file names and user name, followed by the stored differences.
            string folder = compared["ICReturn"]["opPath"].ToString();
            JArray data = new JArray(new JObject { ["SourceFileName"] = "j26-source.pdf", ["TargetFileName"] = "j26-target.pdf", ["UserName"] = "John Smith" });
            // Merge appends the stored entries after the header object.
            data.Merge(stored);
            JToken report = call(browser, Compare + "GenerateICReport", new { data = data.ToString(), str_outfilePath = folder, deviation_img = folder + "\\deviation", isDesktop = false, sessionid = kid, companyid = "0001", file1vid = source, file2vid = target });
            // The report call is expected to end in a server error raised by the PDF library, and
            // no report id is stored for the source.
            Assert.Equal(HttpStatusCode.InternalServerError, browser.Response.StatusCode);
            Assert.Equal("PDFlib_dotnet.PDFlibException", report["ExceptionType"].ToString());
            Assert.Equal("", Site.Sql("select ifnull(reportid, '') from artwork_autodiff where srcfvid=@p0", source));
        }

        [Fact]
        public void TwoComparesAtOnceStoreEachItsOwnDifference()
        {
            string[] kids = { signin("jsmith", "User@1234"), signin("admin", "Admin@123") };
            // Each pair's target adds a red box at x = 60 + 60·i points, so the two pairs differ
            // only in where their box sits.
            string[][] pairs = Enumerable.Range(0, 2).Select(i => new[] { upload("j26-once-" + i + "a.pdf", pdf("0 0 1 rg 20 20 50 50 re f")), upload("j26-once-" + i + "b.pdf", pdf("0 0 1 rg 20 20 50 50 re f 1 0 0 rg " + (60 + 60 * i) + " 120 40 30 re f")) }).ToArray();
            // Both compares run at once, each with its own session and Browser but the same
            // uniqFolderName, so each stored box must still match its own pair.
            System.Threading.Tasks.Parallel.For(0, 2, i => call(new Browser(), Compare + "ICPythonNew", new { sessionid = kids[i], companyid = "0001", file1vid = pairs[i][0], file2vid = pairs[i][1], uniqFolderName = "once", minPageCount = 1, pageMap = "1:1", isCusPaging = false, isCmpManuval = false, isDesktop = false, cmpFileType = "pdf" }));
            for (int i = 0; i < 2; i++)
            {
                // At 600 dpi, 60 pt is 500 px and 120 pt is 1000 px, hence the ranges around 500
                // and 1000.
                JArray stored = JArray.Parse(Site.Sql("select deviJson from artwork_autodiff where srcfvid=@p0", pairs[i][0]));
                Assert.InRange(int.Parse(stored.Single()["DIFFS"].Single()["BOX"].ToString().Split(',')[0]), 490 + 500 * i, 510 + 500 * i); // the pair's own red box, 60 or 120 points from the left
            }
        }

        [Fact]
        public void PagesAreRenderedAt600DpiAndCounted()
        {
            string source = upload("j26-pages-a.pdf", pdf("0 0 1 rg 20 20 50 50 re f"));
            // The target has two pages that share one content stream.
            string target = upload("j26-pages-b.pdf", pdf("0 0 1 rg 20 20 50 50 re f", 2));
            string kid = signin("jsmith", "User@1234");
            Browser browser = new Browser();

            JToken rendered = call(browser, Compare + "runICPython", new { sessionid = kid, companyid = "0001", file1vid = source, file2vid = target, desktopCompare = false, uniqFolderName = "pages" });
            Assert.True((bool)rendered["isSuccess"], rendered.ToString());
            // The output path comes with backslashes, which are turned into slashes before file
            // paths are built from it.
            string folder = rendered["outputPath"].ToString().Replace('\\', '/');
            // Page images are named after the file, with a zero-based page index.
            byte[] png = System.IO.File.ReadAllBytes(folder + "/j26-pages-b_0.png");
            // 200 points at 600 dpi is 200 × 600 / 72 ≈ 1666.7, rounded to 1667 pixels; the PNG
            // header stores the width as a big-endian integer in bytes 16 to 19.
            Assert.Equal(1667, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]); // the width in the PNG header
            // Although the target has two pages, this run writes no image for its second page.
            Assert.False(System.IO.File.Exists(folder + "/j26-pages-b_1.png"));

            // Writes the target into the compare folder as target.pdf, which the counts below
            // read.
            call(browser, Compare + "writePDFToTempandCountPages", new { sessionid = kid, companyid = "0001", filevid = target, uniqFolderName = "pages", fileName = "target.pdf" });
            string outside = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            // An absolute path outside the folder passed as fileName gives a count of 0.
            Assert.Equal(0, (int)call(browser, Compare + "writePDFToTempandCountPages", new { sessionid = kid, companyid = "0001", filevid = target, uniqFolderName = "pages", fileName = outside }));
            Assert.False(System.IO.File.Exists(outside)); // a file name is kept inside the compare's folder
            // Both counting methods see two pages in the copy inside the folder.
            Assert.Equal(2, (int)call(browser, Compare + "getPageCountByIM", new { filePath = folder + "/target.pdf" }));
            Assert.Equal(2, (int)call(browser, Compare + "getPdfPageCount", new { pdfVid = folder + "/target.pdf" }));
            System.IO.File.WriteAllBytes(outside, pdf("0 0 1 rg 20 20 50 50 re f", 2)); // a file outside the compare's folder is not counted
            Assert.Equal(0, (int)call(browser, Compare + "getPageCountByIM", new { filePath = outside }));
            Assert.Equal(0, (int)call(browser, Compare + "getPdfPageCount", new { pdfVid = outside }));
            call(browser, Compare + "runICPython", new { sessionid = kid, companyid = "0001", file1vid = source, file2vid = outside, desktopCompare = true, uniqFolderName = "pages" });
            Assert.False(System.IO.File.Exists(folder + "/target_0.png")); // a desktop target is read from the compare's folder only
            // The same desktop compare, pointed at the copy inside the folder, renders the
            // target's first page.
            call(browser, Compare + "runICPython", new { sessionid = kid, companyid = "0001", file1vid = source, file2vid = folder + "/target.pdf", desktopCompare = true, uniqFolderName = "pages" });
            Assert.True(System.IO.File.Exists(folder + "/target_0.png"));
            System.IO.File.Delete(outside);
            string text = upload("j26-notes.txt", Encoding.ASCII.GetBytes("Notes"));
            Assert.False((bool)call(browser, Compare + "runICPython", new { sessionid = kid, companyid = "0001", file1vid = text, file2vid = text, desktopCompare = false, uniqFolderName = "text" })["isSuccess"]); // only PDFs are rendered
        }

        [Fact]
        public void WhoseAnnotationsAUserIsShownFollowsHisRoles()
        {
            string version = upload("j24-roles.pdf", pdf("0 0 1 rg 20 20 50 50 re f"));
            // The admin annotates the file, so there is an author other than the plain user to
            // list.
            save(signin("admin", "Admin@123"), version, annotation(1, 200, 200, "#ff0000"));
            string jsmith = signin("jsmith", "User@1234");
            try
            {
                // Before any role rows are added, the plain user is offered no users.
                Assert.Empty(users(details(jsmith, version)));

                // Granting the role ending in 1402 lists all first and then the author, with the
                // author's display name.
                Site.Sql("insert into portal_roleuser (role_id, user_kid, tenant_id) values ('ROL000000000000000000000001402', 'U0002', 'T0001')");
                JToken shown = details(jsmith, version);
                Assert.Equal(new[] { "all", "U0001" }, users(shown));
                Assert.Equal("Administrator", shown["UserList"][1]["userName"].ToString());

                // Adding the role ending in 1401 as well puts U0002 itself at the head of the
                // list.
                Site.Sql("insert into portal_roleuser (role_id, user_kid, tenant_id) values ('ROL000000000000000000000001401', 'U0002', 'T0001')");
                Assert.Equal(new[] { "U0002", "all", "U0001" }, users(details(jsmith, version)));
                // With an empty participant instance, U0002 drops out of the list while the others
                // stay.
                Assert.Equal(new[] { "all", "U0001" }, users(details(jsmith, version, "")));
            }
            finally
            {
                // Deletes every role row of U0002, so the grants do not carry over into other
                // tests.
                Site.Sql("delete from portal_roleuser where user_kid='U0002'");
            }
        }

        [Fact]
        public void OnlyTheAuthorsOwnAnnotationOfHisStepIsEditable()
        {
            string version = upload("j24-readonly.pdf", pdf("0 0 1 rg 20 20 50 50 re f"));
            string kid = signin("jsmith", "User@1234");
            // The plain user saves under the default participant instance.
            save(kid, version, annotation(1, 200, 200, "#ff0000"));

            Assert.False((bool)details(kid, version)["allAnnotationList"].Single()["isreadonly"]);
            // Asked for another participant instance, the same annotation is read-only, both in
            // the flag and inside its stored Object_Json.
            JToken otherStep = details(kid, version, "PIN000000000000000000000001402")["allAnnotationList"].Single();
            Assert.True((bool)otherStep["isreadonly"]);
            Assert.True((bool)JObject.Parse(otherStep["Object_Json"].ToString())["readOnly"]);
        }

        [Fact]
        public void AnnotationsAreUpdatedAndRemovedByTheirStateAndRefusedWithoutASession()
        {
            string version = upload("j24-states.pdf", pdf("0 0 1 rg 20 20 50 50 re f"));
            string kid = signin("jsmith", "User@1234");
            JToken saved = save(kid, version, annotation(1, 200, 200, "#ff0000"), annotation(1, 20, 20, "#ff0000"));
            string[] guids = saved["data"].Select(a => a["Object_Guid"].ToString()).ToArray();

            // Starts from the JSON as stored and moves the annotation to x 300.
            JObject moved = JObject.Parse(saved["data"][0]["Object_Json"].ToString());
            moved["origX"] = 300;
            // State 3 replaces the annotation's JSON and state 4 removes it; the removal needs
            // only the GUID, so its JSON is empty.
            object modified = new { Object_Guid = guids[0], Object_Json = moved.ToString(), page = "1", ObjectType = "annotation", ObjectState = "3" };
            object removed = new { Object_Guid = guids[1], Object_Json = "{}", page = "1", ObjectType = "annotation", ObjectState = "4" };
            // This mixed batch of an update and a removal answers Delete Success.
            Assert.Equal("Delete Success", call(new Browser(), Annotations + "/SaveAnnotations", new { annotations = new[] { modified, removed }, fileversionid = version, sessionid = kid, companyid = "0001", annotationstatus = "save" })["errormessage"].ToString());
            // Only the moved annotation remains, so group_concat yields a single JSON object whose
            // origX is 300.
            Assert.Equal(300, (int)JObject.Parse(Site.Sql("select group_concat(object_json) from artwork_annotations where file_versionid=@p0", version))["origX"]);

            // An unknown session id is refused with the invalidsession status, read by casting the
            // number to the enum.
            Assert.Equal("invalidsession", ((Fendetec.Artwork.status)(int)save("NOSUCHSESSION", version, annotation(1, 0, 0, "#ff0000"))["requeststatus"]).ToString());
            // An empty first file version id is refused with a message in Msg.
            JToken noFile = call(new Browser(), Compare + "ICPythonNew", new { sessionid = kid, companyid = "0001", file1vid = "", file2vid = version, uniqFolderName = "none", minPageCount = 1, pageMap = "", isCusPaging = false, isCmpManuval = false, isDesktop = false, cmpFileType = "pdf" });
            Assert.Equal("Invalid file version id", noFile["Msg"].ToString());
        }
    }
}
