/*
 * Plain data types for search requests and results, with no methods and no shared state.
 * searchvalues holds the parameters of one request. SelectedObjects holds result payloads as
 * Newtonsoft JSON objects beside a DataSet. FolderSelectionJson gathers lists of SelectedData,
 * SolrFolder and PivotFields, plus paging and error flags, into one result object. SolrFolder
 * nests through its own list to form a tree.
 */
using System.Collections.Generic;
using System.Data;
using System.Web.Http;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Fendetec.Version5.DMS {
    /// <summary>
    /// Every member is an auto-property with no defaults, so unset ints are 0, bools false, and
    /// strings and lists (checkedItems, fq) null until assigned.
    /// </summary>
    public class searchvalues {
        public int start { get; set; }
        public string showhit { get; set; }
        public int showminor { get; set; }
        public string q { get; set; }
        public bool generateFacetItems { get; set; }
        public string generateNextFacetItems { get; set; }
        public bool facet { get; set; }
        public string chkSearch { get; set; }
        public string dashboardId { get; set; }
        public string applicationId { get; set; }
        public int currentPage { get; set; }
        public string facetType { get; set; }
        public string ItemName { get; set; }
        public List<Fendetec.Artwork.checkedFacets> checkedItems { get; set; }
        public string sort { get; set; }
        public string generateAutoComplete { get; set; }
        public string searchdata { get; set; }
        public int maxRecords { get; set; }
        public List<string> fq { get; set; }
        public bool bookmark { get; set; }
        public bool isLookup { get; set; }
        public bool isDefaultBrowse { get; set; }
        public string browseId { get; set; }
    }

    /// <summary>
    /// Public fields rather than properties; the JToken fields can hold any JSON value kind,
    /// including null.
    /// </summary>
    public class SelectedObjects {
        public JObject objects;
        public int totalCount;
        public JToken highlights;
        public JToken debug;
        public JToken response;
        public DataSet boxList;
        public int DMSSecutiy;

    }

    public class SolrFolder {
        public string folderfield { get; set; }
        public string itemCount { get; set; }
        public string fieldValue { get; set; }
        public string facetName { get; set; }
        public string folderIconId { get; set; }
        /// <summary>
        /// Self-referencing list makes folders a tree of any depth, where a null or empty list ends
        /// a branch.
        /// </summary>
        public List<SolrFolder> subFolder { get; set; }
    }
    public class FolderSelectionJson {
        
        public string ResultHTML { get; set; }
        public List<SelectedData> TabData { get; set; }
        public List<SolrFolder> SelectionData { get; set; }
        public List<PivotFields> PivotFields { get; set; }
        public int currentPage { get; set; }
        /// <summary>
        /// When IsError is true, ErrorMessage carries the text; nothing here enforces that pairing.
        /// </summary>
        public bool IsError { get; set; }
        public bool nextPage { get; set; }
        public string ErrorMessage { get; set; }
        public List<Fendetec.Artwork.facetJson> SelectedFacetData { get; set; }
        public int externalSecurity { get; set; }
    }
    public class SelectedData {
        public string itemName { get; set; }
        public string itemValue { get; set; }
        public string facetValue { get; set; }
    }
    public class PivotFields {
        public string fieldName { get; set; }
        public string facetName { get; set; }
        public string fieldOrder { get; set; }
        public string fieldId { get; set; }
    
    }
}
