using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>A tab of the portal (portal_tabs).</summary>
    public class clienttab : namedrow
    {
        public clienttab() : base("portal_tabs", "tab_id", "tab_name")
        {
        }
    }
}
