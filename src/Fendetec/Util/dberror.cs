namespace Fendetec.Util
{
    /// <summary>
    /// The last error of a karomidb (karomidb.error).
    /// </summary>
    public class dberror
    {
        public string description { get; set; }
        /// <summary>The error's text (as description).</summary>
        public string message { get { return description; } }
    }
}
