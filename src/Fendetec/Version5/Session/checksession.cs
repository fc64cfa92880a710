using System;
using Fendetec.Security;
using Fendetec.Util;

namespace Fendetec.Version5.Session
{
    /// <summary>
    /// The session of an API request. getsessionbyid gives an open database for the session's tenant
    /// and the session's user; the database is null when the session is not live or the user is locked.
    /// </summary>
    public class checksession : IDisposable
    {
        #region methods
        public void getsessionbyid(string str_sessionid, string str_companyid, out karomidb obj_db, out user obj_user)
        {
            string str_userid;
            string str_tenantid;
            string str_tenantdbid;
            obj_db = null;
            obj_user = null;
            try
            {
                if (!httpsession.findsession(str_sessionid, str_companyid, out str_userid, out str_tenantid, out str_tenantdbid))
                {
                    return;
                }
                obj_db = new karomidb(str_companyid, str_tenantdbid, glbfunctions.karomienterprisedirectory());
                obj_db.open(obj_db.sessionconn, obj_db.dbtype);
                obj_db.loadtenantdetails(str_tenantid);
                obj_db.load_systemformats();

                obj_user = new user();
                obj_user.db = obj_db;
                obj_user.loaduser(str_userid);
                if (obj_user.userlocked == 3)
                {
                    obj_db.Dispose();
                    obj_db = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "checksession.getsessionbyid");
                obj_db = null;
            }
        }

        public void Dispose()
        {
        }
        #endregion methods
    }
}
