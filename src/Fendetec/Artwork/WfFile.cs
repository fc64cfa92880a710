using System.Collections.Generic;

namespace Fendetec.Artwork
{
    /// <summary>
    /// A DMS file as the API answers it: the file, its current version, who added it and its versions.
    /// </summary>
    public class WfFile
    {
        #region nested types
        /// <summary>A user shown beside a file or a version.</summary>
        public class User
        {
            public string id { get; set; }
            public string name { get; set; }
        }

        /// <summary>One version of the file.</summary>
        public class FileVersion
        {
            public string VersionID { get; set; }
            public string VersionNumber { get; set; }
            public string Name { get; set; }
            public User CreatedBy { get; set; }
            public string CreatedOn;
            public int pageCount { get; set; }
            public int versionArchiveStatus { get; set; }

            public FileVersion()
            {
                CreatedBy = new User();
            }
        }

        /// <summary>The file's name, dates and highest version.</summary>
        public class FileProperty
        {
            public string fileName { get; set; }
            public string addedOn { get; set; }
            public string updatedOn { get; set; }
            public string highestVersionId { get; set; }
            public string highestVersionNo { get; set; }
        }
        #endregion

        #region properties
        public string ID { get; set; }
        public string Name { get; set; }
        public string CurrentVersionID { get; set; }
        public string CurrentVersionNo { get; set; }
        public string AddedOn;
        public User AddedBy { get; set; }
        public List<User> ModifiedBy { get; set; }
        public List<FileVersion> Versions { get; set; }
        public FileProperty fileProperty { get; set; }
        public bool newlyAddedFile { get; set; }
        /// <summary>1 when the file is a reference file of a workflow form, 0 otherwise.</summary>
        public int refFile { get; set; }
        #endregion

        public WfFile()
        {
            AddedBy = new User();
            ModifiedBy = new List<User>();
            Versions = new List<FileVersion>();
        }
    }
}
