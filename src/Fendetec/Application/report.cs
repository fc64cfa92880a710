/*
 * Gives namedrow the table portal_sys_reports with the columns report_id and report_name.
 */
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>A report (portal_sys_reports).</summary>
    public class report : namedrow
    {
        public report() : base("portal_sys_reports", "report_id", "report_name")
        {
        }
    }
}
