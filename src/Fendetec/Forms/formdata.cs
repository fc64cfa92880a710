/*
 * Holds one loaded form record and keeps its data in step with the form's tables. load reads the
 * master row joined with its form version's name and table, and every property reads from that
 * row, so load must run first. updatedata parses an XML instance and, guided by the version's
 * form_parameter rows, updates the record's row in the form table and rebuilds the rows of each
 * repeated group. checkout and checkin move the record between datastates, and checkin copies the
 * current model into a new form_data_version row. trash removes the record's rows from each mapped
 * table, then its versions, then its master.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>
    /// A record of a form (form_data_master): its row in the form's table (form_version.table_name) and, for each
    /// repeated group, its rows in the group's table. form_parameter maps each element of the instance to its
    /// column ("table.column"); a column of a repeated group names the group in parent ("group", "form.group" or the
    /// group's parameter_id).
    /// </summary>
    public class formdata : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        /// <summary>
        /// The master row from the last successful load, or null. Every property reads from it
        /// through value, and trash clears it.
        /// </summary>
        private DataRow obj_row;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return obj_row != null; } }
        public string id { get { return value("master_id"); } }
        public string formdataid { get { return value("form_data_id"); } }
        public string formversionid { get { return value("form_version_id"); } }
        public string formname { get { return value("form_name"); } }
        public string tablename { get { return value("table_name"); } }
        public string modelxml { get { return value("model_xml"); } }
        public string lastcheckedoutby { get { return value("lastcheckedoutby"); } }
        /// <summary>
        /// An absent or unparseable status parses as 0, which is datastates.checkedin. This
        /// includes the case where nothing is loaded and value gives null.
        /// </summary>
        public int datastatus { get { int int_status; int.TryParse(value("datastatus"), out int_status); return int_status; } }

        /// <summary>The record's latest version (form_data_version).</summary>
        public string versionid
        {
            get
            {
                string str_versionid = "";
                // Ordering by version_no descending puts the latest version first. str_versionid
                // starts empty, and the query runs again on every read of this property.
                obj_db.GetSingleValue("select version_id from " + obj_db.datadb + "form_data_version" + obj_db.nolock + "where master_id=@p0 order by version_no desc", 0, ref str_versionid, id);
                return str_versionid;
            }
        }
        #endregion properties

        #region methods
        public int load(string str_masterid)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select form_data_master.*, form_version.form_name, form_version.table_name from " + obj_db.datadb + "form_data_master" + obj_db.nolock +
                "inner join " + obj_db.datadb + "form_version" + obj_db.nolock + "on form_version.version_id=form_data_master.form_version_id where form_data_master.master_id=@p0", out obj_ds, str_masterid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            // The query's code is returned even when no row matches; callers test ifexists to tell
            // a missing record from a loaded one.
            return int_return;
        }

        /// <summary>Writes the values of the instance of str_xml into the form's tables and keeps it as the record's model.</summary>
        public int updatedata(string str_xml)
        {
            return updatedata(str_xml, true);
        }

        /// <summary>
        /// Writes the values of the instance of str_xml (a model or an instance) into the form's tables: each single
        /// element into its column of the record's row, each repeated group's rows anew into the group's table.
        /// bool_keepmodel keeps str_xml as the record's model (form_data_master.model_xml).
        /// </summary>
        public int updatedata(string str_xml, bool bool_keepmodel)
        {
            int int_return = -1;
            try
            {
                XmlDocument obj_xml = new XmlDocument();
                // With no resolver set, the parser fetches no external DTDs or entities named in
                // the XML.
                obj_xml.XmlResolver = null;
                obj_xml.LoadXml(str_xml);
                // A bare instance is used as it is; a model is searched for its first instance
                // element anywhere. If there is none, the first lookup below throws and the catch
                // returns -1.
                XmlNode obj_instance = obj_xml.DocumentElement.Name == "instance" ? obj_xml.DocumentElement : obj_xml.SelectSingleNode("//instance");
                DataSet obj_ds = null;
                // The left join turns a parent given as a parameter_id into that parameter's
                // element_id. A parent that matches no parameter_id is kept as stored, so a group
                // may be named either way.
                int_return = obj_db.GetDataSet("select form_parameter.element_id, form_parameter.column_name, isnull(parentparameter.element_id, form_parameter.parent) as parent from " + obj_db.datadb + "form_parameter" + obj_db.nolock + "left join " + obj_db.datadb + "form_parameter parentparameter" + obj_db.nolock + "on parentparameter.form_version_id=form_parameter.form_version_id and parentparameter.parameter_id=form_parameter.parent where form_parameter.form_version_id=@p0", out obj_ds, formversionid);
                Dictionary<string, List<string[]>> obj_groups = new Dictionary<string, List<string[]>>();
                foreach (DataRow obj_parameter in obj_ds.Tables[0].Rows)
                {
                    string str_column = obj_parameter["column_name"].ToString();
                    // Once any step has failed, the remaining parameters are skipped, so the first
                    // nonzero code is the one returned. A column with no table prefix is written
                    // nowhere.
                    if (int_return != 0 || str_column.IndexOf('.') < 0)
                    {
                        continue;
                    }
                    // For "emp.name" the table is "emp", and the column, taken after the dot, is
                    // "name".
                    string str_table = str_column.Substring(0, str_column.IndexOf('.'));
                    string str_element = obj_parameter["element_id"].ToString();
                    string str_parent = obj_parameter["parent"].ToString();
                    if (str_parent == "")
                    {
                        // The element id is used as an XPath relative to the instance, and the
                        // element's text becomes the stored value.
                        XmlNode obj_node = obj_instance.SelectSingleNode(str_element);
                        // Single elements update only the record's row in the form's own table,
                        // with names compared regardless of case. A single element that is mapped
                        // to another table, or is absent from the instance, changes nothing.
                        if (obj_node != null && str_table.ToLower() == tablename.ToLower())
                        {
                            int_return = obj_db.Execute("update " + obj_db.datadb + str_table + " set " + str_column.Substring(str_table.Length + 1) + "=@p0 where form_data_id=@p1", obj_node.InnerText, formdataid);
                        }
                    }
                    else
                    {
                        // The group name is the text after the last dot, so both "form.group" and
                        // "group" give "group".
                        string str_group = str_parent.Substring(str_parent.LastIndexOf('.') + 1);
                        // Keys join the group and the table with '|'. A group whose columns span
                        // two tables therefore gets one entry per table, each a list of element
                        // and column pairs.
                        if (!obj_groups.ContainsKey(str_group + "|" + str_table))
                        {
                            obj_groups[str_group + "|" + str_table] = new List<string[]>();
                        }
                        obj_groups[str_group + "|" + str_table].Add(new string[] { str_element, str_column.Substring(str_table.Length + 1) });
                    }
                }
                foreach (KeyValuePair<string, List<string[]>> obj_group in obj_groups)
                {
                    string[] str_keys = obj_group.Key.Split('|');
                    // A group that is missing from the instance leaves its table untouched; only a
                    // group that is present gets deleted and rebuilt.
                    XmlNode obj_groupnode = obj_instance.SelectSingleNode(str_keys[0]);
                    if (int_return != 0 || obj_groupnode == null)
                    {
                        continue;
                    }
                    // All of the record's rows in this table are removed first. Afterwards the
                    // group's rows are exactly those in the instance, in child order.
                    int_return = obj_db.Execute("delete from " + obj_db.datadb + str_keys[1] + " where form_data_id=@p0", formdataid);
                    foreach (XmlNode obj_rownode in obj_groupnode.ChildNodes)
                    {
                        // form_data_id is always the first column, bound to @p0, and it ties each
                        // new row to the record.
                        List<string> str_columns = new List<string> { "form_data_id" };
                        List<string> str_names = new List<string> { "@p0" };
                        List<object> obj_values = new List<object> { formdataid };
                        foreach (string[] str_map in obj_group.Value)
                        {
                            XmlNode obj_cell = obj_rownode.SelectSingleNode(str_map[0]);
                            if (obj_cell != null)
                            {
                                str_columns.Add(str_map[1]);
                                // Parameter names follow the count of values: with form_data_id
                                // already at @p0, the first cell found becomes @p1 and the next
                                // @p2. A cell missing from the row is left out, so its column
                                // takes the table's default.
                                str_names.Add("@p" + obj_values.Count);
                                obj_values.Add(obj_cell.InnerText);
                            }
                        }
                        // Child nodes that are not elements, such as whitespace text or comments,
                        // add no row.
                        if (int_return == 0 && obj_rownode.NodeType == XmlNodeType.Element)
                        {
                            int_return = obj_db.Execute("insert into " + obj_db.datadb + str_keys[1] + " (" + string.Join(", ", str_columns) + ") values (" + string.Join(", ", str_names) + ")", obj_values.ToArray());
                        }
                    }
                }
                // The model is stored only after every write has succeeded. formversion.add passes
                // false here because the new master already holds the model.
                if (int_return == 0 && bool_keepmodel)
                {
                    int_return = obj_db.Execute("update " + obj_db.datadb + "form_data_master set model_xml=@p0 where master_id=@p1", str_xml, id);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including malformed XML, is logged against the record id and
                // reported as -1.
                obj_db.logerror(ex, "Fendetec.Forms.formdata.updatedata", id);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>Checks the record out to the logged-in user (datastates.checkedout).</summary>
        public int checkout()
        {
            // The user is recorded in lastcheckedoutby, and the load that follows refreshes
            // datastatus and lastcheckedoutby from the database.
            int int_return = obj_db.Execute("update " + obj_db.datadb + "form_data_master set datastatus=@p0, lastcheckedoutby=@p1 where master_id=@p2", (int)datastates.checkedout, obj_loggedinuser.user_kid, id);
            return int_return == 0 ? load(id) : int_return;
        }

        /// <summary>Checks the record in: its model as it stands becomes its next version (form_data_version).</summary>
        public int checkin()
        {
            // The id is saved first because the load at the end replaces the row it comes from.
            string str_masterid = id;
            int int_version;
            // An empty or unparseable current_versionno counts as 0, so the first check-in writes
            // version 1. A record at version 3 gets version 4.
            int.TryParse(value("current_versionno"), out int_version);
            int_version++;
            // The insert copies form_data_id and model_xml straight from the master row. The new
            // version therefore holds the model as stored, including anything updatedata kept.
            int int_return = obj_db.Execute("insert into " + obj_db.datadb + "form_data_version (version_id, master_id, form_data_id, model_xml, version_no, created_date) select @p0, master_id, form_data_id, model_xml, @p1, getdate() from " + obj_db.datadb + "form_data_master where master_id=@p2",
                glbfunctions.getuniquenumber(obj_loggedinuser.user_kid), int_version, str_masterid);
            if (int_return == 0)
            {
                // @p0 sets both current_versionno and lastcheckedinversion. The status returns to
                // checked in and the editor is cleared.
                int_return = obj_db.Execute("update " + obj_db.datadb + "form_data_master set current_versionno=@p0, lastcheckedinversion=@p0, datastatus=@p1, lastcheckedoutby=null where master_id=@p2", int_version, (int)datastates.checkedin, str_masterid);
            }
            return int_return == 0 ? load(str_masterid) : int_return;
        }

        /// <summary>Deletes the record: its rows in the form's tables, its versions and its master.</summary>
        public int trash()
        {
            DataSet obj_ds = null;
            string str_masterid = id;
            // The tables to clear are taken from the table prefixes of the version's mapped
            // columns.
            int int_return = obj_db.GetDataSet("select distinct column_name from " + obj_db.datadb + "form_parameter" + obj_db.nolock + "where form_version_id=@p0", out obj_ds, formversionid);
            List<string> str_tables = new List<string>();
            // The loop tests int_return first, so after a failed query or delete it stops without
            // reading any rows.
            for (int i = 0; int_return == 0 && i < obj_ds.Tables[0].Rows.Count; i++)
            {
                string str_column = obj_ds.Tables[0].Rows[i][0].ToString();
                string str_table = str_column.IndexOf('.') < 0 ? "" : str_column.Substring(0, str_column.IndexOf('.'));
                // Table names are compared in lower case, so "Emp" and "emp" are cleared only
                // once.
                if (str_table != "" && !str_tables.Contains(str_table.ToLower()))
                {
                    str_tables.Add(str_table.ToLower());
                    int_return = obj_db.Execute("delete from " + obj_db.datadb + str_table + " where form_data_id=@p0", formdataid);
                }
            }
            // The versions, and then the master, are removed only after every table delete has
            // succeeded.
            if (int_return == 0)
            {
                int_return = obj_db.Execute("delete from " + obj_db.datadb + "form_data_version where master_id=@p0", str_masterid);
            }
            if (int_return == 0)
            {
                int_return = obj_db.Execute("delete from " + obj_db.datadb + "form_data_master where master_id=@p0", str_masterid);
            }
            if (int_return == 0)
            {
                // Clearing the row makes ifexists false and makes every property return null.
                obj_row = null;
            }
            return int_return;
        }

        /// <summary>
        /// Returns null when nothing is loaded and "" for a database null. A column that is missing
        /// from the row makes DataRow throw.
        /// </summary>
        private string value(string str_column)
        {
            return obj_row == null ? null : obj_row[str_column].ToString();
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
