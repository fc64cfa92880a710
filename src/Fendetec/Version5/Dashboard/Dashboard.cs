/*
 * Lists the workflow definitions linked to an application's versions for which the logged-in user
 * has matching security entries, reading them with one SQL query through the caller-supplied
 * karomidb. Callers set db and loggedinuser before calling GetNewDefintion. Each row becomes a
 * NewDefinitions pair of id and name. Dispose only marks a flag.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Fendetec.Util;
using Fendetec.Security;
using System.Collections.Generic;

namespace Fendetec.Version5.Dashboard
{
    public class DashBoard : IDisposable
    {
        /// <summary>
        /// Handle behind db; the method below uses both names for it.
        /// </summary>
        karomidb obj_db;
        /// <summary>
        /// User whose user_kid restricts the portal_objectsecurity rows.
        /// </summary>
        user obj_loggedinuser;
        public DashBoard()
        {

        }


        public karomidb db
        {
            get
            {
                return obj_db;
            }
            set
            {
                obj_db = value;
            }
        }

        public user loggedinuser
        {
            get
            {
                return obj_loggedinuser;
            }
            set
            {
                obj_loggedinuser = value;
            }
        }


        /// <summary>
        /// Joins the application's versions to their linked data and keeps links that match a
        /// wf_definition. It then keeps only definitions whose appl_security entry has Primary_perm
        /// '2' or '3' and whose security instance appears in portal_objectsecurity for the current
        /// user. distinct collapses a definition linked from several versions into one row, and the
        /// results are ordered by name. applId and user_kid have their quotes doubled, and null
        /// becomes an empty string. The list is created before the query, so on failure it is
        /// empty, not null.
        /// </summary>
        public int GetNewDefintion(string applId, out List<NewDefinitions> definitionDetails)
        {
            int retVal = -1;
            definitionDetails = new List<NewDefinitions>();
            DataSet objDs = new DataSet();

            try
            {
               
                string strSQL = " select distinct wf_definition.definition_id as definitionId,wf_definition.definition_name as definitionName from " + obj_db.datadb + "appl_version" + obj_db.nolock
                              + "inner join " + obj_db.datadb + "appl_link_data " + obj_db.nolock + "   on appl_version.appl_id = '" + (applId ?? string.Empty).Replace("'", "''") + "' and "
                              + " appl_version.version_id = appl_link_data.version_id "
                              + " inner join " + obj_db.datadb + "wf_definition " + obj_db.nolock + " on appl_link_data.link_data = wf_definition.definition_id "
                              + " inner join " + obj_db.datadb + "appl_security " + obj_db.nolock + " on appl_security.object_id = wf_definition.definition_id "
                              + "  inner join " + obj_db.datadb + "portal_objectsecurity  " + obj_db.nolock + " on appl_security.object_id = portal_objectsecurity.objectid  "
                              + "  and portal_objectsecurity.user_kid = '" + (loggedinuser.user_kid ?? string.Empty).Replace("'", "''") + "'  and appl_security.Primary_perm in ('2','3') and appl_security.Security_id= portal_objectsecurity.instance_id "
                              + " order by definitionName ";
                retVal = db.GetDataSet(strSQL, out objDs);
                if (retVal == (int)errorval.returnval.success)
                {
                    if (objDs != null && objDs.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in objDs.Tables[0].Rows)
                        {
                            NewDefinitions definitionDetail = new NewDefinitions();
                            definitionDetail.definitionId = dr["definitionId"].ToString();
                            definitionDetail.definitionName = dr["definitionName"].ToString();
                            definitionDetails.Add(definitionDetail);
                            definitionDetail = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                errorlogger.logerror(ex);
            }
            finally
            {
                objDs.Dispose();
                objDs.Clear();
                objDs = null;
            }

            return retVal;
        }

        /// <summary>
        /// Only sets IsDisposed; the db and user are not released here.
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
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~DashBoard()
        {
            Dispose(false);
        }

        #region Declarations
        private bool IsDisposed = false;
        #endregion
    }

    /// <summary>
    /// One workflow definition's id and name, as returned by GetNewDefintion.
    /// </summary>
    public class NewDefinitions
    {
        public string definitionId { get; set; }

        public string definitionName { get; set; }

    }
}
