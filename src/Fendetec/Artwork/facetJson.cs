namespace Fendetec.Artwork
{
    /// <summary>A facet item as the search page lists it: the facet, the item's label and value.</summary>
    public class facetJson
    {
        public string facet { get; set; }
        public string label { get; set; }
        public string labelValue { get; set; }
        public string value { get; set; }
    }
}
