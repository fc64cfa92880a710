namespace Fendetec.Messaging
{
    /// <summary>
    /// The data of a workflow e-mail's deep link (encrypted in the link's data value).
    /// </summary>
    public class WorkflowEmailLink
    {
        public string viewtype { get; set; }
        public string applicationId { get; set; }
        public string workitemid { get; set; }
        public string selectedinbox { get; set; }
        public string fileId { get; set; }
    }
}
