/*
 * Attaches a package to a workflow activity through an association record, then returns the
 * resulting workflow as a WorkflowStructure. AssociateActivity loads the package and hands its
 * definition id and page configuration to WorkflowAssociation, which reads the association, its
 * parameter mapping and the target workitem. When the association's definition differs from the
 * package's, a new workflow is created from the start activity XML, filled with the package's form
 * values. Otherwise the package is attached to the existing workitem. The db and loggeduser
 * properties must be set first; steps report 0 for success, and most later steps run only while
 * the code stays 0.
 */
using System;
using System.Data;
using System.Web;
using System.Xml;
using Fendetec.Util;
using Fendetec.Workflow;
using Fendetec.Global;
using Fendetec.Security;



namespace Fendetec.Version5.workflow
{
    /// <namespace_desc>
    ///    Contains AssociateWorkflow
    /// </namespace_desc>

    public class AssociateWorkflow:IDisposable
    {
         #region "Variables"

        /// <summary>
        /// Public fields behind the db and loggeduser properties; each helper object created in
        /// this class (package, AssociateDefinition, definition, WorkflowConversion) receives these
        /// same two references.
        /// </summary>
        public karomidb obj_db;
        public user obj_loggedinuser;

         #endregion

        #region "Parameters"

        /// <summary>
        /// Description: Sets the karomidb object
        /// </summary>

        /// <summary_dates>
        /// Created date: November-18-2014
        /// Last modified date: October-03-207
        /// </summary_dates>

        public karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }

        /// <summary>
        /// Description: Sets the logged user
        /// </summary>

        /// <summary_dates>
        /// Created date: November-18-2014
        /// Last modified date: October-03-207
        /// </summary_dates>

        public user loggeduser
        {
            get { return obj_loggedinuser; }
            set { obj_loggedinuser = value; }
        }

        #endregion

         #region "Methods"

        #region "AssociateActivity"

        /// <summary_desc>
        ///    Associates the activity definition to the package object
        /// </summary_desc>

        /// <param name="packageID" type="string">
        ///    packageID
        /// </param>
        /// <param name="associationID" type="string">
        ///    associationID
        /// </param>
        /// <return type="int">
        ///   0 - success -1 - error
        /// </return>

        /// <summary_dates>
        /// Created date: November-18-2014
        /// Last modified date: October-03-207
        /// </summary_dates>        
        public int AssociateActivity(string packageID, string associationID, out WorkflowStructure workflowJson)
        {
            // -1 is returned when an exception occurs before a call sets the code.
            int intretval = -1;
            pageconfig objPageconfig =null ;
            string definitionId = string.Empty;

            workflowJson = null;
            try
            {
                package objPackage = new package();
                objPackage.db = obj_db;
                objPackage.loggedinuser = obj_loggedinuser;
                // Only a load code of 0 leads on; ifexists then tells whether the package was
                // found, and a loaded but missing package returns 903801.
                intretval = objPackage.load(packageID);

                if (intretval == 0)
                {
                    if (objPackage.ifexists)
                    {
                        objPageconfig = objPackage.getpageconfig;
                        definitionId = objPackage.definitionid;
                         
                        // objPageconfig is passed by ref, and WorkflowAssociation replaces it with
                        // the page configuration from its own package load, so the object disposed
                        // below is whichever one it ends up holding.
                        intretval = WorkflowAssociation(associationID, definitionId, packageID, ref objPageconfig, out workflowJson);
                    }
                    else
                        intretval = 903801;

                    if (objPageconfig != null) { objPageconfig.Dispose(); }
                    objPageconfig = null;
                }
                objPackage.Dispose();
                objPackage = null;
            }
            catch (Exception exc)
            {
                errorlogger.logerror(exc, "AssociateActivity : " + exc.Message);
            }
            return intretval;

        }
        #endregion

        #region "WorkflowAssociation"

        /// <summary_desc>
        ///    Associates the workflow
        /// </summary_desc>

        /// <param name="associationID" type="string">
        ///   associationID
        /// </param>
        /// <param name="definitionID" type="string">
        ///   definitionID
        /// </param>
        /// <param name="packageID" type="string">
        ///   packageID
        /// </param>
        /// <param name="objPageconfig" type="ref pageconfig">
        ///   objPageconfig
        /// </param>
        /// <return type="int">
        ///  0 - success -1 - error
        /// </return>

