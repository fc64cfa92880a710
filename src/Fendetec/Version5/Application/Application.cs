/*
 * Holds the identifier and name of an application together with the identifier of the tenant it
 * belongs to.
 */
namespace Fendetec.Version5.Application
{
    public class Application
    {
        public string applicationId { get; set; }
        public string applicationName { get; set; }
        public string tenantId { get; set; }

    }
}
