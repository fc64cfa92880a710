using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>
    /// A box of a repository (kb_box): a tenant's part of the repository, with its own folder on disk (its storage
    /// path) and a tree of folders under its root folder. Methods return 0 on success and -1 on failure.
    /// </summary>
    public class sqlbox : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private DataRow obj_row;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return obj_row != null; } }
        public string id { get { return value("box_id"); } }
        public string boxname { get { return value("box_name"); } }
        /// <summary>The repository's name and the box's name, as "repository/box".</summary>
        public string boxfullname { get { return value("repository_name") + "/" + value("box_name"); } }
        public string repositoryid { get { return value("repository_id"); } }
        public string storagepath { get { return value("storage_path"); } }

        /// <summary>The box's root folder.</summary>
        public sqlfolder rootfolder
        {
            get
            {
                sqlfolder obj_folder = newfolder();
                obj_folder.loadfolder(value("root_folderid"));
                return obj_folder;
            }
        }
        #endregion properties

        #region methods
        public int load(string str_boxid)
        {
            return loadwhere("kb_box.box_id=@p0", str_boxid);
        }

        /// <summary>The box named str_boxname in repository str_repositoryid (in any repository when that is empty).</summary>
        public int loadbyname(string str_repositoryid, string str_boxname)
        {
            return loadwhere("(@p0='' or kb_box.repository_id=@p0) and kb_box.box_name=@p1", str_repositoryid ?? "", str_boxname);
        }

        /// <summary>Adds a file to folder str_folderid of the box (see sqlfolder.addfile).</summary>
        public int addfile(string str_folderid, string str_name, string str_description, string str_contenttypeid, string str_metadataxml, int int_doctype, ref sqlfile obj_file)
        {
            sqlfolder obj_folder = newfolder();
            int int_return = obj_folder.loadfolder(str_folderid);
            if (int_return == 0 && obj_folder.ifexists && obj_folder.boxid == id)
            {
                int_return = obj_folder.addfile(str_name, str_description, str_contenttypeid, str_metadataxml, int_doctype, ref obj_file);
            }
            else
            {
                int_return = -1;
            }
            obj_folder.Dispose();
            return int_return;
        }

        /// <summary>File str_fileid of the box, or null when the box holds no such file.</summary>
        public sqlfile getfile(string str_fileid)
        {
            sqlfile obj_file = new sqlfile();
            obj_file.db = obj_db;
            obj_file.loggedinuser = obj_loggedinuser;
            obj_file.load(str_fileid);
            return obj_file.ifexists && obj_file.boxid == id ? obj_file : null;
        }

        /// <summary>Version str_versionid of a file of the box, or null.</summary>
        public sqlfileversion getfileversion(string str_versionid)
        {
            sqlfileversion obj_version = new sqlfileversion();
            obj_version.db = obj_db;
            obj_version.loggedinuser = obj_loggedinuser;
            obj_version.load(str_versionid);
            return obj_version.ifexists && obj_version.boxid == id ? obj_version : null;
        }

        /// <summary>The folder of vpath str_vpath ("/root/a/b"); ifexists is false when there is none.</summary>
        public sqlfolder getfolderbyvpath(string str_vpath)
        {
            sqlfolder obj_folder = newfolder();
            obj_folder.loadfolderbyvpath(id, str_vpath);
            return obj_folder;
        }

        /// <summary>Makes the folders of vpath str_vpath ("/root/a/b") that are missing.</summary>
        public int reconstructpath(string str_vpath)
        {
            int int_return = 0;
            sqlfolder obj_parent = rootfolder;
            string[] str_names = (str_vpath ?? "").Trim('/').Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i < str_names.Length && int_return == 0 && obj_parent.ifexists; i++)
            {
                sqlfolder obj_child = getfolderbyvpath(obj_parent.vpath + "/" + str_names[i]);
                if (!obj_child.ifexists)
                {
                    int_return = obj_parent.addchildfolder(str_names[i], "", ref obj_child);
                }
                obj_parent = obj_child;
            }
            return int_return;
        }

        private sqlfolder newfolder()
        {
            sqlfolder obj_folder = new sqlfolder();
            obj_folder.db = obj_db;
            obj_folder.loggedinuser = obj_loggedinuser;
            return obj_folder;
        }

        private int loadwhere(string str_where, params object[] obj_values)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select kb_box.box_id, kb_box.tenant_id, kb_box.repository_id, kb_box.box_name, kb_box.storage_path, kb_box.root_folderid, kb_repository.repository_name from " + obj_db.datadb + "kb_box" + obj_db.nolock +
                "left join " + obj_db.datadb + "kb_repository" + obj_db.nolock + "on kb_repository.repository_id=kb_box.repository_id where " + str_where, out obj_ds, obj_values);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return;
        }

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
