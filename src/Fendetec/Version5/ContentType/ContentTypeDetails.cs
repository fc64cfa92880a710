namespace Fendetec.Version5.ContentType
{
    /// <summary>An application's content type: its name, description and form display name; parentElements names the application.</summary>
    public class ContentTypeDetails
    {
        public string id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string displayName { get; set; }
        public ParentElements parentElements { get; set; }

        public ContentTypeDetails()
        {
            parentElements = new ParentElements();
        }
    }
}
