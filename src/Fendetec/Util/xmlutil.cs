using System.Xml;

namespace Fendetec.Util
{
    /// <summary>Small helpers for reading XML nodes.</summary>
    public static class xmlutil
    {
        /// <summary>
        /// The attribute str_name of obj_node into str_value ("" when the node has no such attribute). obj_doc, the
        /// node's document, may be null.
        /// </summary>
        public static int getattribute(XmlDocument obj_doc, XmlNode obj_node, string str_name, ref string str_value)
        {
            str_value = "";
            if (obj_node == null || obj_node.Attributes == null)
            {
                return -1;
            }
            XmlAttribute obj_attribute = obj_node.Attributes[str_name];
            if (obj_attribute != null)
            {
                str_value = obj_attribute.Value;
            }
            return 0;
        }
    }
}
