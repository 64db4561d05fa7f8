/*
 * Renders a Blazor input group with a caption, a text input, a number input, a `ToCaption` label
 * and a second number input, plus an optional error line. Each input's change handler converts the
 * raw value and stores it in a parameter property. That setter raises the matching `*Changed`
 * callback only on a real change, and the handler then forwards the converted args through
 * `onChange*`. Focusing an input switches `Name` to that input's id, and focus-out restores
 * `realName`, which is captured once from the first non-empty `Name`. After the first render, the
 * component and both number inputs are registered in `Paging.FormControlsObjs` under `Name`, `Name
 * + "2"` and `Name + "3"`.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using peldeTec.Resources;

namespace peldeTec.Controls
{
    public class SwfText_From_ToNo : ValbemexBase
    {
        [Parameter]
        public EventCallback<ChangeEventArgs> onChangeText { get; set; }
        [Parameter]
        public EventCallback<ChangeEventArgs> onChangeNumber { get; set; }
        [Parameter]
        public EventCallback<ChangeEventArgs> onChangeNumber2 { get; set; }
        [Parameter]
        public EventCallback<string> TextChanged { get; set; }
        [Parameter]
        public EventCallback<int> NumberChanged { get; set; }
        [Parameter]
        public EventCallback<int> Number2Changed { get; set; }
        /// <summary>
        /// Values below 1 are rendered as a 999-character limit, and the same limit is put on all
        /// three inputs.
        /// </summary>
        [Parameter]
        public int MaxLength { get; set; } = 3;
        [Parameter]
        public string ToCaption { get; set; } = "To";
        /// <summary>
        /// Sets the `hidden` attribute on the text input only, so both number inputs and both
        /// captions stay visible.
        /// </summary>
        [Parameter]
        public bool HideChr { get; set; } = false;

        /// <summary>
        /// Captured at render time but not passed anywhere; only the two number-input references
        /// are registered with `Paging`.
        /// </summary>
        ElementReference _ctrl_chr;
        ElementReference _ctrl_fNo;
        ElementReference _ctrl_tNo;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // For example, `MaxLength = 0` or `-2` gives 999, while `MaxLength = 5` gives 5.
            int maxLen = MaxLength < 1 ? 999 : MaxLength;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:max-content");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-group mb-1");
            // Stores the group `div` in the base field `_iControl`.
            builder.AddElementReferenceCapture(4, r => _iControl = r);
            // Both branches emit a caption span with the same content. An empty caption drops the
            // `input-group-text` class, and the distinct sequence numbers let the renderer treat
            // them as different elements.
            if (Caption.Length > 0)
            {
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "input-group-text swf-lable");
                builder.AddAttribute(7, "style", _Style[0]);
                builder.AddElementReferenceCapture(8, r => _label = r);
                builder.AddContent(9, Caption);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "input-group swf-lable");
                builder.AddAttribute(12, "style", _Style[0]);
                builder.AddElementReferenceCapture(13, r => _label = r);
                builder.AddContent(14, Caption);
                builder.CloseElement();
            }

            builder.OpenElement(15, "input");
            // Uses `realName` rather than `Name`, so the id stays fixed while the focus handlers
            // rewrite `Name`.
            builder.AddAttribute(16, "id", realName);
            builder.AddAttribute(17, "style", _Style[1]);
            builder.AddAttribute(18, "type", "text");
            builder.AddAttribute(19, "class", "form-control swf-control");
            builder.AddAttribute(20, "disabled", Disabled);
            builder.AddAttribute(21, "placeholder", PlaceHolder);
            builder.AddAttribute(22, "maxlength", maxLen);
            builder.AddAttribute(23, "hidden", HideChr);
            builder.AddAttribute(24, "autocomplete", "off");
            builder.AddAttribute(25, "value", Text);
            builder.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangeText));
            builder.AddAttribute(27, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnFocus(realName)));
            builder.AddAttribute(28, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusOut));
            builder.AddAttribute(29, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            builder.AddElementReferenceCapture(30, r => _ctrl_chr = r);
            builder.CloseElement();
            // Whitespace between inputs so inline spacing matches a hand-written template.
            builder.AddMarkupContent(31, "\r\n        ");

            builder.OpenElement(32, "input");
            builder.AddAttribute(33, "id", realName + "2");
            builder.AddAttribute(34, "style", _Style[2]);
            builder.AddAttribute(35, "type", "number");
            builder.AddAttribute(36, "class", "form-control swf-control");
            builder.AddAttribute(37, "disabled", Disabled);
            builder.AddAttribute(38, "placeholder", PlaceHolder);
            builder.AddAttribute(39, "maxlength", maxLen);
            builder.AddAttribute(40, "autocomplete", "off");
            builder.AddAttribute(41, "value", Number);
            builder.AddAttribute(42, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangeNumber));
            builder.AddAttribute(43, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnFocus(realName + "2")));
            builder.AddAttribute(44, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusOut));
            builder.AddAttribute(45, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            builder.AddElementReferenceCapture(46, r => _ctrl_fNo = r);
            builder.CloseElement();
            builder.AddMarkupContent(47, "\r\n        ");

            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "input-group-text");
            builder.AddAttribute(50, "style", _Style[3]);
            // Assigns the same `_label` field as the caption span, so after rendering it holds
            // this `ToCaption` span.
            builder.AddElementReferenceCapture(51, r => _label = r);
            builder.AddContent(52, ToCaption);
            builder.CloseElement();
            builder.AddMarkupContent(53, "\r\n        ");

            builder.OpenElement(54, "input");
            builder.AddAttribute(55, "id", realName + "3");
            builder.AddAttribute(56, "style", _Style[4]);
            builder.AddAttribute(57, "type", "number");
            builder.AddAttribute(58, "class", "form-control swf-control");
            builder.AddAttribute(59, "disabled", Disabled);
            builder.AddAttribute(60, "placeholder", PlaceHolder);
            builder.AddAttribute(61, "maxlength", maxLen);
            builder.AddAttribute(62, "autocomplete", "off");
            builder.AddAttribute(63, "value", Number2);
            builder.AddAttribute(64, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangeNumber2));
            builder.AddAttribute(65, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnFocus(realName + "3")));
            builder.AddAttribute(66, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusOut));
            builder.AddAttribute(67, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            builder.AddElementReferenceCapture(68, r => _ctrl_tNo = r);
            builder.CloseElement();
            // Closes the input-group `div`; the error line below sits outside it but inside the
            // outer `div`.
            builder.CloseElement();

            // Shows the error only when `ErrorMessage` is not empty, as muted small text under the
            // inputs.
            if (!ErrorMessage.isEmpty())
            {
                builder.OpenElement(69, "small");
                builder.AddAttribute(70, "class", "form-text text-muted");
                builder.AddContent(71, ErrorMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// While an input has focus, `Name` holds that input's id (`realName`, `realName + "2"` or
        /// `realName + "3"`), so code reading `Name` can tell which field is active.
        /// </summary>
        private void OnFocus(string name) {
            Name = name;
        }

        private void OnFocusOut() {
            Name = realName;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the base key is checked before three `Add` calls. With `Name` "code" the keys
            // are "code" (this component), "code2" (first number input) and "code3" (second number
            // input).
            if (firstRender && Paging != null && !Paging.FormControlsObjs.ContainsKey(Name))
            {
                Paging.FormControlsObjs.Add(Name, this);
                Paging.FormControlsObjs.Add(Name + "2", _ctrl_fNo);
                Paging.FormControlsObjs.Add(Name + "3", _ctrl_tNo);
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Filled from `Name` on each parameter set while still empty; once filled it keeps that
        /// value even if `Name` later changes.
        /// </summary>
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
        public string Text { 
            get { return _text; }
            set { 
                // Returning on equal values keeps a parent re-render with the same value from
                // raising `TextChanged` again. The callback is started but not awaited.
                if (EqualityComparer<string>.Default.Equals(value, _text)) return;
                _text = value;
                TextChanged.InvokeAsync(value);
            }
        }
        private int _nmbr;
        [Parameter]
        public int Number {
            get { return _nmbr; }
            set
            {
                // Same guard as `Text`: `NumberChanged` fires only when the stored integer
                // actually differs.
                if (EqualityComparer<int>.Default.Equals(value, _nmbr)) return;
                _nmbr = value;
                NumberChanged.InvokeAsync(value);
            }
        }
        private int _nmbr2;
        [Parameter]
        public int Number2
        {
            get { return _nmbr2; }
            set
            {
                // Same guard for the second number: `Number2Changed` fires only on a real change.
                if (EqualityComparer<int>.Default.Equals(value, _nmbr2)) return;
                _nmbr2 = value;
                Number2Changed.InvokeAsync(value);
            }
        }

        void OnChangeText(ChangeEventArgs args)
        {
            // Setting `Text` first raises `TextChanged` if needed. `args.Value` is then replaced
            // with the converted string, so `onChangeText` handlers see the stored value rather
            // than the raw browser value.
            Text = AllExtension.toString(args.Value);
            args.Value = Text;
            onChangeText.InvokeAsync(args);
        }
        void OnChangeNumber(ChangeEventArgs args)
        {
            // `AllExtension.toInteger` turns the browser string into an int. For example "42"
            // becomes 42, and `onChangeNumber` then receives the int 42 in `args.Value` instead of
            // the string.
            Number = AllExtension.toInteger(args.Value);
            args.Value = Number;
            onChangeNumber.InvokeAsync(args);
        }
        void OnChangeNumber2(ChangeEventArgs args)
        {
            // Same flow as the first number, writing to `Number2` and forwarding through
            // `onChangeNumber2`.
            Number2 = AllExtension.toInteger(args.Value);
            args.Value = Number2;
            onChangeNumber2.InvokeAsync(args);
        }
    }
}
