using System;
using System.Linq;
using Fendetec.Security;
using Fendetec.Util;
using Newtonsoft.Json.Linq;

namespace Fendetec.Version5.Object
{
    /// <summary>
    /// Turns the jsonobject of an API request into the object it names. Only public classes of the
    /// business layer (namespace Fendetec.Version5) with a constructor without parameters are made.
    /// </summary>
    public class ObjectJsonConversion : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private user obj_loggedinuser;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public user loggedinuser { set { obj_loggedinuser = value; } }
        #endregion properties

        #region methods
        /// <summary>
        /// 0 and the object in obj_object; -1 (obj_object null) when the type is unknown or the
        /// json does not fit it.
        /// </summary>
        public int JsontoObject(jsonobject obj_json, out object obj_object)
        {
            obj_object = null;
            try
            {
                if (obj_json == null || string.IsNullOrEmpty(obj_json.type))
                {
                    return -1;
                }
                Type[] arr_types = typeof(ObjectJsonConversion).Assembly.GetTypes().Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && t.Namespace != null && t.Namespace.StartsWith("Fendetec.Version5") && (t.Name == obj_json.type || t.FullName == obj_json.type) && t.GetConstructor(Type.EmptyTypes) != null).ToArray();
                if (arr_types.Length != 1)
                {
                    errorlogger.logmessage("ObjectJsonConversion.JsontoObject: no single type " + obj_json.type);
                    return -1;
                }
                obj_object = (obj_json.json ?? new JObject()).ToObject(arr_types[0]);
                return obj_object == null ? -1 : 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "ObjectJsonConversion.JsontoObject");
                obj_object = null;
                return -1;
            }
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
