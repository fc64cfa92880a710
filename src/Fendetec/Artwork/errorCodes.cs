namespace Fendetec.Artwork
{
    /// <summary>The outcome of an administration operation, as the request status it answers with.</summary>
    public enum errorCodes
    {
        OperationSuccess = (int)status.success,
        OperationFailed = (int)status.error
    }
}
