using System.Collections.Generic;
using Fendetec.Version5.Comments;

namespace Fendetec.Version5.workflow
{
    /// <summary>
    /// Where a request stands: its definition, the request (package), the work item and participant instance of the
    /// current user, the transition chosen and the tenant's flags.
    /// </summary>
    public class WfElements
    {
        public string definitionid { get; set; }
        public string packageid { get; set; }
        public string workitemid { get; set; }
        public string participantinstanceid { get; set; }
        public string selectedtransitionid { get; set; }
        public Users currentParticipant { get; set; }
        public string currentUserLoginId { get; set; }
        public int activeParticipantList { get; set; }
        public int cfrFlag { get; set; }
        public int utcflag { get; set; }
        public List<TransitionAction> transitions;
    }
}
