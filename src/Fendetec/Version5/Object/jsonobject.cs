using Newtonsoft.Json.Linq;

namespace Fendetec.Version5.Object
{
    /// <summary>
    /// A posted object whose class the client names: type is the class's name (as "MasterFormFields") and data the
    /// object as JSON. ObjectJsonConversion.JsontoObject turns it into an instance of that class.
    /// </summary>
    public class jsonobject
    {
        public string type { get; set; }
        public JToken data { get; set; }
    }
}
