/*
 * Handles a fixed sign-up account's login for the artwork pages. On load, the page turns off
 * response caching and flags a `_hitLogin` cookie when a `_userKID` session cookie already exists.
 * When the login control authenticates, `Login1_Authenticate` takes a company id from the query
 * string or a default. It accepts only the SIGNUPUSER name, checks both fields with
 * `validateData`, and validates through `LoginProvider`. On success it stores the session id in a
 * cookie and redirects to the sign-up page; on failure it shows a status-specific message.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


using System.Web.Security;
using System.Security.Principal;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Fendetec.Util;
using Fendetec.Artwork;
using Fendetec.Security;

public partial class ManageArtworksSignup :  System.Web.UI.Page
{
	
	
	/// <summary>
	/// Receives the full redirect target just before `Response.Redirect` runs on a successful
	/// login.
	/// </summary>
	public string str_rdlcpath =  "";

	/// <summary>
	/// Destination after a successful sign-in; because it contains no '?', the session id is
	/// appended starting with '?kid='.
	/// </summary>
	private string str_webpath =  "/fendetec/custom/ManageArtworksDev/pages/signup/signup.aspx" ;



	private karomidb obj_db;

	private user obj_loggedinuser;





	/// <summary>
	/// Login failure text built in `Login1_Authenticate`; in debug mode the provider's license log
	/// is appended after an HTML break.
	/// </summary>
	protected string str_error = "" ;

	/// <summary>
	/// Prefix that `responseurl` puts before the login response page when no `returl` is given.
	/// </summary>
	protected string str_virtualfolderpath = "/fendetec";

	/// <summary>
	/// Casts the page's master; any other master type raises an `InvalidCastException`.
	/// </summary>
	public  master_signup Master { 
        get
		{ 
			return (master_signup)base.Master; 
		}
     }

	protected  void Page_Load(object sender, EventArgs e)
	{
		string companyid = "";
		companyid = Request.QueryString["companyid"];
		if (companyid == null || companyid == "")
		{
			companyid = glbfunctions.defaultcompany();
		}

		Response.Expires = 0;
		Response.Cache.SetNoStore();
		Response.AppendHeader("Pragma", "no-cache");


		// Sets `_hitLogin` only once, when a session cookie from an earlier sign-in is present and
		// no `_hitLogin` cookie has come back yet.
		if (cookiekeyexists("_userKID") && Request.Cookies["_userKID"] != null && !cookiekeyexists("_hitLogin"))
		{
			string _hitLogin = "true";
			Response.Cookies["_hitLogin"]["0"] = _hitLogin;
			
		}
		
	}

	/// <summary>
	/// Scans the request cookie names with an exact, case-sensitive match; any exception is logged
	/// and the method reports false.
	/// </summary>
	private bool cookiekeyexists(string str_name)
	{

		try
		{
			
		for (int i = 0; i < HttpContext.Current.Request.Cookies.Keys.Count; i++)
			{

			if (HttpContext.Current.Request.Cookies.Keys[i].ToString() == str_name)
			{
				return true;
			}
		}

		}
		catch (Exception ex)
		{
			errorlogger.logerror(ex);
		}


		return false;
	}
	/// <summary>
	/// The query flag does not change the result: both branches require `glbfunctions.debugmode()`
	/// to return 1, so that global setting alone decides.
	/// </summary>
	private bool debugmode()
	{
		bool  debugmode = false;
		string debugstr = Request.QueryString["debug"];
		if (debugstr == null || debugstr == "")
		{
			debugstr = "0";
		}
		if (debugstr == "1" && glbfunctions.debugmode() == 1)
		{
			debugmode = true;
		}
		else if (glbfunctions.debugmode() == 1)
		{
			debugmode = true;
		}
		return debugmode;
	}
	


	/// <summary>
	/// Uses the first `returl` query value if the key is present, otherwise the virtual folder plus
	/// the LOGIN_RESPONSE page.
	/// </summary>
	private string responseurl()
	{
		string  str_return = "";
		if (keyexists("returl" ) )  
		{
			str_return  = Request.QueryString.GetValues("returl" )[ 0 ].ToString ();
		}
		else
		{
			str_return  = str_virtualfolderpath  +  Fendetec.Security.links.pageurl("LOGIN_RESPONSE");
			
		}
		return str_return;
	}

	/// <summary>
	/// Exact, case-sensitive search of query-string key names.
	/// </summary>
	private bool keyexists(string str_name)
	{
		for (int i = 0; i < Request.QueryString.Keys.Count; i += 1)
		{
            if (Request.QueryString.Keys[i].ToString() == str_name)
             {
				return true;
			}
		}
		return false;
	}

	private string getinstalleddir()
	{
		return glbfunctions.karomienterprisedirectory();
	}
	protected enum validationType
	{
		username,
		password,
		companyid
	}

	/// <summary>
	/// The company id follows the same fallback as `Page_Load`, but here it is passed to the
	/// provider before validation.
	/// </summary>
	protected   void Login1_Authenticate(object sender, AuthenticateEventArgs e)
	{
		LoginProvider lp = new LoginProvider();
		string str_companyid = Request.QueryString["companyid"];
		if (str_companyid == null || str_companyid == "")
		{
			str_companyid = glbfunctions.defaultcompany();
		}
		lp.companyid = str_companyid;


		string str_username = Login1.UserName.ToString();
        string str_password = Login1.Password.ToString();

		// Only the sign-up account may log in here; trailing spaces and letter case are ignored,
		// so "signupuser " passes.
		if (str_username.TrimEnd().ToUpper() != "SIGNUPUSER")
		{

			lblMessage.Text = "Invalid signup user";
			return;
		}


		try
		{
			// The format check runs before the provider is called, so names with spaces or
			// passwords with quotes never reach `ValidateUser`.
			if (validateData(str_username,validationType.username ) && validateData(str_password, validationType.password))
			{

			if (lp.ValidateUser(Login1.UserName.ToString(), Login1.Password.ToString()))
			{
				lblMessage.Text = "";
				string str_return = str_webpath ?? "";
				// Chooses '&' if the path already has a query string, else '?'.
				if (str_return.IndexOf("?") > 0)
				{
					str_return = str_return + "&kid=" + lp.karomisessionid.ToString() + "&ttype=11";
				}
				else
				{
					str_return = str_return + "?kid=" + lp.karomisessionid.ToString() + "&ttype=11";
				}
				


				// An existing `_userKID` cookie is kept rather than overwritten with the new
				// session id.
				if (!cookiekeyexists("_userKID"))
				{

					Response.Cookies["_userKID"]["0"] = lp.karomisessionid.ToString();
				}

				if (cookiekeyexists("_hitLogin") && Request.Cookies["_hitLogin"] != null)
				{
					Request.Cookies.Remove("_hitLogin");
				}



				lp = null;
				str_rdlcpath = str_return;
				Response.Redirect(str_return.ToString());
			}
			else
			{
				bool bool_debugmode = debugmode();
				int int_loginstatusid = lp.Loginstatusid;


				// Maps provider status codes to messages; any other code leaves `str_error` empty,
				// so the label is cleared.
				if (int_loginstatusid == 2)
				{
					str_error = "Message : Invalid User id";
				}
				else if (int_loginstatusid == 21)
				{
					str_error = "Message : Invalid Password";
				}
				else if (int_loginstatusid == 49)
				{
					str_error = "Message : User is locked";

				}
				else if (int_loginstatusid == 68)
				{
					str_error = "Message : User is de-activated";
				}


				if (bool_debugmode == true)
				{
					str_error = str_error + " <br/> " + lp.Licenselog;
				}
				lblMessage.Text = str_error;

			
			}

			}
			else
			{
				str_error = "Message : Incorrect User id or Password.";
				Login1.FailureText = str_error;
				lblMessage.Text = str_error;
			}
			lp = null;
		}
		catch (Exception ex)
		{
			errorlogger.logerror(ex);
		}
	}

	/// <summary>
	/// Releases the database object only if one was set, and nulls it so a repeated unload does
	/// nothing.
	/// </summary>
	protected  void Page_Unload(object sender, EventArgs e)
	{
		if (obj_db != null)
		{
			obj_db.Dispose();
			obj_db = null;
		}
	}

	/// <summary>
	/// Returns false for an unknown type, and also when a regex call throws, after logging the
	/// exception.
	/// </summary>
	protected bool validateData(string str_data, validationType  str_type)
	{
		bool bool_isMatch = false;
		try
		{
			switch (str_type)
			{
				case validationType.username:
					 // The `+` means an empty username fails; the `*` in the password pattern lets
					 // an empty password pass.
					 bool_isMatch = System.Text.RegularExpressions.Regex.IsMatch(str_data, @"^[a-zA-Z0-9-_.@]+$");
					break;
				case validationType.password:
					 // Accepts any password containing neither a single nor a double quote.
					 bool_isMatch = System.Text.RegularExpressions.Regex.IsMatch(str_data, @"^[^'\x22]*$");
					break;
				case validationType.companyid:
					bool_isMatch = System.Text.RegularExpressions.Regex.IsMatch(str_data, @"^[a-zA-Z0-9]+$");
					break;
				default:
					bool_isMatch =false;
					break;
			}
			return bool_isMatch;
		}
		catch (Exception ex)
		{
			errorlogger.logerror(ex);
		}
		return bool_isMatch;
	}
}