        /// <summary_dates>
        /// Created date: October-09-2014
        /// Last modified date: September-14-2015
        /// </summary_dates>

        public int WorkflowAssociation(string associationID, string definitionID, string packageID, ref pageconfig objPageconfig, out WorkflowStructure workflowJson)
        {
            // -1 until the association loads; each later step overwrites it with its own code, and
            // most steps run only while it is 0.
            int intretval = -1;

            int newInstance = 0;

            string packageDefinitionID = string.Empty;
            string activityID = string.Empty;
            string workItemID = string.Empty;
            string strCCL = string.Empty;
            string instanceId = string.Empty;
            string packageFormXml = string.Empty;
            string definitionXml = string.Empty;
            string transformedXml = string.Empty;
            string workflowxml = string.Empty;


            DataSet paramsds = null;
            DataSet formInstancesds = null;
            AssociateDefinition objAssocdef = new AssociateDefinition();
            package objPackage = new package();
            workflowJson = new WorkflowStructure();

            try
            {

                // The using block disposes objAssocdef on leaving, including the early return when
                // load fails.
                using (objAssocdef)
                {
                    objAssocdef.db = obj_db;
                    objAssocdef.loggedinuser = obj_loggedinuser;
                    intretval = objAssocdef.load(associationID);

                    if (intretval == 0)
                    {
                        // The association supplies the definition to run, the activity whose
                        // workitem is targeted, and the parameter mapping read by MappedParam.
                        packageDefinitionID = objAssocdef.asoc_definitionid;
                        activityID = objAssocdef.activityid;
                        string mapinfo = objAssocdef.param_mapping.ToString();

                        // MappedParam fills paramsds with rows whose first two columns are dotted
                        // instance.element paths, consumed later by GetMappedXml.
                        intretval = objAssocdef.MappedParam(associationID, definitionID, out paramsds);

                        // The workitem id found here is used only when the association's
                        // definition equals the package's definition.
                        if (intretval == 0)
                            intretval = objAssocdef.GetWorkitemID(packageID, definitionID, activityID, out workItemID);
                    }
                    else
                    {
                        // A failed association load returns its code at once, with workflowJson
                        // left as an empty WorkflowStructure.
                        return intretval;
                    }

                }

                objAssocdef.Dispose();
                objAssocdef = null;
                
                using (objPackage)
                {
                    objPackage.db = obj_db;
                    objPackage.loggedinuser = obj_loggedinuser;
                    intretval = objPackage.load(packageID);

                    // Only a failed load of a missing package returns early; other nonzero codes
                    // continue but skip getinstanceid and form loading, because those steps
                    // require 0.
                    if (!objPackage.ifexists && intretval != 0)
                    {
                        return intretval;
                    }

                    strCCL = objPackage.customscriptpath;
                    // Replaces the caller's page configuration through the ref parameter.
                    objPageconfig = objPackage.getpageconfig;

                    if (intretval == 0)
                        intretval = objPackage.getinstanceid(ref instanceId);

                    if (intretval == 0)
                    {
                        // The package's form instances are joined into one model document, and the
                        // dataset is released at once.
                        intretval = objPackage.getpackageforminstances(out formInstancesds);
                        packageFormXml = GetPackageFormXml(ref formInstancesds);
                        if (formInstancesds != null) { formInstancesds.Clear(); formInstancesds.Dispose(); }
                        formInstancesds = null;
                    }

                }

                objPackage.Dispose();
                objPackage = null;

                // Different definitions mean the association starts a separate workflow from
                // packageDefinitionID; equal definitions attach the package to the existing
                // workitem found above.
                if (packageDefinitionID != definitionID)
                {

                    definition objDef = new definition();
                    string instanceid = string.Empty;
                    using (objDef)
                    {
                        objDef.db = obj_db;
                        objDef.loggedinuser = obj_loggedinuser;
                        intretval = objDef.load(packageDefinitionID);
                        if (intretval == 0)
                        {
                            // The start activity XML of the association's definition becomes the
                            // template that receives the package's form values.
                            intretval = objDef.startactivityxml(ref definitionXml);
                         }
                    // GetMappedXml copies single values along the mapping rows, while SetMappedXml
                    // replaces whole instance elements by id.
                    if(newInstance == 1)
                    intretval = SetMappedXml(definitionXml, packageFormXml, out transformedXml);	
					else
					intretval = GetMappedXml(ref paramsds, definitionXml, packageFormXml, out transformedXml); 

                    // The mapped XML is wrapped in a form root before createworkflow receives it,
                    // so a result X becomes <form>X</form>.
                    transformedXml = "<form>" + transformedXml + "</form>";
                    if (intretval == 0)
                        intretval = objDef.createworkflow(packageDefinitionID, "", transformedXml, "", "", packageDefinitionID, 9.ToString(), 0, associationID, "", ref instanceid, ref newInstance);
                    }

                    objDef.Dispose();
                    objDef = null;

                    // After a new workflow is created, all workflow data of the package is
                    // converted for the caller.
                    if (intretval == 0)
                    {
                    WorkflowConversion objWC = new WorkflowConversion();
                    objWC.db = obj_db;
                    objWC.loggeduser = obj_loggedinuser;
                    intretval = objWC.AllWorkFlowDataJson(packageID, out workflowJson);
                    objWC.Dispose();
                    }

                }
                else
                {
                    // Looks up the workitem's participant_instance_id with quotes in the id
                    // doubled; a nonzero code stops the attach.
                    intretval = obj_db.GetSingleValue("select participant_instance_id from " + obj_db.datadb + " wf_participant " + obj_db.nolock + " where workitem_id='" + workItemID.Replace("'", "''") + "'", 0, ref workflowxml);

                    // AssociatePackage reloads the package and calls invokeassociate with this
                    // workitem.
                    if (intretval == 0)
                        intretval = AssociatePackage(packageID, workItemID);

                    if (intretval == 0)
                    {
                       WorkflowConversion objWC = new WorkflowConversion();
                       objWC.db = obj_db;
                       objWC.loggeduser = obj_loggedinuser;
                       // Here only this workitem's data is converted, whereas the new-workflow
                       // branch converts all of the package's workflow data.
                       intretval = objWC.DataJson(workItemID, out workflowJson);
                       objWC.Dispose();
                     }

                }

                // The mapping dataset is released after either branch has finished.
                if (paramsds != null) { paramsds.Clear(); paramsds.Dispose(); }

                paramsds = null;
            }
            catch (Exception exc)
            {
                errorlogger.logerror(exc);
                // Any exception replaces whatever code an earlier step produced with -1.
                intretval = -1;
            }

            return intretval;
        }

