/*
 * Code-behind for a Blazor modal dialog whose parameters set its size, position, title and
 * content. After the first render it asks a browser script for dimensions and shifts the dialog up
 * when it would overflow. Escape cancels, and ModelClose hands ListOfValues to onOkClicked, which
 * can veto closing before onModelClosed fires.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace peldeTec.Controls
{
    public partial class SwfModelDialog : ComponentBase
    {
        [Inject] IJSRuntime? js { get; set; }

        [Parameter]
        public string? Name { get; set; } = "SwfModel";
        [Parameter]
        public int Height { get; set; } = 150;
        [Parameter]
        public int Width { get; set; } = 200;
        [Parameter]
        public string Title { get; set; } = "";
        [Parameter]
        public int TabIndex { get; set; } = -1;
        [Parameter]
        public bool HideOkButton { get; set; } = false;
        [Parameter]
        public int Top { get; set; } = 0;
        [Parameter]
        public int Left { get; set; } = 0;
        [Parameter]
        public RenderFragment? ModelContent { get; set; }
        [Parameter]
        public EventCallback<sEventArgs> onModelClosed { get; set; }
        [Parameter]
        public EventCallback<sEventArgs> onOkClicked { get; set; }
        public List<string> ListOfValues { get; set; } = []; //Currently the model dialog is passing a list of string to the detail section, the value that are input from the model dialog

        protected override async void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                int[]? iBrowserDim;
                try
                {
                    iBrowserDim = await js.InvokeAsync<int[]>("getBrowserDimension");
                }
                catch
                {
                    // A failed script call leaves the dialog where it was placed.
                    return;
                }
                // The first returned value is compared with the dialog's bottom edge, e.g. 600 -
                // (500 + 150) = -50, so Top becomes 500 - 150 = 350.
                if ((iBrowserDim[0] - (Top + Height)) < 0)
                {
                    Top = Top - Height;
                    StateHasChanged();
                }
            }
            base.OnAfterRender(firstRender);
        }
      
        async void onKeyPress(KeyboardEventArgs e)
        {
            if(e.Key.Equals("Escape"))
            {
                // Only closes when the script's returned string starts with "SwfModel", so Escape
                // pressed elsewhere is ignored.
                if((await js.InvokeAsync<string>("getActiveElement")).StartsWith("SwfModel")){
                    await ModelClose(true); //cancel
                }
            }    
        }
        public async Task ModelClose(bool isCancel)
        {
            sEventArgs eventArgs = new sEventArgs();
            eventArgs.Cancel = false;
            // On OK, a handler that sets Cancel to true keeps the dialog open and onModelClosed is
            // skipped.
            if (isCancel == false)
            {
                eventArgs.Value = ListOfValues;
                await onOkClicked.InvokeAsync(eventArgs);

                if (eventArgs.Cancel == true)
                {
                    return;
                }
            }
            else
            {
                // On cancel the entered values are discarded and Value stays unset in the close
                // arguments.
                ListOfValues.Clear();
            }
            await onModelClosed.InvokeAsync(eventArgs);
            return;
        }

    }

}
