/*
 * DisplayType numbers three display modes from 1. DisplayTypeCount holds a separate value for each
 * matching mode: 2 for tileview, and 6 for both listview and viewer.
 */
using System.Web;
using Fendetec.Util;
using Fendetec.Version5;
using Fendetec.Version5.User;

namespace Fendetec.Version5.Metadata
{
    #region - MetaData

    #region disp
    public enum DisplayType
    {
        tile = 1,
        list = 2,
        viewer = 3
    }
    public enum DisplayTypeCount
    {
        tileview = 2,
        listview = 6,
        viewer = 6
    }
    #endregion disp
    #endregion - MetaData
}
