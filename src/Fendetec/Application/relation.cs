using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>A relation between the objects of an application (appl_relation).</summary>
    public class relation : namedrow
    {
        public relation() : base("appl_relation", "relation_id", "relation_name")
        {
        }
    }
}
