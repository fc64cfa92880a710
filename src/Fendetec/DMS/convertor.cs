/*
 * Holds one tenant's kb_convertor row and adds, edits or deletes convertors. Each query uses
 * obj_db.tenantid, so db must be set first. load turns "query ran, no row" into -1. add rejects a
 * name the tenant already uses, inserts the convertor and then reloads, so the object ends up
 * holding the new row. edit and delete need a prior successful load; edit reloads afterwards and
 * delete clears the held row.
 */
using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>
    /// A convertor (kb_convertor): on an event, files of a document type (2014 an extension, 2015 a document group)
    /// of an asset type go through an asset processor with a profile; convertor_type 35 holds everywhere, 36 in a
    /// repository, 37 in a box.
    /// </summary>
    public class convertor : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private DataRow obj_row;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return obj_row != null; } }
        public string id { get { return obj_row == null ? null : obj_row["convertor_id"].ToString(); } }
        #endregion properties

        #region methods
        /// <summary>Loads the tenant's convertor; -1 when it has none of that id.</summary>
        public int load(string str_convertorid)
        {
            DataSet obj_ds = null;
            obj_row = null;
            // Only convertor_id and convertor_name are selected, and only id is exposed.
            int int_return = obj_db.GetDataSet("select convertor_id, convertor_name from " + obj_db.datadb + "kb_convertor" + obj_db.nolock + "where convertor_id=@p0 and tenant_id=@p1", out obj_ds, str_convertorid, obj_db.tenantid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            // A query failure returns its own code, a query with no matching row returns -1, and a
            // found row returns 0.
            return int_return == 0 && obj_row == null ? -1 : int_return;
        }

        /// <summary>Adds a convertor; 9001 when the tenant has a convertor of that name. str_message tells the outcome.</summary>
        public int add(string str_convertorname, string str_documentid, string str_documenttype, string str_processorid, string str_profileid, string str_assettypeid, string str_eventid, int int_convertortype, string str_repositoryid, string str_boxid, out string str_message)
        {
            string str_count = "";
            // The count comes back as a string and is compared with "0".
            int int_return = obj_db.GetSingleValue("select count(*) from " + obj_db.datadb + "kb_convertor" + obj_db.nolock + "where convertor_name=@p0 and tenant_id=@p1", 0, ref str_count, str_convertorname, obj_db.tenantid);
            // If the count query fails, int_return is non-zero: the duplicate check is skipped,
            // the insert is skipped too, and the message becomes "CONVERTOR_ADD_ERROR".
            if (int_return == 0 && str_count != "0")
            {
                str_message = "CONVERTOR_ALREADYEXISTS";
                // 9001 differs from -1, so a caller can tell a duplicate name from a failure.
                // str_message is an out parameter and is set on every path.
                return 9001;
            }
            string str_convertorid = glbfunctions.getuniquenumber("CONVERTOR");
            if (int_return == 0)
            {
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_convertor (convertor_id, convertor_name, document_id, document_type, processor_id, profile_id, assettype_id, event_id, convertor_type, repository_id, box_id, tenant_id) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                    str_convertorid, str_convertorname, str_documentid, str_documenttype, str_processorid, str_profileid, str_assettypeid, str_eventid, int_convertortype, str_repositoryid, str_boxid, obj_db.tenantid);
            }
            // The message reflects the insert alone: if the insert succeeds but the reload fails,
            // it still reads "CONVERTOR_ADD_SUCCESS" while load's code is returned.
            str_message = int_return == 0 ? "CONVERTOR_ADD_SUCCESS" : "CONVERTOR_ADD_ERROR";
            return int_return == 0 ? load(str_convertorid) : int_return;
        }

        /// <summary>Replaces every setting of convertor str_convertorid, which load found.</summary>
        public int edit(string str_convertorid, string str_convertorname, string str_documentid, string str_documenttype, string str_processorid, string str_profileid, string str_assettypeid, string str_eventid, int int_convertortype, string str_repositoryid, string str_boxid)
        {
            // A loaded row is required, but the update and the reload use the str_convertorid
            // argument, so after edit the object holds that convertor.
            if (!ifexists)
            {
                return -1;
            }
            // Every setting column is overwritten, while tenant_id is left as it is.
            int int_return = obj_db.Execute("update " + obj_db.datadb + "kb_convertor set convertor_name=@p0, document_id=@p1, document_type=@p2, processor_id=@p3, profile_id=@p4, assettype_id=@p5, event_id=@p6, convertor_type=@p7, repository_id=@p8, box_id=@p9 where convertor_id=@p10",
                str_convertorname, str_documentid, str_documenttype, str_processorid, str_profileid, str_assettypeid, str_eventid, int_convertortype, str_repositoryid, str_boxid, str_convertorid);
            return int_return == 0 ? load(str_convertorid) : int_return;
        }

        public int delete()
        {
            if (!ifexists)
            {
                return -1;
            }
            // The id of the loaded row is deleted, not one passed in.
            int int_return = obj_db.Execute("delete from " + obj_db.datadb + "kb_convertor where convertor_id=@p0", id);
            if (int_return == 0)
            {
                // With the row cleared, ifexists is false, so a second delete returns -1 without
                // running a query.
                obj_row = null;
            }
            return int_return;
        }

        public void Dispose()
        {
            // After Dispose no method can query again, because obj_db is null.
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
