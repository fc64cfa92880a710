/*
 * Prepares per-request context for pages on this master. With session status 0, the constructor
 * opens the tenant database and loads the user's style, culture and last name. It reads the
 * company name and logo URL, sets the session locale and private output caching, and exposes the
 * database, user and helpers as properties. With any other status, it looks up the default virtual
 * folder and redirects to the login page flagged as a session expiry. Dispose closes what was
 * opened.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Fendetec.Security;
using Fendetec.Util;


public class masterpages_defaultempty : System.Web.UI.MasterPage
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
    /// Holds the session status; only 0 is treated as live.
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

    public masterpages_defaultempty()
    {
        httpsession obj_session = null;
        string str_userid = "";
        string str_dbid = "";

        HttpBrowserCapabilities objBrowserCap = HttpContext.Current.Request.Browser;
        // This sits outside the try block, so an exception here is not logged and propagates.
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

                // Disposed only after every session value needed later has been copied.
                obj_session.Dispose();
                obj_session = null;

                // Built from the session's company and tenant database ids and the directory
                // getinstalleddir returns; its serverconfig supplies the path, URI, title, company
                // name and logo read below.
                obj_db = new karomidb(str_companyid, str_dbid, getinstalleddir());


                str_virtualfolderpath = obj_db.serverconfig.virtualfolderpath;
                str_weburi = obj_db.serverconfig.weburi;

                //open database connection
                obj_db.open(obj_db.sessionconn, obj_db.dbtype);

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
                // cache setup and system formats are then skipped.
                System.Web.HttpContext.Current.Session.LCID = Convert.ToInt32(obj_db.localeid);

                str_logourl = obj_db.serverconfig.getnodevalue("logourl");
                //outputcacheexpirydays
                double.TryParse(obj_db.serverconfig.getnodevalue("outputcacheexpirydays"), out double_outputcachedays);

                //set output cache
                HttpContext.Current.Response.Cache.SetExpires(DateTime.Now.AddDays(double_outputcachedays));
                // Expiry is now plus the parsed days, which are 0 when the setting is missing or
                // invalid, so 7 gives a week. The copy stays valid until then despite client
                // invalidation headers, and Private keeps it out of shared caches.
                HttpContext.Current.Response.Cache.SetValidUntilExpires(true);
                HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Private);


                obj_db.load_systemformats();
            }
            else //session expired is true
            {
                obj_session.Dispose();
                obj_session = null;

                getdefaultvirtualfolder();

                // The redirect target depends on the path getdefaultvirtualfolder just assigned,
                // so the two calls must stay in this order.
                HttpContext.Current.Response.Redirect(str_virtualfolderpath + "/login/login.aspx?sessionExpired=true");
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown; anything not reached stays at its initial value.
            errorlogger.logerror(ex);
        }
    }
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
	/// Requires obj_user, which is null when the session was not live or the user load failed.
	/// </summary>
	public bool checkadminaccess(int int_roleid)
	{
		string str_role = Convert.ToString(int_roleid);

		return obj_user.checkrole(str_role);
	}

	#endregion methods

	#region destructors

	 
	/// <summary>
	/// The user goes first, then the database is closed and disposed; nulling each field makes a
	/// repeat call do nothing.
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
