/*
 * Admin page that takes its database handle and logged-in user from the master page during
 * PreInit, and ends the response when the master reports an invalid session.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net.Mail;
using Fendetec;
using Fendetec.Util;
using Fendetec.Security;
  namespace valrilio.admin
    {
        public class ApplicationModule : System.Web.UI.Page
        {
            private karomidb obj_db;
            private Fendetec.Security.user obj_loggedinuser;
            protected void page_PreInit(object sender, EventArgs e)
            {

                // Only validsession == 0 is accepted. Any other value calls Response.End, which
                // stops the request before Page_Load runs.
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
            public master_default Master
            {
                get
                {
                    // Casts base.Master to master_default, so hosting this page under a different
                    // master type throws InvalidCastException.
                    return (master_default)base.Master;
                }
            }

            protected void Page_Load(object sender, EventArgs e)
            {


            }
        }
    }
