using System.Web;

namespace Fendetec.Security
{
    /// <summary>
    /// The product's pages by key (their paths below the virtual folder) and the return URL of a request.
    /// </summary>
    public static class links
    {
        #region methods
        /// <summary>
        /// LOGIN_DEFAULT is the sign-in page, LOGIN_RESPONSE the page a signed-in user lands on.
        /// </summary>
        public static string pageurl(string str_key)
        {
            switch (str_key)
            {
                case "LOGIN_DEFAULT":
                    return "/login/login.aspx";
                case "LOGIN_RESPONSE":
                    return "/HomePage/UserLogin.aspx";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The current request's URL, encoded for a query value.
        /// </summary>
        public static string returl()
        {
            return HttpUtility.UrlEncode(HttpContext.Current.Request.RawUrl);
        }
        #endregion methods
    }
}
