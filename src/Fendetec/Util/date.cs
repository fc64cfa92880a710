using System;
using System.Globalization;

namespace Fendetec.Util
{
    /// <summary>
    /// Date conversions between the formats of the server config: input (what a user types),
    /// system and db. Each returns 0, or -1 when the date doesn't parse.
    /// </summary>
    public static class date
    {
        public static int inputtosystem(string str_input, string str_inputformat, string str_sysformat, string str_locale, ref string str_system)
        {
            DateTime obj_date;
            CultureInfo obj_culture = culture(str_locale);
            if (!DateTime.TryParseExact(str_input, str_inputformat, obj_culture, DateTimeStyles.None, out obj_date) && !DateTime.TryParse(str_input, obj_culture, DateTimeStyles.None, out obj_date))
            {
                return -1;
            }
            str_system = obj_date.ToString(str_sysformat, CultureInfo.InvariantCulture);
            return 0;
        }

        public static int systemtodb(DateTime obj_date, string str_dbformat, string str_locale, ref string str_db)
        {
            str_db = obj_date.ToString(str_dbformat, CultureInfo.InvariantCulture);
            return 0;
        }

        private static CultureInfo culture(string str_locale)
        {
            try
            {
                return new CultureInfo(string.IsNullOrEmpty(str_locale) ? "en-US" : str_locale);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }
    }
}
