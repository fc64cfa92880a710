/*
 * Data holders for file extensions and the processors they are assigned to. assetextensionDetails
 * wraps a list of assetextensionDetail, and AssetprocessorExtensions pairs one processor's id and
 * name with its selected extensions.
 */
using System.Collections.Generic;

namespace Fendetec.Version5.DMS.Assetprocessor
{
    public class assetextensionDetails
    {
        public List<assetextensionDetail> extensionlist { get; set; }
        public assetextensionDetails()
        {
            // Starting with an empty list means callers can add extensions straight away without a
            // null check.
            extensionlist = new List<assetextensionDetail>();
        }
    }
    public class assetextensionDetail
    {
        public string extension_id { get; set; }

        public string extension_name { get; set; }

        public string extension_type { get; set; }
    }
    public class AssetprocessorExtensions
    {
        public string processorid { get; set; }
        public string processorname { get; set; }

        /// <summary>
        /// This list has no constructor to create it, so it stays null until a caller or
        /// deserializer assigns it.
        /// </summary>
        public List<assetextensionDetail> selectExtension { get; set; }
    }
}
