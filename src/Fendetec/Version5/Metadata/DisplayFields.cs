/*
 * Collects display configuration for three views (list, tile and viewer), plus each asset paired
 * with its metadata and a separate allCommonMetaData list. The constructor creates all five lists
 * empty. The nested AssetMetadataList also creates its asset and its metadata list, so a fresh
 * instance has no null members until a setter assigns one.
 */
using Fendetec.Version5.DMS.Assets;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;

namespace Fendetec.Version5.Metadata
{
    public class DisplayFields
    {

        public DisplayFields()
        {
            listView = new List<DisplayField>();
            tileView = new List<DisplayField>();
            viewerView = new List<DisplayField>();

            allAssets = new List<AssetMetadataList> ();
            allCommonMetaData = new List<MetaData>();

        }
        public List<DisplayField> listView { get; set; }

        public List<DisplayField> tileView { get; set; }

        public List<DisplayField> viewerView { get; set; }

        public List<AssetMetadataList> allAssets { get; set; }

        public List<MetaData> allCommonMetaData { get; set; }

        public class AssetMetadataList
        {
            public AssetMetadataList()
            {
                asset = new Assets();
                metaDataList = new List<MetaData>();
            }
            public Assets asset { get; set; }
            public List<MetaData> metaDataList { get; set; }

        }
        /// <summary>
        /// Pairs a metadata id with its name, both kept as strings.
        /// </summary>
        public class MetaData
        {
            public string metaDataId { get; set; }
            public string metaDataName { get; set; }
        }

    }
}
