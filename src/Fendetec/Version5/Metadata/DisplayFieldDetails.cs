/*
 * Holds one display field as plain strings (metadata id, position, column name, display name and
 * value), with no parsing or validation.
 */
using Fendetec.Version5.DMS.Assets;
using System.Data.SqlClient;
using System.Net.Http;

namespace Fendetec.Version5.Metadata
{
    public class DisplayFieldDetails
    {
        public string metadataId { get; set; }
        public string position { get; set; }
        public string columnName { get; set; }
        public string metadataDisplayName { get; set; }
        public string value { get; set; }
    }
}
