using System;
using Fendetec.Util;

namespace Fendetec.Global
{
    /// <summary>The page settings of an object (a workflow definition's pages); held by the workflow engine.</summary>
    public class pageconfig : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        #endregion variables

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
