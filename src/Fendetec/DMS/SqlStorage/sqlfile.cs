using System;
using System.Data;
using System.IO;
using Fendetec.Util;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>
    /// A file of the DMS storage (kb_file) and its current version (kb_version). The content of each version is kept
    /// as a file on disk under the box's storage path, in the folder's sub folder, named after the version.
    /// Methods return 0 on success and -1 on failure.
    /// </summary>
    public class sqlfile : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private DataRow obj_row;
        private sqlfileversion obj_currentversion;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return obj_row != null; } }
        public string id { get { return value("fileid"); } }
        public string name { get { return value("file_name"); } }
        public string title { get { return value("title"); } }
        public string extension { get { return value("extension"); } }
        public string repositoryid { get { return value("repository_id"); } }
        public string boxid { get { return value("box_id"); } }
        public string folderid { get { return value("folderid"); } }
        public string contenttypeid { get { return value("content_typeid"); } }
        /// <summary>The MIME type of the current version's content.</summary>
        public string contenttype { get { return nativecontent == null ? null : nativecontent.contenttype; } }
        public int doctype { get { return number("doctype"); } }
        public int status { get { return number("current_state"); } }
        /// <summary>The number of the current version, as text (as sqlfileversion.versionno gives a version's).</summary>
        public string versionno { get { return value("currentversion"); } }
        public int currentversionno { get { return number("currentversion"); } }
        public string archiveStatus { get { return value("archive_status"); } }
        public string addeddate { get { return obj_row == null ? null : sqlfileversion.datetext(obj_row["added_date"]); } }
        public Fendetec.Security.user addedbyuser { get { return loaduser(value("added_by")); } }
        public Fendetec.Security.user lastcheckedinbyuser { get { return loaduser(value("lastcheckedinby")); } }

        /// <summary>The file's current version (the one kb_file.currentversion names).</summary>
        public sqlfileversion currentversion
        {
            get
            {
                if (obj_currentversion == null && ifexists)
                {
                    string str_versionid = "";
                    obj_db.GetSingleValue("select versionid from " + obj_db.datadb + "kb_version" + obj_db.nolock + "where fileid=@p0 and version_no=@p1", 0, ref str_versionid, id, currentversionno);
                    obj_currentversion = new sqlfileversion();
                    obj_currentversion.db = obj_db;
                    obj_currentversion.loggedinuser = obj_loggedinuser;
                    obj_currentversion.load(str_versionid);
                }
                return obj_currentversion;
            }
        }

        public IFileContent nativecontent { get { return currentversion == null ? null : currentversion.nativecontent; } }
        public string metadataxml { get { return currentversion == null ? "" : currentversion.metadataxml; } }
        public string objectxml { get { return metadataxml; } }
        /// <summary>The page that shows a virtual document (doctype 1).</summary>
        public string viewurl { get { return value("viewurl"); } }
        /// <summary>Whether the current version's thumbnail (199x199) was made.</summary>
        public bool thumbcreatestatus { get { return thumbcontent("199x199") != null; } }
        #endregion properties

        #region methods
        /// <summary>0 when the query ran (ifexists tells whether the file was found).</summary>
        public int load(string str_fileid)
        {
            DataSet obj_ds = null;
            obj_row = null;
            obj_currentversion = null;
            int int_return = obj_db.GetDataSet("select kb_file.*, kb_box.storage_path as box_storagepath, kb_folder.vpath as folder_vpath from " + obj_db.datadb + "kb_file" + obj_db.nolock +
                "left join " + obj_db.datadb + "kb_box" + obj_db.nolock + "on kb_box.box_id=kb_file.box_id left join " + obj_db.datadb + "kb_folder" + obj_db.nolock + "on kb_folder.folderid=kb_file.folderid where kb_file.fileid=@p0", out obj_ds, str_fileid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return;
        }

        /// <summary>
        /// Stores content as the content of the current version: writes it to its file on disk, adds its kb_content
        /// row and links the version and the file's size to it.
        /// </summary>
        public int UpdateContentThroughFileStream(byte[] content, long long_contentlength, string str_contenttype)
        {
            int int_return = -1;
            try
            {
                string str_guid = Guid.NewGuid().ToString("N");
                string str_folder = (value("folder_vpath") ?? "").Replace("/root", "").Trim('/');
                string str_storagefile = (str_folder == "" ? "" : str_folder + "/") + currentversion.id + (extension == "" ? "" : "." + extension);
                string str_path = Path.Combine(sqlrepository.fullpath(value("box_storagepath")), str_storagefile.Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(str_path));
                using (FileStream obj_stream = new FileStream(str_path, FileMode.Create, FileAccess.Write))
                {
                    obj_stream.Write(content, 0, (int)long_contentlength);
                }
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_content (rowguid, contentlength, contenttype, storage_file, added_date) values (@p0, @p1, @p2, @p3, getdate())", str_guid, long_contentlength, str_contenttype, str_storagefile);
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("update " + obj_db.datadb + "kb_version set contentguid=@p0 where versionid=@p1", str_guid, currentversion.id);
                }
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("update " + obj_db.datadb + "kb_file set filesize=@p0 where fileid=@p1", long_contentlength, id);
                }
                reload();
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.DMS.SqlStorage.sqlfile.UpdateContentThroughFileStream", id);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>Stores content as the content of the current version (as UpdateContentThroughFileStream).</summary>
        public int updatecontent(byte[] content, long long_contentlength, string str_contenttype)
        {
            return UpdateContentThroughFileStream(content, long_contentlength, str_contenttype);
        }

        /// <summary>Gives the current version the title str_title (and the file, whose title is its current version's).</summary>
        public int updateversiontitle(string str_title)
        {
            int int_return = obj_db.Execute("update " + obj_db.datadb + "kb_version set versiontitle=@p0 where versionid=@p1", str_title, currentversion.id);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("update " + obj_db.datadb + "kb_file set title=@p0 where fileid=@p1", str_title, id);
            }
            reload();
            return int_return;
        }

        /// <summary>Renames the file (its name, extension and vpath).</summary>
        public int rename(string str_name, string str_comment)
        {
            string str_vpath = value("folder_vpath") + "/" + str_name;
            int int_return = obj_db.Execute("update " + obj_db.datadb + "kb_file set file_name=@p0, extension=@p1, vpath=@p2 where fileid=@p3", str_name, glbfunctions.getFileExtension(str_name), str_vpath, id);
            reload();
            return int_return;
        }

        /// <summary>
        /// Checks the file out: a new current version (the next number) with the content and title of the present
        /// one, in status 1 (checked out).
        /// </summary>
        public int checkout(string str_comment, ref sqlfileversion obj_version)
        {
            int int_return = -1;
            try
            {
                sqlfileversion obj_current = currentversion;
                string str_versionid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                int int_versionno = currentversionno + 1;
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_version (versionid, fileid, version_no, versiontitle, status, user_kid, contentguid, archive_status, created_date) values (@p0, @p1, @p2, @p3, 1, @p4, @p5, 0, getdate())",
                    str_versionid, id, int_versionno, obj_current.versiontitle, obj_loggedinuser.user_kid, obj_current.contentguid);
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("update " + obj_db.datadb + "kb_file set currentversion=@p0, current_state=1, lastcheckedoutby=@p1 where fileid=@p2", int_versionno, obj_loggedinuser.user_kid, id);
                }
                reload();
                obj_version = currentversion;
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.DMS.SqlStorage.sqlfile.checkout", id);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>Checks the current version in (status 2), by the logged-in user, now.</summary>
        public int checkin(string str_comment)
        {
            int int_return = obj_db.Execute("update " + obj_db.datadb + "kb_version set status=2, checkin_indate=getdate(), user_kid=@p0 where versionid=@p1", obj_loggedinuser.user_kid, currentversion.id);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("update " + obj_db.datadb + "kb_file set current_state=2, lastcheckedinby=@p0, lastcheckedindate=getdate(), lastcheckedinversion=currentversion where fileid=@p1", obj_loggedinuser.user_kid, id);
            }
            reload();
            return int_return;
        }

        /// <summary>Publishes the current version (status 4).</summary>
        public int publish(string str_comment)
        {
            int int_return = obj_db.Execute("update " + obj_db.datadb + "kb_version set status=4, published_date=getdate() where versionid=@p0", currentversion.id);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("update " + obj_db.datadb + "kb_file set current_state=4 where fileid=@p0", id);
            }
            reload();
            return int_return;
        }

        /// <summary>Whether files of extension str_extension ("pdf", no dot) may be stored: a row in kb_contentmap.</summary>
        public int issupportedextension(string str_extension, ref bool bool_issupported)
        {
            string str_count = "";
            int int_return = obj_db.GetSingleValue("select count(*) from " + obj_db.datadb + "kb_contentmap" + obj_db.nolock + "where lower(extension)=lower(@p0)", 0, ref str_count, str_extension ?? "");
            bool_issupported = int_return == 0 && str_count != "0" && str_count != "";
            return int_return;
        }

        /// <summary>The file's versions, newest first.</summary>
        public int getallversion(ref sqlfileversionlist obj_versionlist)
        {
            DataSet obj_ds = null;
            int int_return = obj_db.GetDataSet("select versionid from " + obj_db.datadb + "kb_version" + obj_db.nolock + "where fileid=@p0 order by version_no desc", out obj_ds, id);
            if (int_return == 0)
            {
                if (obj_versionlist == null)
                {
                    obj_versionlist = new sqlfileversionlist();
                }
                obj_versionlist.db = obj_db;
                obj_versionlist.loggedinuser = obj_loggedinuser;
                foreach (DataRow obj_versionrow in obj_ds.Tables[0].Rows)
                {
                    int_return = obj_versionlist.add(obj_versionrow["versionid"].ToString());
                }
            }
            return int_return;
        }

        /// <summary>Whether the logged-in user has the DMS right int_access (objectAccess) on the file's box.</summary>
        public bool hasaccess(int int_access)
        {
            System.Data.DataSet obj_ds = null;
            int int_rights = 0;
            Fendetec.Version5.Security.MetadataSecurity obj_security = new Fendetec.Version5.Security.MetadataSecurity();
            obj_security.db = obj_db;
            obj_security.loggedinuser = obj_loggedinuser;
            obj_security.GetNonMetadataSecurityCollection(boxid, out obj_ds, out int_rights);
            obj_security.Dispose();
            return (int_rights & int_access) == int_access;
        }

        /// <summary>The thumbnail str_thumbid of the current version, or null.</summary>
        public byte[] thumbcontent(string str_thumbid)
        {
            return currentversion == null ? null : currentversion.thumbcontent(str_thumbid);
        }

        /// <summary>The file of the current version's system folder str_sysfolderid (null when there is none).</summary>
        public sysfile gethiddencontentbyid(string str_sysfolderid)
        {
            return currentversion == null ? null : currentversion.gethiddencontent("sysfolderid", str_sysfolderid);
        }

        /// <summary>
        /// Records event str_eventid (an action id in hexadecimal, portal_msg_actions) on the file in the event history,
        /// by the logged-in user.
        /// </summary>
        public int raisevent(string str_eventid)
        {
            return obj_db.Execute("insert into " + obj_db.logdb + "msg_event_history (action_id, event_date, object_id, object_type, performed_by) values (@p0, getdate(), @p1, '2002', @p2)",
                Convert.ToInt32(str_eventid, 16), id, obj_loggedinuser.user_kid);
        }

        /// <summary>Marks the file obsolete (archive status int_archivestatus) from version str_versionid on.</summary>
        public int ObsoleteFile(string str_fileid, string str_versionid, int int_archivestatus, string str_substatus)
        {
            int int_return = obj_db.Execute("update " + obj_db.datadb + "kb_file set archive_status=@p0 where fileid=@p1", int_archivestatus, str_fileid);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("update " + obj_db.datadb + "kb_version set archive_status=@p0, archive_substatus=@p1 where versionid=@p2", int_archivestatus, str_substatus, str_versionid);
            }
            return int_return;
        }

        private void reload()
        {
            string str_fileid = id;
            load(str_fileid);
        }

        private Fendetec.Security.user loaduser(string str_userkid)
        {
            Fendetec.Security.user obj_user = new Fendetec.Security.user();
            obj_user.db = obj_db;
            obj_user.loaduser(str_userkid);
            return obj_user;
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

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
            obj_currentversion = null;
        }
        #endregion methods
    }
}
