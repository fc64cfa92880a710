/*
 * Establishes request context for pages on this master. When httpsession reports status 0, the
 * constructor opens the tenant database and loads the user's style, culture and last name, plus
 * the company name. It then sets the session locale and private output caching, and exposes the
 * database, user and helpers through read-only properties. For any other status, it finds the
 * default virtual folder and redirects to the login page. Dispose releases the user, then closes
 * and releases the database.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using Fendetec.Security;
using Fendetec.Util;

public class master_signup : System.Web.UI.MasterPage
{
    #region variables

    /// <summary>
    /// Holds the session status; 0 is the only value taken as live.
    /// </summary>
    private int int_session;
    protected string str_companyid = "";

    protected string str_style;
    protected string str_userlocale = "";

    protected string str_title = "";

    protected string str_virtualfolderpath = "";
    protected string str_weburi = "";

    private karomidb obj_db;
    private glbfunctions obj_functions;
    private user obj_user;

    protected string str_userkid = "";
    protected string str_userlocaleid = "";

    protected string str_browser = "";

    protected string str_sessionid = "";

    protected string str_userlastName = "";

    protected string str_companyname = "";
	protected double double_outputcachedays;

    protected HtmlHead signup_Head1;
    protected ContentPlaceHolder signupjs_Content;
    protected HtmlGenericControl signup_DIV1;
    protected ContentPlaceHolder signup_PageContent;

    #endregion variables

    #region constructor

    public master_signup()
    {
        httpsession obj_session = null;
        // The tenant id is a local, so it is used only for loadtenantdetails and is not kept after
        // construction.
        string str_tenantid = "";
        string str_userid = "";
        string str_dbid = "";

        HttpBrowserCapabilities objBrowserCap = HttpContext.Current.Request.Browser;
        // This is outside the try, so an error reading browser capabilities escapes unlogged.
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

                obj_session.Dispose();
                // Every session value needed later is copied above, before this disposal.
                obj_session = null;

                obj_db = new karomidb(str_companyid, str_dbid, getinstalleddir());

                str_virtualfolderpath = obj_db.serverconfig.virtualfolderpath;
                str_weburi = obj_db.serverconfig.weburi;

                //open database connection
                obj_db.open(obj_db.sessionconn, obj_db.dbtype);

                // Comes after the connection is opened and before the user load that shares
                // obj_db.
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
                // Uses the database locale, not the user's; a non-numeric value throws, and the
                // remaining cache and format setup is skipped.
                System.Web.HttpContext.Current.Session.LCID = Convert.ToInt32(obj_db.localeid);

				// If the setting is absent or not numeric, the days stay 0 and the page expires
				// now; a value of 3 expires it three days later.
				double.TryParse(obj_db.serverconfig.getnodevalue("outputcacheexpirydays"), out double_outputcachedays);

                //set output cache
                HttpContext.Current.Response.Cache.SetExpires(DateTime.Now.AddDays(double_outputcachedays));
                // The cached response is treated as valid until then regardless of client
                // invalidation headers, and Private bars shared caches from storing it.
                HttpContext.Current.Response.Cache.SetValidUntilExpires(true);
                HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Private);


                obj_db.load_systemformats();
            }
            else //session expired is true
            {
                obj_session.Dispose();
                obj_session = null;

                getdefaultvirtualfolder();

                // Depends on getdefaultvirtualfolder having just set the path; the plain login URL
                // carries no query string.
                HttpContext.Current.Response.Redirect(str_virtualfolderpath + "/login/login.aspx");
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed; fields after the failing step keep their initial
            // values, so db or loggedinuser may be null.
            errorlogger.logerror(ex);
        }


    }
    private void getdefaultvirtualfolder()
    {
        // Reads the default company's config from the directory getinstalleddir also returns,
        // solely for its virtual folder path, and disposes it afterwards.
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
    /// Turns the role id into text for user.checkrole; obj_user is set only when the live-session
    /// path loaded it.
    /// </summary>
    public bool checkadminaccess(int int_roleid)
    {
        string str_role = Convert.ToString(int_roleid);

        return obj_user.checkrole(str_role);
    }

    #endregion methods

    #region destructors

    /// <summary>
    /// The user goes first, then the database is closed and disposed; nulling the fields makes a
    /// second call do nothing.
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
