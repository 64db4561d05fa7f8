/*
 * Renders a captioned single date input that turns typed text into a DateTime Value, checks it on
 * blur and on page save, and shows it back in the input's format. Typed text goes through
 * OnChange, which parses it and assigns Value. The Value setter raises ValueChanged and
 * DateChanged only when the date really differs. ValidateDate fills ErrorMessage and pulls Value
 * into MinDate..MaxDate, and the render shows a red border and a message while ErrorMessage is
 * set. After the first render the control registers itself with the paging object under Name and
 * follows its status changes, so Save validates and Cancel clears the error.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System.Globalization;
using peldeTec.Resources;
using System;

namespace peldeTec.Controls
{
    public partial class ValbemexDate:ValbemexBase,iValbemexControl
    {
        [Inject] private IStringLocalizer<Resource> localizer { get; set; }
        private ElementReference eDay;
        [Inject] private ILogger<ValbemexDate> Logger { get; set; }
        [Parameter] public EventCallback<DateTime> ValueChanged { get; set; }
        [Parameter] public EventCallback<DateTime> DateChanged { get; set; }
        [Parameter] public DateTime MinDate { get; set; }
        /// <summary>
        /// MaxDate defaults to DateTime.MaxValue and MinDate to DateTime.MinValue, so the range
        /// stays open until a page sets it.
        /// </summary>
        [Parameter] public DateTime MaxDate { get; set; } = DateTime.MaxValue;

        /// <summary>
        /// The invariant culture keeps parsing and formatting independent of the user's locale.
        /// </summary>
        private CultureInfo provider = CultureInfo.InvariantCulture;
        /// <summary>
        /// The default DateTime.MinValue stands for "no date"; FormatValueAsString renders year 1
        /// as an empty box.
        /// </summary>
        private DateTime _value;
        /// <summary>
        /// A date-type input reads and writes yyyy-MM-dd whatever Format says.
        /// </summary>
        private string _format => Type == inputType.date ? "yyyy-MM-dd" : Format;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Blazor diffs elements by these fixed sequence numbers, so each one must stay
            // constant across renders even when a branch is skipped.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "input-group mb-1");
            builder.AddAttribute(2, "style", "width:max-content;");
            if (Caption.Length > 0)
            {
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, "class", "input-group-text valbemex-lable");
                builder.AddAttribute(5, "style", _Style[0]);
                builder.AddElementReferenceCapture(6, reference => _label = reference);
                builder.AddContent(7, Caption);
                builder.CloseElement();
            }
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "id", Name);
            // Required fields that are enabled get a salmon border whether or not they hold a
            // date.
            builder.AddAttribute(10, "style", _Style[1] + ";font-size:medium;" + (Required && !Disabled ? "border-color:lightsalmon;" : ""));
            builder.AddAttribute(11, "type", Type.ToString());
            builder.AddAttribute(12, "class", "form-control valbemex-control " + CssClass + " " + (ErrorMessage.isEmpty() ? "" : "border-danger"));
            builder.AddAttribute(13, "disabled", Disabled);
            builder.AddAttribute(14, "placeholder", PlaceHolder);
            // min and max always use yyyy-MM-dd, the form a browser date input reads, whatever
            // Format is.
            builder.AddAttribute(15, "min", MinDate.ToString("yyyy-MM-dd"));
            builder.AddAttribute(16, "max", MaxDate.ToString("yyyy-MM-dd"));
            builder.AddAttribute(17, "onfocus", "this.select()");
            builder.AddAttribute(18, "value", FormatValueAsString(Value));
            builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            builder.AddAttribute(20, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            builder.AddAttribute(21, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, onLeave));
            builder.AddAttribute(22, "tabindex", TabIndex);
            builder.AddElementReferenceCapture(23, reference => _iControl = reference);
            builder.CloseElement();
            builder.CloseElement();
            if (!ErrorMessage.isEmpty())
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "row align-content-md-start");
                builder.OpenElement(26, "small");
                builder.AddAttribute(27, "class", "text-danger");
                builder.AddContent(28, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.AddMarkupContent(29, "<style>\r\n    .custom-input {\r\n        border: 0px; /* Green border */\r\n        padding: 2px; /* Inner padding */\r\n    }\r\n\r\n        .custom-input:focus {\r\n            outline: none; /* Remove default outline */\r\n        }\r\n</style>");
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // A DefaultValue is applied only while Value is unset; DateTime.Parse reads it with
            // the current culture and throws on text it cannot read.
            if (Value.isEmpty() && !DefaultValue.isEmpty())
            {
                this.Value = DateTime.Parse(DefaultValue.toString());
            }
            // Registration happens once per Name; removing the handler before adding it keeps a
            // single subscription.
            if (firstRender && Paging != null && !Paging.FormControlsObjs.ContainsKey(Name))
            {
                Paging.FormControlsObjs.Add(Name, eDay);
                Paging.PageStatusChanged -= PageStatusChange;
                Paging.PageStatusChanged += PageStatusChange;

            }

            await base.OnAfterRenderAsync(firstRender);
        }

        [Parameter]
        public DateTime Value
        {
            get
            {
                return _value;
            }
            set
            {
                // An equal date returns early, so re-assigning the same value raises no callbacks;
                // the callbacks are started but not awaited.
                if (EqualityComparer<DateTime>.Default.Equals(value, _value))
                    return;

                _value = value;

                ValueChanged.InvokeAsync(value);
                DateChanged.InvokeAsync(value);
            }
        }
        private void OnChange(ChangeEventArgs args)
        {
            try
            {

                // With Format set, the text is parsed exactly against _format: for a date-type
                // input, "2024-03-05" becomes 5 March 2024. Without Format, the toDateTime
                // extension is used.
                string? dateString = args.Value.toString();
                if (dateString != null && !Format.isEmpty())
                {
                    Value = DateTime.ParseExact(dateString, _format, provider);
                }
                else
                {
                    Value = dateString.toDateTime();
                }
                // A successful parse clears the error only on required fields; range errors stay
                // until the next ValidateDate.
                if (Required && !ErrorMessage.isEmpty())
                {
                    ErrorMessage = "";
                }
            }
            catch
            {
                // Any parse failure sets the empty date, which renders as a blank box.
                Value = DateTime.MinValue;
            }
        }

        /// <summary>
        /// The validation result lands in ErrorMessage, and the method returns false when it is set.
        /// </summary>
        public bool CheckValidation()
        {
            // Runs the same check as blur, so it can also clamp Value and raise its callbacks.
            ValidateDate();
            return AllExtension.isEmpty(ErrorMessage);
        }
        private void PageStatusChange(object obj, EventArgs args)
        {
            var Paging = obj as DGPaging;
            if (Paging == null) return;

            // Save validates unless the previous status was Delete.
            if (Paging.PageLastStatus != AEDVStatus.Delete && Paging.PageStatus == AEDVStatus.Save)
            {
                onLeave(args);
                return;
            }

            if (Paging.PageStatus == AEDVStatus.Cancel)
            {
                ErrorMessage = "";
            }
        }

        private async void setNextFocus(bool lNext = true)
        {
            // lWorking drops calls that arrive while a focus move is still pending.
            if (lWorking) return;
            lWorking = true;
            await _js.InvokeVoidAsync("focusNextElement", lNext);
            lWorking = false;
        }
        private void ValidateDate(bool lChk=true)
        {
            ErrorMessage = string.Empty;
            // A date before 1901 counts as missing for a required field.
            if (Required && (_value.isEmpty() || _value.toDateTime().Year <1901))
            {
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }
            else if (Value.Year>1900 && Value > MaxDate)
            {
                Value = MaxDate;
                ErrorMessage = $"Date must be between {MinDate:dd/MM/yyyy} and {MaxDate:dd/MM/yyyy}";
            }
            else if (Value.Year > 1900 && Value < MinDate)
            {
                Value = MinDate;
                ErrorMessage = $"Date must be between {MinDate:dd/MM/yyyy} and {MaxDate:dd/MM/yyyy}";
            }
            // Re-render so the border and message follow the new ErrorMessage.
            StateHasChanged();
        }


        protected string? FormatValueAsString(DateTime? value)
        {
            if (value==null) return "";
            var formatedDate = BindConverter.FormatValue(value, _format, provider);
            // Year 1 or less, which covers DateTime.MinValue, renders as an empty string.
            return (((DateTime)value).Year <= 1 ? string.Empty : formatedDate);
        }

        public void onLeave(EventArgs e)
        {
            ValidateDate();
        }

        private bool lWorking;
        [Inject] private IJSRuntime _js { get; set; }
    }
}
