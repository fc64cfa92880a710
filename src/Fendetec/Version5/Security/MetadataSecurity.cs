/*
 * Stores and reads access rules for an object in two tables: kb_dmssecurity holds one header row
 * per rule with its primary and extended permission numbers, and kb_dmssecurity_list holds the
 * entities the rule applies to, either a user or one or more collections. addobject_rights parses
 * an items/item XML list and replaces the object's rules inside one transaction.
 * dms_getsetsecurityxml rebuilds the same XML shape from the tables. The db and loggedinuser
 * properties must be set before any query method runs, because the SQL is built from the db
 * object's prefixes, lock hints and tenant id and is run through it, and several queries read the
 * user's id. The remaining methods look up rule ids, the collections in a rule, and the extended
 * permission a user gets for a box.
 */
using System;

namespace Fendetec.Version5.Security
{
    public class MetadataSecurity
    {
        /// <summary>
        /// Database access object that every query method builds its SQL from and runs it through;
        /// it is set to null by Dispose(true), so the instance must not be used after that.
        /// </summary>
        private Fendetec.Util.karomidb obj_db;
        /// <summary>
        /// Logged-in user whose user_kid feeds the security id generator and filters several
        /// queries by collection membership.
        /// </summary>
        private Fendetec.Security.user obj_user;
        /// <summary>
        /// Cache of collection attribute rows for the tenant. loadparameterds fills it on first use
        /// and nothing clears it, so it lives as long as the instance.
        /// </summary>
        private System.Data.DataSet obj_allparamdataset;
        public MetadataSecurity()
        {
        }

        /// <summary>
        /// Must be assigned before any method that queries, because those methods dereference it
        /// without a null check.
        /// </summary>
        public Fendetec.Util.karomidb db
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

