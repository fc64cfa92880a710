/*
 * Shows a video for a file version. In PreInit it checks the session through the master and
 * transfers to the login page when the session is not valid. Page_Load then reads the kid and
 * filevid query values, loads the file version and, when it has content, builds a thumbnail
 * handler URL and exposes the id and kid to the markup. Errors in either step are logged, not
 * shown.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Fendetec.Util;
using Fendetec.DMS.SqlStorage;
using Fendetec.Security;
using System.IO;

public partial class videoviewer : System.Web.UI.Page
{
    protected karomidb obj_db;
   
    private user obj_loggedinuser;
    private language obj_language;
    
    protected string VideoSource=string.Empty;
    protected string VideoSourceTemp = string.Empty;
    protected string VideoType = string.Empty;
    
    protected string filevid = string.Empty;
    protected string sessionid = string.Empty;
    

    /// <summary>
    /// Page Initialize
    /// </summary>
    /// <param name="sender">default parameter</param>
    /// <param name="e">default parameter</param>
    protected void page_PreInit(object sender, System.EventArgs e)
    {
        try
        {
            // PreInit runs before Load, so the obj_db and obj_loggedinuser assigned here are what
            // Page_Load uses.
            if (Master.validsession == (int)COMMON.VALIDATION.VALID_USERSESSION)
            {
                obj_db = Master.db;
                obj_loggedinuser = Master.loggedinuser;              
                // Language resources come from the viewerlibrary languages folder under the
                // install directory, in the database's locale.
                obj_language = new language("Viewer_lang", (obj_db.serverconfig.installdir + "\\viewerlibrary\\pages\\languages\\"), obj_db.locale);
            }
            else
            {
                // The query carries the session status and a return URL so that the login page can
                // send the user back.
                Server.Transfer(Master.virtualfolderpath + links.pageurl("LOGIN_DEFAULT") + "?loginstatus=" + Master.validsession + "&returl=" + links.returl());
                Response.End();
            }
        }
        catch (Exception er)
        {
            errorlogger.logerror(er);
        }
    }
    
    /// <summary>
    /// Page Load
    /// </summary>
    /// <param name="sender">default parameter</param>
    /// <param name="e">default parameter</param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        string str_id = string.Empty;
        string str_oType = string.Empty;
        string kid=string.Empty;
        
        sqlfile obj_attfile = null;
        sqlfileversion obj_attfileversion = null;

        System.IO.BinaryWriter bw = null;
        System.IO.FileStream fs = null;
        try
        {
            kid = Request.QueryString["kid"];
            str_id = Request.QueryString["filevid"];
            // Fixed at "2010", so the file-version branch below is the one taken.
            str_oType = "2010";

            obj_db.serverconfig.checkinput(kid, true);
            obj_db.serverconfig.checkinput(str_oType, true);
            obj_db.serverconfig.checkinput(str_oType, true);

            if (str_oType == "2002")
            {
                obj_attfile = new sqlfile();
                obj_attfile.db = obj_db;
                obj_attfile.loggedinuser = obj_loggedinuser;
                obj_attfile.load(str_id);

                if (obj_attfile.ifexists && obj_attfile.nativecontent != null && obj_attfile.nativecontent.content != null && obj_attfile.nativecontent.contentlength > 0)
                {
                    VideoSource = obj_db.serverconfig.createurl("/video/getthumb1.aspx") + "&oid=" + str_id + "&otype=" + str_oType + "";
                }
            }
            else if (str_oType == "2010")
            {
                // db and loggedinuser must be assigned before load.
                obj_attfileversion = new sqlfileversion();
                obj_attfileversion.db = obj_db;
                obj_attfileversion.loggedinuser = obj_loggedinuser;
                obj_attfileversion.load(str_id);

                // The URL is built only when the version exists and has non-empty native content;
                // otherwise VideoSource stays empty.
                if (obj_attfileversion.ifexists && obj_attfileversion.nativecontent != null && obj_attfileversion.nativecontent.content != null && obj_attfileversion.nativecontent.contentlength > 0)
                {
                    // The createurl result is followed by the ids, e.g. filevid 42 gives
                    // "...&oid=42&otype=2010".
                    VideoSource = obj_db.serverconfig.createurl("/video/getthumb1.aspx") + "&oid=" + str_id + "&otype=" + str_oType + "";
                    
                    // These are set only when content exists; the markup reads them as protected
                    // fields.
                    filevid=str_id;
                    sessionid=kid;
                }
            }
        }
        catch (Exception er)
        {
            errorlogger.logerror(er);
        }
        finally
        {
            if (bw != null)
            {
                bw.Flush();
            }
            bw = null;
            if (fs != null)
            {
                fs.Flush();
            }
            fs = null;
        }
    }
    /// <summary>
    /// Master Shortcut
    /// </summary>
    public new masterpages_defaultempty Master
    {
        // The cast exposes validsession, db, loggedinuser and virtualfolderpath from the page's
        // master.
        get { return ((masterpages_defaultempty)(base.Master)); }
    }
}
