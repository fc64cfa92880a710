/*
 * A mail template as a namedrow over portal_msg_email_template's template_id and template_name
 * columns.
 */
using Fendetec.Util;

namespace Fendetec.Messaging
{
    /// <summary>A mail template (portal_msg_email_template).</summary>
    public class emailtemplate : namedrow
    {
        public emailtemplate() : base("portal_msg_email_template", "template_id", "template_name")
        {
        }
    }
}
