/*
 * Handles a forgotten-password request for an email address. loaddefaultmethods finds the user's
 * tenant, loads the tenant context and the user, and then either takes the security-question path
 * or checks the account state and sends a reset mail. The reset mail holds a link whose data
 * parameter is an encrypted JSON payload (user, email, tenant, time, language) and whose h
 * parameter is an MD5 hex of that payload. The mail body comes from a stored template with
 * placeholders filled from the login language file and is queued through the messaging email
 * class. Status codes pass back up the chain, and user-facing text comes out through out
 * parameters.
 */
namespace Fendetec.Version5.Forgetpassword
{
    public class Forgetpassword
    {
        private Fendetec.Util.karomidb obj_db;
        /// <summary>
        /// Language strings for the login pages; the object is recreated in loaddefaultmethods and
        /// again in both sendmail methods, each time for the current locale.
        /// </summary>
        private Fendetec.Util.language obj_language;
        public Fendetec.Util.karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }

        private bool IsDisposed = false;

        public Forgetpassword()
        {
        }
        /// <summary>
        /// Returns a status code and sets str_Message to user-facing text: "success" when the mail
        /// is queued or a security question applies, otherwise the localized reason.
        /// </summary>
        public int loaddefaultmethods(string emailid, out string str_Message)
        {
            string str_mailid = "";
            string str_tenantid = "";
            string retutnmessage = "success";
            int intstatus = -1;
            bool boolsecurityquestion = false;
            Fendetec.Security.user obj_user = null;
           
            // get user Id by email from portal_user
            str_mailid = emailid;
            obj_language = new Fendetec.Util.language("login_lang", obj_db.serverconfig.installdir + "\\login\\language\\", obj_db.locale);
            
            // The status of this lookup is overwritten by the user load below; only the tenant id
            // it returns is used.
            intstatus = gettenantid(str_mailid, out str_tenantid);
            obj_user = new Fendetec.Security.user();
            // Tenant details are loaded only when a tenant id was found; otherwise the user lookup
            // runs with the db context as it already is.
            if (str_tenantid != "" && str_tenantid != null)
            {
                obj_db.loadtenantdetails(str_tenantid);
            }
            obj_user.db = obj_db;
            intstatus = obj_user.loadbymailid(emailid);
            // Status 27 is passed to displayerror only to build a message; str_Message is then set
            // straight from the language file, and the method returns displayerror's status, which
            // is -1.
            if (obj_user.ifexists == false)
            {
                intstatus = 27;
                intstatus = displayerror(intstatus, out retutnmessage);
                str_Message = obj_language.getvalue("FORGETPWD_COULDNOTFINDUSER");
                obj_user.Dispose();
                obj_user = null;
                return intstatus;
            }
            // A user with a non-blank security question goes down the question path, which returns
            // 0 with the message "success"; only users without one get a reset mail.
            if (obj_user.securityquestion.Trim() != "" && obj_user.securityquestion.Trim() != null)
            {
                boolsecurityquestion = true;
            }
            
            intstatus = 0;
            if (boolsecurityquestion)
            {
                setsecurityquestion(ref obj_user);
            }
            else
            {
                intstatus = sendmail(ref obj_user, str_mailid, out retutnmessage);
            }
            str_Message = retutnmessage;
            return intstatus;

        }
        /// get tenant id by email id from portal_user
        public int gettenantid(string str_mailid, out string str_tenantid)
        {
            str_tenantid = "";
            string str_sql = "";
            int intstatus = -1;
            try
            {
                // Matches the user's own language row when language_id is set, and otherwise the
                // server's default locale row, so a user with either a valid or a blank language
                // still returns a row. The email's quotes are doubled before insertion.
                str_sql = "select portal_user.tenant_id from "+obj_db.sessiondb+"portal_user portal_user "+obj_db.nolock+"  inner join "+obj_db.defaultdb+"portal_languages portal_languages "+obj_db.nolock+" " +
                    " on  portal_user.user_mailid='" + str_mailid.Replace("'","''") + "' and ((portal_user.language_id is not null and portal_user.language_id<>'' and portal_user.language_id=portal_languages.locale_id) "+
                    " or ((portal_user.language_id is null or portal_user.language_id='') and portal_languages.locale_id = '"+obj_db.serverconfig.localeid+"'))";
                // Takes column 0 of the first row; on an exception the error is logged and the
                // tenant id stays "".
                intstatus = obj_db.GetSingleValue(str_sql, 0, ref str_tenantid);
            }
            catch (System.Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                
            }
            return intstatus;
        }

