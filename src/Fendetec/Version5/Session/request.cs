namespace Fendetec.Version5.Session
{
    /// <summary>
    /// The body of every API action: the caller's session, its company and the action's data.
    /// </summary>
    public class request<T>
    {
        public string sessionid { get; set; }
        public string companyid { get; set; }
        public T data { get; set; }
    }
}
