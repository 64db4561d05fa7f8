/*
 * Renders a Bootstrap progress bar whose outer box is Width wide and whose inner bar fills
 * Percentage percent of it, labelled with the number.
 */
using Microsoft.AspNetCore.Components;

namespace peldeTec.Controls;

/// <summary>
/// Striped animated bar shown only while work is running, Width wide.
/// </summary>
public class SwfProgressBar : ComponentBase
{
    [Parameter]
    public int Percentage { get; set; }

    [Parameter]
    public string Width { get; set; } = "25%";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The bar is rendered only strictly between 0 and 100. Percentage 40 gives an inner bar of
        // width 40% labelled "40 %", while 0, 100 or 120 render no markup at all.
        if (Percentage > 0 && Percentage < 100)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "progress");
            __builder.AddAttribute(1, "style", "width: " + Width + ";");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "progress-bar progress-bar-striped progress-bar-animated");
            __builder.AddAttribute(4, "role", "progressbar");
            __builder.AddAttribute(5, "style", "width: " + Percentage.ToString() + "%;");
            __builder.AddAttribute(6, "aria-valuenow", Percentage);
            __builder.AddAttribute(7, "aria-valuemin", "0");
            __builder.AddAttribute(8, "aria-valuemax", "100");
            __builder.AddContent(9, Percentage);
            __builder.AddContent(10, " %");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
