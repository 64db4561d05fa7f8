/*
 * Static helpers that keep Base64-wrapped strings in browser local storage through a LocalStorage
 * wrapper on the given IJSRuntime, and that turn two dates into tenure text or a month count.
 * SetValue passes each value through StringEncode before storing it, and GetValue passes what it
 * reads through StringDecode, so values should be written and read through this pair. Each storage
 * call builds its own LocalStorage, so the class keeps no connection state between calls.
 */
using Microsoft.JSInterop;

namespace peldeTec
{
    public class Common
    {
        public static string Errors = "";
        public static async void ClearStorage(IJSRuntime js)
        {
            LocalStorage localStorage = new (js);
            await localStorage.ClearAsync();
        }

        /// <summary>
        /// Returns void, so the caller cannot await the write, and a GetValue issued right after
        /// may run before the value is stored.
        /// </summary>
        public static async void SetValue(string key, string value, IJSRuntime js)
        {
            LocalStorage localStorage = new LocalStorage(js);
            await localStorage.SetAsync(key, StringEncode(value));
        }

        /// <summary>
        /// A missing key, or any exception while reading, yields defaultValue, which is returned as
        /// given without decoding; only a found value goes through StringDecode.
        /// </summary>
        public static async Task<string> GetValue(string key, IJSRuntime js, string defaultValue = "")
        {
            LocalStorage localStorage = new LocalStorage(js);
            string ret = null;
            try
            {
                ret = await localStorage.GetAsync<string>(key);
            }
            catch { }
            if (ret == null)
            {
                ret = defaultValue;
            }
            else
            {
                ret = StringDecode(ret);
            }
            return ret;
        }
        /// <summary>
        /// Puts a fixed marker in front of the text and Base64-encodes the UTF-8 bytes, so "ab" is
        /// stored as the Base64 of "#Valbemex_ab".
        /// </summary>
        public static string StringEncode(string plainText)
        {
            string ValbemexKey = "#Valbemex_";
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(ValbemexKey + plainText));
        }

        public static string StringDecode(string encodedText)
        {
            string ValbemexKey = "#Valbemex_";
            // A null or "-" input is treated as empty, and an empty Base64 string decodes to an
            // empty result.
            if (encodedText == null || encodedText == "-")
            {
                encodedText = "";
            }
            var data = Convert.FromBase64String(encodedText);

            // Replace removes every occurrence of the marker, including any inside the stored
            // text, not only the leading one.
            return System.Text.Encoding.UTF8.GetString(data).Replace(ValbemexKey, "");
        }

        public static string GetTenureText(DateTime startDate, DateTime endDate)
        {
            if (endDate < startDate)
                throw new ArgumentException("End date must be after start date");

            int years = endDate.Year - startDate.Year;
            int months = endDate.Month - startDate.Month;
            int days = endDate.Day - startDate.Day;

            // The days run from the start date moved on by the whole years and months: Jan 15 to
            // Mar 10 gives 1 month, 23 days.
            if (days < 0)
            {
                months--;
            }

            if (months < 0)
            {
                years--;
                months += 12;
            }
            // Trace for Mar 20 2020 to Jan 5 2023: years 3, months -2, days -15, so months becomes
            // -3, then years 2 and months 9, and days is Jan 5 2023 minus Dec 20 2022, which is
            // 16.
            days = (endDate.Date - startDate.Date.AddYears(years).AddMonths(months)).Days;
            string YearResult = years > 0 ? $"{years} Year{(years > 1 ? "s" : "")}, " : "";
            string MonthResult = months > 0 ? $"{months} Month{(months > 1 ? "s" : "")}, " : "";
            string DayResult = days > 0 ? $"{days} Day{(days > 1 ? "s" : "")}" : "";
            // The trim drops the comma left when a later part is empty, so Jan 1 2020 to Jan 1
            // 2021 gives "1 Year", and equal dates give an empty string.
            return $"{YearResult}{MonthResult}{DayResult}".Trim().TrimEnd(',');
        }

        /// <summary>
        /// Jan 31 to Feb 28 gives 1 calendar month, lowered to 0 because day 28 is before day 31
        /// when partialMonth is true; a start after the end gives a negative count.
        /// </summary>
        public static int GetMonthsBetween(DateTime startDate, DateTime endDate, bool partialMonth = true)
        {
            int totalMonths = (endDate.Year - startDate.Year) * 12
                            + (endDate.Month - startDate.Month);
            if (partialMonth && endDate.Day < startDate.Day)
                totalMonths--;
            return totalMonths;
        }
        /// <summary>
        /// Joins, with no separator, the string form of each named public property of row in the
        /// given order, so order {"A","B"} with A = 1 and B = "x" gives "1x".
        /// </summary>
        public static string ValbemexOrder<T>(string[] order, T row)
        {
            string result = "";
            foreach (var item in order)
            {
                result += typeof(T).GetProperty(item).GetValue(row).toString();
            }
            return result;
        }
    }
}
