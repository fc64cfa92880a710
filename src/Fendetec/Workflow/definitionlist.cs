using System;
using Fendetec.Util;

namespace Fendetec.Workflow
{
    /// <summary>The workflow definitions of a tenant; the callers list them with their own query.</summary>
    public class definitionlist : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
    }
}
