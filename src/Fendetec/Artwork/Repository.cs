namespace Fendetec.Artwork
{
    /// <summary>
    /// The DMS places of an application: its primary repository, box and folder, its search, its content type and
    /// that content type's form version.
    /// </summary>
    public class Repository
    {
        public string RepositoryID { get; set; }
        public string BoxID { get; set; }
        public string FolderID { get; set; }
        public string SearchID { get; set; }
        public string ContentTypeID { get; set; }
        public string FormVersionID;
    }
}
