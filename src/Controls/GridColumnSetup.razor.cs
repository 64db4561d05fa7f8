using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace peldeTec.Controls
{
    public partial class GridColumnSetup : ComponentBase
    {
        [Inject] private IJSRuntime js { get; set; } = default!;

        [Parameter] public string Title { get; set; } = "";
        [Parameter] public EventCallback<bool> onModelClosed { get; set; }
        [Parameter] public EventCallback<object> onOkClicked { get; set; }

        /// <summary>
        /// Adds nothing over the base after-render step.
        /// </summary>
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            return base.OnAfterRenderAsync(firstRender);
        }
    }
}
