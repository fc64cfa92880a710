namespace Fendetec.Security
{
    /// <summary>
    /// Codes shared by the pages.
    /// </summary>
    public static class COMMON
    {
        #region enums
        /// <summary>
        /// The session states of httpsession.sessionstatus.
        /// </summary>
        public enum VALIDATION
        {
            VALID_USERSESSION = 0
        }
        #endregion enums
    }
}