        #endregion

        #region "GetMappedXml"

        /// <param name="objParameterSds" type="ref DataSet">
        ///   objParameterSds  
        /// </param>
        /// <param name="definitionXml" type="out string">
        ///    definitionXml
        /// </param>
        /// <param name="formXml" type="ref string">
        ///    formXml
        /// </param>
         /// <param name="mappedXml" type="ref string">
        ///    mappedXml
        /// </param>
        /// <return type="int">
        ///    0- success -1 faliure
        /// </return>

        /// <summary_dates>
        /// Created date: 
        /// Last modified date: April-25-2014
        /// </summary_dates>

        int GetMappedXml(ref DataSet objParameterSds,string definitionXml, string formXml,out string mappedXml)
        {
            int rowCount = 0;

            string xml = string.Empty;
            string defparam = string.Empty;
            string frmparam = string.Empty;
            string dodname = string.Empty;
            string defparamval = string.Empty;
            string dodparam = string.Empty;
            string defparam1 = string.Empty;
            int intretval = 0;

            // mappedXml starts as the untouched definition, so a null mapping or an XML parse
            // failure returns the definition unchanged.
            mappedXml = definitionXml;

            try
            {

                if (objParameterSds != null)
                {
                    rowCount = objParameterSds.Tables[0].Rows.Count;

                    XmlDocument defDoc = new XmlDocument();
                    defDoc.LoadXml(definitionXml);

                    System.Xml.XmlDocument DomForm = new System.Xml.XmlDocument();
                    DomForm.LoadXml(formXml);

                    if (defDoc.HasChildNodes && DomForm.HasChildNodes)
                    {
                        System.Xml.XmlElement Root = defDoc.DocumentElement;
                        System.Xml.XmlElement FRoot = DomForm.DocumentElement;

                        for (int i = 0; i < rowCount; i++)
                        {
                            xml = "";
                            // Each mapping row holds two dotted paths of instance id and element
                            // name. Example: row (A.amount, B.total) selects
                            // //instance[@id='A']/amount in the definition and
                            // //instance[@id='B']/total in the form.
                            frmparam = objParameterSds.Tables[0].Rows[i][0].ToString();
                            defparam = objParameterSds.Tables[0].Rows[i][1].ToString();


                            // Rows with an empty second column are skipped; a path without a dot
                            // makes index 1 throw, which ends the whole mapping with -1 and the
                            // unmapped definition.
                            if (defparam != "" && defparam != null)
                            {
                                String[] strArr = null;
                                strArr = frmparam.Split('.');

                                String[] strArr1 = defparam.Split('.');
                                String defname = strArr[0].ToString();
                                defparamval = strArr[1].ToString();
                                dodname = strArr1[0].ToString();
                                dodparam = strArr1[1].ToString();


                                XmlNodeList ParamDefNode = Root.SelectNodes("//instance[@id='" + defname + "']/" + defparamval + "");
                                XmlNodeList ParamFormNode = FRoot.SelectNodes("//instance[@id='" + dodname + "']/" + dodparam + "");

                                // The replacement element takes the definition element's name and
                                // the inner XML of the first matching form node, or stays empty
                                // when the form has none; in the example, a total holding 250
                                // gives <amount>250</amount>.
                                xml = "<" + defparamval + ">";

                                if (ParamFormNode.Count > 0)
                                {
                                    xml = xml + ParamFormNode.Item(0).InnerXml;
                                }
                                xml = xml + "</" + defparamval + ">";

                                // Only the first matching definition node is replaced: it is
                                // removed, and the built element is added to its parent through
                                // xmlutil.appendnode.
                                if (ParamDefNode.Count > 0)
                                {
                                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                                    // Loading the built string first confirms that it parses;
                                    // malformed content throws into the catch.
                                    doc.LoadXml(xml);

                                    if (doc.HasChildNodes)
                                    {
                                        System.Xml.XmlElement parentnode = (System.Xml.XmlElement)ParamDefNode.Item(0).ParentNode;
                                        parentnode.RemoveChild(ParamDefNode.Item(0));
                                        System.Xml.XmlNode retXmlNode = null;
                                        xmlutil.appendnode(null, parentnode, xml, "", false, ref retXmlNode);
                                        retXmlNode = null;
                                        parentnode = null;
                                    }
                                }
                                ParamDefNode = null;
                                ParamFormNode = null;
                            }
                        }

                        Root = null;
                        FRoot = null;
                    }
                    DomForm = null;

                    // The result is the whole definition document with every mapped value applied.
                    mappedXml = defDoc.OuterXml;
                    defDoc = null;
                }

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);

                obj_db.logerror(ex, "wf_getmappedxml", "");
                intretval = -1;
            }

