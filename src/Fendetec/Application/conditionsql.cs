using System;
using System.Globalization;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>
    /// Builds one condition of a view's filter, such as "user_lastname like @cond0". The values go
    /// into db.namedvalues and are bound as parameters when the view's query runs.
    /// </summary>
    public class conditionsql : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }

        /// <summary>
        /// Condition types: eq, ne, gt, lt, ge, le, co (contains), sw (starts with), ew (ends with),
        /// bt (between str_fromdate and str_todate). Data type 4 compares dates (system format in,
        /// whole days); 1 compares numbers. An empty column, or no value for the condition, gives an
        /// empty condition. str_customcond "custom" means the value is the one given.
        /// </summary>
        public int getconditionsql(string str_column, string str_conditiontype, string str_customcond, string str_value, int int_datatype, string str_fromdate, string str_todate, ref string str_condition)
        {
            str_condition = "";
            if (str_column == null || str_column.Trim() == "")
            {
                return -1;
            }
            string str_type = (str_conditiontype ?? "").ToLower();
            if (str_type == "bt")
            {
                if (string.IsNullOrEmpty(str_fromdate) || string.IsNullOrEmpty(str_todate))
                {
                    return -1;
                }
                str_condition = str_column + " between " + addvalue(todbvalue(str_fromdate, int_datatype, false)) + " and " + addvalue(todbvalue(str_todate, int_datatype, true));
                return 0;
            }
            if (string.IsNullOrEmpty(str_value))
            {
                // a lone date of a range is compared on its own
                if (!string.IsNullOrEmpty(str_fromdate))
                {
                    str_condition = str_column + " >= " + addvalue(todbvalue(str_fromdate, int_datatype, false));
                }
                else if (!string.IsNullOrEmpty(str_todate))
                {
                    str_condition = str_column + " <= " + addvalue(todbvalue(str_todate, int_datatype, true));
                }
                return str_condition == "" ? -1 : 0;
            }
            switch (str_type)
            {
                case "co":
                    str_condition = str_column + " like " + addvalue("%" + str_value + "%");
                    break;
                case "sw":
                    str_condition = str_column + " like " + addvalue(str_value + "%");
                    break;
                case "ew":
                    str_condition = str_column + " like " + addvalue("%" + str_value);
                    break;
                case "ne":
                    str_condition = str_column + " <> " + addvalue(todbvalue(str_value, int_datatype, false));
                    break;
                case "gt":
                    str_condition = str_column + " > " + addvalue(todbvalue(str_value, int_datatype, true));
                    break;
                case "lt":
                    str_condition = str_column + " < " + addvalue(todbvalue(str_value, int_datatype, false));
                    break;
                case "ge":
                    str_condition = str_column + " >= " + addvalue(todbvalue(str_value, int_datatype, false));
                    break;
                case "le":
                    str_condition = str_column + " <= " + addvalue(todbvalue(str_value, int_datatype, true));
                    break;
                default:
                    if (int_datatype == 4)
                    {
                        str_condition = str_column + " between " + addvalue(todbvalue(str_value, int_datatype, false)) + " and " + addvalue(todbvalue(str_value, int_datatype, true));
                    }
                    else
                    {
                        str_condition = str_column + " = " + addvalue(todbvalue(str_value, int_datatype, false));
                    }
                    break;
            }
            return 0;
        }

        /// <summary>A date (system format) in the db format, at the start or the end of its day; a number as a number.</summary>
        private object todbvalue(string str_value, int int_datatype, bool bool_endofday)
        {
            if (int_datatype == 4)
            {
                DateTime obj_date;
                if (DateTime.TryParseExact(str_value, obj_db.SysDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out obj_date))
                {
                    return (bool_endofday ? obj_date.Date.AddDays(1).AddSeconds(-1) : obj_date.Date).ToString(obj_db.DbDateFormat, CultureInfo.InvariantCulture);
                }
            }
            decimal dec_value;
            if (int_datatype == 1 && decimal.TryParse(str_value, NumberStyles.Number, CultureInfo.InvariantCulture, out dec_value))
            {
                return dec_value;
            }
            return str_value;
        }

        private string addvalue(object obj_value)
        {
            string str_name = "@cond" + obj_db.namedvalues.Count;
            obj_db.namedvalues[str_name] = obj_value;
            return str_name;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
    }
}
