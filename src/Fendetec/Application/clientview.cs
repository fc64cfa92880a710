using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>
    /// A view as the client runs it. The view is its row in portal_sys_views (its query is
    /// model/Query/CommandText of rs_xml) and its columns are its rows in
    /// portal_sys_view_display_parameter. The query may name @userkid, @tenantid and any variable
    /// added with addvariables or given in inputvariables; they are bound as parameters. wheresql
    /// filters the query's rows, and the values it names are bound from db.namedvalues.
    /// Methods return 0 on success and -1 on failure.
    /// </summary>
    public class clientview : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private bool bool_hasaccess = false;
        private string str_id = "";
        private string str_name = "";
        private string str_displayname = "";
        private string str_objecttype = "";
        private string str_objectid = "";
        private string str_relationshipid = "";
        private string str_viewurl = "";
        private string str_rsxml = "";
        private string str_commandtext = "";
        private int int_sqltype = 1;
        private string str_wheresql = "";
        private string str_orderparameter = "";
        private string str_orderdirection = "";
        private ArrayList arr_inputvariables = new ArrayList();
        private Dictionary<string, string> obj_variables = new Dictionary<string, string>();
        private DataTable obj_columns = null;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public bool hasaccess { get { return bool_hasaccess; } }
        public string id { get { return str_id; } }
        public string name { get { return str_name; } }
        public string displayname { get { return str_displayname; } }
        public string objecttype { get { return str_objecttype; } }
        /// <summary>The object the view lists (a form version or a workflow definition).</summary>
        public string objectid { get { return str_objectid; } }
        public string relationshipid { get { return str_relationshipid; } }
        public string viewurl { get { return str_viewurl; } }
        /// <summary>1 when the query is SQL text, 2 when it takes its inputs as variables.</summary>
        public int sqltype { get { return int_sqltype; } }
        public string wheresql { set { str_wheresql = value; } }
        /// <summary>Input values as two-item string arrays (name, value).</summary>
        public ArrayList inputvariables { set { arr_inputvariables = value ?? new ArrayList(); } }
        public string externalorderparameter { set { str_orderparameter = value; } }
        public string externalorderdirection { set { str_orderdirection = value; } }
        #endregion properties

        #region load
        public int load(string str_viewid)
        {
            return loadwhere("view_id=@p0", str_viewid);
        }

        /// <summary>
        /// Loads the view of type str_viewtype (2 is a workflow history view) that lists the object
        /// str_itemid.
        /// </summary>
        public int loadbytype(string str_itemid, string str_viewtype)
        {
            return loadwhere("item_id=@p0 and view_type=@p1", str_itemid, str_viewtype);
        }

        private int loadwhere(string str_where, params object[] obj_values)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            bool_hasaccess = false;
            int int_return = obj_db.GetDataSet("select view_id, view_name, display_name, object_type, item_id, relationship_id, view_url, rs_xml, sqltype, access_type from " + obj_db.datadb + "portal_sys_views" + obj_db.nolock + "where " + str_where, out obj_ds, obj_values);
            if (int_return != 0 || obj_ds.Tables[0].Rows.Count == 0)
            {
                return int_return;
            }
            DataRow obj_row = obj_ds.Tables[0].Rows[0];
            bool_ifexists = true;
            str_id = obj_row["view_id"].ToString();
            str_name = obj_row["view_name"].ToString();
            str_displayname = obj_row["display_name"].ToString();
            str_objecttype = obj_row["object_type"].ToString();
            str_objectid = obj_row["item_id"].ToString();
            str_relationshipid = obj_row["relationship_id"].ToString();
            str_viewurl = obj_row["view_url"].ToString();
            str_rsxml = obj_row["rs_xml"].ToString();
            int.TryParse(obj_row["sqltype"].ToString(), out int_sqltype);
            str_commandtext = "";
            if (str_rsxml != "")
            {
                XmlDocument obj_xml = new XmlDocument();
                obj_xml.XmlResolver = null;
                obj_xml.LoadXml(str_rsxml);
                XmlNode obj_node = obj_xml.SelectSingleNode("model/Query/CommandText");
                str_commandtext = obj_node == null ? "" : obj_node.InnerText;
            }
            // access type 0 opens the view to every user; otherwise the user needs a right on it.
            if (obj_row["access_type"].ToString() == "0" || obj_row["access_type"].ToString() == "")
            {
                bool_hasaccess = true;
            }
            else
            {
                string str_right = "";
                int_return = obj_db.GetSingleValue("select objectid from " + obj_db.datadb + "portal_objectsecurity" + obj_db.nolock + "where objectid=@p0 and user_kid=@p1", 0, ref str_right, str_id, obj_loggedinuser.user_kid);
                bool_hasaccess = str_right != "";
            }
            obj_ds.Dispose();
            return int_return;
        }

        /// <summary>The view's columns in display order (portal_sys_view_display_parameter).</summary>
        private DataTable columns()
        {
            if (obj_columns == null)
            {
                DataSet obj_ds = null;
                if (obj_db.GetDataSet("select parameter_id, column_name, display_name, display_type, hidden, width, sort_direction from " + obj_db.datadb + "portal_sys_view_display_parameter" + obj_db.nolock + "where view_id=@p0 order by order_id", out obj_ds, str_id) != 0)
                {
                    return null;
                }
                obj_columns = obj_ds.Tables[0];
            }
            return obj_columns;
        }

        /// <summary>
        /// The view's input parameters (parameter_id, condition_type, condition_extend,
        /// condition_text, cond_exttype): its saved filter, filled from the caller's values.
        /// </summary>
        public int loadinputparam(ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select parameter_id, condition_type, condition_extend, condition_text, cond_exttype from " + obj_db.datadb + "portal_sys_view_input_parameter" + obj_db.nolock + "where view_id=@p0 order by order_id", out obj_ds, str_id);
        }

        public void addvariables(string str_name, string str_value)
        {
            obj_variables[str_name] = str_value;
        }
        #endregion load

        #region data
        /// <summary>
        /// The view's query with its filter, order and paging. The rows str_begin..str_end (from 0)
        /// are taken when bool_paging is false or when str_end is past str_begin; otherwise all rows.
        /// str_countsql gets the query that counts the filtered rows.
        /// </summary>
        private string buildsql(bool bool_paging, int int_begin, int int_end, out string str_countsql)
        {
            string str_from = " from (" + str_commandtext + ") viewdata";
            if (str_wheresql != null && str_wheresql.Trim() != "")
            {
                str_from = str_from + " where (" + str_wheresql + ")";
            }
            str_countsql = "select count(*)" + str_from;
            string str_order = "";
            DataTable obj_cols = columns();
            string str_direction = str_orderdirection == "desc" ? "desc" : "asc";
            if (obj_cols != null && str_orderparameter != "")
            {
                foreach (DataRow obj_row in obj_cols.Rows)
                {
                    if (obj_row["column_name"].ToString() == str_orderparameter || obj_row["parameter_id"].ToString() == str_orderparameter)
                    {
                        str_order = obj_row["column_name"].ToString() + " " + str_direction;
                    }
                }
            }
            if (str_order == "" && obj_cols != null)
            {
                foreach (DataRow obj_row in obj_cols.Rows)
                {
                    string str_sort = obj_row["sort_direction"].ToString().ToLower();
                    if (str_sort == "asc" || str_sort == "desc")
                    {
                        str_order = str_order + (str_order == "" ? "" : ", ") + obj_row["column_name"].ToString() + " " + str_sort;
                    }
                }
            }
            StringBuilder obj_sql = new StringBuilder("select *" + str_from);
            if (str_order != "")
            {
                obj_sql.Append(" order by " + str_order);
            }
            if (!bool_paging || int_end > int_begin)
            {
                if (str_order == "")
                {
                    obj_sql.Append(" order by (select null)");
                }
                obj_sql.Append(" offset " + Math.Max(int_begin, 0) + " rows fetch next " + Math.Max(int_end - int_begin, 0) + " rows only");
            }
            return obj_sql.ToString();
        }

        /// <summary>Puts the view's variables in db.namedvalues so the query can name them.</summary>
        private void bindvariables()
        {
            obj_db.namedvalues["@userkid"] = obj_loggedinuser.user_kid;
            obj_db.namedvalues["@tenantid"] = obj_loggedinuser.tenantid;
            foreach (KeyValuePair<string, string> obj_variable in obj_variables)
            {
                obj_db.namedvalues["@" + obj_variable.Key] = obj_variable.Value;
            }
            foreach (object obj_input in arr_inputvariables)
            {
                string[] arr_input = obj_input as string[];
                if (arr_input != null && arr_input.Length > 1)
                {
                    obj_db.namedvalues["@" + arr_input[0]] = arr_input[1];
                }
            }
        }

        public int getviewdataset(bool bool_paging, int int_begin, int int_end, ref string str_countsql, ref DataSet obj_ds, ref string str_error)
        {
            if (!bool_ifexists || str_commandtext == "")
            {
                str_error = "view not loaded";
                return -1;
            }
            bindvariables();
            int int_return = obj_db.GetDataSet(buildsql(bool_paging, int_begin, int_end, out str_countsql), out obj_ds);
            if (int_return != 0)
            {
                str_error = obj_db.error.description;
            }
            return int_return;
        }

        /// <summary>The number of rows of the view with its filter.</summary>
        public int getviewcount(ref int int_count)
        {
            string str_countsql = "";
            string str_count = "";
            if (!bool_ifexists || str_commandtext == "")
            {
                return -1;
            }
            bindvariables();
            buildsql(true, 0, 0, out str_countsql);
            int int_return = obj_db.GetSingleValue(str_countsql, 0, ref str_count);
            int.TryParse(str_count, out int_count);
            return int_return;
        }

        /// <summary>
        /// Rows str_begin..str_end of the view as JSON {"rows":[{column:value,…}],"rCnt":count}, with
        /// dates written in the json date format.
        /// </summary>
        public int exportdata(bool bool_all, int int_format, int int_begin, int int_end, ref string str_response, ref string str_countsql)
        {
            DataSet obj_ds = null;
            string str_error = "";
            int int_count = 0;
            int int_return = getviewdataset(!bool_all, int_begin, int_end, ref str_countsql, ref obj_ds, ref str_error);
            if (int_return != 0)
            {
                return int_return;
            }
            // getviewdataset gave the count query of the same filter; its variables are bound already
            string str_count = "";
            obj_db.GetSingleValue(str_countsql, 0, ref str_count);
            int.TryParse(str_count, out int_count);
            List<string> datecolumns = new List<string>();
            foreach (DataRow obj_row in columns().Rows)
            {
                if (obj_row["display_type"].ToString() == "4")
                {
                    datecolumns.Add(obj_row["column_name"].ToString());
                }
            }
            JArray obj_rows = new JArray();
            foreach (DataRow obj_row in obj_ds.Tables[0].Rows)
            {
                JObject obj_json = new JObject();
                foreach (DataColumn obj_column in obj_ds.Tables[0].Columns)
                {
                    object obj_value = obj_row[obj_column];
                    obj_json[obj_column.ColumnName] = obj_value == DBNull.Value ? "" : jsonvalue(obj_value, datecolumns.Contains(obj_column.ColumnName));
                }
                obj_rows.Add(obj_json);
            }
            JObject obj_result = new JObject();
            obj_result["rows"] = obj_rows;
            obj_result["rCnt"] = int_count;
            str_response = obj_result.ToString(Newtonsoft.Json.Formatting.None);
            return 0;
        }

        /// <summary>
        /// A value as the grid gets it; dates (date columns, or values the db types as dates) in the
        /// json date format, dd/MM/yyyy hh:mm tt.
        /// </summary>
        private static string jsonvalue(object obj_value, bool bool_datecolumn)
        {
            DateTime obj_date;
            if (obj_value is DateTime)
            {
                obj_date = (DateTime)obj_value;
            }
            else if (!bool_datecolumn || !DateTime.TryParse(obj_value.ToString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out obj_date))
            {
                return obj_value.ToString();
            }
            return obj_date.ToString("dd/MM/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The view's header as a JSON array: [view, columns {id, dataIndex, header, width, hidden
        /// when hidden}, sort entries {name, sortDir}, data types {dataIndex, type}]. str_xmlmodel
        /// gets the view's model (rs_xml).
        /// </summary>
        public int exportheader(int int_format, int int_a, int int_b, int int_c, int int_d, string str_filter, ref string str_xmlmodel, ref string str_headerjson, DataSet obj_headerdata)
        {
            DataTable obj_cols = columns();
            if (!bool_ifexists || obj_cols == null)
            {
                return -1;
            }
            str_xmlmodel = str_rsxml;
            JArray obj_header = new JArray();
            JArray obj_sort = new JArray();
            JArray obj_types = new JArray();
            foreach (DataRow obj_row in obj_cols.Rows)
            {
                JObject obj_column = new JObject();
                obj_column["id"] = obj_row["parameter_id"].ToString();
                obj_column["dataIndex"] = obj_row["column_name"].ToString();
                obj_column["header"] = obj_row["display_name"].ToString();
                if (obj_row["width"].ToString() != "")
                {
                    obj_column["width"] = obj_row["width"].ToString();
                }
                if (obj_row["hidden"].ToString() == "1")
                {
                    obj_column["hidden"] = true;
                }
                obj_header.Add(obj_column);
                string str_sort = obj_row["sort_direction"].ToString().ToLower();
                if (str_sort == "asc" || str_sort == "desc")
                {
                    obj_sort.Add(new JObject(new JProperty("name", obj_row["column_name"].ToString()), new JProperty("sortDir", str_sort)));
                }
                // display types: 1 number, 2 text, 4 date
                string str_type = obj_row["display_type"].ToString() == "4" ? "date" : (obj_row["display_type"].ToString() == "1" ? "number" : "string");
                obj_types.Add(new JObject(new JProperty("dataIndex", obj_row["column_name"].ToString()), new JProperty("type", str_type)));
            }
            JArray obj_result = new JArray();
            obj_result.Add(new JObject(new JProperty("id", str_id), new JProperty("name", str_displayname)));
            obj_result.Add(obj_header);
            obj_result.Add(obj_sort);
            obj_result.Add(obj_types);
            str_headerjson = obj_result.ToString(Newtonsoft.Json.Formatting.None);
            return 0;
        }
        #endregion data

        public void Dispose()
        {
            obj_columns = null;
            obj_variables.Clear();
        }
    }
}
