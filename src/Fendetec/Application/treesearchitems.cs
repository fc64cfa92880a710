/*
 * Records, for one tree and the db's tenant, the objects the tree searches in
 * (appl_treesearchitems), and reads back from those rows the fields the search uses. treeid must
 * be set before any call. Every insert and query is scoped to obj_db.tenantid, so rows of another
 * tenant are neither read nor written here. Facets come from the collection fields of the tree's
 * form objects (type 1702), and the free-text fields come from the non-collection parameters of
 * the same forms.
 */
using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>
    /// The objects that a tree searches in for the db's tenant (appl_treesearchitems), such as its boxes (2024).
    /// </summary>
    public class treesearchitems : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_treeid = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public string treeid { set { str_treeid = value; } }
        #endregion properties

        #region methods
        public int addobject(string str_objectid, string str_objecttype)
        {
            // tenant_id is taken from the db rather than from the caller, so the two readers below
            // find only rows added under the same tenant.
            return obj_db.Execute("insert into " + obj_db.datadb + "appl_treesearchitems (treeid, objectid, objecttype, tenant_id) values (@p0, @p1, @p2, @p3)", str_treeid, str_objectid, str_objecttype, obj_db.tenantid);
        }

        /// <summary>The facets the tree searches by: the collection fields (metadata_collections) of its forms (1702).</summary>
        public int getfacets(out DataSet obj_ds)
        {
            // Only rows of type '1702' join here; objects of any other type filed with addobject
            // add no facet. Each facet keeps its formversionid, so fields of the same name in
            // different forms stay apart.
            return obj_db.GetDataSet("select metadata_collections.fieldname as facet_name, metadata_collections.attribute_id, metadata_collections.classificationid, metadata_collections.formversionid from " + obj_db.datadb + "appl_treesearchitems" + obj_db.nolock +
                "inner join " + obj_db.datadb + "metadata_collections" + obj_db.nolock + "on metadata_collections.formversionid=appl_treesearchitems.objectid where appl_treesearchitems.treeid=@p0 and appl_treesearchitems.objecttype='1702' and appl_treesearchitems.tenant_id=@p1", out obj_ds, str_treeid, obj_db.tenantid);
        }

        /// <summary>The other fields of the tree's forms, searched as free text and shown as the result's columns.</summary>
        public int getfreetextdisplayfields(out DataSet obj_ds)
        {
            // Only parameters with iscollection 0 are returned, one row for each parameter of each
            // form the tree searches in.
            return obj_db.GetDataSet("select form_parameter.element_id, form_parameter.display_name, form_parameter.form_version_id from " + obj_db.datadb + "appl_treesearchitems" + obj_db.nolock +
                "inner join " + obj_db.datadb + "form_parameter" + obj_db.nolock + "on form_parameter.form_version_id=appl_treesearchitems.objectid and form_parameter.iscollection=0 where appl_treesearchitems.treeid=@p0 and appl_treesearchitems.objecttype='1702' and appl_treesearchitems.tenant_id=@p1", out obj_ds, str_treeid, obj_db.tenantid);
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
