/*
 * Declares permission enums for applications, forms, DMS actions, search filters and workflow
 * steps, plus a permission kind. Every enum except permission_Type uses distinct powers of two, so
 * several rights can be combined in one integer.
 */
using Fendetec.Util;
using System.Data.SqlClient;
using Fendetec.Version5.User;
using Fendetec.Version5.Session;

namespace Fendetec.Version5.Security
{
    #region share_Permission

    public enum ApplicationSecurity
    {
        DMS = 1,
        Workflow = 2,
        Report=4

    }
    public enum FormSecurity
    {
        Read = 1,
        Write = 2,
        Modify = 4,
        FullControl = 8,
    }
    /// <summary>
    /// Each value is a single bit. For example, View|Download gives 1 + 16 = 17, and (rights &amp;
    /// 16) != 0 tests whether the download right is present.
    /// </summary>
    public enum DMSSecurity
    {
        View = 1,
        Upload = 2,
        Update = 4,
        Share = 8,
        Download = 16,
        Delete = 32,
        Archive = 64,
        viewArchive = 128,
    }
    #region Searchfilter
    public enum SecurityConstants
    {
        Application = 1,
        DMS = 2,
        Workflow = 4,
        Report = 8,
        Download = 16,
        Share = 32,
        Upload = 64,
        Delete = 128,
        Initiate = 256
    }
    #endregion


    #region Permission
    public enum WorkflowSecurity
    {
        Initiate = 1,
        Approve = 2,
        Share = 4,
        Download = 8,
        Delete = 16
    }

    #endregion
    public enum permission_Type
    {
        primaryType = 0,
        extendedType = 1,
        moduleType=3

    }
    #endregion
}
