/*
 * Holds the script XML of one workflow definition for its work items. loadxml parses the XML the
 * caller passes, or, when that is empty, reads definition_xml from wf_definition through db, so db
 * must be set before that call. Dispose drops the document and the shared references.
 */
using System;
using System.Xml;
using Fendetec.Util;

namespace Fendetec.Workflow.Client
{
    /// <summary>The scripts of a definition version (wf_definition.definition_xml) that its work items run.</summary>
    public class workflowscripts : IDisposable
    {
        #region variables
        private string str_definitionid;
        private string str_versionid;
        private XmlDocument obj_xml;
        #endregion variables

        #region properties
        public karomidb db { get; set; }
        public Fendetec.Security.user loggedinuser { get; set; }
        public workfunction functions { get; set; }
        #endregion properties

        public workflowscripts(string str_definitionid, string str_versionid)
        {
            this.str_definitionid = str_definitionid;
            this.str_versionid = str_versionid;
        }

        #region methods
        /// <summary>Loads str_xml, or, when it is empty, the definition's own scripts; 0 when done.</summary>
        public int loadxml(string str_xml)
        {
            int int_return = 0;
            if (string.IsNullOrEmpty(str_xml))
            {
                // The lookup uses the definition id only. A nonzero code skips parsing and is
                // returned to the caller.
                int_return = db.GetSingleValue("select definition_xml from " + db.datadb + "wf_definition where definition_id=@p0", 0, ref str_xml, str_definitionid);
            }
            obj_xml = new XmlDocument();
            // With no resolver, external entities and DTDs are not fetched while parsing.
            obj_xml.XmlResolver = null;
            // After a failed or empty lookup, obj_xml stays an empty document rather than null.
            if (int_return == 0 && !string.IsNullOrEmpty(str_xml))
            {
                obj_xml.LoadXml(str_xml);
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_xml = null;
            functions = null;
            db = null;
            loggedinuser = null;
        }
        #endregion methods
    }
}
