namespace Fendetec.Forms
{
    /// <summary>What a user asks to do with the records of a form (resolvesecurity checks each).</summary>
    public enum formdata_rights
    {
        create = 1,
        read = 2,
        write = 3,
        delete = 5
    }
}
