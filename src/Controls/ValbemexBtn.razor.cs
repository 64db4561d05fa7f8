/*
 * Renders a button whose click goes to the onClick callback and whose key presses go to the base
 * onKeyDown, with an optional Bootstrap icon before the caption and an optional tooltip span after
 * it. Type is fixed to button at initialization, so keyboard navigation uses the arrow keys.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace peldeTec.Controls
{
    public class ValbemexBtn : ValbemexBase
    {
        #region "Component Properties"
        [Parameter] public string iClass { get; set; } = "";
        [Parameter] public string iStyle { get; set; } = "";
        [Parameter] public string Icon { get; set; } = "";

        //Events
        [Parameter] public EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs> onClick { get; set; }
        #endregion

        #region "Declared Functions"
        protected override Task OnInitializedAsync()
        {
            // Overrides any Type passed in, so onKeyDown treats the control as a button and moves
            // focus with the four arrow keys.
            Type = inputType.button;

            return base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "id", Name);
            __builder.AddAttribute(2, "type", "button");
            // Swftooltip is added only when Tooltips is set, pairing with the tooltiptext span
            // below; otherwise the class ends in a trailing space.
            __builder.AddAttribute(3, "class", CssClass + " " + (Tooltips == "" ? "" : "Swftooltip"));
            __builder.AddAttribute(4, "style", Style);
            __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, onClick));
            __builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, onKeyDown));
            // Keeps the rendered button in the base class's _iControl reference.
            __builder.AddElementReferenceCapture(7, __value => _iControl = __value);

            if (Icon != "")
            {
                __builder.OpenElement(8, "i");
                // Icon is added after the Bootstrap Icons base class, for example "bi-save" gives
                // "bi bi-save"; iClass and iStyle follow the icon's own class and style.
                __builder.AddAttribute(9, "class", "bi " + Icon + " " + iClass);
                __builder.AddAttribute(10, "style", "font-size: 1.8rem; padding:3px; border:none;" + iStyle);
                __builder.CloseElement();
            }

            __builder.AddContent(11, Caption);

            if (Tooltips != "")
            {
                __builder.OpenElement(12, "span");
                __builder.AddAttribute(13, "class", "tooltiptext");
                __builder.AddContent(14, Tooltips);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        #endregion
    }
}
