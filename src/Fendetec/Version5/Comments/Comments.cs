/*
 * Reads and writes comments kept in a comments table and linked to objects through
 * commentattributes rows. It uses the karomidb connection and user that callers assign through the
 * db and loggeduser properties, which must be set before any query method is called. Queries are
 * built as strings, with most string values placed inside quotes after SqlText doubles their
 * single quotes. GetCommentsByParentObject and GetCommentsByUser join comments to
 * commentattributes and portal_user, map each row into CommentsAttributes or AllComment objects
 * and rewrite the added date in ISO form through UserJson. AddComments inserts or updates a batch
 * inside one transaction, and IscommentExist looks for a visible comment by the current user on a
 * package.
 */
using System;
using System.Data;
using Fendetec.Util;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

using Fendetec.Workflow;
using Fendetec.Security;
using Fendetec.Artwork;
namespace Fendetec.Version5.Comments
{
    public class Comments : IDisposable
    {

        /// <summary>
        /// Connection wrapper supplying the table prefix (datadb), the lock hints (nolock,
        /// rowlock), tenantid, GetDataSet, Execute and the transaction calls; each query method
        /// dereferences it, so it must be assigned through db first.
        /// </summary>
        private karomidb obj_db;
        /// <summary>
        /// Current user; its user_kid is written as added_by on inserted comments and filters
        /// IscommentExist, and the object is handed to UserJson for date conversion.
        /// </summary>
        private user obj_user;
       
        #region | Comments Properties |

        public karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }

        public user loggeduser
        {
            get { return obj_user; }
            set { obj_user = value; }
        }
        #endregion

        #region "Constructor"

        public Comments()
        {

        }
        #endregion

        #region | Get Comments|

        /// <summary>
        /// <Method Name="GetCommentsByChildObject">
        ///     <Summary>
        ///     It will return child object Comments of particular package based on ObjectId
        ///     </Summary> 
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="objectId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>

