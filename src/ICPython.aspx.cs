/*
 * Runs image comparisons of two PDF file versions for an ASP.NET page whose work happens in static
 * web methods. Each entry point first turns a session id into a database and user object through
 * getsessionbyid, loads the file versions, and writes them into a per-session temp folder. Pages
 * are then rasterised with Ghostscript or Magick.NET, and a Python script runs per page pair
 * through a command shell; its XML output is read back into IMAGECOMPARE objects. Results are
 * cached in the artwork_autodiff table, keyed by source and target version ids, and
 * GenerateICReport builds a PDFlib report from their JSON. Static fields such as pdfPageCount are
 * shared by every request, while runICPython and ICPythonNew release their own database, user and
 * file versions through closeobjects in finally.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Fendetec.Util;
using Fendetec.Artwork;
using Newtonsoft.Json;
using PDFlib_dotnet;
using ImageMagick;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.IO;
using AnnotationeerSaver;
using System.Web.Http;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using Fendetec.Util.Enterprise;
using System.Drawing.Drawing2D;
using Fendetec.Security;
using Fendetec.DMS.SqlStorage;
using System.Linq;
using Fendetec.DMS;


public class ICPython : System.Web.UI.Page
{
    /// <summary>
    /// Static, so one value is shared by every request. The instance loadAccessAreas reads its
    /// isadmin flag, while the static web methods use their own local user variables instead.
    /// </summary>
    static Fendetec.Security.user obj_user;
    /// <summary>
    /// Static database object that the instance loadAccessAreas passes by ref to GetUserRoles. The
    /// static web methods declare locals with the same name, which hide this field inside them.
    /// </summary>
    protected static karomidb obj_db;
    /// <summary>
    /// Flag set built by the instance loadAccessAreas, with one bit for each AccessArea role the
    /// user holds. The instance hasAccess tests requested bits against it.
    /// </summary>
    private Fendetec.Artwork.AccessArea UserAccessArea;
    public master_defaultviewer Master { get { return (master_defaultviewer)base.Master; } }
    /// <summary>
    /// Horizontal and vertical resolution that invokeICPython gives Magick.NET when it rasterises
    /// PDF pages. A higher value gives proportionally larger PNGs.
    /// </summary>
    public static int defaultDensity = 600;
    /// <summary>
    /// Static, so every invokeICPython call writes the smaller page count of its pair here. The
    /// value is the one from the most recent call across all requests.
    /// </summary>
    public static int pdfPageCount = 0;
    /// <summary>
    /// Static and starts empty. parallelICPy declares a local with the same name and uses that
    /// instead.
    /// </summary>
    public static string srcDeviPdfId = string.Empty;
    public static string diffDeviPdfId = string.Empty;
    /// <summary>
    /// Nothing runs on load; the page's behaviour is reached only through the static WebMethod
    /// entry points.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {

    }
    /// GET karomidb object and user object by using sessionid
    private static void getsessionbyid(string str_sessionid,string str_companyid,out karomidb obj_db,out user obj_user)
    {
        string str_userid = "";
        string str_tenantid = "";
        string str_dbid = "";
        httpsessionwebmethod obj_httpsession = null;
        // Both outputs start as null, so any early exit, including a caught exception before
        // assignment, leaves the caller with null objects to test.
        obj_db = null;
        obj_user = null;
        try
        {
            if (str_sessionid != null || str_companyid !=null  || str_sessionid != "" || str_companyid != "")
            {
                // httpsessionwebmethod resolves the session and company ids. Only a sessionstatus
                // of 0 leads to a database and user being built; any other status just disposes
                // the session object.
                obj_httpsession = new httpsessionwebmethod(str_sessionid, str_companyid);
                if (obj_httpsession.sessionstatus == 0)
                {
                    // The company id is replaced by the one stored with the session. The database
                    // therefore opens for the session's company, not for the value the caller
                    // passed.
                    str_companyid = obj_httpsession.companyid;
                    str_userid = obj_httpsession.userid;
                    str_tenantid = obj_httpsession.tenantid;
                    str_dbid = obj_httpsession.tenantdbid;
                    // The session object is disposed as soon as its ids are copied, before any
                    // database work starts.
                    obj_httpsession.Dispose();
                    obj_httpsession = null;
                    // The database object is built from the session's company, the tenant database
                    // id and the enterprise directory. It is opened on its session connection and
                    // given tenant details before the user is loaded through it.
                    obj_db = new karomidb(str_companyid, str_dbid, glbfunctions.karomienterprisedirectory());
                    obj_db.open(obj_db.sessionconn, obj_db.dbtype);
                    obj_db.loadtenantdetails(str_tenantid);
                    // The user gets the opened database assigned before loaduser runs, so this
                    // step stays after open and loadtenantdetails.
                    obj_user = new user();
                    obj_user.db = obj_db;
                    obj_user.loaduser(str_userid);
                    // When userlocked equals 3, the database is closed and obj_db is set to null
                    // while obj_user stays assigned. Callers test obj_db first, so they treat the
                    // session as invalid.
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
                    obj_httpsession.Dispose();
                    obj_httpsession = null;
                }
            }
            else
            {
                obj_httpsession.Dispose();
                obj_httpsession = null;
            }
        }
        catch (System.Threading.ThreadAbortException tae)
        {

        }
        catch (Exception ee)
        {
            errorlogger.logerror(ee);
        }
    }

    /// Close karomidb and user objects
    private static void closeobjects(karomidb obj_db, user obj_user)
    {
        // Disposes the user before closing and disposing the database. Setting the parameters to
        // null changes only this method's copies; the caller's variables still hold the disposed
        // objects.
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

    /// Dispose the language and file version objects of a compare, then close karomidb and user objects
    private static void closeobjects(karomidb obj_db, user obj_user, language objLanguage, sqlfileversion obj_fv1, sqlfileversion obj_fv2)
    {
        // Releases the language object and both file versions first, then delegates to the
        // two-argument overload. Any argument may be null.
        if (objLanguage != null)
        {
            objLanguage.Dispose();
        }
        if (obj_fv1 != null)
        {
            obj_fv1.Dispose();
        }
        if (obj_fv2 != null)
        {
            obj_fv2.Dispose();
        }
        closeobjects(obj_db, obj_user);
    }

    /// Escapes a value that is placed inside a quoted SQL string
    private static string sqlSafe(string value)
    {
        // Doubles each single quote so the value stays inside a quoted SQL literal. For example
        // it's becomes it''s. Null passes through as null, and string concatenation then turns it
        // into nothing.
        return value == null ? null : value.Replace("'", "''");
    }

    /// Removes characters that could end a quoted argument or the command line; puts $, ` and \ in single quotes, which sh still reads inside double quotes
    private static string cmdSafe(string value)
    {
        // Drops double quotes, CR and LF. It then rewrites each backslash, dollar and backtick as
        // close-quote, single-quoted character, reopen-quote. For example a$b becomes a"'$'"b,
        // which within the surrounding double quotes still reads as the literal text a$b.
        return value == null ? null : value.Replace("\"", "").Replace("\r", "").Replace("\n", "").Replace("\\", "\"'\\'\"").Replace("$", "\"'$'\"").Replace("`", "\"'`'\"");
    }

    /// Whether the path, with either separator, lies inside the folder
    private static bool isinsidefolder(string str_basefolder, string str_path)
    {
        // Turns backslashes in both paths into the platform separator, then makes them absolute
        // with GetFullPath, which resolves .. segments. The base gets exactly one trailing
        // separator, so /tmp/a does not match /tmp/ab. For example, base /tmp/cmp/s1 with path
        // /tmp/cmp/s1/../s2 resolves to /tmp/cmp/s2 and fails. The comparison ignores case.
        string str_base = Path.GetFullPath(str_basefolder.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(str_path.Replace('\\', Path.DirectorySeparatorChar)).StartsWith(str_base, StringComparison.OrdinalIgnoreCase);
    }

    /// To check Access
    public bool hasAccess(Fendetec.Artwork.AccessArea Area)
    {
        // True only when every bit of Area is set in UserAccessArea. For a combined Area, the user
        // must hold all of its flags.
        return (UserAccessArea & Area) == Area;
    }
    public bool hasDownloadAccess(string str_viewerType)
    {
        // str_viewerType is parsed as an integer, and unparseable text gives 0, which takes the
        // PDF branch. Types other than 0, 2 and 4 return false, as do null, empty text and any
        // exception.
        bool hasDownloadAccess = false;
        try
        {
            if (str_viewerType != null && str_viewerType != string.Empty)
            {
                int fileviewertype;
                int.TryParse(str_viewerType, out fileviewertype);
                if (fileviewertype == 2) //Artwork
                {
                    if (hasAccess(Fendetec.Artwork.AccessArea.DownloadArtwork))
                    {
                        hasDownloadAccess = true;
                    }
                }
                // CompareMain (4) needs the same DownloadPDF right as a plain PDF (0).
                if (fileviewertype == 0 || fileviewertype == 4) // PDF or CompareMain
                {
                    if (hasAccess(Fendetec.Artwork.AccessArea.DownloadPDF))
                    {
                        hasDownloadAccess = true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        return hasDownloadAccess;
    }
    private void loadAccessAreas(string userID)
    {
        try
        {
            // A blank id throws into the catch below, which only logs. UserAccessArea then keeps
            // whatever value it had before the call.
            if (userID == null || userID.Trim() == "")
                throw new Exception("Invalid User ID");
            // Roles are read through the static obj_db field, not through a database passed in.
            List<Roles> userRoles = GetUserRoles(userID, ref obj_db);
            // Reset to None before any role is added, so a user without roles ends up with no
            // access.
            UserAccessArea = Fendetec.Artwork.AccessArea.None;
            if (userRoles == null || userRoles.Count == 0)
                return;
            string[] accessAreaNames = Enum.GetNames(typeof(Fendetec.Artwork.AccessArea));
            // Role names are matched to enum member names after trimming, upper-casing and
            // removing spaces. For example, a role named "Download PDF" becomes DOWNLOADPDF and
            // sets DownloadPDF. Roles without a matching member add nothing.
            foreach (Roles role in userRoles)
            {
                foreach (string AccessAreaName in accessAreaNames)
                {
                    if (role.Name.Trim().ToUpper().Replace(" ", "") == AccessAreaName.Trim().ToUpper())
                    {
                        Fendetec.Artwork.AccessArea accessArea;
                        Enum.TryParse<Fendetec.Artwork.AccessArea>(AccessAreaName, out accessArea);
                        UserAccessArea |= accessArea;
                    }
                }
            }
            // Admins also get CANTFORCEVIEWNATIVEFILE, but only when at least one role was found,
            // because the empty-role return happens earlier.
            if (obj_user.isadmin == true)
            {
                UserAccessArea |= Fendetec.Artwork.AccessArea.CANTFORCEVIEWNATIVEFILE;
            }
        }
        catch (Exception ex)
        {
            Fendetec.Util.errorlogger.logerror(ex);
        }
    }
    /// <summary>
    /// Same bit test as the instance overload, but against a flag set the caller supplies, so
    /// static code without a page instance can use it.
    /// </summary>
    public static bool hasAccess(Fendetec.Artwork.AccessArea Area, ref Fendetec.Artwork.AccessArea UserAccessArea)
    {
        return (UserAccessArea & Area) == Area;
    }
    // Artwork access
    public static void loadAccessAreas(ref user obj_loggedinuser, out Fendetec.Artwork.AccessArea UserAccessArea, ref karomidb obj_db)
    {

        // Static counterpart of the instance loader. It uses the same role-to-flag matching and
        // the same admin rule, but it takes the user's id from obj_loggedinuser.user_kid and
        // returns the flags through the out parameter.
        List<Roles> userRoles = GetUserRoles(obj_loggedinuser.user_kid, ref obj_db);
        UserAccessArea = Fendetec.Artwork.AccessArea.None;
        if (userRoles == null || userRoles.Count == 0)
            return;
        string[] accessAreaNames = Enum.GetNames(typeof(Fendetec.Artwork.AccessArea));
        foreach (Roles role in userRoles)
        {
            foreach (string AccessAreaName in accessAreaNames)
            {
                if (role.Name.Trim().ToUpper().Replace(" ", "") == AccessAreaName.Trim().ToUpper())
                {
                    Fendetec.Artwork.AccessArea accessArea;
                    Enum.TryParse<Fendetec.Artwork.AccessArea>(AccessAreaName, out accessArea);
                    UserAccessArea |= accessArea;
                }
            }
        }
        if (obj_loggedinuser.isadmin == true)
        {
            UserAccessArea |= Fendetec.Artwork.AccessArea.CANTFORCEVIEWNATIVEFILE;
        }

    }
    /// <summary>
    /// Reads the user's roles by joining the role master and role-user tables on ROLE_ID, ordered
    /// by role name. Returns null when the data set is null or has no rows; otherwise it returns
    /// one Roles per row. A ROLE_FULL_NAME of AW or WF sets the role type, and the names
    /// VIEWARTWORK and VIEWWORKFLOW mark key roles.
    /// </summary>
    private static List<Roles> GetUserRoles(string userID, ref karomidb obj_db)
    {
        DataSet Dset = null;
        List<Roles> userRoles = null;
        string Stmt = "";
        try
        {
            Stmt = "SELECT PORTAL_ROLE_MASTER.ROLE_ID," +
                    "PORTAL_ROLE_MASTER.ROLE_NAME," +
                    "PORTAL_ROLE_MASTER.ROLE_FULL_NAME" +
                    " FROM " + obj_db.datadb + "PORTAL_ROLE_MASTER PORTAL_ROLE_MASTER " + obj_db.nolock + "," +
                    obj_db.datadb + "PORTAL_ROLEUSER PORTAL_ROLEUSER " + obj_db.nolock +
                    " WHERE PORTAL_ROLE_MASTER.ROLE_ID = PORTAL_ROLEUSER.ROLE_ID" +
                    " AND PORTAL_ROLEUSER.USER_KID" +
                    "  = '" + sqlSafe(userID) + "'" +
                    " ORDER BY PORTAL_ROLE_MASTER.ROLE_NAME";


            obj_db.GetDataSet(Stmt, out Dset);
            if (Dset != null)
            {
                // Only the first table of the data set is read.
                if (Dset.Tables[0].Rows.Count > 0)
                {
                    userRoles = new List<Roles>();
                    foreach (DataRow row in Dset.Tables[0].Rows)
                    {
                        Roles role = new Roles();
                        role.ID = row["ROLE_ID"].ToString();
                        role.Name = row["ROLE_NAME"].ToString();
                        if (row["ROLE_FULL_NAME"].ToString() == "AW")
                        {
                            role.Type = RoleType.Artwork;
                        }
                        else if (row["ROLE_FULL_NAME"].ToString() == "WF")
                        {
                            role.Type = RoleType.Workflow;
                        }
                        if (role.Name.Trim().ToUpper() == "VIEWARTWORK" ||
                            role.Name.Trim().ToUpper() == "VIEWWORKFLOW")
                        {
                            role.KeyRole = true;
                        }
                        userRoles.Add(role);
                    }
                }
                else
                    return null;
                Dset.Clear();
                Dset.Dispose();
            }
            else
                return null;
            Dset = null;
            return userRoles;
        }
        catch (Exception ex)
        {
            // An exception is logged, and the list built so far, or null, is returned.
            Fendetec.Util.errorlogger.logerror(ex);
        }
        return userRoles;
    }

    [WebMethod(EnableSession = true)]
    public static ICPythonExeResponse ICPythonOtherPage(string srcPng, string trgPng, string outPath, int curPageNum, int debugmode)
    {
        ICPythonExeResponse icPythonResult = new ICPythonExeResponse();
        try
        {
            // Either name being empty returns a failure with the message Input - File Not Found.
            if (srcPng == "" || trgPng == "")
            {
                icPythonResult.isSuccess = false;
                icPythonResult.msg = "Input - File Not Found";
                return icPythonResult;
            }
            return icPythonResult;
        }
        catch (Exception ex)
        {
            Fendetec.Util.errorlogger.logerror(ex, "getICPython==>>" + ex.Message.ToString());
            icPythonResult.isSuccess = false;
            icPythonResult.msg = ex.Message.ToString();
            return icPythonResult;
        }
    }

    private static bool IMCovertPNGTOPDF(string inputPng, string outPath)
    {
        string app = string.Empty;
        string appPath = string.Empty;
        string tempFolderPath = string.Empty;
        string outputFolder = string.Empty;
        string fendetecOCRFiles = string.Empty;
        string folderName = string.Empty;
        string filename = string.Empty;
        string summaryFile = string.Empty;
        string cmd = "convert";


        Process p = null;
        ProcessStartInfo si = null;
        StreamWriter sw = null;
        try
        {

            app = string.Format("\"{0}\" \"{1}\" \"{2}\"", cmd, cmdSafe(inputPng), cmdSafe(outPath));
            si = new ProcessStartInfo(new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany()).getnodevalue("commandshell"));
            si.UseShellExecute = false;
            si.RedirectStandardInput = true;
            si.RedirectStandardError = true;
            si.RedirectStandardOutput = true;
            si.CreateNoWindow = true;
            si.ErrorDialog = false;
            si.WindowStyle = ProcessWindowStyle.Hidden;
            si.WorkingDirectory = appPath;

            p = System.Diagnostics.Process.Start(si);

            sw = p.StandardInput;
            sw.WriteLine(app);

            sw.Flush();
            sw.Close();
            sw.Dispose();
            sw = null;

            p.WaitForExit();
            p.StandardError.ReadToEnd();

            if (p.HasExited == false)
            {
                p.Kill();
            }

            return true;

        }
        catch (Exception ex)
        {
            Fendetec.Util.errorlogger.logerror(ex, "Error While Convert PNG to PDF");
            return false;
        }
        finally
        {
            if (p != null)
            {
                p.Close();
                p.Dispose();
            }

            p = null;
            if (si != null)
            {
                si = null;
            }
            if (sw != null)
            {

                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
            sw = null;
        }

    }

    /// <summary>
    /// Web entry point for the single-pass compare. It resolves the session, checks the file ids
    /// and output folder, and returns a cached diff version id from artwork_autodiff when one
    /// exists. Otherwise it has invokeICPython rasterise both PDFs into PNGs in the session folder.
    /// The response copies the ids, folder and success of that call, and PageNum is set to 1.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static ICPythonResponse<ICPythonExeResponse> runICPython(string sessionid, string companyid, string file1vid, string file2vid, bool desktopCompare, string uniqFolderName)
    {
        string inputPath = string.Empty;
        string outputPath = string.Empty;
        string outputFilePath = string.Empty;
        string folderName = string.Empty;
        string compareID = string.Empty;
        string desiredPageID = string.Empty;
        string properties = string.Empty;
        string str_conversionStatus = string.Empty;
        string deliverableConversionStatus = string.Empty;
        string deliverableOutputtPath = string.Empty;
        string noPageFile = string.Empty;
        string outputFilePathTemp = string.Empty;
        string serverpath = string.Empty;
        string errorpath = string.Empty;
        karomidb obj_db = null;
        user obj_user = null;
        AccessArea UserAccessArea;
        sqlfileversion obj_fv1 = null;
        sqlfileversion obj_fv2 = null;
        DataSet DSet = new DataSet();
        bool saveOutput = true;
        ICPythonResponse<ICPythonExeResponse> icPythonResult = new ICPythonResponse<ICPythonExeResponse>(); ;
        language objLanguage = null;

        try
        {
            // Get KarmidObject and UserObject
            if (sessionid != "" && companyid != "")
            {
                // Empty strings are rejected here, but null ids still reach getsessionbyid.
                getsessionbyid(sessionid, companyid, out obj_db, out obj_user);
            }
            else
            {
                icPythonResult.isSuccess = false;
                icPythonResult.Msg = "Session id or Company id cannot be null";
                return icPythonResult;
            }
            // getsessionbyid reports every failure only as null outputs, so these two checks are
            // the only failure signal.
            if (obj_db == null)
            {
                icPythonResult.isSuccess = false;
                icPythonResult.Msg = "Invalid session, karomidb object is null";
                return icPythonResult;
            }
            if (obj_user == null)
            {
                icPythonResult.isSuccess = false;
                icPythonResult.Msg = "Invalid session, loggedinuser object is null";
                return icPythonResult;
            }


            string str_outfilePath = string.Empty;
            string str_nopagePNGFile = string.Empty;

            // Path of the placeholder image that is handed to invokeICPython together with the
            // output folder.
            str_nopagePNGFile = HostingEnvironment.MapPath("~/viewerlibrary/assets/images/NoPage.png");

            // Output goes to temp folder, comparetempfoldername, session id, then uniqFolderName.
            // For example, temp C:\tmp, a configured name cmp, session s1 and folder f1 give
            // C:\tmp\cmp\s1\f1.
            string str_sessionfolder = obj_db.serverconfig.tempfolderpath() + "\\" + obj_db.serverconfig.getnodevalue("comparetempfoldername") + "\\" + sessionid;
            str_outfilePath = str_sessionfolder + "\\" + uniqFolderName;
            objLanguage = new language("Viewer_lang", obj_db.serverconfig.karomienterprisedirectory() + "pages\\languages\\", obj_db.locale);
            // Check USer Access
            loadAccessAreas(ref obj_user, out UserAccessArea, ref obj_db);

            // Validate Input File
            if (file1vid == null || file1vid == "")
            {
                icPythonResult.isSuccess = false;
                icPythonResult.Msg = objLanguage.getvalue("VIEWER_FILEID_INVALID");
                return icPythonResult;
            }
            if (file2vid == null || file2vid == "")
            {
                icPythonResult.isSuccess = false;
                icPythonResult.Msg = objLanguage.getvalue("VIEWER_FILEID_INVALID");
                return icPythonResult;
            }
            // Rejects a uniqFolderName that climbs out of the session folder, such as ..\other,
            // before any directory is created.
            if (!isinsidefolder(str_sessionfolder, str_outfilePath))
            {
                icPythonResult.isSuccess = false;
                icPythonResult.Msg = "Invalid folder name";
                return icPythonResult;
            }


            //Is Diff Available In DB
            if (!desktopCompare)
            {
                // The cache lookup matches only the source and target version ids, so any earlier
                // compare of the same pair is returned. Only adevifvid is used from the row.
                string str_stmt = "select adevifvid,aSrcfvid,aTrgfvid,deviJson from " + obj_db.datadb + "artwork_autodiff " + obj_db.nolock + " where srcfvid='" + sqlSafe(file1vid) + "' and trgfvid='" + sqlSafe(file2vid) + "'";
                obj_db.GetDataSet(str_stmt, out DSet);
                // A hit returns at once with isFilessaved true and no data; no file versions are
                // loaded.
                if (DSet != null && DSet.Tables[0].Rows.Count > 0)
                {
                    icPythonResult.file1versionid = file1vid;
                    icPythonResult.file2versionid = file2vid;
                    icPythonResult.diffFileVersionID = DSet.Tables[0].Rows[0]["adevifvid"].ToString();
                    icPythonResult.isFilessaved = true;
                    icPythonResult.isSuccess = true;
                    icPythonResult.Msg = "Compare Success..";
                    return icPythonResult;
                }
            }

            // File1 Version
            obj_fv1 = new sqlfileversion();
            // Each file version gets the session database and user assigned before load fetches it
            // by id.
            obj_fv1.db = obj_db;
            obj_fv1.loggedinuser = obj_user;
            obj_fv1.load(file1vid);

            // In desktop mode obj_fv2 stays null, and the target comes later from a file path
            // given in file2vid.
            if (!desktopCompare)
            {
                //File2 Version
                obj_fv2 = new sqlfileversion();
                obj_fv2.db = obj_db;
                obj_fv2.loggedinuser = obj_user;
                obj_fv2.load(file2vid);
            }
            // Write File To Temp
            if (!Directory.Exists(str_outfilePath))
            {
                // The output folder is created only after validation, so rejected requests leave
                // no folder behind.
                Directory.CreateDirectory(str_outfilePath);
            }

            // File Name 
            string srcfilename = obj_fv1.versiontitle == "" ? "source.pdf" : obj_fv1.versiontitle;
            // An empty title falls back to source.pdf or target.pdf. Its extension is stripped
            // later to build PNG names such as source_0.png.
            string trgfilename = obj_fv2 == null || obj_fv2.versiontitle == "" ? "target.pdf" : obj_fv2.versiontitle;

            // Invoke python command
            if (!desktopCompare)
            {
                // The two branches differ only in the isDesktop flag passed to invokeICPython.
                icPythonResult.data = invokeICPython(file1vid, file2vid, uniqFolderName, srcfilename, trgfilename, false, str_outfilePath, str_nopagePNGFile, saveOutput, ref obj_db, ref obj_user,ref obj_fv1,ref obj_fv2);
            }
            else
            {
                icPythonResult.data = invokeICPython(file1vid, file2vid, uniqFolderName, srcfilename, trgfilename, true, str_outfilePath, str_nopagePNGFile, saveOutput, ref obj_db, ref obj_user,ref obj_fv1,ref obj_fv2);
            }

            // TO Remove zzTemp Folder
            if (Directory.Exists(inputPath))
            {
                Directory.Delete(inputPath, true);
            }
            if (Directory.Exists(outputPath))
            {
                Directory.Delete(outputPath, true);
            }
            if (Directory.Exists(outputFilePath))
            {
                Directory.Delete(outputFilePath, true);
            }

            // Return the result of the rendering
            icPythonResult.file1versionid = file1vid;
            icPythonResult.file2versionid = file2vid;
            icPythonResult.diffFileVersionID = null;
            icPythonResult.folderName = uniqFolderName;
            icPythonResult.outputFilePath = str_outfilePath;
            icPythonResult.outputPath = str_outfilePath;
            icPythonResult.PageNum = 1;
            // Overall success mirrors invokeICPython's result, and on failure its message is
            // passed through as Msg.
            icPythonResult.isSuccess = icPythonResult.data.isSuccess;
            icPythonResult.Msg = icPythonResult.data.isSuccess ? "Compare Success.." : icPythonResult.data.msg;

            return icPythonResult;
        }
        catch (Exception ex)
        {
            // Exceptions are reported in Msg only; this catch does not log them.
            icPythonResult.isSuccess = false;
            icPythonResult.Msg = " Error in Image compare >> " + ex.Message;
            return icPythonResult;
        }
        finally
        {
            if (Directory.Exists(inputPath))
            {
                Directory.Delete(inputPath, true);
            }
            if (Directory.Exists(outputPath))
            {
                Directory.Delete(outputPath, true);
            }
            if (Directory.Exists(folderName))
            {
                Directory.Delete(folderName, true);
            }
            if (Directory.Exists(outputFilePathTemp))
            {
                Directory.Delete(outputFilePathTemp, true);
            }
            // The tempout folder under the temp path is removed in finally. That happens for every
            // call that got a database, including cache hits.
            if (obj_db != null && Directory.Exists(obj_db.serverconfig.tempfolderpath() + "\\tempout"))
            {
                Directory.Delete(obj_db.serverconfig.tempfolderpath() + "\\tempout", true);
            }

            // Running closeobjects in finally releases the database, user, language and file
            // versions on every return path.
            closeobjects(obj_db, obj_user, objLanguage, obj_fv1, obj_fv2);
        }
    }

    /// <summary>
    /// Rasterises the source PDF, plus the target PDF or a desktop target file, with Magick.NET at
    /// defaultDensity. With N the smaller page count, it writes the first N pages of each as
    /// title_index.png in outputPath. Success requires both page-0 PNGs to exist afterwards. Errors
    /// come back in the response instead of being thrown.
    /// </summary>
    public static ICPythonExeResponse invokeICPython(string file1VID, string file2VID, string uniqNum, string srcFileName, string trgFileName, bool isDesktop, string outputPath, string noPagePNGFile, bool saveOutput, ref karomidb obj_db, ref user obj_user,ref sqlfileversion obj_fv1,ref sqlfileversion obj_fv2)
    {
        ICPythonExeResponse cmdResult = new ICPythonExeResponse();
        MagickReadSettings settings = new MagickReadSettings();
        MagickImageCollection srcColl = new MagickImageCollection();
        MagickImageCollection trgColl = new MagickImageCollection();
        MagickImageCollection srcCollWithAnnot = new MagickImageCollection();
        MagickImageCollection trgCollWithAnnot = new MagickImageCollection();
        byte[] trgNativePDF = null;
        byte[] srcNativePDF = null;
        string filename = string.Empty;
        try
        {
            // Magick.NET is initialised on every call from the configured ImageMagick folder under
            // the enterprise directory, and OpenCL is turned off for the process.
            MagickNET.Initialize(obj_db.serverconfig.karomienterprisedirectory() + obj_db.serverconfig.getnodevalue("imagemagickpath"));
            OpenCL.IsEnabled = false;
            // to Set Density
            settings.Density = new Density(defaultDensity, defaultDensity);

            // Srouce PDF 
            srcNativePDF = obj_fv1.nativecontent.content;
            // Target PDF 
            if (!isDesktop)
            {
                // Only the non-desktop path has a second repository version. In desktop mode
                // trgNativePDF stays null.
                trgNativePDF = obj_fv2.nativecontent.content;
            }

            // Convert PDf to PNg
            using (srcColl)
            using (trgColl)
            {
                // Convert Upload PDF to Image
                if (Path.GetExtension(obj_fv1.title).ToLower().ToString() == ".pdf" || Path.GetExtension(obj_fv2.title) == ".pdf")
                {
                    // Each PDF page becomes one image in the collection, rendered at the density
                    // set above.
                    srcColl.Read(srcNativePDF, settings);
                    if ((!isDesktop))
                    {
                        trgColl.Read(trgNativePDF, settings);
                    }
                    else if (isinsidefolder(outputPath, file2VID))
                    {
                        // in Desktop target file will be passed as a input only (a file in the output folder) so read from the target file and convert it as png
                        trgColl.Read(file2VID, settings);
                    }

                }
                else
                {
                    // Reached when the source title's extension is not .pdf in any letter case and
                    // the target title's extension is not exactly .pdf.
                    cmdResult.isSuccess = false;
                    cmdResult.msg = "UnSupported FileType, Please upload PDF File";
                    cmdResult.OPPath = "";
                    return cmdResult;
                }

                // Counts are read after both reads. A desktop file2VID outside outputPath leaves
                // trgColl empty and leads to the no-pages error below.
                int src_count = srcColl.Count;
                int trg_count = trgColl.Count;

                if (src_count > 0 && trg_count > 0)
                {
                    // Only pages present in both documents are written. With 5 source pages and 3
                    // target pages, indexes 0 to 2 are written and pdfPageCount becomes 3.
                    int minPageCount = pdfPageCount = Math.Min(src_count, trg_count);
                    string srcFileName_wo_ext = Path.GetFileNameWithoutExtension(srcFileName);
                    string trgFileName_wo_ext = Path.GetFileNameWithoutExtension(trgFileName);


                    for (int totalpage = 0; totalpage < minPageCount; totalpage++)
                    {
                        // Names are zero-based, such as source_0.png, and backslashes become the
                        // platform separator.
                        string sourceimg = Path.Combine(outputPath, srcFileName_wo_ext + "_" + totalpage + ".png").Replace('\\', Path.DirectorySeparatorChar);

                        string targetimg = Path.Combine(outputPath, trgFileName_wo_ext + "_" + totalpage + ".png").Replace('\\', Path.DirectorySeparatorChar);

                        srcColl[totalpage].Write(sourceimg);
                        trgColl[totalpage].Write(targetimg);
                    }

                    string read_srcFileName = Path.Combine(outputPath, srcFileName_wo_ext + "_0.png");
                    string read_trgFileName = Path.Combine(outputPath, trgFileName_wo_ext + "_0.png");
                    // Only the first pair is checked as evidence that the writes worked.
                    if (File.Exists(read_srcFileName) && File.Exists(read_trgFileName))
                    {
                        // With 3 common pages, RemainPageItration is 2.
                        cmdResult.RemainPageItration = minPageCount - 1;
                        cmdResult.isSuccess = true;
                    }
                    else
                    {
                        cmdResult.isSuccess = false;
                        cmdResult.msg = "Converted PNG File Not Exist";
                        cmdResult.OPPath = "";
                        return cmdResult;
                    }
                }
                else
                {
                    cmdResult.isSuccess = false;
                    cmdResult.msg = "There Is No Pages To Compare";
                    cmdResult.OPPath = "";
                    return cmdResult;
                }
            }

            return cmdResult;
        }
        catch (Exception ex)
        {
            cmdResult.isSuccess = false;
            cmdResult.msg = "Error While get Different >> " + ex.Message;
            cmdResult.OPPath = "";
            errorlogger.logerror(ex, "Error While get Different" + ex.Message.ToString());
            return cmdResult;
        }
        finally
        {


            srcColl.Dispose();
            if (srcColl != null)
            {
                srcColl = null;
            }
            trgColl.Dispose();
            if (trgColl != null)
            {
                trgColl = null;
            }
            if (settings != null)
            {
                settings = null;
            }
        }

    }

    /// <summary>
    /// Deserialises one IMAGECOMPARE from the XML file the Python script wrote; no JSON is produced
    /// here. DTDs are ignored and no resolver is set, so references in the XML are not fetched. A
    /// missing or malformed file is logged and returns null.
    /// </summary>
    public static IMAGECOMPARE getICPythonXmlToJson(string xmlFilePath)
    {
        IMAGECOMPARE diffJson = null;
        try
        {
            using (StringReader sr = new StringReader(File.ReadAllText(xmlFilePath)))
            {
                using (XmlReader xr = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(IMAGECOMPARE));
                    diffJson = (IMAGECOMPARE)serializer.Deserialize(xr);
                }
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex, "Error While Convert Xml to JSon");
        }
        return diffJson;
    }

    /// <summary>
    /// Builds the comparison report PDF in memory with PDFlib from the results the client sends as
    /// JSON. The document has a cover summary, then one annotated source page and one annotated
    /// target page per result, a differences page per result, and deviation detail pages with
    /// thumbnails, tables and links. In repository mode the PDF is stored beside the source version
    /// and its new version id is returned; in desktop mode it is written to the output folder and
    /// null is returned.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static string GenerateICReport(string data, string str_outfilePath, string deviation_img, bool isDesktop, string sessionid, string companyid, string file1vid, string file2vid)
    {

        PDFlib_dotnet.PDFlib p = null;
        string optlist;
        // A4 size in PDF points, used for every template and page.
        float A4_width = 595, A4_height = 842;
        int font = -1;
        List<int> templateArray = new List<int>();
        int pdfPage = 1;
        //Image Add Path

        string karomilogoFile = HostingEnvironment.MapPath("~/viewerlibrary/assets/images/logo-small.png");

        //Date And Time

        DateTime now = DateTime.Now;
        // Printed on the cover, in each summary table and on each template, as day, short month
        // name and year followed by 12-hour time.
        string timestamp = now.ToString("dd-MMM-yyyy hh:mm:ss tt");
        //To check new page
        bool newPageIndicator = true;
        // Vertical cursor, in top-down points, for the next block on a difference or deviation
        // page. It goes back to 150 whenever a new page starts.
        int diffPosition = 150;
        // Box for the summary table on each template. The same variables are later reused for mark
        // positions and the deviation tables.
        double left = 30, top = 50, width = 550, height = 105;

        ////////////START -- Common access code /////////////
        karomidb obj_db = null;
        user obj_user = null;
        sqlfileversion obj_fileversion = null;
        string resultOptionList = string.Empty;
        // Same session and id checks as the other entry points, except that failures are only
        // logged and the method returns null.
        if (sessionid != "" && companyid != "")
        {
            getsessionbyid(sessionid, companyid, out obj_db, out obj_user);
        }
        else
        {
            errorlogger.logmessage("Session id or Company id cannot be null");
            return null;
        }
        if (obj_db == null)
        {
            errorlogger.logmessage("Invalid session, karomidb object is null");
            return null;
        }
        if (obj_user == null)
        {
            errorlogger.logmessage("Invalid session, loggedinuser object is null");
            return null;
        }
        language objLanguage = null;
        objLanguage = new language("Viewer_lang", obj_db.serverconfig.karomienterprisedirectory() + "pages\\languages\\", obj_db.locale);
        if (file1vid == null || file1vid == "")
        {
            errorlogger.logmessage(objLanguage.getvalue("VIEWER_FILEID_INVALID"));
            return null;
        }
        if (file2vid == null || file2vid == "")
        {
            errorlogger.logmessage(objLanguage.getvalue("VIEWER_FILEID_INVALID"));
            return null;
        }
        ////////////END -- Common access code /////////////


        // 1. Get ICjson Collection
        List<IMAGECOMPARE> diffJson = JsonConvert.DeserializeObject<List<IMAGECOMPARE>>(data);
        // Entry 0 acts as a header carrying the file names, user name and page map; result entries
        // follow it. A JSON null or a null first entry ends the call.
        if (diffJson == null || diffJson[0] == null)
        {
            return null;
        }

        // 2. PageMapping Update
        if (diffJson[0].PageMaping != null && diffJson[0].PageMaping != "")
        {
            // For a page map such as 1:2,2:1, slot i+1 is replaced by the result whose source and
            // target file numbers equal the i-th pair, so results follow the map's order. The copy
            // starts as the original list, so slots without a match keep their old entries.
            List<IMAGECOMPARE> tempDiffJson = new List<IMAGECOMPARE>(diffJson);
            string[] pageMap = diffJson[0].PageMaping.Split(',');
            for (int i = 0; i < pageMap.Length; i++)
            {
                string[] srcTrgPageArr = pageMap[i].Split(':');
                for (int p1 = 1; p1 < diffJson.Count; p1++)
                {
                    if (diffJson[p1] != null)
                    {
                        // A file name such as source_3.png gives the page text 3 after splitting
                        // on the dot and then the underscore.
                        string src1 = diffJson[p1].SourceFile.Split('.')[0].Split('_')[1];
                        string trg1 = diffJson[p1].TargetFile.Split('.')[0].Split('_')[1];
                        if (srcTrgPageArr[0].Equals(src1) && srcTrgPageArr[1].Equals(trg1))
                        {
                            tempDiffJson[i + 1] = diffJson[p1];
                        }
                    }
                }
            }

            diffJson = tempDiffJson;
            tempDiffJson = null;
        }

        // The client path is re-rooted from its first occurrence of temp onto the directory that
        // Path.GetDirectoryName returns for the configured temp folder. For example,
        // X\temp\cmp\s1\f1 becomes that directory plus temp\cmp\s1\f1. A path without temp makes
        // IndexOf return -1, and Substring then throws before the try block.
        str_outfilePath = Path.Combine(Path.GetDirectoryName(obj_db.serverconfig.tempfolderpath()), str_outfilePath.Substring(str_outfilePath.IndexOf("temp"))).Replace('\\', Path.DirectorySeparatorChar);
        
        List<string> images_src = new List<string>();
        List<string> images_trg = new List<string>();
        List<string> images_deviation = new List<string>();
        List<byte[]> images_src_temp = new List<byte[]>();
        List<byte[]> images_trg_temp = new List<byte[]>();
        List<byte[]> images_deviation_temp = new List<byte[]>();
        // For each result with both file names, the full-size page PNGs are loaded and shrunk to a
        // fifth by resizeImage. deviation_img must be neither null nor the text null. The six
        // lists stay index-aligned, with one slot per result that qualifies here.
        for (int i = 0; i < diffJson.Count; i++)
        {
            if (diffJson[i] != null)
            {
                if (diffJson[i].SourceFile != null && diffJson[i].TargetFile != null && deviation_img != null && deviation_img != "null")
                {
                    string srcimg = Path.Combine(str_outfilePath, diffJson[i].SourceFile);
                    string trgimg = Path.Combine(str_outfilePath, diffJson[i].TargetFile);
                    // Page numbers come from the part after the first underscore, so source_2.png
                    // gives 2. A name without an underscore throws outside the try block.
                    int srcCount = Int32.Parse(Path.GetFileNameWithoutExtension(diffJson[i].SourceFile).Split('_')[1]);
                    int trgCount = Int32.Parse(Path.GetFileNameWithoutExtension(diffJson[i].TargetFile).Split('_')[1]);
                    // For example, a deviation_img ending in deviation with pages 2 and 3 gives
                    // deviation_2-3.png, the same name invokeICExe passes to the script.
                    string srctrgimg = (deviation_img + "_" + srcCount + "-" + trgCount + ".png").Replace('\\', Path.DirectorySeparatorChar);

                    byte[] srcImageBytes;
                    using (System.Drawing.Image srcFile = System.Drawing.Image.FromFile(srcimg))
                    using (System.Drawing.Image srcImage = resizeImage(srcFile))
                    {
                        // The resized image is kept as encoded bytes. Later steps rebuild images
                        // from these bytes through memory streams.
                        srcImageBytes = (byte[])new ImageConverter().ConvertTo(srcImage, typeof(byte[]));
                    }

                    byte[] targetImageBytes;
                    using (System.Drawing.Image targetFile = System.Drawing.Image.FromFile(trgimg))
                    using (System.Drawing.Image targetImage = resizeImage(targetFile))
                    {
                        targetImageBytes = (byte[])new ImageConverter().ConvertTo(targetImage, typeof(byte[]));
                    }

                    byte[] deviationImageBytes;
                    // When no deviation PNG exists for the pair, the slot holds null, and the
                    // differences page prints No Difference for it.
                    if (File.Exists(srctrgimg))
                    {
                        using (System.Drawing.Image deviationFile = System.Drawing.Image.FromFile(srctrgimg))
                        using (System.Drawing.Image deviationImage = resizeImage(deviationFile))
                        {
                            deviationImageBytes = (byte[])new ImageConverter().ConvertTo(deviationImage, typeof(byte[]));
                        }
                    }
                    else
                    {
                        deviationImageBytes = null;
                    }
                    images_src.Add(srcimg);
                    images_trg.Add(trgimg);
                    images_deviation.Add(srctrgimg);
                    images_src_temp.Add(srcImageBytes);
                    images_trg_temp.Add(targetImageBytes);
                    images_deviation_temp.Add(deviationImageBytes);


                }
            }
        }

        try
        {
            //Basic PDF Setting
            p = new PDFlib_dotnet.PDFlib();

            // errorpolicy=return makes PDFlib calls report failure as -1 instead of throwing,
            // which is why the handles below are tested against -1.
            p.option = "errorpolicy=return";

            p.option = ("license=YOUR_PDFLIB_LICENSE_KEY");

            string tmp = "linearize ";


            // To Create a PDF file
            if (p.begin_document("" /*fileName*/, tmp) == -1)
            {
                errorlogger.logmessage("<br/>Error: " + p.errmsg);
                return null;
            }
            // To Load Font
            font = p.load_font("Helvetica", "unicode", "");
            if (font == -1)
            {
                errorlogger.logmessage("<br/>Error: " + p.errmsg);
                return null;
            }

            // Add Common Info
            Metadata metaData = diffJson[1].Metadata;
            // Metadata is taken from entry 1, the first result, not from the header. One template
            // per qualifying result then holds the shared page frame: rules, the summary table, a
            // timestamp and a Page label. Templates go into templateArray in result order.
            List<string> srcImgList = new List<string>();
            List<string> trgImgList = new List<string>();
            int index = 0;
            for (int i = 0; i < diffJson.Count; i++)
            {
                if (diffJson[i] != null && diffJson[i].SourceFile != null && diffJson[i].TargetFile != null)
                {
                    srcImgList.Add(Path.GetFileName(images_src[index]));
                    trgImgList.Add(Path.GetFileName(images_trg[index]));
                    // topdown makes y grow downward from the top edge, so y=30 is near the top of
                    // the 842-point page.
                    int temp = p.begin_template_ext(A4_width, A4_height, "topdown boundingbox={0 0 595 842}");
                    templateArray.Add(temp);

                    //Common to Diference Pages
                    p.setlinewidth(1.0f);

                    p.moveto(30, 30);
                    p.lineto(560, 30);

                    p.stroke();

                    log.message("left" + 30);
                    p.moveto(30, 50);
                    p.lineto(560, 50);
                    p.stroke();




                    /*---------------------Table Summary Details---------------------*/
                    int row = 1;
                    int tbl = -1;
                    string[] srcImgFilename = srcImgList[index].Split('_')[1].Split('.');

                    string[] trgImgFilename = trgImgList[index].Split('_')[1].Split('.');

                    // table_row adds a label cell, a colon cell and a value cell per row. The
                    // returned handle is passed back in, so all four rows build one table.
                    tbl = table_row(p, tbl, row, "Source Document", diffJson[0].SourceFileName, font);
                    row++;
                    tbl = table_row(p, tbl, row, "Target Document", diffJson[0].TargetFileName, font);
                    row++;
                    tbl = table_row(p, tbl, row, "Inspected by", diffJson[0].UserName, font);
                    row++;
                    tbl = table_row(p, tbl, row, "Inspection date", timestamp, font);
                    // header=1 marks the first row as a header row. Frame and inner lines have
                    // zero width, so no borders show.
                    optlist = "header=1 rowheightdefault=auto stroke={{line=frame linewidth=0} {line=other linewidth=0}}";

                    p.fit_table(tbl, left + 5, top + 5, width, height, optlist);

                    p.moveto(30, 105);
                    p.lineto(560, 105);
                    p.stroke();

                    p.moveto(30, 820);
                    p.lineto(560, 820);
                    p.stroke();

                    p.fit_textline(timestamp, 30, 830, "font=" + font + " fontsize=8");

                    p.fit_textline("Page ", 510, 830, "font=" + font + " fontsize=8");
                    p.end_template_ext(A4_width, A4_height);
                    index++;

                }
            }
            /*---------------------Main Image---------------------*/

            p.begin_page_ext(A4_width, A4_height, "topdown");
            /*---------------------Fendetec Image---------------------*/
            p.fit_textline("Image Comparsion Report", 210, 60, "fontname=Helvetica-Bold fontsize=20 encoding=unicode fillcolor={cmyk  1 0.5 0.2 0}");
            // The logo comes from the site's images folder. If it fails to load, the call returns
            // null, and finally still closes the open page and the document.
            int logoImage = p.load_image("auto", karomilogoFile, "");
            if (logoImage == -1)
            {
                errorlogger.logmessage(p.errmsg);
                return null;
            }

            p.fit_image(logoImage, 30, 70, "position={left top} boxsize={75 30} fitmethod=auto showborder=false");


            /*---------------------Labels---------------------*/
            p.setlinewidth(1.0f);
            p.moveto(30, 30);
            p.lineto(560, 30);


            p.moveto(30, 80);
            p.lineto(560, 80);
            p.stroke();
            // A bookmark without a parent is top-level; Summary is created while the cover page is
            // open.
            p.create_bookmark("Summary", "destination={type=fixed top=1165}");

            string tboptlist1 = "fontname=Helvetica-Bold fontsize=10 encoding=unicode fitmethod=auto";
            string tboptlist2 = " firstlinedist=capheight fitmethod=auto";
            string tboptlist3 = "  fontname=Helvetica-Bold fontsize=10 encoding=unicode";

            // Each cover row is a bold label at x=30, a colon at x=200 and a textflow value fitted
            // into a box from x=210 to 560. Rows are 50 points apart: 120, 170, 220, 270 and 320.
            p.fit_textline("Comparsion Type", 30, 120, tboptlist1);
            p.fit_textline(" : ", 200, 120, tboptlist1);
            int text1 = p.add_textflow(-1, "Image Compare", tboptlist3);
            if (text1 == -1)
                throw new Exception("Error: " + p.errmsg);
            p.fit_textflow(text1, 210, 113, 560, 150, tboptlist2);


            p.fit_textline("Source Document", 30, 170, tboptlist1);
            p.fit_textline(" : ", 200, 170, tboptlist1);
            int text2 = p.add_textflow(-1, diffJson[0].SourceFileName, tboptlist3);
            if (text1 == -1)
                throw new Exception("Error: " + p.errmsg);
            p.fit_textflow(text2, 210, 163, 560, 200, tboptlist2);

            p.fit_textline("Target Document", 30, 220, tboptlist1);
            p.fit_textline(" : ", 200, 220, tboptlist1);
            int text3 = p.add_textflow(-1, diffJson[0].TargetFileName, tboptlist3);
            if (text1 == -1)
                throw new Exception("Error: " + p.errmsg);
            p.fit_textflow(text3, 210, 213, 560, 250, tboptlist2);

            p.fit_textline("Report Created", 30, 270, tboptlist1);
            p.fit_textline(" : ", 200, 270, tboptlist1);
            int text4 = p.add_textflow(-1, timestamp, tboptlist3);
            if (text1 == -1)
                throw new Exception("Error: " + p.errmsg);
            p.fit_textflow(text4, 210, 263, 560, 300, tboptlist2);

            p.fit_textline("Performed By", 30, 320, tboptlist1);
            p.fit_textline(" : ", 200, 320, tboptlist1);
            int text5 = p.add_textflow(-1, diffJson[0].UserName, tboptlist3);
            if (text1 == -1)
                throw new Exception("Error: " + p.errmsg);
            p.fit_textflow(text5, 210, 313, 560, 350, tboptlist2);
            // When metadata is present, five values follow in the same column at 50-point steps,
            // from 363 to 563, without labels of their own.
            if (metaData != null)
            {
                int text6 = p.add_textflow(-1, metaData.Brand, tboptlist3);
                if (text6 == -1)
                    throw new Exception("Error: " + p.errmsg);
                p.fit_textflow(text6, 210, 363, 560, 400, tboptlist2);

                int text7 = p.add_textflow(-1, metaData.Category, tboptlist3);
                if (text7 == -1)
                    throw new Exception("Error: " + p.errmsg);
                p.fit_textflow(text7, 210, 413, 560, 450, tboptlist2);

                int text8 = p.add_textflow(-1, metaData.PackSize, tboptlist3);
                if (text8 == -1)
                    throw new Exception("Error: " + p.errmsg);
                p.fit_textflow(text8, 210, 463, 560, 500, tboptlist2);

                int text9 = p.add_textflow(-1, metaData.PackType, tboptlist3);
                if (text6 == -1)
                    throw new Exception("Error: " + p.errmsg);
                p.fit_textflow(text9, 210, 513, 560, 550, tboptlist2);

                int text10 = p.add_textflow(-1, metaData.SKU, tboptlist3);
                if (text6 == -1)
                    throw new Exception("Error: " + p.errmsg);
                p.fit_textflow(text10, 210, 563, 560, 600, tboptlist2);
            }
            // The cover is page 1. pdfPage then counts every later page, so footers and named
            // destinations carry matching page numbers.
            p.fit_textline("Page " + pdfPage, 510, 830, "font=" + font + " fontsize=10");
            p.moveto(30, 820);
            p.lineto(560, 820);
            pdfPage++;
            p.stroke();





            p.end_page_ext("");
            // Diffs is the parent bookmark for the source and target page bookmarks created below.
            int deviationMain = p.create_bookmark("Diffs", "destination ={ type =fixed top=1165}");
            /*---------------------Acutal Content---------------------*/

            if (diffJson != null)
            {
                // First pass: one page per result that has a source segment, showing the reduced
                // source image with the segment outlined in blue.
                int index3 = 0;
                for (int i = 0; i < diffJson.Count; i++)
                {
                    if (diffJson[i] != null && diffJson[i].SourceSegment != null)
                    {
                        string[] srcImgFilename = diffJson[i].SourceFile.Split('_')[1].Split('.');
                        // Read the source image
                        using (MemoryStream ms = new MemoryStream(images_src_temp[index3]))
                        {
                            using (System.Drawing.Image srcImage = System.Drawing.Image.FromStream(ms))
                            {
                                using (Bitmap bmp = new Bitmap(srcImage.Width, srcImage.Height))
                                {
                                    using (Graphics graphics = Graphics.FromImage(bmp))
                                    {
                                        graphics.DrawImage(srcImage, 0, 0, srcImage.Width, srcImage.Height);
                                        var pen = new System.Drawing.Pen(Color.Blue, 9);
                                        var sourceSegment = diffJson[i].SourceSegment.Split(',');
                                        // Segment strings are comma lists in full-size pixels:
                                        // fields 0 and 1 give the corner, and fields 4 and 5 give
                                        // the width and height. All are scaled by 0.2 to match
                                        // images resizeImage shrank to a fifth. For example,
                                        // 1000,500 with size 400,200 draws at 200,100 with size 80
                                        // by 40.
                                        graphics.DrawRectangle(pen, (int)(float.Parse(sourceSegment[0]) * 0.2), (int)(float.Parse(sourceSegment[1]) * 0.2), (int)(float.Parse(sourceSegment[4]) * 0.2), (int)(float.Parse(sourceSegment[5]) * 0.2));
                                        Font font2 = new Font("Arial", 70, FontStyle.Bold);
                                        pen = null;
                                        graphics.Save();
                                        MemoryStream wrPng = new MemoryStream();
                                        bmp.Save(wrPng, ImageFormat.Png);
                                        // The edited page goes into a PDFlib virtual file so it
                                        // can be loaded without touching disk. The same name is
                                        // reused for every page, so it is deleted after fit_image
                                        // and before the next create_pvf.
                                        p.create_pvf("/pvf/imagediff", wrPng.ToArray(), "");

                                        int mpCatalogImage = p.load_image("auto", "/pvf/imagediff", "");

                                        if (mpCatalogImage == -1)
                                        {
                                            errorlogger.logmessage("Error image_diff: " + p.errmsg);
                                            return null;
                                        }

                                        // Each result page draws its template full-page: anchored
                                        // at y=842 with position left bottom, which in top-down
                                        // coordinates is the page's bottom edge.
                                        p.begin_page_ext(A4_width, A4_height, "topdown");
                                        font = p.load_font("Helvetica", "unicode", "");
                                        if (font == -1)
                                        {
                                            errorlogger.logmessage("<br/>Error: " + p.errmsg);
                                            return null;
                                        }
                                        p.fit_image(templateArray[index3], 0, 842, "boxsize={595 842} fitmethod=auto position={left bottom}");

                                        // The page number shown is the text taken from the file
                                        // name, such as 3 for source_3.png.
                                        p.fit_textline("Source Document: Page " + srcImgFilename[0], 30, 120, "font=" + font + " fontsize=10");
                                        // Add image into matchbox
                                        p.fit_image(mpCatalogImage, 50, 800, "position={left center} boxsize={510 675}  matchbox={name={source_image_box} borderwidth=0.3 offsetleft = -2 offsetright = 2 offsettop = 2 offsetbottom = -2} fitmethod=auto showborder=false");
                                        p.delete_pvf("/pvf/imagediff");
                                        p.fit_textline(" " + pdfPage.ToString(), 540, 830, "font=" + font + " fontsize=8");
                                        pdfPage++;
                                        p.end_page_ext("");
                                        wrPng.Close();
                                        wrPng = null;
                                    }
                                }
                            }
                        }
                        // Create Boormark for source image
                        p.create_bookmark("Source Document" + srcImgFilename[0].ToString(), "parent=" + deviationMain + " destination ={ type =fixed top=1165}");
                        index3++;
                    }
                }
                /* Target Image Area  */
                List<int> targetPageImageBookmarks = new List<int>();
                // Second pass, mirroring the first for target segments. index3 restarts at 0 so
                // the target image bytes line up with the same slots.
                index3 = 0;
                for (int i = 0; i < diffJson.Count; i++)
                {
                    if (diffJson[i] != null && diffJson[i].TargetSegment != null)
                    {
                        string[] targetimage = diffJson[i].TargetFile.Split('_')[1].Split('.');


                        // Create Boormark for target image
                        using (MemoryStream ms = new MemoryStream(images_trg_temp[index3]))
                        {
                            using (System.Drawing.Image srcImage = System.Drawing.Image.FromStream(ms))
                            {
                                using (Bitmap bmp = new Bitmap(srcImage.Width, srcImage.Height))
                                {
                                    using (Graphics graphics = Graphics.FromImage(bmp))
                                    {
                                        graphics.DrawImage(srcImage, 0, 0, srcImage.Width, srcImage.Height);
                                        var pen = new System.Drawing.Pen(Color.Blue, 9);
                                        var sourceSegment = diffJson[i].TargetSegment.Split(',');
                                        graphics.DrawRectangle(pen, (int)(float.Parse(sourceSegment[0]) * 0.2), (int)(float.Parse(sourceSegment[1]) * 0.2), (int)(float.Parse(sourceSegment[4]) * 0.2), (int)(float.Parse(sourceSegment[5]) * 0.2));
                                        Font font2 = new Font("Arial", 70, FontStyle.Bold);
                                        pen = null;
                                        graphics.Save();
                                        MemoryStream wrPng = new MemoryStream();
                                        bmp.Save(wrPng, ImageFormat.Png);
                                        p.create_pvf("/pvf/imagediff", wrPng.ToArray(), "");

                                        int mpCatalogImage = p.load_image("auto", "/pvf/imagediff", "");

                                        if (mpCatalogImage == -1)
                                        {
                                            errorlogger.logmessage("Error image_diff: " + p.errmsg);
                                            return null;
                                        }

                                        p.begin_page_ext(A4_width, A4_height, "topdown");
                                        p.fit_image(templateArray[index3], 0, 842, "boxsize={595 842} fitmethod=auto position={left bottom}");

                                        p.fit_textline("Target Document: Page " + targetimage[0], 30, 120, "font=" + font + " fontsize=10");
                                        // Add image into matchbox
                                        p.fit_image(mpCatalogImage, 50, 800, "position={left center} boxsize={510 675}  matchbox={name={target_image_box} borderwidth=0.3 offsetleft = -2 offsetright = 2 offsettop = 2 offsetbottom = -2} fitmethod=auto showborder=false");
                                        p.delete_pvf("/pvf/imagediff");
                                        p.fit_textline(" " + pdfPage.ToString(), 540, 830, "font=" + font + " fontsize=8");
                                        pdfPage++;
                                        p.end_page_ext("");
                                        wrPng.Close();
                                        wrPng = null;
                                    }
                                }
                            }
                        }
                        int targetPageImageBookmark = p.create_bookmark("Target Document" + targetimage[0].ToString(), "parent=" + deviationMain + " destination ={ type =fixed top=1165}");
                        // Target bookmark handles are kept by slot. Each later Segments bookmark
                        // becomes a child of the target entry for the same slot.
                        targetPageImageBookmarks.Add(targetPageImageBookmark);

                        index3++;
                    }
                }

                /* Segments and difference marks of each page  */
                List<int> segmentDeviationBookmarks = new List<int>();
                // Third pass: results with both segments get a differences page. diffCount numbers
                // every difference mark across the whole report.
                int diffCount = 0;
                index3 = 0;
                for (int i = 0; i < diffJson.Count; i++)
                {
                    if (diffJson[i] != null && diffJson[i].SourceSegment != null && diffJson[i].TargetSegment != null)
                    {
                        string[] srcImgFilename = diffJson[i].SourceFile.Split('_')[1].Split('.');
                        string[] trgImgFilename = diffJson[i].TargetFile.Split('_')[1].Split('.');

                        if (newPageIndicator)
                        {
                            p.begin_page_ext(A4_width, A4_height, "topdown");
                            /*---------------------Template Image---------------------*/
                            p.fit_image(templateArray[index3], 0, 842, "boxsize={595 842} fitmethod=auto position={left bottom}");
                            p.fit_textline("Differences", 30, 120, "font=" + font + " fontsize=9");
                            // Captions give the source and target page numbers taken from the file
                            // names.
                            p.fit_textline("Source View ( Page : " + srcImgFilename[0] + " )", 255, 145, "font=" + font + " fontsize=9");
                            p.fit_textline("Target View ( Page : " + trgImgFilename[0] + " )", 255, 425, "font=" + font + " fontsize=9");
                        }

                        // Crop takes width, height, x and y in that order, so fields 4, 5, 0 and 1
                        // are passed, scaled by 0.2, to cut the segment out of the reduced source
                        // image.
                        string[] sourceSegment = diffJson[i].SourceSegment.Split(',');
                        //Source Segment Image
                        using (MemoryStream ms = new MemoryStream(Crop(images_src_temp[index3], (float)(float.Parse(sourceSegment[4]) * 0.2), (float)(float.Parse(sourceSegment[5]) * 0.2), (float)(float.Parse(sourceSegment[0]) * 0.2), (float)(float.Parse(sourceSegment[1]) * 0.2))))
                        {
                            using (System.Drawing.Image srcImage = System.Drawing.Image.FromStream(ms))
                            {
                                using (Bitmap bmp = new Bitmap(srcImage.Width, srcImage.Height))
                                {
                                    using (Graphics graphics = Graphics.FromImage(bmp))
                                    {
                                        graphics.DrawImage(srcImage, 0, 0, srcImage.Width, srcImage.Height);
                                        Font font2 = new Font("Arial", 32, FontStyle.Bold);
                                        graphics.DrawString("", font2, Brushes.Blue, (int)(float.Parse(sourceSegment[0]) * 0.2), (int)(float.Parse(sourceSegment[0]) * 0.2));
                                        graphics.Save();
                                        MemoryStream wrPng = new MemoryStream();
                                        bmp.Save(wrPng, ImageFormat.Png);
                                        p.create_pvf("/pvf/masterimage", wrPng.ToArray(), "");

                                        int segmentImage = p.load_image("auto", "/pvf/masterimage", "");

                                        if (segmentImage == -1)
                                        {
                                            errorlogger.logmessage("Error int_masterimg: " + p.errmsg);
                                            return null;
                                        }
                                        p.fit_image(segmentImage, 100, diffPosition + 250, "position={center center} boxsize={430 230}  matchbox={name={source_segment_image_box} borderwidth=0.3 offsetleft = -2 offsetright = 2 offsettop = 2 offsetbottom = -2} fitmethod=auto showborder=false");
                                        p.delete_pvf("/pvf/masterimage");
                                        wrPng.Close();
                                        wrPng = null;
                                        // After the segment image the cursor moves from 150 to
                                        // 400, so the deviation image below is placed at 675 on
                                        // the same page.
                                        diffPosition += 250;
                                    }
                                }
                            }
                        }
                        string[] targetSegment = diffJson[i].TargetSegment.Split(',');
                        // A slot without a deviation PNG prints No Difference instead of an image
                        // and closes the page. Its Segments bookmark is still created afterwards.
                        if (images_deviation_temp[index3] == null)
                        {
                            p.fit_textline("No Difference", 100, diffPosition + 275, "font= " + font + " fontsize=10 position={center center} boxsize={430 230} matchbox={name={deviation_image_box} borderwidth=0.3 offsetleft = -2 offsetright = 2 offsettop = 2 offsetbottom = -2} fitmethod=meet showborder=false");
                            p.fit_textline(" " + pdfPage.ToString(), 540, 830, "font=" + font + " fontsize=8");
                            pdfPage++;
                            p.end_page_ext("");
                            newPageIndicator = true;
                            diffPosition = 150;
                        }
                        else
                        {
                            //Deviation Image
                            using (MemoryStream ms = new MemoryStream(images_deviation_temp[index3]))
                            {
                                using (System.Drawing.Image deviationImage = System.Drawing.Image.FromStream(ms))
                                {
                                    using (Bitmap bmp = new Bitmap(deviationImage.Width, deviationImage.Height))
                                    {
                                        using (Graphics graphics = Graphics.FromImage(bmp))
                                        {
                                            graphics.DrawImage(deviationImage, 0, 0, deviationImage.Width, deviationImage.Height);
                                            Font font2 = new Font("Arial", 32, FontStyle.Bold);
                                            graphics.DrawString("", font2, Brushes.Blue, (int)(float.Parse(targetSegment[0]) * 0.2), (int)(float.Parse(targetSegment[1]) * 0.2));
                                            graphics.Save();
                                            MemoryStream wrPng = new MemoryStream();
                                            bmp.Save(wrPng, ImageFormat.Png);
                                            p.create_pvf("/pvf/masterimage", wrPng.ToArray(), "");

                                            int deviationPageImage = p.load_image("auto", "/pvf/masterimage", "");

                                            if (deviationPageImage == -1)
                                            {
                                                errorlogger.logmessage("Error int_masterimg: " + p.errmsg);
                                                return null;
                                            }
                                            p.fit_image(deviationPageImage, 100, diffPosition + 275, "position={center center} boxsize={430 230} matchbox={name={deviation_image_box} borderwidth=0.3 offsetleft = -2 offsetright = 2 offsettop = 2 offsetbottom = -2} fitmethod=meet showborder=false");
                                            p.delete_pvf("/pvf/masterimage");
                                            wrPng.Close();
                                            wrPng = null;

                                            // Number each difference on the deviation image and link it to its details
                                            if (diffJson[i].DIFFS != null && diffJson[i].DIFFS.Length != 0)
                                            {
                                                // The placed deviation image's matchbox gives its
                                                // size and corner on the page, so mark positions can
                                                // be converted from image pixels to page points.
                                                double boxHeight = p.info_matchbox("deviation_image_box", 1, "height");
                                                double boxWidth = p.info_matchbox("deviation_image_box", 1, "width");
                                                double boxX = p.info_matchbox("deviation_image_box", 1, "x1");
                                                double boxY = p.info_matchbox("deviation_image_box", 1, "y1");
                                                double zoom = 1;
                                                // These factors map reduced-image pixels to page
                                                // points. For example, a 430-point-wide box over an
                                                // 860-pixel-wide image gives 0.5.
                                                double scaleX = boxWidth / deviationImage.Width;
                                                double scaleY = boxHeight / deviationImage.Height;
                                                for (int k = 0; k < diffJson[i].DIFFS.Length; k++)
                                                {
                                                    string box = diffJson[i].DIFFS[k].BOX;
                                                    diffCount++;
                                                    string[] boxArray = box.Split(',');
                                                    // A DIFF box starting at 1000,600 in full-size
                                                    // pixels becomes 200,120 in reduced pixels. With a
                                                    // scale of 0.5 the mark lands 100 and 60 points from
                                                    // the box corner. left and top are shared with the
                                                    // table layout and are set again before each
                                                    // deviation table.
                                                    left = (int)(Convert.ToDouble(float.Parse(boxArray[0]) * 0.2) * zoom);
                                                    top = (int)(Convert.ToDouble(float.Parse(boxArray[1]) * 0.2) * zoom);
                                                    double markX = left * scaleX + boxX;
                                                    double markY = top * scaleY + boxY;
                                                    // Each number gets its own matchbox named diff
                                                    // followed by the count. The Link annotation uses
                                                    // that matchbox as its clickable area instead of its
                                                    // 0,0,0,0 rectangle.
                                                    p.fit_textline(diffCount.ToString(), markX, markY, "matchbox={name={diff" + diffCount.ToString() + "} } font = " + font + " fontsize =7  fillcolor=blue ");
                                                    // Clicking mark n jumps to the named destination
                                                    // dest n, which the deviation pass adds for its n-th
                                                    // deviation.
                                                    int act = p.create_action("GoTo", "destname=dest" + diffCount.ToString());
                                                    optlist = "linewidth=0 usematchbox={diff" + diffCount.ToString() + "} action={activate=" + act + " }  ";
                                                    p.create_annotation(0, 0, 0, 0, "Link", optlist);
                                                    // dest_diff n points at this page using pdfPage
                                                    // before it is incremented below. Deviation n links
                                                    // back here through it.
                                                    p.add_nameddest("dest_diff" + diffCount.ToString(), "top=500 page=" + pdfPage.ToString() + " type=fixed ");
                                                }
                                            }
                                            p.fit_textline(" " + pdfPage.ToString(), 540, 830, "font=" + font + " fontsize=8");
                                            pdfPage++;
                                            p.end_page_ext("");
                                            newPageIndicator = true;
                                            diffPosition = 150;
                                        }
                                    }
                                }
                            }
                        }
                        // One Segments bookmark per slot, parented to the target page bookmark of
                        // the same slot. Its handle becomes the parent of this slot's Deviations
                        // entry.
                        int segmentBookmark = p.create_bookmark(" Segments", "parent=" + targetPageImageBookmarks[index3] + " destination ={ type =fixed top=1165}");
                        segmentDeviationBookmarks.Add(segmentBookmark);
                        index3++;
                    }
                }

                /* Deviations of each page  */
                List<int> deviationBookmarks = new List<int>();
                // Fourth pass: deviation details. deviationCount numbers the deviations across the
                // report and pairs with the destinations named dest and dest_diff.
                int deviationCount = 0;
                index3 = 0;
                for (int i = 0; i < diffJson.Count; i++)
                {
                    if (diffJson[i] != null && diffJson[i].SourceSegment != null && diffJson[i].TargetSegment != null)
                    {
                        var result_new = diffJson[i].DIFFS;
                        string[] srcImgFilename = diffJson[i].SourceFile.Split('_')[1].Split('.');
                        string[] trgImgFilename = diffJson[i].TargetFile.Split('_')[1].Split('.');


                        // Results without DIFFS get a No Deviations bookmark and no page.
                        if (result_new != null && result_new.Length > 0)
                        {
                            // Parented to this slot's Segments bookmark, which gives the tree
                            // Diffs, Target DocumentN, Segments, Deviations, then deviation n.
                            int deviationpagemain = p.create_bookmark("Deviations", "parent =" + segmentDeviationBookmarks[index3] + " destination ={ type =fixed top=1165 page=" + pdfPage.ToString() + " }");
                            deviationBookmarks.Add(deviationpagemain);
                            int j;
                            for (j = 0; j < result_new.Length; j++)
                            {
                                var textfield = -1;
                                deviationCount++;
                                /* Create Boormark for deviation details */

                                /* Before Create New Page Template is Reuqired */
                                if (newPageIndicator)
                                {
                                    // A page opens only when the previous block closed one or a
                                    // result's deviations finished. Otherwise the next block is
                                    // drawn below the previous one on the same page.
                                    p.begin_page_ext(A4_width, A4_height, "topdown");
                                    /*---------------------Template Image---------------------*/
                                    p.fit_image(templateArray[index3], 0, 842, "boxsize={595 842} fitmethod=auto position={left bottom}");
                                    p.fit_textline("DEVIATION", 30, 120, "font=" + font + " fontsize=9");
                                    p.fit_textline("Source View ( Page : " + srcImgFilename[0] + " )", 200, 120, "font=" + font + " fontsize=9");
                                    p.fit_textline("Target View ( Page : " + trgImgFilename[0] + " )", 400, 120, "font=" + font + " fontsize=9");
                                }

                                int textflow = p.add_textflow(-1, "Deviation : " + deviationCount.ToString(), "matchbox={name={diff_deviation" + deviationCount.ToString() + "} } font = " + font + " fontsize =8 fillcolor=blue ");
                                if (textflow == -1)
                                    throw new Exception("Error: " + p.errmsg);
                                // The label is fitted from x 30 to 200 at the cursor. Its matchbox
                                // diff_deviation n becomes the link area that jumps back to the
                                // mark.
                                p.fit_textflow(textflow, 30, diffPosition, 200, diffPosition + 15, "fitmethod=auto");


                                int act = p.create_action("GoTo", "destname=dest_diff" + deviationCount);
                                optlist = ("linewidth=0 " +
                                "usematchbox={diff_deviation" + deviationCount.ToString() + "} " +
                                "action={activate=" + act + " } " +
                                " ");

                                p.create_annotation(0, 0, 0, 0,
                            "Link",
                            optlist);
                                int tbl = 1;
                                int col = 1;
                                string[] boxArray = result_new[j].BOX.Split(',');
                                // BOX fields are x1,y1,x2,y2 in full-size pixels, scaled by 0.2.
                                // For example, 1000,500,1200,600 gives x 200, y 100, width 40 and
                                // height 20.
                                float x_d = float.Parse(boxArray[0]) * 0.2f;
                                float y_d = float.Parse(boxArray[1]) * 0.2f;
                                float x1_d = (float.Parse(boxArray[2]) * 0.2f);
                                float y1_d = (float.Parse(boxArray[3]) * 0.2f);
                                float width_d = x1_d - x_d;
                                float height_d = y1_d - y_d;
                                // The source thumbnail is cut twice: first the segment out of the
                                // reduced page, then the DIFF box out of that segment. DIFF
                                // coordinates are therefore taken relative to the segment.
                                string[] sourceSegment = diffJson[i].SourceSegment.Split(',');
                                //Source Image Convertion
                                using (MemoryStream ms = new MemoryStream(Crop(Crop(images_src_temp[index3], float.Parse(sourceSegment[4]) * 0.2f, float.Parse(sourceSegment[5]) * 0.2f, (int)(float.Parse(sourceSegment[0]) * 0.2f), (int)(float.Parse(sourceSegment[1]) * 0.2f)), width_d, height_d, x_d, y_d)))
                                {
                                    using (System.Drawing.Image srcImage = System.Drawing.Image.FromStream(ms))
                                    {
                                        using (Bitmap bmp = new Bitmap(srcImage.Width, srcImage.Height))
                                        {
                                            using (Graphics graphics = Graphics.FromImage(bmp))
                                            {
                                                graphics.DrawImage(srcImage, 0, 0, srcImage.Width, srcImage.Height);
                                                Font font2 = new Font("Arial", 32, FontStyle.Bold);
                                                graphics.DrawString("", font2, Brushes.DarkViolet, (int)(x_d), (int)(y_d));
                                                graphics.Save();
                                            }
                                            MemoryStream wrPng = new MemoryStream();
                                            bmp.Save(wrPng, ImageFormat.Png);
                                            p.create_pvf("/pvf/masterimage", wrPng.ToArray(), "");

                                            int mastersrcImage = p.load_image("auto", "/pvf/masterimage", "");

                                            if (mastersrcImage == -1)
                                            {
                                                errorlogger.logmessage("Error int_masterimg: " + p.errmsg);
                                                return null;
                                            }
                                            // Source and target thumbnails sit in 100-point boxes
                                            // centred at x 200 and x 400, 100 points below the
                                            // cursor.
                                            p.fit_image(mastersrcImage, 200, diffPosition + 100, "position={center center} boxsize={100 100} fitmethod=auto showborder=true");

                                            p.delete_pvf("/pvf/masterimage");
                                            wrPng.Close();
                                            wrPng = null;

                                        }
                                    }
                                }
                                //Target Image Convertion
                                string[] targetSegment = diffJson[i].TargetSegment.Split(',');
                                // The right-hand thumbnail is cut from the deviation image, not
                                // from the target page, using the same box values.
                                using (MemoryStream ms = new MemoryStream(Crop(images_deviation_temp[index3], width_d, height_d, x_d, y_d)))
                                {
                                    using (System.Drawing.Image trgImage = System.Drawing.Image.FromStream(ms))
                                    {
                                        using (Bitmap bmp = new Bitmap(trgImage.Width, trgImage.Height))
                                        {
                                            using (Graphics graphics = Graphics.FromImage(bmp))
                                            {
                                                graphics.DrawImage(trgImage, 0, 0, trgImage.Width, trgImage.Height);
                                                Font font2 = new Font("Arial", 32, FontStyle.Bold);
                                                graphics.DrawString("", font2, Brushes.Blue, (int)(x_d), (int)(y_d));
                                                graphics.Save();
                                            }
                                            MemoryStream wrPng = new MemoryStream();
                                            bmp.Save(wrPng, ImageFormat.Png);
                                            p.create_pvf("/pvf/masterimage", wrPng.ToArray(), "");

                                            int mastertrgImage = p.load_image("auto", "/pvf/masterimage", "");

                                            if (mastertrgImage == -1)
                                            {
                                                throw new Exception("Error: " + p.errmsg);
                                            }
                                            p.fit_image(mastertrgImage, 400, diffPosition + 100, "position={center center} boxsize={100 100} fitmethod=auto showborder=true");

                                            p.delete_pvf("/pvf/masterimage");
                                            wrPng.Close();
                                            wrPng = null;

                                        }
                                    }
                                }
                                // Each deviation gets a new table, since the handle starts at -1.
                                // It has four cells of 170 points: Ignore, Level, a Comments
                                // label, and a textflow cell holding the comment text.
                                string lastOptlist = "colwidth=170 " +
                                "fittextline={margin=2 position=left " +
                                " font=" + font + " fontsize=8 } ";
                                // add_table_cell takes table, column, row. Here tbl (1) fills the
                                // column argument and col fills the row, so the cells stack in
                                // column 1 as rows 1 to 4.
                                textfield = p.add_table_cell(textfield, tbl, col, "Ignore : " + result_new[j].Ignore, lastOptlist);
                                col++;
                                textfield = p.add_table_cell(textfield, tbl, col, "Level : " + result_new[j].Level, lastOptlist);
                                col++;
                                textfield = p.add_table_cell(textfield, tbl, col, "Comments : ", lastOptlist);
                                string tf_opts1 = "font=" + font + " fontsize=7 alignment=left fontsize={capheight=7} leading=120%";
                                int text = p.add_textflow(-1, result_new[j].Comments, tf_opts1);
                                if (text == -1)
                                    throw new Exception("Error: " + p.errmsg);
                                string tf_opts = "textflow=" + text +
                " fittextflow={firstlinedist=capheight fitmethod=auto} colwidth=170  rowheight=30  margin=2 ";
                                col++;
                                textfield = p.add_table_cell(textfield, tbl, col, "", tf_opts);
                                if (textfield == -1)
                                    throw new Exception("Error: " + p.errmsg);
                                // The table is fitted from y = cursor + 15 to cursor + 240; with
                                // the cursor at 150 that is 165 to 390.
                                left = 30;
                                top = diffPosition + 15;
                                width = 550;
                                height = diffPosition + 240;

                                optlist = "header=1 rowheightdefault=auto stroke={{line=frame linewidth=0} {line=other linewidth=0}}";
                                p.fit_table(textfield, left, top, width, height, optlist);

                                // dest n is placed on the current page at top 1165 minus (cursor +
                                // 305). With the cursor at 150 that is 710.
                                p.add_nameddest("dest" + deviationCount, "top=" + (1165 - (diffPosition + 305)) + " page=" + pdfPage + " type=fixed ");

                                // The per-deviation bookmark uses the same offset and hangs under
                                // this slot's Deviations entry.
                                int pageDeviation = p.create_bookmark("deviation " + deviationCount, "destname=dest" + deviationCount + " destination ={ type =fixed top=" + (1165 - (diffPosition + 305)) + "} parent=" + deviationBookmarks[index3]);
                                // Each deviation block takes 130 points. From 150 the cursor goes
                                // to 280, 410, 540, 670 and 800, and a value over 700 closes the
                                // page, so up to five blocks fit on one page.
                                diffPosition += 130;

                                // On a result's last deviation the cursor returns to 150. The
                                // check below then leaves newPageIndicator false, and the block
                                // after the loop closes the page.
                                int lastDeviation = result_new.Length - 1;
                                if (j == lastDeviation)
                                {
                                    newPageIndicator = true;
                                    diffPosition = 150;
                                }
                                if (diffPosition > 700)
                                {
                                    p.fit_textline(" " + pdfPage.ToString(), 540, 830, "font=" + font + " fontsize=8");
                                    pdfPage++;

                                    p.end_page_ext("");

                                    newPageIndicator = true;
                                    diffPosition = 150;
                                }
                                else
                                {
                                    newPageIndicator = false;

                                }
                            }
                            // When the loop ends, j equals the deviation count, so the open
                            // deviation page gets its footer and is closed, and pdfPage advances.
                            if (j == result_new.Length)
                            {
                                p.fit_textline(" " + pdfPage.ToString(), 540, 830, "font=" + font + " fontsize=8");
                                p.end_page_ext("");
                                pdfPage++;
                                newPageIndicator = true;
                                diffPosition = 150;
                            }


                        }
                        else
                        {
                            // An empty result still adds an entry, so deviationBookmarks stays
                            // aligned with the slots.
                            int deviationpageEmptyblock = p.create_bookmark("No Deviations", " destination ={ type =fixed} parent =" + segmentDeviationBookmarks[index3]);
                            deviationBookmarks.Add(deviationpageEmptyblock);
                        }

                        index3++;
                    }
                }
            }
        }
        catch (PDFlibException e)
        {
            // Only PDFlib exceptions are caught and logged here. Any other exception leaves the
            // method once finally has run.
            errorlogger.logmessage("PDFlib exception occurred:<br>");
            errorlogger.logmessage("{" + "Error : " + e.errnum + " " + e.apiname + " - " + e.errmsg + "}");
        }
        finally
        {
            if (p != null)
            {
                // If a page is still open when the try ends, for example after a return inside a
                // page, it gets a footer and is closed so end_document can finish.
                if (p.get_string((int)p.get_option("scope", ""), "") == "page")
                {
                    p.fit_textline(" " + pdfPage.ToString(), 540, 830, "font = " + font + " fontsize =8");
                    p.end_page_ext("");
                }
                p.end_document("");
            }

        }
        // The finished PDF is taken from PDFlib's in-memory buffer after end_document.
        byte[] resultData = p.buffer;
        if (!isDesktop)
        {
            // A new file version object for the source is loaded so that AddFileToRep can place
            // the report beside it.
            sqlfileversion newObj_fv1 = new sqlfileversion();
            newObj_fv1.db = obj_db;
            newObj_fv1.loggedinuser = obj_user;
            newObj_fv1.load(file1vid);
            AddFileToRep("Image_Proofing_Report.pdf", resultData, out resultOptionList, ref obj_db, ref obj_user,ref newObj_fv1);
            // reportid is written to the artwork_autodiff row for the pair. The isCusPaging
            // argument receives isDesktop, so in this branch only rows stored with isCusPaging
            // False match.
            update_autodiff(file1vid, file2vid, resultOptionList, isDesktop, ref obj_db, ref obj_user);
            newObj_fv1.Dispose();
            obj_db.Dispose();
            p.Dispose();
            return resultOptionList;
        }
        else
        {
            // In desktop mode Image_Proofing_Report.pdf is written into the re-rooted output
            // folder instead of the repository.
            File.WriteAllBytes(Path.Combine(str_outfilePath, "Image_Proofing_Report.pdf"), resultData);
            p.Dispose();
            return null;
        }
    }
    /// <summary>
    /// Sets reportid on the artwork_autodiff rows that match source, target and isCusPaging; the
    /// flag is compared as the text True or False from bool.ToString. Returns Execute's result, and
    /// any non-zero value is logged as a failure.
    /// </summary>
    private static int update_autodiff(string srcfvid, string trgfvid, string reportid, bool isCusPaging, ref karomidb obj_db, ref user obj_user)
    {
        string strStmt = "UPDATE " + obj_db.datadb + "artwork_autodiff " + obj_db.rowlock + " SET reportid='" + sqlSafe(reportid) + "' " +
        "WHERE srcfvid='" + sqlSafe(srcfvid) + "' AND trgfvid='" + sqlSafe(trgfvid) + "' AND isCusPaging='" + isCusPaging.ToString() + "'";

        int success = obj_db.Execute(strStmt);
        if (success != 0)
        {
            errorlogger.logmessage("Error While Update Compare Result To DataBase");
        }
        return success;

    }
    /// <summary>
    /// Appends one row to a PDFlib table: a 100-point label cell, a 20-point colon cell and a
    /// 430-point value cell, each 12 points high. A tbl of -1 starts a new table, and the returned
    /// handle must be passed in for the next row. A textflow that cannot be created throws.
    /// </summary>
    private static int table_row(PDFlib_dotnet.PDFlib p, int tbl, int row, string str1, string val1, int font)
    {
        string tfopts1 = "font=" + font + " fontsize=8 alignment=left ";
        int textfield1 = p.add_textflow(-1, str1, tfopts1);
        if (textfield1 == -1)
            throw new Exception("Error: " + p.errmsg);

        string tfopts = "textflow=" + textfield1 +
            " fittextflow={ fitmethod=auto} colwidth=100 rowheight=12";

        int textfield2 = p.add_textflow(-1, val1, tfopts1);
        if (textfield2 == -1)
            throw new Exception("Error: " + p.errmsg);

        string tfopts2 = "textflow=" + textfield2 +
            " fittextflow={ fitmethod=auto} colwidth=430 rowheight=12";

        int col = 1;
        tbl = p.add_table_cell(tbl, col, row, "", tfopts);
        col++;
        tbl = p.add_table_cell(tbl, col, row, ":",
            "colspan=1 colwidth=20 rowheight=12 fittextline={position={left center} " +
            " font=" + font + " fontsize=8 }");
        col++;
        tbl = p.add_table_cell(tbl, col, row, "", tfopts2);
        return tbl;
    }

    /// <summary>
    /// Returns a new bitmap one fifth the size, drawn with bicubic interpolation; for example, 4960
    /// by 7016 becomes 992 by 1403. The caller owns and disposes it. An image under 5 pixels on a
    /// side gives a zero dimension, which the Bitmap constructor rejects.
    /// </summary>
    private static System.Drawing.Image resizeImage(System.Drawing.Image imgToResize)
    {
        int sourceWidth = imgToResize.Width;
        int sourceHeight = imgToResize.Height;
        int destWidth = (int)(sourceWidth * 0.2);
        int destHeight = (int)(sourceHeight * 0.2);
        Bitmap b = new Bitmap(destWidth, destHeight);
        Graphics g = Graphics.FromImage((System.Drawing.Image)b);
        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
        g.Dispose();
        return (System.Drawing.Image)b;
    }

    /// <summary>
    /// Copies a width-by-height region starting at X,Y from the encoded image into a new bitmap of
    /// that size, then re-encodes it in the source's format. Width and height are rounded, while X
    /// and Y stay fractional. Any failure, including a zero size or null input, is logged and
    /// returns null.
    /// </summary>
    private static byte[] Crop(byte[] Img, float Width_float, float Height_float, float X, float Y)
    {
        byte[] data = null;
        try
        {
            int width = (int)Math.Round(Width_float);
            int height = (int)Math.Round(Height_float);
            using (MemoryStream ms = new MemoryStream(Img))
            {
                using (System.Drawing.Image OriginalImage = System.Drawing.Image.FromStream(ms))
                {
                    using (Bitmap bmp = new Bitmap(width, height))
                    {
                        bmp.SetResolution(OriginalImage.HorizontalResolution, OriginalImage.VerticalResolution);
                        using (Graphics Graphic = Graphics.FromImage(bmp))
                        {
                            Graphic.SmoothingMode = SmoothingMode.AntiAlias;
                            Graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            Graphic.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            Graphic.DrawImage(OriginalImage, new Rectangle(0, 0, width, height), X, Y, width, height, System.Drawing.GraphicsUnit.Pixel);

                            MemoryStream ms1 = new MemoryStream();
                            bmp.Save(ms1, OriginalImage.RawFormat);
                            // GetBuffer returns the stream's whole internal array, which can be
                            // longer than the encoded image it holds.
                            data = ms1.GetBuffer();
                            ms1.Dispose();
                            ms1 = null;
                        }
                    }
                }
            }
        }
        catch (Exception Ex)
        {
            errorlogger.logmessage(Ex.Message);
        }
        return data;
    }

    /// <summary>
    /// Main compare entry point. After the same session, id and folder checks as runICPython, it
    /// looks for an artwork_autodiff row matching the pair, page map and paging flag, and returns
    /// its stored ids, parsed diff JSON and flags. Otherwise it loads the versions and has
    /// parallelICPy rasterise pages, run the Python compare per page pair and record the result. An
    /// exception is logged and returns the response with isSuccess false.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static ICAsyncReturn ICPythonNew(string sessionid, string companyid, string file1vid, string file2vid, string uniqFolderName, int minPageCount, string pageMap, bool isCusPaging, bool isCmpManuval, bool isDesktop, string cmpFileType)
    {
        ICAsyncReturn icAsyncReturn = new ICAsyncReturn();
        string str_system_string = string.Empty;
        string stroutDescription = string.Empty;
        string ls_serverfolder = string.Empty;
        string strexistpath = string.Empty;
        string ls_sourecefile = string.Empty;
        string ls_Versiontype = string.Empty;
        string ls_currentversion = string.Empty;
        string error_file = string.Empty;
        string debbugfile = string.Empty;
        string errorpath = string.Empty;
        string outputPath_temp = string.Empty;
        string str_outfilePath = string.Empty;
        karomidb obj_db = null;
        user obj_user = null;
        sqlfileversion obj_fv1 = null;
        sqlfileversion obj_fv2 = null;
        AccessArea UserAccessArea;
        language objLanguage = null;
        DataSet DSet = new DataSet();
        try
        {
            // Get GarmidObject and UserObject
            if (sessionid != "" && companyid != "")
            {
                getsessionbyid(sessionid, companyid, out obj_db, out obj_user);
            }
            else
            {
                icAsyncReturn.isSuccess = false;
                icAsyncReturn.Msg = "Session id or Company id cannot be null";
                return icAsyncReturn;
            }
            if (obj_db == null)
            {
                icAsyncReturn.isSuccess = false;
                icAsyncReturn.Msg = "Invalid session, karomidb object is null";
                return icAsyncReturn;
            }
            if (obj_user == null)
            {
                icAsyncReturn.isSuccess = false;
                icAsyncReturn.Msg = "Invalid session, loggedinuser object is null";
                return icAsyncReturn;
            }
            string str_nopagePNGFile = HostingEnvironment.MapPath("~/viewerlibrary/assets/images/NoPage.png");
            string str_sessionfolder = obj_db.serverconfig.tempfolderpath() + "\\" + obj_db.serverconfig.getnodevalue("comparetempfoldername") + "\\" + sessionid;
            str_outfilePath = str_sessionfolder + "\\" + uniqFolderName;
            objLanguage = new language("Viewer_lang", obj_db.serverconfig.karomienterprisedirectory() + "pages\\languages\\", obj_db.locale);
            // Check USer Access
            loadAccessAreas(ref obj_user, out UserAccessArea, ref obj_db);

            // Validate Input File
            if (file1vid == null || file1vid == "")
            {
                icAsyncReturn.isSuccess = false;
                icAsyncReturn.Msg = objLanguage.getvalue("VIEWER_FILEID_INVALID");
                return icAsyncReturn;
            }
            if (file2vid == null || file2vid == "")
            {
                icAsyncReturn.isSuccess = false;
                icAsyncReturn.Msg = objLanguage.getvalue("VIEWER_FILEID_INVALID");
                return icAsyncReturn;
            }
            if (!isinsidefolder(str_sessionfolder, str_outfilePath))
            {
                icAsyncReturn.isSuccess = false;
                icAsyncReturn.Msg = "Invalid folder name";
                return icAsyncReturn;
            }

            // Check Already Comapre Results Available
            if (!isDesktop)
            {
                // A hit reads reportid, deviJson, pagecount, isCusPaging, isManuval and pageMap
                // from the row; the flags are matched as text such as True.
                string str_stmt = "select * from " + obj_db.datadb + "artwork_autodiff " + obj_db.nolock + " where srcfvid='" + sqlSafe(file1vid) + "' and trgfvid='" + sqlSafe(file2vid) + "' and pageMap='" + sqlSafe(pageMap) + "' and isCusPaging='" + isCusPaging.ToString() + "'";
                obj_db.GetDataSet(str_stmt, out DSet);
                if (DSet != null && DSet.Tables[0].Rows.Count > 0)
                {
                    ICReturn icReturn = new ICReturn();
                    icReturn.srcFile = file1vid;
                    icReturn.trgFile = file2vid;
                    icReturn.alignSrcFile = DSet.Tables[0].Rows[0]["aSrcfvid"].ToString();
                    icReturn.alignTrgFile = DSet.Tables[0].Rows[0]["aTrgfvid"].ToString();
                    icReturn.deviationFile = DSet.Tables[0].Rows[0]["adevifvid"].ToString();
                    icReturn.reportId = DSet.Tables[0].Rows[0]["reportid"].ToString();
                    // deviJson holds the list that addautodiffentry serialised, so cached results
                    // come back in the same shape as a new run.
                    icReturn.diffJson = JsonConvert.DeserializeObject<List<IMAGECOMPARE>>(DSet.Tables[0].Rows[0]["deviJson"].ToString());
                    int pageCount = 0;
                    // Unparseable counts or flags fall back to 0 and false.
                    int.TryParse(DSet.Tables[0].Rows[0]["pagecount"].ToString(), out pageCount);
                    icReturn.pageCount = pageCount;
                    bool isCusPage = false;
                    bool.TryParse(DSet.Tables[0].Rows[0]["isCusPaging"].ToString(), out isCusPage);
                    icReturn.isCusPaging = isCusPage;
                    bool isManuval = false;
                    bool.TryParse(DSet.Tables[0].Rows[0]["isManuval"].ToString(), out isManuval);
                    icReturn.isManuval = isManuval;
                    icReturn.PageMap = DSet.Tables[0].Rows[0]["pageMap"].ToString();
                    icReturn.isFileSaved = true;
                    icReturn.isSuccess = true;
                    icReturn.Msg = "Success-Pre-process compare Result from DB";
                    icAsyncReturn.ICReturn = icReturn;
                    icAsyncReturn.isSuccess = true;
                    icAsyncReturn.Msg = "Success";
                    return icAsyncReturn;
                }
            }

            // 1. File1 Version
            obj_fv1 = new sqlfileversion();
            obj_fv1.db = obj_db;
            obj_fv1.loggedinuser = obj_user;
            obj_fv1.load(file1vid);

            if (!isDesktop)
            {
                //2.1 File2 Version
                obj_fv2 = new sqlfileversion();
                obj_fv2.db = obj_db;
                obj_fv2.loggedinuser = obj_user;
                obj_fv2.load(file2vid);
            }
            // Write File To Temp
            if (!Directory.Exists(str_outfilePath))
            {
                Directory.CreateDirectory(str_outfilePath);
            }

            // Filled concurrently by invokeICExe, one entry per page pair, in whatever order the
            // parallel calls finish.
            List<IMAGECOMPARE> diffJson = new List<IMAGECOMPARE>();
            // Parallel Process For Source and Target File
            if (!isDesktop)
            {
                icAsyncReturn.ICReturn = parallelICPy(
                                            str_outfilePath, obj_fv1.nativecontent.content, obj_fv2.nativecontent.content,
                                        minPageCount, pageMap, isCusPaging, isCmpManuval, isDesktop, cmpFileType, diffJson,
                                        ref obj_db, ref obj_user, ref obj_fv1, ref obj_fv2);
            }
            else
            {
                // In desktop mode no target version is loaded, and the target bytes are null.
                icAsyncReturn.ICReturn = parallelICPy(
                                            str_outfilePath, obj_fv1.nativecontent.content, null,
                                            minPageCount, pageMap, isCusPaging, isCmpManuval, isDesktop, cmpFileType, diffJson,
                                            ref obj_db, ref obj_user, ref obj_fv1, ref obj_fv2);
            }
            // Success depends only on ICReturn.isSuccess, which parallelICPy sets in desktop mode
            // or after its database insert returns 0.
            if (icAsyncReturn.ICReturn != null && icAsyncReturn.ICReturn.isSuccess == true)
            {
                icAsyncReturn.isSuccess = true;
                icAsyncReturn.Msg = "Compare Done Successfully";
            }
            else
            {
                icAsyncReturn.isSuccess = false;
                icAsyncReturn.Msg = "Error from Parallel Call for Compare";
            }
            return icAsyncReturn;
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex, "Error in Read Pdf From Repository for Imagecompare");
            return icAsyncReturn;
        }
        finally
        {
            // Running closeobjects in finally releases everything on every path, including the
            // cache hit.
            closeobjects(obj_db, obj_user, objLanguage, obj_fv1, obj_fv2);
        }
    }

    /// <summary>
    /// Runs the compare for one pair. It writes source.pdf, plus target.pdf outside desktop mode,
    /// into OPath, rasterises pages with Ghostscript, then calls invokeICExe for each page pair,
    /// with at most three running at once in each stage. Outside desktop mode a row is inserted
    /// into artwork_autodiff. Only a zero insert result, or desktop mode, fills icReturn with
    /// success; otherwise a default ICReturn with isSuccess false is returned.
    /// </summary>
    private static ICReturn parallelICPy(string OPath, byte[] srcByte, byte[] trgByte, int minPageCount, string pageMap, bool isCusPaging, bool isCmpManuval, bool isDesktop, string cmpFileType, List<IMAGECOMPARE> diffJson, ref karomidb obj_db, ref user obj_loggedinuser, ref sqlfileversion obj_fv1, ref sqlfileversion obj_fv2)
    {
        ICReturn icReturn = new ICReturn();
        string srcdeviPdfId = string.Empty;
        string diffDeviPdfId = string.Empty;
        string reportId = string.Empty;
        int opInsertisSuccess = 0;
        // Limits each Parallel.ForEach to three concurrent Ghostscript or Python runs.
        int degreeOfparallelism = 3;
        List<int> srcPage = new List<int>();
        List<int> trgPage = new List<int>();
        List<KeyValuePair<int, int>> cmpPageMap = new List<KeyValuePair<int, int>>();
        try
        {

            // Fixed names, so one output folder holds the PDFs of one pair at a time.
            string srcPdf = OPath + @"\source.pdf";
            string tarPdf = OPath + @"\target.pdf";
            if (!isDesktop)
            {
                File.WriteAllBytes(srcPdf, obj_fv1.nativecontent.content);
                File.WriteAllBytes(tarPdf, obj_fv2.nativecontent.content);
            }
            else
            {
                File.WriteAllBytes(srcPdf, obj_fv1.nativecontent.content);
            }

            // Without custom paging, every page of both PDFs is rendered in two parallel
            // Ghostscript runs, producing source_1.png, target_1.png and so on.
            if (!isCusPaging)
            {
                var fileWithType = new List<KeyValuePair<string, string>>(){
                    new KeyValuePair<string, string>("source_", srcPdf),
                    new KeyValuePair<string, string>("target_", tarPdf),
                                            };
                Parallel.ForEach(fileWithType, new ParallelOptions { MaxDegreeOfParallelism = degreeOfparallelism }, item =>
                {
                    gsPDFToPNG(item.Value, item.Key, 0, OPath, isCusPaging);
                });

                // Page i is compared with page i for i from 1 to minPageCount. That count comes
                // from the caller, and pages past it are rendered but not compared.
                for (int i = 1; i <= minPageCount; i++)
                {
                    cmpPageMap.Add(new KeyValuePair<int, int>(i, i));
                }

            }
            else
            {
                // With custom paging, map text such as 1:2,3:3 yields the pairs (1,2) and (3,3).
                // Pairs with a page of 0 or less are dropped, and a non-numeric page throws.
                List<KeyValuePair<int, string>> cmpFiles = new List<KeyValuePair<int, string>>();
                foreach (var page in pageMap.Split(',').ToArray())
                {
                    int srcPageNum = Convert.ToInt32(page.Split(':')[0]);
                    int trgPageNum = Convert.ToInt32(page.Split(':')[1]);
                    if (srcPageNum > 0 && trgPageNum > 0)
                    {
                        cmpPageMap.Add(new KeyValuePair<int, int>(srcPageNum, trgPageNum));
                        srcPage.Add(srcPageNum);
                        trgPage.Add(trgPageNum);
                    }
                }

                // Each page is rendered once, even when several pairs use it.
                srcPage = srcPage.Distinct().ToList();
                trgPage = trgPage.Distinct().ToList();

                foreach (var i in srcPage)
                {
                    var item1 = new KeyValuePair<int, string>(i, "source_");
                    cmpFiles.Add(item1);
                }
                foreach (var i in trgPage)
                {
                    var item1 = new KeyValuePair<int, string>(i, "target_");
                    cmpFiles.Add(item1);
                }

                // Each page gets its own Ghostscript run, which renders just that page to
                // source_N.png or target_N.png, the names invokeICExe reads.
                Parallel.ForEach(cmpFiles, new ParallelOptions { MaxDegreeOfParallelism = degreeOfparallelism }, item =>
                {
                    if (item.Value == "source_")
                    {
                        // Source PDF to PNG
                        gsPDFToPNG(srcPdf, item.Value, item.Key, OPath, isCusPaging);
                    }
                    else
                    {
                        // Target PDF to PNG 
                        gsPDFToPNG(tarPdf, item.Value, item.Key, OPath, isCusPaging);
                    }
                });


            }

            // invokeICExe's boolean result is not consulted. Each pair's outcome shows only in the
            // entry it adds to diffJson.
            Parallel.ForEach(cmpPageMap, new ParallelOptions { MaxDegreeOfParallelism = degreeOfparallelism }, item =>
            {
                // Invoke Python Exe
                invokeICExe(item.Key, item.Value, OPath, cmpFileType, diffJson);
            });
            if (!isDesktop)
            {
                opInsertisSuccess = addautodiffentry(obj_fv1.id, obj_fv2.id,
                        diffDeviPdfId, 
                        srcdeviPdfId, reportId, isCusPaging, isCmpManuval, cmpPageMap.Count, pageMap, diffJson, ref obj_db, ref obj_loggedinuser);
            }
            else
            {
                opInsertisSuccess = 0;
            }

            // Return Type
            if (opInsertisSuccess == 0)
            {
                // Desktop results point at finalSrc.pdf and finalTrg.pdf in OPath instead of
                // version ids.
                icReturn.srcFile = !isDesktop ? obj_fv1.id : Path.Combine(OPath, "finalSrc.pdf");
                icReturn.trgFile = !isDesktop ? obj_fv2.id : Path.Combine(OPath, "finalTrg.pdf");
                icReturn.alignSrcFile = srcdeviPdfId;
                icReturn.alignTrgFile = null;
                icReturn.deviationFile = diffDeviPdfId;
                icReturn.diffJson = diffJson;
                icReturn.isCusPaging = isCusPaging;
                icReturn.isManuval = isCmpManuval;
                icReturn.isDesktop = isDesktop;
                icReturn.opPath = OPath;
                icReturn.Msg = "Compare Success";
                icReturn.isSuccess = true;
                icReturn.isFileSaved = (!isDesktop) ? true : false;
                icReturn.reportId = "";
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged, and the ICReturn as built so far, with isSuccess false, is
            // returned.
            errorlogger.logmessage("Error in parallel process==>>>" + ex.Message);
        }
        return icReturn;
    }

    /// <summary>
    /// Opens the PDF through PDFlib's PDI and returns the pCOS length:pages value as an integer. A
    /// failed open is logged before the count is requested.
    /// </summary>
    public static int getPageCount(string pdf)
    {
        PDFlib_dotnet.PDFlib p = new PDFlib_dotnet.PDFlib();
        p.option = "license=YOUR_PDFLIB_LICENSE_KEY";
        int doc = p.open_pdi_document(pdf, "");
        if (doc == -1)
        {
            errorlogger.logmessage(p.errmsg + "<br>");
        }
        return (int)p.pcos_get_number(doc, "length:pages");
    }

    /// <summary>
    /// Runs compareImage.py with the configured Python path for one source page and one target
    /// page, by writing a command line to the command shell's standard input. It passes
    /// source_s.png and target_t.png from outPath, plus the output names comparexml_s-t.xml,
    /// deviation_s-t.png, aSrc_s.png and aTrg_t.png. The XML is then read from outPath into an
    /// IMAGECOMPARE and added to the shared list.
    /// </summary>
    private static bool invokeICExe(int srcPNum, int trgPNum, string outPath, string cmpFileType, List<IMAGECOMPARE> diffJson)
    {
        string app = string.Empty;
        string appPath = string.Empty;
        string cmd = string.Empty;
        string getWorkingdir = string.Empty;
        string srcFile = string.Empty;
        string trgFile = string.Empty;
        string outputxmlfile = string.Empty;
        string deviImageName = string.Empty;
        string aSrcImgName = string.Empty;
        string aTrgImgName = string.Empty;

        Process p = null;
        ProcessStartInfo si = null;
        StreamWriter sw = null;
        ICPythonExeResponse cmdResult = new ICPythonExeResponse();
        // The script is always called with --debug 1.
        int debugval = 1;
        try
        {
            cmd = new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany()).getnodevalue("pythonpath");
            getWorkingdir = glbfunctions.karomienterprisedirectory() + @"viewerlibrary\pages\ICPython\src\compareImage.py";
            srcFile = outPath + "\\source_" + srcPNum + ".png";
            trgFile = outPath + "\\target_" + trgPNum + ".png";
            outputxmlfile = "comparexml_" + srcPNum + "-" + trgPNum + ".xml";
            deviImageName = "deviation_" + srcPNum + "-" + trgPNum + ".png";
            aSrcImgName = "aSrc_" + srcPNum + ".png";
            aTrgImgName = "aTrg_" + trgPNum + ".png";
            // For example, pages 2 and 3 give --src out\source_2.png --tar out\target_3.png --xml
            // comparexml_2-3.xml --dev deviation_2-3.png. The paths and the compare type from the
            // caller pass through cmdSafe, and backslashes across the whole line become the
            // platform separator.
            app = string.Format("\"{0}\" \"{1}\" --src \"{2}\" --tar \"{3}\" --out \"{4}\" --xml \"{5}\" --dev \"{6}\" --asource \"{7}\" --atarget \"{8}\" --cmptype \"{9}\" --debug \"{10}\"", cmd, getWorkingdir, cmdSafe(srcFile), cmdSafe(trgFile), cmdSafe(outPath), outputxmlfile, deviImageName, aSrcImgName, aTrgImgName, cmdSafe(cmpFileType), debugval).Replace('\\', Path.DirectorySeparatorChar);
            si = new ProcessStartInfo(new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany()).getnodevalue("commandshell"));
            si.UseShellExecute = false;
            si.RedirectStandardInput = true;
            si.RedirectStandardError = true;
            si.RedirectStandardOutput = true;
            si.CreateNoWindow = true;
            si.ErrorDialog = false;
            si.WindowStyle = ProcessWindowStyle.Hidden;
            si.WorkingDirectory = appPath;


            p = System.Diagnostics.Process.Start(si);

            sw = p.StandardInput;
            sw.WriteLine(app);

            sw.Flush();
            sw.Close();
            sw.Dispose();
            sw = null;

            // Standard output is drained asynchronously and standard error is read to the end
            // before WaitForExit, so neither redirected pipe can fill up while this thread waits.
            p.BeginOutputReadLine();
            p.StandardError.ReadToEnd();
            p.WaitForExit();

            if (p.HasExited == false)
            {
                p.Kill();
            }

            // A missing or unreadable XML file gives null, which is still added to diffJson.
            IMAGECOMPARE compareResult = getICPythonXmlToJson(Path.Combine(outPath, outputxmlfile));
            // List<T> is not thread-safe, so Add is serialised by locking the list itself. Any
            // other code that locks diffJson shares this lock.
            lock (diffJson)
            {
                diffJson.Add(compareResult);
            }
            return true;

        }
        catch (Exception ex)
        {
            // Failures go to the page's own msglog.log through log.message, not to errorlogger.
            log.message("Error While Excecute Python Compare Command" + ex.Message);
            return false;
        }
        finally
        {
            if (p != null)
            {
                p.Close();
                p.Dispose();
            }

            p = null;
            if (si != null)
            {
                si = null;
            }
            if (sw != null)
            {

                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
            sw = null;
        }
    }
    /// <summary>
    /// Writes one file version's native content into the session compare folder under fileName and
    /// returns its page count from getPdfPageCount. Any rejected input or error returns 0. The file
    /// is left in place, and an existing file with that name is overwritten.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static int writePDFToTempandCountPages(string sessionid, string companyid, string filevid, string uniqFolderName, string fileName)
    {
        karomidb obj_db = null;
        user obj_user = null;
        sqlfileversion obj_fv1 = null;
        try
        {
            // Get GarmidObject and UserObject
            if (sessionid != "" && companyid != "")
            {
                getsessionbyid(sessionid, companyid, out obj_db, out obj_user);
            }
            else
            {
                errorlogger.logmessage("Session id or Company id cannot be null");
                return 0;
            }
            if (obj_db == null)
            {
                errorlogger.logmessage("Invalid session, karomidb object is null");
                return 0;
            }
            if (obj_user == null)
            {
                errorlogger.logmessage("Invalid session, loggedinuser object is null");
                return 0;
            }
            string str_sessionfolder = obj_db.serverconfig.tempfolderpath() + "\\" + obj_db.serverconfig.getnodevalue("comparetempfoldername") + "\\" + sessionid;
            string str_outfilePath = str_sessionfolder + "\\" + uniqFolderName;
            // Validate Input File
            if (filevid == null || filevid == "")
            {
                errorlogger.logmessage("Invalid File Version Id");
                return 0;
            }
            // fileName must resolve inside the output folder, so a name like ..\x.pdf is refused.
            // An absolute name outside the folder is refused too, because Path.Combine returns it
            // unchanged.
            if (!isinsidefolder(str_sessionfolder, str_outfilePath) || !isinsidefolder(str_outfilePath, Path.Combine(str_outfilePath, fileName)))
            {
                errorlogger.logmessage("Invalid folder or file name");
                return 0;
            }
            if (!Directory.Exists(str_outfilePath))
            {
                Directory.CreateDirectory(str_outfilePath);
            }
            // File1 Version
            obj_fv1 = new sqlfileversion();
            obj_fv1.db = obj_db;
            obj_fv1.loggedinuser = obj_user;
            obj_fv1.load(filevid);
            string fileFullName = Path.Combine(str_outfilePath, fileName);
            File.WriteAllBytes(fileFullName, obj_fv1.nativecontent.content);
            if (File.Exists(fileFullName))
            {
                // getPdfPageCount checks the path against the compare folder again before
                // counting.
                return getPdfPageCount(fileFullName);
            }
            return 0;
        }
        catch (Exception ex)
        {
            errorlogger.logmessage("Error While get pdf page count " + ex.Message);
            return 0;
        }
    }
    /// <summary>
    /// Counts pages by having Magick.NET read the whole file at 72 dpi and counting the resulting
    /// images. Errors, including a path outside the compare folder, are logged and return 0.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static int getPageCountByIM(string filePath)
    {
        int pageCount = 0;
        byte[] filecontent = null;
        try
        {
            config obj_config = new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany());
            // Only paths inside the configured temp folder's comparetempfoldername subfolder are
            // read, and the check runs before any file access.
            if (!isinsidefolder(obj_config.tempfolderpath() + "\\" + obj_config.getnodevalue("comparetempfoldername"), filePath))
            {
                throw new Exception("FILE NOT IN THE COMPARE FOLDER");
            }
            filecontent = File.ReadAllBytes(filePath);
            if (filecontent == null)
            {
                throw new Exception("NO BYTE CONTENT");
            }
            MagickReadSettings settings = new MagickReadSettings();
            MagickImageCollection srcColl = new MagickImageCollection();
            // to Set Density
            settings.Density = new Density(72, 72);
            srcColl.Read(filecontent, settings);
            pageCount = srcColl.Count;


        }
        catch (Exception ex)
        {
            errorlogger.logmessage("Error While get Count from Content" + ex.Message);
            return pageCount;

        }
        return pageCount;
    }

    /// <summary>
    /// Counts pages without a PDF library: pdfVid is a file path, read as text. The regex counts
    /// /Type /Page entries followed by any character other than s, so /Type /Pages tree nodes are
    /// skipped. No match returns 1, and a path outside the compare folder or a read error is logged
    /// and returns 0.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static int getPdfPageCount(string pdfVid)
    {
        int pagecount = 0;
        try
        {
            config obj_config = new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany());
            if (!isinsidefolder(obj_config.tempfolderpath() + "\\" + obj_config.getnodevalue("comparetempfoldername"), pdfVid))
            {
                throw new Exception("FILE NOT IN THE COMPARE FOLDER");
            }
            string str_pdf = new StreamReader(new FileStream(pdfVid, FileMode.Open, FileAccess.Read)).ReadToEnd();
            Regex re = new Regex(@"/Type\s*/Page[^s]");
            MatchCollection mc = re.Matches(str_pdf);
            // For example, a file with three "/Type /Page /Parent" entries and one "/Type /Pages"
            // entry counts 3.
            pagecount = (mc.Count == 0 ? 1 : mc.Count);
        }
        catch (Exception ex)
        {
            errorlogger.logmessage("Error While get Pdf Page count ==>>" + ex.Message);
        }
        return pagecount;
    }

    /// <summary>
    /// Renders a PDF to 600 dpi 24-bit PNGs with the configured Ghostscript binary, sent as one
    /// command line to the command shell. With isCusPaging only the given page is rendered, to
    /// fType plus the page number plus .png. Otherwise every page goes to fType%d.png, which
    /// Ghostscript numbers from 1. Returns true once the shell exits and false only when a step
    /// throws.
    /// </summary>
    private static bool gsPDFToPNG(string inputPdf, string fType, int page, string outPath, bool isCusPaging)
    {
        string app = string.Empty;
        string appPath = string.Empty;
        string cmd = string.Empty;

        Process p = null;
        ProcessStartInfo si = null;
        StreamWriter sw = null;
        try
        {

            if (isCusPaging)
            {
                cmd = "\"" + new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany()).getnodevalue("ghostscriptpath") + @""" -dSAFER -dBATCH -dNOPAUSE -dFirstPage=" + page + " -dLastPage=" + page + " -sDEVICE=png16m -r600 -sOutputFile=";
                outPath = Path.Combine(outPath, (fType + page + ".png"));
            }
            else
            {
                cmd = "\"" + new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany()).getnodevalue("ghostscriptpath") + @""" -dSAFER -dBATCH -dNOPAUSE -sDEVICE=png16m -r600 -sOutputFile=";
                outPath = Path.Combine(outPath, (fType + @"%d.png"));
            }
            // For example, fType source_ with page 4 gives -dFirstPage=4 -dLastPage=4, the output
            // path out\source_4.png and then the input path, both passed through cmdSafe.
            app = string.Format("{0}\"{1}\" \"{2}\"", cmd, cmdSafe(outPath), cmdSafe(inputPdf)).Replace('\\', Path.DirectorySeparatorChar);
            si = new ProcessStartInfo(new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany()).getnodevalue("commandshell"));
            si.UseShellExecute = false;
            si.RedirectStandardInput = true;
            si.RedirectStandardError = true;
            si.RedirectStandardOutput = true;
            si.CreateNoWindow = true;
            si.ErrorDialog = false;
            si.WindowStyle = ProcessWindowStyle.Hidden;
            si.WorkingDirectory = appPath;


            p = System.Diagnostics.Process.Start(si);

            sw = p.StandardInput;
            sw.WriteLine(app);

            sw.Flush();
            sw.Close();
            sw.Dispose();
            sw = null;

            p.WaitForExit();
            p.StandardError.ReadToEnd();

            if (p.HasExited == false)
            {
                p.Kill();
            }

            return true;

        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex, "Error While Convert PNG to PDF");
            return false;
        }
        finally
        {
            if (p != null)
            {
                p.Close();

                p.Dispose();
            }

            p = null;
            if (si != null)
            {
                si = null;
            }
            if (sw != null)
            {

                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
            sw = null;
        }

    }

    /// <summary>
    /// Assembles one PDF from per-pair PNGs, with one page per pair sized to the image scaled by
    /// 0.24. For a pair (s,t) it uses ftype plus s-t.png. If that file is missing, it uses
    /// aSrc_s.png when ftype is Srcdeviation_, and aTrg_t.png otherwise. Returns the bytes outside
    /// desktop mode; in desktop mode it writes opFileName into str_outfile and returns null. Any
    /// exception returns null.
    /// </summary>
    public static byte[] pdfLib_PngToPdf(List<KeyValuePair<int, int>> cmpPageMap, string ftype, string opFileName, string str_outfile, bool isDesktop, bool isCusPage)
    {
        PDFlib_dotnet.PDFlib p = null;
        byte[] bytepng = null;
        try
        {
            p = new PDFlib_dotnet.PDFlib();
            p.option = ("license=YOUR_PDFLIB_LICENSE_KEY");

            string tmp = "linearize";
            // To Create a PDF file
            if (p.begin_document(/*fileName*/"", tmp) == -1)
            {
                errorlogger.logmessage("Error while save to pdf using PDFLib" + p.errmsg);
            }

            foreach (KeyValuePair<int, int> pagemap in cmpPageMap)
            {
                string pngFilePath = Path.Combine(str_outfile, ftype + pagemap.Key + "-" + pagemap.Value + ".png");
                if (!File.Exists(pngFilePath))
                {
                    if (ftype == "Srcdeviation_")
                    {
                        pngFilePath = Path.Combine(str_outfile, @"aSrc_" + pagemap.Key + ".png");
                    }
                    else
                    {
                        pngFilePath = Path.Combine(str_outfile, @"aTrg_" + pagemap.Value + ".png");
                    }
                }
                bytepng = File.ReadAllBytes(pngFilePath);

                p.create_pvf("/pvf/image", bytepng, "");
                int image = p.load_image("auto", "/pvf/image", "");

                // An image PDFlib cannot load is logged, and no page is added for that pair.
                if (image == -1)
                {
                    errorlogger.logmessage("<br/> Error in pdfLib >> Load the image from the PVF: " + p.errmsg);
                }
                else
                {
                    System.Drawing.Image catalogPage = System.Drawing.Image.FromStream(new MemoryStream(bytepng));
                    // For example, a 4960 by 7016 pixel PNG becomes a 1190 by 1683 point page.
                    int catalogImageWidth = (int)(catalogPage.Width * 0.24f);
                    int catalogImageHeight = (int)(catalogPage.Height * 0.24f);
                    p.begin_page_ext(catalogImageWidth, catalogImageHeight, "");
                    p.fit_image(image, 0, 0, "position={left top} boxsize ={" + catalogImageWidth + " " + catalogImageHeight + "} fitmethod = auto scale = 1 showborder = false");
                    // Close page
                    p.end_page_ext("");
                    //delete the page template
                    p.delete_pvf("/pvf/image");
                }

            }
            p.end_document("");
            byte[] buffer = p.buffer;
            if (!isDesktop)
            {
                return buffer;
            }
            else
            {
                File.WriteAllBytes(Path.Combine(str_outfile, opFileName), buffer);
                return null;
            }
        }
        catch (PDFlib_dotnet.PDFlibException pdfLibEx)
        {
            errorlogger.logmessage("PDFlib exception occurred:");
            errorlogger.logmessage("[" + pdfLibEx.errnum + "] " + pdfLibEx.apiname + ": " + pdfLibEx.errmsg + "\n");
            return null;
        }
        catch (Exception ex)
        {
            errorlogger.logmessage("Unable to Compare \n" + ex.Message);
            return null;
        }
        finally
        {
            if (p != null)
            {
                p.Dispose();
            }
            p = null;
        }
    }

    /// <summary>
    /// Stores bytes as a new file named filename in an _autocompare folder beside the given file
    /// version, copying that version's content type id, metadata XML and box id. The new file's
    /// current version id comes back through storedFileVID. Returns the last status from getfolder
    /// or updatecontent. When the version does not exist or the bytes are null, nothing is stored
    /// and the method returns 0 with an empty id.
    /// </summary>
    public static int AddFileToRep(string filename, byte[] fileByteContent, out string storedFileVID, ref karomidb obj_db, ref user obj_user, ref sqlfileversion obj_fileversion)
    {
        language objLanguage = null;
        sqlfolder obj_folder = null;
        sqlfile obj_file = null;
        int success = 0;
        string strStmt = string.Empty;
        string parFolderId = string.Empty;
        string fileTitle = string.Empty;
        string metaDataXml = string.Empty;
        string parFolderVpath = string.Empty;
        string fileTypeID = string.Empty;
        string boxID = string.Empty;
        storedFileVID = string.Empty;
        string ComparedFilesFolder = "_autocompare";
        try
        {
            if (obj_fileversion.ifexists)
            {
                // Get Inputs For File 
                parFolderVpath = obj_fileversion.foldervpath;
                if (fileByteContent != null)
                {
                    metaDataXml = obj_fileversion.metadataxml;
                    fileTitle = string.Empty;
                    fileTypeID = obj_fileversion.contenttypeid;
                    int fileVersionType = 2;  // -- Acceptable value 1= Native content;2= Markup content ;3= Redaction;
                    boxID = obj_fileversion.boxid;
                    // getfolder finds or creates the _autocompare folder under the version's
                    // folder path.
                    success = ICPython.getfolder(ref obj_db, ref obj_user, parFolderVpath, boxID, ComparedFilesFolder, out obj_folder, ref obj_fileversion);
                    obj_file = new sqlfile();
                    obj_file.db = obj_db;
                    obj_file.loggedinuser = obj_user;
                    if (obj_folder != null)
                    {
                        if (obj_folder.ifexists)
                        {
                            // addfile creates the file record and fills obj_file; the content is
                            // uploaded separately by updatecontent.
                            obj_folder.addfile(filename/*file name*/, "" /*description*/, fileTypeID /*file type like .doc*/, metaDataXml /*Meta data*/, fileVersionType /*1= Native content;2= Markup content ;3= Redaction ;*/, ref obj_file);
                            if (obj_file.ifexists)
                            {
                                string contentType = glbfunctions.getcontenttype(glbfunctions.getFileExtension(filename));
                                // The id is captured before the upload, so a failed updatecontent
                                // still returns the new version id.
                                storedFileVID = obj_file.currentversion.id;
                                success = obj_file.updatecontent(fileByteContent, fileByteContent.Length, contentType);
                                if (success == -1)
                                {
                                    errorlogger.logmessage("Error While Update File Content");
                                }
                            }
                        }

                    }
                    else
                    {
                        Log.Debug(objLanguage.getvalue("VIEWER_PDFFILE_NOTCREATED"));
                        success = -1;
                    }
                    obj_file.Dispose();
                    obj_file = null;
                }
                fileByteContent = null;
            }
        }
        catch (Exception ex)
        {
            errorlogger.logmessage("Error in getcomparedifference. Exception Message:  " + ex.Message);
        }
        finally
        {
            if (obj_folder != null)
            {
                obj_folder.Dispose();
            }

            obj_folder = null;
            if (objLanguage != null)
            {
                objLanguage.Dispose();
            }

            objLanguage = null;
            if (obj_file != null)
            {
                obj_file.Dispose();
            }

            obj_file = null;
        }


        return success;
    }

    /// <summary>
    /// Inserts one artwork_autodiff row unless one already exists for the same source, target and
    /// paging flag. The existence check ignores pageMap, so a later run of the pair with a
    /// different map adds no row. Values are positional, so their order must match the table's
    /// columns. Returns Execute's result, GetSingleValue's result when a row exists, or -1 on an
    /// exception.
    /// </summary>
    public static int addautodiffentry(string srcfvid, string trgfvid, string diffdeviFvid, string srcdeviFvid, string reportid, bool isCusPaging, bool isManuval, int pageCount, string pageMap, List<IMAGECOMPARE> diffJson, ref karomidb obj_db, ref user obj_user)
    {
        int result = -1;
        string strStmt = string.Empty;
        string strCount = string.Empty;
        string select_stmt = string.Empty;
        int count_check = 0;
        string usernull = null;

        try
        {
            select_stmt = "select count(*) from " + obj_db.datadb + "artwork_autodiff " + obj_db.nolock + " where srcfvid='" + sqlSafe(srcfvid) + "' and trgfvid='" + sqlSafe(trgfvid) + "'" +
                            "and isCusPaging='" + isCusPaging.ToString() + "'";
            result = obj_db.GetSingleValue(select_stmt, 0, ref strCount);
            Int32.TryParse(strCount, out count_check);

            if (count_check == 0)
            {
                // The row holds the ids, the serialised diff JSON as an N-prefixed literal, the
                // page count, the page map, and the paging and manual flags as True or False text.
                // It also holds the server time and the user id. The fifth column receives a null
                // string, which concatenates as empty.
                strStmt = "insert into " + obj_db.datadb + "artwork_autodiff " + obj_db.rowlock + " values('" + sqlSafe(srcfvid) + "','" + sqlSafe(trgfvid) + "',"
                    + "'" + sqlSafe(diffdeviFvid) + "','" + sqlSafe(srcdeviFvid) + "','" + usernull + "','" + sqlSafe(reportid) + "'," +
                    "N'" + sqlSafe(JsonConvert.SerializeObject(diffJson)) + "','" + pageCount + "','" + sqlSafe(pageMap) + "','" + isCusPaging.ToString() + "'," +
                    "'" + isManuval.ToString() + "',getdate(),'" + obj_user.user_kid.Replace("'", "''") + "')";
                result = obj_db.Execute(strStmt);

                if (result != 0)
                {
                    errorlogger.logmessage("Error While Insert Compare Result To DataBase");
                }
            }

        }
        catch (Exception ex)
        {
            Log.Debug("Diff data == Error in adddiffdataentry. Exception Message:   : " + ex.ToString());
        }

        return result;
    }
    /// <summary>
    /// Looks up the folder str_foldervpath/foldername in the given box. If the lookup succeeds but
    /// the folder does not exist, it loads the version's parent folder by id and creates foldername
    /// as a child. Returns 0 with obj_folder set on success and a non-zero status otherwise. A
    /// newly created folder is handed to the caller, and its local reference is cleared so finally
    /// does not dispose it.
    /// </summary>
    private static int getfolder(ref karomidb obj_db, ref user obj_user, string str_foldervpath, string str_boxid, string foldername, out sqlfolder obj_folder, ref sqlfileversion obj_fileversion)
    {
        obj_folder = null;
        int result = -1;
        string parFolderVpath = "";
        string folderName = "";
        string parentFolderID = "";

        sqlfolder obj_newfolder = null;
        sqlfolder obj_parfolder = null;
        language objlanguage = null;
        try
        {

            folderName = foldername;
            // For example, a folder path /Box/A with _autocompare gives /Box/A/_autocompare.
            parFolderVpath = str_foldervpath + "/" + foldername ?? "";

            parentFolderID = obj_fileversion.folderid;

            obj_parfolder = new sqlfolder();
            obj_parfolder.db = obj_db;
            obj_parfolder.loggedinuser = obj_user;
            result = obj_parfolder.loadfolderbyvpath(str_boxid, parFolderVpath);
            objlanguage = new language("Viewer_lang", obj_db.serverconfig.karomienterprisedirectory() + "pages\\languages\\", obj_db.locale);
            if (result == 0)
            {
                if (obj_parfolder.ifexists)
                {
                    obj_folder = obj_parfolder;
                    result = 0;
                }
                else
                {
                    result = obj_parfolder.loadfolder(parentFolderID);
                    if (result == 0)
                    {
                        result = obj_parfolder.addchildfolder(folderName, "", ref obj_newfolder);
                        if (result != 0)
                        {
                            Log.Debug(objlanguage.getvalue("VIEWER_FOLDER_NOTEXISTS"));
                        }
                        obj_folder = obj_newfolder;
                        obj_newfolder = null;
                    }
                    else
                    {
                        Log.Debug(objlanguage.getvalue("VIEWER_FOLDER_NOTEXISTS"));
                    }
                }
            }
            else
            {
                Log.Debug(objlanguage.getvalue("VIEWER_FOLDER_NOTEXISTS"));
            }
        }
        catch (Exception ex)
        {
            Log.Debug("Difference Compare == Error in getfolder. Exception Message:   : " + ex.ToString());
            result = -1;
        }
        finally
        {
            if (obj_newfolder != null)
            {
                obj_newfolder.Dispose();
            }
            obj_newfolder = null;
            if (objlanguage != null)
            {
                objlanguage.Dispose();
            }
            objlanguage = null;

        }

        return result;
    }
    /// <summary>
    /// Result of one rasterisation step. invokeICPython fills isSuccess, msg, OPPath and
    /// RemainPageItration.
    /// </summary>
    public class ICPythonExeResponse
    {
        public bool isSuccess;
        public string msg;
        public int errCode;
        public string OPPath;
        public string xmlPath;
        public string cmd;
        public int RemainPageItration;
        public int density;
        public IMAGECOMPARE diffJson;
    }
    /// <summary>
    /// Envelope that runICPython returns, with the step result of type T in data.
    /// </summary>
    public class ICPythonResponse<T>
    {
        public string compareID;
        public string diffFileVersionID;
        public string diffJson;
        public string Msg;
        public string file1versionid;
        public string file2versionid;
        public string folderName;
        public string inputPath;
        public bool isFilessaved;
        public bool isSuccess;
        public string outputFilePath;
        public string outputPath;
        public int PageNum;
        public T data;
    }

    /// <summary>
    /// File logger writing under the site's logs folder. message appends to msglog.log, error
    /// appends to a per-day file, and logexist appends to the imagecomparelog path configured under
    /// the enterprise directory.
    /// </summary>
    public class log
    {
        public static void message(string str_message)
        {
            string filepath = string.Empty;
            string logdate = string.Empty;

            try
            {
                filepath = System.IO.Path.Combine(new string[] { HostingEnvironment.MapPath("~/logs/msglog.log")});

                // Both branches write the same block; the branch only chooses between appending
                // with StreamWriter and creating the file with CreateText.
                if (File.Exists(filepath))
                {
                    System.IO.StreamWriter file = new System.IO.StreamWriter(filepath, true);
                    file.WriteLine("Date and Time\t\t==" + DateTime.Now.ToLongDateString() + "  " + DateTime.Now.ToLongTimeString());
                    file.WriteLine(str_message);
                    file.WriteLine();
                    file.WriteLine("----------------------------------------------------------------");
                    file.Close();
                }
                else
                {
                    System.IO.StreamWriter file = System.IO.File.CreateText(filepath);
                    file.WriteLine("Date and Time\t\t==" + DateTime.Now.ToLongDateString() + "  " + DateTime.Now.ToLongTimeString());
                    file.WriteLine(str_message);
                    file.WriteLine();
                    file.WriteLine("----------------------------------------------------------------");
                    file.Close();
                }
            }
            catch (Exception ee)
            {
                errorlogger.logerror(ee, "");
            }
        }
        public static void error(Exception obj_exception, string str_message)
        {
            try
            {
                // A thread abort returns without writing anything.
                if (obj_exception is System.Threading.ThreadAbortException)
                {
                    return;
                }
            }
            catch
            {
            }
            try
            {
                // Day files are named month-day-year without zero padding; for example, month 3
                // and day 7 give 3-7-year.log.
                string NowDate = DateTime.Now.Month + "-" + DateTime.Now.Day + "-" + DateTime.Now.Year;
                string filepath = System.IO.Path.Combine(new string[] { HostingEnvironment.MapPath("~/logs"), NowDate + ".log" });
                if (File.Exists(filepath))
                {
                    System.IO.StreamWriter file = new System.IO.StreamWriter(filepath, true);
                    file.WriteLine("Date and Time\t\t==" + DateTime.Now.ToLongDateString() + "  " + DateTime.Now.ToLongTimeString());
                    file.WriteLine("Error Message\t\t==" + obj_exception.Message);
                    file.WriteLine("Stack Trace\t\t==" + obj_exception.StackTrace);
                    file.WriteLine("Error Source\t\t==" + obj_exception.Source);
                    file.WriteLine("Target Site\t\t==" + obj_exception.TargetSite);
                    file.WriteLine("Help Link\t\t\t==" + obj_exception.HelpLink);
                    // str_message is written under the label SQL Statement, whatever its contents.
                    file.WriteLine("SQL Statement\t\t\t==" + str_message);
                    file.WriteLine("Inner Exceptionkaromi\t==" + obj_exception.InnerException);
                    file.WriteLine();
                    file.WriteLine("----------------------------------------------------------------");
                    file.Close();
                }
                else
                {
                    System.IO.StreamWriter file = System.IO.File.CreateText(filepath);
                    file.WriteLine("Date and Time\t\t==" + DateTime.Now.ToLongDateString() + "  " + DateTime.Now.ToLongTimeString());
                    file.WriteLine("Error Message\t\t==" + obj_exception.Message);
                    file.WriteLine("Stack Trace\t\t==" + obj_exception.StackTrace);
                    file.WriteLine("Error Source\t\t==" + obj_exception.Source);
                    file.WriteLine("Target Site\t\t==" + obj_exception.TargetSite);
                    file.WriteLine("Help Link\t\t\t==" + obj_exception.HelpLink);
                    file.WriteLine("SQL Statement\t\t\t==" + str_message);
                    file.WriteLine("Inner Exceptionkaromi\t==" + obj_exception.InnerException);
                    file.WriteLine();
                    file.WriteLine("----------------------------------------------------------------");
                    file.Close();
                }
            }
            catch (Exception ee)
            {
                // A failure here falls back to message, so errors about logging land in
                // msglog.log.
                message("error in log error===>>>" + ee);
            }
        }

        public static void logexist(string str_message)
        {
            try
            {
                // Any error here is swallowed without further logging.
                System.IO.StreamWriter file = new System.IO.StreamWriter(glbfunctions.karomienterprisedirectory() + new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany()).getnodevalue("imagecomparelog"), true);
                file.WriteLine(str_message);
                file.WriteLine();
                file.WriteLine("----------------------------------------------------------------");
                file.Close();
            }
            catch (Exception ee)
            {
            }
        }
    }
    /// <summary>
    /// Shape of one page-pair result, read from the script's XML by XmlSerializer and exchanged as
    /// JSON with the client and the deviJson column. Element names follow the public property and
    /// field names; DIFFS wraps DIFF elements, and version is an attribute. The header entry of a
    /// report list uses SourceFileName, TargetFileName, UserName and PageMaping. Result entries use
    /// SourceFile, TargetFile, the segments and DIFFS.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class IMAGECOMPARE
    {
        private string sourceFileName;

        private string targetFileName;
        private string userName;
        private string pageMaping;

        private string sourceFileField;

        private string targetFileField;

        private string timestampField;

        private string sourceSegmentField;

        private string targetSegmentField;

        private IMAGECOMPARETransformation transformationField;

        private IMAGECOMPAREDIFF[] dIFFSField;

        private decimal versionField;
        private string TargetOffsetField;
        private string SourceOffsetField;
        /// <summary>
        /// A public field, so XmlSerializer and Json.NET both include it alongside the properties.
        /// </summary>
        public Metadata Metadata;

        private int ErrorStatusField;
        private string ErrorMessageField;

        public string SourceFileName
        {
            get
            {
                return this.sourceFileName;
            }
            set
            {
                this.sourceFileName = value;
            }
        }
        public string TargetFileName
        {
            get
            {
                return this.targetFileName;
            }
            set
            {
                this.targetFileName = value;
            }
        }
        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }
        public string PageMaping
        {
            get
            {
                return this.pageMaping;
            }
            set
            {
                this.pageMaping = value;
            }
        }
        public string SourceFile
        {
            get
            {
                return this.sourceFileField;
            }
            set
            {
                this.sourceFileField = value;
            }
        }

        public string TargetFile
        {
            get
            {
                return this.targetFileField;
            }
            set
            {
                this.targetFileField = value;
            }
        }

        public string Timestamp
        {
            get
            {
                return this.timestampField;
            }
            set
            {
                this.timestampField = value;
            }
        }

        public string SourceSegment
        {
            get
            {
                return this.sourceSegmentField;
            }
            set
            {
                this.sourceSegmentField = value;
            }
        }

        public string TargetSegment
        {
            get
            {
                return this.targetSegmentField;
            }
            set
            {
                this.targetSegmentField = value;
            }
        }

        public string TargetOffset
        {
            get
            {
                return this.TargetOffsetField;
            }
            set
            {
                this.TargetOffsetField = value;
            }
        }
        public string SourceOffset
        {
            get
            {
                return this.SourceOffsetField;
            }
            set
            {
                this.SourceOffsetField = value;
            }
        }
        public int ErrorStatus
        {
            get
            {
                return this.ErrorStatusField;
            }
            set
            {
                this.ErrorStatusField = value;
            }
        }
        public string ErrorMessage
        {
            get
            {
                return this.ErrorMessageField;
            }
            set
            {
                this.ErrorMessageField = value;
            }
        }

        public IMAGECOMPARETransformation Transformation
        {
            get
            {
                return this.transformationField;
            }
            set
            {
                this.transformationField = value;
            }
        }

        /// <summary>
        /// Serialised as a DIFFS element containing DIFF children; IsNullable lets a null array
        /// element appear as a nil DIFF.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("DIFF", IsNullable = true)]
        public IMAGECOMPAREDIFF[] DIFFS
        {
            get
            {
                return this.dIFFSField;
            }
            set
            {
                this.dIFFSField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    /// <summary>
    /// Scale, X and Y translation, and rotation angle values carried in the Transformation element
    /// of a result.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class IMAGECOMPARETransformation
    {
        private decimal scaleField;

        private decimal translateXField;

        private decimal translateYField;
        private double rotatedAngleField;

        public decimal Scale
        {
            get
            {
                return this.scaleField;
            }
            set
            {
                this.scaleField = value;
            }
        }

        public decimal TranslateX
        {
            get
            {
                return this.translateXField;
            }
            set
            {
                this.translateXField = value;
            }
        }

        public decimal TranslateY
        {
            get
            {
                return this.translateYField;
            }
            set
            {
                this.translateYField = value;
            }
        }
        public double RotatedAngle
        {
            get
            {
                return this.rotatedAngleField;
            }
            set
            {
                this.rotatedAngleField = value;
            }
        }
    }

    /// <summary>
    /// One difference. The report reads BOX as a comma list x1,y1,x2,y2 in full-size pixels and
    /// prints Ignore, Level and Comments in the deviation table.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class IMAGECOMPAREDIFF
    {
        private string pOINTSField;

        private string bOXField;
        public string Ignore;
        public string Level;
        public string Comments;

        public string POINTS
        {
            get
            {
                return this.pOINTSField;
            }
            set
            {
                this.pOINTSField = value;
            }
        }

        public string BOX
        {
            get
            {
                return this.bOXField;
            }
            set
            {
                this.bOXField = value;
            }
        }
    }

    /// <summary>
    /// Numeric form of a difference, with BOX as a float array, held in ICReport's list.
    /// </summary>
    public class Diffs
    {
        public float[] BOX;       // With XY
        public string Ignore;
        public string Level;
        public string Comments;
    }

    /// <summary>
    /// Product details printed on the report cover, without labels, in the order Brand, Category,
    /// PackSize, PackType and SKU.
    /// </summary>
    public class Metadata
    {
        public string SKU;
        public string Brand;
        public string PackSize;
        public string PackType;
        public string Category;
    }

    public class Transformation
    {

    }

    /// <summary>
    /// Report shape whose segments are float arrays instead of IMAGECOMPARE's comma strings.
    /// </summary>
    public class ICReport
    {

        public string SourceFile;
        public string TargetFile;
        public string Timestamp;
        public float[] SourceSegment;        // With XY
        public float[] TargetSegment;        // With XY
        public Transformation Transformation;
        public List<Diffs> diffs;
        public Metadata Metadata;
    }
    /// <summary>
    /// Envelope that ICPythonNew returns: an overall message and flag, plus the ICReturn from the
    /// cache or from parallelICPy.
    /// </summary>
    public class ICAsyncReturn
    {
        public string Msg;
        public bool isSuccess;
        public ICReturn ICReturn;
    }

    /// <summary>
    /// Result of one compare. srcFile and trgFile are version ids in repository mode, and paths to
    /// finalSrc.pdf and finalTrg.pdf in desktop mode. diffJson holds one IMAGECOMPARE per page
    /// pair. PageMap and pageCount are filled only from a cached row.
    /// </summary>
    public class ICReturn
    {
        public string srcFile;
        public string trgFile;
        public string alignSrcFile;
        public string alignTrgFile;
        public string deviationFile;
        public string reportId;
        public List<IMAGECOMPARE> diffJson;
        public string Msg;
        public string opPath;
        public string PageMap;
        public int pageCount;
        public bool isSuccess;
        public bool isCusPaging;
        public bool isManuval;
        public bool isDesktop;
        public bool isFileSaved;
    }
}
