/*
 * Before the page builds, copies the master page's database object and logged-in user into fields,
 * but only when the master reports session status 0.
 */
using System;
using System.Web.UI;

using Fendetec.Security;
using Fendetec.Util;

public class administrator : System.Web.UI.Page
{
    #region variables

    private karomidb obj_db;
    private user obj_loggedinuser;

    protected string str_xml;

    #endregion variables

    #region events

    protected void page_PreInit(object sender, EventArgs e)
    {
        if (Master.validsession == 0)
        {
            obj_db = Master.db;
            obj_loggedinuser = Master.loggedinuser;
            return;
        }
        // Any nonzero status stops the request here, so nothing after PreInit runs for an expired
        // session.
        Response.End();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    #endregion events

    #region properties

    public new master_default Master
    {
        get
        {
            return (master_default)base.Master;
        }
    }

    #endregion properties
}
