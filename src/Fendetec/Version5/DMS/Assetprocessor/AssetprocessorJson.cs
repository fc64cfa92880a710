/*
 * Builds and saves the input list of an asset processor. It reads a combined catalogue of document
 * groups and content-map objects, reads the inputs saved for one processor in
 * kb_assetprocessor_inputlist, and replaces those saved inputs. Both read methods share one
 * pattern: load a Global.pageconfig for object type "2001", fetch a DataSet, and turn each row of
 * its first table into an assetextensionDetail, passing the names of type "2015" rows through the
 * page config's gettext. The db and loggedinuser properties must be set before any call, because
 * every helper object and every SQL statement takes them from these fields. Errors are logged
 * through errorlogger rather than thrown, so callers see them only through the returned code or
 * the contents of the out list.
 */
using System;
using System.Data;
using Fendetec.Security;
using Fendetec.Util;
using System.Collections.Generic;


namespace Fendetec.Version5.DMS.Assetprocessor
{
        public class AssetprocessorJson
        {
            /// <summary>
            /// Connection wrapper used for direct SQL (the datadb prefix and the nolock/rowlock
            /// hints) and handed to each helper object this class creates.
            /// </summary>
            private karomidb obj_db;
            private user obj_loggedinuser;
            /// <summary>
            /// Set only by Dispose(true) and read only by Dispose(bool).
            /// </summary>
            private bool IsDisposed;

            public AssetprocessorJson()
            {
            }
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

        /// <summary>
        /// Returns the value from loadbyobjecttype, or -1 if an exception occurs before that call.
        /// The out parameter is always a new assetextensionDetails, but its extensionlist is
        /// assigned only when the whole loop completes without an exception.
        /// </summary>
        public int Getextensionslist(out assetextensionDetails extensionDetailslist)
        {
            int int_ret = -1;
            Global.pageconfig obj_pagecnfg = null;
            extensionDetailslist = new assetextensionDetails();
            DataSet obj_ds = new DataSet();
            try
            {
                obj_pagecnfg = new Global.pageconfig();
                obj_pagecnfg.db = this.obj_db;
                obj_pagecnfg.loggedinuser = this.obj_loggedinuser;
                
                    // The list is built whatever this call returns; its result is only passed back
                    // to the caller.
                    int_ret = obj_pagecnfg.loadbyobjecttype("", "2001");
              

                List<assetextensionDetail> extensionslist = new List<assetextensionDetail>();
                // getdoctypeds replaces the DataSet created above with its own result, which is
                // null when its first lookup fails.
                getdoctypeds(out obj_ds);
                if (obj_ds != null)
                {
                    if (obj_ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < obj_ds.Tables[0].Rows.Count; i++)
                        {
                            string assetmgpcrtypetext = "";
                            string typeid = "";
                            // Columns are read by position (0 id, 1 name, 2 type), so the first
                            // table of the merged set must keep that order.
                            typeid = obj_ds.Tables[0].Rows[i][2].ToString();
                            // Rows of type "2015" hold a key that gettext resolves through the
                            // page config loaded above; other rows keep column 1 as it is. For
                            // example, a row ("x1","Reports","2014") becomes name "Reports" with
                            // type "2014".
                            if (typeid == "2015")
                            {
                                assetmgpcrtypetext = obj_pagecnfg.gettext(obj_ds.Tables[0].Rows[i][1].ToString());
                            }
                            else
                            {
                                assetmgpcrtypetext = obj_ds.Tables[0].Rows[i][1].ToString();
                            }
                            assetextensionDetail extensiondetail = new assetextensionDetail();
                            extensiondetail.extension_id = obj_ds.Tables[0].Rows[i][0].ToString();
                            extensiondetail.extension_name = assetmgpcrtypetext;
                            extensiondetail.extension_type = typeid;
                            extensionslist.Add(extensiondetail);
                        }
                    }
                }
                extensionDetailslist.extensionlist = extensionslist;
                extensionslist = null;
            }

            catch (Exception e)
            {
                errorlogger.logerror(e);
            }
            finally
            {
                // Runs on both the success and the exception paths, so the page config and the
                // DataSet are released either way.
                if (obj_pagecnfg != null)
                {
                    obj_pagecnfg.Dispose();
                }
                obj_pagecnfg = null;

                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            return int_ret;
        }