        /// <summary>
        /// Looks up the status text for the given code, except that code 27 uses the "could not
        /// find user" language string. The returned status is -1 on both paths, so callers get the
        /// text only through str_msg.
        /// </summary>
        private int displayerror(int int_status, out string str_msg)
        {
            int int_ret = -1;
            string str_errortext = "error";
            try
            {
                Fendetec.Security.constants obj_constants = new Fendetec.Security.constants();
                obj_constants.loadlanguage(obj_db.locale, obj_db.serverconfig.installdir);
                //get error message
                str_errortext = obj_constants.getstatustext(int_status);
                if (int_status == 27)
                {
                    str_errortext = obj_language.getvalue("FORGETPWD_COULDNOTFINDUSER");
                }
                obj_constants.Dispose();
                str_msg = str_errortext;

            }
            catch (System.Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
                int_ret = -1;
                str_msg = str_errortext;

            }
            return int_ret;
        }

        /// <summary>
        /// Loads the question list and scans it for rows whose first column equals the user's
        /// stored question id, reading the question text from the second column.
        /// </summary>
        private void setsecurityquestion(ref Fendetec.Security.user obj_user)
        {
            bool isselected = true;
            System.Data.DataSet obj_ds = null;
            //get list of questions
            getsecurityquestionds(out obj_ds);
            if (obj_ds != null && obj_ds.Tables[0].Rows.Count > 0)
            {
                for (int introw = 0; introw < obj_ds.Tables[0].Rows.Count; ++introw)
                {
                    if (obj_ds.Tables[0].Rows[introw][0].ToString() == obj_user.securityquestion)
                    {
                        string strquestion = obj_ds.Tables[0].Rows[introw][1].ToString();
                        isselected = false;
                    }
                }
            }
        }


        /// <summary>
        /// A temporary user object with the shared db fills the dataset; the caller receives null
        /// when getquestiondataset leaves it unset.
        /// </summary>
        private void getsecurityquestionds(out System.Data.DataSet obj_questionds)
        {
            obj_questionds = null;

            Fendetec.Security.user obj_user = new Fendetec.Security.user();
            obj_user.db = obj_db;
            obj_user.getquestiondataset(ref obj_questionds);

            obj_user.Dispose();
            return;
        }
        /// <summary>
        /// The order of the checks decides which state is reported. A user with isactivated 1 and
        /// userlocked 3 fails the first test and is reported as locked; isactivated 2 wins over a
        /// lock; isactivated 0 with userlocked 3 is also reported as locked. Any other combination
        /// goes to displayerror with -1.
        /// </summary>
        private int sendmail(ref Fendetec.Security.user obj_user, string str_mailid, out string ErrMsg)
        {
            int intstatus = -1;
            obj_language = new Fendetec.Util.language("login_lang", obj_db.serverconfig.installdir + "\\login\\language\\", obj_db.locale);
            string sessidparam = "";
            if (obj_user.isactivated == 1 && obj_user.userlocked != 3)
            {
                intstatus = startprocess(str_mailid, ref obj_user);
                ErrMsg = "success";
            }
            else if (obj_user.isactivated == 2)
            {
                intstatus = Constants.staterr_user_deactivated;
                ErrMsg = obj_language.getvalue("FORGETPWD_USERDEACTIVATED");
            }
            else if (obj_user.userlocked == 3)
            {
                intstatus = Constants.staterr_user_locked;
                ErrMsg = obj_language.getvalue("FORGETPWD_USERLOCKED");
            }
            else if (obj_user.isactivated == 0)
            {
                intstatus = Constants.staterr_user_inactive;
                ErrMsg = obj_language.getvalue("FORGETPWD_USERINACTIVE");
            }
            else
            {
                intstatus = displayerror(intstatus, out sessidparam);
                ErrMsg = sessidparam;
            }
            return intstatus;

        }

