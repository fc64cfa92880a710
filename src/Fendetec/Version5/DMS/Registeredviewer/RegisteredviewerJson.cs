/*
 * Lists document types for a viewer screen and saves the extensions chosen for one viewer. Both
 * list methods turn rows of (id, name, type) into extensionDetail items. When the type is "2015",
 * the name is translated through a pageconfig loaded for object type "2001". The full list merges
 * document groups and content maps, while the per-viewer list reads kb_viewer_extensionlist, the
 * table that AddRegviewerExtension rewrites inside a transaction on the shared db. db and
 * loggedinuser must be set before any call.
 */
using System;
using System.Collections.Generic;
using Fendetec.Util;
using Fendetec.Artwork;
using Fendetec.Global;
using Fendetec.DMS;
using System.Data;
using Fendetec.Security;

namespace Fendetec.Version5.DMS.Registeredviewer
{
    public class RegisteredviewerJson
    {
        private karomidb obj_db;

        private user obj_loggedinuser;

        /// <summary>
        /// Set only by Dispose(true), so repeated Dispose calls do nothing. No method checks it
        /// before working.
        /// </summary>
        private bool IsDisposed;

        public karomidb db
            {
                get { return obj_db; }
                set { obj_db = value; }
            }

            public user loggedinuser
            {
                get { return obj_loggedinuser; }
                set { obj_loggedinuser = value; }
            }
        public RegisteredviewerJson()
        {

        }

