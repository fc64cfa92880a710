/*
 * Sets up the shared state for every page that uses this master, all of it in the constructor. It
 * first checks the request's session. With a valid session it copies the session identifiers,
 * opens a tenant-specific database, loads the tenant and the user's profile, sets the session
 * locale, configures response caching and loads system formats. With any other status it only
 * resolves the default virtual folder. Exceptions are logged and swallowed, so fields can stay at
 * their defaults. Content pages read this state through the properties and should check
 * validsession before using db, functions or loggedinuser; Dispose releases the user and closes
 * the database.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Fendetec.Util;
using Fendetec.Security;

public partial class master_defaultviewer : System.Web.UI.MasterPage
{
    /// <summary>
    /// Session status code, compared with COMMON.VALIDATION.VALID_USERSESSION; it stays 0 if
    /// checksession throws.
    /// </summary>
    private int int_session = 0;
    protected string str_companyid = "";
    protected string str_style;
    /// <summary>
    /// Number of days added to the current time for the response expiry; it stays 0 when the config
    /// value is missing or not numeric.
    /// </summary>
    protected double double_outputcachedays = 0;
    private karomidb obj_db;

    private glbfunctions obj_functions; //default functions
    private user obj_user;

    protected string str_userlocale = "";
    protected string str_title = "";
    protected string str_virtualfolderpath = "";
    protected string str_weburi = "";

    protected string str_userkid = "";
    protected string str_userlastName = "";

    protected string str_userlocaleid = "";

    protected string str_browser = "";
    protected string str_sessionid = "";
    
    protected string str_companyname = "";
    protected string str_logourl = string.Empty;
    
    /// <summary>
    /// Page Initialization
    /// </summary>
    public master_defaultviewer()
    {
        httpsession obj_session = null;
        string user_id = "";
       
        string str_tenantid = "";
        string str_tenantdbid = "";
        System.Web.HttpBrowserCapabilities browser = HttpContext.Current.Request.Browser;
        str_browser = browser.Browser.ToLower().ToString();
        try
        {   
            // checksession must run before sessionstatus and the identifier properties are read.
            obj_session = new httpsession();

            obj_session.checksession();

            int_session = obj_session.sessionstatus;
            if (int_session == (int)COMMON.VALIDATION.VALID_USERSESSION)
            {
                str_companyid = obj_session.companyid;
                user_id = obj_session.userid;
                str_tenantid = obj_session.tenantid;
                str_tenantdbid = obj_session.tenantdbid;
                str_sessionid = obj_session.sessionid;
                
                str_userkid = user_id;

                // The session object is released once its identifiers are copied; the code below
                // works only with the copies.
                obj_session.Dispose();
                obj_session = null;

                obj_db = new karomidb(str_companyid, str_tenantdbid, getinstalleddir());
                str_virtualfolderpath = obj_db.serverconfig.virtualfolderpath;
                str_weburi = obj_db.serverconfig.weburi;

                // Opened before loadtenantdetails and loaduser, both of which use this connection.
                obj_db.open(obj_db.sessionconn, obj_db.dbtype);

                obj_db.loadtenantdetails(str_tenantid);

                str_title = obj_db.serverconfig.title;

                obj_functions = new glbfunctions();
                obj_user = new user();

                // The user shares the master's database object, so it must be assigned before
                // loaduser.
                obj_user.db = obj_db;
                obj_user.loaduser(user_id);
                str_userlocaleid = obj_user.localeid.ToString();
                str_style = obj_user.stylesheet;
                str_userlocale = obj_user.userculture;
                str_userlastName = obj_user.lastname;

                str_companyname = obj_db.serverconfig.companyname;

                // Convert.ToInt32 throws on a non-numeric locale id; the catch then logs it and
                // skips the caching and format setup below.
                System.Web.HttpContext.Current.Session.LCID = Convert.ToInt32(obj_db.localeid);
             
                str_logourl = obj_db.serverconfig.getnodevalue("logourl");
                // If TryParse fails, the out value is 0, so the expiry becomes the current time. A
                // value of "7" gives an expiry seven days from now.
                double.TryParse(obj_db.serverconfig.getnodevalue("outputcacheexpirydays"), out double_outputcachedays);
                System.Web.HttpContext.Current.Response.Cache.SetExpires(DateTime.Now.AddDays(double_outputcachedays));
                System.Web.HttpContext.Current.Response.Cache.SetValidUntilExpires(true);
                // Responses are marked private and valid until expiry, so only the user's own
                // browser may keep them for the whole configured period.
                System.Web.HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Private);
                obj_db.load_systemformats();
            }
            else
            {
                // On an invalid session, obj_db, obj_user and obj_functions stay null, so the db,
                // loggedinuser and functions properties return null.
                obj_session.Dispose();
                obj_session = null;
                getdefaultvirtualfolder();
            }
        }
        catch (Exception er)
        {
            // Logging without rethrowing leaves the master partly initialised, depending on which
            // step failed.
            errorlogger.logerror(er);
        }
    }
    private void getdefaultvirtualfolder()
    {
        // Reads the configuration of the default company from the install directory, so the login
        // redirect has a folder path even without a session.
        config obj_config = new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany());
        str_virtualfolderpath = obj_config.virtualfolderpath;
        obj_config.Dispose();
        obj_config = null;
    }
    /// <summary>
    /// Get Fendetec Installed Dir
    /// </summary>
    /// <returns></returns>
    private string getinstalleddir()
    {
        return glbfunctions.karomienterprisedirectory();
    }
    /// <summary>
    /// Valid Session
    /// </summary>
    public int validsession
    {
        // Callers compare this with VALID_USERSESSION before touching db or loggedinuser.
        get { return int_session; }
    }
    /// <summary>
    /// virtual folder
    /// </summary>
    public string virtualfolderpath
    {
        get { return str_virtualfolderpath; }
    }
    /// <summary>
    /// Fendetec Database
    /// </summary>
    public karomidb db
    {
        get { return obj_db; }
    }
    /// <summary>
    /// default function
    /// </summary>
    public glbfunctions functions
    {
        get { return obj_functions; }
    }
    /// <summary>
    /// Companyid (db)
    /// </summary>
    public string companyid
    {
        get { return str_companyid; }
    }
    /// <summary>
    /// Logged User
    /// </summary>
    public user loggedinuser
    {
        get { return obj_user; }
    }
    /// <summary>
    /// Chek Admin Access
    /// </summary>
    /// <param name="int_roleid"></param>
    /// <returns></returns>
    public bool checkadminaccess(int int_roleid)
    {
        // The role id is passed as its decimal string, e.g. 3 becomes "3". obj_user is null after
        // an invalid session, so this call then throws.
        string sqlsecurityrole=Convert.ToString(int_roleid);
        return obj_user.checkrole(sqlsecurityrole);
    }
    /// <summary>
    /// Dispose
    /// </summary>
    public new void Dispose()
    {
        // Every member is null-checked and then cleared, so this runs after an invalid-session
        // construction too and a second call does nothing. Because of "new", it runs only when
        // called through this type.
        if (obj_user != null)
        {
            obj_user.Dispose();
        }
        
        obj_user = null;
        obj_functions = null;
        if (obj_db != null)
        {
            // The connection is closed before the database object is disposed.
            obj_db.close();
            obj_db.Dispose();
        }
        obj_db = null;
    }
    /// <summary>
    /// Controls declared in the master's markup.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    protected global::System.Web.UI.WebControls.ContentPlaceHolder js_PageContent;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div2;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div3;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div4;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div5;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div8;
    protected global::System.Web.UI.WebControls.Label LBL_DateLA;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl DIV1;
    protected global::System.Web.UI.WebControls.ContentPlaceHolder PageContent;
}
