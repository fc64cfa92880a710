namespace Fendetec.Util
{
    /// <summary>
    /// The last error of a karomidb (karomidb.error).
    /// </summary>
    public class dberror
    {
        public string description { get; set; }
    }
}
