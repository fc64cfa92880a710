using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>
    /// A rendition (kb_rendition): which output of a convertor users of an access level (2016 read, 2017 write, 2018
    /// modify, 2019 full control) get for files of a document type, and in which viewer; rendition_type 35 holds
    /// everywhere, 36 in a repository, 37 in a box. Its configuration (kb_rendition_config) gives, for each event
    /// (3 view, 22 download, 35 share), the content it takes and the content it gives.
    /// </summary>
    public class rendition : IDisposable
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
        public string id { get { return obj_row == null ? null : obj_row["rendition_id"].ToString(); } }
        #endregion properties

        #region methods
        /// <summary>Loads the tenant's rendition; -1 when it has none of that id.</summary>
        public int load(string str_renditionid)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select rendition_id, rendition_name from " + obj_db.datadb + "kb_rendition" + obj_db.nolock + "where rendition_id=@p0 and tenant_id=@p1", out obj_ds, str_renditionid, obj_db.tenantid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return == 0 && obj_row == null ? -1 : int_return;
        }

        /// <summary>Adds a rendition; 8001 when the tenant has a rendition of that name. str_renditionid is the new one's id.</summary>
        public int add(string str_renditionname, string str_documentid, string str_documenttype, string str_convertorid, string str_useraccesstype, string str_viewerid, int int_renditiontype, string str_repositoryid, string str_boxid, ref string str_renditionid)
        {
            string str_count = "";
            int int_return = obj_db.GetSingleValue("select count(*) from " + obj_db.datadb + "kb_rendition" + obj_db.nolock + "where rendition_name=@p0 and tenant_id=@p1", 0, ref str_count, str_renditionname, obj_db.tenantid);
            if (int_return == 0 && str_count != "0")
            {
                return 8001;
            }
            if (int_return == 0)
            {
                str_renditionid = glbfunctions.getuniquenumber("RENDITION");
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_rendition (rendition_id, rendition_name, document_id, document_type, rendition_type, convertor_id, useraccesstype, viewer_id, repository_id, box_id, tenant_id) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                    str_renditionid, str_renditionname, str_documentid, str_documenttype, int_renditiontype, str_convertorid, str_useraccesstype, str_viewerid, str_repositoryid, str_boxid, obj_db.tenantid);
            }
            return int_return;
        }

        /// <summary>Replaces every setting of the loaded rendition.</summary>
        public int edit(string str_renditionname, string str_documentid, string str_documenttype, int int_renditiontype, string str_convertorid, string str_useraccesstype, string str_viewerid, string str_repositoryid, string str_boxid)
        {
            if (!ifexists)
            {
                return -1;
            }
            return obj_db.Execute("update " + obj_db.datadb + "kb_rendition set rendition_name=@p0, document_id=@p1, document_type=@p2, rendition_type=@p3, convertor_id=@p4, useraccesstype=@p5, viewer_id=@p6, repository_id=@p7, box_id=@p8 where rendition_id=@p9",
                str_renditionname, str_documentid, str_documenttype, int_renditiontype, str_convertorid, str_useraccesstype, str_viewerid, str_repositoryid, str_boxid, id);
        }

        /// <summary>Sets what the loaded rendition takes (int_input) and gives (int_output) on event str_eventid.</summary>
        public int addrenditionconfig(string str_eventid, int int_input, int int_output)
        {
            if (!ifexists)
            {
                return -1;
            }
            int int_return = obj_db.Execute("delete from " + obj_db.datadb + "kb_rendition_config where rendition_id=@p0 and event_id=@p1", id, str_eventid);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_rendition_config (rendition_id, event_id, inputcontent, outputcontent) values (@p0, @p1, @p2, @p3)", id, str_eventid, int_input, int_output);
            }
            return int_return;
        }

        /// <summary>As addrenditionconfig: the event's configuration is replaced, or made when it has none.</summary>
        public int editrenditionconfig(string str_eventid, int int_input, int int_output)
        {
            return addrenditionconfig(str_eventid, int_input, int_output);
        }

        /// <summary>Deletes the loaded rendition with its configuration.</summary>
        public int delete()
        {
            if (!ifexists)
            {
                return -1;
            }
            int int_return = obj_db.Execute("delete from " + obj_db.datadb + "kb_rendition_config where rendition_id=@p0", id);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("delete from " + obj_db.datadb + "kb_rendition where rendition_id=@p0", id);
            }
            if (int_return == 0)
            {
                obj_row = null;
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
