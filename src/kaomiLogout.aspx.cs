/*
 * Logs a user out: it kills the session for the kid in the query string, removes _userKID from the
 * request's cookie collection and redirects to the login page for the configured company. PreInit
 * takes the database and user from global_master, or transfers to the fixed login page when the
 * session is not valid. Without a kid, no logout happens and the page renders.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Xml.XPath;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Fendetec.Security;
using Fendetec.Util;

public class FendetecLogout : System.Web.UI.Page
{
    protected karomidb obj_db;
    private user obj_user;

    protected void page_PreInit(object sender, EventArgs e)
    {
        if (Master.validsession == 0)
        {
            obj_db = Master.db;
            obj_user = Master.loggedinuser;

        }
        else
        {
            Server.Transfer("/fendetec/login/login.aspx");
            Response.End();
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        
        String str_userkid = Request.QueryString["kid"];
        String str_reposcount = String.Empty;
        //To validate the XSS and SQL Injection.
        obj_db.serverconfig.checkinput(str_userkid, false);

        // A null or empty kid skips the logout entirely.
        if (str_userkid != "" && str_userkid != null)
        {
            httpsession obj_session = new httpsession();
            // killsession receives the database by ref together with the kid, and the helper is
            // disposed right after the call.
            obj_session.killsession(ref obj_db, str_userkid);
            obj_session.Dispose();
            // Removal only touches the incoming request's cookie collection and runs only when the
            // exact name _userKID is present.
            if (cookiekeyexists("_userKID") == true)
            {
                if (Request.Cookies["_userKID"] != null)
                {
                    Request.Cookies.Remove("_userKID");
                }
            }
            // The login URL is built from the server config's virtual folder path and company id,
            // so the user returns to the same company's login page.
            String str_loginurl = obj_db.serverconfig.virtualfolderpath + "/login/login.aspx" + "?companyid=" + obj_db.serverconfig.companyid;
            Response.Redirect(str_loginurl);
        }
    }


	/// <summary>
	/// Returns true on the first key equal to str_name under ordinal, case-sensitive comparison; an
	/// exception while reading the keys is logged and yields false.
	/// </summary>
	private bool cookiekeyexists(string str_name)
	{
		try
		{
			for ( int i = 0 ; i < HttpContext.Current.Request.Cookies.Keys.Count ; i++ )
			{
				if ( HttpContext.Current.Request.Cookies.Keys[i].ToString() == str_name )
				{
					return true;
				}
			}
		}
		catch ( Exception excp )
		{
            errorlogger.logerror(excp);
		}
		return false;
	}

    /// <summary>
    /// Clears the page's references and disposes global_master.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        obj_user = null;
        Master.Dispose();
        obj_db = null;
    }

	public global_master Master
    {
        get { return ((global_master)base.Master); }
	}
}
