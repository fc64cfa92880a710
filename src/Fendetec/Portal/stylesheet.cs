using Fendetec.Util;

namespace Fendetec.Portal
{
    /// <summary>A style sheet of the portal (portal_stylesheet).</summary>
    public class stylesheet : namedrow
    {
        public stylesheet() : base("portal_stylesheet", "stylesheet_id", "stylesheet_name")
        {
        }
    }
}
