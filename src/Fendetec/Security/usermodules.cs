/*
 * Replaces and reads back the security of one object. addobject_rights clears the object's rows in
 * portal_objectsecurity, appl_security_list and appl_security, then writes one security per XML
 * item with its users or collections and expands it into per-user rows. getsetsecurityxml joins
 * the same tables back into item XML. db must be set, and loggedinuser too before
 * addobject_rights, whose security keys are made from that user's key; both methods take the
 * tenant from db.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using Fendetec.Util;

namespace Fendetec.Security
{
    /// <summary>
    /// The rights on an object of the application modules (an application (21), a workflow definition, a view, a form):
    /// one security each (appl_security: the object, its primary permission Primary_perm, its extended permission
    /// Ext_perm, Entity_type u for a user or c for collections, no_of_col of them) and its users or collections
    /// (appl_security_list). A collection security holds for the users who are in all of its collections. Each user a
    /// security holds for also gets a row of portal_objectsecurity, which the trees, views and definitions read.
    /// The rights are read and written as the security XML "&lt;items&gt;&lt;item type="u" value="user id"
    /// security="…" extendedsecurity="…"/&gt;&lt;item type="c" security="…" extendedsecurity="…"
    /// &lt;attribute&gt;="collection" &lt;attribute&gt;_id="collection id" …/&gt;&lt;/items&gt;", one
    /// &lt;attribute&gt;_id per collection attribute of the tenant.
    /// </summary>
    public class usermodules : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private user obj_loggedinuser;
        #endregion variables

        public karomidb db { set { obj_db = value; } }
        public user loggedinuser { set { obj_loggedinuser = value; } }
        /// <summary>The name of the collection attribute (module) the users are grouped by.</summary>
        public string attributename { get; set; }
        /// <summary>The attribute of a participant or security item that names its list of this module (attributename_id).</summary>
        public string attributekey { get { return attributename + "_id"; } }

        #region methods
        /// <summary>Replaces the rights on str_objectid by those of the security XML str_xml. 0 when done.</summary>
        public int addobject_rights(string str_xml, string str_objectid, string str_objecttype)
        {
            // Starts as failure so that an exception before the first query still returns -1.
            int int_return = -1;
            try
            {
                XmlDocument obj_doc = new XmlDocument();
                // Without a resolver, external resources referenced in str_xml are not fetched.
                obj_doc.XmlResolver = null;
                // Malformed XML throws here, before any delete, and ends in the catch with -1.
                obj_doc.LoadXml(str_xml);
                DataSet obj_attributes = null;
                // These names give the possible <attribute>_id keys that a collection item can
                // carry.
                int_return = obj_db.GetDataSet("select attributename from " + obj_db.datadb + "portal_collection_attribute_master" + obj_db.nolock + "where tenant_id in (@p0, 'ALL')", out obj_attributes, obj_db.tenantid);
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("delete from " + obj_db.datadb + "portal_objectsecurity where objectid=@p0", str_objectid);
                }
                if (int_return == 0)
                {
                    // Must run before appl_security is cleared, because the subquery reaches the
                    // list rows through appl_security's object_id.
                    int_return = obj_db.Execute("delete from " + obj_db.datadb + "appl_security_list where Security_id in (select Security_id from " + obj_db.datadb + "appl_security where object_id=@p0)", str_objectid);
                }
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("delete from " + obj_db.datadb + "appl_security where object_id=@p0", str_objectid);
                }
                // Items run in document order; once a step fails, int_return stays nonzero and
                // every later item is skipped.
                foreach (XmlNode obj_node in obj_doc.SelectNodes("items/item"))
                {
                    string str_type = "", str_value = "", str_security = "", str_extended = "";
                    xmlutil.getattribute(null, obj_node, "type", ref str_type);
                    xmlutil.getattribute(null, obj_node, "value", ref str_value);
                    xmlutil.getattribute(null, obj_node, "security", ref str_security);
                    xmlutil.getattribute(null, obj_node, "extendedsecurity", ref str_extended);
                    List<string> str_entities = new List<string>();
                    // Any type other than u, in any case, is handled as a collection item.
                    if (str_type.ToLower() == "u")
                    {
                        str_entities.Add(str_value);
                    }
                    else
                    {
                        foreach (DataRow obj_attribute in obj_attributes.Tables[0].Rows)
                        {
                            string str_collection = "";
                            // One lookup per tenant attribute: with attributes department and
                            // location, department_id="D1" location_id="L2" gives the entities D1
                            // and L2, while an absent or empty key adds nothing.
                            xmlutil.getattribute(null, obj_node, obj_attribute["attributename"] + "_id", ref str_collection);
                            if (!string.IsNullOrEmpty(str_collection))
                            {
                                str_entities.Add(str_collection);
                            }
                        }
                    }
                    // An item without a user value or without any collection id adds no security.
                    if (int_return != 0 || str_entities.Count == 0 || str_entities[0] == "")
                    {
                        continue;
                    }
                    // Each item gets a new security key, made from the logged-in user's key.
                    string str_securityid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                    // Empty permissions are stored as "0"; no_of_col is the entity count, 1 for a
                    // user item.
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "appl_security (object_id, Security_id, Primary_perm, object_type, Entity_type, tenant_id, Ext_perm, no_of_col) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                        str_objectid, str_securityid, str_security == "" ? "0" : str_security, str_objecttype, str_type.ToLower() == "u" ? "u" : "c", obj_db.tenantid, str_extended == "" ? "0" : str_extended, str_entities.Count);
                    foreach (string str_entity in str_entities)
                    {
                        if (int_return == 0)
                        {
                            // After a failed list insert, the remaining entities of the item are
                            // not inserted.
                            int_return = obj_db.Execute("insert into " + obj_db.datadb + "appl_security_list (Security_id, Entity_id) values (@p0, @p1)", str_securityid, str_entity);
                        }
                    }
                    if (int_return == 0 && str_type.ToLower() == "u")
                    {
                        // For a user item the value is the user key itself, and the security key
                        // is recorded as instance_id.
                        int_return = obj_db.Execute("insert into " + obj_db.datadb + "portal_objectsecurity (objectid, user_kid, instance_id) values (@p0, @p1, @p2)", str_objectid, str_value, str_securityid);
                    }
                    else if (int_return == 0)
                    {
                        // Keeps only the users found in every collection of this security: with D1
                        // and L2, a user in both has two distinct collection ids, equal to @p2 =
                        // 2, and gets a row, while a user only in D1 does not.
                        int_return = obj_db.Execute("insert into " + obj_db.datadb + "portal_objectsecurity (objectid, user_kid, instance_id) select @p0, user_kid, @p1 from " + obj_db.datadb + "portal_collection_user where collection_id in (select Entity_id from " + obj_db.datadb + "appl_security_list where Security_id=@p1) group by user_kid having count(distinct collection_id)=@p2", str_objectid, str_securityid, str_entities.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the object id so the failing object can be found.
                errorlogger.logerror(ex, "Fendetec.Security.usermodules.addobject_rights " + str_objectid);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>The rights on str_objectid as security XML: an item per user security and per collection security.</summary>
        public int getsetsecurityxml(string str_objectid, string str_objecttype, ref string str_xml)
        {
            DataSet obj_ds = null;
            // The left joins depend on Entity_type, so user rows get a name from portal_user and
            // collection rows get a collection and attribute name; sorting by Security_id keeps
            // each security's rows together.
            int int_return = obj_db.GetDataSet("select appl_security.Security_id, appl_security.Entity_type, appl_security.Primary_perm, appl_security.Ext_perm, appl_security_list.Entity_id, portal_user.user_lastname, portal_collection_list.collectionname, portal_collection_attribute_master.attributename from " + obj_db.datadb + "appl_security" + obj_db.nolock +
                "inner join " + obj_db.datadb + "appl_security_list" + obj_db.nolock + "on appl_security_list.Security_id=appl_security.Security_id" +
                " left join " + obj_db.datadb + "portal_user" + obj_db.nolock + "on appl_security.Entity_type='u' and portal_user.user_kid=appl_security_list.Entity_id" +
                " left join " + obj_db.datadb + "portal_collection_list" + obj_db.nolock + "on appl_security.Entity_type='c' and portal_collection_list.collection_id=appl_security_list.Entity_id" +
                " left join " + obj_db.datadb + "portal_collection_attribute_master" + obj_db.nolock + "on portal_collection_attribute_master.attribute_id=portal_collection_list.attribute_id" +
                " where appl_security.object_id=@p0 and appl_security.tenant_id=@p1 order by appl_security.Security_id", out obj_ds, str_objectid, obj_db.tenantid);
            if (int_return == 0)
            {
                StringBuilder obj_xml = new StringBuilder("<items>");
                string str_security = null;
                foreach (DataRow obj_row in obj_ds.Tables[0].Rows)
                {
                    bool bool_user = obj_row["Entity_type"].ToString().ToLower() == "u";
                    // A new Security_id closes the open item with "/>" (nothing before the first)
                    // and opens the next one, taking its type and permissions from that first row.
                    if (obj_row["Security_id"].ToString() != str_security)
                    {
                        obj_xml.Append(str_security == null ? "" : "/>");
                        str_security = obj_row["Security_id"].ToString();
                        // Collection items get an empty name and value; their collections appear
                        // as the attributes appended below.
                        obj_xml.Append("<item name=\"" + glbfunctions.encodexml(bool_user ? obj_row["user_lastname"].ToString() : "") + "\" value=\"" + glbfunctions.encodexml(bool_user ? obj_row["Entity_id"].ToString() : "") + "\" type=\"" + (bool_user ? "u" : "c") +
                            "\" security=\"" + glbfunctions.encodexml(obj_row["Primary_perm"].ToString()) + "\" extendedsecurity=\"" + glbfunctions.encodexml(obj_row["Ext_perm"].ToString()) + "\" deny=\"0\"");
                    }
                    // Each collection row adds its attribute pair, so security S2 over D1
                    // (department) and L2 (location) becomes one item with department,
                    // department_id, location and location_id; a collection with no attribute row
                    // is left out.
                    if (!bool_user && obj_row["attributename"].ToString() != "")
                    {
                        obj_xml.Append(" " + obj_row["attributename"] + "=\"" + glbfunctions.encodexml(obj_row["collectionname"].ToString()) + "\" " + obj_row["attributename"] + "_id=\"" + glbfunctions.encodexml(obj_row["Entity_id"].ToString()) + "\"");
                    }
                }
                // With no rows the result is "<items></items>"; otherwise the last open item is
                // closed. A failed query leaves str_xml as it was passed in.
                str_xml = obj_xml.Append(str_security == null ? "</items>" : "/></items>").ToString();
            }
            return int_return;
        }

        public void Dispose()
        {
            // Only the db reference is dropped; loggedinuser is kept.
            obj_db = null;
        }
        #endregion methods
    }
}
