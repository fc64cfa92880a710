/*
 * Page shell under master_default: PreInit keeps the master's database and logged-in user when
 * validsession is 0, and otherwise ends the response before the page renders. Page_Load adds
 * nothing.
 */
using System;
using System.Xml.XPath;
using System.Web;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Workflow;
using System.Web.UI.WebControls;

public class dashboard : System.Web.UI.Page	{	
	private karomidb obj_db;
	private user obj_loggedinuser;

	protected string str_xml;

	protected void page_PreInit(object sender, EventArgs e)
	{
		if (Master.validsession == 0)
		{
			obj_db = Master.db;
			obj_loggedinuser = Master.loggedinuser;		
		}
		else
		{
			Response.End();
		}
	}

	protected void Page_Load(object sender, EventArgs e)
	{
	}

	public master_default Master
	{
		get { return ((master_default)base.Master); }
	}
}
