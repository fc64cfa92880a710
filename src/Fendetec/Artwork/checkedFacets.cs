namespace Fendetec.Artwork
{
    /// <summary>A facet item the user ticked on the search page.</summary>
    public class checkedFacets
    {
        public string FacetType { get; set; }
        public string ItemName { get; set; }
    }
}
