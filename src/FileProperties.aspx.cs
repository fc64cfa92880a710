/*
 * Builds a thumbnail preview for one artwork file or file version and, when asked, returns it as a
 * bare HTML fragment instead of the full page. PreInit takes the database and user from
 * master_default and reads the temp folder, repository and box ids from server config. Page_Load
 * then reads oid, otype and getContent from the query string and calls setthumbpreview.
 * setthumbpreview loads the object's metadata XML, looks up a file-type abbreviation (through
 * getdoctypeabb for some type ids) and adds an image to myimage. Only when getContent is "true"
 * and setthumbpreview returns 0 are the children of printmodaldiv rendered and written as the
 * whole response.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using Fendetec.Global;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.DMS;
using Fendetec.DMS.SqlStorage;
using Fendetec.Workflow;
using Fendetec.Search;
using System.Web.UI.WebControls;

public class ManageArtworksFileProperties : System.Web.UI.Page
{
    protected Fendetec.Util.language obj_gbllanguage;
    private karomidb obj_db;
    private user obj_user;
    protected static pageconfig obj_pageconfig;
    protected string str_filepath = "";
    private string str_tempfoldername = "";
    protected string kid = "";
    protected string str_objectid = "";
    protected string str_boxid = "";
    protected string str_objecttype = "";
	protected string str_repositoryid;
    language obj_language;
    protected System.Web.UI.HtmlControls.HtmlGenericControl printmodaldiv;
    protected System.Web.UI.HtmlControls.HtmlGenericControl myimage;
    
    protected void page_PreInit(object sender, EventArgs e)
    {
        // Only a validsession of 0 lets the page use the master's database and user. Any other
        // value is forwarded as loginstatus to the login page, together with a return URL.
        if (Master.validsession == 0)
        {
            obj_db = Master.db;
            obj_user = Master.loggedinuser;
            // repositoryid and boxid go into the getthumb.aspx URL built in setthumbpreview; the
            // temp folder name only forms str_filepath.
            str_tempfoldername = obj_db.serverconfig.getnodevalue("awtempfoldername");
			str_repositoryid = obj_db.serverconfig.getnodevalue("repositoryid");
			str_boxid = obj_db.serverconfig.getnodevalue("boxid");
			  //added for multi-languges  
            obj_language = new Fendetec.Util.language("Viewer_lang",obj_db.serverconfig.installdir + "\\viewerlibrary\\pages\\languages\\",obj_db.locale);
        }
        else
        {
            Server.Transfer(Master.virtualfolderpath + Fendetec.Security.links.pageurl("LOGIN_DEFAULT") + "?loginstatus=" + Master.validsession + "&returl=" + Fendetec.Security.links.returl());
            Response.End();
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {

        // kid is read with ToString before the try block, so the request must carry a kid
        // parameter or the exception escapes the logger below.
        kid = Request.QueryString["kid"].ToString();
        str_filepath = obj_db.serverconfig.tempfolderpath() + "\\" + str_tempfoldername + "\\" + kid;
        try
        {
            
            str_objectid = Request.QueryString["oid"];
            str_objecttype = Request.QueryString["otype"];
            string getContent = Request.QueryString["getContent"];
            // Each query value is passed to checkinput before it reaches the object lookups.
            obj_db.serverconfig.checkinput(str_objectid, false);
            obj_db.serverconfig.checkinput(str_objecttype, false);
            obj_db.serverconfig.checkinput(getContent, false);
            
            // The fragment is written only for getContent exactly "true" (case-sensitive) and a
            // successful preview; in every other case the method returns and the page renders
            // normally.
            if (getContent != null && getContent == "true")
            {
                string output = null;
                if (setthumbpreview(str_objectid, str_objecttype) == 0)
                {
                    // Each child of printmodaldiv is rendered through an Html32TextWriter into its
                    // own StringWriter and the results are concatenated; output starts as null,
                    // and in C# null plus a string gives just the string.
                    foreach (System.Web.UI.Control c in printmodaldiv.Controls)
                    {
                        System.IO.StringWriter tw = new System.IO.StringWriter();
                        System.Web.UI.Html32TextWriter hw = new System.Web.UI.Html32TextWriter(tw);
                        c.RenderControl(hw);
                        output += tw.GetStringBuilder().ToString();

                    }
                    // Clear drops anything already buffered so the response holds only the
                    // fragment, and End stops the rest of the page lifecycle.
                    Response.Clear();
                    Response.Write(output);
                    Response.End();
                }

            }

            return;

        }
        catch (Exception ex)
        {
            // Exceptions are logged with a fixed source label and are not rethrown.
            errorlogger.logerror(ex, "ManageartworksDev.Properties.aspx");
        }
        finally
        {
        }
    }

    /// <summary>
    /// Returns 0 once an image has been added to myimage, or -1 when any step throws. Type 2002
    /// loads a sqlfile and uses its thumbcreatestatus flag; type 2010 loads a sqlfileversion and
    /// treats a non-empty 199x199 thumbnail as present. For any other type, or an object that does
    /// not exist, the metadata stays empty, LoadXml throws and the result is -1.
    /// </summary>
    private int setthumbpreview(string objectID,string ObjectType)
    {
        System.Web.UI.WebControls.Image displayimg = null;
        System.Web.UI.HtmlControls.HtmlGenericControl ctrl = null;
        String str_metadataxml = "";
        String abb_type = "";
        String doctype_id = "";
        XmlDocument xmldoc = null;
        sqlfile obj = null;
        sqlfileversion obj_version = null;
        Boolean thumbcreatestatus = false;
        int ret_status= -1;
        try
        {
            if (ObjectType == "2002")
            {
                 obj = new sqlfile();
                 obj.db = obj_db;
                 obj.loggedinuser = obj_user;
                obj.load(objectID);
                if (obj.ifexists == true)
                {
                    str_metadataxml = obj.metadataxml;
                    thumbcreatestatus = obj.thumbcreatestatus;
                }
            }
            else if (ObjectType == "2010")
            {
                obj_version = new sqlfileversion();
                obj_version.db = obj_db;
                obj_version.loggedinuser = obj_user;
                obj_version.load(objectID);
                if (obj_version.ifexists == true)
                {
                    str_metadataxml = obj_version.metadataxml;
                    if (obj_version.thumbcontent("199x199") != null && obj_version.thumbcontent("199x199").Length > 0)
                    {
                        thumbcreatestatus = true;
                    }

                }
            }

            xmldoc = new XmlDocument();
            xmldoc.LoadXml(str_metadataxml);
            if (xmldoc != null)
            {
                 // The file type is read from /model/instance/smtag_file_type and decoded with
                 // glbfunctions.decodexml; if that node is missing, InnerText throws and the
                 // method returns -1.
                 doctype_id = glbfunctions.decodexml(xmldoc.SelectSingleNode("/model/instance/smtag_file_type").InnerText);
                 // pngcolor and pnglayer skip the database lookup, so their abbreviation stays
                 // empty.
                 if (doctype_id != "pngcolor" && doctype_id != "pnglayer")
                 {
                    
                 DataSet ds = null;
                 // The file type is inlined into the query with each single quote doubled, e.g.
                 // a'b becomes a''b, so the value stays inside the string literal; datadb and
                 // nolock come from the database object.
                 String abstype = "select key_name,filetype_id from " + obj_db.datadb + "f_artwork_filetype_v1 f_artwork_filetype_v1 " + obj_db.nolock + " where filetype='" + (doctype_id ?? "").Replace("'", "''") + "'";
                 obj_db.GetDataSet(abstype, out ds);
                 if (ds != null  )
                 {
                     if (ds.Tables[0].Rows.Count > 0)
                     {
                         int intdocid;
                         // Only the first matching row is used: column 1 is parsed as the numeric
                         // type id (0 if it is not a number), and column 0 is key_name.
                         int.TryParse(ds.Tables[0].Rows[0][1].ToString(), out intdocid);
                         // Ids 2, 6, 7, 8 and 10 take a localized abbreviation from getdoctypeabb;
                         // any other id uses the trimmed key_name, e.g. id 3 with key_name " PDF "
                         // gives "PDF".
                         if (intdocid == 6 || intdocid == 7 || intdocid == 8 || intdocid == 10 || intdocid == 2)
                         {
                             string abbdoctype = "";
                             getdoctypeabb(intdocid, out abbdoctype);
                             abb_type = abbdoctype;
                         }
                         else
                         {
                            abb_type = ds.Tables[0].Rows[0][0].ToString().Trim();
                         }
                     }    
                 }
                 ds.Dispose(); ds = null;
                 }
                // With a stored thumbnail, the image points at getthumb.aspx for the 199x199
                // thumb. dttime appends the month, day, year, 12-hour hour and second (no
                // minutes), so the URL varies with the time of the request.
                if (thumbcreatestatus == true)
                    {
                        displayimg = new System.Web.UI.WebControls.Image();
                        displayimg.ImageUrl = obj_db.serverconfig.createurl("/custom/ManageArtworksDev/pages/default/getthumb.aspx") + "&repositoryid=" + str_repositoryid + "&boxid=" + str_boxid + "&oid=" + objectID + "&otype=" + ObjectType + "&thumbid=" + "199x199" + "&dttime=" + Convert.ToString(DateTime.Now.ToString("MMddyyyyhhss"));
                        // onerror passes the file type and abbreviation to the client function
                        // imgError; both are encoded with JavaScriptStringEncode so they fit
                        // inside the single-quoted arguments.
                        displayimg.Attributes.Add("onerror", "imgError(this,'" + HttpUtility.JavaScriptStringEncode(doctype_id) + "','" + HttpUtility.JavaScriptStringEncode(abb_type) + "');");
                        myimage.Controls.Add(displayimg);
                        displayimg.Dispose(); displayimg = null;
                    }
                    else
                    {
                        // Without a thumbnail, a fixed doctype icon image is shown at 200 by 400
                        // pixels with the same onerror handler.
                        displayimg = new System.Web.UI.WebControls.Image();
                        displayimg.ImageUrl = obj_db.serverconfig.virtualfolderpath + "/custom/ManageArtworksDev/assets/Images/icon_doctype/doctypeicons.png";
                        displayimg.Attributes.Add("onerror", "imgError(this,'" + HttpUtility.JavaScriptStringEncode(doctype_id) + "','" + HttpUtility.JavaScriptStringEncode(abb_type) + "');");
                        displayimg.Width = 200;
                        displayimg.Height = 400;
                        myimage.Controls.Add(displayimg);
                        displayimg.Dispose(); displayimg = null;
                    }
                // This is reached only after an image has been added, so a result of 0 means a
                // preview exists.
                ret_status = 0;
            }
            return ret_status;
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        finally
        {
            // Cleanup runs on both success and failure, and the sqlfile or sqlfileversion that was
            // loaded is disposed here.
            if (displayimg != null)
            {
                displayimg.Dispose();
            }
            displayimg = null;
            if (ctrl != null)
            {
                ctrl.Dispose();
            }
            ctrl = null;
            if (xmldoc != null)
            {
                xmldoc = null;
            }
            if (obj != null)
            {
                obj.Dispose();
            }
            obj = null;
            if (obj_version != null)
            {
                obj_version.Dispose();
            }
            obj_version = null;

        }
        return ret_status;
    }

    /// <summary>
    /// Maps a numeric type id to a localized abbreviation: 2, 7, 8, 10 and 6 read ABR_KLD_DOCTYPE,
    /// ABR_ARTWORK_REPORT_DOCTYPE, ABR_PROOF_REPORT_DOCTYPE, ABR_REF_FILE_DOCTYPE and
    /// ABR_SPEC_FILE_DOCTYPE. Any other id, or a failure while loading the strings, leaves the
    /// output empty.
    /// </summary>
    public void getdoctypeabb(int int_docID, out string str_abbdoctype)
    {
        str_abbdoctype = "";

        try
        {
            //added for multi-languges   
            obj_language = new Fendetec.Util.language("Viewer_lang", obj_db.serverconfig.installdir + "\\viewerlibrary\\pages\\languages\\",obj_db.locale);
            if (int_docID == 2)
            {
                str_abbdoctype = obj_language.getvalue("ABR_KLD_DOCTYPE");//bug#51804

            }
            else if (int_docID == 7)
            {
                str_abbdoctype = obj_language.getvalue("ABR_ARTWORK_REPORT_DOCTYPE");//bug#51804
            }
            else if (int_docID == 8)
            {
                str_abbdoctype = obj_language.getvalue("ABR_PROOF_REPORT_DOCTYPE");//bug#51804
            }
            else if (int_docID == 10)
            {
                str_abbdoctype = obj_language.getvalue("ABR_REF_FILE_DOCTYPE");//bug#51804
            }
            else if (int_docID == 6)
            {
                str_abbdoctype = obj_language.getvalue("ABR_SPEC_FILE_DOCTYPE");//bug#51804
            }
            else
            {
                str_abbdoctype = "";

            }
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }

    }
    /// <summary>
    /// Drops the page's references to the user and database, then disposes the master that supplied
    /// them.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        obj_user = null;
        obj_db = null;
        Master.Dispose();
	}

	/// <summary>
	/// Casts base.Master, so this page must run under master_default.
	/// </summary>
	public master_default Master
	{
		get { return ((master_default)base.Master); }
	}

}