        /// <summary>
        /// Fills obj_ds with document group objects and then merges content map objects into it.
        /// Each helper is disposed right after its query and set to null, so the finally block
        /// disposes only a helper left open by an exception.
        /// </summary>
        private void getdoctypeds(out DataSet obj_ds)
        {
            obj_ds = null;
            DataSet ds = null;
            Fendetec.DMS.contentmap obj_contentmap = null;
            Fendetec.DMS.documentgroup obj_docgrp = null;
            try
            {
                obj_docgrp = new Fendetec.DMS.documentgroup();
                obj_docgrp.db = this.obj_db;
                obj_docgrp.loggedinuser = this.obj_loggedinuser;
                obj_docgrp.getdocumentgroupobjects(ref obj_ds);

                obj_docgrp.Dispose();
                obj_docgrp = null;
                
                obj_contentmap = new Fendetec.DMS.contentmap();
                obj_contentmap.db = this.obj_db;
                obj_contentmap.loggedinuser = this.obj_loggedinuser;
                obj_contentmap.getcontentmapobjects(ref ds);

                obj_contentmap.Dispose();
                obj_contentmap = null;

                // DataSet.Merge matches tables by name, so content map rows join the document
                // group table only when both use the same table name. If the document group query
                // gave null, the result stays null and the content map data is dropped.
                if (obj_ds != null && ds != null)
                {
                    obj_ds.Merge(ds);
                }
                // Released here and nulled so that the finally block does not dispose it a second
                // time.
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
                ds = null;
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
            }
            finally
            {
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
                ds = null;
                if (obj_contentmap != null)
                {
                    obj_contentmap.Dispose();
                }
                obj_contentmap = null;
                if (obj_docgrp != null)
                {
                    obj_docgrp.Dispose();
                }
                obj_docgrp = null;
            }
        }

