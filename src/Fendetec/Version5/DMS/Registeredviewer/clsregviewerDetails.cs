/*
 * Plain data holders for registered viewers: extensionDetails wraps a list of extension entries,
 * RegviewerExtensions pairs a viewer's id, name and toggle with its chosen extensions, and
 * viewerdetails holds fields about one viewer.
 */
using System.Collections.Generic;

namespace Fendetec.Version5.DMS.Registeredviewer
{
    public class extensionDetails
    {
        public List<extensionDetail> extensionlist { get; set; }
        /// <summary>
        /// The list begins empty, not null.
        /// </summary>
        public extensionDetails()
        {
            extensionlist = new List<extensionDetail>();
        }
    }
    public class extensionDetail
    {
        public string extension_id { get; set; }
        public string extension_name { get; set; }
        public string extension_type { get; set; }
    }

    /// <summary>
    /// Class for Save RegisterdViewer Extensions
    /// </summary>
    public class RegviewerExtensions
    {
        public string viewerid { get; set; }
        public string viewername { get; set; }
        public string EnableToggle { get; set; }
        /// <summary>
        /// No constructor sets this list, so it stays null until assigned.
        /// </summary>
        public List<extensionDetail> selectExtension { get; set; }
    }
    public class viewerdetails
    {
        /// <summary>
        /// These are public fields, not properties, so the bools start false and the strings null
        /// until set.
        /// </summary>
        public bool isnativecontent;
        public string sysfoldername;
        public string viewerurl;
        public bool fileNotGenerated;
        public string systemfilename;
    }

}
