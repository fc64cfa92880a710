/*
 * Builds a Solr select request for the logged-in user and sends it. ParseQuery first loads facet
 * and display-field datasets for a fixed tree through treesearchitems, then runs the user metadata
 * query. It then queries the collections the user may see behind a fixed box and turns their names
 * into an fq filter. QueryStringHelper assembles the URL parameters, and HttpJson fetches the
 * response. The db and loggedinuser properties must both be set before ParseQuery runs, because
 * every query and the Solr URL read from them. Failures at each step are logged and reported
 * through an int status.
 */
using System;
using Fendetec.Application;
using Fendetec.Security;
using Fendetec.Util;
using System.Text;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;

namespace Fendetec.Version5.Solr
{
    public class solr
    {
        #region attributes
        /// <summary>
        /// Supplies the server configuration (Solr base URL), the tenant id and query execution for
        /// every method here.
        /// </summary>
        private Fendetec.Util.karomidb obj_db;
        /// <summary>
        /// Its user_kid restricts both collection queries to the collections linked to this user.
        /// </summary>
        private Fendetec.Security.user obj_loggedinuser;
        private bool IsDisposed;

        #endregion

        #region constructor

        /// <summary>
        /// Leaves both fields null, so callers assign db and loggedinuser before calling
        /// ParseQuery.
        /// </summary>
        public solr()
            : base()
        { }


        #endregion

        #region properties

        public Fendetec.Util.karomidb db
        {
            set
            {
                obj_db = value;
            }
            get
            {
                return obj_db;
            }
        }


