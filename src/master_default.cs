/*
 * Builds a master page that checks the current HTTP session while it is being constructed and,
 * when the session is valid, loads the tenant, database, user and server settings that pages read
 * through its public properties. The constructor opens a database object on the session connection
 * and passes it to a user object, so both stay open until Dispose closes them. An invalid session
 * sends the browser to the login page, using the virtual folder from the default company's
 * configuration. The constructor also sets the response's cache expiry and reads three
 * query-string values.
 */
using System;
using System.Web;
using System.Web.UI;
using Fendetec.Util;
using Fendetec.Security;
using System.Web.UI.HtmlControls;

public partial class master_default : MasterPage
{
    /// <summary>
    /// Status reported by checksession; only 0 counts as valid and triggers the loading in the
    /// constructor.
    /// </summary>
    private int int_session;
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
    protected string str_tenantid = "";
    protected string str_style;
    protected string str_logourl = string.Empty;
    protected string str_userUTC = string.Empty;
    protected string fileId = string.Empty;
    protected string viewerType = string.Empty;
    protected string emailworkitemId = string.Empty;
    protected string str_usermailid = string.Empty;

    private karomidb obj_db;
    private glbfunctions obj_functions;
    private user obj_user;
    protected double double_outputcachedays;
    protected int userType;

    public master_default()
    {
        // All loading happens here, at construction, through HttpContext.Current, so it precedes
        // every page event.
        httpsession obj_session = null;
        string str_userid = "";
        string str_deployment = "";
        System.Web.HttpBrowserCapabilities obj_browser = HttpContext.Current.Request.Browser;

        str_browser = obj_browser.Browser.ToLower().ToString();

        try
        {
            obj_session = new httpsession();
            obj_session.checksession();
            int_session = obj_session.sessionstatus;

            if (int_session == 0)
            {
                str_companyid = obj_session.companyid;
                str_userid = obj_session.userid;
                str_tenantid = obj_session.tenantid;
                str_deployment = obj_session.tenantdbid;
                str_sessionid = obj_session.sessionid;
                str_userkid = str_userid;
                // The session values are copied into fields first, because the session object is
                // disposed and dropped before the database work starts.
                obj_session.Dispose();
                obj_session = null;
                obj_db = new karomidb(str_companyid, str_deployment, getinstalleddir());
                str_virtualfolderpath = obj_db.serverconfig.virtualfolderpath;
                str_weburi = obj_db.serverconfig.weburi;

                // The connection is opened before the tenant details and user are loaded. The user
                // object reads through this same database object.
                obj_db.open(obj_db.sessionconn, obj_db.dbtype);
                obj_db.loadtenantdetails(str_tenantid);
                str_title = obj_db.serverconfig.title;

                obj_functions = new glbfunctions();

                obj_user = new user();
                obj_user.db = obj_db;
                obj_user.loaduser(str_userid);
                str_userlocaleid = obj_user.localeid.ToString();
                userType = obj_user.kusertype;
                str_style = obj_user.stylesheet;
                str_userlocale = obj_user.userculture;
                str_userlastName = obj_user.lastname;
                str_companyname = obj_db.serverconfig.companyname;
                str_usermailid = obj_user.mailid;
                obj_user.gettimezone();
                str_userUTC = obj_user.geo_time;
                // The session's culture identifier follows the locale held by the database object,
                // not the user's locale.
                HttpContext.Current.Session.LCID = Convert.ToInt32(obj_db.localeid);
                str_logourl = obj_db.serverconfig.getnodevalue("logourl");
                // A value such as "2.5" makes the page cache expire two and a half days from now.
                // A value that fails to parse leaves 0, so the expiry is set to the current time.
                double.TryParse(obj_db.serverconfig.getnodevalue("outputcacheexpirydays"), out double_outputcachedays);
                HttpContext.Current.Response.Cache.SetExpires(DateTime.Now.AddDays(double_outputcachedays));
                HttpContext.Current.Response.Cache.SetValidUntilExpires(true);
                // Private cacheability allows the browser to cache the response but not shared
                // caches.
                HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Private);
                obj_db.load_systemformats();
                #region "sso"
                // Each key that is absent from the query string leaves its field as an empty
                // string.
                if (HttpContext.Current.Request.QueryString["viewerType"] != null)
                {
                    viewerType = HttpContext.Current.Request.QueryString["viewerType"].ToString();
                }
                if (HttpContext.Current.Request.QueryString["fileId"] != null)
                {
                    fileId = HttpContext.Current.Request.QueryString["fileId"].ToString();
                }
                if (HttpContext.Current.Request.QueryString["workitemId"] != null)
                {
                    emailworkitemId = HttpContext.Current.Request.QueryString["workitemId"].ToString();
                }
                #endregion
            }
            else
            {
                // No tenant configuration is loaded on this path, so the redirect target comes
                // from the default company's configuration.
                obj_session.Dispose();
                obj_session = null;
                getdefaultvirtualfolder();
                HttpContext.Current.Response.Redirect(str_virtualfolderpath + "/login/login.aspx?sessionExpired=true");
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged and not rethrown. Fields that were not yet set keep their
            // initial values.
            errorlogger.logerror(ex);
        }
    }

    /// <summary>
    /// Reads only the virtual folder path from the default company's configuration, then disposes
    /// that configuration.
    /// </summary>
    private void getdefaultvirtualfolder()
    {
        config obj_config = new config(glbfunctions.karomienterprisedirectory(), "", glbfunctions.defaultcompany());
        str_virtualfolderpath = obj_config.virtualfolderpath;
        obj_config.Dispose();
        obj_config = null;
    }

    private string getinstalleddir()
    {
        return glbfunctions.karomienterprisedirectory();
    }

    /// <summary>
    /// Returns 0 for a valid session; any other value means the constructor redirected to login.
    /// </summary>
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

    public user loggedinuser
    {
        get
        {
            return this.obj_user;
        }
    }

    /// <summary>
    /// Turns the role number into text, for example 3 into "3", before asking the user object. This
    /// depends on the user that the constructor loads, which happens only when the session status
    /// is 0.
    /// </summary>
    public bool checkadminaccess(int int_roleid)
    {
        string str_roleid;
        str_roleid = Convert.ToString(int_roleid);
        return obj_user.checkrole(str_roleid);
    }

    /// <summary>
    /// Releases the user, then closes and disposes the database object. Each field is set to null
    /// afterwards, so a second call finds nothing left to release.
    /// </summary>
    public void Dispose()
    {
        if (obj_user != null)
        {
            obj_user.Dispose();
        }
        obj_user = null;
        this.obj_functions = null;
        if (obj_db != null)
        {
            obj_db.close();
            obj_db.Dispose();
        }
        obj_db = null;
    }
}
