/*
 * Chooses how input dates are read: ISO style is 0 and JSON style is 1. Because isodateformat is
 * 0, an InputDateFormat field that is never assigned reads as isodateformat.
 */
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5.Metadata;
using Fendetec.Version5.Object;
using Fendetec.Version5.Security;
using System.Data.SqlClient;

namespace Fendetec.Version5.User
{
    #region - User Module
    #region - Constructors

    #endregion -[User Module] Constructors

    #region - Public Methods


    #endregion -[User Module] Public Methods

    #region - Public Properties
    public enum InputDateFormat
    {
        isodateformat = 0,
        jsondateformat = 1
    }
    #endregion - Public Properties
    #endregion - Portal Module
}
