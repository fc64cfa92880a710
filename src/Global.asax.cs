using System;
using System.Reflection;
using System.Web;
using System.Web.Http;
using System.Web.SessionState;
using System.Web.UI;

namespace Fendetec
{
    // The application class of web/Global.asax. It is not named Global: Fendetec.Global is a namespace of the
    // product (errorconstants, pageconfig, ...) and a class of that name beside it would not compile.
    public class GlobalApplication : System.Web.HttpApplication
    {
        #region Application events
        protected void Application_Start(object sender, EventArgs e)
        {
            // One route for every Web API controller; {module} is the controller's folder.
            GlobalConfiguration.Configure(config => config.Routes.MapHttpRoute("api", "api/{module}/{controller}/{action}"));
            // Magick.NET's Linux native (ICPython.aspx.cs) carries a glib of its own: loaded after libgdiplus
            // (System.Drawing) has brought the system's glib into the process, it aborts the process, so it is loaded first.
            string str_magickfeatures = ImageMagick.MagickNET.Features;
        }

        protected void Application_PostMapRequestHandler(object sender, EventArgs e)
        {
            // The master page classes read Session.LCID inside API calls too. Mono's SessionStateModule ignores
            // SetSessionStateBehavior and only looks for IRequiresSessionState on the handler, so the Web API
            // handler is wrapped in one that carries it.
            HttpContext obj_context = HttpContext.Current;
            IHttpAsyncHandler obj_handler = obj_context.Handler as IHttpAsyncHandler;
            if (isapirequest() == true && obj_handler != null && !(obj_handler is IRequiresSessionState))
            {
                obj_context.Handler = new sessionhandler(obj_handler);
            }
        }

        protected void Application_PreRequestHandlerExecute(object sender, EventArgs e)
        {
            // The pages name their handler page_PreInit: .NET wires page events ignoring case, Mono only wires
            // Page_PreInit, so the handler is wired here.
            Page obj_page = HttpContext.Current.Handler as Page;
            MethodInfo obj_method = obj_page == null ? null : obj_page.GetType().GetMethod("page_PreInit", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (obj_method != null)
            {
                obj_page.PreInit += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), obj_page, obj_method);
            }
            // Response.End aborts the thread; when the page catches that in a catch block that has a finally, Mono
            // at times does not raise it again at the block's end, and the page goes on rendering after the content
            // it ended with. The abort is still requested then, so the response is ended again at the next step.
            if (obj_page != null)
            {
                EventHandler obj_endagain = (obj_sender, obj_args) =>
                {
                    if ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
                    {
                        HttpContext.Current.Response.End();
                    }
                };
                obj_page.InitComplete += obj_endagain;
                obj_page.LoadComplete += obj_endagain;
                obj_page.PreRenderComplete += obj_endagain;
            }
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            // The masters redirect from their constructor. Mono hands the redirect's ThreadAbortException on
            // as the page's error (wrapped, as the master is made by reflection) instead of ending the request,
            // so the redirect that is under way is kept.
            Exception obj_error = Server.GetLastError();
            while (obj_error != null && !(obj_error is System.Threading.ThreadAbortException))
            {
                obj_error = obj_error.InnerException;
            }
            if (obj_error != null && Response.IsRequestBeingRedirected)
            {
                Server.ClearError();
            }
        }
        #endregion

        #region Helpers
        private static bool isapirequest()
        {
            String str_path = HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath;
            return str_path != null && str_path.StartsWith("~/api/", StringComparison.OrdinalIgnoreCase);
        }

        // Runs the wrapped handler unchanged; it only tells the session module that the request needs the session.
        private sealed class sessionhandler : IHttpAsyncHandler, IRequiresSessionState
        {
            private readonly IHttpAsyncHandler obj_inner;

            public sessionhandler(IHttpAsyncHandler obj_handler)
            {
                obj_inner = obj_handler;
            }

            public bool IsReusable
            {
                get { return false; }
            }

            public void ProcessRequest(HttpContext context)
            {
                obj_inner.ProcessRequest(context);
            }

            public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData)
            {
                return obj_inner.BeginProcessRequest(context, cb, extraData);
            }

            public void EndProcessRequest(IAsyncResult result)
            {
                obj_inner.EndProcessRequest(result);
            }
        }
        #endregion
    }
}
