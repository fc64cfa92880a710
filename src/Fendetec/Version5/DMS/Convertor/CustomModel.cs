/*
 * Plain data holders with no behavior. Each wrapper class owns one list, which its constructor
 * creates empty so callers can add or enumerate at once without a null check. The matching item
 * classes carry only string id and name fields. convertordetail is a flat record whose string
 * fields hold ids of the kinds these item classes describe, but nothing here checks that those ids
 * exist in any list.
 */
using System.Collections.Generic;

namespace Fendetec.Version5.DMS.Convertor
{
    public class documenttypelistDetails
    {
        /// <summary>
        /// Starts as an empty list, not null, though the public setter can still replace it with
        /// null.
        /// </summary>
        public List<documenttypeDetail> doctypelist { get; set; }
        public documenttypelistDetails()
        {
            doctypelist = new List<documenttypeDetail>();
        }
    }
    /// <summary>
    /// Unlike the other item classes, this one carries a third string, doc_type, beside its id and
    /// name.
    /// </summary>
    public class documenttypeDetail
    {
        public string doc_id { get; set; }
        public string doc_name { get; set; }
        public string doc_type { get; set; }

    }
    public class assettypelistDetails
    {
        public List<assettypeDetail> assettypelist { get; set; }
        public assettypelistDetails()
        {
            assettypelist = new List<assettypeDetail>();
        }
    }
    public class assettypeDetail
    {
        public string assettype_id { get; set; }
        public string assettype_name { get; set; }
    }
    public class convertortypelistDetails
    {
        public List<convertortypeDetail> convertortypelist { get; set; }
        public convertortypelistDetails()
        {
            convertortypelist = new List<convertortypeDetail>();
        }
    }
    public class convertortypeDetail
    {
        public string type_id { get; set; }
        public string type_name { get; set; }
    }
    public class assetprocessorlistDetails
    {
        /// <summary>
        /// Elements are assetprocessorlistDetail objects, which hold processor_id and
        /// processor_name.
        /// </summary>
        public List<assetprocessorlistDetail> assetprocessorlist { get; set; }
        public assetprocessorlistDetails()
        {
            assetprocessorlist = new List<assetprocessorlistDetail>();
        }
    }
    public class assetprocessorlistDetail
    {
        public string processor_id { get; set; }
        public string processor_name { get; set; }
    }
    public class profilelistDetails
    {
        public List<profilelistDetail> profilelist { get; set; }
        public profilelistDetails()
        {
            profilelist = new List<profilelistDetail>();
        }
    }
    public class profilelistDetail
    {
        public string profile_id { get; set; }
        public string profile_name { get; set; }
    }
    public class eventlistDetails
    {
        public List<eventlistDetail> eventlist { get; set; }
        public eventlistDetails()
        {
            eventlist = new List<eventlistDetail>();
        }
    }
    public class eventlistDetail
    {
        public string event_id { get; set; }
        public string event_name { get; set; }
    }
    public class repositorylistDetails
    {
        /// <summary>
        /// The property is named replist, and its items expose reposiotory_id and reposiotory_name;
        /// code that reads them by name must use exactly these spellings.
        /// </summary>
        public List<repositorylistDetail> replist { get; set; }
        public repositorylistDetails()
        {
            replist = new List<repositorylistDetail>();
        }
    }
    public class repositorylistDetail
    {
        public string reposiotory_id { get; set; }
        public string reposiotory_name { get; set; }
    }
    public class boxlistDetails
    {
        public List<boxlistDetail> boxlist { get; set; }
        public boxlistDetails()
        {
            boxlist = new List<boxlistDetail>();
        }
    }
    public class boxlistDetail
    {
        public string box_id { get; set; }
        public string box_name { get; set; }
    }
    /// <summary>
    /// Every field is a string, so ids are kept as text and none is required; any field left unset
    /// stays null.
    /// </summary>
    public class convertordetail
    {
        public string convertorid { get; set; }
        public string convertorname { get; set; }
        public string documentid { get; set; }
        public string processorid { get; set; }
        public string profileid { get; set; }
        public string assettypeid { get; set; }
        public string eventid { get; set; }
        public string convertortype { get; set; }
        public string repositoryid { get; set; }
        public string boxid { get; set; }
    }
}
