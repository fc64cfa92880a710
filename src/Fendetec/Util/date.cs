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

        /// <summary>
        /// A date typed by a user (str_inputformat, or any form of str_locale) as text in the system
        /// date format.
        /// </summary>
        public static int inputtosystem(string str_input, string str_inputformat, string str_sysformat, string str_locale, ref string str_sysdate)
        {
            try
            {
                DateTime dt_value;
                CultureInfo obj_culture = string.IsNullOrEmpty(str_locale) ? CultureInfo.InvariantCulture : new CultureInfo(str_locale, false);
                if (!DateTime.TryParseExact(str_input, str_inputformat, obj_culture, DateTimeStyles.None, out dt_value) && !DateTime.TryParse(str_input, obj_culture, DateTimeStyles.None, out dt_value))
                {
                    return -1;
                }
                str_sysdate = dt_value.ToString(str_sysformat, CultureInfo.InvariantCulture);
                return 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Util.date.inputtosystem");
                return -1;
            }
        }
        #endregion methods
    }
}
