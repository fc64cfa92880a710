/*
 * Handles the login page's authenticate event: it checks any signed link data, validates the typed
 * user name and password, then either redirects a successful user or shows a status message for a
 * failed one. On success, an optional encoded link from the query string decides whether the user
 * goes to a workflow page, the password reset page or the home page, and the session id is
 * appended to that URL. On failure, getstatusmsg opens its own database connection and picks a
 * localized or fallback message from the status id. For a locked account it also mails the user
 * and an unlocking user and records a notification. The database object and folder path come from
 * the master page during PreInit.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Fendetec.Util;
using Fendetec.Artwork;
using Fendetec.Security;
using Fendetec.Messaging;

using Newtonsoft.Json;


public partial class Login : System.Web.UI.Page
{
    /// <summary>
    /// Typed view of the master page, so the page can read the database object and virtual folder
    /// path that the master exposes.
    /// </summary>
    public global_master Master
    {
        get { return (global_master)base.Master; }

    }

    /// <summary>
    /// Text of the last failure message; Login1_Authenticate sets it and also copies it into
    /// lblMessage.
    /// </summary>
    protected string str_error = "";
    protected string str_virtualfolderpath = "";
    /// <summary>
    /// Set to "user_locked" only when getstatusmsg handles the locked-account status; otherwise it
    /// stays null.
    /// </summary>
    protected string str_locked;
    /// <summary>
    /// True only when the query string carries boolforgot with true text; read in Page_Load.
    /// </summary>
    protected bool bool_forgot;
    public karomidb obj_db;
    /// <summary>
    /// Language resource used to look up localized status texts; it is created inside getstatusmsg,
    /// so it is null until a failed login is handled.
    /// </summary>
    private language obj_language;

    /// <summary>
    /// Clears the message label on every request, then shows any cfruserlocked query value
    /// HTML-encoded so the query text is rendered as plain text. Convert.ToBoolean on a missing
    /// boolforgot gives false, while a value that is not true/false text throws.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        string cfruserlocked = String.Empty;

        bool_forgot = Convert.ToBoolean(Request.QueryString["boolforgot"]);
        lblMessage.Text = "";
        if (Request.QueryString["cfruserlocked"] != null)
        {
            cfruserlocked = Request.QueryString["cfruserlocked"];
            lblMessage.Text = HttpUtility.HtmlEncode(cfruserlocked);
        }
    }
    /// <summary>
    /// Runs before Load and copies the master page's database object and virtual folder path into
    /// this page, so later handlers can use them.
    /// </summary>
    protected void page_PreInit(object sender, System.EventArgs e)
    {
        obj_db = Master.db;
        this.str_virtualfolderpath = Master.virtualfolderpath;
    }

    /// <summary>
    /// Handler for the Login control's Authenticate event. The link hash check runs before the
    /// credentials are checked, and the viewer type taken from the link decides between the
    /// workflow URL and the reset or home URL. Exceptions are logged and not rethrown, so the user
    /// then sees no message.
    /// </summary>
    protected void Login1_Authenticate(object sender, AuthenticateEventArgs e)
    {
        string str_companyid = "";
        string str_Qdata = "";
        string str_decryptdata = "";
        string str_url = "";
        string str_viewtype = "";
        string str_hashvalue = "";

        string str_username = Login1.UserName.ToString();
        string str_password = Login1.Password.ToString();


        // A missing or empty companyid falls back to the default company from glbfunctions.
        str_companyid = Request.QueryString["companyid"];
        if (str_companyid == null || str_companyid == "")
        {
            str_companyid = glbfunctions.defaultcompany();
        }



        LoginProvider lp = new LoginProvider();
        lp.companyid = str_companyid;
        // data and h come from a link: data is decoded by password.decodepassword, and h must
        // equal the uppercase MD5 hex of the decoded text.
        str_Qdata = Request.QueryString["data"];
        str_hashvalue = Request.QueryString["h"];

        try
        {
            // The hash check runs only when both data and h are present; a mismatch shows an error
            // and returns before the credentials are checked.
            if (str_Qdata != "" && str_Qdata != null && str_hashvalue != "" && str_hashvalue != null)
            {
                password obj_password = new password();
                obj_password.decodepassword(str_Qdata, ref str_decryptdata);
                if (CalculateMD5Hash(str_decryptdata) != str_hashvalue)
                {
                    lblMessage.Text = "<span style=\"color: red;\"> Invalid link data</span>";
                    return;
                }
            }

            // The name and password are screened by pattern before ValidateUser sees them.
            if (validateData(str_username, validationType.username) && validateData(str_password, validationType.password))
            {
                if (lp.ValidateUser(Login1.UserName.ToString(), Login1.Password.ToString()))
                {
                    // With no link data, getviewertype leaves both outputs empty, so the reset or
                    // home branch below runs.
                    getviewertype(str_Qdata, str_decryptdata, str_hashvalue, out str_viewtype, out str_url);
                    if (str_viewtype == "" || str_viewtype == null)
                    {
                        // An expired password sends the user to the reset page, with company, user
                        // id and tenant in the query string, instead of completing the login.
                        if (lp.boolexpire == true)
                        {
                            //send the user to the reset password page
                            bool login = true;
                            string resetPasswordpath = "/fendetec/login/Resetpassword.aspx";
                            resetPasswordpath += "?";
                            resetPasswordpath += "passwordexpired=" + login.ToString() +
                            "&companyid=" + str_companyid +
                            "&kid=" + lp.karomiuserid.ToString() +
                            "&tenantid=" + lp.usertenantid;
                            Response.Redirect(resetPasswordpath);
                            Response.End();
                        }
                        else
                        {
                            // getsetpwdurl chooses the first-login reset page or the home page and
                            // may store setpwd_kid in the session.
                            getsetpwdurl(str_companyid, lp.usertenantid.ToString(), lp.karomiuserid.ToString(), lp.karomisessionid.ToString(), out str_url);
                            Response.Redirect(str_url);
                            Response.Flush();
                            Response.End();
                        }
                    }
                    // Appends the session id and ttype=11 with & or ? depending on whether the URL
                    // already has a query. Example: "/fendetec/workflow/default.aspx?data=x"
                    // becomes "...?data=x&kid=S&ttype=11", while a URL without "?" gets
                    // "?kid=S&ttype=11".
                    if (str_url.IndexOf("?") > 0)
                    {
                        str_url = str_url + "&kid=" + lp.karomisessionid.ToString() + "&ttype=11";
                    }
                    else
                    {
                        str_url = str_url + "?kid=" + lp.karomisessionid.ToString() + "&ttype=11";
                    }

                    // The session id is written into subkey "0" of the _userKID cookie only when
                    // the browser did not already send that cookie.
                    if (!cookiekeyexists("_userKID"))
                    {
                        Response.Cookies["_userKID"]["0"] = lp.karomisessionid.ToString();
                    }

                    if (cookiekeyexists("_hitLogin") && Request.Cookies["_hitLogin"] != null)
                    {
                        // This removes _hitLogin from the incoming cookie collection of the
                        // current request only.
                        Request.Cookies.Remove("_hitLogin");
                    }

                    Response.Redirect(str_url.ToString());
                }
                else
                {
                    // Failed validation: the provider's status id selects the message, and in
                    // debug mode the provider's license log is appended after a line break.
                    string str_errormsg = "";
                    bool bool_debugmode = debugmode();
                    int int_loginstatusid = lp.Loginstatusid;
                    getstatusmsg(str_companyid, lp.usertenantid, Login1.UserName.ToString(), int_loginstatusid, out str_errormsg);
                    if (bool_debugmode == true)
                    {
                        str_error = str_errormsg + " <br/> " + lp.Licenselog;
                    }
                    else
                    {
                        str_error = str_errormsg;
                    }
                    lblMessage.Text = str_error;
                }
            }
            else
            {
                // A name or password that fails the character patterns gets this fixed message and
                // never reaches ValidateUser.
                str_error = "Message : Incorrect User id or Password.";
                Login1.FailureText = str_error;
                lblMessage.Text = str_error;
            }
            lp = null;
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex, ex.StackTrace);
        }
    }

    /// <summary>
    /// Builds the message for a failed login from the provider's status id. It opens its own
    /// database connection for the company, loads the tenant and the language file for the tenant's
    /// locale, and loads the user by mail id when the name contains '@', or by user name otherwise.
    /// Status ids other than 2, 21, 49, 20 and 19 leave the message empty. The connection and the
    /// user are disposed at the end.
    /// </summary>
    private void getstatusmsg(string str_companyid, string str_tenantid, string str_username, int int_loginstatusid, out string str_errormsg)
    {
        str_errormsg = "";

        karomidb obj_db = new karomidb(str_companyid, getinstalleddir());
        obj_db.open(obj_db.sessionconn, obj_db.dbtype); //open a connection


        obj_db.loadtenantdetails(str_tenantid);



        // Language files are read from installdir\login\language\ under the name login_lang; each
        // branch below treats a null from getvalue as missing and uses an English fallback
        // instead.
        obj_language = new language("login_lang", obj_db.serverconfig.installdir + "\\login\\language\\", obj_db.locale);
        user obj_user = new user();
        obj_user.db = obj_db;

        if (str_username.Contains('@'))
        {
            obj_user.loadbymailid(str_username);
        }

        else
        {
            obj_user.loaduserbyname(str_username);
        }

        // Status 2 gives the invalid-user-id text.
        if (int_loginstatusid == 2)
        {
            string str_invalidUserKIdError = obj_language.getvalue("STATUS_USERID_INVALID");

            if (str_invalidUserKIdError != null)
            {
                str_errormsg = str_invalidUserKIdError;
            }
            else
            {
                str_errormsg = "Message : User id is invalid";
            }
        }
        else if (int_loginstatusid == 21)
        {
            // For status 21, the remaining attempts are the policy's allowed count minus the wrong
            // attempts recorded in the last 30 minutes.
            string str_invalidpasswordError;
            string str_invalidpasswordErrorNext;


            int int_remainingattempt;
            int int_postinvalidpasswordattempt;
            int int_invalidpasswordattempt;



            passwordpolicy obj_passwordpolicy = new passwordpolicy();
            obj_passwordpolicy.db = obj_db;
            obj_passwordpolicy.load();
            // If incorrectattempt is not a number, TryParse leaves 0, so the remaining count is
            // zero or negative and no message is set.
            int.TryParse(obj_passwordpolicy.incorrectattempt, out int_invalidpasswordattempt);

            obj_passwordpolicy.Dispose();


            string str_sql;
            // Counts this user's rows in portal_user_incorrect whose attempt_date falls within the
            // last 30 minutes (DATEADD minutes -30 from getdate()); quotes in the id are doubled.
            str_sql = "select count(user_kid) from " + obj_db.sessiondb + "portal_user_incorrect " + obj_db.nolock + " where user_kid='" + obj_user.user_kid.Replace("'", "''") + "' and attempt_date > DATEADD(mi, -30, getdate())";

            string str_countinvalidpassword = "";
            int_postinvalidpasswordattempt = 0;
            obj_db.GetSingleValue(str_sql, 0, ref str_countinvalidpassword);
            int.TryParse(str_countinvalidpassword, out int_postinvalidpasswordattempt);


            // Example: a policy of 5 with 3 failures in the window leaves 2, so the first branch
            // reports 2 more attempts. With 4 failures 1 remains and the forgot-password hint is
            // added. With 5 or more failures the message stays empty.
            int_remainingattempt = int_invalidpasswordattempt - int_postinvalidpasswordattempt;

            if (int_remainingattempt > 1)
            {
                str_invalidpasswordError = obj_language.getvalue("STATUS_USER_INCORRECT");
                str_invalidpasswordErrorNext = obj_language.getvalue("STATUS_ATTEMPTTOLOCKOUT");
                if (str_invalidpasswordError != null && str_invalidpasswordErrorNext != null)
                {
                    str_errormsg = str_invalidpasswordError + " " + int_remainingattempt + " " + str_invalidpasswordErrorNext;
                }
                else
                {
                    str_errormsg = "Message : Incorrect Password, You have " + int_remainingattempt + " more attempt(s) before your account gets locked out";
                }
            }
            else if (int_remainingattempt == 1)
            {
                string str_forgetpasswordlink;
                str_invalidpasswordError = obj_language.getvalue("STATUS_USER_INCORRECT");
                str_invalidpasswordErrorNext = obj_language.getvalue("STATUS_ATTEMPTTOLOCKOUT");
                str_forgetpasswordlink = obj_language.getvalue("STATUS_FORGETPWD_LINK");


                if (str_invalidpasswordError != null && str_invalidpasswordErrorNext != null && str_forgetpasswordlink != null)
                {
                    str_errormsg = str_invalidpasswordError + " " + int_remainingattempt + " " + str_invalidpasswordErrorNext + ". " + str_forgetpasswordlink + "  \"Forget Password \"";
                }
                else
                {
                    str_errormsg = "Message :Incorrect Password, You have " + int_remainingattempt + " more attempt" + " before your account gets locked out. In case you have forgotten your password, please click \"Forgot Password\"";
                }
            }
        }
        else if (int_loginstatusid == 49)
        {
            // Locked account: kusertype 1 gets the support text and kusertype 4 gets the
            // administrator text. Other types get no text but still trigger the mail and the
            // notification.
            string str_UserKIdError;

            //Get the primary user mail-id to send mail
            string str_primaryuserkid = "";
            // Looks up the tenant's kusertype 1 user, whose mail id and last name go into the
            // kusertype 4 fallback text.
            GetPrimaryuserMailid(ref obj_db, obj_user.tenantid, out str_primaryuserkid);
            user obj_primaryuser = new user();
            obj_primaryuser.db = obj_db;
            obj_primaryuser.loaduser(str_primaryuserkid);
            if (obj_user.kusertype == 1)
            {
                str_UserKIdError = obj_language.getvalue("STATUS_USERLOCKED_CONTACTADMIN");
                if (str_UserKIdError != null)
                {
                    str_errormsg = str_UserKIdError;
                }
                else
                {
                    str_errormsg = "Message : User is Locked. Please contact support@helpdesk.example";
                }
            }
            if (obj_user.kusertype == 4)
            {
                str_UserKIdError = obj_language.getvalue("STATUS_USERLOCKED_CONTACT");
                if (str_UserKIdError != null)
                {
                    str_errormsg = str_UserKIdError +"  Administrator"; 
                }
                else
                {
                    str_errormsg = "Message : User is Locked. Please contact " + obj_primaryuser.mailid + "(" + obj_primaryuser.lastname + ")";
                }
            }
            // Marks the page as showing a locked account.
            str_locked = "user_locked";

            obj_primaryuser.Dispose();
            obj_primaryuser = null;
            // The template id comes from the server config node userlockedemailtemplateid.
            // sendmail logs and absorbs its own errors, so a missing template does not stop the
            // notification insert.
            string str_mailtemplateid = obj_db.serverconfig.getnodevalue("userlockedemailtemplateid");
            sendmail(str_mailtemplateid, str_username, ref obj_db, ref obj_user);
            // The notification uses the user's kid as both user and object id, with module type 5
            // and module name USER.
            SetNotificationAction(obj_user.user_kid, obj_user.user_kid, NotificationActions.user_locked, ref obj_db, 5, "USER");
        }
        else if (int_loginstatusid == 20)
        {
            // Status 20 maps to the deactivated text and status 19 to the license-exceeded text,
            // both with English fallbacks.
            string str_UserKIdError = obj_language.getvalue("STATUS_USER_DEACTIVATED");
            if (str_UserKIdError != null)
            {
                str_errormsg = str_UserKIdError;
            }
            else
            {
                str_errormsg = "Message : User is De-activated";
            }

        }
        else if (int_loginstatusid == 19) //#Error 19 - licensed user  exceeded its limit
        {
            string str_UserKIdError = obj_language.getvalue("STATUS_USER_LICENSE_EXCEEDED");
            if (str_UserKIdError != null)
            {
                str_errormsg = str_UserKIdError;
            }
            else
            {
                str_errormsg = "Message : User License Exceeded";
            }

        }

        if (obj_db != null)
        {
            obj_db.Dispose();
            obj_db.close();
        }
        obj_user.Dispose();
        obj_user = null;

    }

    /// <summary>
    /// Decides where a successful login without link data goes. kusertype 1 always goes to
    /// UserLogin.aspx with the session id. Other users, except user_kid "001", go to the
    /// first-login reset page when exactly one password history row exists, and the tenant/kid pair
    /// is saved in Session["setpwd_kid"]; in all other cases they also go to UserLogin.aspx.
    /// Example: a history count of 1 gives the reset URL, and a count of 0 or 2 gives the home URL.
    /// </summary>
    private void getsetpwdurl(string str_companyid, string str_tenantid, string str_kuserid, string str_karomisessionid, out string str_url)
    {
        str_url = "";
        karomidb obj_db = new karomidb(str_companyid, getinstalleddir());

        obj_db.open(obj_db.sessionconn, obj_db.dbtype); //open a connection
        obj_db.loadtenantdetails(str_tenantid);


        user obj_user = new user();
        obj_user.db = obj_db;
        obj_user.loaduser(str_kuserid);

        // The password history count below is read after this call.
        obj_user.insertpwd(obj_user.user_kid, obj_user.password);
        int int_loginhistorycount = 0;

        if (obj_user.kusertype != 1 && obj_user.user_kid != "001")
        {
            Checkloginhistorytosetpwd(ref obj_db, obj_user.user_kid, out int_loginhistorycount);
            if (int_loginhistorycount == 1)
            {
                str_url = "/fendetec/login/Resetpassword.aspx?firstlogin=true&companyid=" + str_companyid + "&kid=" + str_kuserid + "&tenantid=" + str_tenantid;
                Session["setpwd_kid"] = str_tenantid + "/" + str_kuserid;
            }

        }

        if (obj_user.kusertype == 1)
        {
            str_url = "/fendetec/HomePage/UserLogin.aspx" + "?kid=" + str_karomisessionid;
        }
        else
        {
            if (str_url == "")
            {
                str_url = "/fendetec/HomePage/UserLogin.aspx" + "?kid=" + str_karomisessionid;
            }
        }


        obj_user.Dispose();
        obj_user = null;

        if (obj_db != null)
        {
            obj_db.close();
            obj_db.Dispose();
        }
        obj_db = null;

    }
    /// <summary>
    /// Reads the decoded link JSON as a WorkflowEmailLink and turns its viewtype into a target URL.
    /// For "form" (any case) it rebuilds the workflow URL with the URL-encoded data, the hash, and
    /// the application, inbox and work item ids. For "workflowviewer" it builds the viewer URL with
    /// the application, file and work item ids. Any other viewtype leaves the URL empty while the
    /// viewtype stays set, so the caller appends the session id to an empty URL.
    /// </summary>
    private void getviewertype(string str_qsdata, string str_decryptdata, string str_hashvalue, out string str_viewtype, out string str_url)
    {
        str_viewtype = "";
        str_url = "";

        string Applicationid = string.Empty;
        string Viewid = string.Empty;
        string Fileid = string.Empty;
        string Workitemid = string.Empty;
        if (str_qsdata != null && str_qsdata != "")
        {

            WorkflowEmailLink EmailLink = JsonConvert.DeserializeObject<WorkflowEmailLink>(str_decryptdata);
            str_viewtype = EmailLink.viewtype;
            // The raw data is URL-encoded because it is passed on inside the form URL's query
            // string.
            str_qsdata = HttpUtility.UrlEncode(str_qsdata);
            Applicationid = EmailLink.applicationId;
            Workitemid = EmailLink.workitemid;
            Viewid = EmailLink.selectedinbox;
            Fileid = EmailLink.fileId;

        }
        if (str_viewtype != "" && str_viewtype != null)
        {
            if (str_viewtype.ToLower() == "form")
            {
                str_url = "/fendetec/workflow/default.aspx?data=" + str_qsdata + "&h=" + str_hashvalue + "&applicationId=" + Applicationid + "&viewId=" + Viewid + "&workitemId=" + Workitemid;
            }
            else if (str_viewtype.ToLower() == "workflowviewer")
            {
                str_url = "/fendetec/workflow/default.aspx?&viewerType=workflowviewer&applicationId=" + Applicationid + "&fileId=" + Fileid + "&workitemId=" + Workitemid;
            }

        }
    }

    /// <summary>
    /// Hashes the ASCII bytes of the input, so non-ASCII characters become '?'. It returns 32
    /// uppercase hex characters, which means h must also be uppercase to match the caller's ordinal
    /// string comparison.
    /// </summary>
    private string CalculateMD5Hash(string input)
    {
        // Create a new instance of the MD5 object.
        MD5 md5Hasher = MD5.Create();

        // Convert the input string to a byte array and compute the hash.
        byte[] inputBytes = Encoding.ASCII.GetBytes(input);
        byte[] data = md5Hasher.ComputeHash(inputBytes);

        // Create a new Stringbuilder to collect the bytes
        // and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
        {
            sBuilder.Append(data[i].ToString("X2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

    protected void Page_Unload(object sender, System.EventArgs e)
    {


    }

    /// <summary>
    /// The result is true whenever glbfunctions.debugmode() returns 1, whatever the debug query
    /// value is; the query value alone never turns debug output on.
    /// </summary>
    private bool debugmode()
    {
        bool bool_debugmode = false;
        string str_debugmode = Request.QueryString["debug"];
        if (str_debugmode == null || str_debugmode == "")
        {
            str_debugmode = "0";
        }
        if (str_debugmode == "1" && glbfunctions.debugmode() == 1)
        {
            bool_debugmode = true;
        }
        else if (glbfunctions.debugmode() == 1)
        {
            bool_debugmode = true;
        }
        return bool_debugmode;
    }

    /// <summary>
    /// Puts the user_kid of the tenant's kusertype 1 user into str_primaryuserkid, not a mail
    /// address. It returns GetSingleValue's result, or -1 after a logged exception.
    /// </summary>
    private int GetPrimaryuserMailid(ref karomidb obj_db, string str_tenantid, out string str_primaryuserkid)
    {
        str_primaryuserkid = "";
        int int_return = -1;
        try
        {
            string str_sql = "select user_kid from " + obj_db.sessiondb + "portal_user " + obj_db.nolock + " where tenant_id='" + str_tenantid.Replace("'", "''") + "' and kusertype=1";
            int_return = obj_db.GetSingleValue(str_sql, 0, ref str_primaryuserkid);
        }
        catch (Exception ex)
        {
            obj_db.logerror(ex, "login.GetPrimaryuserMailid", "");
        }
        return int_return;
    }

    /// <summary>
    /// Install directory used to build each new database object.
    /// </summary>
    private string getinstalleddir()
    {
        return glbfunctions.karomienterprisedirectory();
    }

    /// <summary>
    /// Scans the request cookie names for an exact, case-sensitive match; any error is logged and
    /// treated as not found.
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
    /// Selects which pattern validateData applies.
    /// </summary>
    protected enum validationType
    {
        username,
        password,
        companyid
    }

    /// <summary>
    /// The username pattern needs one or more letters, digits, '-', '_', '.' or '@'. The password
    /// may be empty but must contain no single or double quote. The companyid pattern needs one or
    /// more letters or digits. A null input makes Regex.IsMatch throw, which is logged and returns
    /// false. Example: "a.b@c" passes as a username, while "a b" fails because of the space.
    /// </summary>
    protected bool validateData(string str_data, validationType str_type)
    {
        bool bool_isMatch = false;
        try
        {
            switch (str_type)
            {
                case validationType.username:
                    bool_isMatch = Regex.IsMatch(str_data, @"^[a-zA-Z0-9-_.@]+$");
                    break;
                case validationType.password:
                    bool_isMatch = Regex.IsMatch(str_data, @"^[^'\x22]*$");
                    break;
                case validationType.companyid:
                    bool_isMatch = Regex.IsMatch(str_data, @"^[a-zA-Z0-9]+$");
                    break;
                default:
                    bool_isMatch = false;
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

    /// <summary>
    /// Counts the user's portal_passwordhistory rows into logincount, which stays 0 if the value is
    /// not numeric. It returns GetSingleValue's result, or -1 after a logged exception.
    /// </summary>
    private int Checkloginhistorytosetpwd(ref karomidb obj_db, string str_userkid, out int logincount)
    {
        int int_return = -1;
        logincount = 0;
        string str_logincount = "";
        try
        {
            string str_sql = "select count(user_kid) from " + obj_db.sessiondb + "portal_passwordhistory " + obj_db.nolock + " where user_kid='" + str_userkid.Replace("'", "''") + "'";
            int_return = obj_db.GetSingleValue(str_sql, 0, ref str_logincount);
            int.TryParse(str_logincount, out logincount);
        }
        catch (Exception ex)
        {
            obj_db.logerror(ex, "login.Checkloginhistorytosetpwd", "");
        }
        return int_return;
    }

    /// <summary>
    /// Sends the locked-account mails. The sender is the configured mailsendor or, when that is
    /// empty, the admin's mail id. An empty template throws, which is logged and returns -1.
    /// kusertype 1 mails the user and the configured supportmailid; kusertype 4 mails the user and
    /// the primary user. The return is the last send's result, and other user types send nothing
    /// and return -1.
    /// </summary>
    private int sendmail(string str_mailtemplateid, string str_mailid, ref karomidb obj_db, ref user obj_user)
    {
        string str_fromid = "";
        string str_subject = "";
        string str_message = "";
        string str_adminmailid = "";
        string str_admintenantid = "";
        string str_template = "";
        string str_primaryuserkid = "";
        int int_return = -1;
        user obj_usertosend = new user();
        try
        {
            str_fromid = obj_db.serverconfig.mailsendor;

            getadminuserkid(ref obj_db, out str_adminmailid, out str_admintenantid);
            if (str_fromid == "" || str_fromid == null)
            {
                str_fromid = str_adminmailid;
            }
            string str_sql = "select message_body from " + obj_db.datadb + "portal_msg_email_template " + obj_db.nolock + " where template_id='" + str_mailtemplateid.Replace("'", "''") + "'";
            obj_db.GetSingleValue(str_sql, 0, ref str_template);

            if (str_template == null || str_template.TrimEnd().Equals(""))
            {
                throw new Exception("template data is empty. Check the email template");
            }

            str_subject = "User Locked";

            //Get the primary user mail-id
            GetPrimaryuserMailid(ref obj_db, str_admintenantid, out str_primaryuserkid);
            obj_usertosend.db = obj_db;
            obj_usertosend.loaduser(str_primaryuserkid);

            if (obj_user.kusertype == 1)
            {
                string str_providerId = obj_db.serverconfig.getnodevalue("supportmailid");
                str_message = str_message + "<b>You had too many invalid login attempts and the account has been locked.Please contact " + str_providerId + " who can unlock your ID.</b><br/>";
                // str_mailid is the name typed at login, used here as the recipient address.
                int_return = SendmailToUser(ref obj_db, str_template, obj_user.lastname, str_message, str_mailid, str_subject, str_fromid);

                str_message = "";
                str_message = str_message + "<br/><b>The following user has had too many invalid login attempts and the account has been locked.</b><br/>" + "Login ID:" + obj_user.mailid + "</br>" + "User Name:" + obj_user.lastname + "</br></br>" + "<br/>You are receiving this alert because you are the only one who has the permission to unlock the user accountPlease go to the ‘Settings’ page to unlock the user. If you need more details please refer to the help pages.";

                int_return = SendmailToUser(ref obj_db, str_template, obj_user.lastname, str_message, str_providerId, str_subject, str_fromid);
            }
            else if (obj_user.kusertype == 4)
            {
                str_message = str_message + "<br/><b>You had too many invalid login attempts and the account has been locked.</b><br>";
                str_message = str_message + " Please contact Administrator " + obj_usertosend.mailid + " who can unlock your ID.";
                int_return = SendmailToUser(ref obj_db, str_template, obj_user.lastname, str_message, str_mailid, str_subject, str_fromid);
                str_message = "";
                str_message = str_message + "<br/><b>The following user has had too many invalid login attempts and the account has been locked.</b></br>" + "Login ID:" + obj_user.mailid + "</br>" + "User Name:" + obj_user.lastname + "</br></br>" + "You are receiving this alert because you are the only one who has the permission to unlock the user accountPlease go to the ‘Settings’ page to unlock the user. If you need more details please refer to the help pages.";

                int_return = SendmailToUser(ref obj_db, str_template, obj_usertosend.lastname, str_message, obj_usertosend.mailid, str_subject, str_fromid);
            }

            obj_usertosend.Dispose();
            obj_usertosend = null;
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        return int_return;
    }


    /// <summary>
    /// Loads the admin user through loadadmin and returns its mail id and tenant id when it exists,
    /// or empty strings otherwise. It returns loadadmin's result, or -1 after a logged exception.
    /// </summary>
    private int getadminuserkid(ref karomidb obj_db, out string str_adminmailid, out string str_tenantid)
    {
        str_adminmailid = "";
        str_tenantid = "";
        int int_return = 0;
        try
        {
            user obj_user = new user();
            obj_user.db = obj_db;
            int_return = obj_user.loadadmin();
            if (obj_user.ifexists == true)
            {
                str_adminmailid = obj_user.mailid;
                str_tenantid = obj_user.tenantid;
            }
            obj_user.Dispose();
            obj_user = null;
        }
        catch (Exception ex)
        {
            int_return = -1;
            obj_db.logerror(ex, "login.getadminuserid", "");
        }
        return int_return;
    }

    /// <summary>
    /// Fills the template placeholders and queues the mail through the email object, acting as the
    /// user whose id is in the server config node "user". Because strings are immutable, the
    /// caller's template stays unfilled and can be reused for the second mail. It returns
    /// email.add's result, or -1 after a logged exception.
    /// </summary>
    private int SendmailToUser(ref karomidb obj_db, string str_template, string str_userlastname, string str_message, string str_mailid, string str_subject, string str_fromid)
    {
        int int_return = -1;
        string str_errormsg = "";
        try
        {
            str_template = str_template.Replace("{DEAR_USER}", "Dear " + str_userlastname);
            str_template = str_template.Replace("{CONTENT}", str_message);
            str_template = str_template.Replace("{FREE_TOCONTACT}", "Please feel free to contact us at");
            str_template = str_template.Replace("{FURTHER_HELP}", "if you need further help.");
            str_template = str_template.Replace("{HELPLINK}", "Please click here for accessing ManageArtworks Help Center");
            user loggedinuser = new user();
            loggedinuser.db = obj_db;
            loggedinuser.loaduser(obj_db.serverconfig.getnodevalue("user"));
            email obj_email = new email();
            obj_email.db = obj_db;
            obj_email.loggedinuser = loggedinuser;
            int_return = obj_email.add(str_mailid, str_subject, str_template, str_fromid, "", "", "", ref str_errormsg);
            obj_email.Dispose();
            loggedinuser.Dispose();
            loggedinuser = null;
        }
        catch (Exception ex)
        {

            obj_db.logerror(ex, "login.SendmailToUser", "");
        }
        return int_return;
    }


    /// <summary>
    /// Inserts a row into artwork_notification with the action's numeric value, the current time,
    /// the object and user ids, view status 0, and the module type and name. Empty ids are only
    /// logged, not rejected, so the insert still runs with empty strings. Quotes in text values are
    /// doubled. It returns Execute's result, or -1 after a logged exception.
    /// </summary>
    private int SetNotificationAction(string userkid, string str_fileid, NotificationActions action, ref karomidb obj_db, int moduleType, string moduleName)
    {

        string sql = "";
        int ret_val = -1;

        if (userkid == null || userkid.Trim() == "")
        {
            errorlogger.logmessage("SetNotificationAction:Invalid user fendetec ID");
        }
        if (str_fileid == null || str_fileid.Trim() == "")
        {
            errorlogger.logmessage("SetNotificationAction:Invalid file ID");
        }

        try
        {

            sql = "insert into artwork_notification (notification_id,notification_Time,objectid,userkid,view_Status,moduletype,modulename) " +
                  "values(" + (int)action + ",getdate(),'" + (str_fileid ?? "").Replace("'", "''") + "','" + (userkid ?? "").Replace("'", "''") + "',0,'" + moduleType + "','" + (moduleName ?? "").Replace("'", "''") + "')";
            ret_val = obj_db.Execute(sql);


        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        return ret_val;
    }
}
