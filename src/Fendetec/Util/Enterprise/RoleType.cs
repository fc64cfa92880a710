namespace Fendetec.Util.Enterprise
{
    /// <summary>
    /// The module of a role (portal_role_master.role_full_name: "AW" or "WF").
    /// </summary>
    public enum RoleType
    {
        Artwork,
        Workflow
    }
}
