/*
 * Loads one kb_folder row and adds child folders and files beneath it. Set db and loggedinuser
 * first, and load a folder before calling addchildfolder, addfile or storagefolder: they take the
 * box, repository, id and vpath from the held row. A child folder is made by inserting its row,
 * loading it into a new sqlfolder that shares this database and user, and then creating its
 * directory from that object's storagefolder. addfile inserts the file, then its first version,
 * then optional metadata through addmetadata, and loads a sqlfile at the end; each step runs only
 * while the previous one returned 0.
 */
using System;
using System.Data;
using System.IO;
using Fendetec.Util;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>
    /// A folder of a box (kb_folder). Its vpath is "/root" for the box's root folder and "/root/a/b" below it; on
    /// disk a folder is the same path under the box's storage path. Methods return 0 on success and -1 on failure.
    /// </summary>
    public class sqlfolder : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        /// <summary>
        /// The first row the last load found, or null. Every property reads it through value, so
        /// all of them return null until a load finds a row.
        /// </summary>
        private DataRow obj_row;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        /// <summary>
        /// This is how a caller tells "not found" from a failure: loadwhere returns 0 when the
        /// query runs but matches nothing, and obj_row stays null.
        /// </summary>
        public bool ifexists { get { return obj_row != null; } }
        public string id { get { return value("folderid"); } }
        public string name { get { return value("folder_name"); } }
        public string boxid { get { return value("box_id"); } }
        public string repositoryid { get { return value("repository_id"); } }
        public string vpath { get { return value("vpath"); } }
        #endregion properties

        #region methods
        public int loadfolder(string str_folderid)
        {
            return loadwhere("kb_folder.folderid=@p0", str_folderid);
        }

        /// <summary>
        /// The vpath is filtered together with the box, because every box has its own "/root" tree.
        /// </summary>
        public int loadfolderbyvpath(string str_boxid, string str_vpath)
        {
            return loadwhere("kb_folder.box_id=@p0 and kb_folder.vpath=@p1", str_boxid, str_vpath);
        }

        /// <summary>Adds the folder str_name in this folder (its row and its folder on disk).</summary>
        public int addchildfolder(string str_name, string str_description, ref sqlfolder obj_folder)
        {
            int int_return = -1;
            try
            {
                // The new folder id comes from getuniquenumber, keyed on the logged-in user's kid.
                string str_folderid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                // The child copies this folder's box and repository and takes this folder's id as
                // its parent. Its vpath is the parent's plus the name: parent "/root/a" and name
                // "b" give "/root/a/b".
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_folder (folderid, box_id, repository_id, folder_name, parent_folderid, vpath) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                    str_folderid, boxid, repositoryid, str_name, id, vpath + "/" + str_name);
                if (int_return == 0)
                {
                    obj_folder = new sqlfolder();
                    obj_folder.db = obj_db;
                    obj_folder.loggedinuser = obj_loggedinuser;
                    // The child's load result becomes the method's result. The directory is built
                    // from the child's own vpath, and Directory.CreateDirectory does nothing when
                    // the directory already exists.
                    int_return = obj_folder.loadfolder(str_folderid);
                    Directory.CreateDirectory(obj_folder.storagefolder);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the folder name and gives -1, including one from
                // CreateDirectory after the row was inserted.
                obj_db.logerror(ex, "Fendetec.DMS.SqlStorage.sqlfolder.addchildfolder", str_name);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>
        /// Adds a file to the folder: its row, its first version (checked out, without content yet) and, when it has a
        /// content type and metadata, the metadata as form data of the content type's form, linked to the file (item
        /// type 2002) and to the version (2010).
        /// </summary>
        public int addfile(string str_name, string str_description, string str_contenttypeid, string str_metadataxml, int int_doctype, ref sqlfile obj_file)
        {
            int int_return = -1;
            try
            {
                // Two separate ids are drawn: one for the file and one for its first version.
                string str_fileid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                string str_versionid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                // The name is bound twice (@p4), as both file_name and title. @p9 fills both
                // added_by and lastcheckedoutby with the user's kid. The file starts at
                // currentversion 1 and current_state 1 with filesize 0, and its vpath is built
                // like a child folder's.
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_file (fileid, folderid, box_id, repository_id, file_name, title, description, extension, content_typeid, doctype, binflag, added_date, added_by, current_state, currentversion, lastcheckedoutby, vpath, filesize, archive_status) " +
                    "values (@p0, @p1, @p2, @p3, @p4, @p4, @p5, @p6, @p7, @p8, 0, getdate(), @p9, 1, 1, @p9, @p10, 0, 0)",
                    str_fileid, id, boxid, repositoryid, str_name, str_description, glbfunctions.getFileExtension(str_name), str_contenttypeid, int_doctype, obj_loggedinuser.user_kid, vpath + "/" + str_name);
                if (int_return == 0)
                {
                    // Runs only after the file row is in. Version 1 takes the file name as its
                    // title.
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_version (versionid, fileid, version_no, versiontitle, status, user_kid, archive_status, created_date) values (@p0, @p1, 1, @p2, 1, @p3, 0, getdate())",
                        str_versionid, str_fileid, str_name, obj_loggedinuser.user_kid);
                }
                // Metadata is added only when both the content type and the XML are non-empty;
                // otherwise the file is kept without form data and int_return stays 0.
                if (int_return == 0 && !string.IsNullOrEmpty(str_contenttypeid) && !string.IsNullOrEmpty(str_metadataxml))
                {
                    int_return = addmetadata(str_fileid, str_versionid, str_contenttypeid, str_metadataxml);
                }
                if (int_return == 0)
                {
                    obj_file = new sqlfile();
                    obj_file.db = obj_db;
                    obj_file.loggedinuser = obj_loggedinuser;
                    // The loaded sqlfile goes back through obj_file, and its load result is the
                    // method's result.
                    int_return = obj_file.load(str_fileid);
                }
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.DMS.SqlStorage.sqlfolder.addfile", str_name);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>This folder's folder on disk.</summary>
        public string storagefolder
        {
            get
            {
                string str_storagepath = "";
                // kb_box is queried on every read of this property.
                obj_db.GetSingleValue("select storage_path from " + obj_db.datadb + "kb_box" + obj_db.nolock + "where box_id=@p0", 0, ref str_storagepath, boxid);
                // "/root" and the outer slashes are removed: "/root/a/b" becomes "a/b", and
                // "/root" becomes "", which yields the box's storage folder itself.
                string str_sub = (vpath ?? "").Replace("/root", "").Trim('/');
                // Slashes become the platform separator, and fullpath resolves a storage path that
                // is not rooted from the install folder.
                return Path.Combine(sqlrepository.fullpath(str_storagepath), str_sub.Replace('/', Path.DirectorySeparatorChar));
            }
        }

        private int addmetadata(string str_fileid, string str_versionid, string str_contenttypeid, string str_metadataxml)
        {
            string str_formversionid = "";
            // The form version comes from the content type's kb_contenttype_items row. When none
            // is found the current code is returned, 0 if the query itself succeeded, so addfile
            // goes on without metadata.
            int int_return = obj_db.GetSingleValue("select item_id from " + obj_db.datadb + "kb_contenttype_items" + obj_db.nolock + "where content_typeid=@p0", 0, ref str_formversionid, str_contenttypeid);
            if (int_return != 0 || str_formversionid == "")
            {
                return int_return;
            }
            Fendetec.Forms.formversion obj_formversion = new Fendetec.Forms.formversion();
            Fendetec.Forms.formdata obj_formdata = new Fendetec.Forms.formdata();
            obj_formversion.db = obj_db;
            obj_formversion.loggedinuser = obj_loggedinuser;
            obj_formdata.db = obj_db;
            obj_formdata.loggedinuser = obj_loggedinuser;
            int_return = obj_formversion.load(str_formversionid);
            if (int_return == 0)
            {
                // add fills obj_formdata, whose id and versionid feed the two link rows below.
                int_return = obj_formversion.add(str_metadataxml, "0", true, ref obj_formdata);
            }
            if (int_return == 0)
            {
                // Both link rows point at the same form data: item type 2002 for the file and 2010
                // for the version, so the metadata can be reached from either.
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_contentdatalink (item_id, item_type, repository_id, master_id, version_id) values (@p0, '2002', @p1, @p2, @p3)",
                    str_fileid, repositoryid, obj_formdata.id, obj_formdata.versionid);
            }
            if (int_return == 0)
            {
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_contentdatalink (item_id, item_type, repository_id, master_id, version_id) values (@p0, '2010', @p1, @p2, @p3)",
                    str_versionid, repositoryid, obj_formdata.id, obj_formdata.versionid);
            }
            // Both form objects are disposed on every path that returns normally.
            obj_formversion.Dispose();
            obj_formdata.Dispose();
            return int_return;
        }

        private int loadwhere(string str_where, params object[] obj_values)
        {
            DataSet obj_ds = null;
            // The row is cleared first, so a failed or empty reload does not leave the previous
            // folder loaded.
            obj_row = null;
            // Only the where clause is concatenated into the SQL. The values are bound in order as
            // @p0, @p1 and so on.
            int int_return = obj_db.GetDataSet("select folderid, box_id, repository_id, folder_name, parent_folderid, vpath from " + obj_db.datadb + "kb_folder" + obj_db.nolock + "where " + str_where, out obj_ds, obj_values);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return;
        }

        private string value(string str_column)
        {
            // A DBNull column gives "" through ToString, not null.
            return obj_row == null ? null : obj_row[str_column].ToString();
        }

        public void Dispose()
        {
            // After Dispose the object cannot load or add again, because obj_db is null.
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
