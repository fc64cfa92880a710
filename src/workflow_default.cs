/*
 * Page that checks the master's validsession flag before init. Only when the flag is zero does it
 * take the database and logged-in user from the master and read viewId and workitemId from the
 * query string. Otherwise it ends the response.
 */
using System;
using System.Web.UI;
using Fendetec.Util;
using Fendetec.Security;

public class workflow_default : Page
{
    private karomidb obj_db;
    private user obj_loggedinuser;
    /// <summary>
    /// Stays empty when the query value is absent.
    /// </summary>
    protected string viewId = string.Empty;
    protected string workitemId = string.Empty;

    protected void page_PreInit(object sender, EventArgs e)
    {
        if (Master.validsession == 0)
        {
            obj_db = Master.db;
            obj_loggedinuser = Master.loggedinuser;

            if (Request.QueryString["viewId"] != null)
            {
                viewId = Request.QueryString["viewId"].ToString();
            }
            if (Request.QueryString["workitemId"] != null)
            {
                workitemId = Request.QueryString["workitemId"].ToString();
            }
        }
        else
        {
            // Response.End stops the rest of the page from processing.
            Response.End();
        }
    }

    protected void Page_Load(object sender, System.EventArgs e)
    {

    }

    public master_default Master
    {
        get
        {
            return (master_default)base.Master;
        }
    }
}
