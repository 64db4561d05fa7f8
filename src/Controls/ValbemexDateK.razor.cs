/*
 * Shows a date as three numeric boxes for day, month and year, plus a calendar button and a hidden
 * native date input, and binds the result to a nullable DateTime Value. Each box writes its text
 * into a field on input. onKeyUp then tidies the parts, moves focus with the JavaScript function
 * focusNextElement and, on Enter, fills in a missing month and year before ValidateDate builds and
 * parses the date. The calendar button and the Space key call clickForDatePicker on the hidden
 * input, whose change event reaches OnDatePicked, which refills the boxes. OnParametersSet copies
 * a newly bound Value into the boxes and records it in _shownValue, so a re-render that brings the
 * same Value leaves the user's typing alone.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;

namespace peldeTec.Controls
{
    public class ValbemexDateK : ValbemexBase
    {
        [Parameter]
        public DateTime? Value { get; set; }
        [Parameter]
        public EventCallback<DateTime?> ValueChanged { get; set; }
        [Inject] private IJSRuntime _js { get; set; }

        /// <summary>
        /// DateText holds the last composed or displayed text; ValidateDate builds it as
        /// year/month/day, while other paths store dd/MM/yyyy.
        /// </summary>
        private string DateText { get; set; }
        private string ErrorMessage { get; set; }

        /// <summary>
        /// Raw text of the three boxes; they stay null until a Value arrives or the user types.
        /// </summary>
        private string day, month, year;
        /// <summary>
        /// The last bound Value copied into the boxes, compared in OnParametersSet.
        /// </summary>
        private DateTime? _shownValue;
        private ElementReference HiddenDateInput;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "input-group mb-1");
            builder.AddAttribute(2, "style", "width:max-content");
            // focusout bubbles, so tabbing from one box to the next inside this div also runs
            // ValidateDate.
            builder.AddAttribute(3, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, ValidateDate));
            if (Caption.Length > 0)
            {
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "input-group-text valbemex-lable");
                builder.AddAttribute(6, "style", _Style[0]);
                builder.AddElementReferenceCapture(7, reference => _label = reference);
                builder.AddContent(8, Caption);
                builder.CloseElement();
            }
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "p-1 input-group form-control");
            builder.AddAttribute(11, "style", "width: 135px;vertical-align: middle;");

            builder.OpenElement(12, "input");
            // The day box takes Name as its id, while the month and year boxes use the fixed ids
            // eMnth and eYear.
            builder.AddAttribute(13, "id", Name);
            builder.AddAttribute(14, "type", "number");
            builder.AddAttribute(15, "class", "custom-input p-0");
            builder.AddAttribute(16, "style", "width: 20px;text-align:center;");
            builder.AddAttribute(17, "min", "1");
            builder.AddAttribute(18, "max", "31");
            builder.AddAttribute(19, "max-length", "2");
            builder.AddAttribute(20, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyUp));
            builder.AddAttribute(21, "onfocus", "this.select()");
            builder.AddAttribute(22, "autocomplete", "off");
            builder.AddAttribute(23, "placeholder", "dd");
            builder.AddAttribute(24, "value", BindConverter.FormatValue(day, CultureInfo.InvariantCulture));
            // The binder stores the box text in day on every input event, which fires before
            // keyup, so onKeyUp sees the current text.
            builder.AddAttribute(25, "oninput", EventCallback.Factory.CreateBinder(this, value => day = value, day, CultureInfo.InvariantCulture));
            // Marks value as the attribute this binder updates, so the renderer keeps it in step
            // with the DOM.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(26, "-\r\n        ");

            builder.OpenElement(27, "input");
            builder.AddAttribute(28, "id", "eMnth");
            builder.AddAttribute(29, "type", "number");
            builder.AddAttribute(30, "class", "custom-input p-0");
            builder.AddAttribute(31, "style", "width: 27px;text-align:center;");
            builder.AddAttribute(32, "min", "1");
            builder.AddAttribute(33, "max", "12");
            builder.AddAttribute(34, "MaxLength", "2");
            builder.AddAttribute(35, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyUp));
            builder.AddAttribute(36, "onfocus", "this.select()");
            builder.AddAttribute(37, "autocomplete", "off");
            builder.AddAttribute(38, "placeholder", "mm");
            builder.AddAttribute(39, "value", BindConverter.FormatValue(month, CultureInfo.InvariantCulture));
            builder.AddAttribute(40, "oninput", EventCallback.Factory.CreateBinder(this, value => month = value, month, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(41, "-\r\n        ");

            builder.OpenElement(42, "input");
            builder.AddAttribute(43, "id", "eYear");
            builder.AddAttribute(44, "type", "number");
            builder.AddAttribute(45, "class", "custom-input p-0");
            builder.AddAttribute(46, "style", "width: 36px;text-align:center; ");
            builder.AddAttribute(47, "min", "1901");
            builder.AddAttribute(48, "max", "2499");
            builder.AddAttribute(49, "MaxLength", "4");
            builder.AddAttribute(50, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyUp));
            builder.AddAttribute(51, "onfocus", "this.select()");
            builder.AddAttribute(52, "autocomplete", "off");
            builder.AddAttribute(53, "placeholder", "yyyy");
            builder.AddAttribute(54, "value", BindConverter.FormatValue(year, CultureInfo.InvariantCulture));
            builder.AddAttribute(55, "oninput", EventCallback.Factory.CreateBinder(this, value => year = value, year, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n\r\n        ");

            builder.OpenElement(57, "label");
            builder.AddAttribute(58, "type", "button");
            builder.AddAttribute(59, "class", "btn btn-light ms-1 p-0 px-1");
            builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCalendar));
            builder.AddAttribute(61, "style", "z-index: 1;");
            builder.AddAttribute(62, "readonly");
            builder.AddMarkupContent(63, "<i class=\"bi bi-calendar3\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(64, "\r\n\r\n        ");

            // The hidden date input is disabled and 1px wide behind the boxes; it opens only
            // through clickForDatePicker with the captured DateInputRef.
            builder.OpenElement(65, "input");
            builder.AddAttribute(66, "id", "hiddenDate");
            builder.AddAttribute(67, "style", "position: absolute;top:30px;left:0px;height:1px;width:1px;z-index: -1;");
            builder.AddAttribute(68, "disabled");
            builder.AddAttribute(69, "type", "date");
            builder.AddAttribute(70, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnDatePicked));
            builder.AddElementReferenceCapture(71, reference => DateInputRef = reference);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "text-danger");
                builder.AddContent(74, ErrorMessage);
                builder.CloseElement();
            }
            builder.AddMarkupContent(75, "<style>\r\n    .custom-input {\r\n    border: 0px; /* Green border */\r\n    padding: 2px; /* Inner padding */\r\n    }\r\n\r\n    .custom-input:focus {\r\n    outline: none; /* Remove default outline */\r\n    }\r\n</style>");
        }

        protected override void OnParametersSet()
        {
            // A null Value leaves DateText as it was; a new bound date fills the three boxes.
            if (Value.HasValue && Value != _shownValue)
            {
                DateText = Value.Value.ToString("dd/MM/yyyy");
                day = Value.Value.ToString("dd");
                month = Value.Value.ToString("MM");
                year = Value.Value.ToString("yyyy");
                _shownValue = Value;
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {

        }
        private ElementReference DateInputRef;
        private async Task onKeyUp(KeyboardEventArgs e)
        {
            // Tab and empty keys are ignored, so tabbing into a box does not re-tidy the parts.
            if (string.IsNullOrEmpty(e.Key) || e.Key.Equals("Tab")) return;
            if (e.Key.Equals("ArrowLeft"))
            {
                // ArrowLeft and ArrowRight move focus to the previous or next element and skip all
                // other handling.
                await _js.InvokeVoidAsync("focusNextElement", false);
                return;
            }
            if (e.Key.Equals("ArrowRight"))
            {
                await _js.InvokeVoidAsync("focusNextElement", true);
                return;
            }
            // Capture key press event
            if (e.Code == "Space")
            {
                // Space opens the picker but does not return, so the rest of the handler still
                // runs.
                OpenCalendar();
            }
            // Any other handled key clears the error.
            ErrorMessage = string.Empty;
            if (e.Key.Length == 1 && char.IsDigit(e.Key[0]))
            {
                // A single day digit above 3 cannot start a two-digit day, so "4" becomes "04";
                // "3" waits for a second digit. Days above 31 are cut to 31.
                if (day.toString().Length > 0 && (day.Length < 2 && Int16.Parse(day) > 3))
                {
                    day = Int16.Parse(day).ToString("00");
                }
                if (day.toInteger() > 31)
                {
                    day = "31";
                }

                // Likewise a single month digit above 1 is padded ("2" becomes "02"), "1" waits
                // for 10 to 12, and months above 12 become 12.
                if (month.toString().Length > 0 && month.Length < 2 && Int16.Parse(month) > 1)
                {
                    month = Int16.Parse(month).ToString("00");
                }
                if (month.toInteger() > 12) {
                    month = "12";
                }

                // Once month and year are known, the day is capped at the month's last day: year
                // 2024 and month 02 give 1 Feb 2024, plus a month minus a day is 29 Feb, so "31"
                // becomes "29". A year of exactly 1901 uses the current year's month length.
                if(month.toInteger() > 0 && year.toInteger() > 1900)
                {
                    DateTime dt = new DateTime(year.toInteger() > 1901 ? year.toInteger() : DateTime.Now.Year, month.toInteger(), 1, 0, 0, 0);
                    dt = dt.AddMonths(1).AddDays(-1);
                    if (day.toInteger() > dt.Day) day = dt.Day.ToString("00");


                }
                // Focus moves on once each part is empty or complete (day and month two
                // characters, year above 1900); typing "05" into an empty form advances from day
                // to month.
                if ((day.isEmpty() || day.toString().Length == 2) &&
                    (month.isEmpty() || month.toString().Length == 2) &&
                    (year.isEmpty()|| year.toInteger()>1900))
                {
                    await _js.InvokeVoidAsync("focusNextElement", true);
                }
            }
            else if (e.Key == "Enter" && day.toInteger()>0)
            {
                // Enter with a day filled in supplies the current month when none is given.
                if (month.toInteger() < 1)
                {
                    month = DateTime.Now.Month.ToString("00");
                }
                // An empty year becomes the current year.
                if(year.isEmpty())
                {
                    year = DateTime.Now.Year.ToString();
                }
                else if(year.toString().Length < 4)
                {
                    // A short year takes the current century: 26 becomes 2026.
                    string currentYear = DateTime.Now.Year.ToString();
                    year = currentYear.Substring(0, currentYear.Length - year.Length) + year;
                }

                // Only the Enter path validates directly; other keys leave validation to focusout.
                await ValidateDate();
            }
        }
        private async Task onKeyDown(KeyboardEventArgs e)
        {

        }
        private async Task OpenCalendar()
        {
            // The JavaScript function receives the hidden date input so it can open the native
            // picker.
            await _js.InvokeVoidAsync("clickForDatePicker", DateInputRef);
        }

        private async Task ValidateDate()
        {
            // Parts join as year/month/day, e.g. "2024/03/05", and DateTime.TryParse reads them
            // with the current culture. On success Value is set and ValueChanged raised; on
            // failure only the message is set and Value stays as it was.
            DateText = year + "/" + month + "/" + day;
            if (DateTime.TryParse(DateText, out DateTime parsedDate))
            {
                ErrorMessage = string.Empty;
                Value = parsedDate;
                await ValueChanged.InvokeAsync(Value);
            }
            else
            {
                ErrorMessage = "Invalid date format. Use dd/MM/yyyy.";
            }
        }

        private async Task ShowDatePicker()
        {
            await HiddenDateInput.FocusAsync();
        }

        private async Task OnDatePicked(ChangeEventArgs e)
        {
            // The native date input reports yyyy-MM-dd, which TryParse reads, or an empty string,
            // which fails and leads to the branch below.
            if (DateTime.TryParse(e.Value?.ToString(), out DateTime validatedDate))
            {
                Value = validatedDate;
                day = validatedDate.ToString("dd");
                month = validatedDate.ToString("MM");
                year = validatedDate.ToString("yyyy");
                DateText = validatedDate.ToString("dd/MM/yyyy");
                await ValueChanged.InvokeAsync(Value);
                ErrorMessage = string.Empty;
            }
            else
            {
                // On failure (Clear) Value becomes null and the boxes are blanked.
                Value = null;
                day = month=year = "";
                await ValueChanged.InvokeAsync(Value);
            }
        }
    }
}
