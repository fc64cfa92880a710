/*
 * Plain data classes that carry assets, their metadata fields and viewer data. They have no
 * behavior beyond two constructors that create empty lists. MasterFormFields holds a list of
 * MetadataFields, and a MetadataFields entry can hold an RptFieldRow whose columnList is again
 * MetadataFields, so repeating groups form a recursive tree. AssetSmarttag points to a
 * ViewerMetaData, which pairs DmsViewerData entries, each with an optional SmartTagConfig, with
 * ViewerButtons. AssetFields carries a paged list request.
 */
using System;
using System.Collections.Generic;
using Fendetec.Version5.Xml;
using Fendetec.Artwork;
using Fendetec.Version5.DMS.Assets;
using Fendetec.Version5.DMS.Assetprocessor;

namespace Fendetec.Version5.DMS.Assets
{
    public class Assets
    {
        public int active;

        public string assetName { get; set; }


        public string assetId { get; set; }

        public string assetVersionId { get; set; }

        public string assetVersionNo { get; set; }

        public string applicationId { get; set; }

        public string parentFormVid { get; set; }

        public string contentTypeId { get; set; }
    }
    /// <summary>
    /// start and length set the row window and draw is the request counter, while search and order
    /// hold the filter term and the column orderings.
    /// </summary>
    public class AssetFields// for Ajax PAGINATION
    {
        public string applicationId { get; set; }
        public string parentFormVid { get; set; }
        public string assetVersionId { get; set; }

        public int start { get; set; }
        public int length { get; set; }
        public int draw { get; set; }
        public SearchAssetFields search { get; set; }
        /// <summary>
        /// Each entry names a column by its integer index with a direction string, and the list is
        /// null unless filled.
        /// </summary>
        public List<AssetViewJsonOrder> order { get; set; }
    }
    public class AssetViewJsonOrder
    {
        public int column { get; set; }
        public string dir { get; set; }
    }
    public class SearchAssetFields
    {
        /// <summary>
        /// The search term and its flag are only carried here, and nothing in these classes reads
        /// them.
        /// </summary>
        public bool regex { get; set; }
        public string value { get; set; }
    }

    public class MasterFormFields
    {
        public string formVersionId { get; set; }

        public string applicationId { get; set; }

        public string assetId { get; set; }

        public string assetVId { get; set; }

        public string assetName { get; set; }

        public int actionToPerform { get; set; }

        public string contentTypeId { get; set; }

        public int assetActiveStatus { get; set; }

        public List<MetadataFields> fieldList { get; set; }

        public List<string> propertyList { get; set; }

        public List<ViewerButtons> repositoryList { get; set; }

        public List<ViewerButtons> boxList { get; set; }

        public int assetScopeType { get; set; }
        
        public string assetScopeTypeId { get; set; }
        
        public string indexAsset { get; set; }
        
        public string isSearch { get; set; }
        
        /// <summary>
        /// This count and request counter travel alongside the field lists, and nothing here ties
        /// totalCount to the length of fieldList.
        /// </summary>
        public int totalCount { get; set; }

        public int draw { get; set; }
    }

    public class MetadataFields
    {
        public string elementId { get; set; }

        public string displayname { get; set; }

        public string elementType { get; set; }

        public bool isMandatory { get; set; }

        public bool uniqueField { get; set; }

        /// <summary>
        /// length and maxLength are strings here, while SmartTagConfig.length is an int, so moving
        /// a value between them needs a conversion.
        /// </summary>
        public string length { get; set; }

        public string maxLength { get; set; }

        public string facetName { get; set; }

        public string FieldValue { get; set; }

        /// <summary>
        /// isrepeat and isRepeatField are two separate flags, and nothing here keeps them in step.
        /// </summary>
        public bool isrepeat { get; set; }

        public bool isRepeatField { get; set; }

        public string parent { get; set; }

