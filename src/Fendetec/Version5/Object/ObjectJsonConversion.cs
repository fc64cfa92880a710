using System;
using System.Linq;
using Fendetec.Util;

namespace Fendetec.Version5.Object
{
    /// <summary>Turns a posted jsonobject into an instance of the class it names.</summary>
    public class ObjectJsonConversion : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        #endregion variables

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }

        #region methods
        /// <summary>
        /// obj_result is obj_json's data as an instance of T or, when T is object, of the product's class that
        /// obj_json.type names (by its name, or its full name where two classes share a name). 0 when converted, -1
        /// when not.
        /// </summary>
        public int JsontoObject<T>(jsonobject obj_json, out T obj_result)
        {
            obj_result = default(T);
            try
            {
                Type obj_type = typeof(T);
                if (obj_type == typeof(object))
                {
                    Type[] obj_types = typeof(ObjectJsonConversion).Assembly.GetTypes().Where(t => t.FullName == obj_json.type || t.Name == obj_json.type).ToArray();
                    obj_type = obj_types.Length == 1 ? obj_types[0] : obj_types.FirstOrDefault(t => t.FullName == obj_json.type);
                }
                if (obj_type == null || obj_json.data == null)
                {
                    errorlogger.logmessage("ObjectJsonConversion.JsontoObject: no object of type " + obj_json.type);
                    return -1;
                }
                obj_result = (T)obj_json.data.ToObject(obj_type);
                return 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "ObjectJsonConversion.JsontoObject " + (obj_json == null ? "" : obj_json.type));
                return -1;
            }
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
