using System;
using System.Globalization;

namespace Fendetec.Util
{
    /// <summary>
    /// Turns dates between the system's DateTime and the text forms of the database and the user interface.
    /// Methods return 0 when done and -1 when they failed (the exception is logged).
    /// </summary>
    public static class date
    {
        #region methods
        /// <summary>
        /// The system date dt_value as database text, in the install's database date format
        /// (karomidb.DbDateFormat) and the calendar of str_locale.
        /// </summary>
        public static int systemtodb(DateTime dt_value, string str_dbdateformat, string str_locale, ref string str_dbdate)
        {
            try
            {
                CultureInfo obj_culture = string.IsNullOrEmpty(str_locale) ? CultureInfo.InvariantCulture : new CultureInfo(str_locale, false);
                str_dbdate = dt_value.ToString(string.IsNullOrEmpty(str_dbdateformat) ? "yyyy-MM-dd HH:mm:ss" : str_dbdateformat, obj_culture);
                return 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Util.date.systemtodb");
                return -1;
            }
        }
        #endregion methods
    }
}
