/*
 * Holds three string lists for assets, metadata and positions, each created empty by the
 * constructor so callers can add to them without null checks.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;

namespace Fendetec.Version5.Metadata
{
    public class DisplayField
    {

        public DisplayField()
        {
            assetList = new List<string>();
            metaDataList = new List<string>();
            positionList = new List<string>();
        }
        public List<string> assetList;
        public List<string> metaDataList;
        public List<string> positionList;


    }
}
