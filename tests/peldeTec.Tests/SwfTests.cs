/*
 * Drives the Swf input controls through the rendered Example page with bUnit, then reads the bound
 * Person or the JS interop calls to see the result. Each test gets its own freshly rendered page,
 * because xUnit creates a new class instance per test. Some tests also render a single control on
 * its own with explicit parameters, to reach cases the page does not set up. Number inputs are
 * driven as a user would: focus, a key-up, a change, then a blur.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using peldeTec.Controls;
using peldeTec.Pages;
using City = peldeTec.Pages.Example.City;
using Person = peldeTec.Pages.Example.Person;

namespace peldeTec.Tests
{
    /// <summary>
    /// The Swf inputs as the example page places them.
    /// </summary>
    public class SwfTests : AppContext
    {
        /// <summary>
        /// The page is rendered in the constructor, so every test starts from the page's initial
        /// bound values.
        /// </summary>
        private readonly IRenderedComponent<Example> page;

        public SwfTests() => page = Render<Example>();

        /// <summary>
        /// The Person is read afresh on each access, so assertions see values written after the
        /// page's events.
        /// </summary>
        private Person Person => InputTests.PersonOf(page);

        /// <summary>
        /// Four cities with IDs 1 to 4, used by the standalone combo, whose inverse and select-all
        /// results depend on this exact list.
        /// </summary>
        private static readonly List<City> Cities = new() { new() { ID = 1, NAME = "Lisbon" }, new() { ID = 2, NAME = "Lima" }, new() { ID = 3, NAME = "Oslo" }, new() { ID = 4, NAME = "Rome" } };

        [Fact]
        public void ComboOpensNarrowsAndPicksOneRow()
        {
            Assert.Equal("Pick a city", page.Find("#cmbHome").TextContent.Trim());
            // A click with a page position opens the drop-down through the openCombo JS call, with
            // the combo's name as its argument.
            page.Find("#cmbHome").Click(new MouseEventArgs { PageX = 1 });
            Assert.Equal("cmbHome", JSInterop.Invocations["openCombo"].Last().Arguments[0]);
            // Typing "os" into the search box leaves one matching row, and that row becomes the
            // value: HOME is 3.
            page.Find("#txtSearch_cmbHome_dd").Input("os");
            Assert.Equal(3, Person.HOME);
            // The search is cleared first, so every row is listed again before Lima is clicked.
            page.Find("#txtSearch_cmbHome_dd").Input("");
            page.FindAll("#cmbHome_dd tr.cmbDiv").First(r => r.TextContent.Contains("Lima")).Click();
            Assert.Equal(2, Person.HOME);
            Assert.Contains("Lima", page.Find("#cmbHome").TextContent);
            Assert.Equal("cmbHome", JSInterop.Invocations["closeCombo"].Last().Arguments[0]);
        }

        [Fact]
        public void MultiselectionTogglesByRowOrCheckboxAndCountsBeyondItsLimit()
        {
            // Starts with Rome (4) selected and shows at most 2 item names, so three selections
            // are summed up in a count badge.
            var combo = Render<SwfCombo<int, City>>(p => p.Add(x => x.Name, "cmb").Add(x => x.Multiselection, true)
                .Add(x => x.Values, new List<int> { 4 }).Add(x => x.DataSource, Cities).Add(x => x.FieldValue, "ID").Add(x => x.FieldText, "NAME")
                .Add(x => x.MaxDisplyaItem, (short)2));
            Assert.Contains("Rome", combo.Find("#cmb").TextContent);
            combo.FindAll("#cmb_dd tr.cmbDiv").First(r => r.TextContent.Contains("Lima")).Click();
            // Values keep the order they were picked in: 4 first, then Lima (2) by a row click,
            // then 3 by its checkbox.
            combo.Find("#opt_3").Change(true);
            Assert.Equal(new[] { 4, 2, 3 }, combo.Instance.Values);
            Assert.Equal("3", combo.Find("#cmb .badge").TextContent.Trim());
            // Clicking a selected row again removes it.
            combo.FindAll("#cmb_dd tr.cmbDiv").First(r => r.TextContent.Contains("Lima")).Click();
            Assert.Equal(new[] { 4, 3 }, combo.Instance.Values);
            // Inverse swaps selected and unselected items, so {4, 3} becomes {1, 2}. The result is
            // sorted first because its order is not part of the check.
            combo.Find("#btnInverse").Click();
            Assert.Equal(new[] { 1, 2 }, combo.Instance.Values.OrderBy(v => v));
            combo.Find("#chkSelectAllCmbItem").Change(true);
            Assert.Equal(4, combo.Instance.Values.Count);
            combo.Find("#chkSelectAllCmbItem").Change(false);
            Assert.Empty(combo.Instance.Values);

            var plain = Render<SwfCombo<string, string>>(p => p.Add(x => x.Name, "pln").Add(x => x.DataSource, new List<string> { "a", "b" })
                .Add(x => x.DisplayText, "Pick").Add(x => x.Value, "a"));
            // The first row is the bound value "a". Clicking it leaves no selected items, and the
            // caption falls back to DisplayText.
            plain.Find("#pln_dd tr.cmbDiv").Click();
            Assert.Empty(plain.Instance.SelectedItems);
            Assert.Equal("Pick", plain.Find("#pln").TextContent.Trim());
        }

        [Fact]
        public void NumberShowsItsFormatWhenBlurredAndTheRawValueWhileFocused()
        {
            // When not focused, the input shows the formatted value; when focused, it turns into a
            // number input that holds the raw value.
            Assert.Equal("1,234.50", page.Find("#numSalary").GetAttribute("value"));
            page.Find("#numSalary").Focus();
            Assert.Equal("number", page.Find("#numSalary").GetAttribute("type"));
            Assert.Equal("1234.50", page.Find("#numSalary").GetAttribute("value"));
            page.Find("#numSalary").KeyUp(new KeyboardEventArgs { Key = "5" });
            page.Find("#numSalary").Change("2500.755");
            page.Find("#numSalary").Blur();
            // 2500.755 is stored as 2500.76, so the value is rounded to two places before it is
            // written back and reformatted.
            Assert.Equal(2500.76m, Person.SALARY);
            Assert.Equal("2,500.76", page.Find("#numSalary").GetAttribute("value"));
            // The age input renders its minimum and maximum as the min and max attributes.
            Assert.Equal(new[] { "18", "120" }, new[] { page.Find("#numAge").GetAttribute("min"), page.Find("#numAge").GetAttribute("max") });
            page.Find("#numAge").Focus();
            page.Find("#numAge").KeyUp(new KeyboardEventArgs { Key = "4" });
            page.Find("#numAge").Change("42");
            Assert.Equal(42, Person.AGE);

            byte value = 0;
            var small = Render<SwfNum<byte>>(p => p.Add(x => x.ValueChanged, (byte b) => value = b));
            small.Find("input").Focus();
            small.Find("input").KeyUp(new KeyboardEventArgs { Key = "9" });
            // 300 does not fit in a byte (0 to 255), so ValueChanged leaves value at 0; 200 fits
            // and is raised.
            small.Find("input").Change("300");
            Assert.Equal(0, value);
            small.Find("input").Change("200");
            Assert.Equal(200, value);

            decimal price = 0;
            // With the currency format "C", typing the plain 12 is still accepted.
            var currency = Render<SwfNum<decimal>>(p => p.Add(x => x.Format, "C").Add(x => x.ValueChanged, (decimal d) => price = d));
            currency.Find("input").Focus();
            currency.Find("input").KeyUp(new KeyboardEventArgs { Key = "2" });
            currency.Find("input").Change("12");
            currency.Find("input").Blur();
            Assert.Equal(12m, price);
            var count = Render<SwfNum<int>>(p => p.Add(x => x.Format, "#,###"));
            count.Find("input").Focus();
            count.Find("input").KeyUp(new KeyboardEventArgs { Key = "0" });
            // With the format "#,###", a zero value still goes back to a text input once blurred.
            count.Find("input").Change("0");
            count.Find("input").Blur();
            Assert.Equal("text", count.Find("input").GetAttribute("type"));

            decimal? optional = null;
            // A nullable type parameter takes the same path and delivers 7.5.
            var nullable = Render<SwfNum<decimal?>>(p => p.Add(x => x.ValueChanged, (decimal? d) => optional = d));
            nullable.Find("input").Focus();
            nullable.Find("input").KeyUp(new KeyboardEventArgs { Key = "7" });
            nullable.Find("input").Change("7.5");
            nullable.Find("input").Blur();
            Assert.Equal(7.5m, optional);
        }

        [Fact]
        public void CheckboxesStoreTheirOwnNumbers()
        {
            // The two selectors overlap and some labels are empty, so blanks are dropped and
            // duplicates removed before the day names are compared.
            Assert.Equal(new[] { "Mon", "Tue", "Sun" }, page.FindAll("#chkDays label, label[for^=chkDays_]").Select(l => l.TextContent.Trim()).Where(t => t.Length > 0).Distinct());
            page.Find("#chkDays_2").Click();
            // The third box stores 7, not its index of 2, so each option carries its own number.
            Assert.Equal(new byte[] { 7 }, Person.DAYS);
            Assert.True(page.Find("#chkDays_2").HasAttribute("checked"));
            page.Find("#chkDays_0").Click();
            // After ticking box 0 (1) and unticking box 2 (7), only 1 is left.
            page.Find("#chkDays_2").Click();
            Assert.Equal(new byte[] { 1 }, Person.DAYS);
        }

        [Fact]
        public void RadioStoresTheChosenNumberAndNoneIsZero()
        {
            Assert.Equal(0, Person.SHIFT);
            // At the start no radio is checked and SHIFT is 0.
            Assert.Empty(page.FindAll("input[type=radio][name=rdoShift]:checked, #rdoShift_0[checked], #rdoShift_1[checked]"));
            page.Find("#rdoShift_1").Click();
            // The second option stores 2, while its value attribute is the text "Night".
            Assert.Equal(2, Person.SHIFT);
            Assert.Equal("Night", page.Find("#rdoShift_1").GetAttribute("value"));
        }

        [Fact]
        public void TextAndNumberKeepTheirIdsAndMoveFocusBetweenTheBoxes()
        {
            // Focusing the second box must not replace either box's id.
            page.Find("#txtInvoice2").Focus();
            Assert.NotNull(page.Find("#txtInvoice"));
            Assert.NotNull(page.Find("#txtInvoice2"));
            page.Find("#txtInvoice2").Change("77");
            Assert.Equal(77, Person.INV_NO);
            page.Find("#txtInvoice").Focus();
            page.Find("#txtInvoice").KeyDown(new KeyboardEventArgs { Key = "Enter" });
            // Enter moves focus through the setFocus JS call, from a box to the next one and from
            // the last box to the next control, dtPeriod.
            Assert.Equal("txtInvoice2", JSInterop.Invocations["setFocus"].Last().Arguments[0]);
            page.Find("#txtRange2").Focus();
            page.Find("#txtRange2").KeyDown(new KeyboardEventArgs { Key = "Enter" });
            Assert.Equal("txtRange3", JSInterop.Invocations["setFocus"].Last().Arguments[0]);
            page.Find("#txtRange3").Focus();
            page.Find("#txtRange3").KeyDown(new KeyboardEventArgs { Key = "Enter" });
            Assert.Equal("dtPeriod", JSInterop.Invocations["setFocus"].Last().Arguments[0]);

            page.Find("#txtRange3").Focus();
            page.Find("#txtRange").Change("A");
            page.Find("#txtRange2").Change("5");
            page.Find("#txtRange3").Change("9");
            // The three range boxes are bound to the prefix, the start and the end.
            Assert.Equal("A 5-9", $"{Person.RANGE_PREFIX} {Person.RANGE_FROM}-{Person.RANGE_TO}");
        }

        [Fact]
        public void DateRangeHasTwoInputsAndKeepsAGivenToCaption()
        {
            // The second box's caption defaults to "To", and a given ToCaption replaces it.
            Assert.Contains("To", page.Find("#dtPeriod").ParentElement.TextContent);
            page.Find("#dtPeriod2").Change("2026-06-30");
            Assert.Equal(new DateTime(2026, 6, 30), Person.TO);
            var range = Render<SwfDate_From_To>(p => p.Add(x => x.Name, "r").Add(x => x.ToCaption, "Until"));
            Assert.Contains("Until", range.Markup);
            Assert.DoesNotContain(">To<", range.Markup);
        }

        [Fact]
        public void ProgressBarShowsOnlyWhileRunning()
        {
            // The bar is hidden at 0 and at 100 percent, so it shows only for values in between.
            Assert.Empty(Render<SwfProgressBar>(p => p.Add(x => x.Percentage, 0)).FindAll(".progress"));
            Assert.Empty(Render<SwfProgressBar>(p => p.Add(x => x.Percentage, 100)).FindAll(".progress"));
            var bar = Render<SwfProgressBar>(p => p.Add(x => x.Percentage, 40).Add(x => x.Width, "50%"));
            // The inner bar's width comes from Percentage, and the outer track's width from Width.
            Assert.Equal("width: 40%;", bar.Find(".progress-bar").GetAttribute("style"));
            Assert.Equal("width: 50%;", bar.Find(".progress").GetAttribute("style"));
        }

        [Fact]
        public void PasswordChangeValidatesItsRules()
        {
            // The password form is the last form on the page. An empty submit reports one message
            // per field, in field order.
            page.FindAll("form").Last().Submit();
            Assert.Equal(new[] { "Give Old PASSWORD", "Give New PASSWORD", "Give Confirm PASSWORD" }, page.FindAll(".validation-errors li").Select(li => li.TextContent));
            page.Find("#pwOld").Change("old");
            page.Find("#pwNew").Change("short");
            page.Find("#pwConfirm").Change("other");
            page.FindAll("form").Last().Submit();
            Assert.Contains("PASSWORD must be minimum 10 characters", page.Find(".validation-errors").TextContent);
            Assert.Contains("Mismatch with new PASSWORD", page.Find(".validation-errors").TextContent);
            page.Find("#pwNew").Change("aaaaaaaaaa");
            page.FindAll("form").Last().Submit();
            // Ten identical lowercase letters still fail, so the rule asks for more than length;
            // the accepted value mixes cases, digits and a symbol.
            Assert.Contains("PASSWORD must be minimum 10 characters", page.Find(".validation-errors").TextContent);
            page.Find("#pwNew").Change("Abcdef12+x");
            page.Find("#pwConfirm").Change("Abcdef12+x");
            page.FindAll("form").Last().Submit();
            Assert.Contains("Password changed", page.Markup);
        }
    }
}
