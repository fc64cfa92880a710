/*
 * When the master page reports validsession as 0, the page takes its database connection and
 * signed-in user before it is built; any other value ends the response.
 */
using System;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LAMBDADIAG = System.Diagnostics;
using System.Web.UI.WebControls;

public partial class Contenttype : System.Web.UI.Page
{
    private Fendetec.Util.karomidb obj_db;
    private Fendetec.Security.user obj_loggedinuser;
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

    /// <summary>
    /// The cast throws if the page uses another master type.
    /// </summary>
    public master_default Master
    {
        get { return (master_default)Page.Master; }
    }
}