        /// <summary>
        /// The return value is pageconfig's load result, not the query's, so the list is still
        /// built when the load fails, and a failed query still returns that load code.
        /// </summary>
        public int Getextensionslist(out extensionDetails extensionDetailslist)
        {
            int int_return = -1;
            extensionDetailslist = new extensionDetails();
            DataSet obj_ds = new DataSet();
            pageconfig obj_pageconfig = null;
            try
            {
               
                obj_pageconfig = new pageconfig();
                obj_pageconfig.db = this.obj_db;
                obj_pageconfig.loggedinuser = this.obj_loggedinuser;
                // The page configuration is loaded before the rows are read, because gettext uses
                // it to translate names of type "2015".
                int_return = obj_pageconfig.loadbyobjecttype("", "2001");

                List<extensionDetail> extensionDetailtemplate = new List<extensionDetail>() { };

                // getdoctypeds replaces obj_ds and leaves it null on failure. In that case the
                // loop is skipped and an empty list is returned.
                getdoctypeds(out obj_ds);
                if (obj_ds != null)
                {
                    if (obj_ds.Tables[0].Rows.Count > 0)
                    {
                        for (int index = 0; index < obj_ds.Tables[0].Rows.Count; index++)
                        {
                            string str_doctypename = "";
                            string str_type = "";
                            // Column 2 holds the type, column 1 the name and column 0 the id.
                            str_type = obj_ds.Tables[0].Rows[index][2].ToString();
                            if (str_type == "2015")
                            {
                                str_doctypename = obj_pageconfig.gettext(obj_ds.Tables[0].Rows[index][1].ToString());
                            }
                            else
                            {
                                str_doctypename = obj_ds.Tables[0].Rows[index][1].ToString();
                            }
                            extensionDetail templatedata = new extensionDetail();
                            templatedata.extension_id = obj_ds.Tables[0].Rows[index][0].ToString();
                            templatedata.extension_name = str_doctypename;
                            templatedata.extension_type = str_type;
                            extensionDetailtemplate.Add(templatedata);
                        }

                    }
                    // The set is released here and obj_ds is set to null just after, so the
                    // finally block does not dispose it a second time.
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                 obj_ds = null;
                // Assigned even when empty, so a successful call never leaves extensionlist null.
                extensionDetailslist.extensionlist = extensionDetailtemplate;
                extensionDetailtemplate = null;
               
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);

            }
            finally
            {
                // Disposes pageconfig on every path, including when an exception is thrown inside
                // the loop.
                if (obj_pageconfig != null)
                {
                    obj_pageconfig.Dispose();
                }
                obj_pageconfig = null;
	            if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            return int_return;
        }
        /// <summary>
        /// Fills obj_ds with the document groups and merges the content maps into it. If either
        /// query yields null, the merge is skipped. For example, a failed document-group query
        /// leaves obj_ds null even when content maps exist.
        /// </summary>
        private void getdoctypeds(out DataSet obj_ds)
        {
            obj_ds = null;

            DataSet obj_contentmapsds = null;

            contentmap obj_contentmap = null;

            documentgroup obj_documentgroup = null;

            try
            {
                obj_documentgroup = new documentgroup();

                obj_documentgroup.db = obj_db;

                obj_documentgroup.loggedinuser = obj_loggedinuser;

                obj_documentgroup.getdocumentgroupobjects(ref obj_ds);

                obj_documentgroup.Dispose();

                obj_documentgroup = null;

                obj_contentmap = new contentmap();

                obj_contentmap.db = obj_db;

                obj_contentmap.loggedinuser = obj_loggedinuser;

                obj_contentmap.getcontentmapobjects(ref obj_contentmapsds);

                if (obj_ds != null && obj_contentmapsds != null)
                {
                    // DataSet.Merge matches tables by name. A content-map table with a different
                    // name would be added as a second table, and callers read only Tables[0].
                    obj_ds.Merge(obj_contentmapsds);
                }

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                // Only the content-map set is disposed here; obj_ds goes back to the caller, who
                // clears and disposes it.
                if (obj_contentmapsds != null)
                {
                    obj_contentmapsds.Clear();
                    obj_contentmapsds.Dispose();
                }
                obj_contentmapsds = null;

                if (obj_contentmap != null)
                {
                    obj_contentmap.Dispose();
                }
                obj_contentmap = null;

                if (obj_documentgroup != null)
                {
                    obj_documentgroup.Dispose();
                }
                obj_documentgroup = null;
            }
        }
        /// <summary>
        /// Reads the extensions stored for one viewer and labels them in the same way as
        /// Getextensionslist. An empty viewer id returns -1, with extensionlist left null.
        /// </summary>
        public int Getprofileextensionlist(string str_viewerid,out extensionDetails extensionDetailslist)
        {
            int int_return = -1;
            extensionDetailslist = new extensionDetails();
           
            DataSet obj_ds = new DataSet();
            pageconfig obj_pageconfig = null;
            try
            {
                if (!string.IsNullOrEmpty(str_viewerid))
                {
                    obj_pageconfig = new pageconfig();
                    obj_pageconfig.db = this.obj_db;
                    obj_pageconfig.loggedinuser = this.obj_loggedinuser;
                    int_return = obj_pageconfig.loadbyobjecttype("", "2001");

                    // Always false here, since the enclosing block already requires a non-empty
                    // id.
                    if (string.IsNullOrEmpty(str_viewerid))
                        return int_return;
                   
                    List<extensionDetail> extensionDetailtemplate = new List<extensionDetail>() { };

                    getextensionds(str_viewerid,out obj_ds);
                    // obj_ds is null when getextensionds failed or threw, and the check guards
                    // Tables[0] against that.
                    if (obj_ds != null && obj_ds.Tables[0].Rows.Count > 0)
                    {
                        for (int index = 0; index < obj_ds.Tables[0].Rows.Count; index++)
                        {
                            string str_doctypename = "";
                            string str_type="";
                            str_type = obj_ds.Tables[0].Rows[index][2].ToString();
                           if (str_type == "2015")
                            {
                                str_doctypename = obj_pageconfig.gettext(obj_ds.Tables[0].Rows[index][1].ToString());
                            }
                            else
                            {
                                str_doctypename = obj_ds.Tables[0].Rows[index][1].ToString();
                            }
                           
                            extensionDetail templatedata = new extensionDetail();
                            templatedata.extension_id = obj_ds.Tables[0].Rows[index][0].ToString();
                            templatedata.extension_name = str_doctypename;
                            templatedata.extension_type = str_type;
                            extensionDetailtemplate.Add(templatedata);
                        }

                    }
                    extensionDetailslist.extensionlist = extensionDetailtemplate;
                    extensionDetailtemplate = null;
                }

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);

            }
            finally
            {
                if (obj_pageconfig != null)
                {
                    obj_pageconfig.Dispose();
                }
                obj_pageconfig = null;
                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;

            }
            // Returns pageconfig's load result; an empty row set does not change it.
            return int_return;
        }
        /// <summary>
        /// Leaves obj_ds null when the viewer id is empty or the query throws. Single quotes in the
        /// id are doubled, so a value such as O'Neil stays inside the string literal.
        /// </summary>
        private void getextensionds(string str_viewerid,out DataSet obj_ds)
        {
            obj_ds = null;
            string str_sqlquery = "";

            try
            {
                if (!string.IsNullOrEmpty(str_viewerid))
                {
                    str_sqlquery = "select document_id,document_name,document_type from " + obj_db.datadb + "kb_viewer_extensionlist " + obj_db.nolock + " where viewer_id='" + str_viewerid.Replace("'", "''") + "'";
                    obj_db.GetDataSet(str_sqlquery, out obj_ds);
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }

        }
        /// <summary>
        /// Replaces a viewer's extension set and enabled flag in one transaction. The order is delete
        /// all stored rows, update isenabled, then insert the selection. The return value is the
        /// result of the last statement executed.
        /// </summary>
        public int AddRegviewerExtension(RegviewerExtensions extensionUsers)
        {
            // Stays -1 and is returned when extensionUsers is null, because no statement runs.
            int int_ret = -1;
            string str_viewerid = string.Empty;
            string str_extensionid = string.Empty;
            string str_extensionname = string.Empty;
            string str_sqlquery = string.Empty;
            string str_lockingstatus = string.Empty;
            string str_extensiontype = string.Empty;
            string str_updatequery = string.Empty;
            response<RegviewerExtensions> _response = new response<RegviewerExtensions>();
            try
            {
                if (extensionUsers != null)
                {
                   str_viewerid = extensionUsers.viewerid;
                   str_lockingstatus = extensionUsers.viewername;
                    string str_toggle = extensionUsers.EnableToggle;
                    int int_toggle = 0;
                    // Only the exact lowercase "on" sets isenabled to 1; every other value, null
                    // included, gives 0.
                    if (str_toggle == "on")
                    {
                        int_toggle = 1;
                    }
                    // The delete, update and inserts below all run in this transaction, and the
                    // commit comes only after the last insert.
                    obj_db.begintran();
                    str_sqlquery = "delete from " + obj_db.datadb + "kb_viewer_extensionlist " + obj_db.rowlock + " where viewer_id='" + str_viewerid.Replace("'", "''") + "'" ;
                    // The delete's result is overwritten by the update, so only the update result
                    // decides the early exit.
                    int_ret = obj_db.Execute(str_sqlquery);
                    
                    str_updatequery = "UPDATE " + obj_db.datadb + "kb_file_viewer " + obj_db.rowlock + " SET isenabled=" + int_toggle + "where viewer_id='" + str_viewerid.Replace("'", "''") + "'";
                    int_ret = obj_db.Execute(str_updatequery);
                    // A non-zero update result returns here, before any insert. The delete above
                    // is rolled back, so the old rows stay.
                    if (int_ret != 0)
                    {
                        obj_db.rollbacktran();
                        return int_ret;
                    }
                    // An empty or null selection skips the inserts but still commits, so the
                    // viewer ends up with no stored extensions and only its flag updated.
                    if (extensionUsers.selectExtension != null && extensionUsers.selectExtension.Count > 0)
                    {
                        for (int inedex = 0; inedex < extensionUsers.selectExtension.Count; inedex ++)
                        {
                            str_extensionid = extensionUsers.selectExtension[inedex].extension_id;
                            // An id of 16 or more characters is looked up in kb_documentgroup and
                            // stored with type "2015". A shorter id, such as "abc", is stored as
                            // its own name with type "2014". Getprofileextensionlist later
                            // translates names only for type "2015".
                            if (str_extensionid.Length >= 16)
                            {
                                str_sqlquery = "select group_name from " + obj_db.datadb + "kb_documentgroup " + obj_db.nolock + "  where doc_groupid='" + str_extensionid.Replace("'", "''") + "'";
                                obj_db.GetSingleValue(str_sqlquery, 0, ref str_extensionname);
                                str_extensiontype = "2015";
                            }
                            else
                            {
                                str_extensionname = str_extensionid;
                                str_extensiontype = "2014";
                            }
                            str_sqlquery = "insert into " + obj_db.datadb + "kb_viewer_extensionlist " + obj_db.rowlock + " (viewer_id,document_id,document_name,document_type) values ('" + str_viewerid.Replace("'", "''") + "','" + str_extensionid.Replace("'", "''") + "','" + str_extensionname.Replace("'", "''") + "','" + str_extensiontype.Replace("'", "''") + "')";
                            // Each insert overwrites int_ret, so the method returns only the last
                            // insert's result. A failed earlier insert neither stops the loop nor
                            // prevents the commit.
                            int_ret = obj_db.Execute(str_sqlquery);
                        }
                    }
                    obj_db.committran();
                    
                }
               
            }
            catch (Exception ex)
            {
                // The exception is logged and int_ret is returned as it stood after the last
                // statement that completed.
                errorlogger.logerror(ex, ex.StackTrace);
            }
            finally
            {
               
            }
            return int_ret;
        }

        //Disposable code

        protected virtual void Dispose(bool disposedStatus)
        {
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    this.IsDisposed = true;
                }
            }
        }

        public virtual void Dispose()
        {
            // Runs Dispose(true) and then stops the finalizer, so the finalizer's Dispose(false)
            // runs only when Dispose was never called.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RegisteredviewerJson()
        {
            this.Dispose(false);
        }
    }
}
