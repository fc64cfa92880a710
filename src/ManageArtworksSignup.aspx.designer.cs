public partial class ManageArtworksSignup
{
    protected global::System.Web.UI.WebControls.Login Login1;
    protected global::System.Web.UI.WebControls.Label lblMessage;
}
