/*
 * Serves a password page for three cases chosen by the query string: an expired password changed
 * with the old one, a first password set after sign-in, and a password set from a mailed link. For
 * the mailed link, the data parameter carries encoded JSON that is checked against an MD5 hash in
 * h. Page_Load reads the flags, opens a tenant database, loads the user and shapes the form; the
 * button handler then routes to change_Expirypaswd for the first two cases, or to validate_link
 * and change_password for the link. Each path reopens the database into the shared obj_db and
 * obj_loggedinuser fields, which set_password, sendmail and SetNotificationAction then use, and
 * Page_Unload disposes both. Password updates return numeric statuses that the callers turn into
 * messages.
 */
using Fendetec.Util;
using Fendetec.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fendetec.Artwork;
using System.Data;
using System.Text;
using System.Security.Cryptography;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json;
using System.Net.Mail;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Fendetec.Messaging;

public partial class Resetpassword : Page
{
    /// <summary>
    /// Company id taken from the query string by Page_Load, url_validate, check_UrlData and
    /// change_Expirypaswd, and passed to karomidb to choose the database.
    /// </summary>
    protected string str_companyid = "";
    /// <summary>
    /// Culture of the loaded user as text, set by url_validate and check_UrlData after the user is
    /// loaded.
    /// </summary>
    protected string str_culture_id = "";
    public string user_kid = string.Empty;
    /// <summary>
    /// Per-request database connection; each path that loads a user replaces it, and Page_Unload
    /// disposes whichever instance is current at the end.
    /// </summary>
    private karomidb obj_db;
    /// <summary>
    /// User named by the query kid or by the link's user_kid; on the link path its user_kid is what
    /// gets recorded in the notification after a successful set.
    /// </summary>
    private user obj_loggedinuser;

    /// <summary>
    /// Both flags are re-read from the query string on every load, so on a postback they are
    /// already set when the click handler runs. Convert.ToBoolean gives false for a missing value,
    /// and any text other than true or false throws and is caught in Page_Load.
    /// </summary>
    protected bool pswdExpired = false;
    protected bool setPswd = false;

    /// <summary>
    /// Runs on the first request and on every postback alike, so the user and link checks repeat
    /// before the click handler runs. With a flag set, a missing tenantid, kid or companyid makes
    /// ToString throw; the error is logged and the page is left unshaped.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        string str_userkid = "";
        string str_tenantid = "";

        try
        {            
            // Page objects are rebuilt for each request, so the handler has to be attached on each
            // load for a postback click to be routed to it.
            btnResetPassword.Click += new EventHandler(btnResetPassword_Click);

            pswdExpired = Convert.ToBoolean(Request.QueryString["passwordexpired"]);
            setPswd = Convert.ToBoolean(Request.QueryString["firstlogin"]);


            // In the expired and first-login cases the user is named directly in the query string;
            // in the else branch the user comes from the hashed data parameter of a mailed link.
            if (pswdExpired || setPswd)
            {
                str_tenantid = Request.QueryString["tenantid"].ToString();
                str_userkid = Request.QueryString["kid"].ToString();
                str_companyid = Request.QueryString["companyid"].ToString();

                obj_db = new karomidb(str_companyid, getinstalleddir());
                obj_db.open(obj_db.sessionconn, obj_db.dbtype);
                obj_db.loadtenantdetails(str_tenantid);

                obj_loggedinuser = new user();
                obj_loggedinuser.db = obj_db;
                obj_loggedinuser.loaduser(str_userkid);

                // Expired case only: check_UrlData opens the database and loads the user again,
                // replacing the ones loaded just above.
                if (!setPswd)
                {
                    string str_culturedata = "Your Password has expired. Please enter the following details to reset your password";

                    lbltitlemsg.Text = "<span class='option'>" + str_culturedata + "</span>";
                    check_UrlData(true);

                    oldpwd.Focus();
                }

                // On first login no old password is checked, so its label, box and required
                // validator are hidden and the form is relabelled.
                if (setPswd)
                {
                    oldpwdlabel.Visible = false;
                    oldpwd.Visible = false;
                    lbltitlemsg.Visible = false;
                    oldPasswordRequired.Visible = false;

                    headerlabel.Text = "SET PASSWORD";
                    btnResetPassword.Text = "Submit";

                    newpwd.Focus();
                }

                // Sets a height on the master page's mainlogin and logo-client elements; the casts
                // expect both to be HtmlGenericControl.
                if (pswdExpired)
                {
                    ((HtmlGenericControl)Master.FindControl("mainlogin")).Style.Add("height", "600px");
                    ((HtmlGenericControl)Master.FindControl("logo-client")).Style.Add("height", "600px");
                }
            }
            else
            {
                oldpwdlabel.Visible = false;
                oldpwd.Visible = false;
                lbltitlemsg.Visible = false;
                oldPasswordRequired.Visible = false;
                newpwd.Focus();
                // url_validate hides the form when the link is too old or already used, so the
                // user sees the message before typing anything.
                url_validate(true);
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
            errorlogger.logmessage(ex.Message.ToString() + "||" + ex.StackTrace.ToString());
        }
    }

