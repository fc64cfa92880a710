/*
 * Streams stored video content for a stored file or a file version. The type is chosen by the
 * `otype` query value. `page_PreInit` first takes the database and user from the master page when
 * the session is valid, or transfers to the login page otherwise. `Page_Load` loads the object by
 * `oid` and writes its native content as video/mp4, or writes "no content" when the length is
 * zero. For versions it first caches a copy on disk under the temp folder, guarded by
 * `isinsidefolder`. The request is then ended and the shared references released.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

using Fendetec.Artwork;
using Fendetec.DMS;
using Fendetec.DMS.SqlStorage;
using Fendetec.Security;
using Fendetec.Util;

public partial class dms_filemanager_file_getthumbb: System.Web.UI.Page
{
	
	
	
	/// <summary>
	/// Set from the master in `page_PreInit` and used by the loaders in `Page_Load`.
	/// </summary>
	protected karomidb obj_db;

	private user obj_loggedinuser;

	public  masterpages_defaultempty Master { 
        get
		{ 
			return (masterpages_defaultempty)base.Master; 
		}
     }



	/// <summary>
	/// A `validsession` of 0 means the session is usable; any other value is passed to the login
	/// page as `loginstatus`.
	/// </summary>
	protected  void page_PreInit(object sender, EventArgs e)
	{
		if (Master.validsession  ==  0 ) 
		{
			obj_db = (karomidb) this.Master.db;
			obj_loggedinuser = (Fendetec.Security.user) this.Master.loggedinuser;
		}
		else
		{
			// Sends the return URL so the login page can come back here; `Response.End` stops
			// further processing of this page.
			Server. Transfer (  Master.virtualfolderpath  +  Fendetec.Security.links.pageurl("LOGIN_DEFAULT")  +  "?loginstatus="  + Master.validsession  +  "&returl="  +  Fendetec.Security.links.returl() );
			Response.End();
		}
	}

	protected  void Page_Load(object sender, EventArgs e)
	{
		string str_oid = System.String.Empty;


		string str_kid = System.String.Empty;

		string str_otype = System.String.Empty;


		sqlfile sqlf = null;
		sqlfileversion sqlfv = null;

		byte[] vid = null;


		
		try
		{
			str_kid = Request.QueryString["kid"];

			str_oid = Request.QueryString["oid"];
			str_otype = Request.QueryString["otype"];
			// Throws on input that `checkinput` rejects, which lands in the catch block and
			// produces no output.
			obj_db.serverconfig.checkinput(str_kid, true);
			obj_db.serverconfig.checkinput(str_otype, true);			
			obj_db.serverconfig.checkinput(str_otype, true);			


		    
		    // Whole file: the content is written directly with no disk copy. An `otype` other than
		    // 2002 or 2010 writes nothing.
		    if (str_otype == "2002")
		    {
		        sqlf = new sqlfile();
		        sqlf.db = obj_db;
		        sqlf.loggedinuser = obj_loggedinuser;
		        sqlf.load(str_oid);
		        if (sqlf.ifexists == true)
		        {
		            
                        if (sqlf.nativecontent != null)
                        {
                            if (sqlf.nativecontent.content != null)
                            {
			                if (sqlf.nativecontent.contentlength> 0)
					        {
                  
                                
                                    vid = sqlf.nativecontent.content;
                                    Response.ContentType = "video/mp4";
                                    Response.BinaryWrite(vid);
                               
		                    }
		                    else
		                    {
		                        Response.Expires = -1;
		                        Response.ContentType = "text/html";
		                        Response.Write("no content");
		                    }
		                }
		            }
		        }
		    }
		    else if (str_otype == "2010") //versionID
		    {
		        // File version: same checks as above, plus a cached copy of the content on disk.
		        sqlfv = new sqlfileversion();
		        sqlfv.db = obj_db;
		        sqlfv.loggedinuser = obj_loggedinuser;
		        sqlfv.load(str_oid);
		        if (sqlfv.ifexists == true)
		        {
                    if(sqlfv.nativecontent != null)
                    {
			            if (sqlfv.nativecontent.content != null)
			            {
				            if (sqlfv.nativecontent.contentlength> 0)
				            {
					            
                                // Cache path is `temp\VideoFiles\kid\oid\title`, so each session
                                // and version gets its own folder.
                                string videoBaseFolder = obj_db.serverconfig.tempfolderpath() + @"\VideoFiles\";
                                string speechTextFolder = videoBaseFolder + str_kid + "\\" + str_oid;

                                string vidFilename = sqlfv.title;

					            byte[] thumbnail_content = sqlfv.nativecontent.content;

                                string vidFilePath = Path.Combine(speechTextFolder, vidFilename); ;

					            // Both checks must pass before any directory or file is written.
					            // If the title or ids climb out of the folder, the write is
					            // skipped but the content is still streamed.
					            if (isinsidefolder(videoBaseFolder, speechTextFolder) && isinsidefolder(speechTextFolder, vidFilePath))
					            {
					                if (!(Directory.Exists(speechTextFolder)))
					                {
						                Directory.CreateDirectory(speechTextFolder);
					                }

					                // An existing cached file is kept, not refreshed.
					                if (!(File.Exists(vidFilePath)))
					                {
                                        using (FileStream fs = new FileStream(vidFilePath, FileMode.OpenOrCreate))
                                        using (BinaryWriter binWriter = new BinaryWriter(fs))
                                        {
                                            binWriter.Write(thumbnail_content);
                                        }
					                }
					            }
				               
                                    // The response comes from the in-memory bytes, not the cached
                                    // file.
                                    Response.ContentType = "video/mp4";
                                    Response.BinaryWrite(thumbnail_content);
                                   
				            }
				            else
				            {
				                Response.Expires = -1;
				                Response.ContentType = "text/html";
				                Response.Write("no content");
				            }
			            }
                    }
		        }
		    }

		    // References are released before `Response.End` ends the request.
		    disposepage();
		    Response.End();
		}
		catch (Exception ex)
		{
		}

	}

	



	/// <summary>
	/// Resolves both paths and adds a trailing separator to the base. For example, base
	/// `C:\t\VideoFiles` and path `C:\t\VideoFiles\..\x` resolve to `C:\t\VideoFiles\` and
	/// `C:\t\x`, which gives false. The comparison ignores case.
	/// </summary>
	private static bool isinsidefolder(string str_basefolder, string str_path)
	{
		string str_base = Path.GetFullPath(str_basefolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string str_full = Path.GetFullPath(str_path);
		return str_full.StartsWith(str_base, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Drops the page's references and disposes the master that owns the database.
	/// </summary>
	private void disposepage()
	{
		obj_loggedinuser = null;
		obj_db = null;
		Master.Dispose();


	}

    /// <summary>
    /// Repeats the same release at unload.
    /// </summary>
    protected void Page_Unload(object sender, System.EventArgs e)
    {
        obj_loggedinuser = null;
        obj_db = null;
        Master.Dispose();
    }
}
