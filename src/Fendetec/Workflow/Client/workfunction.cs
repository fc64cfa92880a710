using System;
using Fendetec.Util;

namespace Fendetec.Workflow.Client
{
    /// <summary>The functions a definition's scripts and work items share while one request is worked on: its database and user.</summary>
    public class workfunction : IDisposable
    {
        #region properties
        public karomidb db { get; set; }
        public Fendetec.Security.user loggedinuser { get; set; }
        #endregion properties

        public void Dispose()
        {
            db = null;
            loggedinuser = null;
        }
    }
}