    /// <summary>
    /// lblMessage is cleared first so that only this postback's outcome shows. The link path
    /// records a FileReviewed notification under USER/0005 only when change_password returns 0, and
    /// it uses the user's own kid as both the user and the object.
    /// </summary>
    protected void btnResetPassword_Click(object sender, System.EventArgs e)
    {
        lblMessage.Text = "";

        if (pswdExpired || setPswd)
        {
            change_Expirypaswd(false);
        }
        else
        {
            if (validate_link(false) == 0)
                SetNotificationAction(obj_loggedinuser.user_kid, obj_loggedinuser.user_kid, NotificationActions.FileReviewed, ref obj_db, "USER", "0005");
        }
    }
    # region "PRAGMA METHODS"
    /// <summary>
    /// Sets a password from a mailed link. It decodes data into JSON, requires the JSON's MD5 to
    /// equal h, reads the link's user, tenant and date, and reopens the database for that tenant.
    /// It then checks the inputs, the link's age and whether a password has been set since the link
    /// date; each failure returns -1, usually with a message. With bool_status false the return
    /// value is set_password's status.
    /// </summary>
    private int change_password(string str_jsondata, string str_hashvalue, string str_companyid, bool bool_status)
    {
        string str_email = "";
        string str_useremail = "";
        string str_tentnid = "";

        string str_password = "";
        string str_confirmpassword = "";
        DateTime link_date;
        string str_linkstatus = string.Empty;
        string str_validhrs = string.Empty;

        int int_validhrs = 0;
        int int_totalhrs = 0;

        string str_pwdstatus = "";
        string str_culture = "";
        string json_data = string.Empty;
        string str_id = "";
        int int_status = -1;

        try
        {
            str_password = newpwd.Text;
            str_confirmpassword = confirmpwd.Text;

            password obj_password = new password();
            obj_password.decodepassword(str_jsondata, ref json_data);

            // The hash is read again from the query string, so the argument passed in is not what
            // gets compared.
            str_hashvalue = Request.QueryString["h"];
            if (CalculateMD5Hash(json_data) != str_hashvalue)
            {
                lblMessage.Text = "<span style=\"color: #fff3b8; \"> Invalid link data</span>";
                return int_status;
            }

            var links = new List<UserPasswordChange>();

            // The link carries a single JSON object, so the list holds one entry, which is read at
            // index 0.
            links.Add(JsonConvert.DeserializeObject<UserPasswordChange>(json_data));

            str_useremail = links[0].user_kid;
            str_email = links[0].user_emailID;
            link_date = links[0].link_date;
            str_tentnid = links[0].tenantID;
            str_id = links[0].id;

            // The connection from Page_Load is disposed and a new one is opened for the link's
            // company and tenant, so every later call in this request works in the link's tenant.
            if (obj_db != null)
                obj_db.Dispose();
            obj_db = new karomidb(str_companyid, getinstalleddir());
            obj_db.open(obj_db.sessionconn, obj_db.dbtype);
            obj_db.loadtenantdetails(str_tentnid);

            obj_loggedinuser = new user();
            obj_loggedinuser.db = obj_db;
            obj_loggedinuser.loaduser(str_useremail);

            // An unknown user returns -1 without setting any message.
            if (!obj_loggedinuser.ifexists)
                return int_status;

            if (str_password != str_confirmpassword)
            {
                str_culture = "Password does not match";
                ErrMessage.Text = "<span style=\"color: #fff3b8; \">" + str_culture + "</span>";
                return int_status;
            }

            if (str_password.Length < 6)
            {
                string str_culturemsg = "";              
                str_culturemsg = "Password should have mininum 6 characters";
                ErrMessage.Text = "<span style=\"color: #fff3b8; \">" + str_culturemsg + " </span>";               
                return int_status;
            }
            string str_userdata;
            str_userdata = "select link_valid from " + obj_db.datadb + "artwork_usersetting " + obj_db.nolock + " where userkid='" + str_useremail.Replace("'", "''") + "'";

            int_status = obj_db.GetSingleValue(str_userdata, 0, ref str_validhrs);
            // Elapsed hours are rounded to the nearest whole number. For example, with link_valid
            // 2 the limit is 48 hours: a link 48.4 hours old rounds to 48 and passes, while one
            // 48.6 hours old rounds to 49 and is rejected.
            int_totalhrs = Convert.ToInt32((System.DateTime.Now - link_date).TotalHours);

            int.TryParse(str_validhrs, out int_validhrs);
            // link_valid holds days. A missing or non-numeric value parses as 0, so only a link
            // younger than about half an hour passes.
            int_validhrs = int_validhrs * 24;
            if (int_totalhrs > int_validhrs)
            {
                string str_message = "";
                str_message = "This Link can be used only once to set the password. If you have forgotten your password,";
                id_layouttemplate.Visible = false;
                lblMessage.Text = "<span style=\"color: #fff3b8; \">" + str_message + "</span>";
                int_status = -1;
                return int_status;
            }

            // Yields '1' when the stored password_setdate is not earlier than the link date,
            // meaning a password was set after the link was issued, and '2' when it is earlier. If
            // kid and mail id match no row, the status stays empty and the set goes ahead.
            // link_date is concatenated in its default string form, so the comparison relies on
            // the database reading that format.
            str_pwdstatus = "select (case when user_kid ='" + str_useremail.Replace("'", "''")
        + "' then (case when password_setdate < '" + link_date + "' then '2' else '1' end) " +
         " else '0' end) as status from portal_user " + obj_db.nolock + " where user_kid='" + str_useremail.Replace("'", "''") + "' and user_mailid='" + str_email.Replace("'", "''") + "'";

            int_status = obj_db.GetSingleValue(str_pwdstatus, 0, ref str_linkstatus);

            if (str_linkstatus == "1")
            {
                string str_message = "";
                str_message = "This Link can be used only once to set the password. If you have forgotten your password,";
                id_layouttemplate.Visible = false;
                lblMessage.Text = "<span style=\"color: #fff3b8; \">" + str_message + "</span>";
                int_status = -1;
                return int_status;
            }

            // With bool_status true the method stops after the checks without changing the
            // password; validate_link receives false from the click handler.
            if (!bool_status)
            {
                int_status = set_password(str_useremail, str_password);
                string str_message = "Your Password has been set successfully. Please";
                string str_link = "Click here";
                string str_message2 = "to login.";

                if (int_status == 0)
                {
                    id_layouttemplate.Visible = false;
                    lblMessage.Text = "<span style=\"color: #0cb14b;\">" + str_message + " <a href='" + obj_db.serverconfig.weburi + obj_db.serverconfig.virtualfolderpath + "/login/login.aspx?&companyid=" + obj_db.serverconfig.companyid  + "'>" + str_link + "</a> " + str_message2 + "</span>";
                }
                else if (int_status == 59 || int_status == 60 || int_status == 58 || int_status == 81)
                {
                    str_culture = "Password must contain atleast one upper case, one alphanumeric charecter";
                    lblMessage.Text = "<span style=\"color: #fff3b8;\">" + str_culture + "</span>";
                }
                else if (int_status == 62)
                {
                    str_culture = "Old password(s) cannot be repeated";
                    lblMessage.Text = "<span style=\"color: #fff3b8;\">" + str_culture + "</span>";
                }

            }
            return int_status;
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
            errorlogger.logmessage(ex.Message.ToString() + "||" + ex.StackTrace.ToString());
        }
        return int_status;
    }