        public int GetCommentsByChildObject(string objectType, string objectId, string userId)
        {
            // -1 is returned if the query throws; otherwise the caller gets GetDataSet's code,
            // where 0 means the read succeeded.
            int intretval = -1;
            string sql = string.Empty;
            string discussionId = string.Empty;
            string query = string.Empty;
            DataSet commentSet = null;

            try
            {
                //Getting all of the comments from their respective tables

                query = "select objectId,objectType,comments,createddate,addedby,displayinfo from " + obj_db.datadb + "comments " + obj_db.nolock;
                intretval = obj_db.GetDataSet(query, out commentSet);

                if (intretval == 0 && commentSet != null)
                {
                    for (int list = 0; list < commentSet.Tables[0].Rows.Count; list++)
                    { }
                }
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, ex.StackTrace);
            }
            finally
            {
                // Disposing in finally releases the dataset on both the success path and the
                // exception path.
                if (commentSet != null) { commentSet.Dispose(); commentSet = null; }
            }
            return intretval;

        }

        /// <summary>
        /// <Method Name="GetCommentsByParentObject">
        ///     <Summary>
        ///     It will return all Comments of particular package based on package Id or ObjectId
        ///     </Summary> 
        /// </summary>
        /// <param name="comments"></param>
        /// <param name="commentList"></param>
        /// <returns></returns>
        /// 
        public int GetCommentsByParentObject(WfComments comments, out WfComments commentList)
        {
            // Stays -1 when id validation throws, because the catch returns it before any query
            // has run.
            int processReturn = -1;
            string query = string.Empty;
            string objectId = string.Empty;
            string discussionId = string.Empty;
            string commentVal = string.Empty;
            string objectType = string.Empty;
            bool isParentObject = false;
            string searchColumn = string.Empty;
            string searchColumnValue = string.Empty;
            // Used only for the IsValidData check on the id being searched, and disposed in the
            // finally block.
            Fendetec.Version5.Collection.Collection generalCollection = new Fendetec.Version5.Collection.Collection();
            WfComments commentsObj = new WfComments();
            commentsObj.commentList = new List<CommentsAttributes>();
            // Shares this instance's connection and user so that ConvertDateFormat can rewrite
            // each added_date.
            Fendetec.Version5.User.UserJson userJson = new Fendetec.Version5.User.UserJson();
            userJson.db = db;
            userJson.loggedinuser = obj_user;
            // The out value is set to an empty WfComments first, so the caller receives a non-null
            // object even when validation or the query fails.
            commentList = new WfComments();
            DataSet ds = null;
            try
            {
                objectType = comments.objectType;
                isParentObject = comments.isParentObject;

                // isParentObject picks the commentattributes column to match:
                // relatedparentobjectid against pObjectId, or relatedobjectid against objectId. An
                // invalid id is raised as an exception, which the catch logs before returning -1.
                if (isParentObject == true)
                {
                    if (generalCollection.IsValidData(comments.pObjectId) == false) { throw new Exception("object id invalid"); }
                    searchColumn = "relatedparentobjectid";
                    searchColumnValue = comments.pObjectId;
                }
                else
                {
                    if (generalCollection.IsValidData(comments.objectId) == false) { throw new Exception("object id invalid"); }
                    searchColumn = "relatedobjectid";
                    searchColumnValue = comments.objectId;
                }
                // Each comment is joined to its attribute row on commentid = objectid and to
                // portal_user for the author's last name; searchColumn is one of the two literals
                // chosen above, while the searched value passes through SqlText.
                query = "select comments.discussionid,comments.commentid,comments.visibility,comments.discussiontitle,comments.comments,commentattributes.relatedobjectid, commentattributes.relatedparentobjectid,comments.added_by,portal_user.user_lastname,comments.added_date from " + obj_db.datadb + "comments " + obj_db.nolock + " inner join " + obj_db.datadb + "commentattributes " + obj_db.nolock + " on Comments.commentid=commentattributes.objectid inner join " + obj_db.datadb + "portal_user " + obj_db.nolock + " on comments.added_by=portal_user.user_kid " + "where commentattributes." + searchColumn + "='" + SqlText(searchColumnValue) + "'";
                processReturn = obj_db.GetDataSet(query, out ds);

                // Rows are mapped only when GetDataSet returned 0; any other code is returned with
                // the empty commentList set earlier.
                if (processReturn == 0 && ds != null)
                {
                    // Header fields echo the request, except tenant_id, which comes from the
                    // connection.
                    commentsObj.objectId = comments.objectId;
                    commentsObj.objectType = objectType;
                    commentsObj.isParentObject = isParentObject;
                    commentsObj.tenant_id = db.tenantid;
                    commentsObj.pObjectId = comments.pObjectId;

                    for (int commentRows= 0; commentRows < ds.Tables[0].Rows.Count; commentRows++)
                    {
                        CommentsAttributes commentsAttributes = new CommentsAttributes();
                        string dateSelected = string.Empty;

                        commentsAttributes.addedBy = Convert.ToString(ds.Tables[0].Rows[commentRows]["added_by"]);
                        commentsAttributes.addeddate = ds.Tables[0].Rows[commentRows]["added_date"].ToString();
                        commentsAttributes.comments = Convert.ToString(ds.Tables[0].Rows[commentRows]["comments"]);
                        commentsAttributes.discussionId = Convert.ToString(ds.Tables[0].Rows[commentRows]["discussionid"]);
                        commentsAttributes.commentId = Convert.ToString(ds.Tables[0].Rows[commentRows]["commentid"]);
                        commentsAttributes.discussionTitle = Convert.ToString(ds.Tables[0].Rows[commentRows]["discussiontitle"]);
                        commentsAttributes.userName = Convert.ToString(ds.Tables[0].Rows[commentRows]["user_lastname"]);
                        // Convert.ToInt16 throws on a null or non-numeric visibility, which sends
                        // the whole read into the catch.
                        commentsAttributes.visibility = Convert.ToInt16(ds.Tables[0].Rows[commentRows]["visibility"]);
                        // Each comment carries its own relatedobjectid, so when the search is by
                        // parent the child objects stay distinguishable.
                        commentsAttributes.objectId = Convert.ToString(ds.Tables[0].Rows[commentRows]["relatedobjectid"]);
                        // The raw ToString text of added_date is reformatted to ISO form and
                        // written back over the original value.
                        userJson.ConvertDateFormat(commentsAttributes.addeddate, Fendetec.Version5.User.InputDateFormat.isodateformat, out dateSelected);
                        commentsAttributes.addeddate = dateSelected;
                        commentsObj.commentList.Add(commentsAttributes);
                    }
                    if (commentsObj != null)
                    {
                        commentList = commentsObj;
                        return processReturn;
                    }
                }
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, ex.StackTrace);
                return processReturn;
            }
            finally
            {
                // commentList already holds its own reference to the filled object, so nulling
                // commentsObj here does not clear what the caller receives.
                if (ds != null) { ds.Dispose(); ds = null; commentsObj = null; if (generalCollection != null) { generalCollection.Dispose(); generalCollection = null; } if (userJson != null) { userJson.Dispose(); } userJson = null; }
            }
            return processReturn;
        }
        #endregion
        #region |Add Comments |
        /// <summary>
        /// Method Name="AddComments">
        ///     Summary>
        ///     It will add Comments of particular package based on package Id or ObjectId
        ///     </Summary> 
        /// summary>
        /// <param name="commentsDetails"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        /// 
        public response<WfComments> AddComments(WfComments commentsDetails, string action)
        {
            // Holds the code of the latest Execute; a nonzero value ends the loop and leads to a
            // rollback.
            int intRetVal = -1;
            string id = string.Empty;
            string query = string.Empty;
            string discussionId = string.Empty;
            string updateQuery = string.Empty;
            string objectId = string.Empty;
            string objectType = string.Empty;
            string commentVal = string.Empty;
            // discussionTitle and replyTo are never filled from the request, so inserted rows get
            // empty title and reply-to values.
            string discussionTitle = string.Empty;
            string sendMail = string.Empty;
            string existing_userkid = string.Empty;
            string rowlock = string.Empty;
            bool saved = false;
            string pObjectId = string.Empty;
            string createdBy = string.Empty;
            string replyTo = string.Empty;
            int visibility = 0;

            response<WfComments> resultResponse = new response<WfComments>();
            List<CommentsAttributes> comments = new List<CommentsAttributes>();

            try
            {
                pObjectId = commentsDetails.pObjectId;
                objectId = commentsDetails.objectId;
                objectType = commentsDetails.objectType;
                comments = commentsDetails.commentList;
                replyTo = string.Empty;
                createdBy = DateTime.Now.ToString("dd-MMM-yyyy");
                // Every row inserted by this call records the current user's user_kid as its
                // author.
                existing_userkid = obj_user.user_kid;
                // With a null or empty commentList no transaction is opened, and the response is
                // returned as it was constructed.
                if (comments != null && comments.Count > 0)
                {
                    // All statements of the batch share one transaction. It is committed after the
                    // loop only if the last item saved, and rolled back on a blank comment, a
                    // failed statement, an unknown action or an exception.
                    obj_db.begintran();
                    foreach (var list in comments)
                    {

                        commentVal = list.comments;
                        id = list.commentId;
                        // A blank comment anywhere in the batch rolls back what earlier items
                        // already wrote and rejects the whole call.
                        if (string.IsNullOrWhiteSpace(commentVal))
                        {

                            resultResponse.data = null;
                            resultResponse.requeststatus = status.error;
                            resultResponse.errormessage = "Comment Field Empty";
                            obj_db.rollbacktran();
                            return resultResponse;
                        }
                        visibility = list.visibility;
                        // Items share a discussion: an item with a discussionId makes it current,
                        // and an item without one takes the current id, with getuniquenumber
                        // creating one when none exists yet. Example: items [none, none] generate
                        // id D on the first and store D for both; items [X, none] store X for
                        // both.
                        if (string.IsNullOrWhiteSpace(list.discussionId))
                        {
                            if (string.IsNullOrWhiteSpace(discussionId))
                            {
                                discussionId = Fendetec.Util.glbfunctions.getuniquenumber(loggeduser.user_kid);
                            }
                            else
                            {
                                list.discussionId = discussionId;
                            }
                        }
                        else
                        {
                            discussionId = list.discussionId;
                        }

                        // For add, a fresh id from getuniquenumber replaces any commentId sent
                        // with the item, and the attribute row is written only if the comment row
                        // returned 0.
                        if (action == "add")
                        {
                            string compState = JsonConvert.SerializeObject(list.displayFields);

                            id = glbfunctions.getuniquenumber(loggeduser.user_kid);

                            // added_date comes from the database's getdate(), while the tenant id
                            // and visibility are written as quoted literals.
                            query = "insert into " + obj_db.datadb + "comments " + obj_db.rowlock + " (discussionid,discussiontitle,commentid,comments,added_by,added_date,replyto,tenantid,visibility) values('" + SqlText(discussionId) + "','" + SqlText(discussionTitle) + "','" + SqlText(id) + "','" + SqlText(commentVal) + "','" + SqlText(existing_userkid) + "',getdate(),'" + SqlText(replyTo) + "','" + obj_db.tenantid + "','" + visibility + "')";
                            intRetVal = obj_db.Execute(query);
                            if (intRetVal == 0)
                            {
                                // The attribute row ties the new comment to objectId and
                                // pObjectId, the two columns GetCommentsByParentObject searches;
                                // objectType fills both type columns.
                                query = "insert into " + obj_db.datadb + "commentattributes " + obj_db.rowlock + " (objectid,objecttype,relatedobjectid,relatedobjecttype,relatedparentobjectid) values('" + SqlText(id) + "','" + SqlText(objectType) + "','" + SqlText(objectId) + "','" + SqlText(objectType) + "','" + SqlText(pObjectId) + "')";
                                intRetVal = obj_db.Execute(query);
                            }

                            // A failure breaks out at once, so saved is false when the loop ends
                            // early and the batch is rolled back.
                            if (intRetVal == 0)
                            {
                                saved = true;
                            }
                            else
                            {
                                saved = false;
                                break;
                            }
                        }
                        // Update comments
                        if (action == "update")
                        {
                            // Update keeps the comment id sent with the item and matches it
                            // together with the resolved discussionId, changing only the text and
                            // visibility.
                            updateQuery = "update Comments set comments='" + SqlText(commentVal) + "',visibility='" + visibility + "' where commentId='" + SqlText(id) + "' and discussionid='" + SqlText(discussionId) + "'";
                            intRetVal = obj_db.Execute(updateQuery);
                            if (intRetVal == 0)
                            {
                                saved = true;
                            }
                            else
                            {
                                saved = false;
                                break;
                            }
                        }
                    }

                    // An action other than add or update never sets saved, so it ends in the
                    // rollback branch below; the success message is the same for adds and updates.
                    if (saved == true)
                    {
                        obj_db.committran();

                        resultResponse.data = null;
                        resultResponse.requeststatus = status.success;
                        resultResponse.errormessage = "Comment Added Successfully";
                        return resultResponse;
                    }
                    else
                    {
                        obj_db.rollbacktran();

                        resultResponse.data = null;
                        resultResponse.requeststatus = status.error;
                        resultResponse.errormessage = "Error in adding comment";
                        return resultResponse;
                    }
                }
                return resultResponse;
            }

            catch (Exception ex)
            {

                errorlogger.logerror(ex, ex.StackTrace);
                // Any exception is logged, the transaction is rolled back and a generic error
                // response is returned.
                obj_db.rollbacktran();
                resultResponse.data = null;
                resultResponse.requeststatus = status.error;
                resultResponse.errormessage = "Error in adding comment";
                return resultResponse;

            }

            finally
            {
                // The return statements have already taken the response reference, so nulling
                // these locals does not change what the caller receives.
                if (commentsDetails != null) { commentsDetails = null; }
                resultResponse = null;
                comments = null;
            }
            return resultResponse;

        }
        #endregion
        #region | All Comment of a user

        /// <summary>
        /// Method Name="GetCommentsByUser">
        ///     <Summary>
        ///     It will return all Comments of particular package based on user id
        ///     </Summary> 
        /// summary>
        /// <param name="userKid"></param>
        /// <param name="commentList"></param>
        /// <returns></returns>

        public int GetCommentsByUser(string userKid, out List<AllComment> commentList)
        {
            // Returns GetDataSet's code; rows are still mapped whenever a dataset with rows comes
            // back.
            int intRetVal = -1;
            commentList = new List<AllComment>();
            DataSet userComments = new DataSet();

            try
            {
                // Selects comments whose attribute row points at a package the user takes part in,
                // following wf_participant (participant_name = userKid) through wf_workitem and
                // wf_instance to wf_package. The aliases match the names read below;
                // parentObjectId and parentObjectType come from relatedobjectid and
                // relatedobjecttype, and rows are ordered by author descending.
                string query = "select Comments.added_by as addedBy," +
                    "portal_user.user_lastname as userName,Comments.added_date as addedDate," +
                    "Comments.commentid as commentId,Comments.discussionid as discussionId," +
                    "Comments.comments as comments,Commentattributes.relatedobjectid as parentObjectId," +
                    "Commentattributes.relatedobjecttype as parentObjectType from " + db.datadb + " Comments " + db.nolock + "inner join " + db.datadb + " portal_user " + db.nolock +
                    " on Comments.added_by = portal_user.user_kid " +
                    "inner join " + db.datadb + " Commentattributes " + db.nolock + " on Comments.commentid = Commentattributes.objectid " +
                    "where Comments.commentid in (select Commentattributes.objectid from " + db.datadb + " Commentattributes " + db.nolock +
                    "where Commentattributes.relatedparentobjectid in " +
                    "(select wf_package.package_id from " + db.datadb + " wf_workitem  " + db.nolock + "inner join wf_participant on " +
                    "wf_participant.participant_name = '" +
                    SqlText(userKid) + "' and wf_workitem.workitem_id = wf_participant.workitem_id inner join wf_instance on wf_workitem.instance_id = wf_instance.instance_id inner join wf_package on wf_instance.package_id = wf_package.package_id)) order by comments.added_by desc";

                intRetVal = db.GetDataSet(query, out userComments);
                // Rows are mapped only when the first table has at least one; otherwise
                // commentList stays empty.
                if (userComments != null && userComments.Tables[0].Rows != null && userComments.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow allRows in userComments.Tables[0].Rows)
                    {
                        AllComment commentListVal = new AllComment();
                        string addedDate = string.Empty;
                        commentListVal.commentId = allRows["commentId"].ToString();
                        commentListVal.addedBy = allRows["addedBy"].ToString();
                        commentListVal.userName = allRows["userName"].ToString();
                        addedDate = allRows["addedDate"].ToString();
                        // A UserJson is created and disposed for each row only to reformat the
                        // date; the out argument overwrites addedDate with the ISO text.
                        Fendetec.Version5.User.UserJson user = new Fendetec.Version5.User.UserJson();
                        user.db = db;
                        user.loggedinuser = loggeduser;
                        user.ConvertDateFormat(addedDate, Fendetec.Version5.User.InputDateFormat.isodateformat, out addedDate);
                        user.Dispose();
                        commentListVal.addeddate = addedDate;
                        commentListVal.comments = allRows["comments"].ToString();
                        commentListVal.parentObjectId = allRows["parentObjectId"].ToString();
                        commentListVal.parentObjectType = allRows["parentObjectType"].ToString();
                        commentList.Add(commentListVal);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the last code is returned, with commentList holding
                // whatever rows were mapped before the failure.
                errorlogger.logerror(ex);
            }
            return intRetVal;
        }
        #endregion
        #region |check comment exist for the same packageid |

        /// <summary>
        /// Method Name="IscommentExist">
        ///     <Summary>
        ///     returns true if the same comment exists for the packageid
        ///     </Summary> 
        /// summary>
        /// <param name="packageId"></param>
        /// <param name="commentId"></param>
        /// <param name="parentObjectId"></param>
        /// <param name="discussionId"></param>
        /// <returns></returns>

        public bool IscommentExist(string packageId, out string commentId, out string parentObjectId, out string discussionId)
        {
            bool isCommentExist = false;
            string query = string.Empty;
            DataSet ds = null;
            commentId = string.Empty;
            parentObjectId = string.Empty;
            discussionId = string.Empty;
            try
            {
                // The join condition carries all the filters: the attribute row's
                // relatedparentobjectid must equal packageId, and the comment must be added by the
                // current user with visibility 1.
                query = "select Commentattributes.relatedparentobjectid,Comments.discussionid, Comments.commentid from Comments inner join Commentattributes on Comments.commentid=Commentattributes.objectid and Commentattributes.relatedparentobjectid='" + SqlText(packageId) + "' and Comments.added_by='" + SqlText(obj_user.user_kid) + "' and Comments.visibility='1'";
                // The return code is ignored; the result depends only on whether rows came back.
                obj_db.GetDataSet(query, out ds);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    isCommentExist = true;

                    // Each matching row overwrites the out values, so with several matches the ids
                    // of the last row are reported; with no match they stay empty strings.
                    for (int commentRows = 0; commentRows < ds.Tables[0].Rows.Count; commentRows++)
                    {
                        commentId = Convert.ToString(ds.Tables[0].Rows[commentRows]["commentid"]);
                        parentObjectId = Convert.ToString(ds.Tables[0].Rows[commentRows]["relatedparentobjectid"]);
                        discussionId = Convert.ToString(ds.Tables[0].Rows[commentRows]["discussionid"]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the result reflects whatever was found before the
                // failure.
                errorlogger.logerror(ex);
            }
            return isCommentExist;
        }
        #endregion

        /// <summary>
        /// Doubles single quotes so that a value can be placed inside a quoted sql literal
        /// </summary>
        private static string SqlText(string value)
        {
            // Null passes through unchanged; for example it's becomes it''s, which the database
            // reads back as it's inside quotes.
            return value == null ? null : value.Replace("'", "''");
        }


        #region "Dispose"


        protected bool IsDisposed = false;

        /// <summary>
        /// Only marks the instance disposed on an explicit call; no connection or user reference is
        /// released.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// This method will dispose all the instances used in this class
        /// </summary>
        /// <method_Date>27-Oct-2014</method_Date> 

        public virtual void Dispose()
        {

            // SuppressFinalize stops the finalizer from running once Dispose has been called.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This method destruct the class and dispose all the instances used in this class
        /// </summary>
        /// <method_Date>27-Oct-2014</method_Date> 

        ~Comments()
        {
            // The finalizer passes false, which leaves IsDisposed unchanged.
            Dispose(false);
        }

         #endregion
    }
}
