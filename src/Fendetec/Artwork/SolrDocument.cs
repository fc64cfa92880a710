namespace Fendetec.Artwork
{
    /// <summary>A document of a search answer.</summary>
    public class SolrDocument
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