    /// <summary>
    /// Missing or blank data or h sets an error and returns -1 without touching the database;
    /// otherwise the status from change_password is returned unchanged.
    /// </summary>
    private int validate_link(bool bool_status)
    {
        int int_status = -1;
        string str_data = "";
        string str_hashvalue = "";
        string str_companyid = "";

        str_data = Request.QueryString["data"];
        str_hashvalue = Request.QueryString["h"];
        str_companyid = Request.QueryString["companyid"];

        try
        {

            if (str_data == null || str_data.Trim() == "" || str_hashvalue == null || str_hashvalue.Trim() == "")
            {
                ErrMessage.Text = "<span style=\"color: #fff3b8;\"> Invalid link data </span>";
                return int_status;
            }

            int_status = change_password(str_data, str_hashvalue, str_companyid, bool_status);


        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        return int_status;
    }

    /// <summary>
    /// Checks a mailed link on page load without changing anything. It uses the same decoding, MD5
    /// match, age limit and already-set test as change_password, but a failure only sets a message
    /// and, for age or reuse, hides id_layouttemplate. It leaves obj_db and obj_loggedinuser loaded
    /// for the link's user.
    /// </summary>
    private void url_validate(bool url_status)
    {

        try
        {
            string str_data = ""; ;
            string str_hashvalue = "";
            string str_email = "";
            string str_useremail = "";
            string str_decodedvalue = "";
            string sursertid = "";
            string str_tentnid = "";
            DateTime link_date;
            string str_status = string.Empty;
            string str_validhrs = string.Empty;

            int int_validhrs = 0;
            int int_totalhrs = 0;

            string str_pwdstatus = "";

            str_data = Request.QueryString["data"];
            str_hashvalue = Request.QueryString["h"];
            str_companyid = Request.QueryString["companyid"];

            password obj_password = new password();
            obj_password.decodepassword(str_data, ref str_decodedvalue);


            if (CalculateMD5Hash(str_decodedvalue) != str_hashvalue)
            {
                ErrMessage.Text = "<span style=\"color: #fff3b8;\"> Invalid link data</span>";
                return;
            }

            var links = new List<UserPasswordChange>();

            links.Add(JsonConvert.DeserializeObject<UserPasswordChange>(str_decodedvalue));

            str_useremail = links[0].user_kid;
            str_email = links[0].user_emailID;
            link_date = links[0].link_date;
            str_tentnid = links[0].tenantID;
            sursertid = links[0].id;

            obj_db = new karomidb(str_companyid, getinstalleddir());
            obj_db.open(obj_db.sessionconn, obj_db.dbtype);
            obj_db.loadtenantdetails(str_tentnid);

            obj_loggedinuser = new user();
            obj_loggedinuser.db = obj_db;
            obj_loggedinuser.loaduser(str_useremail);

            str_culture_id = obj_loggedinuser.userculture.ToString();

            if (!obj_loggedinuser.ifexists)
                return;

            DateTime str_currentdate = System.DateTime.Now;
            TimeSpan t = str_currentdate - link_date;
            string totaldays = t.TotalDays.ToString();
            double tthrs = (str_currentdate - link_date).TotalHours;
            // Elapsed hours are rounded to whole hours and compared with link_valid days times 24,
            // exactly as in change_password.
            int_totalhrs = Convert.ToInt32(tthrs);

            if (!obj_loggedinuser.ifexists)
                return;
            string str_userdata;

            str_userdata = "select link_valid from " + obj_db.datadb + "artwork_usersetting " + obj_db.nolock + " where userkid='" + str_useremail.Replace("'", "''") + "'";

            obj_db.GetSingleValue(str_userdata, 0, ref str_validhrs);

            int.TryParse(str_validhrs, out int_validhrs);
            int_validhrs = int_validhrs * 24;

            // The age failure and the reuse failure show the same message text.
            if (int_totalhrs > int_validhrs)
            {
                string str_message = "";
                str_message = "This Link can be used only once to set the password. If you have forgotten your password,";
                id_layouttemplate.Visible = false;
                lblMessage.Text = "<span style=\"color: #fff3b8;\">" + str_message + "</span>";
                return;
            }

            str_pwdstatus =
        "select (case when user_kid ='" + str_useremail.Replace("'", "''")
        + "' then (case when password_setdate < '" + link_date + "' then '2' else '1' end) " +
         " else '0' end) as status from portal_user " + obj_db.nolock + " where user_kid='" + str_useremail.Replace("'", "''") + "' and user_mailid='" + str_email.Replace("'", "''") + "'";

            object data = obj_db.GetSingleValue(str_pwdstatus, 0, ref str_status);
            // Only status '1' stops the page, and only when url_status is true; '2' or an empty
            // result leaves the form visible.
            if (str_status == "1" && url_status == true)
            {
                string str_message = "";
                str_message = "This Link can be used only once to set the password. If you have forgotten your password,";
                id_layouttemplate.Visible = false;
                lblMessage.Text = "<span style=\"color: #fff3b8;\">" + str_message + "</span>";
                return;
            }


        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }

    }
    /// <summary>
    /// Returns the MD5 of the input's ASCII bytes as 32 uppercase hex digits, the form that is
    /// compared with h. Characters outside ASCII become '?' before hashing, so h matches only if it
    /// was computed over the same bytes. On any exception the error is logged and an empty string
    /// is returned, which can never equal a 32-digit h.
    /// </summary>
    private string CalculateMD5Hash(string input)
    {
        StringBuilder sb = null;
        string str_hashkey = "";
        try
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // convert byte array to hex string
            sb = new StringBuilder();
            if (hash != null && hash.Length > 0)
            {
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
            }
            str_hashkey = sb.ToString();
            sb.Remove(0, sb.Length);
            sb = null;
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }

        return str_hashkey;
    }

