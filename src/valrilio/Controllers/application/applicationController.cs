/*
 * Declares a Web API controller that derives from ApiController and defines no actions of its own.
 */
using System.Web.Http;
using Fendetec;
using Fendetec.Util;
using Fendetec.Version5.Object;
using Fendetec.Version5.Metadata;
using Fendetec.Version5.User;
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;
using Fendetec.Version5.DMS;
namespace valrilio.Controllers.application
{
    public class ApplicationController : ApiController
    {
        #region- Rest Services

        #endregion
    }
}
