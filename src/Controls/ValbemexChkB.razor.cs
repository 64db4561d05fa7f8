/*
 * Renders a checkbox inside an input group with a caption span, bound two-way through Value and
 * ValueChanged. The browser's change event goes through a binder into the Value setter, which
 * stores the new state and raises ValueChanged only when it differs from the old one.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace peldeTec.Controls
{
    public class ValbemexChkB : ValbemexBase
    {
        #region "Component Properties"
        [Parameter]
        public EventCallback<bool> ValueChanged { get; set; }

        private bool _value;
        [Parameter]
        public bool Value
        {
            get { return _value; }
            set
            {
                // Skipping an equal value stops a parent that writes the same value back from
                // raising ValueChanged again. Example: setting Value from true to true returns at
                // once.
                if (_value == value) return;
                _value = value;
                // The returned task is not awaited by the setter.
                ValueChanged.InvokeAsync(value);
            }
        }
        #endregion

        #region "Declared Functions"
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "width:max-content");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "input-group mb-1");
            // With a caption the span uses input-group-text styling; without one it is an empty
            // span with the plain input-group class. Both capture _label and take _Style[0].
            if (Caption.Length > 0)
            {
                __builder.OpenElement(4, "span");
                __builder.AddAttribute(5, "class", "input-group-text valbemex-lable");
                __builder.AddAttribute(6, "style", _Style[0]);
                __builder.AddElementReferenceCapture(7, __value => _label = __value);
                __builder.AddContent(8, Caption);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(9, "span");
                __builder.AddAttribute(10, "class", "input-group valbemex-lable");
                __builder.AddAttribute(11, "style", _Style[0]);
                __builder.AddElementReferenceCapture(12, __value => _label = __value);
                __builder.AddContent(13, Caption);
                __builder.CloseElement();
            }
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "form-control m-0 p-1");
            __builder.OpenElement(16, "input");
            __builder.AddAttribute(17, "class", "form-check-input valbemex-control m-0");
            __builder.AddAttribute(18, "type", "checkbox");
            // Example: Style "width:90px|margin:2px" gives this input "margin:2px; width:27px;
            // height:27px;", with the fixed size coming last.
            __builder.AddAttribute(19, "style", _Style[1] + "; width:27px; height:27px;");
            __builder.AddAttribute(20, "id", Name);
            // Follows the base Disabled, so a Paging in read-only mode disables the box.
            __builder.AddAttribute(21, "disabled", Disabled);
            __builder.AddAttribute(22, "onkeydown", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, onKeyDown));
            __builder.AddAttribute(23, "checked", BindConverter.FormatValue(Value));
            __builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, __value => Value = __value, Value));
            // Tells the renderer that the onchange event updates checked, so the attribute it
            // holds tracks the box after a click.
            __builder.SetUpdatesAttributeName("checked");
            __builder.AddElementReferenceCapture(25, __value => _iControl = __value);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #endregion
    }
}
