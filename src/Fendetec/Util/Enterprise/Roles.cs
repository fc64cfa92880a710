namespace Fendetec.Util.Enterprise
{
    /// <summary>
    /// A role a user holds (portal_role_master through portal_roleuser).
    /// </summary>
    public class Roles
    {
        public string ID;
        public string Name;
        /// <summary>Artwork (role_full_name "AW") or Workflow ("WF").</summary>
        public RoleType Type;
        /// <summary>The roles ViewArtwork and ViewWorkflow, which open the viewer at all.</summary>
        public bool KeyRole;
    }
}
