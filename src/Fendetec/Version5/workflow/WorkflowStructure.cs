using System.Collections.Generic;
using Fendetec.Version5.XmlJson;

namespace Fendetec.Version5.workflow
{
    /// <summary>
    /// A workflow request as the client edits it: the workflow elements (definition, request, work item,
    /// participant) and the forms' field sets.
    /// </summary>
    public class WorkflowStructure
    {
        public WfElements wfelements { get; set; }
        public List<Fieldset> instance { get; set; }
    }
}
