namespace Fendetec.Version5.ContentType
{
    /// <summary>A control type a metadata field can take (portal_sys_controltypes).</summary>
    public class ControlTypeDetails
    {
        public string id { get; set; }
        public string name { get; set; }
        public string displayName { get; set; }
        public string description { get; set; }
        public bool isActive { get; set; }
    }
}
