using System;
using System.Data;
using System.Xml;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>
    /// Designs and publishes a form: addform makes it (form_master); its draft html, script and model are saved, and
    /// publish_version makes the draft the model of a version (form_version) whose data table holds a column, and
    /// form_parameter a row, for each field of the model's instance.
    /// </summary>
    public class publishform : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_formid = "";
        private string str_formname = "";
        private string str_versionid = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        /// <summary>The version the last publish_version made or republished.</summary>
        public string versionid { get { return str_versionid; } }
        #endregion properties

        #region methods
        /// <summary>
        /// Adds form str_formid of type str_formtype (2 a content type's metadata form), made by str_createdby in locale
        /// str_localeid. str_param6, str_param7 and int_param9 are attributes this install keeps no column for.
        /// </summary>
        public int addform(string str_name, string str_displayname, string str_id, string str_createdby, string str_formtype, string str_param6, string str_param7, string str_localeid, int int_param9)
        {
            return obj_db.Execute("insert into " + obj_db.datadb + "form_master (form_id, form_name, display_name, form_type, locale_id, created_by) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                str_id, str_name, str_displayname, str_formtype, str_localeid, str_createdby);
        }

        public int loadby_form(string str_id)
        {
            string str_name = "";
            int int_return = obj_db.GetSingleValue("select form_name from " + obj_db.datadb + "form_master" + obj_db.nolock + "where form_id=@p0", 0, ref str_name, str_id);
            str_formid = int_return == 0 && str_name != "" ? str_id : "";
            str_formname = str_name;
            return int_return == 0 && str_formid == "" ? -1 : int_return;
        }

        public int save_formhtml(string str_html)
        {
            return savedraft("form_html", str_html);
        }

        public int save_formscript(string str_script)
        {
            return savedraft("form_script", str_script);
        }

        public int save_formmodel(string str_model)
        {
            return savedraft("form_model", str_model);
        }

        /// <summary>
        /// Publishes the loaded form's draft model: bool_newversion makes a new version (with its own data table);
        /// otherwise the current version takes the model, and the fields new in it get their columns and
        /// parameters (the first publish makes version 1).
        /// </summary>
        public int publish_version(bool bool_newversion)
        {
            int int_return = -1;
            try
            {
                if (str_formid == "")
                {
                    return -1;
                }
                string str_model = "";
                int_return = obj_db.GetSingleValue("select form_model from " + obj_db.datadb + "form_master" + obj_db.nolock + "where form_id=@p0", 0, ref str_model, str_formid);
                XmlDocument obj_xml = new XmlDocument();
                obj_xml.XmlResolver = null;
                obj_xml.LoadXml(str_model);
                DataSet obj_ds = null;
                if (int_return == 0)
                {
                    int_return = obj_db.GetDataSet("select top 1 version_id, version_no, table_name from " + obj_db.datadb + "form_version" + obj_db.nolock + "where form_id=@p0 order by version_no desc", out obj_ds, str_formid);
                }
                if (int_return != 0)
                {
                    return int_return;
                }
                string str_table;
                if (obj_ds.Tables[0].Rows.Count > 0 && !bool_newversion)
                {
                    str_versionid = obj_ds.Tables[0].Rows[0]["version_id"].ToString();
                    str_table = obj_ds.Tables[0].Rows[0]["table_name"].ToString();
                    int_return = obj_db.Execute("update " + obj_db.datadb + "form_version set form_model=@p0, form_name=@p1 where version_id=@p2", str_model, str_formname, str_versionid);
                }
                else
                {
                    int int_versionno = obj_ds.Tables[0].Rows.Count > 0 ? Convert.ToInt32(obj_ds.Tables[0].Rows[0]["version_no"]) + 1 : 1;
                    str_versionid = glbfunctions.getuniquenumber("FORMVERSION");
                    str_table = "f_" + str_formid.ToLower() + "_v" + int_versionno;
                    int_return = obj_db.Execute("create table " + obj_db.datadb + str_table + " (form_data_id varchar(30) not null primary key)");
                    if (int_return == 0)
                    {
                        int_return = obj_db.Execute("insert into " + obj_db.datadb + "form_version (version_id, form_name, table_name, form_id, form_model, tenant_id, version_no) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                            str_versionid, str_formname, str_table, str_formid, str_model, obj_db.tenantid, int_versionno);
                    }
                }
                XmlNode obj_instance = obj_xml.SelectSingleNode("//instance");
                foreach (XmlNode obj_field in obj_instance.ChildNodes)
                {
                    if (int_return == 0 && obj_field.NodeType == XmlNodeType.Element)
                    {
                        int_return = addfield(obj_xml, str_table, obj_field.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.Forms.publishform.publish_version", str_formid);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>Gives field str_field of the published model its column and its parameter, unless it has them.</summary>
        private int addfield(XmlDocument obj_model, string str_table, string str_field)
        {
            string str_found = "";
            int int_return = obj_db.GetSingleValue("select element_id from " + obj_db.datadb + "form_parameter" + obj_db.nolock + "where form_version_id=@p0 and element_id=@p1", 0, ref str_found, str_versionid, str_field);
            if (int_return != 0 || str_found != "")
            {
                return int_return;
            }
            int_return = obj_db.Execute("alter table " + obj_db.datadb + str_table + " add " + str_field + " nvarchar(1000) null");
            if (int_return == 0)
            {
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection, display_name, element_type, isrepeat, classification_name) values (@p0, @p1, 2, @p2, @p3, 0, 0, @p4, @p5, 0, @p6)",
                    str_versionid, glbfunctions.getuniquenumber("PARAMETER"), str_field, str_table + "." + str_field, bind(obj_model, str_field, "displayname"), bind(obj_model, str_field, "etype"), bind(obj_model, str_field, "classification"));
            }
            return int_return;
        }

        /// <summary>Attribute str_attribute of the model's bind of field str_field (null when it has none).</summary>
        private static string bind(XmlDocument obj_model, string str_field, string str_attribute)
        {
            foreach (XmlElement obj_bind in obj_model.SelectNodes("//bind"))
            {
                if (obj_bind.GetAttribute("nodeset") == str_field && obj_bind.HasAttribute(str_attribute))
                {
                    return obj_bind.GetAttribute(str_attribute);
                }
            }
            return null;
        }

        private int savedraft(string str_column, string str_value)
        {
            return str_formid == "" ? -1 : obj_db.Execute("update " + obj_db.datadb + "form_master set " + str_column + "=@p0 where form_id=@p1", str_value, str_formid);
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
