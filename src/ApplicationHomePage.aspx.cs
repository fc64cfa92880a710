/*
 * Runs under HomePageMaster and does its work in PreInit. When the master reports a validsession
 * of 0, it keeps the master's database and logged-in user and exposes the user's culture through
 * str_userlocale. Otherwise it ends the response.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Xml.XPath;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Workflow;
using System.Resources;
using Fendetec;
using System.Security.Cryptography;





public class ApplicationHomePage : System.Web.UI.Page
{
    private karomidb obj_db;
    private user obj_loggedinuser;
    protected string str_userlocale = string.Empty;
	protected void page_PreInit(object sender, EventArgs e)
	{
		if ( Master.validsession == 0 )
		{
			obj_db = Master.db;
			obj_loggedinuser = Master.loggedinuser;

            //To get the language culture.
            str_userlocale = obj_loggedinuser.userculture;
		}
        else
        {
            Response.End();
        }
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		
	}

	/// <summary>
	/// Casts base.Master, so the page must run under HomePageMaster or every access throws
	/// InvalidCastException.
	/// </summary>
	public HomePageMaster Master
	{
		get { return ((HomePageMaster)base.Master); }
	}

}