        /// <summary>
        /// The nested row holds more MetadataFields, which may hold rows of their own, so code
        /// walking this tree has to stop where repeatFields is null.
        /// </summary>
        public RptFieldRow repeatFields { get; set; }

        public bool ismultiValue { get; set; }

    }
    //Script to Download struture using elementId and values
    public class AssetTypeStructure
    {
        /// <summary>
        /// assetDetails stays null until assigned, but the constructor always creates instance
        /// empty.
        /// </summary>
        public Assets assetDetails;
        public List<Fieldset> instance;
        public AssetTypeStructure()
        {
            instance = new List<Fieldset>();
        }
    }

    public class ViewerMetaData
    {
        /// <summary>
        /// Neither list is created here, so both are null until set.
        /// </summary>
        public List<DmsViewerData> metadatalist;
        public List<Fendetec.Version5.DMS.Assets.ViewerButtons> buttons;
    }

    public class DmsViewerData
    {
        public string name { get; set; }
        /// <summary>
        /// A list, so one name can carry several values.
        /// </summary>
        public List<string> value { get; set; }
        public string displayName { get; set; }

        public string type { get; set; }

        public bool isrepeat { get; set; }

        public string parent { get; set; }

        public MappedValue mappedValue { get; set; }

        public SmartTagConfig config;

        /// <summary>
        /// These are two separate lists, and nothing enforces that they have the same length or
        /// stay aligned.
        /// </summary>
        public List<string> autoCompleteList;
        public List<string> autoCompleteValueList;


    }

    //to hold asset properties
    public class AssetSmarttag
    {
        public string assetVId { get; set; }

        public string fileId { get; set; }

        public string fileVersionId { get; set; }

        public string formVersionId { get; set; }

        /// <summary>
        /// fileDetails and metaData are public fields with no initializer, so they stay null until
        /// set.
        /// </summary>
        public WfFile fileDetails;

        public string objectType { get; set; }

        public ViewerMetaData metaData;

        public bool isWorkflow { get; set; }

        public int securityAccess { get; set; }
    }
    public class FileProperty
    {
        public string fileName { get; set; }

        public string addedBy { get; set; }
        public DateTime addedOn { get; set; }
        public string updatedBy { get; set; }
        public DateTime updatedOn { get; set; }
        public string fileSize { get; set; }
        public string highestVersionId { get; set; }
        public string hidhestVersionNo { get; set; }
    }

    // Smart tag card configuration
    public class SmartTagConfig
    {
        public bool isMandatory { get; set; }

        public bool isdisplayField { get; set; }

        public bool isHidden { get; set; }

        public bool isrepeat { get; set; }

        public bool ismultivalue { get; set; }

        /// <summary>
        /// An int here, unlike the string length and maxLength in MetadataFields.
        /// </summary>
        public int length { get; set; }
        public string datasetId { get; set; }
        public string datasetValue { get; set; }
        public string datasetText { get; set; }
    }

    public class DataSetValues
    {
        public string elementName { get; set; }
        /// <summary>
        /// This list is not initialized, so it is null until assigned.
        /// </summary>
        public List<string> autoCompleteList;
    }

    /* CLASS FOR ASSET VIEWER BUTTONS*/
    public class ViewerButtons
    {
        public string displayname { get; set; }
        public string id { get; set; }
        public string name { get; set; }

    }

    public class RptField
    {
        public string elementId { get; set; }
        public string displayname { get; set; }

        public string elementType { get; set; }


        /// <summary>
        /// Each row's columnList holds the MetadataFields for one repetition of the group.
        /// </summary>
        public List<RptFieldRow> rowList { get; set; }
    }

    public class RptFieldRow
    {
        public List<MetadataFields> columnList { get; set; }
    }

    public class AssetTypeMasterFields
    {
        public List<MetadataFields> fields { get; set; }

        /// <summary>
        /// Repeating groups are kept in a separate list from the plain fields.
        /// </summary>
        public List<RptField> repeatFields { get; set; }
    }
}
