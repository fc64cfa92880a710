using System;
using Fendetec.Util;
using Fendetec.DMS.SqlStorage;

namespace Fendetec.DMS
{
    /// <summary>
    /// What a client shows of a file version: the registered viewer of its document type (its extension, or the
    /// document group of that extension, kb_contentmap.doc_groupid) and, for a client frame, whether that is the
    /// native content or the content of a rendition's system folder. Methods return 0 on success and -1 on failure.
    /// </summary>
    public class Clientrendition : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        #endregion properties

        #region methods
        /// <summary>
        /// The URL of the enabled registered viewer (kb_file_viewer) of version str_objectid's document type, "" when
        /// none is registered; a viewer registered for the extension itself comes before one for its document group.
        /// str_objecttype is 2010 (a version).
        /// </summary>
        public int getviewerurl(string str_objectid, string str_objecttype, ref string str_viewerurl)
        {
            str_viewerurl = "";
            return obj_db.GetSingleValue("select top 1 kb_file_viewer.viewer_url from " + obj_db.datadb + "kb_version" + obj_db.nolock + "inner join " + obj_db.datadb + "kb_file" + obj_db.nolock + "on kb_file.fileid=kb_version.fileid" +
                " left join " + obj_db.datadb + "kb_contentmap" + obj_db.nolock + "on lower(kb_contentmap.extension)=lower(kb_file.extension)" +
                " inner join " + obj_db.datadb + "kb_viewer_extensionlist" + obj_db.nolock + "on (kb_viewer_extensionlist.document_type='2014' and lower(kb_viewer_extensionlist.document_id)=lower(kb_file.extension)) or (kb_viewer_extensionlist.document_type='2015' and kb_viewer_extensionlist.document_id=kb_contentmap.doc_groupid)" +
                " inner join " + obj_db.datadb + "kb_file_viewer" + obj_db.nolock + "on kb_file_viewer.viewer_id=kb_viewer_extensionlist.viewer_id and kb_file_viewer.isenabled=1" +
                " where kb_version.versionid=@p0 order by kb_viewer_extensionlist.document_type", 0, ref str_viewerurl, str_objectid);
        }

        /// <summary>
        /// Whether the version's PDF was edited in the viewer: the edited PDF is kept in the version's system folder "_pdf".
        /// </summary>
        public bool ismodifiedpdfcontent(ref sqlfileversion obj_version)
        {
            sysfile obj_sysfile = obj_version.ifexists ? obj_version.gethiddencontentbyfolder("_pdf") : null;
            return obj_sysfile != null && obj_sysfile.ifexists;
        }

        /// <summary>
        /// The content that client frame int_frame (a kb_rendition_config event: 3 view, 22 download, 35 share) shows
        /// of version str_objectid: the native content (bool_isnative true), unless a rendition of the version's
        /// document type whose output the frame shows (outputcontent 2) applies to it (type 35 everywhere, 36 in its
        /// repository, 37 in its box; the narrowest first): then the rendition's system folder, named after it.
        /// </summary>
        public int getcontentfolder(string str_objectid, string str_objecttype, int int_frame, ref bool bool_isnative, ref string str_sysfoldername)
        {
            string str_rendition = "";
            int int_return = obj_db.GetSingleValue("select top 1 kb_rendition.rendition_name from " + obj_db.datadb + "kb_version" + obj_db.nolock + "inner join " + obj_db.datadb + "kb_file" + obj_db.nolock + "on kb_file.fileid=kb_version.fileid" +
                " left join " + obj_db.datadb + "kb_contentmap" + obj_db.nolock + "on lower(kb_contentmap.extension)=lower(kb_file.extension)" +
                " inner join " + obj_db.datadb + "kb_rendition" + obj_db.nolock + "on ((kb_rendition.document_type='2014' and lower(kb_rendition.document_id)=lower(kb_file.extension)) or (kb_rendition.document_type='2015' and kb_rendition.document_id=kb_contentmap.doc_groupid))" +
                " and (kb_rendition.rendition_type=35 or (kb_rendition.rendition_type=36 and kb_rendition.repository_id=kb_file.repository_id) or (kb_rendition.rendition_type=37 and kb_rendition.box_id=kb_file.box_id))" +
                " inner join " + obj_db.datadb + "kb_rendition_config" + obj_db.nolock + "on kb_rendition_config.rendition_id=kb_rendition.rendition_id and kb_rendition_config.event_id=@p1 and kb_rendition_config.outputcontent=2" +
                " where kb_version.versionid=@p0 order by kb_rendition.rendition_type desc", 0, ref str_rendition, str_objectid, int_frame.ToString());
            bool_isnative = str_rendition == null || str_rendition == "";
            str_sysfoldername = bool_isnative ? "" : str_rendition;
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
