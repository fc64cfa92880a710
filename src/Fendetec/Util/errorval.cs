namespace Fendetec.Util
{
    /// <summary>
    /// Return codes shared by the business layer: 0 is success (karomidb) and a valid input
    /// (config.checkinput), 30000 an invalid one.
    /// </summary>
    public static class errorval
    {
        public enum returnval
        {
            success = 0,
            inputvalid = 0,
            inputinvalid = 30000
        }
    }
}
