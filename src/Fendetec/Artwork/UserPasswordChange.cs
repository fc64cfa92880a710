using System;

namespace Fendetec.Artwork
{
    /// <summary>
    /// The data of a set-password link (encrypted in the link's data value, with its MD5 in h).
    /// </summary>
    public class UserPasswordChange
    {
        public string user_kid;
        public string user_emailID;
        public string tenantID;
        public DateTime link_date;
        public string id;
    }
}
