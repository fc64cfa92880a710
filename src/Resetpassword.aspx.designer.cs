public partial class Resetpassword
{
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div1;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div9;
    protected global::System.Web.UI.WebControls.Label headerlabel;
    protected global::System.Web.UI.HtmlControls.HtmlForm login;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl id_layouttemplate;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div15;
    protected global::System.Web.UI.WebControls.Label lbltitlemsg;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div4;
    protected global::System.Web.UI.WebControls.Label oldpwdlabel;
    protected global::System.Web.UI.WebControls.TextBox oldpwd;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator oldPasswordRequired;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div10;
    protected global::System.Web.UI.WebControls.TextBox newpwd;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator UserNameRequired;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div11;
    protected global::System.Web.UI.WebControls.TextBox confirmpwd;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator PasswordRequired;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div12;
    protected global::System.Web.UI.WebControls.Label ErrMessage;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div13;
    protected global::System.Web.UI.WebControls.Button btnResetPassword;
    protected global::System.Web.UI.WebControls.Label lblMessage;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div17;
}
