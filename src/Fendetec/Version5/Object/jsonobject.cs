using Newtonsoft.Json.Linq;

namespace Fendetec.Version5.Object
{
    #region jsonobject

    /// <summary>
    /// The data of an API request whose object the action only learns from the request itself:
    /// type names the class (its name, or its full name where the name is shared, such as
    /// "UserJson" or "Fendetec.Version5.Collection.CollectionType") and json holds the object's
    /// properties. ObjectJsonConversion.JsontoObject turns it into that object.
    /// </summary>
    public class jsonobject
    {
        public string type { get; set; }
        public JToken json { get; set; }
    }

    #endregion jsonobject
}
