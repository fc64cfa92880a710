/*
 * DataProcess selects new, existing or all workflows, and delegateType selects upcoming or all
 * requests. The first member of each is 0, so a field of either type that is never set holds that
 * member.
 */
using Fendetec.Util;
using Fendetec.Version5.Metadata;
using Fendetec.Version5.Object;
using Fendetec.Version5.User;
using Fendetec.Version5.Security;
using System.Data.SqlClient;

namespace Fendetec.Version5.workflow
{
    #region - Constructors

    #endregion -[Workflow] Constructors

    #region - Public Methods

    #endregion -[Workflow] Public Methods

    #region - Public Properties
    public enum DataProcess
    {
        New = 0,
        Existing = 1,
        AllWorkFlow = 2
    }
    public enum delegateType
    {
        UpcomingRequests = 0,
        AllRequest = 1
    }
    #endregion - Public Properties
}
