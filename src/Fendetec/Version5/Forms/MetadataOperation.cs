namespace Fendetec.Version5.Forms
{
    /// <summary>The metadata of a content type's form.</summary>
    public static class MetadataOperation
    {
        /// <summary>The system fields every content type's form holds: its asset type version, asset type name and asset type.</summary>
        public enum systemMetadataList
        {
            assettypevid,
            assetversionname,
            assettypeid
        }
    }
}
