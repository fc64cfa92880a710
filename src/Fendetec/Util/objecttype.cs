namespace Fendetec.Util
{
    /// <summary>The object types the DMS and forms name objects by (2001 a repository, 2024 a box, 2003 a folder, 1702 a form version).</summary>
    public enum objecttype
    {
        formversion = 1702,
        repository = 2001,
        folder = 2003,
        box = 2024
    }
}
