namespace Fendetec.DMS
{
    /// <summary>The types of a content type's items (kb_contenttype_items.item_type): 1702 the form version its files' values go into.</summary>
    public enum contenttypevalue
    {
        assetversionname = 1702
    }
}
