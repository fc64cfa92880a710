/*
 * Loads a form version's name and data table, then creates new records of that version. add writes
 * the master row, an empty row in the version's table and version 1 of the record's data. It then
 * loads the record into the caller's formdata and, if asked, spreads the model's values into the
 * tables. add depends on load having set the version id and the table name.
 */
using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>
    /// A version of a form (form_version): its name and the table its records are kept in.
    /// </summary>
    public class formversion : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private string str_name = "";
        private string str_id = "";
        private string str_tablename = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string name { get { return str_name; } }
        public string formname { get { return str_name; } }
        public string id { get { return str_id; } }
        public string tablename { get { return str_tablename; } }

        public int load(string str_versionid)
        {
            DataSet obj_ds = null;
            int int_return = obj_db.GetDataSet("select form_name, table_name from " + obj_db.datadb + "form_version" + obj_db.nolock + "where version_id=@p0", out obj_ds, str_versionid);
            // A version counts as found only when its form_name is not empty. Otherwise name,
            // table name and id are reset to empty, so nothing from an earlier load remains.
            bool_ifexists = int_return == 0 && obj_ds.Tables[0].Rows.Count > 0 && obj_ds.Tables[0].Rows[0]["form_name"].ToString() != "";
            str_name = bool_ifexists ? obj_ds.Tables[0].Rows[0]["form_name"].ToString() : "";
            str_tablename = bool_ifexists ? obj_ds.Tables[0].Rows[0]["table_name"].ToString() : "";
            str_id = bool_ifexists ? str_versionid : "";
            // The query's code is returned even when the version is not found; callers check
            // ifexists.
            return int_return;
        }

        /// <summary>
        /// Adds a record of the form: its master (form_data_master), its row in the form's table, its first version
        /// (form_data_version) with str_modelxml, of status str_datastatus; bool_savevalues writes the instance's
        /// values into the form's tables. obj_formdata is the new record.
        /// </summary>
        public int add(string str_modelxml, string str_datastatus, bool bool_savevalues, ref formdata obj_formdata)
        {
            int int_return = -1;
            try
            {
                // The master, form data and version ids are each drawn separately from
                // getuniquenumber, keyed by the user's id.
                string str_masterid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                string str_formdataid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                string str_dataversionid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                // The master starts at version 1, both current and last checked in, which matches
                // the version row written below. str_id is empty unless load found the version.
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "form_data_master (master_id, form_data_id, form_version_id, model_xml, current_versionno, lastcheckedinversion, datastatus, created_by, created_date) values (@p0, @p1, @p2, @p3, 1, 1, @p4, @p5, getdate())",
                    str_masterid, str_formdataid, str_id, str_modelxml, str_datastatus, obj_loggedinuser.user_kid);
                if (int_return == 0)
                {
                    // At first the record's row in the form's table holds only form_data_id;
                    // updatedata fills its other columns later.
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + str_tablename + " (form_data_id) values (@p0)", str_formdataid);
                }
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "form_data_version (version_id, master_id, form_data_id, model_xml, version_no, created_date) values (@p0, @p1, @p2, @p3, 1, getdate())",
                        str_dataversionid, str_masterid, str_formdataid, str_modelxml);
                }
                if (int_return == 0)
                {
                    // obj_formdata must be an already created instance. It takes this object's
                    // database and user before loading the new master.
                    obj_formdata.db = obj_db;
                    obj_formdata.loggedinuser = obj_loggedinuser;
                    int_return = obj_formdata.load(str_masterid);
                }
                if (int_return == 0 && bool_savevalues)
                {
                    // Passing false leaves the master's model_xml as inserted, since it already
                    // holds str_modelxml.
                    int_return = obj_formdata.updatedata(str_modelxml, false);
                }
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.Forms.formversion.add", str_id);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>Releases the loaded form.</summary>
        public void Close()
        {
            bool_ifexists = false;
            str_name = "";
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
