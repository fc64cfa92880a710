/*
 * Marks whether a browse entry is the default, with isDefault stored as 1 and notDefault as 0.
 */
using Fendetec.DMS.SqlStorage;
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5.Object;
using Fendetec.Version5.Security;
using System.Data.SqlClient;

namespace Fendetec.Version5.DMS.Browse
{
    public enum BrowseDefault
    {
        isDefault = 1,
        notDefault = 0
    }
}
