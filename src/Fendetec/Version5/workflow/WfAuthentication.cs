using System.Collections.Generic;

namespace Fendetec.Version5.workflow
{
    /// <summary>The e-signature attempts of a request.</summary>
    public class WfAuthentication
    {
        /// <summary>One attempt: who signed at which step, when, and whether it succeeded.</summary>
        public class WorkflowAuthenticationDetails
        {
            public string activityName { get; set; }
            public string reviewedBy { get; set; }
            public string attemptDate { get; set; }
            public string attemptTime { get; set; }
            public string isSuccess { get; set; }
            public string reason { get; set; }
            public string Comment { get; set; }
        }

        public bool IsSuccess { get; set; }
        public List<WorkflowAuthenticationDetails> WfAuthenticationDetails { get; private set; }

        public WfAuthentication()
        {
            WfAuthenticationDetails = new List<WorkflowAuthenticationDetails>();
        }
    }
}
