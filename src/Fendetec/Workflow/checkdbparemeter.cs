using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Workflow
{
    /// <summary>
    /// Keeps the read-only database parameters of a form as they were (workflow engine). Not part of this build:
    /// setreadonly leaves the form XML as it is given.
    /// </summary>
    public class checkdbparemeter : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        #endregion variables

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }

        public int setreadonly(DataSet obj_readonly, string str_formxml, string str_oldxml, ref string str_updatedxml)
        {
            errorlogger.logmessage("Fendetec.Workflow.checkdbparemeter.setreadonly: the workflow engine is not part of this build");
            return -1;
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
