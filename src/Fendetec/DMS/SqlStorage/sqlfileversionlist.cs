/*
 * Keeps loaded file versions in the order they were added: add builds a sqlfileversion from the
 * list's db and user, loads it by id and keeps it only when found.
 */
using System.Collections;
using System.Collections.Generic;
using Fendetec.Util;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>A list of file versions (sqlfile.getallversion fills it).</summary>
    public class sqlfileversionlist : IEnumerable<sqlfileversion>
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private List<sqlfileversion> obj_versions = new List<sqlfileversion>();
        #endregion variables

        /// <summary>
        /// Set db and loggedinuser before calling add, since each new version takes the values set
        /// at that moment.
        /// </summary>
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }

        /// <summary>Loads version str_versionid into the list.</summary>
        public int add(string str_versionid)
        {
            sqlfileversion obj_version = new sqlfileversion();
            obj_version.db = obj_db;
            obj_version.loggedinuser = obj_loggedinuser;
            // load returns -1 when no row has this id; that version is left out and the -1 is
            // passed back.
            int int_return = obj_version.load(str_versionid);
            if (int_return == 0)
            {
                obj_versions.Add(obj_version);
            }
            return int_return;
        }

        public IEnumerator<sqlfileversion> GetEnumerator()
        {
            return obj_versions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
