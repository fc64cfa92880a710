namespace Fendetec.Artwork
{
    /// <summary>
    /// One file moved between a workflow's package and the artwork repository (table artwork_filemovement): the
    /// files and versions on both sides, how it moved, and the status and error of the move.
    /// </summary>
    public class fileMovement
    {
        public enum movement_type
        {
            create = 1,
            send = 2
        }

        public enum status
        {
            success = 1,
            failure = 2
        }

        public string packageID { get; set; }
        public string workflowFileId { get; set; }
        public string workflowFileversionID { get; set; }
        public string workflowRepositoryID { get; set; }
        public string artworkFileId { get; set; }
        public string artworkFileversionID { get; set; }
        public string artworkRepositoryID { get; set; }
        public movement_type movementType { get; set; }
        public status movementStatus { get; set; }
        public int int_error_number { get; set; }
        public string error_text { get; set; }
    }
}
