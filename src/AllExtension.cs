/*
 * Turns loosely typed values such as DBNull, boxed numbers and typed text into text, numbers,
 * dates, times and booleans, and into SQL literals. Most conversions go through toString and
 * toDecimal, so null becomes "" and then 0, and text that cannot be parsed gives a zero value
 * instead of throwing. Numbers and dates try the current culture before the invariant one; times
 * use only the invariant culture.
 */
using System.Collections;
using System.Globalization;

namespace peldeTec
{
    /// <summary>
    /// Lenient conversions and tests shared by the controls and the data layer; each accepts any
    /// value, null included.
    /// </summary>
    public static class AllExtension
    {
        /// <summary>
        /// Numeric zero counts as empty but a bool never does, so false is not empty; any type not
        /// listed, such as a Guid, is never empty.
        /// </summary>
        public static bool isEmpty(this object value)
        {
            switch (value)
            {
                case null: return true;
                case DBNull: return true;
                case string s: return string.IsNullOrWhiteSpace(s);
                case DateTime d: return d == default;
                case TimeSpan t: return t == default;
                case bool: return false;
                case byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal: return Convert.ToDecimal(value) == 0;
                default: return false;
            }
        }

        public static string toString(this object value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// Truncates toward zero, so "-2.7" gives -2; a value outside the int range throws
        /// OverflowException from the cast.
        /// </summary>
        public static int toInteger(this object value)
        {
            return (int)Math.Truncate(value.toDecimal());
        }

        public static decimal toDecimal(this object value)
        {
            switch (value)
            {
                case null: return 0;
                case bool b: return b ? 1 : 0;
                case byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal: return Convert.ToDecimal(value);
            }
            string text = value.toString().Trim();
            if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal result)) return result;
            if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result)) return result;
            // Text that neither culture parses, such as "abc", falls through to 0.
            return 0;
        }

        public static DateTime toDateTime(this object value)
        {
            if (value is DateTime d) return d;
            if (DateTime.TryParse(value.toString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime result)) return result;
            if (DateTime.TryParse(value.toString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out result)) return result;
            // MinValue equals default(DateTime), so a failed parse reads as empty to isEmpty.
            return DateTime.MinValue;
        }

        public static TimeSpan toTimeSpan(this object value)
        {
            if (value is TimeSpan t) return t;
            if (value is DateTime d) return d.TimeOfDay;
            if (TimeSpan.TryParse(value.toString(), CultureInfo.InvariantCulture, out TimeSpan result)) return result;
            // Text holding a date with its time fails the TimeSpan parse and keeps only its time
            // of day here.
            if (DateTime.TryParse(value.toString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time)) return time.TimeOfDay;
            return TimeSpan.Zero;
        }

        public static bool toBoolean(this object value)
        {
            if (value is bool b) return b;
            if (bool.TryParse(value.toString().Trim(), out b)) return b;
            // bool.TryParse ignores case; other text is read as a number, so "1" is true and "no"
            // or null is false.
            return value.toDecimal() != 0;
        }

        public static bool equals(this object value, object other)
        {
            // Compares text, so 1 equals "1" and null equals "", but 1.0m ("1.0") does not equal
            // 1.
            return value.toString() == other.toString();
        }

        /// <summary>
        /// A collection holds an element equal to find; otherwise the value's text holds any of the
        /// parts of find split on separator, ignoring case.
        /// </summary>
        public static bool contains(this object value, object find, char separator)
        {
            if (value is IEnumerable items && value is not string)
            {
                return items.Cast<object>().Any(x => x.equals(find));
            }
            string text = value.toString();
            var parts = find.toString().Split(separator).Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
            // A find made only of separators and blanks, such as ",", is searched as a whole and
            // with case.
            if (parts.Length == 0) return text.Contains(find.toString());
            // Example: text "Red Apple" and find "apple, pear" split to apple and pear; apple
            // matches ignoring case, giving true.
            return parts.Any(x => text.Contains(x, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Shows the digits of the text in the UI culture's own digits.
        /// </summary>
        public static string toLungNum(this object value)
        {
            string[] digits = CultureInfo.CurrentUICulture.NumberFormat.NativeDigits;
            string text = value.toString();
            if (digits[0] == "0") return text;
            return string.Concat(text.Select(c => c >= '0' && c <= '9' ? digits[c - '0'] : c.ToString()));
        }

        /// <summary>
        /// A SQL literal: "C"/"S" text, "N" number, "DT" date and time, "T" time, "B" bit; "null"
        /// for an empty value when nullIfEmpty is set.
        /// </summary>
        public static string toSql(this object value, string type, bool nullIfEmpty = false)
        {
            // Zero, blank text and DateTime.MinValue all become the bare null literal, while false
            // stays "0" under "B".
            if (nullIfEmpty && value.isEmpty()) return "null";
            switch (type)
            {
                case "N": return value.toDecimal().ToString(CultureInfo.InvariantCulture);
                case "DT": return "'" + value.toDateTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                // hh gives hours 0 to 23, so a TimeSpan of 1 day 2 hours loses its day and gives
                // '02:00:00'.
                case "T": return "'" + value.toTimeSpan().ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture) + "'";
                case "B": return value.toBoolean() ? "1" : "0";
                // Any other type code, "C" and "S" included, is quoted with each ' doubled:
                // O'Brien gives 'O''Brien'.
                default: return "'" + value.toString().Replace("'", "''") + "'";
            }
        }

        public static bool isNumber(this string value)
        {
            // NumberStyles.Number allows a sign, a point and group separators but no exponent or
            // currency, so "1.5" is true and "1e3" false.
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out _);
        }
    }
}
