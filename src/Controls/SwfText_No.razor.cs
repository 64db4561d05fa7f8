/*
 * Renders a caption, a text input and a number input in one Blazor input group, with a required
 * check on the number only. Changes are converted, stored through parameter setters that raise
 * `TextChanged` or `NumberChanged` on a real change, and forwarded with the converted value. As in
 * the range variant, focus switches `Name` to the focused input's id and focus-out restores
 * `realName`. On first render the component registers itself and the number input in
 * `Paging.FormControlsObjs`, and it subscribes to `PageStatusChanged`. A Save status then runs the
 * required check, a Cancel status clears the error, and `CheckValidation` gives callers the same
 * check on demand.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using peldeTec.Resources;

namespace peldeTec.Controls
{
    public class SwfText_No : ValbemexBase, iValbemexControl
    {
        /// <summary>
        /// Formats the required message with `Caption` as its argument.
        /// </summary>
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }
        [Parameter]
        public EventCallback<ChangeEventArgs> onChangeText { get; set; }
        [Parameter]
        public EventCallback<ChangeEventArgs> onChangeNumber { get; set; }
        [Parameter]
        public EventCallback<string> TextChanged { get; set; }
        [Parameter]
        public EventCallback<int> NumberChanged { get; set; }
        [Parameter]
        public int MaxLength { get; set; } = 3;

        ElementReference _ctrl_chr;
        ElementReference _ctrl_No;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            int maxLen = MaxLength < 1 ? 999 : MaxLength;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:max-content");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-group mb-1");
            // The empty-caption branch still renders a span, with the `input-group swf-control`
            // class instead of `input-group-text`.
            if (Caption.Length > 0)
            {
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "input-group-text");
                builder.AddAttribute(6, "style", _Style[0]);
                builder.AddElementReferenceCapture(7, r => _label = r);
                builder.AddContent(8, Caption);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "input-group swf-control");
                builder.AddAttribute(11, "style", _Style[0]);
                builder.AddElementReferenceCapture(12, r => _label = r);
                builder.AddContent(13, Caption);
                builder.CloseElement();
            }

            builder.OpenElement(14, "input");
            // The id comes from `realName`, so it stays stable while focus changes rewrite `Name`.
            builder.AddAttribute(15, "id", realName);
            builder.AddAttribute(16, "style", _Style[1]);
            builder.AddAttribute(17, "type", "text");
            builder.AddAttribute(18, "class", "form-control swf-control ml-1");
            builder.AddAttribute(19, "disabled", Disabled);
            builder.AddAttribute(20, "placeholder", PlaceHolder);
            builder.AddAttribute(21, "maxlength", maxLen);
            builder.AddAttribute(22, "value", Text);
            builder.AddAttribute(23, "autocomplete", "off");
            builder.AddAttribute(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangeText));
            builder.AddAttribute(25, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnFocus(realName)));
            builder.AddAttribute(26, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusOut));
            builder.AddAttribute(27, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            builder.AddElementReferenceCapture(28, r => _ctrl_chr = r);
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n        ");

            builder.OpenElement(30, "input");
            builder.AddAttribute(31, "id", realName + "2");
            // With `Required` true and `Disabled` false this yields `_Style[2] +
            // ";border-color:lightsalmon;"`; otherwise it is `_Style[2]` followed by a lone ";".
            builder.AddAttribute(32, "style", _Style[2] + ";" + (Required && !Disabled ? "border-color:lightsalmon;" : ""));
            builder.AddAttribute(33, "type", "number");
            builder.AddAttribute(34, "class", "form-control swf-control");
            builder.AddAttribute(35, "disabled", Disabled);
            builder.AddAttribute(36, "placeholder", PlaceHolder);
            builder.AddAttribute(37, "maxlength", maxLen);
            builder.AddAttribute(38, "autocomplete", "off");
            builder.AddAttribute(39, "value", Number);
            builder.AddAttribute(40, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangeNumber));
            builder.AddAttribute(41, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnFocus(realName + "2")));
            builder.AddAttribute(42, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusOut));
            builder.AddAttribute(43, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            builder.AddElementReferenceCapture(44, r => _ctrl_No = r);
            builder.CloseElement();
            builder.CloseElement();

            // Errors appear in red small text inside a row `div` below the input group.
            if (!ErrorMessage.isEmpty())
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

        private void OnFocus(string name)
        {
            Name = name;
        }

        private void OnFocusOut()
        {
            Name = realName;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Registration runs at most once per component, on the first render and only when
            // `Paging` exists and `Name` is not yet a key.
            if (firstRender && Paging != null && !Paging.FormControlsObjs.ContainsKey(Name))
            {
                Paging.FormControlsObjs.Add(Name, this);
                Paging.FormControlsObjs.Add(Name + "2", _ctrl_No);
                // Removing the handler before adding it keeps the subscription from doubling if
                // this block runs again against the same `Paging`.
                Paging.PageStatusChanged -= PageStatusChange;
                Paging.PageStatusChanged += PageStatusChange;
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        string realName = string.Empty;
        protected override async Task OnParametersSetAsync()
        {
            if (realName.Length < 1)
            {
                realName = Name;
            }
            await base.OnParametersSetAsync();
        }
        private string _text;
        [Parameter]
        public string Text
        {
            get { return _text; }
            set
            {
                if (EqualityComparer<string>.Default.Equals(value, _text)) return;
                _text = value;
                TextChanged.InvokeAsync(value);
            }
        }
        private int _nmbr;
        [Parameter]
        public int Number
        {
            get { return _nmbr; }
            set
            {
                if (EqualityComparer<int>.Default.Equals(value, _nmbr)) return;
                _nmbr = value;
                NumberChanged.InvokeAsync(value);
            }
        }

        private void PageStatusChange(object? obj, EventArgs args)
        {
            // Ignores notifications whose sender is not a `DGPaging`.
            DGPaging? pg = obj as DGPaging;
            if (pg == null) return;
            // Save runs the required check unless the previous status was Delete. Cancel clears
            // any shown error, and every other status leaves the message as it is.
            if (pg.PageLastStatus != AEDVStatus.Delete && pg.PageStatus == AEDVStatus.Save)
            {
                onLeave(args);
            }
            else if (pg.PageStatus == AEDVStatus.Cancel)
            {
                ErrorMessage = "";
            }
        }
        internal void onLeave(EventArgs args)
        {
            // Only sets a message and never clears it, so an error stays until a Cancel status or
            // `CheckValidation` resets it.
            if (Required)
            {
                if (_nmbr.isEmpty())
                {
                    // The localized "{0} is required!" entry is formatted with `Caption`.
                    ErrorMessage = $"{localizer["{0} is required!", Caption]}";
                }
            }
        }
        /// <summary>
        /// The message is set from an empty _nmbr when Required is set, and the method then returns
        /// false.
        /// </summary>
        public bool CheckValidation()
        {
            // Unlike `onLeave`, this also clears the message when the check passes, so the
            // returned value reflects only the current number.
            if (Required && _nmbr.isEmpty())
            {
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }
            else
            {
                ErrorMessage = String.Empty;
            }
            return ErrorMessage.isEmpty();
        }

        void OnChangeText(ChangeEventArgs args)
        {
            // `TextChanged` fires inside the setter before `args.Value` is replaced and
            // `onChangeText` receives the converted string.
            Text = AllExtension.toString(args.Value);
            args.Value = Text;
            onChangeText.InvokeAsync(args);
        }
        void OnChangeNumber(ChangeEventArgs args)
        {
            // The raw input is converted to an int, stored through the `Number` setter, and
            // forwarded as an int in `args.Value` to `onChangeNumber`.
            Number = AllExtension.toInteger(args.Value);
            args.Value = Number;
            onChangeNumber.InvokeAsync(args);
        }
    }
}
