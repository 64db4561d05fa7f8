/*
 * Renders a date range as two text inputs in one input group, with a caption label before the
 * first input, a "to" label between them and an error line below when ErrorMessage is set. Each
 * input's change handler parses the typed text into Value or ToValue. Their setters store the date
 * and raise the matching change callback plus DateChanged, but only when the date actually
 * differs. Dates are shown and parsed with a fixed pattern under the invariant culture, and a year
 * of 1 or less is shown as an empty box. After the first render the component fills in a localized
 * "to" caption, seeds Value from DefaultValue and registers itself with Paging.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using peldeTec.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace peldeTec.Controls
{
    public class SwfDate_From_To : ValbemexBase
    {
        #region Properties

        /// <summary>
        /// Single pattern shared by display (FormatValueAsString) and parsing (ParseExact), so text
        /// the control writes can be read back unchanged.
        /// </summary>
        private string _format { get; set; } = "yyyy-MM-dd";

        /// <summary>
        /// Backing fields start at DateTime.MinValue, which FormatValueAsString renders as an empty
        /// input.
        /// </summary>
        private DateTime _value;
        private DateTime _toValue;
        /// <summary>
        /// Captured on every render; the to-date reference is what gets registered with Paging
        /// under Name + "2".
        /// </summary>
        private ElementReference _ctrl_fDate;
        private ElementReference _ctrl_tDate;
        /// <summary>
        /// Invariant culture keeps formatting and ParseExact independent of the server or user
        /// culture settings.
        /// </summary>
        private CultureInfo provider = CultureInfo.InvariantCulture;

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }
        #endregion Properties

        #region Render

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:max-content");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-group mb-1");

            // Both branches emit the label span with Caption as content; they differ only in
            // class, so the input-group-text styling appears only when a caption exists.
            if (Caption.Length > 0)
            {
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "input-group-text swf-lable");
                builder.AddAttribute(6, "style", _Style[0]);
                builder.AddElementReferenceCapture(7, reference => _label = reference);
                builder.AddContent(8, Caption);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "input-group swf-lable");
                builder.AddAttribute(11, "style", _Style[0]);
                builder.AddElementReferenceCapture(12, reference => _label = reference);
                builder.AddContent(13, Caption);
                builder.CloseElement();
            }

            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "id", Name);
            builder.AddAttribute(16, "style", _Style[1] + ";font-size:medium;");
            builder.AddAttribute(17, "type", Type.ToString());
            // The red border is added whenever ErrorMessage is non-empty, for both inputs alike.
            builder.AddAttribute(18, "class", "form-control swf-control " + CssClass + " " + (AllExtension.isEmpty(ErrorMessage) ? "" : "border-danger"));
            builder.AddAttribute(19, "disabled", Disabled);
            builder.AddAttribute(20, "placeholder", PlaceHolder);
            builder.AddAttribute(21, "onfocus", "this.select()");
            // An unset or MinValue date renders as an empty string rather than a year-1 date.
            builder.AddAttribute(22, "value", FormatValueAsString(Value));
            // The first input writes through OnChange into Value, while the second uses OnChange2
            // into ToValue; both inputs share the inherited onKeyDown handler.
            builder.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            builder.AddAttribute(24, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            builder.AddElementReferenceCapture(25, reference => _ctrl_fDate = reference);
            builder.CloseElement();

            builder.AddMarkupContent(26, "\r\n        ");

            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "input-group-text");
            builder.AddAttribute(29, "style", _Style[2]);
            builder.AddElementReferenceCapture(30, reference => _label = reference);
            builder.AddContent(31, ToCaption);
            builder.CloseElement();

            builder.AddMarkupContent(32, "\r\n        ");

            builder.OpenElement(33, "input");
            // The "2" suffix matches the key used when registering this input with Paging.
            builder.AddAttribute(34, "id", Name + "2");
            builder.AddAttribute(35, "style", _Style[3] + ";font-size:medium;");
            builder.AddAttribute(36, "type", Type.ToString());
            builder.AddAttribute(37, "class", "form-control swf-control " + CssClass + " " + (AllExtension.isEmpty(ErrorMessage) ? "" : "border-danger"));
            builder.AddAttribute(38, "disabled", Disabled);
            builder.AddAttribute(39, "placeholder", PlaceHolder);
            builder.AddAttribute(40, "onfocus", "this.select()");
            builder.AddAttribute(41, "value", FormatValueAsString(ToValue));
            builder.AddAttribute(42, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange2));
            builder.AddAttribute(43, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            builder.AddElementReferenceCapture(44, reference => _ctrl_tDate = reference);
            builder.CloseElement();

            builder.CloseElement();

            // The error line sits outside the input group, below both inputs, and is rendered only
            // while ErrorMessage has text.
            if (!AllExtension.isEmpty(ErrorMessage))
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "row align-content-md-start");
                builder.OpenElement(47, "small");
                builder.AddAttribute(48, "class", "text-danger");
                builder.AddContent(49, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        #endregion Render

        #region Parameters

        [Parameter]
        public EventCallback<DateTime> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<DateTime> ToValueChanged { get; set; }

        [Parameter]
        public EventCallback<DateTime> DateChanged { get; set; }

        [Parameter]
        public string ToCaption { get; set; }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // ToCaption is assigned after the first render, so StateHasChanged is needed or
                // the localized "To" label would stay blank until some later render.
                if (ToCaption.isEmpty())
                {
                    ToCaption = localizer["To"];
                    StateHasChanged();
                }

                // Assigning Value here goes through its setter, so ValueChanged and DateChanged
                // fire with the default; DateTime.Parse uses the current culture, not the fixed
                // input pattern.
                if(AllExtension.isEmpty(Value) && !AllExtension.isEmpty(DefaultValue))
                {
                    Value = DateTime.Parse(AllExtension.toString(DefaultValue));
                }

                // The ContainsKey check on Name guards both adds, registering the component under
                // Name and the raw to-date element under Name + "2".
                if (Paging != null && !Paging.FormControlsObjs.ContainsKey(Name))
                {
                    Paging.FormControlsObjs.Add(Name, this);
                    Paging.FormControlsObjs.Add(Name + "2", _ctrl_tDate);
                }
            }

            return base.OnAfterRenderAsync(firstRender);
        }

        [Parameter]
        public DateTime Value
        {
            get => _value;

            set
            {
                // Skipping equal values stops a parent that binds the value back from triggering
                // another round of callbacks.
                if (EqualityComparer<DateTime>.Default.Equals(value, _value))
                {
                    return;
                }
                _value = value;
                // The callbacks are started but not awaited, so the setter returns before handlers
                // finish.
                ValueChanged.InvokeAsync(value);
                DateChanged.InvokeAsync(value);
            }
        }
        [Parameter]
        public DateTime ToValue
        {
            get => _toValue;

            set
            {
                if (EqualityComparer<DateTime>.Default.Equals(value, _toValue))
                {
                    return;
                }
                _toValue = value;
                ToValueChanged.InvokeAsync(value);
                DateChanged.InvokeAsync(value);
            }
        }

        #endregion Parameters

        #region ControlEvents

        /// <summary>
        /// Any parse failure is caught and Value becomes DateTime.MinValue, which clears the input
        /// on the next render and still raises ValueChanged and DateChanged with MinValue.
        /// </summary>
        private void OnChange(ChangeEventArgs args)
        {
            try
            {
                string text = AllExtension.toString(args.Value);

                // The check reads the inherited Format, but parsing always uses _format; text in
                // any other layout makes ParseExact throw and falls to the catch.
                if (text != null && !AllExtension.isEmpty(Format))
                {
                    Value = DateTime.ParseExact(text, _format, provider);
                }
                else
                {
                    Value = AllExtension.toDateTime(text);
                }

                // A successful parse clears a pending required-field message so the red border and
                // error line disappear.
                if (Required == true && !AllExtension.isEmpty(ErrorMessage))
                {
                    ErrorMessage = "";
                }
            }
            catch
            {
                Value = DateTime.MinValue;
            }
        }

        private void OnChange2(ChangeEventArgs args)
        {
            try
            {
                string text = AllExtension.toString(args.Value);

                if (text != null && !AllExtension.isEmpty(Format))
                {
                    ToValue = DateTime.ParseExact(text, _format, provider);
                }
                else
                {
                    ToValue = AllExtension.toDateTime(text);
                }

                if (Required == true && !AllExtension.isEmpty(ErrorMessage))
                {
                    ErrorMessage = "";
                }
            }
            catch
            {
                ToValue = DateTime.MinValue;
            }
        }

        /// <summary>
        /// A non-null date whose year is 1 or less returns an empty string, so DateTime.MinValue
        /// displays as a blank box; a null input goes through AllExtension.toString.
        /// </summary>
        protected string FormatValueAsString(DateTime? value)
        {
            if (value.HasValue)
            {
                var date = BindConverter.FormatValue(value.Value, _format, provider);
                if (value.Value.Year <= 1)
                {
                    return string.Empty;
                }
                return date;
            }
            else
            {
                return AllExtension.toString(value);
            }
        }

        #endregion ControlEvents

        #region Methods

        /// <summary>
        /// Sets a localized "is required" message with Caption as the argument when the control is
        /// Required and Value counts as empty per AllExtension.isEmpty.
        /// </summary>
        public void onLeave(EventArgs args)
        {
            if (Required == true && AllExtension.isEmpty(Value))
            {
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }
        }

        #endregion Methods
    }
}
