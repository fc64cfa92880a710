namespace Fendetec.Version5.workflow
{
    /// <summary>An e-signature: the request being submitted with the user's password, comment and reason.</summary>
    public class WfSecurity
    {
        public WfElements packageDetails { get; set; }
        public string password { get; set; }
        public string comment { get; set; }
        public string reason { get; set; }
        /// <summary>Whether the password was right (the answer sets it).</summary>
        public bool isValid { get; set; }
    }
}