        public Fendetec.Security.user loggedinuser
        {
            set
            {
                obj_loggedinuser = value;
            }
            get
            {
                return obj_loggedinuser;
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// ParseQuery
        /// </summary>
        /// <returns></returns>
        public int ParseQuery()
        {
            // Each step overwrites this value, so the method returns whatever the last completed
            // step returned, and 0 once Solr has answered. An exception is logged and not rethrown.
            int returnstatus = -1;
            DataSet dsSolr = null, dsUsrCol = null, dsLoadFaceDs = null, dsLoadSearch = null;
            string cmdText = string.Empty;
            string metadata = string.Empty, treeId = string.Empty;
            string field1 = string.Empty, sortOrder = string.Empty, solrurl = string.Empty;

            try
            {
                #region parse solar based on box id

                metadata = "001VJ1V236V5X715FNPC15K0JMH7Z4";

                // Load Facet
                treeId = "001PS1T231XMTJDM8C3MHDWBD2ZNQ8";
                // The facet dataset comes back in dsSolr and the free-text display fields in
                // dsLoadFaceDs.
                returnstatus = LoadFacet(treeId, out dsSolr, out dsLoadFaceDs, out dsLoadSearch);

                // Without a facet dataset no Solr request is built, and the method returns
                // LoadFacet's status.
                if (dsSolr != null)
                {
                    // Appends a fixed core path and the select handler to the configured Solr base
                    // URL.
                    solrurl = obj_db.serverconfig.solrurl() + "/0012I4OZ4Z8GY31JY12PFTZ4/select?";
                    QueryStringHelper qshelper = new QueryStringHelper();
                    JToken respHeader = new JObject();

                    // q string
                    qshelper.Add("wt", "json");
                    // Asks for all documents with q=* and at most 50 rows per response.
                    qshelper.Add("q", "*");
                    qshelper.Add("rows", "50");

                    //load meta data
                    returnstatus = GetUserMetadata(metadata);


                    // The security CTE picks the attribute ids and rights of collections behind
                    // the box's firewall for the current tenant. The outer select keeps the
                    // collections sharing those attribute ids that are linked to the logged-in
                    // user. Values pass through SqlText before being placed inside quoted
                    // literals.
                    cmdText = "with security as (select attribute_id,security_rights from portal_collection_list inner join kb_firewall" +
                         " on portal_collection_list.collection_id=kb_firewall.collectionid and kb_firewall.boxid='" + SqlText(metadata) + "' " +
                         " and tenant_id='" + SqlText(db.tenantid) + "')" +
                        "select distinct portal_collection_list.collection_id,security.attribute_id, Portal_collection_User.user_kid,portal_collection_list.collectionname from portal_collection_list" +
                        " inner join security on portal_collection_list.attribute_id=security.attribute_id inner join Portal_collection_User on portal_collection_list.collection_id=Portal_collection_User.collection_id" +
                        " and Portal_collection_User.user_kid='" + SqlText(obj_loggedinuser.user_kid) + "'";



                    db.GetDataSet(cmdText, out dsUsrCol);

                    if (dsUsrCol != null && dsUsrCol.Tables[0].Rows.Count > 0)
                    {

                        //fq
                        field1 += "(";
                        // Every name is followed by " and "; on the final row the trailing " and "
                        // is removed and the closing bracket added. For rows A and B the filter
                        // becomes "(A and B)".
                        for (int i = 0; i < dsUsrCol.Tables[0].Rows.Count; i++)
                        {
                            if (i == 0)
                            {
                                field1 = field1 + dsUsrCol.Tables[0].Rows[i]["collectionName"] + " and ";
                            }
                            if (i > 0)
                            {
                                field1 = field1 + dsUsrCol.Tables[0].Rows[i]["collectionName"] + " and ";
                            }
                            if (i == dsUsrCol.Tables[0].Rows.Count - 1)
                            {
                                field1 = field1.Substring(0, field1.Length - " and ".Length) + ")";
                            }
                        }
                        //add fq
                        qshelper.Add("fq", field1);

                        //column sort
                        returnstatus = LoadSolrFields(dsSolr);

                        sortOrder = qshelper.ToString();

                        // Prefixes the endpoint to the query string, for example
                        // "?wt=json&q=*&rows=50&fq=(A+and+B)" for collections A and B.
                        sortOrder = solrurl + sortOrder;


                        // A failed request or a response that isn't a JToken throws here, so the
                        // catch logs it and returnstatus keeps its earlier value.
                        respHeader = (JToken)HttpJson.Get(sortOrder);

                        // returnstatus becomes 0 only if this line completes. A response without
                        // responseHeader makes SelectToken return null and Last throw, which is
                        // logged below.
                        JsonConvert.SerializeObject(Enumerable.Last(respHeader.SelectToken("responseHeader")));
                        returnstatus = 0;

                    }
                }

                #endregion

            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }


            return returnstatus;
        }

        /// <summary>
        /// LoadFacet
        /// </summary>
        /// <param name="treeId"></param>
        /// <param name="ds_facet"></param>
        /// <param name="ds_searchfields"></param>
        /// <param name="ds_searchItems"></param>
        /// <returns></returns>
        int LoadFacet(String treeId, out DataSet ds_facet, out DataSet ds_searchfields, out DataSet ds_searchItems)
        {
            int returnstatus = -1;
            // Out parameters must be assigned before any return, so all three start null and stay
            // null if a lookup throws first.
            ds_facet = null;
            ds_searchfields = null;
            ds_searchItems = null;

            string accessRights = string.Empty;

            try
            {
                //first get the context object metadata level that is mapped to the tree
                treesearchitems treesearchitem = new treesearchitems();
                // The tree search object needs the connection, user and tree id set before
                // getfacets or getfreetextdisplayfields is called.
                treesearchitem.db = obj_db;
                treesearchitem.loggedinuser = obj_loggedinuser;
                treesearchitem.treeid = treeId;

                //getting free text fields, meaning to be shown as filters or fields show in search result as column
                treesearchitem.getfacets(out ds_facet);

                treesearchitem.getfreetextdisplayfields(out ds_searchfields);

            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }
            return returnstatus;
        }


        /// <summary>
        /// LoadSolrFields
        /// </summary>
        /// <param name="ds_facet"></param>
        /// <returns></returns>
        int LoadSolrFields(DataSet ds_facet)
        {
            int returnstatus = -1;
            string whrCondition = string.Empty;
            try
            {
                // Guards against a null dataset and an empty first table before walking the rows.
                if (ds_facet != null && ds_facet.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds_facet.Tables[0].Rows.Count; i++)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }
            return returnstatus;
        }

        int GetUserMetadata(string boxId)
        {
            int returnstatus = -1;
            string cmdText = string.Empty;

            DataSet ds = null;

            try
            {
                // The metadatasecurity CTE finds collections behind the box's firewall for the
                // tenant. The collection CTE adds their classification ids through
                // metadata_collections on attribute_id. The final select keeps only collections
                // linked to the logged-in user. Each table name is prefixed with obj_db.datadb and
                // followed by obj_db.nolock.
                cmdText = "with metadatasecurity as (select portal_collection_list.collectionname,portal_collection_list.collectiontypeid, portal_collection_list.collection_id, attribute_id,security_rights from " + obj_db.datadb + "portal_collection_list " + obj_db.nolock +
                           " inner join " + obj_db.datadb + "kb_firewall " + obj_db.nolock + " on portal_collection_list.collection_id=kb_firewall.collectionid and kb_firewall.boxid='" + SqlText(boxId) + "'" +
                           " and tenant_id='" + SqlText(obj_db.tenantid) + "')," +
                           "collection as(select distinct metadata_collections.classificationid ,metadatasecurity.collectionname,metadatasecurity.collection_id,metadatasecurity.collectiontypeid,metadatasecurity.attribute_id " +
                           "from " + obj_db.datadb + "metadata_collections " + obj_db.nolock + " inner join metadatasecurity on metadatasecurity.attribute_id= metadata_collections.attribute_id) " +
                           "select distinct collection.classificationid, portal_collection_list.collection_id ,collection.attribute_id, Portal_collection_User.user_kid,portal_collection_list.collectionname,portal_collection_list.collectiontypeid" +
                           " from " + obj_db.datadb + "portal_collection_list " + obj_db.nolock + " inner join collection " +
                           " on portal_collection_list.attribute_id=collection.attribute_id inner join Portal_collection_User on" +
                           " portal_collection_list.collection_id=Portal_collection_User.collection_id and Portal_collection_User.user_kid='" + SqlText(obj_loggedinuser.user_kid) + "'";

                obj_db.GetDataSet(cmdText, out ds);
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }

            return returnstatus;
        }

        static string SqlText(object value)
        {
            string text = Convert.ToString(value);
            // Doubles single quotes so the text can sit inside a quoted SQL literal, for example
            // O'Brien becomes O''Brien. Convert.ToString turns a null object into an empty string.
            return text == null ? null : text.Replace("'", "''");
        }
        #endregion
    }

    #region QueryStringHelper
    public class QueryStringHelper
    {
        /// <summary>
        /// Holds the whole query string, including its leading '?'.
        /// </summary>
        StringBuilder buf = new StringBuilder();
        public void Add(string key, string val)
        {

            // The first parameter starts with '?' and every later one with '&'.
            string qs = buf.Length == 0 ? "?" : "&";
            // Values containing a brace are appended unencoded. Other values are URL-encoded, so
            // "(A and B)" becomes "(A+and+B)".
            if (val.Contains("{") || val.Contains("}"))
            {
                buf.AppendFormat("{0}{1}={2}", qs, HttpUtility.UrlEncode(key), val);

            }
            else
            {
                buf.AppendFormat("{0}{1}={2}", qs, HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(val));
            }
            
        }
        public void Append(string key, string val)
        {

            // Unlike Add, always URL-encodes the value, braces included.
            string qs = buf.Length == 0 ? "?" : "&";
            buf.AppendFormat("{0}{1}={2}", qs, HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(val));
        }

        public void Remove(string key, string val)
        {
            // Matches the literal key=encoded-value text with the key unencoded, and leaves the
            // preceding '?' or '&' in place.
            buf.Replace(key + "=" + HttpUtility.UrlEncode(val), "");
        }

        public void Replace(string key, string val, string newval)
        {
            // Swaps every occurrence of key=old value for key=new value, with both values
            // URL-encoded.
            buf.Replace(
            key + "=" + HttpUtility.UrlEncode(val),
            key + "=" + HttpUtility.UrlEncode(newval)
            );
        }
        public override string ToString()
        {
            return buf.ToString();
        }

    }

    #endregion QueryStringHelper
}
