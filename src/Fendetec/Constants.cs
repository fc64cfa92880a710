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
    }
}
