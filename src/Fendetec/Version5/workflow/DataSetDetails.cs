using System.Collections.Generic;

namespace Fendetec.Version5.workflow
{
    /// <summary>The lists of values asked for by a form (GetDataSetById): one MasterData with its values each.</summary>
    public class DataSetDetails
    {
        public List<MasterData> Values { get; set; }
    }
}
