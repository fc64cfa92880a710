/*
 * Plain data holder for one browse: its identifier, display name and default flag.
 */
namespace Fendetec.Version5.DMS.Browse
{
    public class BrowseDetails
    {

        public string browseId { get; set; }
        public string browseName { get; set; }
        public bool isDefault { get; set; }

    }
}
