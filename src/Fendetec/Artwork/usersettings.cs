using System;
using Fendetec.Util;

namespace Fendetec.Artwork
{
    /// <summary>
    /// A user's settings (artwork_usersetting): how many days the user's e-mailed password links stay valid.
    /// </summary>
    public class usersettings : IDisposable
    {
        #region variables
        private karomidb obj_db;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        #endregion properties

        #region methods
        /// <summary>Adds the settings of a user: links valid int_linkvalid days, and the user's unique number.</summary>
        public int add(string str_userkid, int int_linkvalid, int int_uniquenumber)
        {
            return obj_db.Execute("insert into " + obj_db.datadb + "artwork_usersetting (userkid, link_valid, unique_number) values (@p0, @p1, @p2)", str_userkid, int_linkvalid, int_uniquenumber);
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
