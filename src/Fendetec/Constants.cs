namespace Fendetec
{
    /// <summary>
    /// Status codes and fixed keys shared by the business layer.
    /// </summary>
    public static class Constants
    {
        public const int staterr_user_deactivated = 20;
        public const int staterr_user_inactive = 23;
        public const int staterr_user_locked = 49;

        /// <summary>The mail template (portal_msg_email_template) of the forgot-password mail.</summary>
        public const string karomiserver_id_resetpasswordmailtemplate = "0011RESETPWDLINKTEMPLATE000001";

        /// <summary>The return code of a method that is done.</summary>
        public const int RETURN_SUCCESS = 0;
        /// <summary>The first table of a DataSet.</summary>
        public const int TABLE_FIRST = 0;
        /// <summary>The first row or column.</summary>
        public const int FIRST_INDEX = 0;
        public const int COUNT_ZERO = 0;
        /// <summary>The return code of a method that is done (as RETURN_SUCCESS).</summary>
        public const int sucess = 0;
    }
}