        /// <summary>
        /// Collects values from the loaded user and the db context and forwards them to the
        /// five-argument sendmail; returns that status, or -1 if any step throws, after logging.
        /// </summary>
        private int startprocess(string str_mailid, ref Fendetec.Security.user obj_user)
        {
            string strmailid = "";
            string strppassword = "";
            string str_fromaddress = "";
            string str_fromname = "";
            string str_toname = "";
            string str_password = "";
            string companyid = "";
            int intstatus = -1;
            string str_userkid = "";
            string str_languageid = "";
            try
            {
                obj_db.getpassword(obj_user.password, ref strppassword);
                strmailid = obj_user.lastname;
                companyid = obj_db.companyid;
                str_toname = "'" + strppassword + "'";
                str_userkid = obj_user.user_kid;
                str_languageid = obj_user.languageid;
                intstatus = sendmail(str_mailid, strmailid, str_toname, str_userkid, str_languageid);

            }
            catch (System.Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);

            }
            return intstatus;
        }

        /// <summary>
        /// Builds the reset link and mail body and queues the email; returns the queue status, or
        /// the last status set before an exception, which is logged.
        /// </summary>
        private int sendmail(string str_mailid, string str_lastname, string str_password, string str_userkid,string str_languageid)
        {

            Fendetec.Security.user objprimaryuser = null;
            string str_fromaddress = "";
            string str_toname = "";
            string str_message = "";
            string link = "";
            string companyid = obj_db.companyid;
            string str_msgobj = "";
            string str_mailbody = "";
            string passwordenc = "";
            string str_templatemsg = "";
            string str_encrypteddatavalue = "";
            int intstatus = -1;
            try
            {
                str_fromaddress = obj_db.serverconfig.mailsendor;
                getadminuser(out objprimaryuser);
                // The configured sender address takes priority; the admin user's address is used
                // only when no sender is configured.
                if (str_fromaddress == "" || str_fromaddress == null)
                {
                    str_fromaddress = objprimaryuser.mailid;
                }

                // The variable is reused to hold the template query, and later the encrypted
                // payload.
                str_encrypteddatavalue = "select message_body from portal_msg_email_template with(nolock) where template_id='" + Constants.karomiserver_id_resetpasswordmailtemplate.Trim() + "'";
                intstatus = obj_db.GetSingleValue(str_encrypteddatavalue, 0, ref str_templatemsg);
                obj_language = new Fendetec.Util.language("login_lang", obj_db.serverconfig.installdir + "\\login\\language\\", obj_db.locale);
                //if template is null or empty, stop here
                if (str_templatemsg == null || str_templatemsg.TrimEnd() == "")
                {
                    // The throw is caught by this method's own catch, so an empty template ends
                    // the send with the template query's status and a log entry.
                    throw new System.Exception("template data is empty. Check the email template");
                }
                // The payload carries the request time (link_date), so every request produces a
                // different payload and hash.
                string strinput = Newtonsoft.Json.JsonConvert.SerializeObject(new Fendetec.Artwork.UserPasswordChange() {
                    user_kid = str_userkid,
                    user_emailID = str_mailid,
                    tenantID = obj_db.serverconfig.tenantid,
                    link_date = System.DateTime.Now,
                    id=str_languageid
                });
                //Generate encrypted data
                Fendetec.Security.password objpassword = new Fendetec.Security.password();
                // createpassword writes the encrypted form of the JSON into
                // str_encrypteddatavalue, which becomes the data parameter.
                objpassword.createpassword(strinput, ref str_encrypteddatavalue);
                //Generated hashing data for validation
                string strhashdata = CalculateMD5Hash(strinput);
                // Example link shape: weburi + virtualfolderpath +
                // /login/Resetpassword.aspx?data=<url-encoded ciphertext>&h=<32 hex
                // chars>&companyid=<id>. The hash is plain hex, so it needs no URL encoding.
                link += obj_db.serverconfig.weburi + obj_db.serverconfig.virtualfolderpath + "/login/Resetpassword.aspx?data=";
                link += System.Web.HttpUtility.UrlEncode(str_encrypteddatavalue);
                link += "&h=" + strhashdata;
                link += "&companyid=" + companyid;
                str_msgobj = obj_language.getvalue("RESETPWD_RESETPWDLINK");
                string str_resetpwd= obj_language.getvalue("RESETPWD_BUTTONTEXT");
                str_message += "<br/><b>" + obj_language.getvalue("RESETPWD_LINKTORESETPWD") + " </b>&nbsp;<a href=\"" + link + "\"><u>"+ str_resetpwd + "</u></a>";
                // Each placeholder is replaced by exact, case-sensitive match; a placeholder
                // missing from the template is skipped, and one spelled differently stays in the
                // mail as literal text.
                str_templatemsg = str_templatemsg.Replace("{DEAR_USER}", obj_language.getvalue("MAILTEMP_DEARUSER"));
                str_templatemsg = str_templatemsg.Replace("{CONTENT}", str_message);
                str_templatemsg = str_templatemsg.Replace("{FREE_TOCONTACT}", obj_language.getvalue("MAILTEMP_FOOTER_FEELFREE"));
                str_templatemsg = str_templatemsg.Replace("{FURTHER_HELP}", obj_language.getvalue("MAILTEMP_FOOTER_FURTHERHELP"));
                str_templatemsg = str_templatemsg.Replace("{HELPLINK}", obj_language.getvalue("MAILTEMP_FOOTER_CLICKLINK"));
                Fendetec.Messaging.email obj_email = new Fendetec.Messaging.email();
                obj_email.db = obj_db;
                obj_email.loggedinuser = objprimaryuser;
                
                // The admin user acts as the logged-in sender for the queued mail; the subject is
                // the RESETPWD_RESETPWDLINK language string.
                intstatus= obj_email.add(str_mailid, str_msgobj, str_templatemsg, str_fromaddress, "", "", "", ref str_toname);
                obj_email.Dispose();
                objprimaryuser.Dispose();
                objprimaryuser = null;

            }
            catch (System.Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e);
               

            }
            return intstatus;
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input and writes each of the 16 bytes as two uppercase hex
        /// digits, giving 32 characters; for example, byte 0x0A becomes "0A". ASCII turns any
        /// non-ASCII character into '?', so anything comparing against this hash has to encode the
        /// same way.
        /// </summary>
        private string CalculateMD5Hash(string input)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();        
        }

        /// <summary>
        /// Loads the admin user on the shared db; on an exception the status is -1 and obj_usr may
        /// still hold a partly loaded user object.
        /// </summary>
        private int getadminuser(out Fendetec.Security.user obj_usr)
        {
            obj_usr = null;
            int intstatus = 0;
            try
            {
                obj_usr = new Fendetec.Security.user();
                obj_usr.db = obj_db;
                intstatus = obj_usr.loadadmin();
            }
            catch (System.Exception e)
            {
                intstatus = -1;
                obj_db.logerror(e, "login/forgetpassword.aspx", "");
            }


            return intstatus;
        }
              
        /// <summary>
        /// Reads the subject and message from the EmailPassword element of forgotpassword.xml under
        /// the install folder; both stay "" when the file is missing or empty, and a missing node
        /// throws inside the try and is logged.
        /// </summary>
        private void getmaildetails(out string str_subject, out string str_message)
        {
            str_subject = "";
            str_message = "";
            string toname = "";
            string fullpath = "";
            try
            {
                fullpath = obj_db.serverconfig.installdir + "user\\confirm\\forgotpassword.xml";
                if (System.IO.File.Exists(fullpath))
                {
                    toname = getxmlfromfile(fullpath);
                    if (toname != "")
                    {
                        System.Xml.XmlDocument obj_xmldoc = new System.Xml.XmlDocument();
                        // With no resolver, the parser does not fetch external DTDs or entities
                        // while loading.
                        obj_xmldoc.XmlResolver = null;
                        obj_xmldoc.LoadXml(toname);
                        str_subject = obj_xmldoc.SelectSingleNode("//EmailPassword/Subject").InnerText;
                        str_message = obj_xmldoc.SelectSingleNode("//EmailPassword/Message").InnerText;
                        obj_xmldoc = null;

                    }

                }

            }
            catch (System.Exception e)
            {

                Fendetec.Util.errorlogger.logerror(e);

            }

        }

        /// <summary>
        /// Returns the whole file text, or "" when reading throws.
        /// </summary>
        private string getxmlfromfile(string str_filename)
        {
            string str_temp = "";

            try
            {
                System.IO.StreamReader obj_sreader = new System.IO.StreamReader(str_filename);
                str_temp = obj_sreader.ReadToEnd();
                obj_sreader.Close();
                obj_sreader.Dispose();

            }
            catch (System.Exception e)
            {

                Fendetec.Util.errorlogger.logerror(e);

            }

            return str_temp;
        }

        /// <summary>
        /// Queues one email row through the msg_addEmail procedure and returns its status; -1 means
        /// an exception occurred before the procedure returned.
        /// </summary>
        public int add(string str_ito, string str_isubject, string str_ibody, string str_ifrom, string str_icc, string str_ibcc, string str_iobjectxml, out string str_mailid)
        {
            str_mailid = string.Empty;
            int intstatus = -1;
            string str_to = str_ito;
            string str_subject = str_isubject;
            string str_body = str_ibody;
            string str_from = str_ifrom;
            string str_cc = str_icc;
            string str_bcc = str_ibcc;
            string str_objectxml = str_iobjectxml;
            // Null inputs become empty strings so the Replace calls below never run on null.
            if (str_to == null)
            {
                str_to = "";
            }
            if (str_subject == null)
            {
                str_subject = "";
            }
            if (str_body == null)
            {
                str_body = "";
            }
            if (str_from == null)
            {
                str_from = "";
            }
            if (str_cc == null)
            {
                str_cc = "";
            }
            if (str_bcc == null)
            {
                str_bcc = "";
            }
            if (str_objectxml == null)
            {
                str_objectxml = "";
            }
            string str_param = string.Empty;
            try
            {
                // The id is generated before the insert and stays in str_mailid even if the
                // procedure then fails.
                str_mailid = Fendetec.Util.glbfunctions.getuniquenumber(obj_db.serverconfig.getnodevalue("primaryuser"));

                // Quotes are doubled in every value; subject and body are sent as N'' literals so
                // non-ASCII text survives, and the fixed values '',1,0 fill the procedure's
                // positional parameters between body and object xml.
                str_param = "'" + str_mailid + "','" + (str_to.Replace("'", "''")) + "','" + (str_from.Replace("'", "''")) + "','" + (str_cc.Replace("'", "''")) + "','" + (str_bcc.Replace("'", "''")) + "',N'" + (str_subject.Replace("'", "''")) + "',N'" + (str_body.Replace("'", "''")) + "','',1,0,'" + (str_objectxml.Replace("'", "''")) + "','" + obj_db.tenantid + "'";
                intstatus = obj_db.ExecuteProcedure(obj_db.datadb + "msg_addEmail", str_param);
                if (intstatus != 0)
                {
                    return intstatus;
                }
            }
            catch (System.Exception e)
            {
                obj_db.logerror(e, "Fendetec.Mesaging.email.add", "");
            }
            return intstatus;
        }

        /// <summary>
        /// Only the explicit Dispose path clears obj_db and sets IsDisposed; the finalizer's false
        /// call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    obj_db = null;       
                    IsDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~Forgetpassword()
        {
            Dispose(false);
        }
    }
}