        public Fendetec.Artwork.response<applSecurity> LoadDMSSecurity(applSecurity data)
        {
            Fendetec.Artwork.response<applSecurity> obj_resp = new Fendetec.Artwork.response<applSecurity>();
            applSecurity obj_data = new applSecurity();
            try
            {

            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }
            return obj_resp;
        }
        /// <summary>
        /// Needed by addobject_rights for id generation, and by GetNonMetadataSecurityCollection
        /// and GetAllCollectionDetailsInMC for filtering by user.
        /// </summary>
        public Fendetec.Security.user loggedinuser
        {
            get
            {
                return obj_user;
            }
            set
            {
                obj_user = value;
            }
        }
        /// <summary>
        /// Columns read into the attribute cache; addobject_rights uses only attributename from
        /// these rows.
        /// </summary>
        public string selectedcolumns
        {
            get
            {
                return "attribute_id,attributename,collectiontypeid,created_by,created_date,displayname ";
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for example
        /// O'Neil becomes O''Neil. Null stays null, and null concatenates into the SQL as an empty
        /// string.
        /// </summary>
        private static string sqlescape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Loads the attribute cache only while it is null, so repeated calls on the same instance
        /// cost no further queries.
        /// </summary>
        private void loadparameterds()
        {
            if (obj_allparamdataset == null)
            {
                string str_sql = "";
                // Takes rows for the current tenant plus the shared 'ALL' rows, sorted by
                // attributename, which fixes the order in which addobject_rights checks item
                // attributes.
                str_sql = "select " + selectedcolumns + " from " + obj_db.defaultdb + "portal_collection_attribute_master portal_collection_attribute_master " + obj_db.nolock + " where tenant_id in ('" + obj_db.tenantid + "','ALL') order by attributename";
                obj_db.GetDataSet(str_sql, out obj_allparamdataset);
            }
        }

        /// <summary>
        /// delete security rights for an object(dms,searchspace)
        /// </summary>
        /// <param name="str_objectid">object Id(folderId,documentid,searchspaceid)</param>
        /// <param name="str_objecttype">object Type</param>
        /// <returns>return 0 for success and <0 for failure</returns>
        public int deleteobjectrights(string str_objectid, string str_objecttype)
        {
            int i_retvalue = 0;
            // List rows must be deleted first because they are found through the headers' security
            // ids; if the headers went first, the subquery would match nothing and the list rows
            // would be left behind.
            string str_sql = "delete from " + obj_db.datadb + "kb_dmssecurity_list " + obj_db.rowlock + " where security_id in (select security_id from " + obj_db.datadb + "kb_dmssecurity " + obj_db.nolock + " where tenant_id='" + obj_db.tenantid + "' and object_id='" + sqlescape(str_objectid) + "' and object_type='" + sqlescape(str_objecttype) + "')";
            i_retvalue = obj_db.Execute(str_sql);
            // A nonzero Execute result is returned at once, so the header delete is skipped when
            // the list delete fails.
            if (i_retvalue != 0)
            {
                return i_retvalue;
            }
            str_sql = "delete from " + obj_db.datadb + "kb_dmssecurity " + obj_db.rowlock + " where tenant_id='" + obj_db.tenantid + "' and object_id='" + sqlescape(str_objectid) + "' and object_type='" + sqlescape(str_objecttype) + "'";
            i_retvalue = obj_db.Execute(str_sql);
            return i_retvalue;
        }
        /// <summary>
        /// add right for objects.
        /// </summary>
        /// <param name="str_xml">security xml</param>
        /// <param name="str_objectid">object Id</param>
        /// <param name="str_objecttype">object type</param>
        /// <returns>return 0 for success and <0 for failure</returns>
        public int addobject_rights(string str_xml, string str_objectid, string str_objecttype)
        {
            int i_retvalue = 0;
            string str_sql = "";
            string str_type = "";
            string str_exrname = "";
            string str_isdefault = "";

            System.Xml.XmlNode obj_node;
            System.Xml.XmlNodeList obj_nodelist;
            string str_security = "";
            int i_security;
            string str_deny = "";

            // XmlDataDocument derives from XmlDocument and is used here only for LoadXml and
            // SelectNodes.
            System.Xml.XmlDocument obj_doc = new System.Xml.XmlDataDocument();

            string str_keycol = string.Empty;
            int i_extsecurity;

            try
            {
                //load parameter ds1
                loadparameterds();
                // The thrown exception is caught below, which sets the result to -1.
                if (string.IsNullOrWhiteSpace(str_xml))
                {
                    throw (new Exception("Passed Security XML is Empty"));
                }
                obj_doc.LoadXml(str_xml);
                // Expects a root items element with item children. An XML string with any other
                // shape gives an empty list, so the object's existing rights are deleted and the
                // empty state is committed.
                obj_nodelist = obj_doc.SelectNodes("items/item");

                // delete existing rights, in one transaction with the new ones
                obj_db.begintran();
                i_retvalue = deleteobjectrights(str_objectid, str_objecttype);
                if (i_retvalue != 0)
                {
                    // An early return still runs the finally block, which rolls back because the
                    // value is nonzero.
                    return i_retvalue;
                }
                //main logic loop  for each node
                if (obj_nodelist.Count > 0)
                {
                    for (int icount = 0; icount < obj_nodelist.Count; icount++)
                    {
                        obj_node = obj_nodelist.Item(icount);

                        //create new no for security id
                        string str_securityid = Fendetec.Util.glbfunctions.getuniquenumber(obj_user.user_kid);

                        //get type, value, rights from xml
                        Fendetec.Util.xmlutil.getattribute(null, obj_node, "type", ref str_type);
                        Fendetec.Util.xmlutil.getattribute(null, obj_node, "value", ref str_exrname);
                        Fendetec.Util.xmlutil.getattribute(null, obj_node, "tab_user_isdefault", ref str_isdefault);
                        Fendetec.Util.xmlutil.getattribute(null, obj_node, "security", ref str_security);
                        // Null, empty and "0" all mean no permission. Any other text must be an
                        // integer, or Convert.ToInt32 throws FormatException, which the catch
                        // turns into -1 and a rollback.
                        i_security = 0;
                        if (str_security != null && str_security != "" && str_security != "0")
                        {
                            i_security = Convert.ToInt32(str_security);
                        }

                        i_extsecurity = 0;
                        Fendetec.Util.xmlutil.getattribute(null, obj_node, "extendedsecurity", ref str_keycol);
                        // Same parsing rule as the primary permission, applied to the
                        // extendedsecurity attribute.
                        if (str_keycol != null && str_keycol != "" && str_keycol != "0")
                        {
                            i_extsecurity = Convert.ToInt32(str_keycol);
                        }

                        Fendetec.Util.xmlutil.getattribute(null, obj_node, "deny", ref str_deny);
                        if (str_deny != null && str_deny != "" && str_deny != "0")
                        {
                            Convert.ToInt32(str_deny);
                        }
                        int i_default = 0;
                        if (!int.TryParse(str_isdefault, out i_default))
                        {
                            i_default = 0;
                        }

                        // Any type other than lowercase "u" is treated as a collection rule. For
                        // example, "U" or "mc" both become "c".
                        if (str_type != "u")
                        {
                            str_type = "c";
                        }
                        ///insert into kb_dmssecurity table
                        str_sql = "insert into " + obj_db.datadb + "kb_dmssecurity " + obj_db.rowlock + " (Security_id,object_id,object_type,Primary_perm,Ext_perm,no_of_col,tenant_id) values ";
                        // The header is written with no_of_col set to 0; for collection rules it
                        // is updated after the list rows are counted.
                        str_sql = str_sql + "('" + str_securityid + "','" + sqlescape(str_objectid) + "','" + sqlescape(str_objecttype) + "'," + i_security + "," + i_extsecurity + ",0,'" + obj_db.tenantid + "')";

                        i_retvalue = obj_db.Execute(str_sql);
                        if (i_retvalue != 0)
                        {
                            return i_retvalue;
                        }
                        int i_colcount = 0;
                        // A user rule gets a single list row with entity type u and the item's
                        // value as the entity id. If the value is empty, only the header row is
                        // written.
                        if (str_type == "u" && str_exrname != "")
                        {
                            str_sql = "insert into " + obj_db.datadb + "kb_dmssecurity_list " + obj_db.rowlock + " (Security_id,entity_type,entity_id) values ('" + str_securityid + "','" + str_type + "','" + sqlescape(str_exrname) + "')";
                            i_retvalue = obj_db.Execute(str_sql);
                        }
                        else if (str_type == "c" && obj_allparamdataset.Tables[0].Rows.Count > 0)
                        {
                            string str_collval = "";
                            string collectiontypeid = string.Empty;
                            string type = string.Empty;
                            // for all parameters
                            for (int icolcount = 0; icolcount < obj_allparamdataset.Tables[0].Rows.Count; icolcount++)
                            {
                                // For each cached attribute name the item is checked for an
                                // attribute with the suffix "_id". For example, attributename
                                // region reads region_id. This matches the pairs that
                                // dms_getsetsecurityxml writes.
                                string str_paramname = obj_allparamdataset.Tables[0].Rows[icolcount]["attributename"].ToString();

                                Fendetec.Util.xmlutil.getattribute(null, obj_node, str_paramname + "_id", ref str_collval);
                                if (str_collval != "" && str_collval != null)
                                {
                                    // Picks the stored entity type (c, mc, ac or lc) from the
                                    // collection's type id.
                                    GetCollectionType(str_collval, out collectiontypeid, out type);
                                    str_sql = "insert into " + obj_db.datadb + "kb_dmssecurity_list " + obj_db.rowlock + " (Security_id,entity_type,entity_id) values ('" + str_securityid + "','" + type + "','" + sqlescape(str_collval) + "')";
                                    i_retvalue = obj_db.Execute(str_sql);
                                    // Counts only attributes that had a value, so the count equals
                                    // the list rows written for this header.
                                    i_colcount++;
                                    if (i_retvalue != 0)
                                    {
                                        return i_retvalue;
                                    }
                                }
                            }
                            // Records how many collection rows the rule holds. For example, an
                            // item carrying region_id and dept_id ends with no_of_col 2.
                            str_sql = "update " + obj_db.datadb + "kb_dmssecurity " + obj_db.rowlock + " set no_of_col=" + i_colcount + " where Security_id='" + str_securityid + "'";
                            i_retvalue = obj_db.Execute(str_sql);
                            if (i_retvalue != 0)
                            {
                                return i_retvalue;
                            }
                        }
                    }
                }
                obj_node = null;
                obj_nodelist = null;
                obj_doc = null;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                i_retvalue = -1;
            }
            finally
            {
                // Commits only when every checked step returned 0 and nothing threw; any other
                // value rolls back the delete and all inserts of this call.
                if (i_retvalue == 0)
                    obj_db.committran();
                else
                    obj_db.rollbacktran();
                obj_nodelist = null;
                obj_doc = null;
            }

            return i_retvalue;
        }

        /// <summary>
        /// Builds the XML in two passes, user rules first and then collection rules, using item
        /// attributes that addobject_rights can read back. Returns 0 with the XML on success. On an
        /// exception it returns -1 or the first query's result, with str_returnxml left empty.
        /// </summary>
        public int dms_getsetsecurityxml(string objectId, string objectType, out string str_returnxml)
        {
            string str_sql = string.Empty;
            System.Data.DataSet obj_ds = null;
            str_returnxml = "";
            System.Data.DataRow obj_dr;

            int primaryperm = 0;
            int extPerm = 0;

            int i_retvalue = -1;
            System.Collections.Generic.List<string> li_securityid = new System.Collections.Generic.List<string>();
            string str_security = "<items>";
            try
            {
                // Joins the user rules to portal_user so that each item can carry the user's last
                // name as its name attribute.
                str_sql = "select " +
                    "Entity_id,portal_user.user_lastname as name,kb_dmssecurity_list.Entity_type,kb_dmssecurity.Primary_perm," +
                    "kb_dmssecurity.Ext_perm,kb_dmssecurity.security_id from " + obj_db.datadb + "kb_dmssecurity " + obj_db.nolock + " inner join " +
                    "" + obj_db.datadb + "kb_dmssecurity_list " + obj_db.nolock + " on kb_dmssecurity.Security_id = kb_dmssecurity_list.Security_id and " +
                    "kb_dmssecurity.object_id = '" + sqlescape(objectId) + "' and object_type = '" + sqlescape(objectType) + "' and tenant_id = '" + obj_db.tenantid + "' and Entity_type ='u' " +
                    "inner join " + obj_db.datadb + "portal_user " + obj_db.nolock + " on Entity_id = portal_user.user_kid";

                // The result of this call is replaced by 0 at the end of a run that does not
                // throw.
                i_retvalue = obj_db.GetDataSet(str_sql, out obj_ds);

                if (obj_ds.Tables[0].Rows.Count > 0)
                {
                    for (int imain = 0; imain < obj_ds.Tables[0].Rows.Count; imain++)
                    {
                        obj_dr = obj_ds.Tables[0].Rows[imain];
                        String entityId = obj_dr[0].ToString();
                        string str_type = obj_dr[2].ToString();
                        string str_primaryperm = obj_dr[3].ToString();
                        string str_extperm = obj_dr[4].ToString();
                        string str_securityId = obj_dr[5].ToString();
                        ////primary
                        primaryperm = 0;
                        // li_securityid makes each security id appear once, so if a rule has
                        // several matching rows only the first one produces an item.
                        if (li_securityid.Count > 0 && li_securityid.Contains(str_securityId))
                        {
                            
                        }
                        else
                        {
                            li_securityid.Add(str_securityId);
                            if (!int.TryParse(str_primaryperm, out primaryperm))
                            {
                                primaryperm = 0;
                            }
                            extPerm = 0;
                            if (!int.TryParse(str_extperm, out extPerm))
                            {
                                extPerm = 0;
                            }
                            // Name and value are passed through encodexml so that quotes or angle
                            // brackets in them cannot break the attribute syntax. deny is always
                            // written as 0 in this output.
                            str_security = str_security + "<item name=\"" + Fendetec.Util.glbfunctions.encodexml(obj_dr[1].ToString()) + "\" value=\"" + Fendetec.Util.glbfunctions.encodexml(obj_dr[0].ToString()) + "\" type=\"" + Fendetec.Util.glbfunctions.encodexml(str_type) + "\" extendedsecurity = \"" + extPerm + "\" security=\"" + primaryperm + "\" deny =\"0\" ";
                            str_security = str_security + "/>";
                            obj_dr = null;
                        }
                    }
                    // Cleared between passes so the collection pass starts with an empty
                    // seen-list.
                    li_securityid.Clear();
                }
                if (obj_ds != null)
                {
                    obj_ds.Dispose();
                }


                //loading collections
                str_sql = "select kb_dmssecurity.security_id,kb_dmssecurity.Primary_perm,kb_dmssecurity.Ext_perm,kb_dmssecurity_list.entity_type " +
                    "from " + obj_db.datadb + "kb_dmssecurity " + obj_db.nolock + " inner join " + obj_db.datadb + "kb_dmssecurity_list " + obj_db.nolock +
                    " on kb_dmssecurity.security_id=kb_dmssecurity_list.security_id " +
                    "and kb_dmssecurity.object_id='" + sqlescape(objectId) + "' and kb_dmssecurity_list.entity_type in ('C','MC','AC','LC') " +
                    "and object_type='" + sqlescape(objectType) + "' and tenant_id='" + obj_db.tenantid + "' " +
                    "group by kb_dmssecurity.security_id,kb_dmssecurity.Primary_perm,kb_dmssecurity.Ext_perm,kb_dmssecurity_list.entity_type";
                obj_db.GetDataSet(str_sql, out obj_ds);

                if (obj_ds.Tables[0].Rows.Count > 0)
                {
                    for (int imain = 0; imain < obj_ds.Tables[0].Rows.Count; imain++)
                    {
                        obj_dr = obj_ds.Tables[0].Rows[imain];
                        string str_securityid = obj_dr[0].ToString();
                        string str_primaryperm = obj_dr[1].ToString();
                        string str_extperm = obj_dr[2].ToString();
                        string str_type = obj_dr[3].ToString();

                        ////primary
                        if (li_securityid.Count > 0 && li_securityid.Contains(str_securityid))
                        {
                        }
                        else
                        {
                            li_securityid.Add(str_securityid);
                            // Collection items have empty name and value; the collections are
                            // carried as extra attributes added below.
                            str_security = str_security + "<item name=\"\" value=\"\" type=\"" + str_type + "\" ";
                            primaryperm = 0;
                            if (!int.TryParse(str_primaryperm, out primaryperm))
                            {
                                primaryperm = 0;
                            }
                            extPerm = 0;
                            if (!int.TryParse(str_extperm, out extPerm))
                            {
                                extPerm = 0;
                            }
                            str_security = str_security + " extendedsecurity = \"" + extPerm + "\" security =\"" + primaryperm + "\" deny =\"0\" ";
                            string securityId = obj_dr[0].ToString();
                            // A second query per rule fetches each collection in the rule, with
                            // its display name and the name of its attribute.
                            string sqlCollectionInSecurity = "select  kb_dmssecurity_list.entity_id,portal_collection_list.collectionname,kb_dmssecurity_list.entity_type,portal_collection_attribute_master.attributename from " + obj_db.datadb + "kb_dmssecurity " + obj_db.nolock + " inner join " + obj_db.datadb + "kb_dmssecurity_list " + obj_db.nolock + " on kb_dmssecurity.object_id='" + sqlescape(objectId) + "' and kb_dmssecurity.security_id=kb_dmssecurity_list.security_id and kb_dmssecurity.security_id='" + securityId + "'  and kb_dmssecurity_list.entity_type in ('C','MC','AC','LC') and kb_dmssecurity.object_type='" + sqlescape(objectType) + "' inner join portal_collection_list on portal_collection_list.collection_id=kb_dmssecurity_list.entity_id inner join portal_collection_attribute_master on portal_collection_list.attribute_id=portal_collection_attribute_master.attribute_id and portal_collection_list.tenant_id=kb_dmssecurity.tenant_id and kb_dmssecurity.tenant_id='" + obj_db.tenantid + "'";
                            System.Data.DataSet collectionInSecurity = null;
                            obj_db.GetDataSet(sqlCollectionInSecurity, out collectionInSecurity);
                            if (collectionInSecurity.Tables[0].Rows.Count > 0)
                            {
                                for (int i = 0; i < collectionInSecurity.Tables[0].Rows.Count; i++)
                                {
                                    string collectionId = collectionInSecurity.Tables[0].Rows[i][0].ToString();
                                    string collectionName = collectionInSecurity.Tables[0].Rows[i][1].ToString();
                                    string attributeName = collectionInSecurity.Tables[0].Rows[i][3].ToString();
                                    // Writes a pair of attributes per collection. For example,
                                    // attribute region with collection North and id 42 gives
                                    // region="North" region_id="42". The _id form is the one
                                    // addobject_rights reads.
                                    str_security += (attributeName + "=\"" + Fendetec.Util.glbfunctions.encodexml(collectionName) + "\" ");
                                    str_security += (attributeName + "_id=\"" + Fendetec.Util.glbfunctions.encodexml(collectionId) + "\" ");
                                }
                            }
                            collectionInSecurity.Dispose();
                            collectionInSecurity = null;
                            // Closes the item only after all its collection attributes have been
                            // appended.
                            str_security = str_security + "/>";
                        }
                    }
                    li_securityid.Clear();
                }

                i_retvalue = 0;
                obj_ds = null;
                str_security = str_security + "</items>";
                str_returnxml = str_security;
                return i_retvalue;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                return i_retvalue;
            }
        }
        /// <summary>
        /// Maps collectiontypeid 6 to mc, 7 to ac, 8 to lc, and anything else to c, including an
        /// empty id when the collection is not found. Returns the lookup's result, or -1 with an
        /// empty type if an exception occurs before the lookup finishes.
        /// </summary>
        private int GetCollectionType(string collectionId, out string collectionTypeId, out string type)
        {
            int returnValue = -1;
            string sql = string.Empty;
            collectionTypeId = string.Empty;
            type = string.Empty;
            try
            {
                sql = "select collectiontypeid from " + obj_db.datadb + "portal_collection_list " + obj_db.nolock + " where collection_id='" + sqlescape(collectionId) + "'";
                returnValue = obj_db.GetSingleValue(sql, 0, ref collectionTypeId);
                if (collectionTypeId == "6")
                {
                    type = "mc";
                }
                else if (collectionTypeId == "7")
                {
                    type = "ac";
                }
                else if (collectionTypeId == "8")
                {
                    type = "lc";
                }
                else
                {
                    type = "c";
                }

            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }
            return returnValue;
        }
        /// <summary>
        /// Deletes one rule by id, header first and then list rows, outside any transaction. The
        /// list delete is skipped when the header delete returns nonzero. Returns -1 on an
        /// exception.
        /// </summary>
        public int DeleteObjectRightsbySecurityId(string securityId)
        {
            int returnValue = -1;
            string sql = string.Empty;
            try
            {
                sql = "delete from " + obj_db.datadb + "kb_dmssecurity " + obj_db.rowlock + " where security_id='" + sqlescape(securityId) + "'";
                returnValue = obj_db.Execute(sql);
                if (returnValue != 0)
                {
                    return returnValue;
                }
                sql = "delete from " + obj_db.datadb + "kb_dmssecurity_list " + obj_db.rowlock + " where security_id='" + sqlescape(securityId) + "'";
                returnValue = obj_db.Execute(sql);
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }
            return returnValue;
        }
        /// <summary>
        /// Returns the rules on a box that grant access to the logged-in user, and ORs their
        /// extended permissions into extSecurity. -1 means an exception or the GetDataSet result.
        /// </summary>
        public int GetNonMetadataSecurityCollection(string boxId, out System.Data.DataSet objSecurityList, out int extSecurity)
        {
            int returnValue = -1;
            string sql = string.Empty;
            objSecurityList = null;
            extSecurity = 0;
            try
            {
                // The CTE gathers every list row of the box's rules along with the rule's
                // Ext_perm. Three branches are unioned. The first keeps rules in which the count
                // of active type 1, 2 or 3 collections the user belongs to is at least the rule's
                // list row count. The second keeps rules naming the user directly, with 0 as the
                // count. The third keeps single-row rules whose one collection the user belongs
                // to.
                sql = "With security_list( security_id,entity_type,entity_id,Ext_perm)AS" +
                    "(select Kb_dmssecurity_list.*,Ext_perm from " + obj_db.datadb + "Kb_dmssecurity_list inner join " +
                    "" + obj_db.datadb + "kb_dmssecurity on Kb_dmssecurity_list.security_id = kb_dmssecurity.security_id and kb_dmssecurity.object_id = '" + sqlescape(boxId) + "' and kb_dmssecurity.tenant_id = '" + obj_db.tenantid + "')" +
                    "select security_list.security_id,selectedlist.security_list,security_list.Ext_perm from security_list inner join " + obj_db.datadb + "portal_collection_list on portal_collection_list.collection_id = security_list.entity_id " +
                    "and portal_collection_list.collectiontypeid in (1,2,3) and portal_collection_list.active='1' inner join " + obj_db.datadb + "portal_collection_user on portal_collection_user.collection_id = " +
                    "portal_collection_list.collection_id and portal_collection_user.user_kid = '" + obj_user.user_kid + "' inner join (select security_list.security_id, count(*) as security_list from security_list" +
                    " group by security_list.security_id ) selectedlist on security_list.security_id = selectedlist.security_id group by security_list.security_id,selectedlist.security_list,security_list.Ext_perm" +
                    " having count(*) >= security_list union all select security_list.security_id,0,security_list.Ext_perm from security_list where " +
                    " entity_type = 'u' and entity_id = '" + obj_user.user_kid + "' union all select security_list.security_id,security_list,security_list.Ext_perm " +
                    "from security_list inner join(select security_list.security_id, count(*) as security_list from security_list group by security_list.security_id having count(*) = 1) selectedlist on security_list.security_id = selectedlist.security_id " +
                    "inner join " + obj_db.datadb + "portal_collection_list on portal_collection_list.collection_id = security_list.entity_id and portal_collection_list.active='1' inner join " + obj_db.datadb + "portal_collection_user on portal_collection_user.collection_id = portal_collection_list.collection_id " +
                    "and portal_collection_user.user_kid = '" + obj_user.user_kid + "' and portal_collection_list.collectiontypeid in (1,2,3) group by security_list.security_id,security_list,security_list.Ext_perm having count(*) = security_list";
                returnValue = obj_db.GetDataSet(sql, out objSecurityList);
                // union all can return the same rule from two branches, but OR is unaffected by
                // repeats.
                if (objSecurityList != null && objSecurityList.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < objSecurityList.Tables[0].Rows.Count; i++)
                    {
                        int extsec;
                        if (int.TryParse(objSecurityList.Tables[0].Rows[i]["Ext_perm"].ToString(), out extsec))
                        {
                            // For example, rules with Ext_perm 1 and 4 give extSecurity 5. Values
                            // that do not parse are skipped.
                            extSecurity = extSecurity | extsec;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns every header row for the object id in the tenant, whatever its object type.
        /// </summary>
        public int GetAllSecuritId(string boxId, out System.Data.DataSet objSecurityList)
        {
            int returnValue = -1;
            string sql = string.Empty;
            objSecurityList = null;
            try
            {
                sql = "select * from " + obj_db.datadb + "kb_dmssecurity " + obj_db.nolock + " where object_id='" + sqlescape(boxId) + "' and kb_dmssecurity.tenant_id = '" + obj_db.tenantid + "'";
                returnValue = obj_db.GetDataSet(sql, out objSecurityList);
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// Lists a rule's collections in two halves with matching columns. Types 1, 2, 3 and 8 come
        /// with empty classification and facet names. Types 4, 6 and 7 are joined to the form
        /// version's non-attribute, non-collection parameters to get those names. Collections of
        /// other types are not returned.
        /// </summary>
        public int GetAllCollectionInSecurity(string securityId, string formVersionId, out System.Data.DataSet objSecurityList)
        {
            int returnValue = -1;
            string sql = string.Empty;
            objSecurityList = null;
            try
            {
                sql = "select kb_dmssecurity_list.*,portal_collection_list.*,'' as classification_name,'' as facet_name from " + obj_db.datadb + "kb_dmssecurity_list inner join " + obj_db.datadb + "portal_collection_list on portal_collection_list.collection_id = kb_dmssecurity_list.entity_id and security_id = '" + sqlescape(securityId) + "' and portal_collection_list.collectiontypeid in (1,2,3,8)  union all select kb_dmssecurity_list.*,portal_collection_list.*,form_parameter.classification_name,portal_classification.facet_name from " + obj_db.datadb + "kb_dmssecurity_list inner join " + obj_db.datadb + "portal_collection_list on portal_collection_list.collection_id = kb_dmssecurity_list.entity_id and security_id = '" + sqlescape(securityId) + "' and portal_collection_list.collectiontypeid in (4,7,6) inner join " + obj_db.datadb + "form_parameter on form_parameter.collection_attribute_id=portal_collection_list.attribute_id and form_parameter.form_version_id='" + sqlescape(formVersionId) + "' inner join " + obj_db.datadb + "portal_classification on portal_classification.classification_name=form_parameter.classification_name and form_parameter.isattribute=0 and form_parameter.iscollection=0 ";
                returnValue = obj_db.GetDataSet(sql, out objSecurityList);
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, "GetAllCollectionInSecurity :: " + ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// Lists the child collections of an aggregate collection, each with the classification and
        /// facet name that the given form version maps to its attribute.
        /// </summary>
        public int GetAllCollectionDetailsInLC(string collectionId, string formVersionId, out System.Data.DataSet objCollectionList)
        {
            int returnValue = -1;
            string sql = string.Empty;
            objCollectionList = null;
            try
            {
                sql = "select portal_collection_list.*,form_parameter.classification_name as classification_name,portal_classification.facet_name as facet_name from " + obj_db.datadb + "portal_collection_list_aggregate inner join " + obj_db.datadb + "portal_collection_list on portal_collection_list.collection_id = portal_collection_list_aggregate.childcollectionid inner join " + obj_db.datadb + "form_parameter on form_parameter.collection_attribute_id=portal_collection_list.attribute_id and form_parameter.form_version_id='" + sqlescape(formVersionId) + "' and parentcollectionid = '" + sqlescape(collectionId) + "' inner join " + obj_db.datadb + "portal_classification on portal_classification.classification_name=form_parameter.classification_name";

                returnValue = obj_db.GetDataSet(sql, out objCollectionList);
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, "GetAllCollectionDetailsInLC ::" + ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// Lists collections that share the given collection's attribute and that the logged-in
        /// user belongs to, excluding types 6 and 7, with classification and facet names from the
        /// form version.
        /// </summary>
        public int GetAllCollectionDetailsInMC(string collectionId, string formVersionId, out System.Data.DataSet objCollectionList)
        {
            int returnValue = -1;
            string sql = string.Empty;
            objCollectionList = null;
            try
            {
                // The subquery returns the attribute_id of the given collection, which is then
                // used to select every collection under that same attribute.
                sql = "select portal_collection_list.*,form_parameter.classification_name as classification_name,portal_classification.facet_name as facet_name from  " + obj_db.datadb + "portal_collection_list " + obj_db.nolock + " inner join " + obj_db.datadb + "form_parameter on form_parameter.collection_attribute_id=portal_collection_list.attribute_id and form_parameter.form_version_id='" + sqlescape(formVersionId) + "' inner join " + obj_db.datadb + "portal_classification on portal_classification.classification_name=form_parameter.classification_name inner join " + obj_db.datadb + "portal_collection_user on portal_collection_user.collection_id=portal_collection_list.collection_id and portal_collection_user.user_kid='" + obj_user.user_kid + "' where portal_collection_list.attribute_id =(select attribute_id from " + obj_db.datadb + "portal_collection_list " + obj_db.nolock + " where collection_id = '" + sqlescape(collectionId) + "') and portal_collection_list.collectiontypeid not in ('7','6')";
                returnValue = obj_db.GetDataSet(sql, out objCollectionList);
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, "GetAllCollectionDetailsInLC ::" + ex.Message);
            }
            return returnValue;
        }

        #region IDisposable Members
        /// <summary>
        /// Set only by Dispose(true), so later Dispose calls do nothing.
        /// </summary>
        private bool IsDisposed;
        /// <summary>
        /// Only the disposing path clears the references. The finalizer's call with false changes
        /// nothing and leaves IsDisposed false.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {

                    obj_user = null;
                    obj_db = null;

                    IsDisposed = true;
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization is done after the references are cleared, because the
            // finalizer path would do no further work.
            GC.SuppressFinalize(this);
        }
        ~MetadataSecurity()
        {
            Dispose(false);
        }
        #endregion
    }
}
