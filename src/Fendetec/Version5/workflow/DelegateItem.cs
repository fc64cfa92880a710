/*
 * Plain data holders with no behavior beyond properties: DelegateItem carries one record's string
 * fields alongside lists of DelegateData entries and ApplicationDetail entries.
 */
using System.Collections.Generic;
using System.Web;
using Fendetec.Version5.Collection;

namespace Fendetec.Version5.workflow
{
    public class DelegateItem
    {
        public List<DelegateData> allUsers { get; set; }
        public string delegateID { get; set; }
        public string delegateFromUser { get; set; }
        public string delegateToUser { get; set; }
        /// <summary>
        /// Both dates are plain strings, so no format, ordering or range check happens here.
        /// </summary>
        public string delegateFromDate { get; set; }
        public string delegateToDate { get; set; }
        public string selectedDefinition { get; set; }
        public string delegateType { get; set; }
        public List<DelegateData> allDefinitions { get; set; }
        public List<DelegateData> delegateTypes { get; set; }
        public string activeStatus { get; set; }
        public List<ApplicationDetail> applicationList { get; set; }


        /// <summary>
        /// Starts allUsers, allDefinitions and applicationList empty so callers can add to them
        /// without null checks; delegateTypes is not created here and stays null until assigned.
        /// </summary>
        public DelegateItem()
        {
            allUsers = new List<DelegateData>();
            allDefinitions = new List<DelegateData>();
            applicationList = new List<ApplicationDetail>();
        }

    }

    public class DelegateData
    {
        public string elementID { get; set; }
        public string elementName { get; set; }
        public string applicationId { get; set; }
        public string userMailId { get; set; }

    }
}
