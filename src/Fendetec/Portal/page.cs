using Fendetec.Util;

namespace Fendetec.Portal
{
    /// <summary>A page of the portal (portal_pages).</summary>
    public class page : namedrow
    {
        public page() : base("portal_pages", "page_id", "page_name")
        {
        }
    }
}
