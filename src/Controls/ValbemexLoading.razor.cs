/*
 * Shows a Bootstrap spinner with a bold label, and fills the label from the localized "Loading..."
 * resource when the caller leaves LoadingText empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using peldeTec.Resources;

namespace peldeTec.Controls
{
    public class ValbemexLoading : ComponentBase
    {
        [Parameter] public string LoadingText { get; set; } = "";
        [Parameter] public string Style { get; set; } = "";

        [Inject] IStringLocalizer<Resource> localizer { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "btn-group");
            builder.AddAttribute(2, "style", "color:blueviolet;");
            builder.AddMarkupContent(3, "<div class=\"spinner-border\" role=\"status\"><span class=\"sr-only\"></span></div>\r\n    ");
            builder.OpenElement(4, "strong");
            builder.AddAttribute(5, "class", "m-lg-1");
            builder.AddContent(6, LoadingText);
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // Checked only on the first render, so later renders never replace the label here; the
            // default label needs one more render to show.
            if (firstRender && LoadingText.isEmpty())
            {
                LoadingText = localizer["Loading..."];
                // StateHasChanged schedules the second render. firstRender is false on that
                // render, so this branch does not run again and the renders do not loop.
                StateHasChanged();
            }

            return base.OnAfterRenderAsync(firstRender);
        }
    }
}
