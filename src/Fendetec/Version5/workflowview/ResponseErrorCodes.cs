namespace Fendetec.Version5.workflowview
{
    /// <summary>The codes the workflow engine answers its callers with.</summary>
    public static class ResponseErrorCodes
    {
        /// <summary>Done.</summary>
        public const int ERR_SUCCESS = 0;
    }
}
