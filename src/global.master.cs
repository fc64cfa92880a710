/*
 * Builds per-request context for pages under this master. When httpsession reports status 0, the
 * constructor opens the tenant database, loads the signed-in user, sets the session locale and
 * private output caching, and then exposes the database, user and helpers through read-only
 * properties. Any other status only resolves the default virtual folder path. loaddb opens a
 * database for a named company without using the session, and Dispose releases what either path
 * opened.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;



using Fendetec.Security;
using Fendetec.Util;

public class global_master : System.Web.UI.MasterPage
{
    #region variables

    /// <summary>
    /// Holds the status from httpsession; 0 means live, and any other value takes the expired
    /// branch. Pages read it through validsession.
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

	protected double double_outputcachedays;

    protected HtmlHead Head1;
    protected ContentPlaceHolder js_PageContent;
    protected HtmlGenericControl DIV1;
    protected ContentPlaceHolder PageContent;

    #endregion variables

    #region constructor

    public global_master()
    {
        httpsession obj_session = null;
        string str_userid = "";
        string str_tenantid = "";
        string str_dbid = "";

        HttpBrowserCapabilities objBrowserCap = HttpContext.Current.Request.Browser;
        // This is read outside the try block, so a failure here is not logged by the catch and
        // leaves the constructor.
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
                obj_session = null;

                obj_db = new karomidb(str_companyid, str_dbid, getinstalleddir());


                str_virtualfolderpath = obj_db.serverconfig.virtualfolderpath;
                str_weburi = obj_db.serverconfig.weburi;

                // The connection stays open for the tenant and user loads below and is closed only
                // by Dispose.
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
                // The session LCID comes from the database locale, not the user's; a non-numeric
                // value throws, and the catch then skips the caching and system formats that
                // follow.
                System.Web.HttpContext.Current.Session.LCID = Convert.ToInt32(obj_db.localeid);

                // A missing or non-numeric setting leaves 0 days, so the page expires at once; a
                // setting of 2 makes it expire two days from now.
                double.TryParse(obj_db.serverconfig.getnodevalue("outputcacheexpirydays"), out double_outputcachedays);

                //set output cache
                HttpContext.Current.Response.Cache.SetExpires(DateTime.Now.AddDays(double_outputcachedays));
                // The cached copy stays valid until that expiry even if the client sends
                // invalidating headers, and Private keeps it out of shared caches.
                HttpContext.Current.Response.Cache.SetValidUntilExpires(true);
                HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Private);


                obj_db.load_systemformats();
            }
            else //session expired is true
            {
                obj_session.Dispose();
                obj_session = null;

                // This branch does not redirect; db, functions and loggedinuser stay null, and
                // callers decide what to do from validsession.
                getdefaultvirtualfolder();
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown, so the master still constructs with only the
            // fields set before the error.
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

    /// <summary>
    /// Opens the database for the given company with glbfunctions.dbid() and takes locale values
    /// from server config rather than from a user. The parameter shadows the str_companyid field,
    /// which keeps its value.
    /// </summary>
    public void loaddb(string str_companyid)
    {
        //open connection for login page
        try
        {
            obj_db = new karomidb(str_companyid, glbfunctions.dbid(), getinstalleddir());

            str_virtualfolderpath = obj_db.serverconfig.virtualfolderpath;
            str_weburi = obj_db.serverconfig.weburi;

            //open database connection
            obj_db.open(obj_db.sessionconn, obj_db.dbtype);

            str_title = obj_db.serverconfig.title;

            str_userlocaleid = obj_db.localeid;
            str_userlocale = obj_db.serverconfig.locale;

            System.Web.HttpContext.Current.Session.LCID = Convert.ToInt32(obj_db.localeid);
            // Response.Expires counts minutes, so -1500 marks the response as already expired and
            // keeps clients from reusing it.
            System.Web.HttpContext.Current.Response.Expires = -1500;

            obj_db.load_systemformats();

        }
        catch (System.Threading.ThreadAbortException tex)
        {
            //thread abort exception happens when redirecting from current page to another page
            //ignore this exception
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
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
	/// Needs a loaded user; obj_user is null when the session was not live or loading failed.
	/// </summary>
	public bool checkadminaccess(int int_roleid)
	{
		string str_role = Convert.ToString(int_roleid);

		return obj_user.checkrole(str_role);
	}

	#endregion methods

	#region destructors

	/// <summary>
	/// The user is released before the database it uses is closed, and each field is nulled so that
	/// a repeat call does nothing.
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
