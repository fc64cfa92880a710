using System.Collections.Generic;

namespace Fendetec.Version5.Tree
{
    /// <summary>
    /// One module tree as the navigation answers it: the objects filed at the root and the folders
    /// (labels) below it.
    /// </summary>
    public class TreeResponseJson
    {
        public List<objectDetails> objectlist { get; set; }
        public List<folderDetails> folderlist { get; set; }

        public TreeResponseJson()
        {
            objectlist = new List<objectDetails>();
            folderlist = new List<folderDetails>();
        }
    }

    /// <summary>
    /// A label of a tree shown as a folder, with its objects and its subfolders.
    /// </summary>
    public class folderDetails
    {
        public string oid { get; set; }
        public string text { get; set; }
        public string type { get; set; }
        public string otype { get; set; }
        public List<objectDetails> subobject { get; set; }
        public List<folderDetails> subfolder { get; set; }

        public folderDetails()
        {
            subobject = new List<objectDetails>();
            subfolder = new List<folderDetails>();
        }
    }

    /// <summary>
    /// A view, report, form or workflow filed in a tree.
    /// </summary>
    public class objectDetails
    {
        public string oid { get; set; }
        public string otype { get; set; }
        public string text { get; set; }
        public string displayName { get; set; }
        public string type { get; set; }
        public string url { get; set; }
    }
}