    /// <summary>
    /// Turns an exception from updateuserpwd into -1; statuses are passed through unchanged.
    /// </summary>
    private int set_password(string str_userkid, string str_password)
    {
        int int_status = -1;
        try
        {

            int_status = updateuserpwd(str_userkid, str_password);
        }

        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        return int_status;
    }

    /// <summary>
    /// Loads the user into a separate user object on the shared obj_db and updates the password
    /// only if loading returns 0; otherwise the load status is returned. That object is disposed
    /// here, and obj_loggedinuser is not reloaded.
    /// </summary>
    private int updateuserpwd(string str_userkid, string str_password)
    {
        user obj_user = null;
        int int_status = -1;
        try
        {
            obj_user = new user();
            obj_user.db = obj_db;
            int_status = obj_user.loaduser(str_userkid);
            if (int_status == 0)
            {
                int_status = obj_user.updatepassword(str_userkid, str_password);
            }
            obj_user.Dispose();
            obj_user = null;
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex); ;
        }
        return int_status;
    }


    /// <summary>
    /// For -1 the text comes from obj_db.error.description; any other status is looked up in the
    /// language file for the logged-in user's culture.
    /// </summary>
    private string displayerror(int int_status)
    {
        string str_culture = "";
        try
        {
            if (int_status == -1)
            {
                str_culture = obj_db.error.description;
            }
            else
            {
                constants obj_constants = new constants();
                obj_constants.loadlanguage(obj_loggedinuser.userculture, obj_db.serverconfig.installdir);
                str_culture = obj_constants.getstatustext(int_status);
                obj_constants.Dispose();
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        return str_culture;
    }

    /// <summary>
    /// Changes the password in the expired and first-login cases, using the query's tenantid, kid
    /// and companyid plus the form fields. The checks run in a fixed order and stop at the first
    /// failure with a message in ErrMessage: the user exists, first login is permitted, the old
    /// password is present and correct (expired only), and the new and confirm values are present,
    /// equal and at least 6 characters. After a successful expired change a reset mail is queued,
    /// and the page redirects to login only if that returns 0; a first-login set redirects
    /// directly.
    /// </summary>
    private void change_Expirypaswd(bool bool_status)
    {
        string str_userkid = "";
        string str_oldpwd = "";
        string str_password = "";
        string str_confirmpassword = "";
        string str_tenantid = "";
        int int_status = -1;
        string str_error = "";


        string str_languageid = "";
        string notifymailid = "";
        LoginProvider obj_LoginProvider = new LoginProvider();
        string str_mailtemplateid = "";
        try
        {
            str_tenantid = Request.QueryString["tenantid"].ToString();
            str_userkid = Request.QueryString["kid"].ToString();
            str_companyid = Request.QueryString["companyid"].ToString();

            str_oldpwd = oldpwd.Text;
            str_password = newpwd.Text;
            str_confirmpassword = confirmpwd.Text;

            // The previous connection is disposed before reopening for the query's company and
            // tenant.
            if (obj_db != null)
                obj_db.Dispose();
            obj_db = new karomidb(str_companyid, getinstalleddir());
            obj_db.open(obj_db.sessionconn, obj_db.dbtype);
            obj_db.loadtenantdetails(str_tenantid);

            obj_loggedinuser = new user();
            obj_loggedinuser.db = obj_db;
            obj_loggedinuser.loaduser(str_userkid);
            // Mail id and language are copied before the existence check; they are used only for
            // the mail after a successful change.
            notifymailid = obj_loggedinuser.mailid;
            str_languageid = obj_loggedinuser.languageid;

            if (!obj_loggedinuser.ifexists)
                return;

            // A first password is set only by the user who has just signed in, or from his mailed link.
            if (setPswd && !setpwd_allowed(str_tenantid, str_userkid))
            {
                ErrMessage.Text = "<span style=\"color: #fff3b8;\"> Invalid link data </span>";
                return;
            }

            // && binds tighter than ||, so an empty old password is rejected only outside first
            // login, while a null one is rejected in every case.
            if (str_oldpwd == null || str_oldpwd == "" && !setPswd)
            {
                string str_culture = "";
                str_culture = "Please enter the old password";
                ErrMessage.Text = "<span style=\"color: #fff3b8;\">" + str_culture + "</span>";
                return;
            }

            if (!setPswd)
            {
                // Status 21 from comparing the stored password with the typed one means a
                // mismatch, and the field is cleared; any other status continues.
                int_status = obj_LoginProvider.Check_fendetecPassword(obj_loggedinuser.password.ToString(), str_oldpwd);
                if (int_status == 21)
                {
                    string str_culture = "";
                    str_culture = "Invalid old password";
                    ErrMessage.Text = "<span style=\"color: #fff3b8;\">" + str_culture + "</span>";
                    oldpwd.Text = "";
                    return;
                }
            }

            if (str_password == null || str_password == "")
            {
                string str_culture = "";
                str_culture = "Please enter a new password";
                ErrMessage.Text = "<span style=\"color: #fff3b8;\">" + str_culture + "</span>";
                return;

            }
            if (str_confirmpassword == null || str_confirmpassword == "")
            {
                string str_culture = "";
                str_culture = "Please confirm your password";
                ErrMessage.Text = "<span style=\"color: #fff3b8;\">" + str_culture + "</span>";
                return;
            }
            if (str_password != str_confirmpassword)
            {
                string str_culture = "";
                str_culture = "Password does not match";
                ErrMessage.Text = "<span style=\"color: #fff3b8;\">" + str_culture + "</span>";
                return;
            }

            if (str_password.Length < 6)
            {
                string str_culture = "";
                str_culture = "Password should have mininum 6 characters";
                ErrMessage.Text = "<span style=\"color: #fff3b8;\">" + str_culture + " </span>";
                return;
            }

            int_status = set_password(str_userkid, str_password);

            if (int_status == 0)
            {                
                // bool_status true skips both the mail and the redirect; the click handler passes
                // false.
                if (!bool_status)
                {
                    if (pswdExpired)
                    {
                        str_mailtemplateid = obj_db.serverconfig.getnodevalue("resetpasswordemailtemplateid");
                        int_status = sendmail(str_mailtemplateid, notifymailid, str_languageid);
                    }
                        
                    // Without the expired flag, int_status is still 0 from set_password, so a
                    // first login redirects. If the mail returns nonzero, no redirect happens and
                    // no message is set.
                    if (int_status == 0)
                    {
                        Response.Redirect(obj_db.serverconfig.weburi + obj_db.serverconfig.virtualfolderpath + "/login/login.aspx?&companyid=" + obj_db.serverconfig.companyid);
                    }
                }
            }
            else
            {
                // The text from displayerror is kept for every status except 59, 60 and 62, which
                // get fixed messages.
                str_error = displayerror(int_status);
                if (int_status == 62)
                {
                    str_error = "Old password(s) cannot be repeated";
                }
                else if (int_status == 59)
                {
                    str_error = "Password must contain atleast one special character";
                }
                else if (int_status == 60)
                {
                    str_error = "Password must contain atleast one upper case character";
                }
                ErrMessage.Text = "<span style=\"color: #fff3b8;\">" + str_error + "</span>";
            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
            errorlogger.logmessage(ex.Message.ToString() + "||" + ex.StackTrace.ToString());
        }
        finally
        {
            if (obj_LoginProvider != null)
                obj_LoginProvider = null;
        }
    }

    /// <summary>
    /// Allows a first-login set in one of two ways. The session may hold "tenantid/kid" for this
    /// user; for example, tenant 12 and kid 345 must match the value "12/345". Otherwise the query
    /// must carry link data whose MD5 matches h and whose user_kid and tenantID equal the query
    /// values. string.Equals(object) returns false for a missing or non-string session value.
    /// </summary>
    private bool setpwd_allowed(string str_tenantid, string str_userkid)
    {
        if ((str_tenantid + "/" + str_userkid).Equals(Session["setpwd_kid"]))
            return true;
        string str_data = Request.QueryString["data"], str_jsondata = "";
        if (string.IsNullOrEmpty(str_data))
            return false;
        new password().decodepassword(str_data, ref str_jsondata);
        if (CalculateMD5Hash(str_jsondata) != Request.QueryString["h"])
            return false;
        UserPasswordChange obj_link = JsonConvert.DeserializeObject<UserPasswordChange>(str_jsondata);
        return obj_link.user_kid == str_userkid && obj_link.tenantID == str_tenantid;
    }

    /// <summary>
    /// Runs from Page_Load in the expired case. Blank tenantid, kid or companyid sets "Invalid
    /// page" in red; otherwise it opens obj_db, loads obj_loggedinuser and sets str_culture_id. A
    /// missing parameter makes ToString throw, and that is only logged.
    /// </summary>
    private void check_UrlData(bool bool_status)
    {
        string str_tenantid = "";
        string str_userkid = "";

        try
        {
            str_tenantid = Request.QueryString["tenantid"].ToString();
            str_userkid = Request.QueryString["kid"].ToString();
            Convert.ToBoolean(Request.QueryString["passwordexpired"]);
            str_companyid = Request.QueryString["companyid"].ToString();

            if (str_tenantid == "" || str_userkid == "" || str_companyid == "")
            {
                lblMessage.Text = "<span style=\"color: red;\">Invalid page</span>";
                return;
            }

            obj_db = new karomidb(str_companyid, getinstalleddir());
            obj_db.open(obj_db.sessionconn, obj_db.dbtype);
            obj_db.loadtenantdetails(str_tenantid);

            obj_loggedinuser = new user();
            obj_loggedinuser.db = obj_db;
            obj_loggedinuser.loaduser(str_userkid);
            str_culture_id = obj_loggedinuser.userculture.ToString();
            string str_userlanguage = obj_loggedinuser.languageid;

            if (!obj_loggedinuser.ifexists)
                return;
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
    }

    /// <summary>
    /// Hides the page's Master behind a typed global_master view; the cast throws under a master
    /// page of any other type.
    /// </summary>
    public new global_master Master
    {
        get
        {
            return (global_master)base.Master;
        }
    }

    /// <summary>
    /// Builds the reset confirmation from a stored HTML template. The sender is the configured
    /// mailsendor, or else the admin user's mail id. The body is read by template id, and its
    /// placeholders such as {CONTENT} are replaced with fixed English text. The message is queued
    /// through add rather than sent here, and add's status is returned; an empty template throws,
    /// which is logged and gives -1.
    /// </summary>
    private int sendmail(string str_mailtemplateid, string str_mailid, string str_languageid)
    {
        user obj_usr = null;
        string senderemail = "";
        string str_subject = "";
        string str_body = "";
        string str_mailbody = "";
        int int_status = -1;
        try
        {
            senderemail = obj_db.serverconfig.mailsendor;

            getadminuser(out obj_usr);
            if (senderemail == "" || senderemail == null)
            {
                senderemail = obj_usr.mailid;
            }
            string str_bodytext = "select message_body from portal_msg_email_template with(nolock) where template_id='" + str_mailtemplateid + "'";
            obj_db.GetSingleValue(str_bodytext, 0, ref str_mailbody);
            // TrimEnd with an empty array trims whitespace, so a template made only of whitespace
            // counts as empty.
            if (str_mailbody == null || str_mailbody.TrimEnd(new char[] { }) == "")
            {
                throw new Exception("template data is empty. Check the email template");
            }

            str_subject = "Reset Password";
            // str_body starts empty, so it holds just this fragment, which is placed at {CONTENT}.
            str_body += "<br/><b>Your password has been reset successfully </b><br/><br/>&nbsp;&nbsp";
            str_mailbody = str_mailbody.Replace("{DEAR_USER}", "Dear User,");
            str_mailbody = str_mailbody.Replace("{CONTENT}", str_body);
            str_mailbody = str_mailbody.Replace("{FREE_TOCONTACT}", "Please feel free to contact us at");
            str_mailbody = str_mailbody.Replace("{FURTHER_HELP}", "if you need further help.");
            str_mailbody = str_mailbody.Replace("{HELPLINK}", "Please click here for accessing ManageArtworks Help Center");

            email obj_email = new email();
            obj_email.db = obj_db;
            obj_email.loggedinuser = obj_usr;
            string str_mailsendid = "";
            int_status = add(str_mailid, str_subject, str_mailbody, senderemail, "", "", "", out str_mailsendid);
            obj_email.Dispose();
            obj_usr.Dispose();
            obj_usr = null;

        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        return int_status;
    }

    /// <summary>
    /// Queues an email by calling the msg_addEmail procedure in the data database with a positional
    /// parameter list. Null arguments become empty strings, and single quotes are doubled in every
    /// caller-supplied value. str_mailid is set from getuniquenumber before the procedure runs, so
    /// it is returned even if that call fails.
    /// </summary>
    public int add(string str_ito, string str_isubject, string str_ibody, string str_ifrom, string str_icc, string str_ibcc, string str_iobjectxml, out string str_mailid)
    {
        str_mailid = string.Empty;
        int int_status = -1;
        string str_to = str_ito;
        string str_subject = str_isubject;
        string str_body = str_ibody;
        string str_from = str_ifrom;
        string str_cc = str_icc;
        string str_bcc = str_ibcc;
        string str_objectxml = str_iobjectxml;

        if (str_to == null)
            str_to = "";
        if (str_subject == null)
            str_subject = "";
        if (str_body == null)
            str_body = "";
        if (str_from == null)
            str_from = "";
        if (str_cc == null)
            str_cc = "";
        if (str_bcc == null)
            str_bcc = "";
        if (str_objectxml == null)
            str_objectxml = "";

        string str_params = string.Empty;
        try
        {
            str_mailid = glbfunctions.getuniquenumber(obj_db.serverconfig.getnodevalue("primaryuser"));
            // The values follow msg_addEmail's positional order: id, to, from, cc, bcc, subject,
            // body, an empty value, 1, 0, object XML and tenant id. Subject and body are N''
            // literals so that Unicode text survives.
            str_params = "'" + str_mailid + "','" + str_to.Replace("'", "''") + "','" + str_from.Replace("'", "''") + "','" + str_cc.Replace("'", "''") + "','" + str_bcc.Replace("'", "''") + "',N'" + str_subject.Replace("'", "''") + "',N'" + str_body.Replace("'", "''") + "','',1,0,'" + str_objectxml.Replace("'", "''") + "','" + obj_db.tenantid + "'";
            int_status = obj_db.ExecuteProcedure(obj_db.datadb + "msg_addEmail", str_params);
        }
        catch (Exception ex)
        {
            obj_db.logerror(ex, "Fendetec.Mesaging.email.add", "");
        }
        return int_status;
    }

    /// <summary>
    /// Loads the admin user on obj_db into obj_usr and returns loadadmin's status, or -1 after an
    /// exception. An exception raised after construction still hands back a non-null obj_usr.
    /// </summary>
    private int getadminuser(out user obj_usr)
    {
        obj_usr = null;
        int int_status = 0;
        try
        {
            obj_usr = new user();
            obj_usr.db = obj_db;
            int_status = obj_usr.loadadmin();
        }
        catch (Exception ex)
        {
            int_status = -1;
            obj_db.logerror(ex, "login/forgetpassword.aspx", "");
        }
        return int_status;
    }

    /// <summary>
    /// Scans the query string keys in order and compares each with str_name using case-sensitive
    /// equality.
    /// </summary>
    private bool keyexists(string str_name)
    {
        for (int i = 0; i < Request.QueryString.Keys.Count; i++)
        {
            if (Request.QueryString.Keys[i].ToString() == str_name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Installation directory passed to every karomidb constructor on this page.
    /// </summary>
    private string getinstalleddir()
    {
        return glbfunctions.karomienterprisedirectory();
    }

    /// <summary>
    /// Runs at the end of every request and disposes whichever connection and user the fields
    /// currently hold, then clears the fields.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        if (obj_db != null)
        {
            obj_db.Dispose();
            obj_db = null;
        }
        if (obj_loggedinuser != null)
        {
            obj_loggedinuser.Dispose();
            obj_loggedinuser = null;
        }
    }

    /// <summary>
    /// Inserts one unread notification row (view_Status 0) stamped with the database's getdate().
    /// The action's enum value goes into notification_id, moduleid into moduletype and moduleName
    /// into modulename. Blank ids are logged but the insert still runs. Returns Execute's status,
    /// or -1 after a logged exception.
    /// </summary>
    private static int SetNotificationAction(string userkid, string str_fileid, NotificationActions action, ref karomidb obj_db, string moduleName, string moduleid)
    {
        string str_query = "";
        DateTime datetimeNow = System.DateTime.Now;
        int int_status = -1;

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
            str_query = "insert into artwork_notification (notification_id,notification_Time,objectid,userkid,view_Status,moduletype,modulename) values(" + (int)action + ",getdate(),'" + str_fileid + "','" + userkid + "',0,'" + moduleid + "','" + moduleName + "')"; 
            int_status = obj_db.Execute(str_query);
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }

        return int_status;
    }
    #endregion
}
