/*
 * Shared base for the form controls: common parameters, an ordered list of control names, and
 * keyboard movement of focus along that list. Each parameter set adopts Paging's list when none
 * was passed, appends Name once (plus extra names for two derived types) and splits Style into
 * slots. Derived controls render the markup and wire onKeyDown, which picks its navigation keys by
 * Type, finds the next name by list position and asks Focus to move focus through JavaScript.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Blazored.Toast.Services;

namespace peldeTec.Controls
{
    public class ValbemexBase : ComponentBase
    {
        #region "Component Properties"
        [Parameter] public string Name { get; set; } = "";
        [Parameter] public int TabIndex { get; set; } = 1;
        [Parameter] public string Caption { get; set; } = "";
        [Parameter] public string Style { get; set; } = "";
        [Parameter] public string PlaceHolder { get; set; } = "";
        [Parameter] public string Tooltips { get; set; } = "";

        /// <summary>
        /// The list order is the keyboard order used by onKeyDown; when adopted from Paging it is
        /// the same list object, so every control sharing that Paging appends to one sequence.
        /// </summary>
        [Parameter] public List<string> FormControls { get; set; }
        [Parameter] public DGPaging Paging { get; set; }

        /// <summary>
        /// Six slots filled from Style split on '|'; derived controls give each element its own
        /// slot, such as 0 for a label and 1 for the input.
        /// </summary>
        internal string[] _Style { get; set; } = new string[6];

        private bool _disable;
        [Parameter] public bool Required { get; set; } = false;

        [Parameter]
        public bool Disabled
        {
            // True when set disabled; otherwise, with a Paging attached, it follows
            // Paging.ReadOnly; with neither, false.
            get { return _disable ? true : (_disable || Paging != null) ? Paging.ReadOnly : _disable; }
            set { _disable = value; }
        }

        private string _errorMessage = "";
        [Parameter]
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
            }
        }
        [Parameter] public string SuccessMessage { get; set; } = "";
        [Parameter] public string Format { get; set; } = "";
        [Parameter] public string CssClass { get; set; } = "form-control form-control-sm";

        [Parameter] public object DefaultValue { get; set; } = null;
        [Parameter] public inputType Type { get; set; } //text, button && more

        internal ElementReference _iControl, _label;

        [Inject] private IToastService _tSrv { get; set; }
        [Inject] private IJSRuntime _js { get; set; }
        #endregion

        #region "Declared Functions"
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }

        protected override Task OnParametersSetAsync()
        {
            // FormControls is taken from Paging only when none was passed in. The page-status
            // handler, which redraws the control, is therefore attached only on the run where that
            // adoption happens.
            if (FormControls == null && Paging != null)
            {
                FormControls = Paging.FormControls;
                Paging.PageStatusChanged += (object? o, EventArgs? e) => 
                {       
                    // Re-renders on every page-status change so Disabled, which reads
                    // Paging.ReadOnly, is evaluated again; a Cancel status also clears the error
                    // text.
                    StateHasChanged();
                    if(Paging.PageStatus == AEDVStatus.Cancel)
                    {
                        ErrorMessage = "";
                    }
                };
            }

            if (FormControls != null && !this.Name.isEmpty())
            {
                // The Contains check keeps names unique, since this method runs again on every
                // parameter update.
                if (!FormControls.Contains(Name))
                {
                    FormControls.Add(Name);
                    // SwfText_No takes two places in the order, Name and Name + "2";
                    // SwfText_From_ToNo three, up to Name + "3".
                    if (this.GetType().Name.Equals("SwfText_No") || this.GetType().Name.Equals("SwfText_From_ToNo"))
                    {
                        FormControls.Add(Name + "2");
                    }
                    if (this.GetType().Name.Equals("SwfText_From_ToNo"))
                    {
                        FormControls.Add(Name + "3");
                    }
                }
            }

            // Example: Style "width:90px|color:red" gives _Style[0] "width:90px" and _Style[1]
            // "color:red"; slots past the last piece keep what they held, null at first. The empty
            // default yields one empty piece, so _Style[0] becomes "".
            var _strArray = Style.Split('|');

            if (_strArray.Length > 0) { _Style[0] = _strArray[0]; }
            if (_strArray.Length > 1) { _Style[1] = _strArray[1]; }
            if (_strArray.Length > 2) { _Style[2] = _strArray[2]; }
            if (_strArray.Length > 3) { _Style[3] = _strArray[3]; }
            if (_strArray.Length > 4) { _Style[4] = _strArray[4]; }
            if (_strArray.Length > 5) { _Style[5] = _strArray[5]; }



            return base.OnParametersSetAsync();
        }

        internal void onKeyDown(KeyboardEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Key)) return;
            if (e.Key.Equals("Tab"))
            {
                return;
            }
            string keys = string.Empty;
            // Date types use only Enter; text and password add ArrowDown and ArrowUp. A type not
            // listed leaves keys empty, which splits into one empty entry that no key matches.
            if (this.Type == inputType.text || this.Type.ToString().StartsWith("date") || this.Type == inputType.password)
            {
                if (this.Type.ToString().StartsWith("date"))
                {
                    keys = "Enter";
                }
                else
                {
                    keys = "Enter,ArrowDown,ArrowUp";
                }
            }
            else if (this.Type == inputType.number)
            {
                keys = "Enter";
            }
            else if (this.Type == inputType.button || this.Type == inputType.checkbox)
            {
                keys = "ArrowDown,ArrowUp,ArrowLeft,ArrowRight";
            }
            else if (this.Type == inputType.search)
            {
                keys = "Enter,ArrowLeft,ArrowRight";
            }

            if (this.FormControls != null && keys.Split(',').Contains(e.Key))
            {
                // Shift with a navigation key, ArrowUp or ArrowLeft moves backwards through the
                // JavaScript helper rather than by list position.
                if (e.ShiftKey || e.Key.Equals("ArrowUp") || e.Key.Equals("ArrowLeft"))
                {
                    Focus("", false);
                }
                else
                {
                    // Example: list [a, b, c] with Name b gives 2, so c gets focus; Name c gives
                    // 3, past the end, so focus goes to pbtnSave when a Paging is attached. A Name
                    // missing from the list gives IndexOf -1, so the first entry gets focus.
                    var _id = this.FormControls.IndexOf(Name) + (e.ShiftKey ? -1 : 1);

                    if (this.FormControls.Count > (_id))
                    {
                        Focus(this.FormControls[_id]);
                    }
                    else if(Paging != null)
                    {
                        Focus("pbtnSave");
                    }
                }

            }
        }

        /// <summary>
        /// async void with every error caught, so nothing waits on it and a failing JavaScript call
        /// never reaches the key handler.
        /// </summary>
        internal async void Focus(string control = "", bool next = true)
        {
            try
            {
                // An empty name moves to the next or previous element by the direction flag; a
                // name goes to setFocus together with that flag.
                if (control.isEmpty())
                {
                    await _js.InvokeVoidAsync("focusNextElement", next);
                }
                else
                {
                    await _js.InvokeVoidAsync("setFocus", control, next);
                }
            }
            catch { }
        }

        #endregion
    }
}
