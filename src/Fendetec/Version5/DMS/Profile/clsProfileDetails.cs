/*
 * Plain data holders for profile settings: two wrapper classes carry lists of asset processor and
 * resolution id/name pairs, and profiledetail carries one profile's fields, with its toggles held
 * as strings and opacity as an int.
 */
using System.Collections.Generic;

namespace Fendetec.Version5.DMS.Profile
{
    public class assetprocessorDetails
    {
        public List<assetprocessorDetail> assetprocessorlist { get; set; }
        /// <summary>
        /// Starts the list empty so callers can add to it or enumerate it at once, though a later
        /// set may still assign null.
        /// </summary>
        public assetprocessorDetails()
        {
            assetprocessorlist = new List<assetprocessorDetail>();
        }
    }
    public class assetprocessorDetail
    {
        public string assetprocessor_id { get; set; }
        public string assetprocessor_name { get; set; }
    }
    public class profiledetail
    {
        public string profileid { get; set; }
        public string profilename { get; set; }
        public string assetprocessorid { get; set; }
        public string resolution { get; set; }
        public string content { get; set; }
        /// <summary>
        /// Opacity is the only numeric field, and no range is checked here.
        /// </summary>
        public int opacity { get; set; }
        public string watermarkToggle { get; set; }
        public string SlideToggle { get; set; }
        public string horizontal { get; set; }
        public string vertical { get; set; }
        public string EnableToggle { get; set; }
    }
    public class ResolutionDetails
    {
        public List<ResolutionDetail> resolutionList { get; set; }
        /// <summary>
        /// The list begins empty rather than null, as in the asset processor wrapper.
        /// </summary>
        public ResolutionDetails()
        {
            resolutionList = new List<ResolutionDetail>();
        }
    }
    public class ResolutionDetail
    {
        public string resolution_id { get; set; }
        public string resolution_name { get; set; }
    }
}
