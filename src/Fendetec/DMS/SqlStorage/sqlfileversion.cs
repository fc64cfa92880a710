using System;
using System.Data;
using System.Globalization;
using System.IO;
using Fendetec.Util;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>
    /// A version of a file kept in the database storage (kb_version). Its content is a file on disk under its box's
    /// storage path (kb_content.storage_file, relative to the box), and its metadata the form data that
    /// kb_contentdatalink links to it (item type 2010). Status: 1 checked out, 2 checked in, 4 published.
    /// </summary>
    public class sqlfileversion : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private DataRow obj_row;
        private sqlfile obj_file;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return obj_row != null; } }
        public string id { get { return value("versionid"); } }
        public string fileid { get { return value("fileid"); } }
        public string versiontitle { get { return value("versiontitle"); } }
        public string title { get { return value("versiontitle"); } }
        public string versionno { get { return value("version_no"); } }
        public int status { get { return number("status"); } }
        public int archiveStatus { get { return number("archive_status"); } }
        public string userkid { get { return value("user_kid"); } }
        public string username { get { return value("user_lastname"); } }
        public string checkedindate { get { return date("checkin_indate"); } }
        public string publisheddate { get { return date("published_date"); } }
        public string boxid { get { return value("box_id"); } }
        public string folderid { get { return value("folderid"); } }
        public string foldervpath { get { return value("folder_vpath"); } }
        public string contenttypeid { get { return value("content_typeid"); } }
        public string contentguid { get { return value("contentguid"); } }

        /// <summary>The file the version belongs to.</summary>
        public sqlfile file
        {
            get
            {
                if (obj_file == null && ifexists)
                {
                    obj_file = new sqlfile();
                    obj_file.db = obj_db;
                    obj_file.loggedinuser = obj_loggedinuser;
                    obj_file.load(fileid);
                }
                return obj_file;
            }
        }

        /// <summary>The version's content as it was stored (null when it has none).</summary>
        public IFileContent nativecontent
        {
            get
            {
                if (!ifexists || value("storage_file") == "")
                {
                    return null;
                }
                return new IFileContent(Path.Combine(sqlrepository.fullpath(value("box_storagepath")), value("storage_file").Replace('\\', Path.DirectorySeparatorChar)), number("contentlength"), value("contenttype"));
            }
        }

        /// <summary>The content a download gives: the stored content.</summary>
        public IFileContent downloadcontent { get { return nativecontent; } }

        /// <summary>
        /// The model XML of the version's metadata (&lt;model&gt;&lt;instance&gt;…, "" when it has none); the form data
        /// keeps the instance alone.
        /// </summary>
        public string metadataxml
        {
            get
            {
                string str_xml = "";
                if (ifexists)
                {
                    obj_db.GetSingleValue("select form_data_version.model_xml from " + obj_db.datadb + "kb_contentdatalink" + obj_db.nolock + "inner join " + obj_db.datadb + "form_data_version" + obj_db.nolock +
                        "on form_data_version.version_id=kb_contentdatalink.version_id and form_data_version.master_id=kb_contentdatalink.master_id where kb_contentdatalink.item_id=@p0 and kb_contentdatalink.item_type='2010'", 0, ref str_xml, id);
                }
                return str_xml.StartsWith("<instance") ? "<model>" + str_xml + "</model>" : str_xml;
            }
        }
        #endregion properties

        #region methods
        /// <summary>0 when the version was found.</summary>
        public int load(string str_versionid)
        {
            DataSet obj_ds = null;
            obj_row = null;
            obj_file = null;
            int int_return = obj_db.GetDataSet("select kb_version.versionid, kb_version.fileid, kb_version.version_no, kb_version.versiontitle, kb_version.status, kb_version.checkin_indate, kb_version.user_kid, kb_version.published_date, kb_version.contentguid, kb_version.archive_status," +
                " portal_user.user_lastname, kb_content.contentlength, kb_content.contenttype, kb_content.storage_file, kb_box.storage_path as box_storagepath, kb_file.box_id, kb_file.folderid, kb_file.content_typeid, kb_folder.vpath as folder_vpath" +
                " from " + obj_db.datadb + "kb_version" + obj_db.nolock + "inner join " + obj_db.datadb + "kb_file" + obj_db.nolock + "on kb_file.fileid=kb_version.fileid" +
                " left join " + obj_db.datadb + "kb_box" + obj_db.nolock + "on kb_box.box_id=kb_file.box_id left join " + obj_db.datadb + "kb_folder" + obj_db.nolock + "on kb_folder.folderid=kb_file.folderid" +
                " left join " + obj_db.datadb + "kb_content" + obj_db.nolock + "on kb_content.rowguid=kb_version.contentguid left join " + obj_db.datadb + "portal_user" + obj_db.nolock + "on portal_user.user_kid=kb_version.user_kid" +
                " where kb_version.versionid=@p0", out obj_ds, str_versionid);
            if (int_return != 0 || obj_ds.Tables[0].Rows.Count == 0)
            {
                return -1;
            }
            obj_row = obj_ds.Tables[0].Rows[0];
            return 0;
        }

        /// <summary>Moves the version to the bin: its row and its link to the metadata go, its content file stays.</summary>
        public int trash()
        {
            int int_return = obj_db.Execute("delete from " + obj_db.datadb + "kb_contentdatalink where item_id=@p0 and item_type='2010'", id);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("delete from " + obj_db.datadb + "kb_version where versionid=@p0", id);
            }
            return int_return;
        }

        /// <summary>
        /// The thumbnail str_thumbid of the version (the file "&lt;content&gt;_&lt;thumbid&gt;" beside its content),
        /// or null when none was made.
        /// </summary>
        public byte[] thumbcontent(string str_thumbid)
        {
            IFileContent obj_content = nativecontent;
            if (obj_content == null)
            {
                return null;
            }
            string str_path = Path.Combine(sqlrepository.fullpath(value("box_storagepath")), value("storage_file").Replace('\\', Path.DirectorySeparatorChar)) + "_" + str_thumbid;
            return File.Exists(str_path) ? File.ReadAllBytes(str_path) : null;
        }

        /// <summary>The file of the version's system folder str_foldername (null when it has none).</summary>
        public sysfile gethiddencontentbyfolder(string str_foldername)
        {
            return gethiddencontent("folder_name", str_foldername);
        }

        /// <summary>The file of the version's system folder whose str_column is str_value (null when there is none).</summary>
        internal sysfile gethiddencontent(string str_column, string str_value)
        {
            DataSet obj_ds = null;
            if (!ifexists || obj_db.GetDataSet("select filename, contentlength, contenttype, storage_file from " + obj_db.datadb + "kb_sysfolder" + obj_db.nolock + "where versionid=@p0 and " + str_column + "=@p1", out obj_ds, id, str_value) != 0 || obj_ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            DataRow obj_sysrow = obj_ds.Tables[0].Rows[0];
            int int_length;
            int.TryParse(obj_sysrow["contentlength"].ToString(), out int_length);
            return new sysfile(obj_sysrow["filename"].ToString(), new IFileContent(Path.Combine(sqlrepository.fullpath(value("box_storagepath")), obj_sysrow["storage_file"].ToString().Replace('\\', Path.DirectorySeparatorChar)), int_length, obj_sysrow["contenttype"].ToString()));
        }

        /// <summary>Marks the version superseded by str_supersededby (archive status int_archivestatus).</summary>
        public int SupersedeVersion(string str_fileid, string str_versionid, int int_archivestatus, string str_substatus, string str_supersededby)
        {
            return obj_db.Execute("update " + obj_db.datadb + "kb_version set archive_status=@p0, archive_substatus=@p1, superseded_by=@p2 where versionid=@p3 and fileid=@p4",
                int_archivestatus, str_substatus, str_supersededby, str_versionid, str_fileid);
        }

        /// <summary>Text of a date column as M/d/yyyy h:mm:ss tt ("" when empty).</summary>
        internal static string datetext(object obj_value)
        {
            if (obj_value is DateTime)
            {
                return ((DateTime)obj_value).ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
            }
            return obj_value == null ? "" : obj_value.ToString();
        }

        private string value(string str_column)
        {
            return obj_row == null ? null : obj_row[str_column].ToString();
        }

        private int number(string str_column)
        {
            int int_value = 0;
            if (obj_row != null)
            {
                int.TryParse(obj_row[str_column].ToString(), out int_value);
            }
            return int_value;
        }

        private string date(string str_column)
        {
            return obj_row == null ? null : datetext(obj_row[str_column]);
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
            obj_file = null;
        }
        #endregion methods
    }
}
