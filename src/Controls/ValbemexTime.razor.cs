/*
 * Time-of-day input control built on ValbemexBase. It shows a caption, an input bound to a
 * TimeSpan Value and an optional error line. Typed text is parsed in OnChange and stored through
 * the Value setter. That setter raises ValueChanged and TimeChanged only when the value really
 * changes. After the first render the control registers itself in the Paging form under its Name
 * and listens for page status changes. A Save status runs the required check in onLeave, and a
 * Cancel status clears the error message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using peldeTec.Pages;
using peldeTec.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace peldeTec.Controls
{
    public class ValbemexTime : ValbemexBase, iValbemexControl
    {
        /// <summary>
        /// Starts at zero, which is midnight.
        /// </summary>
        private TimeSpan _value = new TimeSpan(0, 0, 0, 0, 0);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:max-content");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-group mb-1");
            // Both branches capture the span into _label. Only the class differs:
            // "input-group-text" with a caption and plain "input-group" without one.
            if (Caption.Length > 0)
            {
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "input-group-text valbemex-lable");
                builder.AddAttribute(6, "style", _Style[0]);
                builder.AddElementReferenceCapture(7, reference => _label = reference);
                builder.AddContent(8, Caption);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "input-group valbemex-lable");
                builder.AddAttribute(11, "style", _Style[0]);
                builder.AddElementReferenceCapture(12, reference => _label = reference);
                builder.AddContent(13, Caption);
                builder.CloseElement();
            }
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "id", Name);
            // A required, enabled input gets a light salmon border as a cue even before any error.
            builder.AddAttribute(16, "style", _Style[1] + ";font-size:medium;" + (Required && !Disabled ? "border-color:lightsalmon;" : ""));
            builder.AddAttribute(17, "type", Type.ToString());
            // A non-empty ErrorMessage adds border-danger here and the message line below.
            builder.AddAttribute(18, "class", "form-control valbemex-control " + CssClass + " " + (AllExtension.isEmpty(ErrorMessage) ? "" : "border-danger"));
            builder.AddAttribute(19, "disabled", Disabled);
            builder.AddAttribute(20, "placeholder", PlaceHolder);
            // MinTime and MaxTime are written as the TimeSpan's text, for example "23:59:59", into
            // the min and max attributes.
            builder.AddAttribute(21, "min", (object)MinTime);
            builder.AddAttribute(22, "max", (object)MaxTime);
            builder.AddAttribute(23, "onfocus", "this.select()");
            builder.AddAttribute(24, "value", FormatValueAsString(Value));
            builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, new Action<ChangeEventArgs>(OnChange)));
            builder.AddAttribute(26, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, new Action<KeyboardEventArgs>(onKeyDown)));
            builder.AddAttribute(27, "tabindex", (object)TabIndex);
            builder.AddElementReferenceCapture(28, reference => _iControl = reference);
            builder.CloseElement();
            builder.CloseElement();
            if (!AllExtension.isEmpty(ErrorMessage))
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "row align-content-md-start");
                builder.OpenElement(31, "small");
                builder.AddAttribute(32, "class", "text-danger");
                builder.AddContent(33, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        [Parameter] public EventCallback<TimeSpan> ValueChanged { get; set; }

        [Parameter] public EventCallback<TimeSpan> TimeChanged { get; set; }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs after every render, so DefaultValue is applied whenever Value counts as empty,
            // not only the first time.
            if (AllExtension.isEmpty(Value) && !AllExtension.isEmpty(DefaultValue))
            {
                Value = TimeSpan.Parse(AllExtension.toString(DefaultValue));
            }

            // The ContainsKey check keeps a second control with the same Name from being added
            // twice.
            if (firstRender && Paging != null && !Paging.FormControlsObjs.ContainsKey(Name))
            {
                Paging.FormControlsObjs.Add(Name, this);
                // Removing the handler before adding it keeps the subscription at one.
                Paging.PageStatusChanged -= new EventHandler(PageStatusChange);
                Paging.PageStatusChanged += new EventHandler(PageStatusChange);
            }

            return base.OnAfterRenderAsync(firstRender);
        }

        [Parameter] public TimeSpan MinTime { get; set; } = new(0, 0, 0);
        [Parameter] public TimeSpan MaxTime { get; set; } = new(23, 59, 59);
        /// <summary>
        /// Pattern for ParseExact: "08:30:00" parses to 8 hours 30 minutes. Invariant culture is
        /// used through provider.
        /// </summary>
        private string _format { get; set; } = @"hh\:mm\:ss";

        [Parameter]
        public TimeSpan Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Setting an equal value returns early, so the callbacks fire only on real
                // changes.
                if (EqualityComparer<TimeSpan>.Default.Equals(value, _value))
                {
                    return;
                }
                _value = value;
                // Both callbacks receive the same new value.
                ValueChanged.InvokeAsync(value);
                TimeChanged.InvokeAsync(value);
            }
        }

        private CultureInfo provider = CultureInfo.InvariantCulture;

        public bool CheckValidation()
        {
            return true;
        }


        private void PageStatusChange(object obj, EventArgs args)
        {
            DGPaging cObj = obj as DGPaging;
            if (cObj == null) return;

            // Save runs the required check unless the previous status was Delete.
            if (cObj.PageLastStatus != AEDVStatus.Delete && cObj.PageStatus == AEDVStatus.Save)
            {
                onLeave(args);
                return;
            }

            if (cObj.PageStatus == AEDVStatus.Cancel)
            {
                // Cancel clears the error, which also removes the red border and the message line.
                ErrorMessage = "";
            }
        }

        private void OnChange(ChangeEventArgs args)
        {
            try
            {
                string vStr = AllExtension.toString(args.Value);
                // When Format is set, the fixed _format pattern is used for parsing. Otherwise
                // AllExtension.toTimeSpan converts the text.
                if (vStr != null && !AllExtension.isEmpty(Format))
                {
                    Value = TimeSpan.ParseExact(vStr, _format, provider);
                }
                else
                {
                    Value = AllExtension.toTimeSpan(vStr);
                }

                // A successful parse clears the required-field error right away, before the next
                // save.
                if (Required && !AllExtension.isEmpty(ErrorMessage))
                {
                    ErrorMessage = "";
                }

            }
            catch
            {
                // Any parse failure stores TimeSpan.MinValue through the setter, so the change
                // callbacks still fire.
                Value = TimeSpan.MinValue;
            }

        }

        protected string FormatValueAsString(TimeSpan? value)
        {
            if (value is null)
            {
                return TimeSpan.MinValue.ToString();
            }

            if (value.HasValue)
            {
                value.GetValueOrDefault();
                // Value reaches here converted to TimeSpan?, so this branch produces the text, for
                // example "08:30:00" for 8 hours 30 minutes.
                return ((TimeSpan)value).ToString();
            }
            return AllExtension.toString(value);
        }

        public void onLeave(EventArgs args)
        {
            if (Required && AllExtension.isEmpty(Value))
            {
                // The localized template gets Caption as its argument, so the message names the
                // field.
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }
        }

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }
    }
}
