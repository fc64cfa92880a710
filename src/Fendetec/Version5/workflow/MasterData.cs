using System.Collections.Generic;
using Fendetec.Version5.XmlJson;

namespace Fendetec.Version5.workflow
{
    /// <summary>
    /// A list of values for a form field (from a view or a collection's users): where it comes from and the
    /// text/value pairs.
    /// </summary>
    public class MasterData
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string tablename { get; set; }
        public string text { get; set; }
        public string value { get; set; }
        public List<Attributes> dataList { get; set; }
    }
}
