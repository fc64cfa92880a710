/*
 * Numbers three kinds of data change, insert, delete and update, as 1, 2 and 3.
 */
using Fendetec.Util;
using Fendetec.Version5.Object;
using System;
using System.Data.SqlClient;

namespace Fendetec.Version5.Object
{
    #region ObjectTypeInstance

    public enum action
    {
        insert = 1,
        delete = 2,
        update = 3

    }
   
    #endregion
}
