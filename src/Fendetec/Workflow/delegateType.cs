namespace Fendetec.Workflow
{
    /// <summary>The scopes of a delegation, as the engine names them: the values of the delegation settings' delegateType.</summary>
    public static class delegateType
    {
        public const Fendetec.Version5.workflow.delegateType UpcomingRequest = Fendetec.Version5.workflow.delegateType.UpcomingRequests;
        public const Fendetec.Version5.workflow.delegateType AllRequest = Fendetec.Version5.workflow.delegateType.AllRequest;
    }
}
