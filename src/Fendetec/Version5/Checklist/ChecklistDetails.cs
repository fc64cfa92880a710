/*
 * Plain data classes that nest into two checklist payloads: ChecklistJson carries per-user
 * checklist lists, an action block and popup comments, while ChecklistData carries workflow
 * identifiers, checklist items and an action block. An action block pairs one discussion with a
 * list of buttons, and each checklist item holds a single hold comment plus a history of comments.
 * Most constructors create every nested object and list and set strings to empty, so new instances
 * can be read or appended to without null checks. The exceptions are noted on the members below.
 */
using System.Collections.Generic;

namespace Fendetec.Version5.Checklist
{
    public class ChecklistJson
    {
        public List<ChecklistUserList> selectuserlist { get; set; }
        public ChecklistAction checklistaction { get; set; }
        public List<ChecklistDetails> popupcommentlist { get; set; }
        /// <summary>
        /// Creates all three members, so a new instance has two empty lists and an action whose
        /// discussion has empty text and whose button list is empty.
        /// </summary>
        public ChecklistJson()
        {
            selectuserlist = new List<ChecklistUserList>();
            checklistaction = new ChecklistAction();
            popupcommentlist = new List<ChecklistDetails>();
        }
    }
    public class ChecklistData
    {
        public WFChecklsitDetails wfChecklistDetails { get; set; }
        public List<ChecklistDetails> checklists { get; set; }
        public ChecklistAction checklistaction { get; set; }
        /// <summary>
        /// Only the workflow details and the checklist list are created here; checklistaction stays
        /// null until a caller assigns it.
        /// </summary>
        public ChecklistData()
        {
            wfChecklistDetails = new WFChecklsitDetails();
            checklists = new List<ChecklistDetails>();
        }
    }
    /// <summary>
    /// Has no constructor, so every identifier starts as null rather than empty, unlike the other
    /// classes in this namespace.
    /// </summary>
    public class WFChecklsitDetails
    {
        public string definitionid { get; set; }
        public string userid { get; set; }
        public string packageid { get; set; }
        public string workitemid { get; set; }
        public string fileversionid { get; set; }
        public string transitionid { get; set; }
    }
    public class ChecklistAction
    {
        public Discussion discussion { get; set; }
        public List<ButtonsDetails> buttons { get; set; }
        public ChecklistAction()
        {
            discussion = new Discussion();
            buttons = new List<ButtonsDetails>();
        }
    }
    public class Discussion
    {
        public string discussionid { get; set; }
        public string text { get; set; }

        public Discussion()
        {
            discussionid = string.Empty;
            text = string.Empty;
        }
    }

    public class ChecklistDetails
    {
        public string id { get; set; }
        public string displayname { get; set; }
        public string name { get; set; }
        /// <summary>
        /// A single comment kept apart from commentlist; both start as empty objects, so an unset
        /// hold comment has empty strings rather than being null.
        /// </summary>
        public ChecklistComment holdcomment { get; set; }
        public List<ChecklistComment> commentlist { get; set; }

        public ChecklistDetails()
        {
            holdcomment = new ChecklistComment();
            commentlist = new List<ChecklistComment>();
            id = string.Empty;
            displayname = string.Empty;
            name = string.Empty;
        }
    }

    public class ChecklistComment
    {
        public string comment { get; set; }
        public string decision { get; set; }
        public string addedby { get; set; }
        public string username { get; set; }
        public string activityname { get; set; }
        /// <summary>
        /// Dates and version numbers are held as plain strings, so no parsing or format check
        /// happens on assignment.
        /// </summary>
        public string addeddate { get; set; }
        public string versionno { get; set; }

        public ChecklistComment()
        {
            comment = string.Empty;
            decision = string.Empty;
            addedby = string.Empty;
            username = string.Empty;
            activityname = string.Empty;
            addeddate = string.Empty;
            versionno = string.Empty;
        }
    }
    public class ChecklistUserList
    {
        public string name { get; set; }
        public string displayname { get; set; }
        public userDetails data { get; set; }
        /// <summary>
        /// Ties one user, through data, to that user's own checklist items, and each of those items
        /// carries its own comments.
        /// </summary>
        public List<ChecklistDetails> checklistdata { get; set; }
        public ChecklistUserList()
        {
            data = new userDetails();
            checklistdata = new List<ChecklistDetails>();
            name = string.Empty;
            displayname = string.Empty;
        }
    }
    public class userDetails
    {
        public string userid { get; set; }
        public string username { get; set; }
        public string activityname { get; set; }
        public string workitemid { get; set; }

        public userDetails()
        {
            userid = string.Empty;
            username = string.Empty;
            activityname = string.Empty;
            workitemid = string.Empty;
        }
    }
    public class ButtonsDetails
    {
        public string id { get; set; }
        public string name { get; set; }
        public string displayname { get; set; }
        
        /// <summary>
        /// Defaults every field to empty, so a new button has blank id, name and label text.
        /// </summary>
        public  ButtonsDetails()
        {
            id = string.Empty;
            name = string.Empty;
            displayname = string.Empty;
        }
    }
}
