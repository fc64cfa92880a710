/*
 * Base page that copies the filevid and kid query values into protected fields on load; a missing
 * value leaves its field null. The unload and pre-init handlers do nothing.
 */
using Fendetec.Security;
using System.Web;
using System.Web.UI;

public class ViewerBase : Page
{
    protected string filevid;
    protected string sessionid;

    protected void Page_Load(object sender, System.EventArgs e)
    {
        filevid = Request.QueryString["filevid"];
        sessionid = Request.QueryString["kid"];
    }

    protected void Page_Unload(object sender, System.EventArgs e)
    {
    }

    protected void page_PreInit(object sender, System.EventArgs e)
    {
    }

    public masterpages_defaultempty Master
    {
        // The cast throws if the page uses a different master type.
        get { return (masterpages_defaultempty)base.Master; }
    }
}
