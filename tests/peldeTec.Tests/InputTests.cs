/*
 * Renders the example page once per test, drives its Valbemex inputs with bUnit events and checks
 * three outputs. The first is the bound Person model, read by reflection from the page's private
 * field. The second is the validation text gathered by Errors, and the third is the JavaScript
 * calls recorded by JSInterop. Some tests also render a control on its own, outside the page, to
 * reach settings the page doesn't use. xUnit builds a new class instance for each test, so each
 * test starts from a freshly rendered page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using peldeTec.Controls;
using peldeTec.Pages;
using Person = peldeTec.Pages.Example.Person;

namespace peldeTec.Tests
{
    /// <summary>
    /// The Valbemex inputs as the example page places them.
    /// </summary>
    public class InputTests : AppContext
    {
        /// <summary>
        /// Set once by the constructor and used by every helper and step of a test.
        /// </summary>
        private IRenderedComponent<Example> page;

        public InputTests() => page = Render<Example>();

        /// <summary>
        /// Fetched through PersonOf on every read, so each assertion sees whatever object the
        /// page's field holds at that moment.
        /// </summary>
        private Person Person => PersonOf(page);

        /// <summary>
        /// The model that the example page binds its inputs to.
        /// </summary>
        internal static Person PersonOf(IRenderedComponent<Example> page) =>
            (Person)typeof(Example).GetField("person", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page.Instance);

        /// <summary>
        /// Joins the text of every small.text-danger element with "|", so no messages give "" and
        /// two give "a|b". The tests compare the whole string, so any other message on the page
        /// makes them fail.
        /// </summary>
        private string Errors => string.Join("|", page.FindAll("small.text-danger").Select(e => e.TextContent));

        [Fact]
        public void TextTakesItsFieldsAttributesAndBindsTheTypedValue()
        {
            Assert.Equal("Full name", page.Find("label[for=txtName]").TextContent);
            Assert.Equal("20", page.Find("#txtName").GetAttribute("maxlength"));
            // Leaving the empty box is expected to show the required message before anything has
            // been typed.
            page.Find("#txtName").Blur();
            Assert.Equal("Full name is required!", Errors);
            // Change raises the bound event with the typed text; the model takes it and the
            // required message is expected to clear.
            page.Find("#txtName").Change("Ann");
            Assert.Equal("Ann", Person.NAME);
            Assert.Equal("", Errors);
            // The note field is the same ValbemexText control, expected to render as a textarea
            // here.
            Assert.Equal("TEXTAREA", page.Find("#txtNote").TagName);
            page.Find("#txtNote").Change("a note");
            // The page's summary paragraph is expected to echo the note after the change.
            Assert.Contains("a note", page.Find("p:contains('Person:')").TextContent);

            // DefaultValue must only fill a model whose field is empty: kept already holds Ann and
            // stays Ann, while blank has no name and is expected to become Bob.
            var kept = new Person { NAME = "Ann" };
            var blank = new Person();
            // Both forms render this same fragment, a ValbemexText that names its model field by
            // the string NAME and carries the default.
            RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext> withDefault = context => b =>
            {
                b.OpenComponent<ValbemexText>(0);
                b.AddAttribute(1, "Field", "NAME");
                b.AddAttribute(2, "DefaultValue", "Bob");
                b.CloseComponent();
            };
            Render<Microsoft.AspNetCore.Components.Forms.EditForm>(p => p.Add(x => x.Model, kept).Add(x => x.ChildContent, withDefault));
            var filled = Render<Microsoft.AspNetCore.Components.Forms.EditForm>(p => p.Add(x => x.Model, blank).Add(x => x.ChildContent, withDefault));
            // WaitForAssertion retries the check until it passes or bUnit's timeout ends, so a
            // default written after the first render still counts.
            filled.WaitForAssertion(() => Assert.Equal("Bob", blank.NAME));
            Assert.Equal("Ann", kept.NAME);
        }

        [Fact]
        public async Task CheckValidationFailsOnlyWhileARequiredControlIsEmpty()
        {
            // CheckValidation returns whether the control passes and sets ErrorMessage; the page's
            // title control starts empty and fails with its caption in the message.
            var title = page.FindComponent<ValbemexTextLbl>();
            // InvokeAsync runs the call on the renderer's dispatcher, as bUnit needs for a method
            // that may change component state.
            Assert.False(await title.InvokeAsync(() => title.Instance.CheckValidation()));
            Assert.Equal("Title is required!", title.Instance.ErrorMessage);
            // Found by its Name among every ValbemexText on the page; it is expected to pass and
            // leave ErrorMessage empty.
            var note = page.FindComponents<ValbemexText>().First(t => t.Instance.Name == "txtNote");
            Assert.True(await note.InvokeAsync(() => note.Instance.CheckValidation()));
            Assert.Equal("", note.Instance.ErrorMessage);
            var city = page.FindComponents<ValbemexComboList>().First(c => c.Instance.Name == "cmbCity");
            Assert.True(await city.InvokeAsync(() => city.Instance.CheckValidation()));

            // A required combo list rendered on its own, with an empty list to choose from, is
            // expected to fail validation.
            var town = Render<ValbemexComboList>(p => p.Add(x => x.Name, "cmbTown").Add(x => x.Caption, "Town").Add(x => x.Required, true)
                .Add(x => x.ComboSettings, new ComboListData { DataSource = new List<Choice>(), ValueMember = "ID", TextMember = "NAME" }));
            Assert.False(await town.InvokeAsync(() => town.Instance.CheckValidation()));
            // The combo select takes the property names of its value and text, ID and NAME, as
            // strings; with no rows and Required set it fails and names its caption.
            var kind = Render<ValbemexComboSelect<string, Choice>>(p => p.Add(x => x.Caption, "Kind").Add(x => x.Required, true)
                .Add(x => x.FieldValue, "ID").Add(x => x.FieldText, "NAME").Add(x => x.DataSource, new List<Choice>()));
            Assert.False(await kind.InvokeAsync(() => kind.Instance.CheckValidation()));
            Assert.Equal("Kind is required!", kind.Instance.ErrorMessage);
        }

        [Fact]
        public void TextWithQualifierBindsBothValues()
        {
            // The title qualifier is a select with three fixed choices in this order.
            Assert.Equal(new[] { "Mr", "Ms", "Dr" }, page.FindAll("#cmbtxtTitle option").Select(o => o.TextContent));
            // The qualifier and the free text bind to two separate model fields, TITLE and
            // TITLE_TEXT.
            page.Find("#cmbtxtTitle").Change("Dr");
            page.Find("#txtTitle").Change("PhD");
            Assert.Equal("Dr", Person.TITLE);
            Assert.Equal("PhD", Person.TITLE_TEXT);

            // Rendered with a chosen value but no DataSource; the second render adds the source to
            // the same instance, and the options are expected to appear then, showing the IDs 1
            // and 2 as their text.
            var late = Render<ValbemexTextLbl>(p => p.Add(x => x.Name, "lblCity").Add(x => x.FieldValue, "ID").Add(x => x.CmbValue, 2));
            late.Render(p => p.Add(x => x.DataSource, new List<object> { new Example.City { ID = 1 }, new Example.City { ID = 2 } }));
            late.WaitForAssertion(() => Assert.Equal(new[] { "1", "2" }, late.FindAll("option").Select(o => o.TextContent)));
        }

        [Fact]
        public void DateIsBoundAndKeptInsideItsLimits()
        {
            // The model's birth date starts unset, so the date box starts with an empty value.
            Assert.Equal("", page.Find("#dtBirth").GetAttribute("value"));
            page.Find("#dtBirth").Blur();
            Assert.Equal("Birth is required!", Errors);
            // The value is typed in ISO form; after Blur the model holds that date and the box
            // shows it back in the same form.
            page.Find("#dtBirth").Change("1991-07-08");
            page.Find("#dtBirth").Blur();
            Assert.Equal(new DateTime(1991, 7, 8), Person.BIRTH);
            Assert.Equal("1991-07-08", page.Find("#dtBirth").GetAttribute("value"));
            // A year far past today is out of range: the model is expected to be set to today and
            // the message to name the limits, of which only the start is compared.
            page.Find("#dtBirth").Change("2999-01-01");
            page.Find("#dtBirth").Blur();
            Assert.Equal(DateTime.Today, Person.BIRTH);
            Assert.StartsWith("Date must be between 01/01/1900 and ", Errors);
        }

        [Fact]
        public void DateWithAFormatParsesTheTypedText()
        {
            // The value is read through ValueChanged, since this date has no model around it.
            DateTime value = default;
            var date = Render<ValbemexDate>(p => p.Add(x => x.Format, "dd/MM/yyyy").Add(x => x.ValueChanged, (DateTime d) => value = d));
            // With dd/MM/yyyy the first pair is the day, so 05/06/2020 is 5 June 2020, not 6 May.
            date.Find("input").Change("05/06/2020");
            Assert.Equal(new DateTime(2020, 6, 5), value);
            // Blur must keep the parsed date and show it again in the same format.
            date.Find("input").Blur();
            Assert.Equal(new DateTime(2020, 6, 5), value);
            Assert.Equal("05/06/2020", date.Find("input").GetAttribute("value"));
        }

        [Fact]
        public void DateBoxesShowTheBoundDateAndCompleteAShortYear()
        {
            // The page's joined date, 15 March 2024, is split into day, month and year boxes.
            Assert.Equal(new[] { "15", "03", "2024" }, new[] { "#dtJoined", "#eMnth", "#eYear" }.Select(id => page.Find(id).GetAttribute("value")));
            // A new day followed by leaving the box rebuilds the date from all three boxes: 20
            // with 03 and 2024 gives 20 March 2024.
            page.Find("#dtJoined").Input("20");
            page.Find("#dtJoined").FocusOut();
            Assert.Equal(new DateTime(2024, 3, 20), Person.JOINED);
            page.Find("#dtJoined").Input("5");
            page.Find("#eMnth").Input("06");
            // A two-digit year is completed, 25 becoming 2025, and Enter in the year box commits 5
            // June 2025.
            page.Find("#eYear").Input("25");
            page.Find("#eYear").KeyUp(new KeyboardEventArgs { Key = "Enter" });
            Assert.Equal(new DateTime(2025, 6, 5), Person.JOINED);
            // The calendar button is expected to open the browser picker through exactly one
            // clickForDatePicker call.
            page.Find("label.btn-light").Click();
            Assert.Single(JSInterop.Invocations["clickForDatePicker"]);
            // The hidden input carries the picker's ISO value back into the model and into the day
            // box.
            page.Find("#hiddenDate").Change("2023-11-30");
            Assert.Equal(new DateTime(2023, 11, 30), Person.JOINED);
            Assert.Equal("30", page.Find("#dtJoined").GetAttribute("value"));
            // Clearing the hidden input is expected to set the model date to null and empty the
            // day box.
            page.Find("#hiddenDate").Change("");
            Assert.Null(Person.JOINED);
            Assert.Equal("", page.Find("#dtJoined").GetAttribute("value"));
        }

        [Fact]
        public void TimeWithAFormatParsesTheTypedTime()
        {
            // The time control parses the typed text into the TimeSpan field.
            page.Find("#tmStart").Change("14:30:15");
            Assert.Equal(new TimeSpan(14, 30, 15), Person.START);
            // Text that doesn't parse is expected to store TimeSpan.MinValue rather than keep the
            // earlier time.
            page.Find("#tmStart").Change("not a time");
            Assert.Equal(TimeSpan.MinValue, Person.START);
        }

        [Fact]
        public void CheckboxAndCheckboxListEditTheirValues()
        {
            page.Find("#chkPerson").Change(true);
            Assert.True(Person.MEMBER);
            // The list's checkboxes carry no id, which tells them apart from the page's other
            // checkboxes.
            const string boxes = "div > input[type=checkbox]:not([id])";
            // The boxes are found again before each change so the event reaches elements of the
            // latest render. Checking the second and third, then unchecking the second, is
            // expected to leave only the third box's value, Blue.
            page.FindAll(boxes)[1].Change(true);
            page.FindAll(boxes)[2].Change(true);
            page.FindAll(boxes)[1].Change(false);
            Assert.Equal(new[] { "Blue" }, Person.TAGS);
        }

        [Fact]
        public void ComboListNarrowsThePopupByTheTypedTextAndPicksARow()
        {
            // Two key-ups, l then i, are expected to narrow the popup rows to Lisbon and Lima.
            page.Find("#cmbCity").KeyUp(new KeyboardEventArgs { Key = "l" });
            page.Find("#cmbCity").KeyUp(new KeyboardEventArgs { Key = "i" });
            var combo = page.FindComponents<ValbemexComboList>().First(c => c.Instance.Name == "cmbCity");
            var rows = combo.FindAll(".modal-body tr.clickable");
            Assert.Equal(new[] { "Lisbon", "Lima" }, rows.Select(r => r.TextContent.Trim()));
            // Picking a row must store its value and its text in two model fields, close the popup
            // and show the text in the box.
            rows[1].Click();
            Assert.Equal("2", Person.CITY);
            Assert.Equal("Lima", Person.CITY_TEXT);
            Assert.Empty(combo.FindAll(".modal-body"));
            Assert.Equal("Lima", page.Find("#cmbCity").GetAttribute("value"));
        }

        /// <summary>
        /// Rows for the controls rendered on their own: ID is the value, NAME the text, and
        /// IS_ACTIVE false is expected to disable the row's option.
        /// </summary>
        public class Choice
        {
            public int ID { get; set; }
            public string NAME { get; set; }
            public bool IS_ACTIVE { get; set; }
        }

        [Fact]
        public void ComboSelectBindsTheChosenRowsAndDisablesInactiveOnes()
        {
            // A multiple select on the page binds the chosen values as strings into CATEGORIES.
            page.Find("#selCategories").Change(new[] { "1", "2" });
            Assert.Equal(new[] { "1", "2" }, Person.CATEGORIES);

            object item = null;
            // ItemChanged is expected to hand back the whole chosen row, not only its value.
            var select = Render<ValbemexComboSelect<string, Choice>>(p => p.Add(x => x.FieldValue, "ID").Add(x => x.FieldText, "NAME")
                .Add(x => x.DataSource, new List<Choice> { new() { ID = 1, NAME = "On", IS_ACTIVE = true }, new() { ID = 2, NAME = "Off" } })
                .Add(x => x.ItemChanged, (object i) => item = i));
            // The second row, Off, has IS_ACTIVE false and is disabled; On is not.
            Assert.True(select.FindAll("option")[1].HasAttribute("disabled"));
            Assert.False(select.FindAll("option")[0].HasAttribute("disabled"));
            select.Find("select").Change("1");
            Assert.Equal("On", ((Choice)item).NAME);
        }

        [Fact]
        public void ButtonShowsIconCaptionTooltipAndLoadingItsLabel()
        {
            // The button is expected to carry its icon class, a tooltip span with its text and the
            // Swftooltip class.
            var button = page.Find("#btnHello");
            Assert.Contains("bi-hand-thumbs-up", button.InnerHtml);
            Assert.Equal("Shows a greeting", button.QuerySelector(".tooltiptext").TextContent);
            Assert.Contains("Swftooltip", button.ClassName);
            Assert.Contains("Loading...", page.FindComponent<ValbemexLoading>().Markup);
        }

        [Fact]
        public void EnterAndArrowsMoveAlongTheFormControls()
        {
            // These four keys on different controls are expected to give exactly two setFocus
            // calls, to txtNote and then cmbCity with true as the second argument, and one
            // focusNextElement call with false.
            page.Find("#txtName").KeyDown(new KeyboardEventArgs { Key = "Enter" });
            page.Find("#txtTitle").KeyDown(new KeyboardEventArgs { Key = "ArrowUp" });
            page.Find("#chkPerson").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
            page.Find("#chkPerson").KeyDown(new KeyboardEventArgs { Key = "Tab" });
            Assert.Equal(new[] { "txtNote,True", "cmbCity,True" }, JSInterop.Invocations["setFocus"].Select(i => string.Join(",", i.Arguments)));
            Assert.Equal(false, JSInterop.Invocations["focusNextElement"].Single().Arguments[0]);
        }

        [Fact]
        public void PagedInputsAreReadOnlyUntilEditAndSaveKeepsTheRecord()
        {
            // The pager binds Person records; its inputs stay disabled until Edit is clicked.
            var pager = page.FindComponents<Pagination<Person>>().Single();
            // The pager reads the browser storage and moves to its last record after its first
            // render; the steps below start once it shows that record.
            page.WaitForAssertion(() => Assert.Equal("Bob", page.Find("#pgName").GetAttribute("value")));
            Assert.True(page.Find("#pgName").HasAttribute("disabled"));
            pager.Find("#pbtnEdit").Click();
            // Edit focuses the first input from a worker thread after 100 ms; waiting for that call
            // keeps it from racing the key moves below.
            Assert.True(SpinWait.SpinUntil(() => JSInterop.Invocations["setFocus"].Any(i => (string)i.Arguments[0] == "pgName"), 5000));
            Assert.False(page.Find("#pgName").HasAttribute("disabled"));
            Assert.False(page.Find("#pgBirth").HasAttribute("disabled"));
            Assert.False(page.Find("#pgMember").HasAttribute("disabled"));
            // Saving with an empty name is expected to show the required message and leave the
            // inputs editable.
            page.Find("#pgName").Change("");
            pager.Find("#pbtnSave").Click();
            Assert.Equal("Name is required!", Errors);
            // ArrowDown from the member checkbox and Enter from the city are expected to carry
            // focus on to the Save button.
            page.Find("#pgMember").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
            page.Find("#pgCity").KeyDown(new KeyboardEventArgs { Key = "Enter" });
            Assert.Contains("pbtnSave,True", JSInterop.Invocations["setFocus"].Select(i => string.Join(",", i.Arguments)));
            // A valid save returns the inputs to read-only, keeps the edited name on the record
            // and shows the Edit button again.
            page.Find("#pgName").Change("Cy");
            pager.Find("#pbtnSave").Click();
            Assert.True(page.Find("#pgName").HasAttribute("disabled"));
            Assert.True(page.Find("#pgBirth").HasAttribute("disabled"));
            Assert.Equal("Cy", page.Find("#pgName").GetAttribute("value"));
            Assert.NotEmpty(pager.FindAll("#pbtnEdit"));
        }
    }
}
