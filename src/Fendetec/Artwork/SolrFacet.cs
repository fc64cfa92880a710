using System.Collections.Generic;
using System.Linq;

namespace Fendetec.Artwork
{
    /// <summary>
    /// A facet of a search answer (a field the hits are counted by) with its items (the field's values).
    /// </summary>
    public class SolrFacet
    {
        /// <summary>One value of the facet and the number of hits that have it.</summary>
        public class Item
        {
            public int UID { get; set; }
            public string Name { get; set; }
            public string DisplayName { get; set; }
            public string FacetValue { get; set; }
            public string NodeValue { get; set; }
            public int MatchedCount { get; set; }
            public bool IsSelected { get; set; }
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int DisplayType { get; set; }
        public int DataType { get; set; }
        public List<Item> Items { get; private set; }

        public SolrFacet()
        {
            Items = new List<Item>();
        }

        /// <summary>The items the user has selected.</summary>
        public List<Item> GetSelectedItems()
        {
            return Items.Where(item => item.IsSelected).ToList();
        }
    }
}
