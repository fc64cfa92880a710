/*
 * Plain data shapes for comments on an object. WfComments groups comments for one object and
 * tenant, CommentsAttributes and AllComment each describe one comment, Display is a name-value
 * pair attached to a comment, and Users pairs an id with a name. None of the types hold logic, and
 * only AllComment sets a default.
 */
using System.Collections.Generic;

namespace Fendetec.Version5.Comments
{
    public class WfComments
    {
        public string pObjectId { get; set; }
        public string objectId { get; set; }
        public string objectType { get; set; }
        public bool isParentObject { get; set; }
        /// <summary>
        /// Unlike the members around it, this is a public field rather than a property, and it
        /// stays null until assigned.
        /// </summary>
        public List<CommentsAttributes> commentList;
        public string tenant_id { get; set; }
    }


    public class CommentsAttributes
    {
        public string discussionId { get; set; }
        public string discussionTitle { get; set; }
        public string objectId { get; set; }
        public string commentId { get; set; }
        public string addedBy { get; set; }
        public string userName { get; set; }
        public string comments { get; set; }
        /// <summary>
        /// Dates are kept as plain strings, and no format is enforced here.
        /// </summary>
        public string addeddate { get; set; }
        public string replyTo { get; set; }
        public int visibility { get; set; }
        /// <summary>
        /// Starts null, unlike the same list in AllComment.
        /// </summary>
        public List<Display> displayFields { get; set; }
    }

    public class AllComment
    {
        public string commentId { get; set; }
        public string parentObjectId { get; set; }
        public string parentObjectType { get; set; }
        public string addedBy { get; set; }
        public string userName { get; set; }
        public string comments { get; set; }
        public string addeddate { get; set; }
        public List<Display> displayFields { get; set; }
        /// <summary>
        /// Every new instance gets an empty list, so callers can add display fields without a null
        /// check.
        /// </summary>
        public AllComment()
        {
            displayFields = new List<Display>();
        }
    }

    public class Display
    {
        public string fieldName { get; set; }
        public string fieldValue { get; set; }
    }

    public class Users
    {
        public string id { get; set; }
        public string name { get; set; }
    }


}
