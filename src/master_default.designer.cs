public partial class master_default
{
    protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    protected global::System.Web.UI.WebControls.ContentPlaceHolder js_PageContent;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl DIV1;
    protected global::System.Web.UI.WebControls.ContentPlaceHolder PageContent;
}
