/*
 * Lists two sort orders for document listings, numbered from 1, so the value 0 names neither
 * member.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Fendetec.Util;
using System.Data.SqlClient;
using Fendetec.Security;
using Fendetec.Version5.Session;
using Fendetec.Version5.Security;
using Fendetec.Version5.User;

namespace Fendetec.Version5.DMS
{
    public enum SortType
    {
        Myfiles = 1,
        RecentlyUpdated = 2
    }
}
