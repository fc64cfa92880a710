namespace Fendetec.Artwork
{
    /// <summary>
    /// The answer of every API action.
    /// </summary>
    public class response<T>
    {
        public status requeststatus { get; set; }
        public string errormessage { get; set; }
        public int errorcode { get; set; }
        public T data { get; set; }
    }
}
