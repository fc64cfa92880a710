namespace Fendetec.DMS
{
    /// <summary>The category of a content type (kb_contenttypes.category_type).</summary>
    public enum contenttypecategorytype
    {
        defaulttype = 1
    }
}
