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
        /// <summary>The error's text (as description).</summary>
        public string errormessage { get { return description; } }
        /// <summary>What raised the error (the exception's source).</summary>
        public string source { get; set; }
        /// <summary>The karomidb method that failed, with what it ran.</summary>
        public string functionname { get; set; }
    }
}
