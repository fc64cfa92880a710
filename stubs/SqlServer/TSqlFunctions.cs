// Part of the SQL Server stand-in (a stand-in for Microsoft SQL Server that runs T-SQL on SQLite), not product code.
// T-SQL built-in functions registered as SQLite functions. Dates travel as text 'yyyy-MM-dd HH:mm:ss'.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal static class TSqlFunctions
    {
        static readonly object Gate = new object();
        static bool registered;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly CultureInfo Us = CultureInfo.GetCultureInfo("en-US");
        static readonly string[] IsoFormats = {
            "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss" };
        static readonly string[] DayFirstFormats = { "d/M/yyyy", "d/M/yyyy H:mm:ss", "d/M/yyyy H:mm", "d.M.yyyy", "d-M-yyyy", "d/M/yy" };
        /// <summary>
        /// Style 121 gives no milliseconds in this stub, while SQL Server's style 121 ends in .mmm.
        /// </summary>
        static readonly Dictionary<int, string> Styles = new Dictionary<int, string> {
            { 1, "MM/dd/yy" }, { 3, "dd/MM/yy" }, { 23, "yyyy-MM-dd" }, { 101, "MM/dd/yyyy" }, { 102, "yyyy.MM.dd" }, { 103, "dd/MM/yyyy" },
            { 104, "dd.MM.yyyy" }, { 105, "dd-MM-yyyy" }, { 108, "HH:mm:ss" }, { 110, "MM-dd-yyyy" }, { 111, "yyyy/MM/dd" }, { 112, "yyyyMMdd" },
            { 120, "yyyy-MM-dd HH:mm:ss" }, { 121, "yyyy-MM-dd HH:mm:ss" }, { 126, "yyyy-MM-ddTHH:mm:ss" } };

        /// <summary>Registers the functions once; must run before the first SqliteConnection opens.</summary>
        internal static void Register()
        {
            lock (Gate)
            {
                if (registered) return;
                registered = true;
                foreach (var t in typeof(TSqlFunctions).GetNestedTypes(BindingFlags.NonPublic))
                    if (typeof(SqliteFunction).IsAssignableFrom(t)) SqliteFunction.RegisterFunction(t);
            }
        }

        internal static string Fmt(DateTime d) { return d.ToString("yyyy-MM-dd HH:mm:ss", Inv); }
        static bool Null(object v) { return v == null || v is DBNull; }
        static string Text(object v) { return v as string ?? Convert.ToString(v, Inv); }

        static DateTime? ToDate(object v, int style = 0)
        {
            if (Null(v)) return null;
            if (v is DateTime) return (DateTime)v;
            if (v is long || v is double) return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv));
            DateTime d;
            string s = Text(v).Trim();
            if (s.Length == 0) return new DateTime(1900, 1, 1);
            if (DateTime.TryParseExact(s, IsoFormats, Inv, DateTimeStyles.None, out d)) return d;
            if ((style == 3 || style == 103 || style == 104 || style == 105) && DateTime.TryParseExact(s, DayFirstFormats, Inv, DateTimeStyles.None, out d)) return d;
            if (DateTime.TryParse(s, Us, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
            throw new FormatException("Conversion failed when converting date and/or time from character string '" + s + "'.");
        }

        static long ToLong(object v)
        {
            if (v is long) return (long)v;
            if (v is double) return (long)(double)v;
            long l;
            if (long.TryParse(Text(v).Trim(), NumberStyles.Integer, Inv, out l)) return l;
            throw new FormatException("Conversion failed when converting the value '" + Text(v) + "' to data type int.");
        }

        static string Part(object p)
        {
            switch (Text(p).Trim().ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "dd": case "d": case "day": return "day";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "w": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                default: throw new ArgumentException("Invalid date part '" + Text(p) + "'.");
            }
        }

        static long DatePart(string part, DateTime d)
        {
            switch (part)
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                case "day": return d.Day;
                case "week": return (d.DayOfYear - 1 + (int)new DateTime(d.Year, 1, 1).DayOfWeek) / 7 + 1;
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                default: return d.Millisecond;
            }
        }

        internal static object TsqlConvert(string type, object v, int style)
        {
            if (Null(v)) return DBNull.Value;
            type = type.Trim().ToLowerInvariant();
            int paren = type.IndexOf('('), len = -1, parsed;
            string bt = (paren < 0 ? type : type.Substring(0, paren)).Trim();
            if (paren >= 0 && int.TryParse(type.Substring(paren + 1).TrimEnd(')', ' '), out parsed)) len = parsed;
            switch (bt)
            {
                // Every date type comes back as text cut to whole seconds with no offset,
                // including datetime2 and datetimeoffset, and time on the line below drops its
                // fraction too; SQL Server keeps fractional seconds for these types and an offset
                // for datetimeoffset.
                case "datetime": case "datetime2": case "smalldatetime": case "datetimeoffset": return Fmt(ToDate(v, style).Value);
                case "date": return ToDate(v, style).Value.ToString("yyyy-MM-dd", Inv);
                case "time": return ToDate(v, style).Value.ToString("HH:mm:ss", Inv);
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                    {
                        string s = Text(v), f;
                        if (style != 0 && Styles.TryGetValue(style, out f) && (v is string || v is DateTime))
                        {
                            DateTime? d = null;
                            try { d = ToDate(v); } catch (FormatException) { }
                            if (d != null) s = d.Value.ToString(f, Inv);
                        }
                        if (len < 0 && paren < 0) len = 30;
                        return len > 0 && s.Length > len ? s.Substring(0, len) : s;
                    }
                case "int": case "bigint": case "smallint": case "tinyint": return ToLong(v);
                // Only numeric values convert to bit here, so 'TRUE' or 'FALSE' throws a
                // FormatException from ToLong; SQL Server accepts those two strings and converts
                // them to 1 and 0.
                case "bit": return ToLong(v) != 0 ? 1L : 0L;
                case "decimal": case "numeric": case "float": case "real": case "money": case "smallmoney":
                    // Precision and scale are ignored and the value becomes a double. For
                    // CONVERT(decimal(10,2), '1.234'), int.TryParse fails on "10,2" and the result
                    // is 1.234, where SQL Server rounds to the exact decimal 1.23.
                    return v is double ? v : (object)Convert.ToDouble(v is string ? ((string)v).Trim() : v, Inv);
                default: return v;
            }
        }

        /// <summary>
        /// The time is returned as text cut to whole seconds by Fmt, so getdate and getutcdate
        /// below both lose the fractional part, while SQL Server's GETDATE and GETUTCDATE return a
        /// datetime that keeps milliseconds.
        /// </summary>
        [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        sealed class GetDate : SqliteFunction { public override object Invoke(object[] a) { return Fmt(DateTime.Now); } }

        [SqliteFunction(Name = "getutcdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        sealed class GetUtcDate : SqliteFunction { public override object Invoke(object[] a) { return Fmt(DateTime.UtcNow); } }

        [SqliteFunction(Name = "newid", Arguments = 0, FuncType = FunctionType.Scalar)]
        sealed class NewId : SqliteFunction { public override object Invoke(object[] a) { return Guid.NewGuid().ToString().ToUpperInvariant(); } }

        [SqliteFunction(Name = "tsql_convert", Arguments = -1, FuncType = FunctionType.Scalar)]
        sealed class TConvert : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a.Length < 2) throw new ArgumentException("convert needs a type and a value.");
                return TsqlConvert(Text(a[0]), a[1], a.Length > 2 && !Null(a[2]) ? (int)ToLong(a[2]) : 0);
            }
        }

        [SqliteFunction(Name = "dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
        sealed class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                var d = ToDate(a[2]);
                if (d == null || Null(a[1])) return DBNull.Value;
                long n = ToLong(a[1]);
                DateTime x = d.Value;
                switch (Part(a[0]))
                {
                    case "year": x = x.AddYears((int)n); break;
                    case "quarter": x = x.AddMonths((int)n * 3); break;
                    case "month": x = x.AddMonths((int)n); break;
                    case "week": x = x.AddDays(7 * n); break;
                    case "hour": x = x.AddHours(n); break;
                    case "minute": x = x.AddMinutes(n); break;
                    case "second": x = x.AddSeconds(n); break;
                    case "millisecond": x = x.AddMilliseconds(n); break;
                    default: x = x.AddDays(n); break; // day, dayofyear, weekday
                }
                // Fmt cuts the result to whole seconds, so adding 500 milliseconds to a
                // whole-second time gives back the same time here, while SQL Server's DATEADD on a
                // datetime shows .500.
                return Fmt(x);
            }
        }

        [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        sealed class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                var p = Part(a[0]);
                DateTime? x0 = ToDate(a[1]), y0 = ToDate(a[2]);
                if (x0 == null || y0 == null) return DBNull.Value;
                DateTime x = x0.Value, y = y0.Value;
                switch (p) // counts boundaries crossed, like SQL Server
                {
                    case "year": return (long)(y.Year - x.Year);
                    case "quarter": return (long)((y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3));
                    case "month": return (long)((y.Year * 12 + y.Month) - (x.Year * 12 + x.Month));
                    case "week": return (long)(y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).Days / 7;
                    case "hour": return y.Ticks / TimeSpan.TicksPerHour - x.Ticks / TimeSpan.TicksPerHour;
                    case "minute": return y.Ticks / TimeSpan.TicksPerMinute - x.Ticks / TimeSpan.TicksPerMinute;
                    case "second": return y.Ticks / TimeSpan.TicksPerSecond - x.Ticks / TimeSpan.TicksPerSecond;
                    case "millisecond": return y.Ticks / TimeSpan.TicksPerMillisecond - x.Ticks / TimeSpan.TicksPerMillisecond;
                    default: return (long)(y.Date - x.Date).Days;
                }
            }
        }

        [SqliteFunction(Name = "datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
        sealed class DatePartF : SqliteFunction
        {
            public override object Invoke(object[] a) { var d = ToDate(a[1]); return d == null ? (object)DBNull.Value : DatePart(Part(a[0]), d.Value); }
        }

        [SqliteFunction(Name = "year", Arguments = 1, FuncType = FunctionType.Scalar)]
        sealed class Year : SqliteFunction { public override object Invoke(object[] a) { var d = ToDate(a[0]); return d == null ? (object)DBNull.Value : (long)d.Value.Year; } }

        [SqliteFunction(Name = "month", Arguments = 1, FuncType = FunctionType.Scalar)]
        sealed class Month : SqliteFunction { public override object Invoke(object[] a) { var d = ToDate(a[0]); return d == null ? (object)DBNull.Value : (long)d.Value.Month; } }

        [SqliteFunction(Name = "day", Arguments = 1, FuncType = FunctionType.Scalar)]
        sealed class Day : SqliteFunction { public override object Invoke(object[] a) { var d = ToDate(a[0]); return d == null ? (object)DBNull.Value : (long)d.Value.Day; } }

        [SqliteFunction(Name = "datename", Arguments = 2, FuncType = FunctionType.Scalar)]
        sealed class DateName : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                var d = ToDate(a[1]);
                if (d == null) return DBNull.Value;
                string p = Part(a[0]);
                if (p == "month") return d.Value.ToString("MMMM", Us);
                if (p == "weekday") return d.Value.ToString("dddd", Us);
                return DatePart(p, d.Value).ToString(Inv);
            }
        }

        /// <summary>round(x, n[, f]): keeps an integer an integer, as SQL Server does (SQLite's round gives a real).</summary>
        [SqliteFunction(Name = "tsql_round", Arguments = -1, FuncType = FunctionType.Scalar)]
        sealed class Round : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a.Length < 2 || Null(a[0]) || Null(a[1])) return DBNull.Value;
                int n = (int)ToLong(a[1]);
                bool truncate = a.Length > 2 && !Null(a[2]) && ToLong(a[2]) != 0;
                if (a[0] is long)
                {
                    if (n >= 0) return a[0];
                    long unit = (long)Math.Pow(10, -n), v = (long)a[0], rest = v % unit;
                    return v - rest + (!truncate && Math.Abs(rest) * 2 >= unit ? Math.Sign(v) * unit : 0);
                }
                // A non-integer value is returned as a double here, whereas SQL Server keeps the
                // decimal type and its scale, so ROUND(1.2345, 2) gives 1.2300 there and 1.23
                // here.
                double x = Convert.ToDouble(a[0], Inv), f = Math.Pow(10, n);
                return truncate ? Math.Truncate(x * f) / f : Math.Round(x * f, MidpointRounding.AwayFromZero) / f;
            }
        }

        /// <summary>str(x[, length[, decimals]]): the number right-aligned in length characters ('*' when it doesn't fit).</summary>
        /// <summary>power(x, y): of x's type, as T-SQL gives it (an integer for an integer x).</summary>
        [SqliteFunction(Name = "power", Arguments = 2, FuncType = FunctionType.Scalar)]
        sealed class Power : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0]) || Null(a[1])) return DBNull.Value;
                double r = Math.Pow(Convert.ToDouble(a[0], Inv), Convert.ToDouble(a[1], Inv));
                return a[0] is long ? (object)(long)r : r;
            }
        }

        [SqliteFunction(Name = "str", Arguments = -1, FuncType = FunctionType.Scalar)]
        sealed class Str : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0])) return DBNull.Value;
                int len = a.Length > 1 ? (int)ToLong(a[1]) : 10, dec = a.Length > 2 ? (int)ToLong(a[2]) : 0;
                double x = Math.Round(Convert.ToDouble(a[0], Inv), dec, MidpointRounding.AwayFromZero);
                string s = x.ToString("F" + dec, Inv);
                return s.Length > len ? new string('*', len) : s.PadLeft(len);
            }
        }

        [SqliteFunction(Name = "len", Arguments = 1, FuncType = FunctionType.Scalar)]
        sealed class Len : SqliteFunction { public override object Invoke(object[] a) { return Null(a[0]) ? (object)DBNull.Value : (long)Text(a[0]).TrimEnd(' ').Length; } }

        [SqliteFunction(Name = "charindex", Arguments = -1, FuncType = FunctionType.Scalar)]
        sealed class CharIndex : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a.Length < 2 || Null(a[0]) || Null(a[1])) return DBNull.Value;
                string f = Text(a[0]), s = Text(a[1]);
                long start = a.Length > 2 && !Null(a[2]) ? Math.Max(1, ToLong(a[2])) : 1;
                if (f.Length == 0 || start > s.Length) return 0L;
                return (long)(s.IndexOf(f, (int)start - 1, StringComparison.OrdinalIgnoreCase) + 1); // default collation is case-insensitive
            }
        }

        [SqliteFunction(Name = "tsql_left", Arguments = 2, FuncType = FunctionType.Scalar)]
        sealed class Left : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0]) || Null(a[1])) return DBNull.Value;
                string s = Text(a[0]); long n = ToLong(a[1]);
                if (n < 0) throw new ArgumentException("Invalid length parameter passed to the left function.");
                return s.Substring(0, (int)Math.Min(n, s.Length));
            }
        }

        [SqliteFunction(Name = "tsql_right", Arguments = 2, FuncType = FunctionType.Scalar)]
        sealed class Right : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a[0]) || Null(a[1])) return DBNull.Value;
                string s = Text(a[0]); long n = ToLong(a[1]);
                if (n < 0) throw new ArgumentException("Invalid length parameter passed to the right function.");
                return s.Substring(s.Length - (int)Math.Min(n, s.Length));
            }
        }
    }
}
