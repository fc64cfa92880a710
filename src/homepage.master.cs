/*
 * Sets up per-request context for pages on this master. On session status 0, the constructor opens
 * the tenant database and loads the signed-in user with name, type and mail. It reads the company
 * name and logo URL from server config, sets the session locale and private output caching, and
 * exposes the database, user and helpers through properties. Any other status resolves the default
 * virtual folder and redirects to the login page with a session-expired flag. Dispose releases the
 * user and database.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Fendetec.Security;
using Fendetec.Util;

public class HomePageMaster : System.Web.UI.MasterPage
{
    #region variables

    protected string str_companyid = "";
    protected string str_userlocale = "";
    protected string str_title = "";
    protected string str_virtualfolderpath = "";
    protected string str_weburi = "";
    protected string str_userkid = "";
    protected string str_userlastName = "";  // kuserlastname
    protected string str_userlocaleid = "";
    protected string str_browser = "";

    protected string str_sessionid = "";
    protected string str_companyname = "";

    /// <summary>
    /// 0 means a live session; every other status takes the redirect branch. Exposed through
    /// validsession.
    /// </summary>
    private int int_session;
    protected string str_tenantid = "";
    protected string str_style;
    protected int userType;
    protected string str_logourl = string.Empty;

    protected string str_usermailid = string.Empty;

    private karomidb obj_db;
    private glbfunctions obj_functions;
    private user obj_user;
    protected double double_outputcachedays;

    protected HtmlHead Head1;
    protected ContentPlaceHolder Js_content;
    protected HtmlGenericControl DIV1;
    protected ContentPlaceHolder PageContent;

    #endregion variables

    #region constructor

    public HomePageMaster()
    {
        httpsession obj_session = null;
        string str_userid = "";
        string str_dbid = "";

        HttpBrowserCapabilities objBrowserCap = HttpContext.Current.Request.Browser;
        // This is computed before the try, so an error here escapes the constructor without being
        // logged.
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

                // The session values are copied into fields and locals above, before the session
                // object is disposed.
                obj_session.Dispose();
                obj_session = null;

                obj_db = new karomidb(str_companyid, str_dbid, getinstalleddir());


                str_virtualfolderpath = obj_db.serverconfig.virtualfolderpath;
                str_weburi = obj_db.serverconfig.weburi;

                //open database connection
                obj_db.open(obj_db.sessionconn, obj_db.dbtype);

                // Runs after the connection is opened; the user load below shares the same
                // database object through obj_user.db.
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
                userType = obj_user.kusertype;
                str_companyname = obj_db.serverconfig.companyname;
                str_usermailid = obj_user.mailid;
                // The LCID is the database locale, not the user's; a non-numeric value throws, and
                // the logo, cache and format steps after it are skipped.
                System.Web.HttpContext.Current.Session.LCID = Convert.ToInt32(obj_db.localeid);

                str_logourl = obj_db.serverconfig.getnodevalue("logourl");

                // A missing or unparsable setting gives 0, which expires the page immediately; 1.5
                // would expire it a day and a half from now.
                double.TryParse(obj_db.serverconfig.getnodevalue("outputcacheexpirydays"), out double_outputcachedays);

                //set output cache
                HttpContext.Current.Response.Cache.SetExpires(DateTime.Now.AddDays(double_outputcachedays));
                // The cached copy is honoured until expiry despite client invalidation headers,
                // and Private limits caching to the browser.
                HttpContext.Current.Response.Cache.SetValidUntilExpires(true);
                HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Private);

                obj_db.load_systemformats();
            }
            else //session expired is true
            {
                obj_session.Dispose();
                obj_session = null;

                getdefaultvirtualfolder();

                // The URL is built from the path getdefaultvirtualfolder just set, so that call
                // must come first.
                HttpContext.Current.Response.Redirect(str_virtualfolderpath + "/login/login.aspx?sessionExpired=true");
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed; fields not reached keep their initial values, so db
            // or loggedinuser may be null.
            errorlogger.logerror(ex);
        }
    }
    /// <summary>
    /// Loads the default company's config from the same directory getinstalleddir returns, only to
    /// get its virtual folder path, then disposes it.
    /// </summary>
    private void getdefaultvirtualfolder()
    {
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
	/// Converts the role number to text for user.checkrole. It requires obj_user, which is null
	/// unless the live-session path completed its user load.
	/// </summary>
	public bool checkadminaccess(int int_roleid)
	{
		string str_role = Convert.ToString(int_roleid);

		return obj_user.checkrole(str_role);
	}
    
	#endregion methods

	#region destructors

	 
	/// <summary>
	/// Disposes the user before closing the database, then nulls the fields so that a second call
	/// does nothing.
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
