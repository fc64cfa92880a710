namespace Fendetec.Artwork
{
    /// <summary>
    /// What a user may do in the viewer: a user holds an area when he holds the role (portal_role_master) of the same
    /// name (spaces and case aside); the tenant's primary user also holds CANTFORCEVIEWNATIVEFILE.
    /// </summary>
    [System.Flags]
    public enum AccessArea
    {
        None = 0,
        DownloadArtwork = 0x1,
        DownloadPDF = 0x2,
        CANTFORCEVIEWNATIVEFILE = 0x4
    }
}
