using System.Xml;

namespace Fendetec.Util
{
    /// <summary>Small helpers for reading and writing XML nodes.</summary>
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

        /// <summary>
        /// Appends the XML fragment str_xml to obj_parent, or to its child at the path str_path when one is given, as its
        /// last child (its first with bool_first); obj_node gets the new node. obj_doc, the parent's document, may be null.
        /// </summary>
        public static int appendnode(XmlDocument obj_doc, XmlElement obj_parent, string str_xml, string str_path, bool bool_first, ref XmlNode obj_node)
        {
            XmlNode obj_target = string.IsNullOrEmpty(str_path) ? obj_parent : obj_parent.SelectSingleNode(str_path);
            if (obj_target == null)
            {
                return -1;
            }
            XmlDocumentFragment obj_fragment = obj_target.OwnerDocument.CreateDocumentFragment();
            obj_fragment.InnerXml = str_xml;
            obj_node = obj_fragment.FirstChild;
            if (bool_first)
            {
                obj_target.PrependChild(obj_fragment);
            }
            else
            {
                obj_target.AppendChild(obj_fragment);
            }
            return 0;
        }
    }
}
