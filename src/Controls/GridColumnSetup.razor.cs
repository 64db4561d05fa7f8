/*
 * Dialog parameters: a title, plus callbacks that tell the parent when the dialog closes or OK is
 * clicked.
 */
using Microsoft.AspNetCore.Components;

namespace peldeTec.Controls
{
    public partial class GridColumnSetup : ComponentBase
    {
        [Parameter] public string Title { get; set; } = "";
        [Parameter] public EventCallback<bool> onModelClosed { get; set; }
        [Parameter] public EventCallback<object> onOkClicked { get; set; }
    }
}
