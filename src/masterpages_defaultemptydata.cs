/*
 * Gives pages on this master their request context. On session status 0, the constructor opens the
 * tenant database and loads the user. It copies style, culture, last name, company name and logo
 * URL into fields, sets the session locale and private output caching, and publishes the database,
 * user and helpers as properties. On any other status, it resolves the default virtual folder and
 * redirects to the plain login URL. Dispose closes the user and database.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Fendetec.Security;
using Fendetec.Util;


public class masterpages_defaultemptydata : System.Web.UI.MasterPage
{
    #region variables
    protected string str_companyid = "";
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

    /// <summary>
    /// A value of 0 from httpsession marks a live session; any other value leads to the login
    /// redirect.
    /// </summary>
    private int int_session;
    protected string str_tenantid = "";
    protected string str_style;
    protected string str_logourl = string.Empty;

    private karomidb obj_db;
    private glbfunctions obj_functions;
    private user obj_user;

    protected double double_outputcachedays;

    protected ContentPlaceHolder js_PageContent;
    protected ContentPlaceHolder PageContent;

    #endregion variables

    #region constructor

    public masterpages_defaultemptydata()
    {
        httpsession obj_session = null;
        string str_userid = "";
        string str_dbid = "";

        HttpBrowserCapabilities objBrowserCap = HttpContext.Current.Request.Browser;
        // This is evaluated before the try, so a failure here is not caught or logged.
        str_browser = objBrowserCap.Browser.ToLower().ToString();

        try
        {
            obj_session = new httpsession();

            obj_session.checksession();

            int_session = obj_session.sessionstatus;

            if (int_session == 0) //session expired is false
            {
                str_companyid = obj_session.companyid;
                str_userid = obj_session.userid;
                str_tenantid = obj_session.tenantid;
                str_dbid = obj_session.tenantdbid;

                str_sessionid = obj_session.sessionid;

                str_userkid = str_userid;

                // All session values used later are copied above, so disposing here loses nothing
                // needed afterwards.
                obj_session.Dispose();
                obj_session = null;

                obj_db = new karomidb(str_companyid, str_dbid, getinstalleddir());

                str_virtualfolderpath = obj_db.serverconfig.virtualfolderpath;
                str_weburi = obj_db.serverconfig.weburi;

                //open database connection
                obj_db.open(obj_db.sessionconn, obj_db.dbtype);

                // Runs on the connection just opened; the user load below uses the same database
                // object via obj_user.db.
                obj_db.loadtenantdetails(str_tenantid);

                str_title = obj_db.serverconfig.title;

                obj_functions = new glbfunctions();

                obj_user = new user();
                obj_user.db = obj_db;

                obj_user.loaduser(str_userid);
                str_userlocaleid = obj_user.localeid.ToString();

                str_style = obj_user.stylesheet;
                str_userlocale = obj_user.userculture;
                str_userlastName = obj_user.lastname;
                str_companyname = obj_db.serverconfig.companyname;
                // The LCID comes from the database locale rather than the user's; a non-numeric
                // value throws, which skips the cache and format steps.
                System.Web.HttpContext.Current.Session.LCID = Convert.ToInt32(obj_db.localeid);

                str_logourl = obj_db.serverconfig.getnodevalue("logourl");
                // Missing or invalid settings leave 0, making the page expire at once; 0.5 would
                // expire it twelve hours from now.
                double.TryParse(obj_db.serverconfig.getnodevalue("outputcacheexpirydays"), out double_outputcachedays);

                //set output cache
                HttpContext.Current.Response.Cache.SetExpires(DateTime.Now.AddDays(double_outputcachedays));
                // Together with Private below, this keeps the cached copy in the browser only and
                // treats it as valid until that expiry, even if the client asks to revalidate.
                HttpContext.Current.Response.Cache.SetValidUntilExpires(true);
                HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Private);

                obj_db.load_systemformats();
            }
            else //session expired is true
            {
                obj_session.Dispose();
                obj_session = null;

                getdefaultvirtualfolder();

                // The URL uses the path getdefaultvirtualfolder just set and adds no query string.
                HttpContext.Current.Response.Redirect(str_virtualfolderpath + "/login/login.aspx");
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown; fields after the failing step keep their
            // defaults, so db or loggedinuser can be null.
            errorlogger.logerror(ex);
        }
    }
    private void getdefaultvirtualfolder()
    {
        // Only the default company's virtual folder path is taken from this config before it is
        // disposed.
        config objConfig = new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany());

        str_virtualfolderpath = objConfig.virtualfolderpath;
        objConfig.Dispose();
        objConfig = null;
    }
    #endregion constructor

    #region properties
    private string getinstalleddir()
    {
        return glbfunctions.karomienterprisedirectory();
    }
    public int validsession
    {
        get
        {
            return int_session;
        }
    }

    public string virtualfolderpath
    {
        get
        {
            return str_virtualfolderpath;
        }
    }

    public karomidb db
    {
        get
        {
            return obj_db;
        }
    }

    public glbfunctions functions
    {
        get
        {
            return obj_functions;
        }
    }

    public string companyid
    {
        get
        {
            return str_companyid;
        }
    }

    public Fendetec.Security.user loggedinuser
    {
        get
        {
            return obj_user;
        }
    }
    #endregion Properties

    #region methods
    /// <summary>
    /// The role id becomes a string for user.checkrole; obj_user must have been loaded by the
    /// live-session path.
    /// </summary>
    public bool checkadminaccess(int int_roleid)
    {
        string str_role = Convert.ToString(int_roleid);

        return obj_user.checkrole(str_role);
    }

    #endregion methods

    #region destructors

    /// <summary>
    /// Releases the user before closing and disposing the database, then nulls each field so that
    /// repeated calls do nothing.
    /// </summary>
    public void Dispose()
    {
        if (obj_user != null)
        {
            obj_user.Dispose();
        }
        obj_user = null;

        obj_functions = null;

        if (obj_db != null)
        {
            obj_db.close();
            obj_db.Dispose();
        }
        obj_db = null;
    }
    #endregion destructors
}
