/*
 * Streams stored document content as a file download without using a master page. Page_Load builds
 * its own karomidb and user from session state and resolves the repository and tenant box for the
 * requested object. It then asks Clientrendition whether the file version has content, and streams
 * either the version's download content or hidden content from a named folder. The helpers write
 * the bytes as an attachment with a must-revalidate cache-control header, or write plain messages
 * such as "no content" when there is nothing to send. The page opens the database connection
 * itself, so disposepage and Page_Unload close it, and the request ends with Response.End.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using Fendetec.Global;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.DMS;
using Fendetec.DMS.SqlStorage;
using Fendetec.Search;
using Fendetec.Workflow;
using Fendetec;
using System.Net.Mail;
using System.Drawing.Imaging;

public class ManageArtworkViewContent : System.Web.UI.Page
{
    protected karomidb obj_db;
    private user obj_user;

    /// <summary>
    /// Supplies the installation directory that the karomidb constructor takes alongside the
    /// company id.
    /// </summary>
    private string getinstalleddir()
    {
        return glbfunctions.karomienterprisedirectory();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        String str_userkid;
        String str_companyid;
        String str_tenantid;
        String str_tenantdbid;
        String str_objectid;
        String str_objecttype;
        String str_sysfolderid;
        String str_repositoryid = "";
        String str_fileversionid = string.Empty;

        // All four session keys must be set; a missing key makes ToString throw before any output
        // is written.
        str_userkid = Session["user_kid"].ToString();
        str_companyid = Session["companyid"].ToString();
        str_tenantid = Session["tenantid"].ToString();
        str_tenantdbid = Session["tenantdbid"].ToString();

        // The page opens its own connection with the database's sessionconn and dbtype and then
        // loads the tenant, so disposepage or Page_Unload must close this connection.
        obj_db = new karomidb(str_companyid, getinstalleddir());
        obj_db.open(obj_db.sessionconn, obj_db.dbtype);
        obj_db.loadtenantdetails(str_tenantid);

        obj_user = new user();
        obj_user.db = obj_db;
        // The user is loaded by the session's user kid and handed to every storage object below.
        obj_user.loaduser(str_userkid);

        
        str_objectid = Request.QueryString["oid"];
        str_objecttype = Request.QueryString["otype"];
        str_sysfolderid = Request.QueryString["sysfolderid"];
        str_fileversionid = Request.QueryString["fileversionid"];

        // oid and otype go through checkinput before the repository lookup, and the repository and
        // tenant db ids it returns are checked the same way.
        obj_db.serverconfig.checkinput(str_objectid, true);
        obj_db.serverconfig.checkinput(str_objecttype, true);

        sqlrepository obj_sqlrep = new sqlrepository();
        obj_sqlrep.db = obj_db;
        obj_sqlrep.loggedinuser = obj_user;

        // getrepositorydetailsbytype fills str_repositoryid and overwrites the session's
        // str_tenantdbid by ref, so the box is loaded by the id this lookup returns rather than
        // the session value.
        obj_sqlrep.getrepositorydetailsbytype(str_objectid, str_objecttype, ref str_repositoryid, ref str_tenantdbid);
        obj_db.serverconfig.checkinput(str_repositoryid, true);
        obj_db.serverconfig.checkinput(str_tenantdbid, true);

        sqlbox obj_sqlrepbox = new sqlbox();
        obj_sqlrepbox.db = obj_db;
        obj_sqlrepbox.loggedinuser = obj_user;
        obj_sqlrepbox.load(str_tenantdbid);

        str_objecttype = "2010";

        if (str_objecttype == "2002")
        {
            getfile(ref obj_sqlrepbox, str_objectid, str_repositoryid, str_objecttype);
        }
        else if (str_objecttype == "2010")
        {
            bool ifcontentexists = false; string str_objectcontent = "";
            Clientrendition _client = new Clientrendition();
            _client.db = obj_db;
            _client.loggedinuser = obj_user;
            // Looks up content for the fileversionid query value (not oid) and reports the result
            // through the two ref values.
            _client.getcontentfolder(str_fileversionid, str_objecttype, 35, ref ifcontentexists, ref str_objectcontent);
            // When content exists, the version's download content is streamed. Otherwise, a
            // non-empty str_objectcontent is used as the hidden-content folder name. With neither,
            // nothing is written before Response.End.
            if (ifcontentexists == true)
            {
                getfileversion(ref obj_sqlrepbox, str_fileversionid, str_repositoryid, str_objecttype);
            }
            else if (ifcontentexists == false && (str_objectcontent != "" && str_objectcontent != null))
            {
                int retstatus = gethiddenfilecontent(ref obj_sqlrepbox, str_fileversionid, str_repositoryid, str_objecttype, "", str_objectcontent);
            }            
        }
        else if (str_objecttype == "2021")
        {
            getsysfiles(ref obj_sqlrepbox, str_objectid, str_repositoryid, str_objecttype, str_sysfolderid);
        }
        // Storage objects and the page's connection are released before Response.End. disposepage
        // nulls the fields so Page_Unload does not close them a second time.
        obj_sqlrepbox.Dispose(); obj_sqlrepbox = null;
        obj_sqlrep.Dispose();
        disposepage();
        Response.End();
    }

    /// <summary>
    /// Streams a file version's hidden content from the folder named SysFolderName and returns 0
    /// only when bytes were written. It returns -1 when the version is missing, has no such
    /// content, or a call throws. The contentType argument is only a starting value and is replaced
    /// by the sysfile's content type.
    /// </summary>
    private int gethiddenfilecontent(ref sqlbox obj_box, string str_objectid, string str_repositoryid, string str_objecttype, string contentType, string SysFolderName)
    {
        IFileContent obj_content = null;
        sqlfileversion obj_version = null;
        int ret_stat = -1;
        string errdesc = string.Empty;
        sysfile obj_sysfile = null;
        byte[] content = null;
                    
        try
        {
            obj_version = obj_box.getfileversion(str_objectid);
            if (obj_version != null)
            {
                if (obj_version.ifexists == true)
                {
                    obj_sysfile = obj_version.gethiddencontentbyfolder(SysFolderName);
                    if (obj_sysfile != null)
                    {
                        contentType = obj_sysfile.contenttype;
                        if (obj_sysfile.content != null && obj_sysfile.content.Length > 0)
                        {
                            content = obj_sysfile.content;
                        }
                    }
                    // A sysfile with null or empty content leaves content null, so a missing
                    // folder and an empty file both produce the "no content" reply.
                    if (content != null)
                    {
                        //To add the NO-CAche for MRD streams 
                        Response.AddHeader("cache-control", "must-revalidate");
                        // A blank stored content type falls back to the sysfile's viewer-setting
                        // mime type, e.g. "  " trims to empty and takes the fallback.
                        if (contentType == null || contentType.Trim() == "")
                        {
                            Response.ContentType = obj_sysfile.viewersetting.mimetype;
                        }
                        else
                        {
                            Response.ContentType = contentType;
                        }
                        //To Show actual version name in download
                        if (obj_version.versiontitle == null || obj_version.versiontitle.Trim() == "")
                        {
                            // The download name is versiontitle unless it is null or whitespace,
                            // in which case the file title is used; either way the name sits
                            // between double quotes in the header.
                            Response.AddHeader("content-disposition", "attachment; filename=\"" + obj_version.title + "\"");
                        }
                        else
                        {
                            Response.AddHeader("content-disposition", "attachment; filename=\"" + obj_version.versiontitle + "\"");
                        }
                        Response.BinaryWrite(content);
                        ret_stat = 0;
                    }
                    else
                    {
                        Response.ContentType = "text/html";
                        Response.Write("no content");
                    }
                }
                else
                {
                    Response.ContentType = "text/html";
                    Response.Write("no content");
                }
                // The version is disposed here on the normal path, and the reference is set to
                // null so the finally block does not dispose it again.
                obj_version.Dispose();
            }
            obj_version = null;
        }
        catch (Exception ex)
        {
            // Errors are logged through the database object with this method's label, and the
            // return value stays -1.
            obj_db.logerror(ex, "Fendetec.anonymousviewcontent.gethiddenfilecontent", "");
        }
        finally
        {
            if (obj_version != null)
            {
                obj_version.Dispose();
            }
            obj_version = null;
            if (obj_content != null)
            {
                obj_content.Dispose();
            }
            obj_content = null;
        }
        return ret_stat;
    }


    /// <summary>
    /// When doctype is not 1, streams the file's native content if hasaccess(3) returns true, and
    /// otherwise writes a read-access message. A doctype of 1 redirects to the file's viewurl with
    /// repository, object id and type appended.
    /// </summary>
    private void getfile(ref sqlbox obj_box, string str_objectid, string str_repositoryid, string str_objecttype)
    {
        sqlfile obj_file = null;
        IFileContent obj_content = null;
        
        // getfile is called before the try block, so an exception from it is not logged here and
        // propagates to the caller.
        obj_file = obj_box.getfile(str_objectid); //getfile by passing the fileid
        try
        {
            if (obj_file != null)
            {
                if (obj_file.ifexists == true)
                {
                    if (obj_file.doctype != 1)//virtual doc
                    {
                        if (obj_file.hasaccess(3)==true)
                        {
                            obj_content = obj_file.nativecontent;	//get the native content(psd,nil,jpg)                          
                            if (obj_content != null)
                            {
                                byte[] bpassfileattrib = obj_content.content;
                                // Only a null byte array counts as missing, so an empty array is
                                // still sent as a zero-length attachment.
                                if (bpassfileattrib != null)
                                {
                                    //To add the NO-CAche for MRD streams 
                                    Response.AddHeader("cache-control", "must-revalidate");
                                    Response.ContentType = obj_content.viewersetting.mimetype;
                                    Response.AddHeader("content-disposition", "attachment; filename=\"" + obj_file.title + "\"");
                                    Response.BinaryWrite(bpassfileattrib);
                                }
                                else
                                {
                                    Response.ContentType = "text/html";
                                    Response.Write("no content");
                                }
                                bpassfileattrib = null;
                                obj_content.Dispose();
                            }
                            else
                            {
                                Response.ContentType = "text/html";
                                Response.Write("no content");
                            }
                        }
                        else
                        {
                            Response.Write("The user has no read access");
                        }
                    }
                    else
                    {
                        // disposepage runs before the redirect, and Redirect is called with
                        // endResponse false, so execution comes back here and continues.
                        string str_redirecturl = obj_db.serverconfig.createurl(obj_file.viewurl) + "&repositoryid=" + str_repositoryid + "&oid=" + str_objectid + "&otype=" + str_objecttype;
                        disposepage();
                        Response.Redirect(str_redirecturl, false);
                    }
                    obj_content = null;
                }
                obj_file.Dispose();
            }
            if (obj_file != null)
            {
                obj_file.Dispose();
            }
            obj_file = null;
            return;
        }
        catch (Exception ex)
        {
            obj_db.logerror(ex, "Fendetec.anonymousviewcontent.getfile", "");
        }
        finally
        {
            if (obj_file != null)
            {
                obj_file.Dispose();
            }
            obj_file = null;
        }
    }

    

    /// <summary>
    /// Works like getfile, but first raises event 2E0332 on the file and then streams the hidden
    /// content found by folder id under the sysfile's own filename. A doctype of 1 redirects with
    /// sysfolderid added to the query.
    /// </summary>
    private void getsysfiles(ref sqlbox obj_box, string str_objectid, string str_repositoryid, string str_objecttype, string str_folderid)
    {
        sqlfile obj_file = null;
        try
        {
            
            obj_file = obj_box.getfile(str_objectid); //getfile by passing the file id

            if (obj_file != null)
            {
                if (obj_file.ifexists == true)
                {
                    if (obj_file.doctype != 1)
                    {//nonvirtualdoc
                        if (obj_file.hasaccess(3) == true)
                        {


                            obj_file.raisevent("2E0332");
                            Fendetec.DMS.SqlStorage.sysfile obj_sysfile = null;
                            obj_sysfile = obj_file.gethiddencontentbyid(str_folderid);

                            if (obj_sysfile != null)
                            {
                                // Content is sent only when the sysfile exists and its byte array
                                // is not null; an empty array is still written.
                                if (obj_sysfile.ifexists == true)
                                {
                                    byte[] bpassfileattrib = obj_sysfile.content;
                                    if (bpassfileattrib != null)
                                    {
                                        //To add the NO-CAche for MRD streams 
                                        Response.AddHeader("cache-control", "must-revalidate");
                                        Response.ContentType = obj_sysfile.viewersetting.mimetype;
                                        Response.AddHeader("content-disposition", "attachment; filename=\"" + obj_sysfile.filename + "\"");
                                        Response.BinaryWrite(bpassfileattrib);
                                    }
                                    else
                                    {
                                        Response.ContentType = "text/html";
                                        Response.Write("no content");
                                    }
                                    bpassfileattrib = null;
                                }
                                else
                                {
                                    Response.ContentType = "text/html";
                                    Response.Write("no content");
                                }
                                obj_sysfile.Dispose();
                            }
                            obj_sysfile = null;
                        }
                        else
                        {
                            Response.Write("The user has no read access");
                        }
                    }
                    else
                    {
                        string str_redirecturl = obj_file.viewurl;
                        // This uses the one-argument Redirect, which ends the response, unlike the
                        // endResponse-false call in getfile.
                        Response.Redirect(obj_db.serverconfig.createurl(str_redirecturl) + "&repositoryid=" + str_repositoryid + "&oid=" + str_objectid + "&otype=" + str_objecttype + "&sysfolderid=" + str_folderid);
                    }
                }
                obj_file.Dispose();
            }
            if (obj_file != null)
            {
                obj_file.Dispose();
            }
            obj_file = null;
            return;
        }
        catch (Exception ex)
        {
            obj_db.logerror(ex, "Fendetec.anonymousviewcontent.getsysfile", "");
        }
        finally
        {
            if (obj_file != null)
            {
                obj_file.Dispose();
            }
            obj_file = null;
        }
    }

    /// <summary>
    /// Streams a file version's download content under its version title. It writes "no content"
    /// when the version exists but has no content object or bytes, and writes nothing when the
    /// version does not exist.
    /// </summary>
    private void getfileversion(ref sqlbox obj_box, string str_objectid, string str_repositoryid, string str_objecttype)
    {
        IFileContent obj_content = null;
        sqlfileversion obj_version = null;

        // As in getfile, the lookup happens before the try block, so its exceptions are not logged
        // here.
        obj_version = obj_box.getfileversion(str_objectid);  //get the fileversion details by obj_id
        
        try
        {
            if (obj_version != null)
            {
                if (obj_version.ifexists == true)
                {
                    obj_content = obj_version.downloadcontent;	//get the download content(.pdf,thumb)
                    if (obj_content != null)
                    {
                        byte[] bpassfileattrib = obj_content.content;
                        if (bpassfileattrib != null)
                        {
                            //To add the NO-CAche for MRD streams 
                            Response.AddHeader("cache-control", "must-revalidate");
                            Response.ContentType = obj_content.viewersetting.mimetype;
                            // Unlike gethiddenfilecontent, the filename here is always
                            // versiontitle, even when it is blank.
                            Response.AddHeader("content-disposition", "attachment; filename=\"" + obj_version.versiontitle + "\"");
                            Response.BinaryWrite(bpassfileattrib);
                        }
                        else
                        {
                            Response.ContentType = "text/html";
                            Response.Write("no content");
                        }
                        bpassfileattrib = null;
                        obj_content.Dispose();
                    }
                    else
                    {

                        Response.ContentType = "text/html";
                        Response.Write("no content");
                    }
                    obj_content = null;
                }
                obj_version.Dispose();
            }
            obj_version = null;
            return;
        }
        catch (Exception ex)
        {
            obj_db.logerror(ex, "Fendetec.anonymousviewcontent.view_version", "");
        }
        finally
        {
            if (obj_version != null)
            {
                obj_version.Dispose();
            }
            obj_version = null;
        }
    }

    /// <summary>
    /// Releases the user, then closes and disposes the page-owned database. Nulling both fields
    /// makes later calls, including Page_Unload, skip them.
    /// </summary>
    private void disposepage()
    {
        if (obj_user != null)
        {
            obj_user.Dispose();
        }
        obj_user = null;
        if (obj_db != null)
        {
            obj_db.close();
            obj_db.Dispose();
        }
        obj_db = null;
    }

    /// <summary>
    /// Repeats disposepage's cleanup for requests that end without it; the null checks make it a
    /// no-op once disposepage has run.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        if (obj_user != null)
        {
            obj_user.Dispose();
        }
        obj_user = null;
        if (obj_db != null)
        {
            obj_db.close();
            obj_db.Dispose();
        }
        obj_db = null;
    }
}
