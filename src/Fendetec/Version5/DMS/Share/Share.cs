/*
 * Shares DMS file versions with a list of email recipients by recording one share link per
 * recipient and version, then queuing one HTML email per recipient that lists those links.
 * CreateFileLink drives the work: for each version it loads the file, derives two encrypted tokens
 * with GetTransitionId, looks up the asset type name with GetAssetType and inserts an
 * artwork_sharelink row. It then fills the stored email template through BuildMailTemplate, which
 * hands the message to add for queuing. The db and loggedinuser properties must be set before any
 * call, since every step reads them.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;

using Fendetec;
using Fendetec.DMS;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Version5.Application;
using Fendetec.DMS.SqlStorage;
using System.Security.Cryptography;

namespace Fendetec.Version5.DMS.Share
{
    /// <summary>
    /// Holds no setup of its own; callers assign db and loggedinuser after construction, and the
    /// instance then carries them through every query, stored-procedure call and error log.
    /// </summary>
    public class Share
    {
        #region ------------------------Member Variables --------------
        Fendetec.Util.karomidb obj_db = null;
        Fendetec.Security.user obj_loggedinuser = null;
        /// <summary>
        /// Assigned afresh on each BuildMailTemplate call, so it holds the text resources for the
        /// culture of the user sending the most recent email.
        /// </summary>
        Fendetec.Util.language obj_language = null;
        private bool IsDisposed = false;
        #endregion ------------------------Member Variables --------------

        #region --------------------- Constructor and Destructors -----------------
        public Share()
        { }
        #endregion --------------------- Constructor and Destructors -----------------
        #region -------------------------- Properties ----------------

        public Fendetec.Util.karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }

        public Fendetec.Security.user loggedinuser
        {
            get { return obj_loggedinuser; }
            set { obj_loggedinuser = value; }
        }

        
        #endregion -------------------------- Properties ----------------
        /// <summary>
        /// Derives a token by encrypting str_kid with TripleDES in ECB mode and PKCS7 padding,
        /// keyed by the 16-byte MD5 hash of the UTF-8 package id. For example, a 20-byte tenant id
        /// pads to 24 bytes and comes out as 32 Base64 characters. It returns 0 on success; on
        /// failure it logs the error and returns -1 with the token left empty.
        /// </summary>
        private int GetTransitionId(string str_kid, string str_packageid, out string str_transactionid)
        {
            int returnval = -1;
            str_transactionid = "";
            string str_packageidInKey = "";

            MD5CryptoServiceProvider objMD5CryptoService = null;
            TripleDESCryptoServiceProvider tdesProvider = null;

            try
            {
                str_packageidInKey = str_packageid;
                byte[] results;
                System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
                objMD5CryptoService = new MD5CryptoServiceProvider();
                // MD5 yields 16 bytes, a length TripleDES accepts as a key, so any package id
                // string becomes a usable key.
                byte[] keyByte = objMD5CryptoService.ComputeHash(utf8.GetBytes(str_packageidInKey));
                tdesProvider = new TripleDESCryptoServiceProvider();
                tdesProvider.Key = keyByte;
                tdesProvider.Mode = System.Security.Cryptography.CipherMode.ECB;
                tdesProvider.Padding = PaddingMode.PKCS7;
                byte[] TDESKey = utf8.GetBytes(str_kid);
                results = tdesProvider.CreateEncryptor().TransformFinalBlock(TDESKey, 0, TDESKey.Length);
                str_transactionid = Convert.ToBase64String(results);
                returnval = 0;

            }
            catch (Exception er)
            {
                Fendetec.Util.errorlogger.logerror(er, " Fendetec.Global.gettransactionid");
            }
            finally
            {
                tdesProvider.Clear();
                objMD5CryptoService.Clear();
            }
            return returnval;
        }
        /// <summary>
        /// Returns -1 when emailId is empty or any step throws, and otherwise the result of
        /// BuildMailTemplate for the last recipient. An exception stops the remaining recipients,
        /// but rows and emails already written for earlier ones stay.
        /// </summary>
        public int CreateFileLink(List<string> fileVersions, List<string> emailId, string applicationId)
        {
            int returnValue = -1;
            string str_AssetType = string.Empty;

            string str_userlisthtmlout = "";
            string str_externalurlout = "";
            string str_usemail = "";

            string str_selectsql = "";
            string str_emailtemplateout = "";

            string str_linkid = "";

            string str_versionid = "";
            string str_objecttype = "";

            string str_transactionid;
            string str_packageid;
            string str_transitionlinkid;


            try
            {
                foreach (string userEmail in emailId)
                {
                    str_usemail = userEmail;

                    // One parent link id per recipient groups all of that recipient's rows in
                    // artwork_sharelink.
                    str_linkid = Fendetec.Util.glbfunctions.getuniquenumber(loggedinuser.user_kid);

                    // An empty fileVersions list still sends each recipient an email, but with no
                    // links in it.
                    for (int cnt = 0; cnt < fileVersions.Count; cnt++)
                    {
                        str_versionid = fileVersions[cnt];

                        Fendetec.DMS.SqlStorage.sqlfileversion objfversion = new sqlfileversion();
                        objfversion.db = db;
                        objfversion.loggedinuser = loggedinuser;
                        objfversion.load(str_versionid);

                        string strFileId = objfversion.fileid;
                        string strVersionTitle = objfversion.versiontitle;

                        // Each version gets a fresh package id per recipient, so no two recipients
                        // share a link id, and the same id also keys both tokens below.
                        str_packageid = Fendetec.Util.glbfunctions.getuniquenumber(loggedinuser.user_kid);

                        // The return codes are ignored; if encryption fails the token stays empty
                        // and the link is still built and stored.
                        GetTransitionId("", str_packageid, out str_transactionid);
                        GetTransitionId(obj_db.tenantid, str_packageid, out str_transitionlinkid);

                        str_objecttype = "file";

                        GetAssetType(strFileId, applicationId, out str_AssetType);

                        // The stored URL carries the file id and version id with object type 2002,
                        // while the emailed link below carries only the encrypted tokens and the
                        // package id.
                        string str_externalurl = "/fendetec/dms/anonymousviewcontent.aspx?oid="
                            + strFileId
                            + "&fileversionid="
                            + str_versionid
                            + "&otype=2002";

                        string encryptedlink = obj_db.serverconfig.weburi
                                                + "/fendetec/dms/resolve.aspx?kid=" + "ANONYMOUS" + "&tdid=" + str_transactionid
                                                + "&linkid=" + str_packageid + "&teid=" + str_transitionlinkid + "&companyid=" + db.companyid;

                        // The asset type and version title are HTML-encoded before they go into
                        // the anchor text; the link's href is left as it is.
                        str_userlisthtmlout += "<br> <a href=" + encryptedlink + ">" + " " + System.Net.WebUtility.HtmlEncode(str_AssetType) + " " + str_objecttype + " - " + System.Net.WebUtility.HtmlEncode(strVersionTitle) + "</a><br>";

                        // Single quotes in each value are doubled so they stay inside SQL string
                        // literals.
                        str_selectsql = "insert into artwork_sharelink (parent_link_id,link_id,link_userid,link_createdby,object_id,link_url) values('"
                            + (str_linkid ?? "").Replace("'", "''") + "','" + (str_packageid ?? "").Replace("'", "''") + "','"
                            + (obj_loggedinuser.user_kid ?? "").Replace("'", "''") + "','" + (obj_loggedinuser.lastname ?? "").Replace("'", "''") + "','"
                            + (strFileId ?? "").Replace("'", "''") + "','" + str_externalurl.Replace("'", "''") + "')";
                        // Overwritten by the email result after the loop, so a failed insert only
                        // shows in the return value if a later step throws.
                        returnValue = obj_db.Execute(str_selectsql);
                    }
                    //Email Template -Start
                    str_selectsql = "select message_body from portal_msg_email_template with(nolock) where template_id='0011T272F27A78OUVABEG5WG0SMXWG'";
                    obj_db.GetSingleValue(str_selectsql, 0, ref str_emailtemplateout);
                    // A missing or blank template throws, which skips the email and every later
                    // recipient.
                    if (str_emailtemplateout == null || str_emailtemplateout.TrimEnd() == "")
                        throw new Exception("template data is empty. Check the email template");

                    returnValue = BuildMailTemplate(str_emailtemplateout, str_usemail, str_userlisthtmlout, str_externalurlout);
                    // Cleared so the next recipient's email lists only the links created for that
                    // recipient.
                    str_userlisthtmlout = string.Empty;
                    //Email Template - End

                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                returnValue = -1;
            }
            return returnValue;

        }

        /// <summary>
        /// Resolves the primary content form for the application, then reads assetversionname from
        /// that form's data table for the given file. The name of the table to join is built from
        /// the form name. If the settings or the form are not found, the name stays empty and the
        /// query names the table f__v1. Bin-flagged files are excluded by the join.
        /// </summary>
        private int GetAssetType(string fileId, string applicationId, out string assetType)
        {
            int returnValue = -1;
            assetType = string.Empty;
            string assetSql = string.Empty;
            string contentFormVersionId = string.Empty;
            string contentFormVersionName = string.Empty;

            Fendetec.Version5.Application.applicationsetting objappsetting = new Fendetec.Version5.Application.applicationsetting();

            try
            {
                // A blank application id throws here and is logged. The out value stays empty, and
                // the caller then shows no type in the link text.
                if (string.IsNullOrWhiteSpace(applicationId))
                {
                    throw new Exception("Application Id Empty");
                }

                objappsetting.db = db;
                objappsetting.loggedinuser = loggedinuser;
                objappsetting.loadbyapplicationid(applicationId);
                if (objappsetting.ifexists)
                {
                    contentFormVersionId = objappsetting.primaryContentFormVersionId;
                    Fendetec.Forms.formversion objform = new Fendetec.Forms.formversion();
                    objform.db = db;
                    objform.loggedinuser = loggedinuser;
                    objform.load(contentFormVersionId);
                    if (objform.ifexists)
                    {
                        contentFormVersionName = objform.formname;
                    }
                }

                // The obj_db.datadb prefix and the obj_db.nolock hint are put in front of and
                // after every table from the main data store.
                assetSql = "select f_" + contentFormVersionName + "_v1.assetversionname from " + obj_db.datadb +
                                " kb_repository " + obj_db.nolock + " inner join " + obj_db.datadb +
                                " kb_folder " + obj_db.nolock + " on kb_repository.repository_id = kb_folder.repository_id inner join " + obj_db.datadb +
                                " kb_file " + obj_db.nolock + " on kb_folder.folderid=kb_file.folderid and kb_file.binflag=0 inner join " + obj_db.datadb +
                                " kb_contenttypes " + obj_db.nolock + " on kb_file.content_typeid=kb_contenttypes.content_typeid inner join " + obj_db.datadb +
                                " kb_contentdatalink " + obj_db.nolock + " on kb_contentdatalink.item_id=kb_file.fileid inner join " + obj_db.datadb +
                                " form_data_master " + obj_db.nolock + " on kb_contentdatalink.master_id=form_data_master.master_id inner join " +
                                "f_" + contentFormVersionName + "_v1 " + obj_db.nolock + " on form_data_master.form_data_id=f_" + contentFormVersionName + "_v1.form_data_id" +
                                " where kb_file.fileid ='" + (fileId ?? "").Replace("'", "''") + "'";

                obj_db.GetSingleValue(assetSql, 0, ref assetType);

                return returnValue;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                return returnValue = -1;
            }
        }

        private int BuildMailTemplate(string emailTemplate, string emailId, string shareLinkUrl, string userMessage)
        {

            // Loads the DMS language file from the install directory for the sender's culture, so
            // each text from getvalue follows that user's language.
            obj_language = new Fendetec.Util.language("dms_lang", obj_db.serverconfig.installdir + "\\languages\\dms\\", loggedinuser.userculture);
            int returnValue = -1;
            string str_title = string.Empty;
            string str_emailBody = string.Empty;
            string strKeyFileShared = obj_language.getvalue("SHARE_FILESSHAREDBY");
            string strForViewMaMessage = obj_language.getvalue("SHARE_VIAMAMSG");
            string strClickLinkToDownloadFile = obj_language.getvalue("SHARE_CLINKLINKDOWNLOADFILE");

            try
            {
                // Builds the body from the sender's last name, the user message and the
                // accumulated link HTML. It is then wrapped with the text saying the link stays
                // active for three days.
                str_emailBody = "<br />" + strKeyFileShared + " " + obj_loggedinuser.lastname + " " + strForViewMaMessage + "<br/> " + userMessage
                    + "<br/><br/>" + strClickLinkToDownloadFile + " " + shareLinkUrl + "<br/></p>";
                str_title = "Artwork shared by " + obj_loggedinuser.lastname ?? "";

                str_emailBody = str_emailBody + "<p>" + obj_language.getvalue("SHARE_LINKACTIVETHREEDAYS") + "</p>";

                // String.Replace swaps every occurrence of each placeholder, and one that is
                // absent from the template leaves it unchanged; {title} and {heading} are blanked
                // out.
                emailTemplate = emailTemplate.Replace("{title}", "");
                emailTemplate = emailTemplate.Replace("{users}", obj_language.getvalue("SHARE_HELLO"));
                emailTemplate = emailTemplate.Replace("{heading}", "");
                emailTemplate = emailTemplate.Replace("{content}", str_emailBody);
                emailTemplate = emailTemplate.Replace("{FREE_TOCONTACT}", obj_language.getvalue("SHARE_CONTACTAT"));
                emailTemplate = emailTemplate.Replace("{FURTHER_HELP}", obj_language.getvalue("SHARE_FURTHERHELP"));
                emailTemplate = emailTemplate.Replace("{HELPLINK}", obj_language.getvalue("SHARE_MAHELPCENTER"));
                emailTemplate = emailTemplate.Replace("{ManageArtworks Team}", obj_language.getvalue("SHARE_MATEAM"));

                // The generated mail id is written back into the emailId parameter and is not
                // returned, so the caller only gets the status code.
                returnValue = add(emailId, str_title, emailTemplate, obj_db.serverconfig.getnodevalue("mailsendor"), "", "", "", out emailId);

                return returnValue;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);

            }
            return returnValue;
        }
        /// <summary>
        /// Queues one email through the msg_addEmail stored procedure in the data store. str_mailid
        /// is set before the call, so the caller gets the id even if the procedure fails. Returns
        /// the procedure's result, or -1 when an exception is logged.
        /// </summary>
        public int add(string str_ito, string str_isubject, string str_ibody, string str_ifrom, string str_icc, string str_ibcc, string str_iobjectxml, out string str_mailid)
        {
            str_mailid = string.Empty;
            int returnvalue = -1;

            string str_to = str_ito;
            string str_subject = str_isubject;
            string str_body = str_ibody;
            string str_from = str_ifrom;
            string str_cc = str_icc;
            string str_bcc = str_ibcc;
            string str_objectxml = str_iobjectxml;

            // Null arguments become empty strings, so the quote-doubling calls below cannot fail
            // on null.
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

            string str_inputparams = string.Empty;

            try
            {
                str_mailid = Fendetec.Util.glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                // Parameter order is mail id, to, from, cc, bcc, subject, body, an empty literal,
                // 1, 0, object XML and tenant id. Subject and body use N'' literals so non-ASCII
                // text stays intact.
                str_inputparams = "'" + str_mailid + "'" + "," + "'" + str_to.Replace("'", "''") + "'"
                            + "," + "'" + str_from.Replace("'", "''") + "'" + "," + "'" + str_cc.Replace("'", "''") + "'"
                            + ", " + "'" + str_bcc.Replace("'", "''") + "'" + "," + "N'" + str_subject.Replace("'", "''") + "'" + "," +
                            "N'" + str_body.Replace("'", "''") + "'" + ", " + "''" + "," +
                            "1,0," + "'" + str_objectxml.Replace("'", "''") + "'" + ",'" + obj_db.tenantid + "'";

                returnvalue = obj_db.ExecuteProcedure(obj_db.datadb + "msg_addEmail", str_inputparams);
                // A non-zero result returns at once; a zero result falls through and returns the
                // same value.
                if (returnvalue != 0)
                    return returnvalue;

            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, "Fendetec.Mesaging.email.add");
            }
            return returnvalue;

        }
    }
}