            return intretval;
        }

        #endregion
		#region "SetMappedXml"

        /// <param name="definitionXml" type="out string">
        ///    definitionXml
        /// </param>
        /// <param name="formXml" type="ref string">
        ///    formXml
        /// </param>
         /// <param name="mappedXml" type="ref string">
        ///    mappedXml
        /// </param>
        /// <return type="int">
        ///    0- success -1 faliure
        /// </return>

        /// <summary_dates>
        /// Created date: 
        /// Last modified date: April-25-2014
        /// </summary_dates>
		
		int SetMappedXml(string definitionXml, string formXml, out string mappedXml)
        {
            int intretval = 0;
            // mappedXml defaults to the definition, so a parse failure still returns it.
            mappedXml = definitionXml;
            

            try
            {
                XmlDocument definitionDocument = new XmlDocument();
                XmlDocument formDocument = new XmlDocument();        

                definitionDocument.LoadXml(definitionXml);
                formDocument.LoadXml(formXml);   

                if (formDocument.HasChildNodes)
                {
                    // Every instance element of the form replaces each definition instance with
                    // the same id attribute as a whole, and form instances with no counterpart are
                    // ignored. Example: the form's instance with id='A' substitutes for every
                    // definition instance with id='A'.
                    XmlNodeList formInstanceNodes = formDocument.SelectNodes("//instance");
                    
                    if (formInstanceNodes.Count > 0)
                    {
                        foreach (XmlNode formInstanceNode in formInstanceNodes)
                        {
                            string id = "";
                            
                            xmlutil.getattribute(null, formInstanceNode, "id", ref id);
                                    
                            XmlNodeList definitionInstanceNodes = definitionDocument.SelectNodes("//instance[@id='" + id + "']");
                            
                            if (definitionInstanceNodes.Count > 0)
                            {
                                foreach (XmlNode definitionInstanceNode in definitionInstanceNodes)
                                {

                                    System.Xml.XmlElement parentnode = (System.Xml.XmlElement)definitionInstanceNode.ParentNode;
                                    // The definition instance is removed, and the form instance's
                                    // outer XML is added to the same parent through
                                    // xmlutil.appendnode.
                                    parentnode.RemoveChild(definitionInstanceNode);
                                    System.Xml.XmlNode retXmlNode = null;
                                    xmlutil.appendnode(null, parentnode, formInstanceNode.OuterXml, "", false, ref retXmlNode);
                                    retXmlNode = null;

									parentnode = null;

                                }
                            }
                            definitionInstanceNodes = null;
                        }
                    }
                    formInstanceNodes = null;
                }

                // The serialized definition document is returned after all replacements.
                mappedXml = definitionDocument.OuterXml;

                definitionDocument = null;
                formDocument = null;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);

                obj_db.logerror(ex, "wf_setmappedxml", "");
            }

            return intretval;
        }

        #endregion

        #region "AssociatePackage"

        /// <summary_desc>
        ///    Associates the package
        /// </summary_desc>

        /// <param name="packageID" type="string">
        ///    packageID
        /// </param>
        /// <param name="workitemID" type="string">
        ///   workitemID
        /// </param>
        /// <return type="int">
        ///  0 - success -1 - error
        /// </return>

        /// <summary_dates>
        /// Created date: October-09-2014
        /// Last modified date: October-03-207
        /// </summary_dates>

        int AssociatePackage(string packageID, string workitemID)
        {
            int intRetval = 0;

            try
            {
                package objPackage = new package();
                objPackage.db = obj_db;
                objPackage.loggedinuser = obj_loggedinuser;
                objPackage.load(packageID);
                // The return value is invokeassociate's code for attaching the loaded package to
                // the workitem.
                intRetval = objPackage.invokeassociate(workitemID);
                objPackage.Dispose();
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);

                obj_db.logerror(ex, "associatepackage", "");
            }

            return intRetval;
        }

        #endregion
       
        #region "GetPackageFormXML"

        /// <summary_desc>
        ///    Gets the package form xml
        /// </summary_desc>

        /// <param name="objDataset" type="ref DataSet">
        ///   objDataset
        /// </param>
        /// <return type="string">
        ///   form xml
        /// </return>

        /// <summary_dates>
        /// Created date: July-31-2014
        /// Last modified date: October-03-207
        /// </summary_dates>

        string GetPackageFormXml(ref DataSet objDataset)
        {
            string xml = string.Empty;

            try
            {
                // Concatenates column 5 of every row inside one model root: rows holding X and Y
                // give <model>XY</model>, and no rows give <model></model>.
                xml = "<model>";

                if (objDataset != null)
                {

                    if (objDataset.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < objDataset.Tables[0].Rows.Count; i++)
                        {
                            xml = xml + objDataset.Tables[0].Rows[i][5].ToString();
                        }
                    }
                }
                xml = xml + "</model>";
            }
            catch (Exception ex)
            {
                // On an exception the partially built string is returned without its closing tag.
                errorlogger.logerror(ex);

                obj_db.logerror(ex, "GetPackageFormXml", "");
            }

            return xml;
        }
        #endregion

       #region "Dispose"


        protected bool IsDisposed = false;

        /// <summary>
        /// An explicit Dispose drops the db and user references and marks the instance disposed, so
        /// repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    obj_loggedinuser = null;
                    obj_db = null;

                    IsDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AssociateWorkflow()
        {
            // The finalizer passes false, leaving the references and IsDisposed untouched.
            Dispose(false);
        }

        #endregion

        #endregion

    }
}
