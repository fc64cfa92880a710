/*
 * Plain data classes for moving workflow items, with no behaviour of their own. WfMove carries the
 * identifiers, activity names, tenant and action type, plus lists of application details and
 * wfActivity entries. Each wfActivity groups Activity id/name pairs under one definition and
 * application.
 */
using Fendetec.Version5.Collection;
using System;
using System.Collections.Generic;
using System.Web;

namespace Fendetec.Version5.workflowmove
{
    public class WfMove
    {
        public string moveId { get; set; }
        public string applicationId { get; set; }
        public string definitionId { get; set; }
        public string definitionName { get; set; }
        public List<String> activityList { get; set; }
        public string activityName { get; set; }
        public string tenantId { get; set; }
        public List<ApplicationDetail> applicationList { get; set; }
        public List<wfActivity> definitionList { get; set; }
        /// <summary>
        /// Unlike the other members, this is a public field rather than a property, and it starts
        /// as false.
        /// </summary>
        public bool activeStatus = false;
        public string actionType { get; set; }
    }
    public class wfActivity
    {
        public string definitionId { get; set; }
        public string definitionName { get; set; }
        public string applicationId { get; set; }
        public List<Activity> activitylist { get; set; }
    }
    public class Activity
    {
        public string activityId { get; set; }
        public string activityName { get; set; }

    }
}
