/*
 * Plain data classes with public fields and no behavior that nest into a tree: a Fieldset holds
 * attribute pairs, single fields and repeated fields, each repeated field holds rows of column
 * fields, and bindings reuse the same attribute name-value pairs.
 */
using System.Collections.Generic;

namespace Fendetec.Version5.XmlJson
{
    public class Fieldset
    {
        public List<Attributes> attributes;
        public List<Field> fields;
        public List<RepeatedField> repeatfields;
    }

    public class Field
    {
        public string element;
        public string elementType;
        public List<Attributes> attributes;
        public Binding elementBinding;
        public string value;
        public List<string> autoCompleteList;
    }

    public class RepeatedField
    {
        public string tablename;
        public string element;
        public string elementType;
        public Binding elementBinding;
        public List<Row> rows;
    }

    public class Row
    {
        public List<Attributes> attributes;
        public List<Field> cols;
        /// <summary>
        /// Typed as object, so a row can carry a value of any type.
        /// </summary>
        public object customData;
    }

    public class Attributes
    {
        public string attribute;
        public string value;
    }

    public class Binding
    {
        public List<Attributes> bindings;
    }
}
