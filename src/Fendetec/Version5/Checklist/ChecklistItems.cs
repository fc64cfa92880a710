/*
 * Defines the data shapes that the checklist methods read and fill. An item carries a list of
 * collection-id sets, and a group carries its related definition ids and item ids. A pair of
 * option lists shows both together. The constructors create ChecklistItem.security and
 * ChecklistGroup.checklistItems as empty lists, but ChecklistGroup.relatedTo starts null and must
 * be set before a save or edit.
 */
using System;
using System.Collections.Generic;

namespace Fendetec.Version5.Checklist
{
    public class ChecklistItem
    {
        public string checklistId { get; set; }
        public string checklistName { get; set; }
        public string checklistDisplayName { get; set; }
        public string checklistDescription { get; set; }
        /// <summary>
        /// Compared as text; only ON in any letter case means enabled.
        /// </summary>
        public string checklistStatus { get; set; }
        public string tenantId { get; set; }
        public string addedBy { get; set; }
        public DateTime addedDate { get; set; }
        public List<ChecklistSecurity> security { get; set; }

        public ChecklistItem()
        {
            security = new List<ChecklistSecurity>();
        }
    }

    public class ChecklistSecurity
    {
        public List<string> collectionIds { get; set; }

        public ChecklistSecurity()
        {
            collectionIds = new List<string>();
        }
    }

    public class ChecklistGroup
    {
        public string groupId { get; set; }
        public string groupName { get; set; }
        public List<string> relatedTo { get; set; }
        public string groupStatus { get; set; }
        public List<string> checklistItems { get; set; }

        public ChecklistGroup()
        {
            checklistItems = new List<string>();
        }
    }
    public class ChecklistItemsandRelatedItems
    {
        public List<Session.option> checklistItems { get; set; }
        public List<Session.option> relatedItems { get; set; }

        public ChecklistItemsandRelatedItems()
        {
            checklistItems = new List<Session.option>();
            relatedItems = new List<Session.option>();
        }
    }
}
