/*
 * Serves a document viewer's annotations through static page methods and streams an annotated PDF
 * when the page itself is requested. Each web method resolves its session id and company id
 * through getsessionbyid, which looks the session up with httpsessionwebmethod and opens a tenant
 * database and user. It then runs its SQL against the ARTWORK_ANNOTATIONS table and closes both
 * objects in its finally block. GetAnnotationDetails pairs the author list from
 * UserListForAnnotation, gated by role flags from loadAccessAreas, with the rows from
 * Get_AllAnnotations, and SaveAnnotations applies client changes inside one transaction.
 * SavePdfAnnotations writes Tempfile.pdf under a generated folder id, which a later request passes
 * back as tempdestid for Page_Load to stream. The page-level obj_db and obj_user are set in
 * page_PreInit and released in Page_Unload, apart from the per-call objects the static methods
 * open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.IO;
using System.Data;
using System.Globalization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web.Script.Serialization;
using Fendetec;
using Fendetec.Util;
using Fendetec.Security;
using System.IO.Compression;
using Fendetec.DMS.SqlStorage;
using Annotationeer.Tool;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections;

public partial class viewerAnnotations : System.Web.UI.Page
{
    /// <summary>
    /// Page-lifetime database object, opened by page_PreInit from the kid and companyid query
    /// values and closed in Page_Unload; the static web methods never use it and open their own per
    /// call.
    /// </summary>
    protected karomidb obj_db;
    private user obj_user;
    /// <summary>
    /// Filled only by the instance loadAccessAreas(string); the static methods keep their access
    /// flags in a local variable instead.
    /// </summary>
    private AccessArea UserAccessArea;
    #region Global variables

    /// <summary>
    /// Reply shape of GetAnnotationDetails; errorcode is set to 0 on both the success path and the
    /// exception path, so callers tell outcomes apart by requeststatus and errormessage.
    /// </summary>
    public class annResponse
    {
        public List<UserDetails> UserList;
        public List<ArtworkAnnotation> allAnnotationList;
        public Fendetec.Artwork.status requeststatus;
        public int errorcode;
        public string errormessage;
    }
    public static string pdfSrcfolderPath = string.Empty;
    public static string pdfDestfolderPath = string.Empty;

    public class config
    {
        public bool edit;
        public bool reply;
        public bool delete;
        public bool properties;

    }
    /// <summary>
    /// One entry of the author list, or the author attached to an annotation; userKid "all" marks
    /// the combined entry built in UserListForAnnotation, and canAnnotate is true only for the
    /// current user's own entry.
    /// </summary>
    public class UserDetails
    {
        public string userKid;
        public string userName;
        public bool canAnnotate;
        public string ParticipantInstanceId;
    }

    /// <summary>
    /// State codes that travel as strings in ArtworkAnnotation.ObjectState, so every comparison
    /// uses their ToString() form; Delete, for example, becomes "4", the literal SavePdfAnnotations
    /// checks.
    /// </summary>
    public static class objectState
    {
        public static int New = 1;
        public static int Existing = 2;
        public static int Modified = 3;
        public static int Delete = 4;
    }

    /// <summary>
    /// One annotation row as exchanged with the browser. Object_Json holds the client's annotation
    /// object; the server rewrites its id, modified and readOnly keys in several methods, and
    /// SavePdfAnnotations reads many more keys from it.
    /// </summary>
    public class ArtworkAnnotation
    {
        public Int32 Id;
        public string Object_Guid;
        public string Object_Json;
        public string AddedBy;
        public string AddedDate;
        public string ModifiedDate;
        public string page;
        public string ObjectType;
        public string ObjectState;
        public int ViewerType;
        public string WorkItemId;
        public string ParticipantInstanceId;
        /// <summary>
        /// Computed per request in Get_AllAnnotations and copied into the JSON as readOnly; it is
        /// not stored in the table.
        /// </summary>
        public bool isreadonly;
        public UserDetails users;
        public string FileVersionID;

    }

    #endregion

    #region to get annotation Details

    /// <summary>
    /// Entry point for the viewer's initial load. An empty session or company id returns an error
    /// at once, while a null one passes this check, makes getsessionbyid leave both objects null
    /// and so returns invalidsession. After validation it loads the language strings, builds the
    /// author list and the annotation list with the same database and user, and the finally block
    /// releases those whether or not an exception occurred.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static annResponse GetAnnotationDetails(string FileversionId, string sessionid, string companyid, string participantInstanceID)
    {
        annResponse response = new annResponse();
        UserDetails userinnerList = new UserDetails();

        ArtworkAnnotation getAllAnnot_data = new ArtworkAnnotation();
        karomidb obj_db = null;
        user obj_user = null;
        language obj_language = null;

        try
        {
            #region validation of sessionid

            if (sessionid != "" && companyid != "")
            {
                getsessionbyid(sessionid, companyid, out obj_db, out obj_user);
            }
            else
            {
                response.requeststatus = Fendetec.Artwork.status.error;
                response.errormessage = "Session id or Company id cannot be null";
                return response;
            }

            // Both null checks are needed: getsessionbyid can return obj_db null with obj_user set
            // when userlocked is 3, or obj_db set with obj_user null when it throws partway.
            if (obj_db == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, karomidb object is null";
                return response;
            }

            if (obj_user == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, loggedinuser object is null";
                return response;
            }
            #endregion

            // The language object only supplies the labels for the my-annotations and
            // all-annotations entries built in UserListForAnnotation.
            obj_language = new language("Viewer_lang", obj_db.serverconfig.installdir + "\\viewerlibrary\\pages\\languages\\", obj_db.locale);

            // Both builders share the same open database and user, which are released only after
            // both have run.
            response.UserList = UserListForAnnotation(FileversionId, participantInstanceID, ref obj_db, ref obj_user, ref obj_language);
            response.allAnnotationList = Get_AllAnnotations(FileversionId, participantInstanceID, ref obj_db, ref obj_user);
            response.requeststatus = Fendetec.Artwork.status.success;
            response.errorcode = 0;
            response.errormessage = "Success";
            return response;
        }
        catch (Exception ex)
        {
            // Both builders catch their own exceptions, so failures inside them arrive as a null
            // author list or a shortened annotation list with success status, not through this
            // branch.
            response.UserList = null;
            response.allAnnotationList = null;
            response.requeststatus = Fendetec.Artwork.status.error;
            response.errorcode = 0;
            response.errormessage = ex.Message;
            return response;
        }
        finally
        {
            if (obj_user != null)
            {
                obj_user.Dispose();
            }
            obj_user = null;

            if (obj_db != null)
            {
                obj_db.close();
                obj_db.Dispose();
            }
            obj_db = null;
        }
    }

    /// <summary>
    /// Builds the author picker for the viewer from the caller's access flags. With
    /// ViewWFAnnotation and a non-empty participantInstanceID the current user gets an editable
    /// my-annotations entry first. With ViewWFOthersAnnotation an all entry follows, then one
    /// read-only entry per distinct author row of this file version other than the current user.
    /// Any exception is logged and null is returned instead of a list.
    /// </summary>
    public static List<UserDetails> UserListForAnnotation(string FileversionId, string participantInstanceID, ref karomidb obj_db, ref user obj_user, ref language obj_language)
    {
        string ssql = "";
        DataSet rsannotationmapping = null;
        List<UserDetails> UserList = new List<UserDetails>();
        AccessArea UserAccessArea;
        UserDetails userDetails = null;

        try
        {
            loadAccessAreas(ref obj_db, ref obj_user, out UserAccessArea);

            // A null participantInstanceID passes this non-empty test. Example: flags 0x40001
            // (Approve and ViewWFAnnotation) with participant "p1" add the own entry, while the
            // same flags with participant "" add nothing here.
            if (participantInstanceID != "" && hasAccess(AccessArea.ViewWFAnnotation, ref UserAccessArea))
            {
                userDetails = new UserDetails();
                userDetails.userKid = obj_user.user_kid;
                userDetails.canAnnotate = true;
                userDetails.userName = obj_language.getvalue("VIEWER_MYANNOTATION");
                UserList.Add(userDetails);
            }

            if (hasAccess(AccessArea.ViewWFOthersAnnotation, ref UserAccessArea))
            {
                userDetails = new UserDetails();
                userDetails.userKid = "all";
                userDetails.canAnnotate = false;
                userDetails.userName = obj_language.getvalue("VIEWER_ALLANNOTATION");
                UserList.Add(userDetails);

                rsannotationmapping = new DataSet();
                // DISTINCT covers all three columns, so one author who annotated under two
                // participant instances yields two entries, each with its own
                // ParticipantInstanceId.
                ssql = "SELECT DISTINCT ADDEDBY, USER_LASTNAME, PARTICIPANTINSTANCE_ID FROM "
                + obj_db.datadb + " ARTWORK_ANNOTATIONS " + obj_db.nolock + "  INNER JOIN PORTAL_USER ON "
                + " ARTWORK_ANNOTATIONS.ADDEDBY= PORTAL_USER.USER_KID AND FILE_VERSIONID='" + escapesql(FileversionId) + "'";

                // A non-zero result from GetDataSet is treated as failure and leaves only the all
                // entry added above.
                if (obj_db.GetDataSet(ssql, out rsannotationmapping) == 0)
                {
                    if (rsannotationmapping != null)
                    {
                        if (rsannotationmapping.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < rsannotationmapping.Tables[0].Rows.Count; i++)
                            {
                                // The current user is skipped because their own entry, when
                                // allowed, was already added above with canAnnotate true.
                                if (obj_user.user_kid != rsannotationmapping.Tables[0].Rows[i]["ADDEDBY"].ToString())
                                {
                                    userDetails = new UserDetails();
                                    userDetails.userKid = rsannotationmapping.Tables[0].Rows[i]["ADDEDBY"].ToString();
                                    userDetails.userName = rsannotationmapping.Tables[0].Rows[i]["USER_LASTNAME"].ToString();
                                    userDetails.canAnnotate = false;
                                    userDetails.ParticipantInstanceId = rsannotationmapping.Tables[0].Rows[i]["PARTICIPANTINSTANCE_ID"].ToString();
                                    UserList.Add(userDetails);
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
            UserList = null;
            return null;
        }
        finally
        {
            // The finally runs before either return, so the DataSet is released on success and on
            // the logged-error path alike.
            if (rsannotationmapping != null)
            {
                rsannotationmapping.Clear();
                rsannotationmapping.Dispose();
            }
            rsannotationmapping = null;
        }
        return UserList;
    }

    /// <summary>
    /// Loads every annotation row of one file version regardless of author and shapes it for the
    /// browser. For each row it reloads the file version and its file to compare version numbers,
    /// fetches the author's last name with a separate query, shifts ADDEDDATE by the user's time
    /// zone and stamps readOnly into the JSON. An exception stops the loop and is logged, and the
    /// rows added so far are still returned.
    /// </summary>
    public static List<ArtworkAnnotation> Get_AllAnnotations(string FileversionId, string participantInstanceID, ref karomidb obj_db, ref user obj_loggedinuser)
    {
        DataSet rsannotations = null;
        String ssql = string.Empty;
        List<ArtworkAnnotation> GetAllAnnotationList = new List<ArtworkAnnotation>();
        try
        {
            ssql = "SELECT ID, OBJECT_GUID, OBJECT_JSON, ADDEDBY, ADDEDDATE , MODIFIEDDATE, OBJECT_TYPE, PAGE, "
                 + "WORKITEM_ID ,PARTICIPANTINSTANCE_ID FROM " + obj_db.datadb + " ARTWORK_ANNOTATIONS " + obj_db.nolock + "  WHERE FILE_VERSIONID='"
                 + FileversionId.Replace("'", "''") + "'";
            if (obj_db.GetDataSet(ssql, out rsannotations) == 0)
            {
                if (rsannotations != null)
                {
                    if (rsannotations.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < rsannotations.Tables[0].Rows.Count; i++)
                        {
                            // The version and its file are loaded again on every row with the same
                            // id, so each iteration compares the same pair of version numbers in
                            // the read-only test below.
                            sqlfileversion obj_selectedfileversion = new sqlfileversion();
                            sqlfile obj_file = new sqlfile();
                            obj_selectedfileversion.db = obj_db;
                            obj_selectedfileversion.loggedinuser = obj_loggedinuser;
                            obj_file.db = obj_db;
                            obj_file.loggedinuser = obj_loggedinuser;
                            obj_selectedfileversion.load(FileversionId);
                            obj_file.load(obj_selectedfileversion.fileid);

                            ArtworkAnnotation getAllAnnot_data = new ArtworkAnnotation();
                            UserDetails userDetails = new UserDetails();

                            userDetails.userKid = rsannotations.Tables[0].Rows[i]["ADDEDBY"].ToString();
                            // The last name comes from its own PORTAL_USER query per row, so an
                            // author with several annotations is looked up once for each.
                            userDetails.userName = GetUserLastName(rsannotations.Tables[0].Rows[i]["ADDEDBY"].ToString(), ref obj_db);
                            getAllAnnot_data.users = userDetails;
                            getAllAnnot_data.FileVersionID = FileversionId;
                            getAllAnnot_data.Id = System.Convert.ToInt32(rsannotations.Tables[0].Rows[i]["ID"].ToString());
                            getAllAnnot_data.Object_Guid = rsannotations.Tables[0].Rows[i]["OBJECT_GUID"].ToString();
                            getAllAnnot_data.Object_Json = rsannotations.Tables[0].Rows[i]["OBJECT_JSON"].ToString();
                            // Every row loaded here is marked Existing, which serializes as "2".
                            getAllAnnot_data.ObjectState = objectState.Existing.ToString();
                            getAllAnnot_data.AddedBy = rsannotations.Tables[0].Rows[i]["ADDEDBY"].ToString();
                            string editeddate = rsannotations.Tables[0].Rows[i]["ADDEDDATE"].ToString();
                            // ADDEDDATE is parsed with these patterns supplied as the format
                            // provider, then treated as the stored time before the offset is
                            // applied.
                            DateTimeFormatInfo info = new DateTimeFormatInfo();
                            info.LongDatePattern = "yyyy-MM-dd HH:mm tt";
                            info.ShortDatePattern = "yyyy-MM-dd";
                            DateTime editedon = System.Convert.ToDateTime(editeddate, info);

                            // The user's time zone offset is added to the stored time; for example
                            // 10:00:45 with an offset of +05:30 becomes 15:30:45.
                            TimeSpan duration = obj_loggedinuser.gettimezone();
                            editedon = editedon.Add(duration);

                            // Round-tripping through a minutes-only pattern drops the seconds, so
                            // 15:30:45 becomes 15:30:00 and AddedDate always ends in :00;
                            // ModifiedDate below is passed through unshifted.
                            DateTime db_date = DateTime.ParseExact(editedon.ToString("yyyy-MM-dd HH:mm tt"), "yyyy-MM-dd HH:mm tt", System.Globalization.CultureInfo.InvariantCulture);

                            getAllAnnot_data.AddedDate = db_date.ToString("MM/dd/yyyy HH:mm:ss");
                            getAllAnnot_data.ModifiedDate = rsannotations.Tables[0].Rows[i]["MODIFIEDDATE"].ToString();
                            getAllAnnot_data.ObjectType = rsannotations.Tables[0].Rows[i]["OBJECT_TYPE"].ToString();
                            getAllAnnot_data.page = rsannotations.Tables[0].Rows[i]["PAGE"].ToString();
                            getAllAnnot_data.WorkItemId = rsannotations.Tables[0].Rows[i]["WORKITEM_ID"].ToString();
                            getAllAnnot_data.ParticipantInstanceId = rsannotations.Tables[0].Rows[i]["PARTICIPANTINSTANCE_ID"].ToString();
                            // A null participant becomes an empty string so it can match rows
                            // whose PARTICIPANTINSTANCE_ID is empty or DBNull, both of which
                            // ToString() as an empty string.
                            if (participantInstanceID == null)
                            {
                                participantInstanceID = "";
                            }
                            // Editable only when all three hold: the row's participant instance
                            // equals the caller's, the loaded version's number equals the file's
                            // version number, and the row was added by the logged-in user.
                            // Example: an own row with matching participant but differing version
                            // numbers gives isreadonly true.
                            getAllAnnot_data.isreadonly = participantInstanceID == rsannotations.Tables[0].Rows[i]["PARTICIPANTINSTANCE_ID"].ToString()
                                                          && obj_file.versionno == obj_selectedfileversion.versionno && rsannotations.Tables[0].Rows[i]["ADDEDBY"].ToString() == obj_loggedinuser.user_kid ? false : true;

                            // JObject.Parse throws on malformed stored JSON, which ends the loop
                            // through the catch below and drops this row and all later ones.
                            JObject data = JObject.Parse(getAllAnnot_data.Object_Json);
                            // readOnly is written as a JSON boolean, overwriting any value stored
                            // with the object.
                            data["readOnly"] = getAllAnnot_data.isreadonly;
                            getAllAnnot_data.Object_Json = JsonConvert.SerializeObject(data);
                            GetAllAnnotationList.Add(getAllAnnot_data);
                        }
                    }
                }
            }
        }

        catch (Exception ex)
        {
            Fendetec.Util.errorlogger.logerror(ex);
        }

        finally
        {
            if (rsannotations != null)
            {
                rsannotations.Clear();
                rsannotations.Dispose();
            }
            rsannotations = null;
        }

        return GetAllAnnotationList;
    }

    /// <summary>
    /// Returns USER_LASTNAME for one user kid, or the initial empty string when the query throws.
    /// </summary>
    private static string GetUserLastName(string str_user_kid, ref karomidb obj_db)
    {

        string str_username = "";
        string ssql = "";
        try
        {
            ssql = "SELECT USER_LASTNAME FROM " + obj_db.datadb + " PORTAL_USER " + obj_db.nolock + "  WHERE USER_KID='" + str_user_kid + "'";
            obj_db.GetSingleValue(ssql, 0, ref str_username);

        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        return str_username;
    }

    /// <summary>
    /// Runs early in the page lifecycle of the download request: it resolves the kid and companyid
    /// query values into the instance obj_db and obj_user that Page_Load uses, and transfers the
    /// request to the login page when either fails to resolve.
    /// </summary>
    protected void page_PreInit(object sender, EventArgs e)
    {
        string str_companyid = "";
        try
        {
            #region validate session

            string str_sessionid = Request.QueryString["kid"];
            str_companyid = Request.QueryString["companyid"];
            getsessionbyid(str_sessionid, str_companyid, out obj_db, out obj_user);

            if ((obj_db == null) || (obj_user == null))
            {
                // The transfer target is built from the master page's virtual folder, the
                // LOGIN_DEFAULT link, the master's validsession value and links.returl().
                Server.Transfer(Master.virtualfolderpath + links.pageurl("LOGIN_DEFAULT") + "?loginstatus=" + Master.validsession + "&returl=" + links.returl());
                Response.End();
            }

            #endregion

        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }

    }

    #endregion

    #region For Download PDF

    /// <summary>
    /// Streams a previously generated annotated PDF. The folder id comes from tempdestid, the value
    /// SavePdfAnnotations returns as annotationFileVersionId, and filename becomes the download
    /// name; nothing is written when the resolved path falls outside the Destfile base folder or
    /// the file is absent.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // These reads sit outside the try, so a request without kid or companyid throws out of
        // Page_Load instead of being logged.
        string sessionid = Request.QueryString["kid"].ToString();
        string companyid = Request.QueryString["companyid"].ToString();

        string pdfFileSrcPath = string.Empty;
        try
        {
            string tempdestid = Request.QueryString["tempdestid"];
            string fileName = Request.QueryString["filename"];
            // For the download to find files written by SavePdfAnnotations, this root must resolve
            // to the same folder as serverconfig.tempfolderpath() there, since both append
            // PdfAnnotations\Destfile.
            string destBaseFolder = obj_db.serverconfig.karomienterprisetemppath() + "\\" + "PdfAnnotations\\" + "Destfile\\";
            string destFolderPath = destBaseFolder + tempdestid;

            pdfFileSrcPath = destFolderPath + "\\" + "Tempfile.pdf";
            // isinsidefolder resolves relative segments first, so a tempdestid such as ..\..\other
            // makes the full path leave Destfile and the file is not served.
            if (isinsidefolder(destBaseFolder, pdfFileSrcPath) && File.Exists(pdfFileSrcPath))
            {
                getfile(pdfFileSrcPath, fileName);
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        finally
        {
        }
    }

    /// <summary>
    /// Reports whether str_path, after Path.GetFullPath resolves any . and .. segments, lies under
    /// str_basefolder. The appended separator keeps a sibling such as C:\t\Destfile2\a.pdf from
    /// matching a base of C:\t\Destfile, and the prefix test ignores case.
    /// </summary>
    private static bool isinsidefolder(string str_basefolder, string str_path)
    {
        string str_fullbase = Path.GetFullPath(str_basefolder);
        if (!str_fullbase.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            str_fullbase += Path.DirectorySeparatorChar;
        }
        string str_fullpath = Path.GetFullPath(str_path);
        return str_fullpath.StartsWith(str_fullbase, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Writes the whole file into the current response as a PDF attachment named fileName.
    /// Exceptions only go to the console error stream with their stack trace, and the return value
    /// is 0 on every path.
    /// </summary>
    private static int getfile(string pdfFileDestPath, string fileName)
    {
        int nretval = 0;
        HttpContext Context = HttpContext.Current;
        FileStream _FileStream = null;
        try
        {
            if (File.ReadAllBytes(pdfFileDestPath) != null)
            {
                // The buffer is sized from the stream length and filled by a single Read call
                // before being written to the response.
                _FileStream = File.Open(pdfFileDestPath, FileMode.Open);

                byte[] _Buffer = new Byte[_FileStream.Length];
                _FileStream.Read(_Buffer, 0, Convert.ToInt32(_FileStream.Length));

                System.Web.HttpContext.Current.Response.AddHeader("Content-disposition",
                    "attachment; filename=" + fileName);
                System.Web.HttpContext.Current.Response.ContentType = "application/pdf";
                System.Web.HttpContext.Current.Response.BinaryWrite(_Buffer);
            }
            else
            {
                Context.Response.ContentType = "text/html";
                Context.Response.Write("no content");
            }
        }
        catch (System.Exception ex)
        {
            System.Console.Error.WriteLine("[AnnotationeerSaver] getfile(): " + ex.StackTrace);
        }
        finally
        {
            if (_FileStream != null)
            {
                _FileStream.Flush();
                _FileStream.Close();
                _FileStream.Dispose();
            }
            _FileStream = null;
        }
        return nretval;
    }

    #endregion

    #region For Pdf Annotation

    /// <summary>
    /// Instance counterpart of the static loadAccessAreas, using the page's obj_db and obj_user and
    /// storing the result in the UserAccessArea field. A null or blank id throws into the catch,
    /// which logs it and leaves the field as it was; otherwise the field is reset to Default before
    /// roles are matched.
    /// </summary>
    private void loadAccessAreas(string userID)
    {
        try
        {
            if (userID == null || userID.Trim() == "")
            {
                throw new Exception("Invalid User ID");
            }

            List<Roles> _userRoles = GetUserRoles(userID, ref obj_db);
            UserAccessArea = AccessArea.Default;
            if (_userRoles == null || _userRoles.Count == 0)
            {
                return;
            }
            string[] RoleNames = Enum.GetNames(typeof(AccessArea));
            foreach (Roles Role in _userRoles)
            {
                foreach (string RoleName in RoleNames)
                {
                    if (Role.Name.Trim().ToUpper().Replace(" ", "") == RoleName.Trim().ToUpper())
                    {
                        AccessArea RoleValue;
                        Enum.TryParse(RoleName, out RoleValue);
                        UserAccessArea |= RoleValue;
                    }
                }
            }

            // As in the static version, PrimaryUser is added only after a non-empty role list,
            // because the no-roles case returned above.
            if (obj_user.isadmin)
            {
                this.UserAccessArea |= AccessArea.PrimaryUser;
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
    }

    #endregion

    #region Annotations Save

    /// <summary>
    /// Produces an annotated copy of a file version as a PDF. After the session checks it builds a
    /// per-user source folder and a destination folder named by tempdestid under the temp
    /// PdfAnnotations folder. It writes the stored file into the source folder through
    /// getSourceFile, converts each non-deleted annotation's JSON into the saver's Annotation
    /// objects, and lets the saver produce Tempfile.pdf. The reply's annotationFileVersionId is the
    /// id Page_Load later takes as tempdestid.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static Fendetec.Artwork.response<AnnotationPdfDetails> SavePdfAnnotations(List<ArtworkAnnotation> annotationsList, int rotateAngle,
        string FileVersionId, string User_kid, string sessionid, string companyid)
    {
        karomidb obj_db = null;
        user obj_user = null;
        Fendetec.Artwork.response<AnnotationPdfDetails> response = new Fendetec.Artwork.response<AnnotationPdfDetails>();
        try
        {
            #region validation of sessionid

            if (sessionid != "" && companyid != "")
            {
                getsessionbyid(sessionid, companyid, out obj_db, out obj_user);
            }
            else
            {
                response.requeststatus = Fendetec.Artwork.status.error;
                response.errormessage = "Session id or Company id cannot be null";
                return response;
            }

            if (obj_db == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, karomidb object is null";
                return response;
            }

            if (obj_user == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, loggedinuser object is null";
                return response;
            }
            #endregion

            //to get annotationeer folder and annotationeer images location
            string tempFolderPath = obj_db.serverconfig.tempfolderpath() + "\\PdfAnnotations\\";
            // The source folder and tempdestid each take their own getuniquenumber value for the
            // user.
            string srcFolderPath = tempFolderPath + "Sourcefile\\" + glbfunctions.getuniquenumber(obj_user.user_kid);
            string tempdestid = glbfunctions.getuniquenumber(obj_user.user_kid);
            string destFolderPath = tempFolderPath + "Destfile\\" + tempdestid;
            string pdfFileSrcPath = string.Empty;
            string pdfFileDestPath = destFolderPath + "\\" + "Tempfile.pdf";
            // This directory is passed to the saver as its first argument, alongside each
            // annotation's iconSrc value stored in Icon below.
            string annotationeerImgPath = glbfunctions.karomienterprisedirectory();
            annotationeerImgPath += "\\valrilio\\viewerlibrary\\assets\\images\\annotate\\";
            // getSourceFile loads the version once to write its content; the block below loads the
            // same id again only to read its title.
            int nretval = getSourceFile(ref srcFolderPath, out pdfFileSrcPath, FileVersionId, ref obj_db, ref obj_user);
            AnnotationPdfDetails outputPDF = new AnnotationPdfDetails();

            sqlfileversion obj_fileversion = new sqlfileversion();
            obj_fileversion.db = obj_db;
            obj_fileversion.loggedinuser = obj_user;
            obj_fileversion.load(FileVersionId);

            if (obj_fileversion.ifexists)
            {
                // Spaces become underscores, so a title "Final Label v2" is returned as
                // Final_Label_v2; when the version does not exist FileVersionId stays null.
                outputPDF.FileVersionId = obj_fileversion.versiontitle.Replace(' ', '_');
            }
            obj_fileversion.Dispose();
            obj_fileversion = null;

            ArrayList annotations = new ArrayList();

            #region Annotations
            // Annotations are converted only when the source file was written; any other code from
            // getSourceFile leaves the list handed to the saver empty.
            if (nretval == 0)
            {
                // Works on a copy of the posted list; a null annotationsList makes this
                // constructor throw, which ends in the error response.
                List<ArtworkAnnotation> _annotationslist = new List<ArtworkAnnotation>(annotationsList);

                for (int i = 0; i < _annotationslist.Count; i++)
                {
                    Annotation annotation = new Annotation();

                    JObject data = JObject.Parse(_annotationslist[i].Object_Json);
                    // Items marked Delete ("4") are left out of the PDF; New, Existing and
                    // Modified items are all drawn.
                    if (_annotationslist[i].ObjectState != "4")
                    {
                        // Each cast throws when its key is missing or not convertible, which
                        // aborts the whole call through the outer catch rather than skipping one
                        // annotation.
                        annotation.AnnotationType = (int)data.GetValue("annotationType");
                        annotation.Id = (Int64)data.GetValue("id");
                        annotation.PageIndex = (int)data.GetValue("pageIndex");
                        // At 90 or 270 degrees the three text-markup types swap the stored page
                        // size, e.g. pageWidth 600 and pageHeight 800 become PageWidth 800 and
                        // PageHeight 600; other types and other angles keep the size as sent.
                        if (rotateAngle == 90 || rotateAngle == 270)
                        {
                            if (annotation.AnnotationType == Annotation.TYPE_TEXT_STRIKE_THROUGH ||
                            annotation.AnnotationType == Annotation.TYPE_TEXT_HIGHLIGHT ||
                            annotation.AnnotationType == Annotation.TYPE_TEXT_UNDERLINE)
                            {
                                annotation.PageHeight = (int)data.GetValue("pageWidth");
                                annotation.PageWidth = (int)data.GetValue("pageHeight");
                            }
                            else
                            {
                                annotation.PageWidth = (int)data.GetValue("pageWidth");
                                annotation.PageHeight = (int)data.GetValue("pageHeight");
                            }
                        }
                        else
                        {
                            annotation.PageWidth = (int)data.GetValue("pageWidth");
                            annotation.PageHeight = (int)data.GetValue("pageHeight");
                        }
                        annotation.MeasurementType = (int)data.GetValue("measurementType");
                        annotation.Text = data.GetValue("text").ToString();
                        annotation.FontSize = (int)data.GetValue("fontSize");
                        annotation.Font = data.GetValue("font").ToString();
                        annotation.Color = data.GetValue("color").ToString();
                        annotation.BackgroundColor = data.GetValue("backgroundColor").ToString();
                        annotation.Icon = data.GetValue("iconSrc").ToString();
                        annotation.DocId = (Int64)data.GetValue("docId");
                        // readOnly is read as an integer here, while Get_AllAnnotations writes it
                        // into the JSON as a boolean.
                        annotation.ReadOnly = (int)data.GetValue("readOnly");
                        annotation.OrigX = (float)data.GetValue("origX");
                        annotation.OrigY = (float)data.GetValue("origY");
                        annotation.OrigW = (float)data.GetValue("origW");
                        annotation.OrigH = (float)data.GetValue("origH");

                        #region drawingPositions
                        // Every drawing position is tagged with the parent annotation's id taken
                        // from the JSON.
                        JArray drawingPositions_arr = (JArray)data.GetValue("drawingPositions");
                        ArrayList drawingPositions = new ArrayList();
                        for (int j = 0; j < drawingPositions_arr.Count; j++)
                        {
                            JObject drawingPositions_item = (JObject)drawingPositions_arr[j];
                            DrawingPosition drawingPosition = new DrawingPosition();
                            drawingPosition.Id = (Int64)drawingPositions_item.GetValue("id");
                            drawingPosition.AnnotationId = (Int64)(int)data.GetValue("id");
                            drawingPosition.OrigX = (float)drawingPositions_item.GetValue("origX");
                            drawingPosition.OrigY = (float)drawingPositions_item.GetValue("origY");

                            drawingPositions.Add(drawingPosition);
                        }
                        //For distance annotations the saver expects the leftmost point as the first drawing position
                        if (annotation.AnnotationType == Annotation.TYPE_MEASUREMENT_DISTANCE)
                        {
                            // Only the first two positions are compared and swapped; a list with
                            // fewer than two positions throws and ends the request through the
                            // outer catch. Example: OrigX 300 then 120 are reordered to 120 then
                            // 300.
                            DrawingPosition holdDrawingPosition = new DrawingPosition();

                            DrawingPosition objDrawingPosition0 = (DrawingPosition)drawingPositions[0];


                            DrawingPosition objDrawingPosition1 = (DrawingPosition)drawingPositions[1];

                            if (objDrawingPosition0.OrigX > objDrawingPosition1.OrigX)
                            {
                                DrawingPosition drawingPosition1Value = new DrawingPosition();
                                drawingPosition1Value = (DrawingPosition)drawingPositions[1];
                                drawingPositions[1] = (DrawingPosition)drawingPositions[0];
                                drawingPositions[0] = drawingPosition1Value;
                                drawingPosition1Value = null;
                            }
                            objDrawingPosition1 = null;
                        }
                        annotation.DrawingPositions = drawingPositions;
                        #endregion

                        #region highlightTextRects
                        // Each rectangle keeps its own domRotateAngle plus the orig left, top,
                        // width and height from the JSON, and is tied to the parent annotation id.
                        JArray highlightTextRects_arr = (JArray)data.GetValue("highlightTextRects");
                        ArrayList highlightTextRects = new ArrayList();
                        for (int j = 0; j < highlightTextRects_arr.Count; j++)
                        {
                            JObject highlightTextRects_item = (JObject)highlightTextRects_arr[j];
                            HighlightTextRect highlightTextRect = new HighlightTextRect();
                            highlightTextRect.Id = (Int64)highlightTextRects_item.GetValue("id");
                            highlightTextRect.AnnotationId = (Int64)(int)data.GetValue("id");
                            highlightTextRect.DomRotateAngle = (int)highlightTextRects_item.GetValue("domRotateAngle");
                            highlightTextRect.OrigLeft = (float)highlightTextRects_item.GetValue("origLeft");
                            highlightTextRect.OrigTop = (float)highlightTextRects_item.GetValue("origTop");
                            highlightTextRect.OrigWidth = (float)highlightTextRects_item.GetValue("origWidth");
                            highlightTextRect.OrigHeight = (float)highlightTextRects_item.GetValue("origHeight");

                            highlightTextRects.Add(highlightTextRect);
                        }
                        annotation.HighlightTextRects = highlightTextRects;
                        #endregion

                        #region comments
                        // Comments are copied as a flat list; parentId, id and username are taken
                        // as sent, and each comment is tied to the parent annotation id.
                        JArray comments_arr = (JArray)data.GetValue("comments");
                        ArrayList comments = new ArrayList();
                        for (int j = 0; j < comments_arr.Count; j++)
                        {
                            JObject comments_item = (JObject)comments_arr[j];
                            Comment comment = new Comment();

                            comment.Id = (Int64)comments_item.GetValue("id");
                            comment.AnnotationId = (Int64)data.GetValue("id");
                            comment.CommentText = comments_item.GetValue("comment").ToString();
                            comment.ParentId = (Int64)comments_item.GetValue("parentId");
                            comment.Username = comments_item.GetValue("username").ToString();

                            // dateCreated is converted to server local time, shifted by the user's
                            // offset, then round-tripped through a minutes-only pattern, so
                            // 09:15:40 local with +01:00 becomes 10:15:00.
                            DateTime editedon = Convert.ToDateTime(comments_item.GetValue("dateCreated").ToString()).ToLocalTime();
                            TimeSpan duration = obj_user.gettimezone();
                            editedon = editedon.Add(duration);
                            DateTime db_date = DateTime.ParseExact(editedon.ToString("yyyy-MM-dd HH:mm tt"), "yyyy-MM-dd HH:mm tt", System.Globalization.CultureInfo.InvariantCulture);
                            comment.DateCreated = Convert.ToDateTime(db_date);
                            comments.Add(comment);
                        }
                        annotation.Comments = comments;

                        #endregion

                        annotations.Add(annotation);
                    }
                }
            }

            #endregion

            // The destination folder is created here on demand; getSourceFile creates only the
            // source folder.
            if (!Directory.Exists(destFolderPath))
            {
                Directory.CreateDirectory(destFolderPath);
            }

            AnnotationeerSaver.AnnotationeerSaver saver = new AnnotationeerSaver.AnnotationeerSaver();
            // A zero TimeSpan is handed to the saver; comment times were already shifted by the
            // user's offset above.
            TimeSpan timespan = new TimeSpan(0, 0, 0, 0);
            // pdfFileSrcPath is whatever getSourceFile produced, the empty string when the version
            // did not exist.
            saver.process(annotationeerImgPath, pdfFileSrcPath, pdfFileDestPath, annotations, timespan);

            outputPDF.annotationFileVersionId = tempdestid;
            outputPDF.outputFilePath = pdfFileDestPath;

            response.data = outputPDF;
            response.requeststatus = Fendetec.Artwork.status.success;
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
            response.requeststatus = Fendetec.Artwork.status.error;
            response.errormessage = ex.Message;
        }
        finally
        {
            // closeobjects disposes the user and closes the database opened by getsessionbyid, on
            // success and error alike.
            closeobjects(obj_db, obj_user);
        }

        return response;
    }
    #region Function to save file in disk for fileversion
    /// <summary>
    /// Writes the stored content of a file version into pdfSrcPath, creating the folder when
    /// absent, and returns the written path through pdfFileSrcPath. Returns the result of
    /// savefilecontent (0 for a written file, -1 otherwise), 205007 when the version does not
    /// exist, and -1 when anything throws.
    /// </summary>
    private static int getSourceFile(ref string pdfSrcPath, out string pdfFileSrcPath, string FileVersionId, ref karomidb obj_db, ref user obj_loggedinuser)
    {

        int retVal = -1;
        pdfFileSrcPath = string.Empty;

        sqlfileversion obj_fileversion = null;
        language _Language = null;
        try
        {
            obj_fileversion = new sqlfileversion();
            obj_fileversion.db = obj_db;
            obj_fileversion.loggedinuser = obj_loggedinuser;
            obj_fileversion.load(FileVersionId);

            _Language = new language("Viewer_lang", obj_db.serverconfig.karomienterprisedirectory() + "\\viewerlibrary\\pages\\languages\\", obj_db.locale);
            if (!System.IO.Directory.Exists(pdfSrcPath))
            {
                System.IO.Directory.CreateDirectory(pdfSrcPath);
            }

            if (obj_fileversion.ifexists)
            {
                retVal = savefilecontent(ref obj_fileversion, obj_fileversion.file.extension, pdfSrcPath, out pdfFileSrcPath);
            }
            else
            {
                string str_message = _Language.getvalue("VIEWER_FILENOT_EXITS");
                retVal = 205007;
            }
        }
        catch (Exception ex)
        {
            System.Console.Error.WriteLine("[AnnotationeerSaver] error(): " + ex.StackTrace);
        }
        finally
        {
            if (obj_fileversion != null)
            {
                obj_fileversion.Dispose();
            }
            obj_fileversion = null;
            _Language = null;
        }
        return retVal;
    }

    /// <summary>
    /// Names the file after the version title plus str_extension, picks a free name with
    /// checkfilename and writes the native content bytes. Returns 0 only when content was non-empty
    /// and the file exists afterwards; with empty content the new file is deleted and -1 returned.
    /// Exceptions are logged and nretval keeps the value it had reached.
    /// </summary>
    public static int savefilecontent(ref sqlfileversion obj_fileversion, string str_extension, string pdfSrcfolderPath, out string pdfFileSrcPath)
    {
        pdfFileSrcPath = string.Empty;
        BinaryWriter bw = null;
        FileStream fs = null;
        string str_newname = string.Empty;

        int nretval = -1;
        try
        {
            string _filenameNoExt = glbfunctions.getfilename(obj_fileversion.title);
            checkfilename(pdfSrcfolderPath, _filenameNoExt, str_extension, out str_newname);

            pdfFileSrcPath = pdfSrcfolderPath + "\\" + str_newname;
            // OpenOrCreate would reuse an existing file, but checkfilename chose a name that did
            // not exist when it was checked.
            fs = new FileStream(pdfFileSrcPath, FileMode.OpenOrCreate);
            bw = new BinaryWriter(fs);

            if (obj_fileversion.nativecontent.content.Length > 0)
            {
                bw.Write(obj_fileversion.nativecontent.content);
                nretval = 0;

                errorlogger.logmessage("File " + obj_fileversion.title + " Saved to disk");
            }
            else
            {
                errorlogger.logmessage("No File Content for " + obj_fileversion.title + " in AnntationSavePdf");
                nretval = -1;
            }

            // On failure the file created by the FileStream above is removed from the source
            // folder.
            if (nretval != 0)
            {
                if (File.Exists(pdfFileSrcPath))
                {
                    File.Delete(pdfFileSrcPath);
                }
            }
            else
            {
                if (File.Exists(pdfFileSrcPath))
                {
                    nretval = 0;
                    errorlogger.logmessage("File " + obj_fileversion.title + " Saved to disk");
                }
                else
                {
                    nretval = -1;
                    errorlogger.logmessage("File " + obj_fileversion.title + " failed to Save");
                }
            }
        }
        catch (Exception ex)
        {
            errorlogger.logmessage("[AnnotationeerSaver] Error in savefilecontent. Exception Message : " + ex.Message);
        }
        finally
        {
            if (bw != null)
            {
                bw.Flush();
                bw.Close();
            }
            bw = null;
            if (fs != null)
            {
                fs.Close();
                fs.Dispose();
            }
            fs = null;
        }
        return nretval;
    }

    #endregion

    #region Function to save file in disk for fileversion

    /// <summary>
    /// Returns the first free name in str_folderpath: name.ext, else name(1).ext through
    /// name(100).ext. Example: with report.pdf and report(1).pdf present it returns report(2).pdf.
    /// If all 101 names exist, or a check throws, str_newname stays empty.
    /// </summary>
    public static void checkfilename(string str_folderpath, string str_filenamenoext, string str_extension, out string str_newname)
    {
        str_newname = "";
        string str_filename = "";
        try
        {
            str_filename = str_filenamenoext + "." + str_extension;
            if (File.Exists(str_folderpath + "\\" + str_filename) == false)
            {
                str_newname = str_filename;
            }
            else
            {
                for (int n = 1; n <= 100; n++)
                {
                    str_filename = str_filenamenoext + "(" + n + ")." + str_extension;
                    if (File.Exists(str_folderpath + "\\" + str_filename) == false)
                    {
                        str_newname = str_filename;
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            errorlogger.logmessage("[AnnotationeerSaver] Error in checkfilename. Exception Message : " + ex.Message);
        }
    }
    #endregion


    #endregion

    /// <summary>
    /// Stored as its integer in the STATUS column: hold as 0 and save as 1.
    /// </summary>
    public enum AnnotationStatus
    {
        hold,
        save
    }

    #region saveAnnotations
    /// <summary>
    /// Applies the client's pending changes inside one database transaction. In hold mode the
    /// user's earlier held rows for this file version are deleted first and New items are then
    /// inserted; Modified and Delete items are applied in either mode, limited to rows the user
    /// added. Any failing item leaves errorcode non-zero because success branches never reset it,
    /// so the whole batch rolls back; otherwise the annotations with their rewritten JSON are
    /// returned and the transaction committed.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static Fendetec.Artwork.response<List<ArtworkAnnotation>> SaveAnnotations(List<ArtworkAnnotation> annotations, string fileversionid, string sessionid, string companyid, AnnotationStatus annotationstatus)
    {
        karomidb obj_db = null;
        user obj_user = null;
        Fendetec.Artwork.response<List<ArtworkAnnotation>> response = new Fendetec.Artwork.response<List<ArtworkAnnotation>>();
        List<ArtworkAnnotation> data = new List<ArtworkAnnotation>();
        int retval = -1;
        string ssql = "";
        string insertQuery = "";
        string updatequery = "";
        string selectquery = "";
        string deleteQuery = "";
        try
        {
            if (sessionid != "" && companyid != "")
            {
                getsessionbyid(sessionid, companyid, out obj_db, out obj_user);
            }
            else
            {
                response.requeststatus = Fendetec.Artwork.status.error;
                response.errormessage = "Session id or Company id cannot be null";
                return response;
            }

            if (obj_db == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, karomidb object is null";
                return response;
            }

            if (obj_user == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, loggedinuser object is null";
                return response;
            }

            // The hold-mode delete and every item statement below run inside this transaction.
            obj_db.begintran();


            if (annotationstatus == AnnotationStatus.hold)
            {
                // delete before save.
                selectquery = "DELETE FROM " + obj_db.datadb + "ARTWORK_ANNOTATIONS " + "WHERE FILE_VERSIONID='"
                    + fileversionid.Replace("'", "''") + "'  AND ADDEDBY ='" + obj_user.user_kid + "' AND STATUS ='" + (int)annotationstatus + "'";
                // STATUS is compared with the integer value, so only this user's hold rows (STATUS
                // 0) for this version are cleared before the fresh set is written.
                retval = obj_db.Execute(selectquery);

                if (retval != 0)
                {
                    response.errorcode = retval;
                    response.errormessage = "Error while deleting the artworkAnnotation";
                    obj_db.rollbacktran();
                    return response;
                }

                // An empty hold list returns an error after the delete above, without reaching
                // committran.
                if (annotations == null || annotations.Count == 0)
                {
                    response.errorcode = retval;
                    response.errormessage = "Annotations List is null.";
                    response.requeststatus = Fendetec.Artwork.status.error;
                    return response;
                }
            }

            // In save mode a null annotations list throws here and is handled by the catch, which
            // rolls back.
            for (int i = 0; i < annotations.Count; i++)
            {
                // New items are written only in hold mode; in save mode a New item passes through
                // unchanged into the reply.
                if (annotations[i].ObjectState == objectState.New.ToString())
                {
                    string str_value = string.Empty;
                    string sqlQuery = "select count(*) as countval from " + obj_db.datadb + "ARTWORK_ANNOTATIONS " + obj_db.nolock + " where OBJECT_GUID = '"
                                + escapesql(annotations[i].Object_Guid) + "'";
                    // A guid already in the table is not inserted again, and the item still
                    // reports insert success.
                    obj_db.GetSingleValue(sqlQuery, 0, ref str_value);
                    Int32 count;
                    Int32.TryParse(str_value, out count);
                    if (annotationstatus == AnnotationStatus.hold)
                    {
                        if (count == 0)
                        {
                            // AddedDate is reformatted with a 12-hour clock plus AM/PM before the
                            // style 121 conversion in the INSERT; MODIFIEDDATE takes the server's
                            // getdate().
                            DateTime addedDate = Convert.ToDateTime(annotations[i].AddedDate);
                            string dbValue = addedDate.ToString("yyyy-MM-dd hh:mm:ss tt");
                            insertQuery = "INSERT INTO " + obj_db.datadb + " ARTWORK_ANNOTATIONS " + obj_db.rowlock
                            + " (OBJECT_GUID, OBJECT_JSON, ADDEDBY, ADDEDDATE, MODIFIEDDATE, STATUS, FILE_VERSIONID, OBJECT_TYPE, PAGE, WORKITEM_ID, PARTICIPANTINSTANCE_ID) values('"
                            + escapesql(annotations[i].Object_Guid) + "', N'" + annotations[i].Object_Json.Replace("'", "''") + "' , '" + obj_user.user_kid + "', convert(datetime ,'" + dbValue + "', 121), convert(datetime,getdate(),121),'" + (int)annotationstatus + "', '"
                            + escapesql(fileversionid) + "', '" + escapesql(annotations[i].ObjectType) + "', '" + escapesql(annotations[i].page)
                            + "','" + escapesql(annotations[i].WorkItemId) + "','" + escapesql(annotations[i].ParticipantInstanceId) + "')";


                            retval = obj_db.Execute(insertQuery);

                            if (retval == 0)
                            {
                                //STore the newly inserted Annotation Id returned by the DB to the AnnotationObject earlier created
                                String ssqlId = "";
                                String SId = "";
                                // The identity value is read back by guid, written into the JSON's
                                // id with modified cleared, and the JSON is saved again so the
                                // stored object carries the database id.
                                ssqlId = "SELECT id FROM " + obj_db.datadb + "ARTWORK_ANNOTATIONS " + obj_db.nolock + "  WHERE OBJECT_GUID='" + escapesql(annotations[i].Object_Guid) + "'";
                                obj_db.GetSingleValue(ssqlId, 0, ref SId);
                                Int32 annotationId;
                                Int32.TryParse(SId, out annotationId);

                                JObject obj_json = JObject.Parse(annotations[i].Object_Json);
                                obj_json["id"] = annotationId;
                                obj_json["modified"] = "";
                                // The new id goes into both the item and its JSON, so the returned
                                // list matches the stored row.
                                annotations[i].Id = annotationId;
                                annotations[i].Object_Json = JsonConvert.SerializeObject(obj_json);
                                string updatavalue = "UPDATE " + obj_db.datadb + "ARTWORK_ANNOTATIONS " + obj_db.rowlock + " SET OBJECT_JSON=N'" + annotations[i].Object_Json.Replace("'", "''") + "' WHERE  OBJECT_GUID ='" + escapesql(annotations[i].Object_Guid) + "'";

                                retval = obj_db.Execute(updatavalue);
                                obj_json = null;


                                // Only this path and the duplicate-guid path set success; a later
                                // item that fails still sets errorcode and rolls everything back.
                                if (retval == 0)
                                {
                                    response.requeststatus = Fendetec.Artwork.status.success;
                                    response.errormessage = "insert Success";
                                }
                                else
                                {
                                    response.errorcode = retval;
                                    response.errormessage = "Error while inserting the data for annotations";
                                    response.requeststatus = Fendetec.Artwork.status.error;
                                }
                            }
                            else
                            {
                                response.errorcode = retval;
                                response.errormessage = "Error while inserting the data for annotations";
                                response.requeststatus = Fendetec.Artwork.status.error;
                            }
                        }
                        else
                        {
                            response.requeststatus = Fendetec.Artwork.status.success;
                            response.errormessage = "insert Success";
                        }
                    }
                }

                // Modified items get the row's database id looked up by guid and written into the
                // JSON; an unknown guid parses to 0, and the UPDATE then finds no row with that
                // guid.
                if (annotations[i].ObjectState == objectState.Modified.ToString())
                {
                    String strValue = "";
                    string ssql1 = "SELECT id FROM " + obj_db.datadb + "ARTWORK_ANNOTATIONS " + obj_db.nolock + "  WHERE OBJECT_GUID='" + escapesql(annotations[i].Object_Guid) + "'";
                    obj_db.GetSingleValue(ssql1, 0, ref strValue);
                    Int32 newanotId;
                    Int32.TryParse(strValue, out newanotId);

                    JObject obj_json = JObject.Parse(annotations[i].Object_Json);
                    obj_json["modified"] = "";
                    obj_json["id"] = newanotId;
                    annotations[i].Object_Json = JsonConvert.SerializeObject(obj_json);

                    // Only rows whose ADDEDBY is the current user are changed, so editing another
                    // author's annotation updates nothing.
                    updatequery = "UPDATE " + obj_db.datadb + " ARTWORK_ANNOTATIONS " + obj_db.rowlock + " SET OBJECT_JSON=N'" + annotations[i].Object_Json.Replace("'", "''") + "', MODIFIEDDATE= convert(datetime,getdate(),121)," +
                        " OBJECT_TYPE='" + escapesql(annotations[i].ObjectType) + "', PAGE='" + escapesql(annotations[i].page) + "' WHERE  OBJECT_GUID ='" + escapesql(annotations[i].Object_Guid) + "' AND ADDEDBY='" + escapesql(obj_user.user_kid) + "'";

                    retval = obj_db.Execute(updatequery);
                    obj_json = null;

                    if (retval == 0)
                    {
                        response.requeststatus = Fendetec.Artwork.status.success;
                        response.errormessage = "Update Success";
                    }
                    else
                    {
                        response.errorcode = retval;
                        response.errormessage = "Error while updating the data for annotations";
                        response.requeststatus = Fendetec.Artwork.status.error;
                    }
                }

                // Deletes are also limited to the current user's rows for that guid.
                if (annotations[i].ObjectState == objectState.Delete.ToString())
                {
                    deleteQuery = "DELETE FROM " + obj_db.datadb + "ARTWORK_ANNOTATIONS "
                        + "WHERE OBJECT_GUID ='" + escapesql(annotations[i].Object_Guid) + "' AND ADDEDBY='" + escapesql(obj_user.user_kid) + "'";

                    retval = obj_db.Execute(deleteQuery);
                    if (retval == 0)
                    {
                        response.requeststatus = Fendetec.Artwork.status.success;
                        response.errormessage = "Delete Success";
                    }
                    else
                    {
                        response.errorcode = retval;
                        response.errormessage = "Error while deleting the data for annotations";
                        response.requeststatus = Fendetec.Artwork.status.error;
                    }
                }
            }
            // The reply carries the caller's list with the rewritten JSON and ids of inserted and
            // modified items.
            data = annotations;
            response.data = data;
            // errorcode is only ever set by failing branches, so a failure on any item rolls back
            // every change, including the hold-mode delete.
            if (response.errorcode != 0)
            {
                response.requeststatus = Fendetec.Artwork.status.error;
                response.errormessage = "Error while saving the data for annotations";
                obj_db.rollbacktran();
                return response;
            }
            obj_db.committran();
        }
        catch (Exception ex)
        {
            // A transactionstatus of 1 is treated as an open transaction to roll back; the
            // response returns with whatever status the loop had set.
            if (obj_db.transactionstatus == 1)
            {
                obj_db.rollbacktran();
            }
            errorlogger.logerror(ex);
            return response;
        }
        finally
        {
            if (obj_db != null)
            {
                obj_db.close();
                obj_db.Dispose();
            }
            obj_db = null;

            if (obj_user != null)
            {
                obj_user.Dispose();
            }

            obj_user = null;
        }
        return response;
    }
    #endregion


    #region to Get saveAnnotation

    /// <summary>
    /// Returns one author's annotations for a file version, wrapped in AnnotationDetails with that
    /// author's kid and last name. Rows whose stored JSON has a negative id get the database id
    /// looked up by guid, written into the JSON with modified cleared and saved back, so later
    /// reads find a positive id. With no rows the status is success and data stays null; if the
    /// query itself fails, requeststatus is left at its default.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static Fendetec.Artwork.response<AnnotationDetails> Get_Annotations(string FileVersionId, string User_kid, string sessionid, string companyid)
    {
        karomidb obj_db = null;
        user obj_user = null;
        DataSet rsannotations = null;
        string ssql = "";
        Fendetec.Artwork.response<AnnotationDetails> response = new Fendetec.Artwork.response<AnnotationDetails>();
        List<ArtworkAnnotation> artannolist = new List<ArtworkAnnotation>();
        AnnotationDetails annot_data = new AnnotationDetails();
        try
        {
            if (sessionid != "" && companyid != "")
            {
                getsessionbyid(sessionid, companyid, out obj_db, out obj_user);
            }
            else
            {
                response.requeststatus = Fendetec.Artwork.status.error;
                response.errormessage = "Session id or Company id cannot be null";
                return response;
            }

            if (obj_db == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, karomidb object is null";
                return response;
            }

            if (obj_user == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, loggedinuser object is null";
                return response;
            }

            AnnotationDetails annotdata = new AnnotationDetails();
            UserDetails userDetails = new UserDetails();
            userDetails.userKid = User_kid;
            userDetails.userName = GetUsersDetails(User_kid, ref obj_db);
            annot_data.users = userDetails;
            annotdata.users = userDetails;

            annotdata.FileVersionID = FileVersionId;

            // Rows are filtered by both file version and ADDEDBY equal to User_kid, with both
            // values quote-escaped.
            ssql = "SELECT ID, OBJECT_GUID, OBJECT_JSON, ADDEDBY, ADDEDDATE, MODIFIEDDATE, OBJECT_TYPE, PAGE, WORKITEM_ID, PARTICIPANTINSTANCE_ID FROM "
                + obj_db.datadb + " ARTWORK_ANNOTATIONS " + obj_db.nolock + "  WHERE FILE_VERSIONID='" + FileVersionId.Replace("'", "''") + "' and ADDEDBY='" + escapesql(User_kid) + "'";
            if (obj_db.GetDataSet(ssql, out rsannotations) == 0)
            {
                if (rsannotations != null)
                {
                    if (rsannotations.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < rsannotations.Tables[0].Rows.Count; i++)
                        {
                            ArtworkAnnotation getArtwork_annot_data = new ArtworkAnnotation();
                            getArtwork_annot_data.Id = System.Convert.ToInt32(rsannotations.Tables[0].Rows[i]["ID"].ToString());
                            getArtwork_annot_data.Object_Guid = rsannotations.Tables[0].Rows[i]["OBJECT_GUID"].ToString();
                            JObject data = JObject.Parse(rsannotations.Tables[0].Rows[i]["OBJECT_JSON"].ToString());

                            #region to Update the annotation Id generated in DB, used for Idenityfy annotation renamed , reply deleted
                            // Only JSON objects that have an id key are checked; the Int32 cast
                            // throws for a non-numeric id, which ends the whole call through the
                            // catch.
                            if (((IDictionary<string, JToken>)data).ContainsKey("id") == true)
                            {
                                if (((Int32)data.GetValue("id")) < 0)
                                {
                                    String ssqlId = "";
                                    String SId = "";
                                    ssqlId = "SELECT id FROM " + obj_db.datadb + "ARTWORK_ANNOTATIONS " + obj_db.nolock + " WHERE OBJECT_GUID='" + escapesql(getArtwork_annot_data.Object_Guid) + "'";
                                    obj_db.GetSingleValue(ssqlId, 0, ref SId);
                                    Int32 annotationId;
                                    Int32.TryParse(SId, out annotationId);

                                    data["id"] = annotationId;
                                    data["modified"] = ""; //Empty means annotationer js assumes properly saved value when modified falg null
                                    getArtwork_annot_data.Id = annotationId;
                                    getArtwork_annot_data.Object_Json = JsonConvert.SerializeObject(data);
                                    string updatavalue = "UPDATE " + obj_db.datadb + " ARTWORK_ANNOTATIONS " + obj_db.rowlock + " SET OBJECT_JSON=N'" + getArtwork_annot_data.Object_Json.Replace("'", "''") + "' WHERE  OBJECT_GUID ='" + escapesql(getArtwork_annot_data.Object_Guid) + "'";

                                    // The result of this write-back is not checked; the reply
                                    // carries the corrected JSON either way.
                                    obj_db.Execute(updatavalue);
                                }
                                else
                                {
                                    getArtwork_annot_data.Object_Json = rsannotations.Tables[0].Rows[i]["OBJECT_JSON"].ToString();
                                }
                                data = null;
                            }
                            else
                            {
                                getArtwork_annot_data.Object_Json = rsannotations.Tables[0].Rows[i]["OBJECT_JSON"].ToString();
                            }
                            #endregion

                            getArtwork_annot_data.AddedBy = rsannotations.Tables[0].Rows[i]["ADDEDBY"].ToString();

                            // Unlike Get_AllAnnotations this keeps seconds, since the round trip
                            // uses MM/dd/yyyy HH:mm:ss, so 10:00:45 with +05:30 becomes 15:30:45.
                            DateTime editedon = System.Convert.ToDateTime(rsannotations.Tables[0].Rows[i]["ADDEDDATE"].ToString());
                            TimeSpan duration = obj_user.gettimezone();

                            editedon = editedon.Add(duration);
                            DateTime db_date = DateTime.ParseExact(editedon.ToString("MM/dd/yyyy HH:mm:ss"), "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                            getArtwork_annot_data.AddedDate = db_date.ToString("MM/dd/yyyy HH:mm:ss");

                            getArtwork_annot_data.ModifiedDate = rsannotations.Tables[0].Rows[i]["MODIFIEDDATE"].ToString();
                            getArtwork_annot_data.ObjectType = rsannotations.Tables[0].Rows[i]["OBJECT_TYPE"].ToString();
                            getArtwork_annot_data.page = rsannotations.Tables[0].Rows[i]["PAGE"].ToString();
                            getArtwork_annot_data.WorkItemId = rsannotations.Tables[0].Rows[i]["WORKITEM_ID"].ToString();
                            getArtwork_annot_data.ParticipantInstanceId = rsannotations.Tables[0].Rows[i]["PARTICIPANTINSTANCE_ID"].ToString();
                            artannolist.Add(getArtwork_annot_data);
                            // The same annotdata instance is assigned on every row, and its list
                            // is attached after the loop.
                            response.data = annotdata;
                        }
                        annotdata.annotationList = artannolist;
                        response.requeststatus = Fendetec.Artwork.status.success;
                    }
                    else
                    {
                        response.requeststatus = Fendetec.Artwork.status.success;
                    }

                }
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
            // The full exception text, not just Message, goes back in errormessage, with
            // requeststatus left at its default.
            response.errormessage = ex.ToString();
            return response;
        }
        finally
        {
            if (rsannotations != null)
            {
                rsannotations.Clear();
                rsannotations.Dispose();
            }
            rsannotations = null;

            if (obj_user != null)
            {
                obj_user.Dispose();
            }
            obj_user = null;

            if (obj_db != null)
            {
                obj_db.close();
                obj_db.Dispose();
            }
            obj_db = null;
        }
        return response;
    }

    #endregion

    #region to Delete annotation for object

    /// <summary>
    /// Deletes one annotation by guid, restricted to rows the current user added; ObjectID is
    /// matched against OBJECT_GUID, not the numeric ID. Exceptions are logged and the reply keeps
    /// its default status.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static Fendetec.Artwork.response<AnnotationDetails> DeleteAnnotation(string ObjectID, string sessionid, string companyid)
    {
        Fendetec.Artwork.response<AnnotationDetails> response = new Fendetec.Artwork.response<AnnotationDetails>();
        karomidb obj_db = null;
        user obj_user = null;
        try
        {
            int n = -1;

            string ssql = "";

            if (sessionid != "" && companyid != "")
            {
                getsessionbyid(sessionid, companyid, out obj_db, out obj_user);
            }
            else
            {
                response.requeststatus = Fendetec.Artwork.status.error;
                response.errormessage = "Session id or Company id cannot be null";
                return response;
            }

            if (obj_db == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, karomidb object is null";
                return response;
            }

            if (obj_user == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, loggedinuser object is null";
                return response;
            }

            ssql = "DELETE FROM " + obj_db.datadb + " ARTWORK_ANNOTATIONS "
                  + "WHERE OBJECT_GUID ='" + escapesql(ObjectID) + "' AND ADDEDBY='" + escapesql(obj_user.user_kid) + "'";

            // A return of 0 from Execute counts as success; any other value is passed back as
            // errorcode.
            n = obj_db.Execute(ssql);

            if (n == 0)
            {
                response.requeststatus = Fendetec.Artwork.status.success;
            }
            else
            {
                response.errorcode = n;
                response.errormessage = "Error while deleting the data for annotations";
                response.requeststatus = Fendetec.Artwork.status.error;
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        finally
        {
            if (obj_db != null)
            {
                obj_db.close();
                obj_db.Dispose();
            }
            obj_db = null;

            if (obj_user != null)
            {
                obj_user.Dispose();
            }
            obj_user = null;
        }

        return response;
    }

    #endregion


    #region to Delete annotation for File

    /// <summary>
    /// Removes every annotation of a file version, whatever its author or STATUS; exceptions are
    /// logged and the reply keeps its default status.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static Fendetec.Artwork.response<AnnotationDetails> DeleteAnnotationsForFile(string FileVersionID, string sessionid, string companyid)
    {
        Fendetec.Artwork.response<AnnotationDetails> response = new Fendetec.Artwork.response<AnnotationDetails>();
        karomidb obj_db = null;
        user obj_user = null;
        try
        {
            int n = -1;

            string ssql = "";

            if (sessionid != "" && companyid != "")
            {
                getsessionbyid(sessionid, companyid, out obj_db, out obj_user);
            }
            else
            {
                response.requeststatus = Fendetec.Artwork.status.error;
                response.errormessage = "Session id or Company id cannot be null";
                return response;
            }

            if (obj_db == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, karomidb object is null";
                return response;
            }

            if (obj_user == null)
            {
                response.requeststatus = Fendetec.Artwork.status.invalidsession;
                response.errormessage = "Invalid session, loggedinuser object is null";
                return response;
            }

            ssql = "DELETE FROM " + obj_db.datadb + " ARTWORK_ANNOTATIONS "
                  + "WHERE file_versionid ='" + escapesql(FileVersionID) + "'";

            n = obj_db.Execute(ssql);

            if (n == 0)
            {
                response.requeststatus = Fendetec.Artwork.status.success;
            }
            else
            {
                response.errorcode = n;
                response.errormessage = "Error while deleting the data for annotations after deleting the file";
                response.requeststatus = Fendetec.Artwork.status.error;
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        finally
        {
            if (obj_user != null)
            {
                obj_user.Dispose();
            }
            obj_user = null;

            if (obj_db != null)
            {
                obj_db.close();
                obj_db.Dispose();
            }
            obj_db = null;
        }

        return response;
    }

    #endregion

    #region to Get Users details
    /// <summary>
    /// Same lookup as GetUserLastName, but the kid is passed through escapesql first.
    /// </summary>
    private static string GetUsersDetails(string str_user_kid, ref karomidb obj_db)
    {

        string str_username = "";
        string ssql = "";
        try
        {
            ssql = "SELECT USER_LASTNAME FROM " + obj_db.datadb + " PORTAL_USER " + obj_db.nolock + "  WHERE USER_KID='" + escapesql(str_user_kid) + "'";
            obj_db.GetSingleValue(ssql, 0, ref str_username);

        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        return str_username;
    }
    #endregion

    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil becomes
    /// O''Neil; null becomes an empty string.
    /// </summary>
    private static string escapesql(string str_value)
    {
        if (str_value == null)
        {
            return "";
        }
        return str_value.Replace("'", "''");
    }

    /// <summary>
    /// Turns a session id and company id into an open tenant database and a loaded user. Both outs
    /// start null and are filled only when httpsessionwebmethod finds the session; obj_db is closed
    /// and nulled again when the user's userlocked value is 3, so callers report invalidsession.
    /// Exceptions are logged and not rethrown, which can leave obj_db open with obj_user null, so
    /// callers check both.
    /// </summary>
    private static void getsessionbyid(string str_sessionid, string str_companyid, out karomidb obj_db, out user obj_user)
    {
        string str_userkid = "";
        string str_tenantkid = "";
        string str_tenantdbid = "";
        httpsessionwebmethod obj_session = null;

        obj_db = null;
        obj_user = null;
        try
        {
            if (str_sessionid != null && str_sessionid != "" && (str_companyid != null && str_companyid != ""))
            {
                // The company id here opens the session database; the tenant database id used
                // below comes from the session row.
                obj_session = new httpsessionwebmethod(str_sessionid, str_companyid);
                if (obj_session.sessionstatus == 0)
                {
                    // The company id is replaced by the one held on the session object, which is
                    // the value it was constructed with.
                    str_companyid = obj_session.companyid;
                    str_userkid = obj_session.userid;
                    str_tenantkid = obj_session.tenantid;
                    str_tenantdbid = obj_session.tenantdbid;
                    obj_session.Dispose();
                    obj_session = null;

                    obj_db = new karomidb(str_companyid, str_tenantdbid, glbfunctions.karomienterprisedirectory());
                    // The database is opened and tenant details loaded before the user, since
                    // loaduser runs through obj_db.
                    obj_db.open(obj_db.sessionconn, obj_db.dbtype);
                    obj_db.loadtenantdetails(str_tenantkid);

                    obj_user = new user();
                    obj_user.db = obj_db;
                    // userlocked is read only after loaduser has filled the user from obj_db.
                    obj_user.loaduser(str_userkid);
                    if (obj_user.userlocked == 3)
                    {
                        if (obj_db != null)
                        {
                            obj_db.close();
                            obj_db.Dispose();
                        }
                        obj_db = null;
                    }
                }
                else
                {
                    if (obj_session != null)
                    {
                        obj_session.Dispose();
                    }
                    obj_session = null;
                }
            }
            else
            {
                if (obj_session != null)
                {
                    obj_session.Dispose();
                }
                obj_session = null;
            }
        }
        catch (System.Threading.ThreadAbortException ex_thread)
        {
            // ThreadAbortException is caught separately but handled the same way, by logging.
            errorlogger.logerror(ex_thread);
        }
        catch (System.Exception ex)
        {
            errorlogger.logerror(ex);
        }
    }

    /// <summary>
    /// Parameters are passed by value, so setting them to null here does not clear the caller's
    /// variables; the dispose and close calls still act on the shared objects.
    /// </summary>
    private static void closeobjects(karomidb obj_db, user obj_user)
    {
        if (obj_user != null)
        {
            obj_user.Dispose();
        }
        obj_user = null;

        if (obj_db != null)
        {
            obj_db.close();
            obj_db.Dispose();
        }
        obj_db = null;
    }

    /// <summary>
    /// Resolves a session id against the session database at construction and exposes the result
    /// through read-only properties. sessionstatus is 0 only when the join of portal_user,
    /// portal_session and tenant_db returned a row, and the first row supplies user kid, tenant id
    /// and tenant db id. The session database is opened and closed inside the constructor, so
    /// Dispose has nothing to release.
    /// </summary>
    public class httpsessionwebmethod : System.Web.UI.Page, IDisposable
    {
        private string str_sessionid = "";
        private string str_userid = "";
        private string str_companyid = "";
        private bool bool_validsession;
        private string gvar_tenant_id = "";
        private string gvar_tenantdbid = "";
        private int int_session = -1;
        private bool IsDisposed = false;

        public httpsessionwebmethod(string sessionid, string companyid)
        {
            this.int_session = -1;
            this.bool_validsession = false;
            karomidb obj_sessiondb = null;
            try
            {
                obj_sessiondb = new karomidb(companyid, getinstalleddir());
                obj_sessiondb.open(obj_sessiondb.sessionconn, obj_sessiondb.dbtype);
                // An empty or null session id skips the lookup and leaves int_session at -1.
                if (sessionid != "" && sessionid != null)
                {
                    DataSet objDs = null;
                    string strQuery = "select portal_user.user_kid,portal_user.tenant_id,tenant_db.tenantdbid from " + obj_sessiondb.sessiondb + "portal_user portal_user " + obj_sessiondb.nolock + " inner join " + obj_sessiondb.sessiondb + "portal_session portal_session " + obj_sessiondb.nolock + " on portal_session.session_id='" + sessionid.Replace("'", "''") + "'  and portal_user.user_kid=portal_session.user_kid  inner join " + obj_sessiondb.sessiondb + "tenant_db tenant_db " + obj_sessiondb.nolock + " on portal_user.tenant_id=tenant_db.tenant_id";
                    obj_sessiondb.GetDataSet(strQuery, out objDs);
                    if (objDs != null)
                    {
                        if (objDs.Tables[0].Rows.Count > 0)
                        {
                            this.str_sessionid = sessionid;
                            this.str_companyid = companyid;
                            // Columns are read by index, so they depend on the SELECT listing
                            // user_kid, tenant_id and tenantdbid in that order.
                            this.str_userid = objDs.Tables[0].Rows[0][0].ToString();
                            this.gvar_tenant_id = objDs.Tables[0].Rows[0][1].ToString();
                            gvar_tenantdbid = objDs.Tables[0].Rows[0][2].ToString();
                            this.bool_validsession = true;
                            this.int_session = 0;
                        }
                        objDs.Clear();
                        objDs.Dispose();
                    }
                    objDs = null;
                }
            }
            catch (System.Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (obj_sessiondb != null)
                {
                    obj_sessiondb.close();
                    obj_sessiondb.Dispose();
                }
                obj_sessiondb = null;
            }
        }

        /// <summary>
        /// True exactly when sessionstatus is 0.
        /// </summary>
        public bool validsession
        {
            get
            {
                if (this.int_session == 0)
                {
                    return true;
                }
                return false;
            }
        }

        public string sessionid
        {
            get
            {
                return this.str_sessionid;
            }
        }

        public string userid
        {
            get
            {
                return this.str_userid;
            }
        }

        public string companyid
        {
            get
            {
                return this.str_companyid;
            }
        }

        public int sessionstatus
        {
            get
            {
                return this.int_session;
            }
        }

        public string tenantdbid
        {
            get
            {
                return this.gvar_tenantdbid;
            }
        }

        public string tenantid
        {
            get
            {
                return this.gvar_tenant_id;
            }
        }
        private string getinstalleddir()
        {
            string fendetec_directory = glbfunctions.karomienterprisedirectory();

            return fendetec_directory;
        }

        /// <summary>
        /// Only records that disposal happened; the finalizer's call with false changes nothing.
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

        public override void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~httpsessionwebmethod()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// Releases the page-level user and database opened in page_PreInit, then the master page.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        if (obj_user != null)
        {
            obj_user.Dispose();
        }
        obj_user = null;

        if (obj_db != null)
        {
            obj_db.close();
            obj_db.Dispose();
        }
        obj_db = null;
        this.Master.Dispose();
    }


    /// <summary>
    /// Typed access to the master page; page_PreInit uses its virtualfolderpath and validsession.
    /// </summary>
    public new master_default Master
    {
        get
        {
            return (master_default)base.Master;
        }
    }

    /// <summary>
    /// Reply body of Get_Annotations: the requested author plus their annotations for one file
    /// version.
    /// </summary>
    public class AnnotationDetails
    {
        public UserDetails users; //present user details
        public string FileVersionID;
        public List<ArtworkAnnotation> annotationList;
    }

    /// <summary>
    /// Set from ROLE_FULL_NAME: AW gives Artwork and WF gives Workflow; any other value leaves the
    /// default, Artwork.
    /// </summary>
    public enum RoleType
    {
        Artwork,
        Workflow
    }


    /// <summary>
    /// One row of the user's roles from GetUserRoles; only ID, Name, Type and KeyRole are filled
    /// there.
    /// </summary>
    public class Roles
    {
        public string ID;

        public string Name;

        public string User;

        public RoleType Type;

        public bool KeyRole;

        public bool isError;

        public string errorMessage;

    }

    /// <summary>
    /// Reply of SavePdfAnnotations: annotationFileVersionId is the Destfile subfolder id to pass as
    /// tempdestid for the download, FileVersionId the version title with underscores, and
    /// outputFilePath the server path of Tempfile.pdf.
    /// </summary>
    public class AnnotationPdfDetails
    {
        public string annotationFileVersionId;
        public string FileVersionId;
        public string outputFilePath;

    }

    /// <summary>
    /// Bit flags with one bit per area, so a user's roles combine by bitwise OR into a single
    /// value; Default is 0, meaning no area.
    /// </summary>
    public enum AccessArea : int
    {
        Default = 0,
        Approve = 0x1,
        Delete = 0x2,
        Download = 0x4,
        Initiate = 0x8,
        Proofing = 0x10,
        QualityAssure = 0x20,
        Review = 0x40,
        Share = 0x80,
        Terminate = 0x100,
        Update = 0x200,
        UpdateSmartTags = 0x400,
        ArtworkUpload = 0x800,
        UploadAndUpdate = 0x1000,
        ViewArtwork = 0x2000,
        ViewWorkflow = 0x4000,
        PrimaryUser = 0x8000,
        ViewReport = 0x10000,
        ViewAWAnnotation = 0x20000,
        ViewWFAnnotation = 0x40000,
        ViewAWOthersAnnotation = 0x80000,
        ViewWFOthersAnnotation = 0x100000

    }

    /// <summary>
    /// True when every bit of Area is set in UserAccessArea. Example: 0x40041 (Approve, Review,
    /// ViewWFAnnotation) has Review since 0x40041 &amp; 0x40 is 0x40, but not Delete since 0x40041
    /// &amp; 0x2 is 0; Default passes for any user because x &amp; 0 equals 0.
    /// </summary>
    private static bool hasAccess(AccessArea Area, ref AccessArea UserAccessArea)
    {
        return ((UserAccessArea & Area) == Area);
    }


    /// <summary>
    /// Builds the caller's access flags from their role names. UserAccessArea starts at Default and
    /// stays there when the user has no roles or anything throws; each role whose name, trimmed,
    /// upper-cased and without spaces, equals an AccessArea name adds that flag, and admins also
    /// get PrimaryUser.
    /// </summary>
    public static void loadAccessAreas(ref karomidb obj_db, ref user obj_loggedinuser, out AccessArea UserAccessArea)
    {
        string str_user_kid = obj_loggedinuser.user_kid;

        UserAccessArea = AccessArea.Default;
        try
        {
            List<Roles> _userRoles = GetUserRoles(str_user_kid, ref obj_db);
            if (_userRoles == null || _userRoles.Count == 0)
            {
                return;
            }
            string[] RoleNames = Enum.GetNames(typeof(AccessArea));
            foreach (Roles Role in _userRoles)
            {
                foreach (string RoleName in RoleNames)
                {
                    // Example: a role named View WF Annotation becomes VIEWWFANNOTATION and
                    // matches ViewWFAnnotation, adding 0x40000; a role name matching no member
                    // adds nothing.
                    if (Role.Name.Trim().ToUpper().Replace(" ", "") == RoleName.Trim().ToUpper())
                    {
                        AccessArea RoleValue;
                        // TryParse cannot fail here because RoleName comes from Enum.GetNames of
                        // the same type.
                        Enum.TryParse(RoleName, out RoleValue);
                        UserAccessArea |= RoleValue;
                    }
                }
            }

            // isadmin is applied after the role loop, so admins get PrimaryUser even when their
            // roles match nothing, but not when they have no roles at all, since that case
            // returned early.
            if (obj_loggedinuser.isadmin)
            {
                UserAccessArea |= AccessArea.PrimaryUser;
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
    }


    /// <summary>
    /// Returns the user's roles ordered by ROLE_NAME, or null when the query yields no DataSet or
    /// no rows, or throws; the callers treat null and an empty list alike.
    /// </summary>
    private static List<Roles> GetUserRoles(string userID, ref karomidb obj_db)
    {
        DataSet objDs = null;
        List<Roles> userRoles = null;
        string str_sql = "";
        try
        {
            str_sql = "SELECT PORTAL_ROLE_MASTER.ROLE_ID,PORTAL_ROLE_MASTER.ROLE_NAME,PORTAL_ROLE_MASTER.ROLE_FULL_NAME FROM "
                    + obj_db.datadb + "PORTAL_ROLE_MASTER PORTAL_ROLE_MASTER " + obj_db.nolock + ","
                    + obj_db.datadb + "PORTAL_ROLEUSER PORTAL_ROLEUSER " + obj_db.nolock + " WHERE PORTAL_ROLE_MASTER.ROLE_ID = PORTAL_ROLEUSER.ROLE_ID AND PORTAL_ROLEUSER.USER_KID  = '" + userID + "' ORDER BY PORTAL_ROLE_MASTER.ROLE_NAME";
            obj_db.GetDataSet(str_sql, out objDs);
            if (objDs != null)
            {
                if (objDs.Tables[0].Rows.Count > 0)
                {
                    userRoles = new List<Roles>();
                    foreach (DataRow DataRow in objDs.Tables[0].Rows)
                    {
                        Roles roles = new Roles();
                        roles.ID = DataRow["ROLE_ID"].ToString();
                        roles.Name = DataRow["ROLE_NAME"].ToString();
                        if (DataRow["ROLE_FULL_NAME"].ToString() == "AW")
                        {
                            roles.Type = RoleType.Artwork;
                        }
                        else if (DataRow["ROLE_FULL_NAME"].ToString() == "WF")
                        {
                            roles.Type = RoleType.Workflow;
                        }
                        // KeyRole is set for the ViewArtwork and ViewWorkflow role names, compared
                        // trimmed and upper-cased.
                        if (roles.Name.Trim().ToUpper() == "VIEWARTWORK" || roles.Name.Trim().ToUpper() == "VIEWWORKFLOW")
                        {
                            roles.KeyRole = true;
                        }
                        userRoles.Add(roles);
                    }
                }
                else
                {
                    //User has no role allocation
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
            return null;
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
        return userRoles;
    }
}
