/*
 * A department as a namedrow over portal_department's department_id and department_name columns.
 */
using Fendetec.Util;

namespace Fendetec.Portal
{
    /// <summary>A department of the tenant (portal_department).</summary>
    public class department : namedrow
    {
        public department() : base("portal_department", "department_id", "department_name")
        {
        }

        /// <summary>
        /// Read-only alias of the inherited name.
        /// </summary>
        public string departmentname { get { return name; } }
    }
}
