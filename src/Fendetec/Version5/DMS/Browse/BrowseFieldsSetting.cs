/*
 * Plain data holder for a browse's field settings, carrying identifiers, names and lists of
 * metadata fields, property strings and viewer buttons, with no logic of its own.
 */
using System.Collections.Generic;

namespace Fendetec.Version5.DMS.Browse
{
    public class BrowseFieldsSetting
    {
        public string formVersionId { get; set; }
        public string applicationId { get; set; }
        public string browseId { get; set; }
        public string browseName { get; set; }
        public string actionToPerform { get; set; }
        /// <summary>
        /// Held as a string here, unlike the bool isDefault on BrowseDetails.
        /// </summary>
        public string isDefault { get; set; }

        public int browseActiveStatus { get; set; }


        public List<Assets.MetadataFields> fieldList { get; set; }
        public List<string> propertyList { get; set; }
        public List<Assets.ViewerButtons> repositoryList { get; set; }
        public List<Assets.ViewerButtons> boxList { get; set; }
        public string collectionID { get; set; }
    }

    
}
