using Fendetec.Util;

namespace Fendetec.Portal
{
    /// <summary>A role users hold (who holds it is in portal_roleuser) (portal_role_master).</summary>
    public class role : namedrow
    {
        public role() : base("portal_role_master", "role_id", "role_name")
        {
        }

        public string rolename { get { return name; } }
    }
}
