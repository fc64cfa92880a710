/*
 * Reads a session id, file version id and company id from the query string during PreInit and
 * turns the session into an open database connection and a loaded user. It then loads that file
 * version and stores its native content as a Base64 string in a protected field. getsessionbyid
 * must run first because the file version load needs the database and user it returns. Errors are
 * logged, not rethrown, so FileBase64 stays empty when anything fails.
 */
using System;
using System.Security.Authentication;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Artwork;
using Fendetec.DMS;
using Fendetec.DMS.SqlStorage;


public class SavePdfUtil : System.Web.UI.Page
{
    #region member declares

    protected string SessionID = "";
    /// <summary>
    /// Stays empty unless the session resolves and the requested file version exists.
    /// </summary>
    protected string FileBase64 = "";
    protected string FileVersionID = "";
    protected string CompanyID = "";

    private karomidb obj_db;
    private user obj_user;

    #endregion


    protected void page_PreInit(object sender, EventArgs e)
    {
        sqlfileversion obj_fileversion = null;
        try
        {
            SessionID = Request.QueryString["kid"];
            // Trim on a missing parameter throws, and the catch below logs it, so the page
            // continues with no file content.
            FileVersionID = Request.QueryString["FileVersionID"].Trim();            
            CompanyID = Request.QueryString["companyid"].Trim();

            getsessionbyid(SessionID, CompanyID, out obj_db, out obj_user);
            if(obj_db!=null && obj_user!=null)
            {
                obj_fileversion = new sqlfileversion();
                obj_fileversion.db = obj_db;
                obj_fileversion.loggedinuser = obj_user;
                obj_fileversion.load(FileVersionID);

                // A version id that loads nothing leaves FileBase64 as an empty string rather than
                // raising an error.
                if (obj_fileversion.ifexists)
                {
                    FileBase64 = Convert.ToBase64String(obj_fileversion.nativecontent.content);
                }
            }            
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        finally
        {
            if (obj_fileversion != null)
            {
                obj_fileversion.Dispose();
            }
            obj_fileversion = null;

            // The database is disposed even though obj_user still holds it through its db
            // property; obj_user is not used after this point.
            if (obj_db != null)
            {
                obj_db.Dispose();
            }
            obj_db = null;
        }
    }


    protected void Page_Load(object sender, EventArgs e)
    {

    }

    protected void getsessionbyid(string str_sessionid, string str_companyid, out karomidb obj_db, out user obj_user)
    {
        string str_userid = "";
        string str_tenantid = "";
        string str_tenantdbid = "";

        httpsessionwebmethod obj_session = null;

        obj_db = null;
        obj_user = null;

        try
        {
            obj_session = new httpsessionwebmethod(str_sessionid, str_companyid);
            // Only status 0 counts as a valid session; any other status leaves both out parameters
            // null, which PreInit checks before loading.
            if (obj_session.sessionstatus == 0)
            {
                str_companyid = obj_session.companyid;
                str_userid = obj_session.userid;
                str_tenantid = obj_session.tenantid;
                str_tenantdbid = obj_session.tenantdbid;

                // The session is released before the database opens, since only the copied id
                // strings are needed from here on.
                obj_session.Dispose();
                obj_session = null;

                obj_db = new karomidb(str_companyid, str_tenantdbid, glbfunctions.karomienterprisedirectory());
                obj_db.open(obj_db.sessionconn, obj_db.dbtype);
                obj_db.loadtenantdetails(str_tenantid);

                obj_user = new user();
                obj_user.db = obj_db;
                obj_user.loaduser(str_userid);
            }
            else
            {
                obj_session.Dispose();
                obj_session = null;
            }
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
    }
}
