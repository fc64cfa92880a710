namespace Fendetec.Version5.Session
{
    /// <summary>
    /// One choice of a list as the client shows it (collection items, checklist items).
    /// </summary>
    public class option
    {
        public string id { get; set; }
        public string name { get; set; }
        public string displayName { get; set; }
        public string attribute { get; set; }
        public bool disable { get; set; }
    }
}
