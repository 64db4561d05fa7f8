/*
 * Checks the lenient helpers, paging arithmetic and date text that the controls rely on, plus one
 * local-storage lookup through the shared AppContext's JS interop. Each class exercises its
 * helpers in isolation, so no test depends on another test's state. The one test that changes a
 * culture restores it before it leaves.
 */
using System.Globalization;
using peldeTec.Controls;

namespace peldeTec.Tests
{
    public class AllExtensionTests
    {
        [Fact]
        public void IsEmptyCoversNullBlankDefaultsAndZero()
        {
            // Null, DBNull, whitespace-only text and the zero or default value of each type listed
            // count as empty.
            Assert.True(AllExtension.isEmpty(null));
            Assert.True(DBNull.Value.isEmpty());
            Assert.True("  ".isEmpty());
            Assert.True(default(DateTime).isEmpty());
            Assert.True(TimeSpan.Zero.isEmpty());
            Assert.True(0m.isEmpty());
            Assert.True(((short)0).isEmpty());
            Assert.False("a".isEmpty());
            // False and a nonzero number count as values.
            Assert.False(false.isEmpty());
            Assert.False(3.isEmpty());
        }

        [Fact]
        public void ConversionsAreLenient()
        {
            Assert.Equal("", AllExtension.toString(null));
            // "12.7" gives 12, so the fraction is dropped rather than rounded.
            Assert.Equal(12, "12.7".toInteger());
            // Unparsable input yields the type's zero value instead of throwing.
            Assert.Equal(0, "abc".toInteger());
            Assert.Equal(1234.5m, "1,234.5".toDecimal());
            Assert.Equal(1, true.toInteger());
            Assert.Equal(new DateTime(2024, 2, 29), "2024-02-29".toDateTime());
            // A failed date parse gives DateTime.MinValue, and a failed time parse gives
            // TimeSpan.Zero.
            Assert.Equal(DateTime.MinValue, "not a date".toDateTime());
            Assert.Equal(new TimeSpan(8, 30, 0), "08:30".toTimeSpan());
            Assert.Equal(TimeSpan.Zero, "x".toTimeSpan());
            Assert.True("True".toBoolean());
            Assert.True("1".toBoolean());
            Assert.True(2.toBoolean());
            Assert.False("no".toBoolean());
            // Values of different types compare equal when they hold the same value, as 5 and "5"
            // do here.
            Assert.True(AllExtension.equals(5, "5"));
            Assert.False(AllExtension.equals(null, "x"));
            Assert.True("12.50".isNumber());
            Assert.False("12/5".isNumber());
        }

        [Fact]
        public void ContainsMatchesPartsOrElements()
        {
            // "beta" finds "Beta", so text matching ignores case.
            Assert.True("Alpha Beta".contains("beta", ','));
            // The argument is split on the separator and any one part may match, so "alp" from
            // "zz,alp" is enough.
            Assert.True("Alpha".contains("zz,alp", ','));
            Assert.False("Alpha".contains("zz,yy", ','));
            Assert.True("color:red;disable".contains("disable", ';'));
            // A list is matched by whole elements, so 7 is found but 17 is not.
            Assert.True(new List<int> { 1, 7 }.contains(7, ','));
            Assert.False(new List<int> { 1, 7 }.contains(17, ','));
        }

        [Fact]
        public void ToSqlWritesEachKindOfLiteral()
        {
            // C and S quote text and double any embedded quote; N writes a bare number.
            Assert.Equal("'O''Brien'", "O'Brien".toSql("C"));
            Assert.Equal("'x'", "x".toSql("S"));
            Assert.Equal("12.5", 12.5m.toSql("N"));
            // Dates and times are written as quoted literals in a fixed pattern, independent of
            // the current culture.
            Assert.Equal("'2024-03-01 14:05:00'", new DateTime(2024, 3, 1, 14, 5, 0).toSql("DT"));
            Assert.Equal("'08:30:00'", new TimeSpan(8, 30, 0).toSql("T"));
            Assert.Equal("1", true.toSql("B"));
            // With the nullable flag set, false still writes 0, because false is not empty.
            Assert.Equal("0", false.toSql("B", true));
            // Only an empty value becomes null, as "" and 0 do here; without the flag, "" stays as
            // two quotes.
            Assert.Equal("null", "".toSql("C", true));
            Assert.Equal("null", 0.toSql("N", true));
            Assert.Equal("''", "".toSql("C"));
        }

        [Fact]
        public void ToLungNumShowsTheUiCulturesDigits()
        {
            var culture = CultureInfo.CurrentUICulture;
            // CurrentUICulture is ambient state, so the finally block puts it back and other tests
            // keep their culture.
            try
            {
                var arabic = (CultureInfo)new CultureInfo("ar-SA").Clone();
                // The digit set is placed on a cloned culture, so the culture object built on the
                // line above is left unchanged.
                arabic.NumberFormat.NativeDigits = "٠١٢٣٤٥٦٧٨٩".Select(c => c.ToString()).ToArray();
                CultureInfo.CurrentUICulture = arabic;
                // Only the digits are swapped; the slash, the space and the letters stay as they
                // are.
                Assert.Equal("١٢/٣ ab", "12/3 ab".toLungNum());
                CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
                Assert.Equal("12/3 ab", "12/3 ab".toLungNum());
            }
            finally { CultureInfo.CurrentUICulture = culture; }
        }
    }

