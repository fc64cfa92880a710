using System;
using Fendetec.Security;
using Fendetec.Util;

namespace Fendetec.Messaging
{
    /// <summary>
    /// Queues a mail (procedure msg_addEmail); the mail sender outside this product sends the queue.
    /// </summary>
    public class email : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private user obj_loggedinuser;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public user loggedinuser { set { obj_loggedinuser = value; } }
        #endregion properties

        #region methods
        /// <summary>
        /// Queues the mail for the db's tenant; str_mailid gets the new mail's id. 0 when queued.
        /// </summary>
        public int add(string str_to, string str_subject, string str_body, string str_from, string str_cc, string str_bcc, string str_objectxml, ref string str_mailid)
        {
            str_mailid = glbfunctions.getuniquenumber(obj_loggedinuser == null ? "" : obj_loggedinuser.user_kid);
            return obj_db.ExecuteProcedure(obj_db.datadb + "msg_addEmail", str_mailid, str_to ?? "", str_from ?? "", str_cc ?? "", str_bcc ?? "", str_subject ?? "", str_body ?? "", "", 1, 0, str_objectxml ?? "", obj_db.tenantid);
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