        /// <summary>
        /// Maps rows the same way as Getextensionslist, but over the inputs saved for one
        /// processor. str_viewerid is used as the processor id.
        /// </summary>
        public int GetAssetprocessorextensionlist(string str_viewerid,out assetextensionDetails extensionDetailslist)
        {
            int int_ret = -1;
            Global.pageconfig obj_pagecnfg = null;
            extensionDetailslist = new assetextensionDetails();
            DataSet obj_ds = new DataSet();
            try
            {
                obj_pagecnfg = new Global.pageconfig();
                obj_pagecnfg.db = this.obj_db;
                obj_pagecnfg.loggedinuser = this.obj_loggedinuser;

                // This result becomes the method's return value. It is -1 only if an exception
                // occurs before the call.
                int_ret = obj_pagecnfg.loadbyobjecttype("", "2001");


                List<assetextensionDetail> extensionslist = new List<assetextensionDetail>();

                getextensionds(str_viewerid, out obj_ds);
                if (obj_ds != null)
                {
                    if (obj_ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < obj_ds.Tables[0].Rows.Count; i++)
                        {
                            string assetmgpcrtypetext = "";
                            string typeid = "";
                            typeid = obj_ds.Tables[0].Rows[i][2].ToString();
                            if (typeid == "2015")
                            {
                                assetmgpcrtypetext = obj_pagecnfg.gettext(obj_ds.Tables[0].Rows[i][1].ToString());
                            }
                            else {
                                assetmgpcrtypetext= obj_ds.Tables[0].Rows[i][1].ToString();
                            }
                           assetextensionDetail extensiondetail = new assetextensionDetail();
                            extensiondetail.extension_id = obj_ds.Tables[0].Rows[i][0].ToString();
                            extensiondetail.extension_name = assetmgpcrtypetext;
                            extensiondetail.extension_type = typeid;
                            extensionslist.Add(extensiondetail);
                        }
                    }
                    // Disposed inside try and set to null, so the finally block skips it on the
                    // normal path.
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
                extensionDetailslist.extensionlist = extensionslist;
                extensionslist = null;
            }

            catch (Exception e)
            {
                errorlogger.logerror(e);
            }
            finally
            {
                if (obj_pagecnfg != null)
                {
                    obj_pagecnfg.Dispose();
                }
                obj_pagecnfg = null;

                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            return int_ret;
        }

        private void getextensionds (string str_processorid, out DataSet obj_ds)
        {

            obj_ds = null;

            string str_sql = "";

            try
            {
                // Single quotes in the id are doubled so they stay inside the SQL string literal.
                // The column order matches positions 0, 1 and 2 read by the caller.
                str_sql = "select document_id,document_name,document_type from " + obj_db.datadb + "kb_assetprocessor_inputlist " + obj_db.nolock + " where processor_id='" + str_processorid.Replace("'", "''") + "'";
                obj_db.GetDataSet(str_sql, out obj_ds);
            }
            catch (Exception e)
            {
                errorlogger.logerror(e);
            }
        }

        /// <summary>
        /// Replaces all inputs of a processor: it deletes the processor's rows, then inserts one
        /// row per entry of selectExtension. Returns -1 for a null argument or an exception.
        /// Otherwise it returns the first nonzero Execute result, or 0 when every statement returns
        /// 0, including the case with no entries.
        /// </summary>
        public int AddAssetprocessorExtension(AssetprocessorExtensions extensionUsers)
        {
            int int_ret = -1;
            string str_sql = string.Empty;
            string processorid = string.Empty;
            string processorname = string.Empty;
            string str_extensionid = string.Empty;
            string str_extensionname = string.Empty;
            string str_extensiontype = string.Empty;

            try
            {
                if (extensionUsers != null)
                {
                    processorid = extensionUsers.processorid;
                    processorname = extensionUsers.processorname;
                    str_sql = "delete from " + this.obj_db.datadb + "kb_assetprocessor_inputlist " + this.obj_db.rowlock + " where processor_id='" + processorid.Replace("'", "''") + "'";
                    int_ret = this.obj_db.Execute(str_sql);
                    // A nonzero delete result ends the method before any insert is attempted.
                    if (int_ret != 0)
                    {
                        return int_ret;
                    }
                    if (extensionUsers.selectExtension != null)
                    {
                        if (extensionUsers.selectExtension.Count > 0)
                        {
                            for (int i = 0; i < extensionUsers.selectExtension.Count; i++)
                            {
                                str_extensionid = extensionUsers.selectExtension[i].extension_id;
                                // The id length chooses the row kind. A 16-character id is looked
                                // up as doc_groupid in kb_documentgroup, takes group_name as its
                                // name and gets type "2015". An id such as "pdf" keeps itself as
                                // its name and gets type "2014".
                                if (str_extensionid.Length >= 16)
                                {
                                    str_sql = "select group_name from " + this.obj_db.datadb + "kb_documentgroup " + this.obj_db.nolock + "  where doc_groupid='" + str_extensionid.Replace("'", "''") + "'";
                                    this.obj_db.GetSingleValue(str_sql, 0, ref str_extensionname);
                                    str_extensiontype = "2015";
                                }
                                else
                                {
                                    str_extensionname = str_extensionid;
                                    str_extensiontype = "2014";
                                }
                                str_sql = "insert into " + this.obj_db.datadb + "kb_assetprocessor_inputlist " + this.obj_db.rowlock
                                       + " (processor_id,document_id,document_name,document_type) values ('" + processorid.Replace("'", "''") + "',"
                                       + "'" + str_extensionid.Replace("'", "''") + "','" + str_extensionname.Replace("'", "''") + "','" + str_extensiontype.Replace("'", "''") + "')";
                                int_ret = this.obj_db.Execute(str_sql);
                                // The first failing insert ends the loop. Rows inserted for
                                // earlier entries remain in the table.
                                if (int_ret != 0)
                                {
                                    return int_ret;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Resetting to -1 makes the caller see a failure even when the last Execute had
                // returned 0.
                errorlogger.logerror(e, e.StackTrace);
                int_ret = -1;
            }
            finally
            {

            }
            return int_ret;
        }


        /// <summary>
        /// Only a call with true marks the instance disposed. No resources are released here.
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
            /// Calls Dispose(false), which leaves IsDisposed unchanged.
            /// </summary>
            ~AssetprocessorJson()
            {
                Dispose(false);
            }

        /// <summary>
        /// After Dispose(true), SuppressFinalize keeps the finalizer from running for this object.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