    public class DGPagingTests
    {
        [Fact]
        public void PageArithmeticStaysInsideThePages()
        {
            var paging = new DGPaging { PageSize = 10 };
            // With PageSize 10, MaxPageNo is the ceiling of the count divided by 10, so 21 items
            // give 3 pages. Zero items still give page 1.
            Assert.Equal(1, paging.MaxPageNo(0));
            Assert.Equal(3, paging.MaxPageNo(21));
            // The previous page of 1 stays 1.
            Assert.Equal(1, paging.PrevPageNo(1));
            // The next page of the last page stays on that page.
            Assert.Equal(3, paging.NextPageNo(3, 21));
            Assert.Equal(2, paging.NextPageNo(1, 21));
            // Page 3 skips (3 - 1) * 10 = 20 items.
            Assert.Equal(20, paging.NumOfItemsToSkip(3));
            // The number taken is the page size, whatever the total count.
            Assert.Equal(10, paging.NumOfItemsToTake(21));
        }

        [Fact]
        public void PageStatusKeepsTheLastAndRaisesTheChangeWithItselfAsSender()
        {
            var paging = new DGPaging();
            object sender = null;
            paging.PageStatusChanged += (o, e) => sender = o;
            // A new pager starts read-only.
            Assert.True(paging.ReadOnly);
            paging.PageStatus = AEDVStatus.Edit;
            Assert.False(paging.ReadOnly);
            // Saving raises PageStatusChanged with the pager as sender, records Edit as the last
            // status and makes the pager read-only again.
            paging.PageStatus = AEDVStatus.Save;
            Assert.Same(paging, sender);
            Assert.Equal(AEDVStatus.Edit, paging.PageLastStatus);
            Assert.True(paging.ReadOnly);
        }
    }

    public class CommonTests
    {
        [Fact]
        public void EncodeAndDecodeRoundTrip()
        {
            string encoded = Common.StringEncode("user 7");
            Assert.NotEqual("user 7", encoded);
            Assert.Equal("user 7", Common.StringDecode(encoded));
            // "-" decodes to an empty string.
            Assert.Equal("", Common.StringDecode("-"));
        }

        [Fact]
        public void TenureAndMonthsBetween()
        {
            // Each part counts from the start date: Jan 10 plus 2 years is 2022-01-10, plus 3
            // months is Apr 10, and 5 days more reach Apr 15.
            Assert.Equal("2 Years, 3 Months, 5 Days", Common.GetTenureText(new DateTime(2020, 1, 10), new DateTime(2022, 4, 15)));
            // Singular words are used for a count of 1, and zero parts are left out.
            Assert.Equal("1 Month, 1 Day", Common.GetTenureText(new DateTime(2024, 1, 31), new DateTime(2024, 3, 1)));
            Assert.Equal("1 Month, 23 Days", Common.GetTenureText(new DateTime(2023, 1, 15), new DateTime(2023, 3, 10)));
            // Feb 28 plus one month is Mar 28, and 30 days more reach Apr 27.
            Assert.Equal("1 Month, 30 Days", Common.GetTenureText(new DateTime(2023, 2, 28), new DateTime(2023, 4, 27)));
            // Equal dates give empty text, and an end date before the start date throws.
            Assert.Equal("", Common.GetTenureText(new DateTime(2024, 1, 1), new DateTime(2024, 1, 1)));
            Assert.Throws<ArgumentException>(() => Common.GetTenureText(new DateTime(2024, 2, 1), new DateTime(2024, 1, 1)));
            // By default, Jan 31 to Feb 28 is not a full month and gives 0. Passing false counts
            // it as 1, and a reversed range gives a negative count.
            Assert.Equal(0, Common.GetMonthsBetween(new DateTime(2024, 1, 31), new DateTime(2024, 2, 28)));
            Assert.Equal(1, Common.GetMonthsBetween(new DateTime(2024, 1, 31), new DateTime(2024, 2, 28), false));
            Assert.Equal(-2, Common.GetMonthsBetween(new DateTime(2024, 3, 1), new DateTime(2024, 1, 1)));
        }
    }

    public class LocalStorageTests : AppContext
    {
        [Fact]
        public async Task MissingKeyGivesNullAndCommonGivesTheDefault()
        {
            // The mocked getItem returns null for USER_ID, so LocalStorage returns null and
            // Common.GetValue falls back to the given default.
            JSInterop.Setup<string>("localStorage.getItem", "USER_ID").SetResult(null);
            Assert.Null(await new LocalStorage(JSInterop.JSRuntime).GetAsync<string>("USER_ID"));
            Assert.Equal("none", await Common.GetValue("USER_ID", JSInterop.JSRuntime, "none"));
        }
    }
}
