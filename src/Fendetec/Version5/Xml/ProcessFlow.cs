/*
 * Models a form as plain object graphs. A Fieldset holds standalone Field entries and
 * RepeatedField tables, and each table carries column headers plus rows whose cells are again
 * Field objects. Every Field and column header owns a Bindings, which in turn owns a MappedValue
 * with MappedField entries. The classes hold no logic: each parameterless constructor fills its
 * lists with empty collections, so callers can append to nested lists right after construction.
 * Nothing checks that the graph is consistent.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Fendetec.Version5.Xml
{
    /// <summary>
    /// The attributes list holds name/value pairs for the set as a whole, separate from the
    /// attribute lists on each field and row.
    /// </summary>
    public class Fieldset
    {
        public List<Attributes> attributes { get; set; }
        public List<Field> fields { get; set; }
        public List<RepeatedField> repeatfields { get; set; }
        public Fieldset()
        {
            this.attributes = new List<Attributes>();
            this.fields = new List<Field>();
            this.repeatfields = new List<RepeatedField>();
        }
    }
    /// <summary>
    /// A name/value pair used in the set, field and row attribute lists, so its meaning depends on
    /// which list owns it.
    /// </summary>
    public class Attributes
    {
        public string attribute { get; set; }
        public string value { get; set; }
        public Attributes()
        {
            this.attribute = string.Empty;
            this.value = string.Empty;
        }
    }
    public class Field
    {
        public string element { get; set; }
        public string displayname { get; set; }
        public string controltype { get; set; }
        public string value { get; set; }
        public List<Attributes> attributes { get; set; }
        /// <summary>
        /// Created in the constructor, so binding is non-null until a caller assigns null.
        /// </summary>
        public Bindings binding { get; set; }
        public Field()
        {
            this.attributes = new List<Attributes>();
            this.binding = new Bindings();
            this.element = string.Empty;
            this.displayname = string.Empty;
            this.controltype = string.Empty;
            this.value = string.Empty;
        }
    }
    public class Bindings
    {
        public string displayName { get; set; }
        public bool isreadonly { get; set; }
        public bool ishidden { get; set; }
        public bool isMandatory { get; set; }
        public bool isUnique { get; set; }
        /// <summary>
        /// Starts at 0, and no code in these classes gives 0 any special meaning.
        /// </summary>
        public int maxlength { get; set; }
        /// <summary>
        /// The constructor does not set length or isautosuggest, so they keep the language defaults
        /// 0 and false.
        /// </summary>
        public int length { get; set; }
        public bool isautosuggest { get; set; }
        public string classificationName { get; set; }
        public string validation { get; set; }
        public string datasetid { get; set; }
        public MappedValue mappedvalue { get; set; }
        public string mask { get; set; }
        public List<string> autocompletelist { get; set; }
        public bool isrepeat { get; set; }
        public bool multivalue { get; set; }
        public Bindings()
        {
            this.displayName = string.Empty;
            this.isreadonly = false;
            this.ishidden = false;
            this.isMandatory = false;
            this.isUnique = false;
            this.maxlength = 0;
            this.datasetid = string.Empty;
            this.classificationName = string.Empty;
            this.validation = string.Empty;
            this.mask = string.Empty;
            this.mappedvalue = new MappedValue();
            this.autocompletelist = new List<string>();
            this.isrepeat = false;
            this.multivalue = false;
        }
    }
    /// <summary>
    /// Every Bindings creates one of these, so a binding always has a MappedValue whose
    /// mappedfields list can be appended to directly.
    /// </summary>
    public class MappedValue
    {
        public string idfield { get; set; }
        public string textfield { get; set; }
        public List<MappedField> mappedfields { get; set; }
        public MappedValue()
        {
            this.idfield = string.Empty;
            this.textfield = string.Empty;
            this.mappedfields = new List<MappedField>();
        }
    }
    public class MappedField
    {
        public string fieldname { get; set; }
        public string columnname { get; set; }
        public string text { get; set; }
        public string value { get; set; }
        /// <summary>
        /// Only fieldname and columnname are initialized here, so text and value stay null until
        /// assigned.
        /// </summary>
        public MappedField()
        {
            this.fieldname = string.Empty;
            this.columnname = string.Empty;
        }
    }
    public class RepeatedField
    {
        public string tablename { get; set; }
        public string controltype { get; set; }
        public RepeatFieldBinding tablebinding { get; set; }
        /// <summary>
        /// Column headers are stored once per table, and nothing here ties their count or order to
        /// the cells in each row.
        /// </summary>
        public List<ColumnDetails> columnheader { get; set; }
        public List<Row> rows { get; set; }
        public RepeatedField()
        {
            this.tablebinding = new RepeatFieldBinding();
            this.columnheader = new List<ColumnDetails>();
            this.rows = new List<Row>();
            this.tablename = string.Empty;
            this.controltype = string.Empty;
        }
    }
    public class RepeatFieldBinding
    {
        /// <summary>
        /// The defaults give a range of 1 to 100. The setters accept any int, so a negative value
        /// or a minoccurs above maxoccurs passes through unchanged.
        /// </summary>
        public int minoccurs { get; set; }
        public int maxoccurs { get; set; }
        public RepeatFieldBinding()
        {
            this.minoccurs = 1;
            this.maxoccurs = 100;
        }
    }
    public class Row
    {
        public List<Attributes> attributes { get; set; }
        /// <summary>
        /// Cells are full Field objects, so each cell has its own Bindings in addition to the
        /// column's binding in ColumnDetails.
        /// </summary>
        public List<Field> cols { get; set; }
        public Row()
        {
            this.attributes = new List<Attributes>();
            this.cols = new List<Field>();
        }
    }
    public class ColumnDetails
    {
        public string element { get; set; }
        public string displayname { get; set; }
        public string controltype { get; set; }
        public Bindings binding { get; set; }
        public ColumnDetails()
        {
            this.binding = new Bindings();
            this.element = string.Empty;
            this.displayname = string.Empty;
            this.controltype = string.Empty;
        }
    }
    /// <summary>
    /// Unlike Field and ColumnDetails, the constructor creates no binding, so binding is null until
    /// assigned. Its autoCompleteList is separate from any binding's autocompletelist.
    /// </summary>
    public class ColumnData
    {
        public string element { get; set; }
        public string value { get; set; }
        public List<string> autoCompleteList { get; set; }
        public Bindings binding { get; set; }
        public ColumnData()
        {
            element = string.Empty;
            value = string.Empty;
            autoCompleteList = new List<string>();
        }
    }
}
