using System;

namespace Fendetec.Security
{
    /// <summary>
    /// The session of a page that is called with its session id and company (a page method, or a page the viewer
    /// opens): sessionstatus is 0 for a live session, -1 otherwise.
    /// </summary>
    public class httpsessionwebmethod : IDisposable
    {
        #region variables
        private int int_sessionstatus = -1;
        private string str_companyid = "";
        private string str_userid = "";
        private string str_tenantid = "";
        private string str_tenantdbid = "";
        #endregion variables

        public httpsessionwebmethod(string str_sessionid, string str_companyid)
        {
            if (httpsession.findsession(str_sessionid, str_companyid, out str_userid, out str_tenantid, out str_tenantdbid))
            {
                this.str_companyid = str_companyid;
                int_sessionstatus = 0;
            }
        }

        #region properties
        public int sessionstatus { get { return int_sessionstatus; } }
        public string companyid { get { return str_companyid; } }
        public string userid { get { return str_userid; } }
        public string tenantid { get { return str_tenantid; } }
        public string tenantdbid { get { return str_tenantdbid; } }
        #endregion properties

        public void Dispose()
        {
        }
    }
}
