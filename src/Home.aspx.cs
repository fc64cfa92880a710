/*
 * Page shell under master_default: PreInit keeps the master's database and logged-in user when
 * validsession is 0 and ends the response otherwise. Page_Load does nothing.
 */
using System;
using System.Web;
using Fendetec.Util;
using Fendetec.Security;

public class Home : System.Web.UI.Page
{

    private karomidb obj_db;
    private user obj_loggedinuser;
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
