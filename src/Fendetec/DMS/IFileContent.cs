using System;
using System.IO;

namespace Fendetec.DMS
{
    /// <summary>
    /// The content of a stored version: its bytes, read from its file on disk, with their length and MIME type.
    /// </summary>
    public class IFileContent : IDisposable
    {
        #region nested types
        /// <summary>How a viewer is to take the content.</summary>
        public class contentviewersetting
        {
            public string mimetype { get; set; }
        }
        #endregion

        #region variables
        private string str_path;
        private byte[] obj_content;
        #endregion variables

        /// <summary>The content kept in the file str_path, of length long_length and MIME type str_contenttype.</summary>
        public IFileContent(string str_path, long long_length, string str_contenttype)
        {
            this.str_path = str_path;
            contentlength = long_length;
            contenttype = str_contenttype;
            viewersetting = new contentviewersetting { mimetype = str_contenttype };
        }

        #region properties
        public long contentlength { get; private set; }
        public string contenttype { get; private set; }
        public contentviewersetting viewersetting { get; private set; }

        /// <summary>The bytes as stored (null when the file is missing).</summary>
        public byte[] content
        {
            get
            {
                if (obj_content == null && str_path != null && File.Exists(str_path))
                {
                    obj_content = File.ReadAllBytes(str_path);
                }
                return obj_content;
            }
        }
        #endregion properties

        public void Dispose()
        {
            obj_content = null;
        }
    }
}
