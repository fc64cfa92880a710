using System;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>
    /// The file of one system folder of a version (kb_sysfolder): content kept beside the version's own, such as a
    /// rendition's output or the PDF edited in the viewer ("_pdf"), as a file under the box's storage path.
    /// </summary>
    public class sysfile : IDisposable
    {
        #region variables
        private IFileContent obj_content;
        private string str_filename;
        #endregion variables

        /// <summary>The file str_filename whose content is obj_content (null when the folder holds none).</summary>
        public sysfile(string str_filename, IFileContent obj_content)
        {
            this.str_filename = str_filename;
            this.obj_content = obj_content;
        }

        #region properties
        public bool ifexists { get { return obj_content != null; } }
        public string filename { get { return str_filename; } }
        public string contenttype { get { return obj_content == null ? null : obj_content.contenttype; } }
        public byte[] content { get { return obj_content == null ? null : obj_content.content; } }
        public IFileContent.contentviewersetting viewersetting { get { return obj_content == null ? null : obj_content.viewersetting; } }
        #endregion properties

        public void Dispose()
        {
            if (obj_content != null)
            {
                obj_content.Dispose();
            }
            obj_content = null;
        }
    }
}
