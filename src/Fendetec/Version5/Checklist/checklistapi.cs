/*
 * Builds the checklist view for a workflow work item on a file version, and saves a user's
 * checklist input, using the database connection and logged-in user that callers assign through db
 * and loggeduser. GetChecklistJson is the main read path. It resolves the file id from the
 * version, then gathers the current user's checklists, other participants' checklist groups, the
 * transition buttons and the per-checklist comments. It merges these into an "allchecklist" group.
 * Which checklist items a user sees depends on a collection-based security check that passes
 * SelectedfileId to a stored procedure, so GetChecklistJson and SaveChecklist load that id before
 * reaching the check. SaveChecklist replaces uncommitted rows for each checklist, and
 * UpdateCommitStatus later marks a work item's rows as committed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Fendetec.DMS.SqlStorage;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Version5.workflow;

namespace Fendetec.Version5.Checklist
{
    /// <summary>
    /// Holds no database state of its own beyond the connection, user and selected file id, so db
    /// and loggeduser must be assigned before any query method is called; Dispose clears all three.
    /// </summary>
    public class checklistapi
    {
        /// <summary>
        /// Guards Dispose(bool) so the references are cleared and the flag set only once.
        /// </summary>
        private bool IsDisposed;

        #region Variables
        /// <summary>
        /// Backing field for db; most query methods read it directly to get datadb, nolock and
        /// rowlock and to run SQL.
        /// </summary>
        private karomidb obj_db;
        /// <summary>
        /// Backing field for loggeduser; its user_kid identifies the current user in reads, saves
        /// and the participant filter.
        /// </summary>
        private user obj_user;
        /// <summary>
        /// File id of the loaded file version, passed to the checklist security stored procedure;
        /// it stays null until a version load finds the version.
        /// </summary>
        private string fileId { get; set; }
        /// <summary>
        /// fendetec data base connection
        /// </summary>
        public karomidb db
        {
            get
            {
                return this.obj_db;
            }
            set
            {
                this.obj_db = value;
            }
        }
        /// <summary>
        /// loggedin user object
        /// </summary>
        public user loggeduser
        {
            get
            {
                return this.obj_user;
            }
            set
            {
                this.obj_user = value;
            }
        }

        /// <summary>
        /// Exposes the file id found by the last successful version load in GetChecklistJson or
        /// SaveChecklist.
        /// </summary>
        public string SelectedfileId
        {
            get
            {
                return this.fileId;
            }
            set
            {
                this.fileId = value;
            }
        }
        #endregion

        #region Get Checklist JSON
        /// <summary>
        /// Returns 0 when every required step succeeds; otherwise it returns the failing step's
        /// code, or -1 or the last code after an exception. The out object is created first, so
        /// callers always receive an instance, possibly only partly filled. The group order in
        /// selectuserlist is mychecklist (only when a work item is given), then one group per
        /// participant, then allchecklist.
        /// </summary>
        public int GetChecklistJson(WFChecklsitDetails checklistRequestDetails, out ChecklistJson checklistjson)
        {
            int returnValue = -1;
            checklistjson = new ChecklistJson();
            try
            {
                List<ChecklistUserList> checklistuserlist = new List<ChecklistUserList>();
                List<ChecklistDetails> popuplist = new List<ChecklistDetails>();
                List<ButtonsDetails> btnlist = new List<ButtonsDetails>();
                List<ChecklistDetails> myChecklists = new List<ChecklistDetails>();
                ChecklistUserList myChecklistGroup = new ChecklistUserList();

                sqlfileversion obj_sqlfileversion = new sqlfileversion();
                obj_sqlfileversion.db = db;
                obj_sqlfileversion.loggedinuser = loggeduser;
                // A failed or missing version load is not fatal here; it only leaves
                // SelectedfileId unchanged, and the security check later receives whatever value
                // it holds.
                returnValue = obj_sqlfileversion.load(checklistRequestDetails.fileversionid);
                if (returnValue == 0 && obj_sqlfileversion.ifexists)
                {
                    this.SelectedfileId = obj_sqlfileversion.fileid;
                }
                // The loader is disposed right after reading fileid, since only that value is
                // needed from it.
                if (obj_sqlfileversion != null)
                {
                    obj_sqlfileversion.Dispose();
                    obj_sqlfileversion = null;
                }
                // Without a work item, no "mychecklist" group is built and myChecklists stays
                // empty, so the later merges start from the popup comments alone.
                if (checklistRequestDetails.workitemid != null)
                {
                    returnValue = GetCurrentUserChecklist(checklistRequestDetails, out myChecklists);
                    if (returnValue != 0)
                    {
                        errorlogger.logmessage("GetChecklistJson > GetCurrentUserChecklist ==> Error in getting current user checklist details");
                        return returnValue;
                    }
                    myChecklistGroup.name = "mychecklist";
                    // The list is sorted by name before the group is built; the same objects are
                    // reused below in the popup and all-checklist lists, so changes there show in
                    // this group too.
                    myChecklists = myChecklists.OrderBy(o => o.name).ToList();
                    myChecklistGroup.checklistdata = myChecklists;
                    checklistuserlist.Add(myChecklistGroup);
                }
                // Participant groups are appended to the same list passed by ref, after
                // mychecklist.
                returnValue = GetChecklistUserList(checklistRequestDetails.definitionid, checklistRequestDetails.packageid, checklistRequestDetails.fileversionid, ref checklistuserlist);
                if (returnValue != 0)
                {
                    errorlogger.logmessage("GetChecklistJson > GetChecklistUserList ==> Error in getting workflow participant checklist details");
                    return returnValue;
                }
                // A button failure does not stop the method; buttons are attached only when the
                // call succeeds with at least one transition, and returnValue is overwritten by
                // the next call.
                returnValue = GetButtons(checklistRequestDetails.workitemid, out btnlist);
                if (returnValue == 0 && btnlist.Count > 0)
                {
                    checklistjson.checklistaction.buttons = btnlist;
                }
                returnValue = GetPopupChecklist(checklistRequestDetails.packageid, checklistRequestDetails.fileversionid, out popuplist);
                if (returnValue != 0)
                {
                    errorlogger.logmessage("GetChecklistJson > GetPopupChecklist ==> Error in getting checklist comment details");
                    return returnValue;
                }
                // The popup list is replaced only when comments were found; otherwise the list
                // that ChecklistJson starts with is kept.
                if (popuplist.Count > 0)
                {
                    checklistjson.popupcommentlist = popuplist;
                }
                // Each of the user's own checklists that has no popup entry yet is appended with
                // an empty comment list, so every checklist the user can act on appears in the
                // popup. For example, popups {A,B} and mine {B,C} give popups {A,B,C}, where C has
                // no comments.
                popuplist = myChecklists;
                foreach (ChecklistDetails chk in popuplist)
                {
                    // Reset for each of the user's checklists, so one match does not suppress
                    // later items.
                    bool isChecklistExist = false;
                    foreach (ChecklistDetails popList in checklistjson.popupcommentlist)
                    {
                        if (chk.id == popList.id)
                        {
                            isChecklistExist = true;
                        }
                    }
                    if (!isChecklistExist)
                    {
                        chk.commentlist = new List<ChecklistComment>();
                        checklistjson.popupcommentlist.Add(chk);
                    }
                }
                List<ChecklistDetails> popupChecklists = new List<ChecklistDetails>();
                // This assigns a reference, not a copy, so the merge below works on the very list
                // stored in popupcommentlist.
                popupChecklists = checklistjson.popupcommentlist;
                List<ChecklistDetails> allchecklistList = new List<ChecklistDetails>();
                ChecklistUserList allcheck = new ChecklistUserList();
                // Produces the all-checklist list from the merged popup entries, attaching the
                // user's pending holdcomment to matching ids.
                returnValue = GetAllChecklist(myChecklists, popupChecklists, out allchecklistList);
                if (returnValue != 0)
                {
                    errorlogger.logmessage("GetChecklistJson > GetAllChecklist ==> Error in getting all checklist details");
                    return returnValue;
                }
                allcheck.name = "allchecklist";
                allchecklistList = allchecklistList.OrderBy(o => o.name).ToList();
                allcheck.checklistdata = allchecklistList;
                checklistuserlist.Add(allcheck);
                // Reached only when GetAllChecklist returned 0, so the groups are attached
                // whenever this point is reached.
                if (returnValue == 0)
                {
                    checklistjson.selectuserlist = checklistuserlist;
                }
            }
            catch (Exception Ex)
            {
                // After an exception the method returns -1 or the last step's code, and
                // checklistjson keeps whatever was filled before the failure.
                errorlogger.logerror(Ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Builds the logged-in user's checklists for the work item: the items that user may see,
        /// each with a holdcomment taken from that user's uncommitted comment row. Returns 0 when
        /// both queries succeed, even if no items pass the security filter.
        /// </summary>
        public int GetCurrentUserChecklist(WFChecklsitDetails wfChecklistDetails, out List<ChecklistDetails> checklistDetails)
        {
            int returnValue = -1;
            checklistDetails = new List<ChecklistDetails>();
            try
            {
                DataTable ds_checklist = new DataTable();
                // Uses the logged-in user rather than the request's userid, unlike
                // GetUserChecklist.
                returnValue = GetUserChecklistItemsbyGroupId(wfChecklistDetails.definitionid, wfChecklistDetails.packageid, this.loggeduser.user_kid, out ds_checklist);
                if (returnValue != 0)
                {
                    errorlogger.logmessage("GetCurrentUserChecklist > GetUserChecklistItemsbyGroupId ==> Error in getting checklists item for user");
                    return returnValue;
                }
                DataTable ds_checklistComments = new DataTable();
                // Fetches all of this user's comment rows for the work item and version, committed
                // or not, newest first.
                returnValue = GetChecklistCommentsbyUserId(wfChecklistDetails.workitemid, wfChecklistDetails.packageid, this.loggeduser.user_kid, wfChecklistDetails.fileversionid, out ds_checklistComments);
                if (returnValue != 0)
                {
                    errorlogger.logmessage("GetCurrentUserChecklist > GetUserChecklistItemsbyGroupId ==> Error in getting checklists item for user");
                    return returnValue;
                }
                // The join path runs only when both tables have rows. If the user has items but no
                // comments, the else branch lists the items without comments. If no items pass
                // security, the else branch yields nothing and the out list stays empty.
                if (ds_checklistComments.Rows.Count > 0 && ds_checklist.Rows.Count > 0)
                {
                    // This is a group join ("join ... into"), so every visible item produces
                    // exactly one ChecklistDetails, and groupedchecklist holds that item's comment
                    // rows, which may be none.
                    var joinedChecklist = from usercheklist in ds_checklist.AsEnumerable()
                                          join usercomments in ds_checklistComments.AsEnumerable()
                                          on usercheklist["checklistId"] equals usercomments["checklistId"]
                                              into groupedchecklist
                                              select new ChecklistDetails()
                                              {
                                                  id = usercheklist["checklistId"].ToString(),
                                                  displayname = usercheklist["displayName"].ToString(),
                                                  name = usercheklist["name"].ToString(),
                                                  holdcomment = groupedchecklist.Where(x => (bool)x["commitStatus"] != true).Select(x => new ChecklistComment()
                                                  {
                                                      comment = x["comments"].ToString(),
                                                      decision = x["decision"].ToString(),
                                                      addedby = x["addedBy"].ToString(),
                                                      username = x["userName"].ToString(),
                                                      activityname = x["activityName"].ToString(),
                                                      addeddate = x["addedDate"].ToString(),
                                                      versionno = GetVersionNo(x["versionid"].ToString())
                                                  }).SingleOrDefault(),
                                              };

                    // The LINQ query is deferred, so the objects changed in the loop are the ones
                    // added to the list.
                    if (joinedChecklist.Count() > 0)
                    {
                        foreach (ChecklistDetails item in joinedChecklist)
                        {
                            checklistDetails.Add(item);
                            // A missing or empty decision is normalised to "0", which
                            // SaveChecklist treats as "no decision" and turns back into an empty
                            // string before storing. So every item returned from this branch has a
                            // holdcomment with a non-empty decision.
                            if (item.holdcomment == null)
                            {
                                item.holdcomment = new ChecklistComment();
                                item.holdcomment.decision = "0";
                            }
                            else if (item.holdcomment != null && item.holdcomment.decision == string.Empty)
                            {
                                item.holdcomment.decision = "0";
                            }
                        }
                        returnValue = 0;
                    }
                }
                else
                {
                    // Without comments, holdcomment is not assigned here and keeps the
                    // ChecklistDetails default; the check below only changes it when that default
                    // is non-null with an empty decision.
                    var usercheklistOnly = from usercheklist in ds_checklist.AsEnumerable()
                                           select new ChecklistDetails()
                                           {
                                               id = usercheklist["checklistId"].ToString(),
                                               displayname = usercheklist["displayName"].ToString(),
                                               name = usercheklist["name"].ToString(),
                                           };
                    if (usercheklistOnly.Count() > 0)
                    {
                        foreach (ChecklistDetails item in usercheklistOnly)
                        {
                            checklistDetails.Add(item);
                            if (item.holdcomment != null && item.holdcomment.decision == string.Empty)
                            {
                                item.holdcomment.decision = "0";
                            }
                        }
                        returnValue = 0;
                    }
                }
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
            }
            return returnValue;
        }


        /// <summary>
        /// Builds the checklists of another participant named by userid on a given work item, as
        /// shown inside that participant's group. Only items that are both visible to that user and
        /// have at least one comment row from them appear.
        /// </summary>
        public int GetUserChecklist(WFChecklsitDetails wfChecklistDetails, out List<ChecklistDetails> checklistDetails)
        {
            int returnValue = -1;
            checklistDetails = new List<ChecklistDetails>();
            try
            {
                DataTable ds_checklist = new DataTable();
                // The security filter runs for the participant's userid, so each item shown in
                // their group is one they are allowed to see.
                returnValue = GetUserChecklistItemsbyGroupId(wfChecklistDetails.definitionid, wfChecklistDetails.packageid, wfChecklistDetails.userid, out ds_checklist);
                if (returnValue != 0)
                {
                    errorlogger.logmessage("GetUserChecklist > GetUserChecklistItemsbyGroupId ==> Error in getting checklists item for user");
                    return returnValue;
                }
                DataTable ds_checklistComments = new DataTable();
                int returnValue1 = GetChecklistCommentsbyUserId(wfChecklistDetails.workitemid, wfChecklistDetails.packageid, wfChecklistDetails.userid, wfChecklistDetails.fileversionid, out ds_checklistComments);
                if (returnValue != 0)
                {
                    errorlogger.logmessage("GetUserChecklist > GetChecklistCommentsbyUserId ==> Error in getting checklists item for user");
                    return returnValue;
                }
                // An inner join followed by grouping on checklistId gives one entry per item that
                // has at least one matching comment row. Name and display name come from the item
                // table, so Distinct().Single() collapses the repeated values to the one name per
                // id.
                var joinedChecklist = from usercheklist in ds_checklist.AsEnumerable()
                                      join usercomments in ds_checklistComments.AsEnumerable()
                                      on usercheklist["checklistId"] equals usercomments["checklistId"]
                                      group usercheklist by usercheklist["checklistId"]
                                          into groupedchecklist
                                          select new ChecklistDetails()
                                          {
                                              id = groupedchecklist.Key.ToString(),
                                              displayname = groupedchecklist.Select(x => x["displayName"]).Distinct().Single().ToString(),
                                              name = groupedchecklist.Select(x => x["name"]).Distinct().Single().ToString(),
                                          };
                if (joinedChecklist.Count() > 0)
                {
                    foreach (ChecklistDetails item in joinedChecklist)
                    {
                        // The decision comes from a separate single-value query per item, matching
                        // package, work item, version, user and checklist id.
                        item.holdcomment.decision = GetChecklistDecisionbyUserId(wfChecklistDetails.workitemid, wfChecklistDetails.packageid, wfChecklistDetails.userid, wfChecklistDetails.fileversionid, item.id);
                        checklistDetails.Add(item);
                    }
                    returnValue = 0;
                }
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Copies the allChecklist entries into the out list in order, attaching the holdcomment of
        /// the myCheklist entry with the same id. For example, allChecklist [A,B] and myCheklist [B
        /// holding decision "2"] give [A,B], where B carries decision "2".
        /// </summary>
        public int GetAllChecklist(List<ChecklistDetails> myCheklist, List<ChecklistDetails> allChecklist, out List<ChecklistDetails> checklistDetails)
        {
            int returnValue = -1;
            checklistDetails = new List<ChecklistDetails>();
            try
            {
                bool isExists = false;
                foreach (ChecklistDetails allcheklistitem in allChecklist)
                {
                    // Scans the ids already added; a match sets isExists, which decides whether
                    // the current entry is added.
                    foreach (ChecklistDetails checklistitems in checklistDetails)
                    {
                        if (allcheklistitem.id == checklistitems.id)
                        {
                            isExists = true;
                        }
                    }
                    if (!isExists)
                    {
                        foreach (ChecklistDetails myItem in myCheklist)
                        {
                            if (myItem.id == allcheklistitem.id)
                            {
                                // The holdcomment is assigned by reference, so the entry in the
                                // popup list, the result and the user's own list all share one
                                // comment object.
                                allcheklistitem.holdcomment = myItem.holdcomment;
                            }
                        }
                        checklistDetails.Add(allcheklistitem);
                    }
                }
                // Returns 0 unless an exception occurs, including when both input lists are empty.
                returnValue = 0;
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Adds one "userchecklist" group per distinct combination of work item, user, activity and
        /// user name among the saved checklist rows for the package and version. The logged-in
        /// user's rows on the active work item are excluded, because those appear in mychecklist.
        /// The returned code is that of the participant query.
        /// </summary>
        public int GetChecklistUserList(string definitionid, string packageid, string fileversionid, ref List<ChecklistUserList> userList)
        {
            int returnValue = -1;
            string activeworkitemid = string.Empty;
            try
            {
                // The active work item is the one with workitem_status '1' in the package's
                // workflow instance; it is empty when none is found.
                activeworkitemid = this.GetCurrentWorkitemid(packageid);
                DataSet ds = new DataSet();
                // All rows from other work items are included, while rows on the active work item
                // count only when another user added them. For example, with active work item W
                // and current user U, a row (W,U) is excluded, and rows (W,V) and (X,U) are
                // included.
                string sqlString = "select DISTINCT artwork_checklist.workitemid as workitemId,artwork_checklist.addedby as userId,artwork_checklist.activityname as activityName,portal_user.user_lastname as userName from " + obj_db.datadb + " artwork_checklist " + obj_db.nolock + " inner join " + obj_db.datadb + " portal_user " + obj_db.nolock + " on artwork_checklist.addedby=portal_user.user_kid where package_id='" + packageid.Replace("'", "''") + "' and fileversionid='" + fileversionid.Replace("'", "''") + "' and( workitemid<>'" + EscapeSqlValue(activeworkitemid) + "' or (workitemid='" + EscapeSqlValue(activeworkitemid) + "' and addedby<>'" + EscapeSqlValue(this.obj_user.user_kid) + "'))";
                returnValue = obj_db.GetDataSet(sqlString, out ds);
                if (ds != null)
                {
                    if (ds.Tables[0] != null)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // One group per result row, so a user who worked on two work items
                            // gets two separate groups.
                            foreach (DataRow row in ds.Tables[0].Rows)
                            {
                                ChecklistUserList userChecklistGroup = new ChecklistUserList();
                                userDetails user = new userDetails();
                                var userid = row["userId"].ToString();
                                var workitemId = row["workitemId"].ToString();
                                userChecklistGroup.name = "userchecklist";
                                userChecklistGroup.displayname = row["userName"].ToString();
                                user.activityname = row["activityName"].ToString();
                                user.userid = userid;
                                user.username = row["userName"].ToString();
                                user.workitemid = row["workitemId"].ToString();
                                userChecklistGroup.data = user;
                                WFChecklsitDetails obj_wfcheck = new WFChecklsitDetails();
                                obj_wfcheck.definitionid = definitionid;
                                obj_wfcheck.packageid = packageid;
                                obj_wfcheck.fileversionid = fileversionid;
                                obj_wfcheck.workitemid = workitemId;
                                obj_wfcheck.userid = userid;
                                List<ChecklistDetails> obj_ChecklistDetails = new List<ChecklistDetails>();
                                // The result code is ignored; when it fails or finds nothing, the
                                // group is still added but without checklistdata.
                                GetUserChecklist(obj_wfcheck, out obj_ChecklistDetails);
                                if (obj_ChecklistDetails.Count > 0)
                                {
                                    obj_ChecklistDetails = obj_ChecklistDetails.OrderBy(o => o.name).ToList();
                                    userChecklistGroup.checklistdata = obj_ChecklistDetails;
                                }
                                userList.Add(userChecklistGroup);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Collects, per checklist, the comment history on the package across every version of the
        /// same file. Returns 0 even when no comments exist.
        /// </summary>
        public int GetPopupChecklist(string packageid, string fileVersionID, out List<ChecklistDetails> checklistDetails)
        {
            int returnValue = -1;
            checklistDetails = new List<ChecklistDetails>();
            try
            {
                DataTable ds_checklistComments = new DataTable();
                // The return code is ignored; on failure the table stays empty and the method
                // still reports success.
                GetChecklistCommentsbyPackageId(packageid, fileVersionID, out ds_checklistComments);
                if (ds_checklistComments.Rows.Count > 0)
                {
                    var usercheklistOnly = from allusercomments in ds_checklistComments.AsEnumerable()
                                           group allusercomments by allusercomments["checklistId"]
                                          into groupedchecklist
                                           select new ChecklistDetails()
                                           {
                                               id = groupedchecklist.Key.ToString(),
                                               displayname = groupedchecklist.Select(x => x["displayName"]).Distinct().Single().ToString(),
                                               name = groupedchecklist.Select(x => x["name"]).Distinct().Single().ToString(),
                                               commentlist = groupedchecklist.Where(x => (bool)x["commitStatus"] == true && x["comments"].ToString() != "" || x["decision"].ToString() != "").Select(x => new ChecklistComment()
                                               {
                                                   comment = x["comments"].ToString(),
                                                   decision = x["decision"].ToString(),
                                                   addedby = x["addedBy"].ToString(),
                                                   username = x["userName"].ToString(),
                                                   activityname = x["activityName"].ToString(),
                                                   addeddate = x["addedDate"].ToString(),
                                                   versionno = GetVersionNo(x["versionid"].ToString())
                                               }).ToList<ChecklistComment>(),

                                           };
                    if (usercheklistOnly.Count() > 0)
                    {
                        foreach (ChecklistDetails item in usercheklistOnly)
                        {
                            checklistDetails.Add(item);
                        }
                        returnValue = 0;
                    }
                }
                returnValue = 0;
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Turns the work item's workflow transitions into buttons, with the transition id as the
        /// button id and the action name as both name and display name. Returns the transition
        /// lookup's code; the list stays empty on failure.
        /// </summary>
        public int GetButtons(string workitemid, out List<ButtonsDetails> buttons)
        {
            int returnValue = -1;
            buttons = new List<ButtonsDetails>();
            try
            {
                WorkflowConversion obj_conversion = new WorkflowConversion();
                obj_conversion.db = this.obj_db;
                obj_conversion.loggeduser = this.obj_user;
                List<TransitionAction> obj_Transitions = new List<TransitionAction>();
                returnValue = obj_conversion.GetTransitions(workitemid, out obj_Transitions);
                if (returnValue == 0 && obj_Transitions.Count > 0)
                {
                    foreach (TransitionAction transition in obj_Transitions)
                    {
                        ButtonsDetails button = new ButtonsDetails();
                        button.id = transition.transitionid;
                        button.name = transition.actionname;
                        button.displayname = transition.actionname;
                        buttons.Add(button);
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Stores the logged-in user's pending input for each submitted checklist as one
        /// uncommitted row per checklist, work item, package and version. Returns the code of the
        /// last database call made, which may be the version load or the activity lookup when
        /// nothing was saved.
        /// </summary>
        public int SaveChecklist(ChecklistData submitData)
        {
            int returnValue = -1;
            try
            {
                // The file id must be loaded before GetUserChecklistItemsbyGroupId, whose security
                // check sends SelectedfileId to the stored procedure.
                sqlfileversion obj_sqlfileversion = new sqlfileversion();
                obj_sqlfileversion.db = db;
                obj_sqlfileversion.loggedinuser = loggeduser;
                returnValue = obj_sqlfileversion.load(submitData.wfChecklistDetails.fileversionid);
                if (returnValue == 0 && obj_sqlfileversion.ifexists)
                {
                    this.SelectedfileId = obj_sqlfileversion.fileid;
                }
                if (obj_sqlfileversion != null)
                {
                    obj_sqlfileversion.Dispose();
                    obj_sqlfileversion = null;
                }
                DataTable ds_checklist = new DataTable();
                // The items this user may see; any of them is saved even when blank, as decided
                // below.
                int returnValue1 = GetUserChecklistItemsbyGroupId(submitData.wfChecklistDetails.definitionid, submitData.wfChecklistDetails.packageid, this.loggeduser.user_kid, out ds_checklist);
                string activityName = string.Empty;
                // The activity name of the work item is stored with every row written in this
                // call.
                returnValue = GetActivityName(submitData.wfChecklistDetails.workitemid, out activityName);
                // Interpolated as 'False' into the insert, which SQL Server converts to 0 for the
                // bit column that commit_status is read as elsewhere.
                bool commit_status = false;
                int iteration = 1;
                if (submitData.checklists != null)
                {
                    foreach (ChecklistDetails checklist in submitData.checklists)
                    {
                        // A checklist is saved when it has a comment, or a decision other than ""
                        // or "0", or when its id is among the user's visible items. For example, a
                        // blank entry for a visible item is still saved, which clears the user's
                        // earlier uncommitted text.
                        bool shouldSave = false;
                        if (checklist.holdcomment.comment != "")
                        {
                            shouldSave = true;
                        }
                        if (!shouldSave)
                        {
                            if (checklist.holdcomment.decision != "" && checklist.holdcomment.decision != "0")
                            {
                                shouldSave = true;
                            }
                        }
                        if (!shouldSave)
                        {
                            foreach (DataRow rowcheklist in ds_checklist.Rows)
                            {
                                if (checklist.id == rowcheklist["checklistId"].ToString())
                                {
                                    shouldSave = true;
                                }
                            }
                        }
                        if (shouldSave)
                        {
                            checklist.holdcomment.addedby = this.loggeduser.user_kid;
                            checklist.holdcomment.activityname = activityName;
                            // Reverses the read-side normalisation, so "no decision" is stored as
                            // an empty action_status.
                            if (checklist.holdcomment.decision == "0")
                            {
                                checklist.holdcomment.decision = "";
                            }
                            // Removes only uncommitted rows for this checklist item, package,
                            // version and work item, regardless of who added them; committed rows
                            // stay as history.
                            string sqlStr = "delete from " + obj_db.datadb + " artwork_checklist " + obj_db.rowlock + " where checklist_itemid='" + EscapeSqlValue(checklist.id) + "' and package_id='" + EscapeSqlValue(submitData.wfChecklistDetails.packageid) + "' and fileversionid='" + EscapeSqlValue(submitData.wfChecklistDetails.fileversionid) + "' and workitemid='" + EscapeSqlValue(submitData.wfChecklistDetails.workitemid) + "' and commit_status=" + 0 + "" + "";
                            returnValue = obj_db.Execute(sqlStr);
                            // The insert runs only after a successful delete, so there is at most
                            // one uncommitted row per key from this path.
                            if (returnValue == 0)
                            {
                                // The comment text is quote-escaped inline, and the database
                                // server's GETDATE() sets the timestamp.
                                string insertSql = "insert into " + obj_db.datadb + " artwork_checklist " + obj_db.rowlock + " (checklist_itemid,package_id,workitemid,action_status,comments,addedby,addeddate,commit_status,fileversionid,activityname,iteration) values ('" + EscapeSqlValue(checklist.id) + "','" + EscapeSqlValue(submitData.wfChecklistDetails.packageid) + "','" + EscapeSqlValue(submitData.wfChecklistDetails.workitemid) + "','" + EscapeSqlValue(checklist.holdcomment.decision) + "','" + checklist.holdcomment.comment.Replace("'", "''") + "','" + EscapeSqlValue(checklist.holdcomment.addedby) + "',GETDATE(),'" + commit_status + "','" + EscapeSqlValue(submitData.wfChecklistDetails.fileversionid) + "','" + EscapeSqlValue(checklist.holdcomment.activityname) + "','" + iteration + "')";
                                returnValue = obj_db.Execute(insertSql);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Looks up the work item's activity name; it stays empty when the query throws.
        /// </summary>
        private int GetActivityName(string workitemId, out string activityName)
        {
            int returnValue = -1;
            activityName = string.Empty;
            try
            {
                string sqlString = "select activity_name  from " + this.obj_db.datadb + " wf_workitem " + obj_db.nolock + " where workitem_id='" + EscapeSqlValue(workitemId) + "'";
                returnValue = obj_db.GetSingleValue(sqlString, 0, ref activityName);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return returnValue;
        }
        /// <summary>
        /// Marks every checklist row of the package's work item as committed, whoever added it.
        /// After this, those rows no longer become a holdcomment, are no longer removed by
        /// SaveChecklist's delete, and count as committed in the popup comment filter.
        /// </summary>
        public int UpdateCommitStatus(WfElements submitData)
        {
            int returnValue = -1;
            try
            {
                string sqlStr = "update " + obj_db.datadb + " artwork_checklist " + obj_db.rowlock + " set commit_status=" + 1 + " where package_id='" + EscapeSqlValue(submitData.packageid) + "' and workitemid='" + EscapeSqlValue(submitData.workitemid) + "'";
                returnValue = obj_db.Execute(sqlStr);
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Resolves a file version id to its version number for display beside each comment; it
        /// returns empty when loading throws.
        /// </summary>
        private string GetVersionNo(string fileversionid)
        {
            string versionno = string.Empty;
            try
            {
                sqlfileversion sqlVersion = new sqlfileversion();
                sqlVersion.db = db;
                sqlVersion.loggedinuser = loggeduser;
                sqlVersion.load(fileversionid);
                versionno = sqlVersion.versionno;
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
            }
            return versionno;
        }

        /// <summary>
        /// Loads active checklist items, restricted to the definition's checklist group when one is
        /// mapped, and without any security filter.
        /// </summary>
        private int GetAllChecklistItemsbyGroupId(string definitionid, out DataTable ds_checklist)
        {
            int returnValue = -1;
            ds_checklist = new DataTable();
            string groupId = string.Empty;
            try
            {
                groupId = this.GetGroupId(definitionid);
                DataSet ds = new DataSet();
                string sqlString = "select artwork_checklistitems.checklistid as checklistId,artwork_checklistitems.name as name,artwork_checklistitems.displayname as displayName from " + obj_db.datadb + " artwork_checklistitems " + obj_db.nolock;
                // With no group mapped, no join is added, so every active item is returned.
                if (groupId != string.Empty)
                {
                    sqlString = sqlString + "inner join " + obj_db.datadb + " artwork_group_checklistitems " + obj_db.nolock + " on artwork_group_checklistitems.checklist_id=artwork_checklistitems.checklistid and checklist_group_id='" + EscapeSqlValue(groupId) + "'";
                }
                sqlString += "  where artwork_checklistitems.status=1 ";
                returnValue = obj_db.GetDataSet(sqlString, out ds);
                if (returnValue == 0)
                {
                    if (ds != null && ds.Tables[0] != null)
                    {
                        ds_checklist = ds.Tables[0];
                    }
                }
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the checklist group mapped to the workflow definition, or an empty string when
        /// the lookup throws or finds nothing.
        /// </summary>
        private string GetGroupId(string definitionid)
        {
            string groupId = string.Empty;
            try
            {
                string sqlString = "select checklist_group_id from " + this.obj_db.datadb + " artwork_group_relateditems " + obj_db.nolock + " where relateditem_id='" + EscapeSqlValue(definitionid) + "'";
                obj_db.GetSingleValue(sqlString, 0, ref groupId);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return groupId;
        }

        /// <summary>
        /// Finds the work item with status '1' in the instance that belongs to the package.
        /// </summary>
        private string GetCurrentWorkitemid(string packageid)
        {
            string workitemid = string.Empty;
            try
            {
                string sqlstring = "select workitem_id from " + this.obj_db.datadb + " wf_workitem " + obj_db.nolock + " where instance_id=(select instance_id from " + this.obj_db.datadb + " wf_instance " + obj_db.nolock + " where package_id='" + EscapeSqlValue(packageid) + "') and workitem_status='1'";
                this.obj_db.GetSingleValue(sqlstring, 0, ref workitemid);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return workitemid;
        }

        /// <summary>
        /// Returns the active checklist items, optionally limited to the definition's group, that
        /// pass the collection security check for the given user and package. The result always has
        /// the columns checklistId, name and displayName.
        /// </summary>
        private int GetUserChecklistItemsbyGroupId(string definitionid, string packageId, string userid, out DataTable ds_checklist)
        {
            int returnValue = -1;
            ds_checklist = new DataTable();
            string groupId = string.Empty;
            string collectionIds = string.Empty;
            bool isSecurityValidationSuccess = false;
            try
            {
                // The form version of the definition is passed to the security check as its
                // formVersionId argument.
                this.GetFormVersionByDefinition(definitionid, out collectionIds);
                groupId = this.GetGroupId(definitionid);
                // The columns are defined before querying, so callers receive the expected schema
                // even when no row passes.
                ds_checklist.Columns.Add("checklistId", typeof(string));
                ds_checklist.Columns.Add("name", typeof(string));
                ds_checklist.Columns.Add("displayName", typeof(string));
                DataSet ds = new DataSet();
                // Joining checklist_collection yields one row per item and linked collection
                // entry, so items without any collection entry are not returned at all.
                string sqlString = "select artwork_checklistitems.checklistid as checklistId,artwork_checklistitems.name as name,artwork_checklistitems.displayname as displayName,checklist_collection.collectionitems as collectionIds from " + this.obj_db.datadb + " artwork_checklistitems " + obj_db.nolock + "inner join " + this.obj_db.datadb + " checklist_collection " + obj_db.nolock + " on artwork_checklistitems.checklistid =checklist_collection.checklistid and artwork_checklistitems.status=1";
                if (groupId != string.Empty)
                {
                    sqlString = sqlString + "inner join " + this.obj_db.datadb + " artwork_group_checklistitems " + obj_db.nolock + " on artwork_group_checklistitems.checklist_id=artwork_checklistitems.checklistid and checklist_group_id='" + EscapeSqlValue(groupId) + "'";
                }
                returnValue = this.obj_db.GetDataSet(sqlString, out ds);
                // Groups rows per checklist id, keeping every linked collectionitems value; each
                // value is a comma-separated list of collection ids.
                var joinedChecklist = from checklistitems in ds.Tables[0].AsEnumerable()
                                      group checklistitems by checklistitems["checklistId"]
                                          into groupedchecklist

                                      select new
                                      {
                                          id = groupedchecklist.Key.ToString(),
                                          displayname = groupedchecklist.Select(x => x["displayName"]).Distinct().Single().ToString(),
                                          name = groupedchecklist.Select(x => x["name"]).Distinct().Single().ToString(),
                                          collectionid = groupedchecklist.Select(x => x["collectionIds"]).ToList<object>()
                                      };
                foreach (var checklistItem in joinedChecklist)
                {
                    // Every collectionitems value of an item must pass, and the loop stops at the
                    // first failure. Because each grouped item has at least one value, the flag is
                    // always set for the current item before it is read. For example, values "3,7"
                    // and "9" need one of 3 or 7 to pass and also 9 to pass.
                    for (int idx = 0; idx < checklistItem.collectionid.Count; idx++)
                    {
                        string[] securityCollections = checklistItem.collectionid[idx].ToString().Split(',');
                        isSecurityValidationSuccess = CheckCkeckListSecurity(securityCollections, userid, collectionIds, packageId);
                        if (!isSecurityValidationSuccess)
                        {
                            break;
                        }
                    }

                    if (isSecurityValidationSuccess)
                    {
                        DataRow row = ds_checklist.NewRow();
                        row["checklistId"] = checklistItem.id;
                        row["name"] = checklistItem.name;
                        row["displayName"] = checklistItem.displayname;
                        ds_checklist.Rows.Add(row);
                    }
                }
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
            }
            // Returns the code of the item query, not whether any item passed.
            return returnValue;
        }

        /// <summary>
        /// Returns every comment row by the user on the package, work item and version, with user
        /// name and item names, newest first.
        /// </summary>
        private int GetChecklistCommentsbyUserId(string workitemid, string packageid, string userid, string fileversionid, out DataTable ds_checklist)
        {
            int returnValue = -1;
            ds_checklist = new DataTable();
            try
            {
                DataSet ds = new DataSet();
                string sqlstring = "select artwork_checklist.checklist_itemid as checklistId,artwork_checklist.action_status as decision,artwork_checklist.comments as comments,artwork_checklist.addedby as addedBy,artwork_checklist.addeddate as addedDate,artwork_checklist.activityname  as activityName,portal_user.user_lastname as userName,artwork_checklistitems.displayname as displayName,artwork_checklistitems.name as name,artwork_checklist.fileversionid as versionid,artwork_checklist.commit_status as commitStatus,artwork_checklist.iteration as iteration,artwork_checklist.workitemid as workitemid from " + this.obj_db.datadb + " artwork_checklist " + obj_db.nolock + " inner join " + this.obj_db.datadb + " portal_user " + obj_db.nolock + " on artwork_checklist.addedby=portal_user.user_kid inner join " + this.obj_db.datadb + " artwork_checklistitems " + obj_db.nolock + " on artwork_checklist.checklist_itemid=artwork_checklistitems.checklistid where artwork_checklist.package_id='" + EscapeSqlValue(packageid) + "' and artwork_checklist.workitemid='" + EscapeSqlValue(workitemid) + "' and artwork_checklist.fileversionid='" + EscapeSqlValue(fileversionid) + "' and artwork_checklist.addedby='" + EscapeSqlValue(userid) + "' order by artwork_checklist.addeddate desc";
                returnValue = obj_db.GetDataSet(sqlstring, out ds);
                if (returnValue == 0)
                {
                    if (ds != null && ds.Tables[0] != null)
                    {
                        ds_checklist = ds.Tables[0];
                    }
                }
            }
            catch (Exception Ex)
            {
                errorlogger.logerror(Ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the stored action_status of one user's row for one checklist item, or empty if
        /// the query throws.
        /// </summary>
        private string GetChecklistDecisionbyUserId(string workitemid, string packageid, string userid, string fileversionid, string checklistid)
        {
            string decision = string.Empty;
            try
            {
                string sqlstring = "select artwork_checklist.action_status as userdecision from " + this.obj_db.datadb + " artwork_checklist " + obj_db.nolock + "where artwork_checklist.package_id='" + EscapeSqlValue(packageid) + "' and artwork_checklist.workitemid='" + EscapeSqlValue(workitemid) + "' and artwork_checklist.fileversionid='" + EscapeSqlValue(fileversionid) + "' and artwork_checklist.addedby='" + EscapeSqlValue(userid) + "' and checklist_itemid='" + EscapeSqlValue(checklistid) + "'";
                this.obj_db.GetSingleValue(sqlstring, 0, ref decision);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return decision;
        }

        /// <summary>
        /// Returns comment rows on the package for all versions of the file that the given version
        /// belongs to, found through kb_version's fileid, newest first.
        /// </summary>
        private int GetChecklistCommentsbyPackageId(string packageid, string fileVersionID, out DataTable ds_checklist)
        {
            int returnValue = -1;
            ds_checklist = new DataTable();
            try
            {
                DataSet ds = new DataSet();
                string sqlstring = "select artwork_checklist.checklist_itemid as checklistId,artwork_checklist.action_status as decision,artwork_checklist.comments as comments,artwork_checklist.addedby as addedBy,artwork_checklist.addeddate as addedDate,artwork_checklist.activityname  as activityName,portal_user.user_lastname as userName,artwork_checklistitems.displayname as displayName,artwork_checklistitems.name as name,artwork_checklist.fileversionid as versionid,artwork_checklist.commit_status as commitStatus,artwork_checklist.iteration as iteration,artwork_checklist.workitemid as workitemid from " + this.obj_db.datadb + " artwork_checklist " + obj_db.nolock + " inner join " + this.obj_db.datadb + " portal_user " + obj_db.nolock + " on artwork_checklist.addedby=portal_user.user_kid inner join " + this.obj_db.datadb + " artwork_checklistitems " + obj_db.nolock + " on artwork_checklist.checklist_itemid=artwork_checklistitems.checklistid inner join kb_version on kb_version.versionid=artwork_checklist.fileversionid " +
                    " where package_id='" + EscapeSqlValue(packageid) + "' and kb_version.fileid= (select kb_version.fileid from kb_version where versionid = '" + EscapeSqlValue(fileVersionID) + "') order by artwork_checklist.addeddate desc";
                returnValue = obj_db.GetDataSet(sqlstring, out ds);
                if (returnValue == 0)
                {
                    if (ds != null && ds.Tables[0] != null)
                    {
                        ds_checklist = ds.Tables[0];
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return returnValue;
        }


        /// <summary>
        /// Reads a collection's name, type and attribute id; when no row is found the type stays 0,
        /// and when several are found the last row wins.
        /// </summary>
        private int GetCollectionDetails(string collectionId, out string collectionName, out string collectionAttributeId, out int collectionTypeId)
        {
            int returnValue = -1;
            string sqlstring = string.Empty;
            collectionName = string.Empty;
            collectionAttributeId = string.Empty;
            collectionTypeId = 0;
            DataSet dsCollectionMetadata = null;
            try
            {
                sqlstring = "select collectiontypeid,attribute_id,collectionname from " + this.db.datadb + "portal_collection_list " + db.nolock + " where collection_id='" + EscapeSqlValue(collectionId) + "'";
                returnValue = this.db.GetDataSet(sqlstring, out dsCollectionMetadata);
                if (dsCollectionMetadata != null && dsCollectionMetadata.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in dsCollectionMetadata.Tables[0].Rows)
                    {
                        collectionName = Convert.ToString(row["collectionname"]);
                        collectionTypeId = Convert.ToInt32(row["collectiontypeid"]);
                        collectionAttributeId = Convert.ToString(row["attribute_id"]);
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return returnValue;
        }

        /// <summary>
        /// Looks up the form version linked to a workflow definition's process id.
        /// </summary>
        private int GetFormVersionByDefinition(string definitionId, out string formVersionId)
        {
            int returnValue = -1;
            string sqlStr = string.Empty;
            formVersionId = string.Empty;
            try
            {
                sqlStr = "select form_version_id from " + this.db.datadb + "wf_definition_form " + db.nolock + " where process_id='" + EscapeSqlValue(definitionId) + "' ";
                returnValue = this.db.GetSingleValue(sqlStr, 0, ref formVersionId);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return returnValue;
        }

        /// <summary>
        /// Adds type-4 collections to the caller's metadata list and puts every other id, including
        /// unknown ones of type 0, into a new list.
        /// </summary>
        private int SplitMetadata_NonMetadataCollection(string[] collectionId, ref List<string> metadataCollection, out List<string> nonmetadataCollection)
        {
            int returnValue = -1;
            nonmetadataCollection = new List<string>();
            string collectionName = string.Empty;
            string attribueId = string.Empty;
            int collectionType = 0;
            try
            {
                for (int i = 0; i < collectionId.Length; i++)
                {
                    this.GetCollectionDetails(collectionId[i], out collectionName, out attribueId, out collectionType);
                    if (collectionType == 4)
                    {
                        metadataCollection.Add(collectionId[i]);
                    }
                    else
                    {
                        nonmetadataCollection.Add(collectionId[i]);
                    }
                }
                returnValue = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns true when any listed collection grants access. A metadata collection (type 4)
        /// grants access when the user belongs to it and the stored procedure returns rows for the
        /// package, form version, collection, attribute and file. Any other known type grants
        /// access when the user belongs to it. For example, for ids "3,7" where 3 is type 4 but the
        /// procedure returns no rows, and 7 is type 2 with the user as a member, the result is true
        /// through the second query.
        /// </summary>
        private bool CheckCkeckListSecurity(string[] securityCollections, string userKid, string formVersionId, string packageId)
        {
            bool isChecklistSecurityValid = false;
            string sqlstring = string.Empty;
            string collectionName = string.Empty;
            string attributeId = string.Empty;
            int collectionType = 0;
            List<string> nonMetadataCollections = new List<string>();
            try
            {
                foreach (string securityCollectionId in securityCollections)
                {
                    sqlstring = string.Empty;
                    // Blank entries, for example from a trailing comma in the split list, are
                    // skipped.
                    if (!string.IsNullOrWhiteSpace(securityCollectionId))
                    {
                        this.GetCollectionDetails(securityCollectionId, out collectionName, out attributeId, out collectionType);
                        switch (collectionType)
                        {
                            case 0:
                                // Type 0 means the collection was not found; continue here skips
                                // to the next collection id in the foreach.
                                continue;
                            case 4:
                                // Check For Metadata collection which user is mapped
                                break;
                            default:
                                // Ids are quoted and escaped here so they can be joined directly
                                // into the IN list below.
                                nonMetadataCollections.Add("'" + EscapeSqlValue(securityCollectionId) + "'");
                                break;
                        }
                        if (collectionType == 4)
                        {
                            string usercount = string.Empty;
                            int usercountvalue = 0;
                            sqlstring = "select count(user_kid) from " + this.obj_db.datadb + "portal_collection_user where collection_id='" + EscapeSqlValue(securityCollectionId) + "' and user_kid='" + EscapeSqlValue(userKid) + "' ";
                            this.obj_db.GetSingleValue(sqlstring, 0, ref usercount);
                            if (!string.IsNullOrWhiteSpace(usercount))
                            {
                                int.TryParse(usercount, out usercountvalue);
                                if (usercountvalue > 0)
                                {
                                    DataSet securitydataset = null;
                                    this.db.GetStoredProcedureDataSet(this.db.datadb + "wf_checklist_security '" + EscapeSqlValue(packageId) + "','" + EscapeSqlValue(formVersionId) + "','" + EscapeSqlValue(securityCollectionId) + "','" + EscapeSqlValue(attributeId) + "','" + EscapeSqlValue(SelectedfileId) + "'", out securitydataset);
                                    if (securitydataset != null)
                                    {
                                        if (securitydataset.Tables[0].Rows.Count > 0)
                                        {
                                            isChecklistSecurityValid = true;
                                            // The first metadata collection that grants access
                                            // ends the scan, and the non-metadata query is then
                                            // skipped.
                                            break;
                                        }
                                        else
                                        {
                                            // A metadata collection that does not grant access
                                            // leaves the result false, but later collections in
                                            // the loop can still set it.
                                            isChecklistSecurityValid = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // One count query checks membership across all non-metadata collections together,
                // and runs only when no metadata collection granted access.
                if (!isChecklistSecurityValid)
                {
                    string nonmetadatacount = string.Empty;
                    int nonmetadatacountvalue = 0;
                    if (nonMetadataCollections.Count > 0)
                    {
                        string nonmetadataCollectionIds = string.Join(",", nonMetadataCollections);
                        sqlstring = "select count(user_kid) from (select user_kid from portal_collection_user where collection_id in (" + nonmetadataCollectionIds + ")) a where  user_kid = '" + EscapeSqlValue(userKid) + "'";
                        this.obj_db.GetSingleValue(sqlstring, 0, ref nonmetadatacount);
                        if (!string.IsNullOrWhiteSpace(nonmetadatacount))
                        {
                            int.TryParse(nonmetadatacount, out nonmetadatacountvalue);
                            if (nonmetadatacountvalue > 0)
                            {
                                isChecklistSecurityValid = true;
                            }
                        }
                    }
                }
                return isChecklistSecurityValid;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
                // Any exception denies access.
                return isChecklistSecurityValid = false;
            }

        }
        #endregion

        /// <summary>
        /// Doubles single quotes for embedding in SQL literals, so a'b becomes a''b, and turns null
        /// into an empty string.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Only the explicit disposing path clears the user, connection and file id and sets the
        /// flag; the finalizer path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    obj_user = null;
                    obj_db = null;
                    this.fileId = string.Empty;

                    this.IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// Clears the references and suppresses finalization, since the finalizer would have
        /// nothing left to do.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Calls Dispose(false), which does nothing with the current Dispose(bool).
        /// </summary>
        ~checklistapi()
        {
            Dispose(false);
        }

    }
}
