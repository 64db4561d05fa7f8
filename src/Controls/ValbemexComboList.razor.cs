/*
 * Renders a captioned text input that opens a dialog listing the rows of ComboSettings.DataSource,
 * narrowed by text typed into the input. Keyup builds Filter and opens the list, and IsVisible
 * keeps rows whose TextMember contains Filter ignoring case. Clicking a row sets Item, whose
 * setter derives Value and Text from the ValueMember and TextMember properties. Property lookups
 * go through aPropInfo, a cache that GetProperties fills from the first row's type after renders
 * and before Item is read. lShowCombo is shared state set by keyup, double-click, dialog close and
 * row pick. Required checks run on blur, through CheckValidation and on a paging Save.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using peldeTec.Resources;
using System.Reflection;

namespace peldeTec.Controls
{
    public class ValbemexComboList : ValbemexBase, iValbemexControl
    {
        /// <summary>
        /// Formats the required message, with Caption as its argument.
        /// </summary>
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        /// <summary>
        /// When true and ComboSettings is set, BuildRenderTree adds the list dialog; keyup always
        /// sets it, double-click toggles it, and closing the dialog or picking a row clears it.
        /// </summary>
        public bool lShowCombo;

        /// <summary>
        /// Maps property names to PropertyInfo for the type of the first row in
        /// ComboSettings.DataSource; filled once by GetProperties and indexed by TextMember and
        /// ValueMember when rows are drawn, filtered or picked.
        /// </summary>
        private Dictionary<string, PropertyInfo> aPropInfo = new Dictionary<string, PropertyInfo>();
        /// <summary>
        /// Text typed into the input, built up key by key in OnKeyPress; IsVisible matches it
        /// against each row's TextMember.
        /// </summary>
        public string Filter { get; set; } = string.Empty;
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "width:max-content");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "input-group mb-1");
            // Both branches draw the same caption span and capture it into _label; an empty
            // caption only swaps the input-group-text class for input-group.
            if (Caption.Length > 0)
            {
                __builder.OpenElement(4, "span");
                __builder.AddAttribute(5, "class", "input-group-text valbemex-lable");
                __builder.AddAttribute(6, "style", _Style[0]);
                __builder.AddElementReferenceCapture(7, new Action<Microsoft.AspNetCore.Components.ElementReference>(__value => _label = __value));
                __builder.AddContent(8, Caption);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(9, "span");
                __builder.AddAttribute(10, "class", "input-group valbemex-lable");
                __builder.AddAttribute(11, "style", _Style[0]);
                __builder.AddElementReferenceCapture(12, new Action<Microsoft.AspNetCore.Components.ElementReference>(__value => _label = __value));
                __builder.AddContent(13, Caption);
                __builder.CloseElement();
            }
            __builder.OpenElement(14, "input");
            __builder.AddAttribute(15, "id", Name);
            // Required, enabled controls get a light salmon border appended to the second style
            // from _Style.
            __builder.AddAttribute(16, "style", _Style[1] + ";" + (((Required && !Disabled)) ? "border-color:lightsalmon;" : ""));
            __builder.AddAttribute(17, "type", Type.ToString());
            // border-danger is added only while ErrorMessage holds text, matching the message
            // block drawn below the input.
            __builder.AddAttribute(18, "class", "dropbtn form-select form-control valbemex-control " + (AllExtension.isEmpty(ErrorMessage) ? "" : "border-danger"));
            __builder.AddAttribute(19, "disabled", Disabled);
            __builder.AddAttribute(20, "placeholder", PlaceHolder);
            __builder.AddAttribute(21, "tabindex", TabIndex);
            // The input shows Text, not Value; typing does not change Text, which changes only
            // when the Text parameter or Item is set.
            __builder.AddAttribute(22, "value", Text);
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(23, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, onLeave));
            // A double-click opens or closes the list through OnCmbClick.
            __builder.AddAttribute(24, "ondblclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnCmbClick));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(25, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnChange));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(26, "onkeyup", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, OnKeyPress));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(27, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, onKeyDown));
            __builder.AddElementReferenceCapture(28, new Action<Microsoft.AspNetCore.Components.ElementReference>(__value => _iControl = __value));
            __builder.CloseElement();
            __builder.CloseElement();
            if (!AllExtension.isEmpty(ErrorMessage))
            {
                __builder.OpenElement(29, "div");
                __builder.AddAttribute(30, "class", "row align-content-md-start");
                __builder.OpenElement(31, "small");
                __builder.AddAttribute(32, "class", "text-danger");
                __builder.AddContent(33, ErrorMessage);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // The dialog and its row table exist only while lShowCombo is set and ComboSettings is
            // given; hiding the list removes them from the render tree.
            if (lShowCombo && (ComboSettings != null))
            {
                __builder.OpenComponent<SwfModelDialog>(34);
                __builder.AddComponentParameter(35, "Title", "");
                __builder.AddComponentParameter(36, "Left", listLeft);
                __builder.AddComponentParameter(37, "Top", listTop);
                __builder.AddComponentParameter(38, "Width", listWidth);
                __builder.AddComponentParameter(39, "onModelClosed", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<sEventArgs>(this, ListClose));
                __builder.AddAttribute(40, "ModelContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        __builder2.OpenElement(41, "table");
                        __builder2.AddAttribute(42, "id", Name);
                        __builder2.AddAttribute(43, "name", Name);
                        __builder2.AddAttribute(44, "class", "table table-hover table-sm mt-0 mb-0 table-bordered table-striped display data-list");
                        __builder2.AddAttribute(45, "style", "table-layout:fixed;width:100%;");
                        __builder2.OpenElement(46, "thead");
                        __builder2.AddAttribute(47, "class", "tableHead");
                        __builder2.OpenElement(48, "tr");
                        __builder2.OpenElement(49, "th");
                        // Header width is ComboSettings.Width minus 3 pixels, e.g. a Width of 300
                        // gives "297px"; body cells below use minus 22, giving "278px".
                        __builder2.AddAttribute(50, "width", (ComboSettings.Width - 3).ToString() + "px");
                        __builder2.AddAttribute(51, "valign", "middle");
                        __builder2.AddAttribute(52, "align", "center");
                        __builder2.AddMarkupContent(53, "\r\n                            Title\r\n                        ");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(54, "\r\n                ");
                        __builder2.OpenElement(55, "tbody");
                        __builder2.AddAttribute(56, "class", "div-scrollable tgbody");
                        __builder2.AddAttribute(57, "style", "height:100px; max-height:100px;");
                        // Rows are drawn in DataSource order, skipping those IsVisible rejects;
                        // with an empty Filter every row is drawn.
                        foreach (var row in ComboSettings.DataSource)
                        {
                            if (IsVisible(row))
                            {
                                __builder2.OpenElement(58, "tr");
                                __builder2.AddAttribute(59, "class", "clickable");
                                __builder2.AddAttribute(60, "style", "border-style:solid;");
                                // foreach gives each iteration its own row variable, so each click
                                // handler picks the row it was drawn for.
                                __builder2.AddAttribute(67, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => PickRow(row)));
                                __builder2.OpenElement(61, "td");
                                __builder2.AddAttribute(62, "width", (ComboSettings.Width - 22).ToString() + "px");
                                __builder2.AddAttribute(63, "valign", "middle");
                                __builder2.AddAttribute(64, "align", "left");
                                // Cell text is the row's TextMember property read through
                                // aPropInfo, so the cache must already be filled when the list
                                // opens; GetProperties runs after every render.
                                __builder2.AddContent(65, AllExtension.toString(aPropInfo[ComboSettings.TextMember].GetValue(row)));
                                __builder2.CloseElement();
                                __builder2.CloseElement();
                            }
                        }
                        __builder2.CloseElement();
                        __builder2.CloseElement();
        }));
        __builder.CloseComponent();
            }
            // The style block is emitted on every render; the td and th rules carry no class, so
            // they apply to every table on the page while this markup is present.
            __builder.AddMarkupContent(66, "<style>\r\n    .tableHead {\r\n        background-color: lightgray;\r\n        color: black;\r\n        display: block;\r\n        width: max-content;\r\n    }\r\n\r\n    .div-content {\r\n        overflow-x: auto;\r\n        overflow-y: hidden;\r\n    }\r\n\r\n    .grid_ctrl {\r\n        padding: 0px;\r\n    }\r\n\r\n    .tgbody {\r\n        display: block;\r\n        width: max-content;\r\n        overflow-y: auto;\r\n        overflow-x: hidden;\r\n        font-weight: normal;\r\n    }\r\n\r\n    td {\r\n        word-break: break-word;\r\n    }\r\n\r\n    th {\r\n        text-align: center !important;\r\n    }\r\n\r\n    .clickable {\r\n        cursor: pointer;\r\n    }\r\n\r\n    .sort-th {\r\n        cursor: pointer;\r\n    }\r\n\r\n    .fa {\r\n        float: right;\r\n    }\r\n\r\n    .sort {\r\n        border: solid black;\r\n        border-width: 0 3px 3px 0;\r\n        padding: 3px;\r\n    }\r\n\r\n    .asc {\r\n        transform: rotate(-135deg);\r\n        -webkit-transform: rotate(-135deg);\r\n    }\r\n\r\n    .desc {\r\n        transform: rotate(45deg);\r\n        -webkit-transform: rotate(45deg);\r\n    }\r\n\r\n    .no-sort {\r\n        display: none;\r\n    }\r\n</style>");
        }

        /// <summary>
        /// ValueChanged, TextChanged and ItemChanged are raised from the property setters, only
        /// when the new value differs from the old one.
        /// </summary>
        [Parameter]
        public EventCallback<object> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<string> TextChanged { get; set; }

        [Parameter]
        public EventCallback<object> ItemChanged { get; set; }

        /// <summary>
        /// Supplies DataSource, TextMember, ValueMember and Width for the list; without it the list
        /// is not drawn and GetProperties does nothing.
        /// </summary>
        [Parameter]
        public ComboListData ComboSettings { get; set; }

        protected override Task OnInitializedAsync()
        {
            return base.OnInitializedAsync();
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // After any render an empty Value takes DefaultValue as a string; this goes through
            // the Value setter and so raises ValueChanged.
            if (AllExtension.isEmpty(Value) && !AllExtension.isEmpty(DefaultValue))
            {
                Value = AllExtension.toString(DefaultValue);
            }

            // Registration with Paging happens only on the first render and only once per Name;
            // removing the handler before adding it keeps this instance from being subscribed
            // twice.
            if (firstRender && Paging != null)
            {
                if (!Paging.FormControlsObjs.ContainsKey(Name))
                {
                    Paging.FormControlsObjs.Add(Name, this);
                    Paging.PageStatusChanged -= PageStatusChange;
                    Paging.PageStatusChanged += PageStatusChange;
                }
            }

            // Repeated after every render until a non-empty DataSource has filled aPropInfo.
            GetProperties();

            return base.OnAfterRenderAsync(firstRender);
        }

        [Parameter]
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Skipping equal values stops a parent that binds Value back from raising
                // ValueChanged again; the callback task is not awaited.
                if (EqualityComparer<object>.Default.Equals(value, _value))
                    return;

                _value = value;
                ValueChanged.InvokeAsync(_value);
            }
        }

        [Parameter]
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (EqualityComparer<string>.Default.Equals(value, _text))
                    return;

                _text = value;
                TextChanged.InvokeAsync(_text);
            }
        }

        [Parameter]
        public object Item
        {
            get
            {
                return _item;
            }
            set
            {
                if (EqualityComparer<object>.Default.Equals(value, _item))
                    return;

                _item = value;
                // Runs first because the next two lines index aPropInfo.
                GetProperties();
                // Value and Text go through their own setters, so ValueChanged and TextChanged
                // fire before ItemChanged; with ValueMember "Id" and TextMember "Name", a picked
                // row sets Value from its Id and Text from its Name, and a null item sets both
                // from AllExtension.toString(null).
                Value = AllExtension.toString(_item == null ? null : aPropInfo[ComboSettings.ValueMember].GetValue(_item));
                Text = AllExtension.toString(_item == null ? null : aPropInfo[ComboSettings.TextMember].GetValue(_item));
                ItemChanged.InvokeAsync(_item);
            }
        }

        /// <summary>
        /// Left, top and width passed to SwfModelDialog; this class sets only these initial values.
        /// </summary>
        private int listLeft = 200;
        private int listTop = 500;
        private int listWidth = 600;

        /// <summary>
        /// Called by the dialog when it closes, so the list is left out of the next render.
        /// </summary>
        private void ListClose(sEventArgs e)
        {
            lShowCombo = false;
        }

        private void OnKeyPress(KeyboardEventArgs e)
        {
            // Printable keys arrive as one-character strings and extend the filter, e.g. "o" then
            // "a" gives "oa"; Backspace drops the last character, "oa" to "o"; named keys such as
            // "Enter" or "ArrowDown" leave it unchanged.
            if (AllExtension.toString(e.Key).Length == 1)
            {
                Filter += e.Key;
            }
            else if (AllExtension.toString(e.Key).Equals("Backspace") && (Filter.Length > 0))
            {
                Filter = Filter.Substring(0, (Filter.Length - 1));
            }

            // Any keyup opens the list, including keys that left the filter unchanged.
            if (!lShowCombo)
            {
                lShowCombo = true;
            }

            // Re-renders so the list reflects the new filter.
            StateHasChanged();
        }

        private void GetProperties()
        {
            // Runs only while the cache is empty; the properties of the first row's runtime type
            // stand for every row, and an empty DataSource leaves the cache empty for the next
            // call.
            if (aPropInfo.Count < 1 && ComboSettings?.DataSource != null)
            {
                PropertyInfo[] aProps = [];

                foreach (object obj in ComboSettings.DataSource)
                {
                    aProps = obj.GetType().GetProperties();
                    break;
                }

                foreach (PropertyInfo pi in aProps)
                {
                    aPropInfo.Add(pi.Name, pi);
                }
            }
        }

        /// <summary>
        /// A row is shown when there is no filter or no cached properties, otherwise only if its
        /// TextMember text contains Filter ignoring case, e.g. Filter "ak" keeps "Oak".
        /// </summary>
        public bool IsVisible(object row)
        {
            if (string.IsNullOrEmpty(Filter))
            {
                return true;
            }

            if (aPropInfo.Count < 1)
            {
                return true;
            }

            if (AllExtension.toString(aPropInfo[ComboSettings.TextMember].GetValue(row)).Contains(Filter, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Like onLeave, this sets the message when the value is empty and Required is set, and
        /// then returns false.
        /// </summary>
        public bool CheckValidation()
        {
            // Unlike onLeave, a filled value also clears the message here, and the result is true
            // only when ErrorMessage ends empty.
            if (Required && AllExtension.isEmpty(_value))
            {
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }
            else
            {
                ErrorMessage = String.Empty;
            }

            return AllExtension.isEmpty(ErrorMessage);
        }

        private void OnCmbClick()
        {
            // A double-click toggles the list without changing Filter.
            lShowCombo = !lShowCombo;
        }

        /// <summary>
        /// A row picked from the list becomes Item, and so Value and Text, and the list closes.
        /// </summary>
        private void PickRow(object row)
        {
            Item = row;
            lShowCombo = false;
        }

        private void PageStatusChange(object obj, EventArgs args)
        {
            // Only DGPaging senders are handled: a Save not following a Delete runs the required
            // check, a Cancel clears the message, and other statuses do nothing.
            if (!(obj is DGPaging DG)) return;

            if (DG.PageLastStatus != AEDVStatus.Delete && DG.PageStatus == AEDVStatus.Save)
                onLeave(args);
            else if (DG.PageStatus == AEDVStatus.Cancel)
                ErrorMessage = "";
        }

        /// <summary>
        /// _value and _text start as empty strings rather than null.
        /// </summary>
        private object _value = "";
        private string _text = "";
        private object _item;

        private void OnChange(ChangeEventArgs args)
        {
            // The raw input text becomes Value as a string; Text and Item stay as they were, and
            // any shown error is cleared.
            Value = (AllExtension.toString(args.Value));

            if (!AllExtension.isEmpty(ErrorMessage))
            {
                ErrorMessage = "";
            }
        }

        internal void onLeave(EventArgs args)
        {
            // Only sets the message; a filled Value leaves an earlier message in place until
            // OnChange, CheckValidation or a paging Cancel clears it.
            if (Required && AllExtension.isEmpty(Value))
            {
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }
        }
    }
}
