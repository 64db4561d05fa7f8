/*
 * Builds a drop-down picker by hand in BuildRenderTree. It renders a button that shows the current
 * choice or choices, followed by a hidden panel with an optional search box, a select-all and
 * invert bar when multiselection is on, and a table of rows. Items are either shown as they are
 * (FieldValue empty) or read through the properties named by FieldValue and FieldText, which are
 * resolved by reflection into propValue and propText. Selection is kept in Value/SelectedItem and
 * in the two parallel lists SelectedItems and Values; SetSelection keeps these in step and raises
 * ItemChanged and ValueChanged. Typed text narrows fltrSource, which the arrow keys walk through
 * curIndex. The panel is opened, closed and focused through the JavaScript functions openCombo,
 * closeCombo, setFocus and getActiveElement.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using peldeTec.Resources;
using System.Reflection;
namespace peldeTec.Controls
{
    /// <summary>
    /// TValue is the bound value type and TItem is the row type. When FieldValue is empty, items
    /// and values are converted into each other by casting through object, so in that mode TItem
    /// and TValue must share a runtime type.
    /// </summary>
    public class SwfCombo<TValue, TItem> : ValbemexBase, iValbemexControl
    {
        /// <summary>
        /// Highlight used for the row matching Value in both row renderers, and for the blank first
        /// row while Value is empty.
        /// </summary>
        private const string SelectedRowStyle = "background-color:#cce0ff;";
        private TValue _value;
        /// <summary>
        /// Counts the chips written during the current render. It is reset to 0 before each chip
        /// loop and compared with MaxDisplyaItem.
        /// </summary>
        private short dispItems;
        /// <summary>
        /// Resolved from FieldValue and FieldText in OnParametersSetAsync, or lazily in the Value
        /// setter. propValue stays null when FieldValue names no public property; an empty name
        /// finds none, and the code treats that as plain mode, where the item itself is the value.
        /// </summary>
        private PropertyInfo propValue;
        private PropertyInfo propText;
        [Inject] IStringLocalizer<Resource> localizer { get; set; }
        [Inject] IJSRuntime js { get; set; }
        [Parameter]public string FieldValue { get; set; } = "";
        [Parameter]public string FieldText { get; set; } = "";
        [Parameter]public string DisplayText { get; set; } = "";
        /// <summary>
        /// Backing list for DataSource; fltrSource is derived from it and rebuilt whenever a new
        /// list is assigned.
        /// </summary>
        private List<TItem> _dataSource { get; set; } = new List<TItem>();
        [Parameter]
        public List<TItem> DataSource
        {
            get { return _dataSource; }
            // Assigning a new list reapplies the current filter at once, so arrow-key navigation
            // never walks a stale list. Example: with filter "ab", only items (or their FieldText
            // values) that match "ab" go into fltrSource.
            set {_dataSource = value;
                 if (DataSource != null) 
                {
                    if (propText == null) {fltrSource = DataSource.FindAll(x => x.contains(filter, ','));} 
                    else{fltrSource = DataSource.FindAll(x => propText.GetValue(x).contains(filter, ','));} 
                }
            }
        }
        [Parameter] public bool Multiselection { get; set; }
        [Parameter] public  bool AlowSearch { get; set; }= true;
        [Parameter] 
        public List<TItem> SelectedItems { get; set; } = new List<TItem>();//مواردی که نشان داده می شود
        [Parameter] public TItem SelectedItem { get; set; }
        [Parameter] public int ListHeight { get; set; } = 250;
        /// <summary>
        /// Example: with the default of 3 and five selected items in multiselection mode, the
        /// button shows a single badge reading 5, with the item names in its tooltip, instead of
        /// five chips.
        /// </summary>
        [Parameter] public short MaxDisplyaItem { get; set; } = 3;
        [Parameter] 
        public List<TValue> _values { get; set; } = new List<TValue>();
        [Parameter] 
        public List<TValue> Values
        {
            get { return _values; }
            set         {
                // Compares list references. Only a new list instance rebuilds SelectedItems;
                // adding to the same list leaves the chips as they were. Before propValue and
                // DataSource are set, the first render builds them instead.
                if (_values != value)
                {_values = value; 
                    if (DataSource == null || propValue == null) { return; }
                    // Matches each DataSource row by its FieldValue property against the new list,
                    // using the default equality of the boxed values.
                    List<TItem> oitm = DataSource.FindAll(m => _values.Contains((TValue)propValue.GetValue(m)));
                        SelectedItems.Clear();
                        if (oitm != null && oitm.Count > 0)
                        {
                            SelectedItems.AddRange(oitm);
                        }StateHasChanged();}
            }
        }
        /// <summary>
        /// Assigning a different value raises ValueChanged and ItemChanged and updates
        /// SelectedItems, Values and SelectedItem. Example: assigning 5 while the value is already
        /// 5 only triggers a re-render and raises no events.
        /// </summary>
        [Parameter]
        public TValue Value
        {
            get { return _value; }
            set
            {
                // Old and new values are compared by their string forms, not by Equals.
                if (AllExtension.toString(_value).equals(AllExtension.toString(value)))
                {
                    StateHasChanged();return;
                }
                _value = value;
                ValueChanged.InvokeAsync(value);
                // In single mode the lists are emptied so that only the new value remains. In
                // multiselection mode the matching item is appended to the existing picks.
                if (!Multiselection)
                {
                    Values.Clear();SelectedItems.Clear();
                }
                if (AllExtension.isEmpty(FieldValue))
                {
                    // In plain mode the displayed item is built from the value's string form.
                    TItem oitm = (TItem)(object)AllExtension.toString(_value);
                    // A value cleared to its default shows no entry.
                    if (!EqualityComparer<TValue>.Default.Equals(_value, default)) SelectedItems.Add(oitm);
                    ItemChanged.InvokeAsync(_value);
                }
                else
                {
                    // Resolves the properties here as well, in case Value is set before
                    // OnParametersSetAsync has run.
                    if (propValue == null){
                        propValue = typeof(TItem).GetProperty(FieldValue);
                        propText = typeof(TItem).GetProperty(FieldText);}
                    // Takes the first DataSource row whose FieldValue property equals the new
                    // value. If none matches, oitm is null, so SelectedItem becomes null and
                    // ItemChanged receives null.
                    TItem oitm = DataSource.Where(m => propValue.GetValue(m).equals(_value)).FirstOrDefault();
                    if (oitm != null)
                    {
                        if (!SelectedItems.Contains(oitm)) { SelectedItems.Add(oitm); }
                        if (FieldValue.Length > 0)
                        {
                            TValue itemValue = (TValue)propValue.GetValue(oitm);
                            if (!Values.Contains(itemValue))
                            {
                                Values.Add(itemValue);
                            }
                        }
                    }
                    SelectedItem = oitm;
                    ItemChanged.InvokeAsync(oitm);
                }
                // A required field that has just received a value loses its previous "required"
                // message.
                if (Required && !AllExtension.isEmpty(ErrorMessage)) { ErrorMessage = ""; }
            }
        }
        [Parameter]
        public EventCallback<TValue> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<object> ItemChanged { get; set; }
        /// <summary>
        /// Position in fltrSource that the arrow keys move. The value -1 means no position; the
        /// filter setter resets it to 0.
        /// </summary>
        private int curIndex = -1;
        private string _filter = string.Empty;
        /// <summary>
        /// Bound to the search box through oninput, so it is set on each keystroke. onKeyDownCmb
        /// and the Space and Enter key paths also set it.
        /// </summary>
        private string filter
        { get { return _filter; }
            set
            {
                _filter = value;
                // An empty filter makes fltrSource refer to DataSource itself rather than to a
                // filtered copy.
                if (AllExtension.isEmpty(_filter))
                {
                    fltrSource = DataSource;
                    curIndex = 0;
                    return;
                }
                if (propText == null) { fltrSource = DataSource.FindAll(x => x.contains(filter, ',')); }
                else{fltrSource = DataSource.FindAll(x => propText.GetValue(x).contains(filter, ',')); }
                curIndex = 0;
                // In single mode, typing selects the first match in DataSource order at once. This
                // goes through the Value setter and raises ValueChanged while the user is still
                // typing.
                if (fltrSource.Count > 0 && !Multiselection) { SetSelection(true, fltrSource[0]); }
            }
        }
        private ElementReference txtSrchBox;
        private List<TItem> fltrSource = new List<TItem>();
        /// <summary>
        /// The sequence numbers are fixed literals. Each helper uses its own range (22–47, 57–68,
        /// 72–98, 103–145, 151–152), so the diff stays stable between renders; any new element
        /// needs a number that is not already in use.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "input-group mb-1");
            // _Style[0] styles the label area and _Style[1] styles the button. Without a caption,
            // a width in _Style[0] still produces an empty spacer div, so the control lines up
            // with captioned fields.
            if (Caption.Length > 0)
            {
                builder.OpenElement(2, "lable");
                builder.AddAttribute(3, "class", "input-group-text swf-lable");
                builder.AddAttribute(4, "for", Name);
                builder.AddAttribute(5, "style", _Style[0]);
                builder.AddElementReferenceCapture(6, reference => _label = reference);
                builder.AddContent(7, Caption);
                builder.CloseElement();
            }
            else if (AllExtension.contains(_Style[0], "width:", ','))
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "style", _Style[0]);
                builder.AddElementReferenceCapture(10, reference => _label = reference);
                builder.CloseElement();
            }
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "id", Name);
            // A required control that is enabled gets a salmon border even before any validation
            // has run.
            builder.AddAttribute(13, "style", "position:relative;text-align:left;" + _Style[1] + ";" + (Required && !Disabled ? "border-color:lightsalmon;" : ""));
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "dropbtn ignorehide form-select swf-control " + CssClass + " " + (AllExtension.isEmpty(ErrorMessage) ? "" : "border-danger"));
            builder.AddAttribute(16, "disabled", Disabled);
            builder.AddAttribute(17, "placeholder", PlaceHolder);
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onComboClick));
            builder.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDownCmb));
            builder.AddAttribute(20, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, onListLeave));
            builder.AddElementReferenceCapture(21, reference => _iControl = reference);
            RenderSelectedItems(builder);
            builder.CloseElement();
            // Closes both the button and the input-group div, so the drop-down panel is rendered
            // as a sibling placed after the whole input group.
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "id", Name + "_model");
            builder.AddAttribute(51, "class", "dropdownModel rounded shadow");
            // The panel is shifted right by the label width. Example: _Style[0] "width:120px"
            // gives "margin-left:120px", so the list opens under the button rather than under the
            // caption.
            builder.AddAttribute(52, "style", _Style[1] + ";margin-left:" + _Style[0].Replace("width:", "") + ";margin-top:-8px;");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "id", Name + "_dd");
            builder.AddAttribute(55, "class", "dropdown-content p-1");
            builder.AddAttribute(56, "style", "height:" + ListHeight + "px;;background-color:white;");
            if (AlowSearch) { RenderSearchBox(builder); }
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "table-responsive pt-1");
            // The scroll area is 45px shorter than the panel to leave room for the search box.
            // Example: the default ListHeight of 250 gives a 205px table area.
            builder.AddAttribute(71, "style", "overflow:auto; height:" + (ListHeight - 45) + "px;");
            if (Multiselection) { RenderSelectAllBar(builder); }
            builder.OpenElement(99, "table");
            builder.AddAttribute(100, "id", Name + "List");
            builder.AddAttribute(101, "class", "table-hover table-sm table-bordered table-striped display data-list mb-0 mt-0 table");
            builder.AddAttribute(102, "style", "table-layout:fixed;width:100%;text-align:left;");
            RenderListRows(builder);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            if (!AllExtension.isEmpty(ErrorMessage))
            {
                builder.OpenElement(146, "div");
                builder.AddAttribute(147, "class", "row align-content-md-start");
                builder.OpenElement(148, "small");
                builder.AddAttribute(149, "class", "text-danger");
                builder.AddContent(150, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        /// <summary>
        /// Chooses one of four displays: DisplayText when nothing is selected, a count badge when
        /// multiselection exceeds MaxDisplyaItem, closable chips in multiselection mode, or a
        /// single text. Field mode reads labels through propText, so it requires FieldText to name
        /// a property of TItem.
        /// </summary>
        private void RenderSelectedItems(RenderTreeBuilder builder)
        {
            if (SelectedItems.Count == 0)
            {
                builder.OpenElement(46, "span");
                builder.AddContent(47, DisplayText);
                builder.CloseElement();
                return;
            }
            bool byField = FieldValue.Length > 0;
            // Example: MaxDisplyaItem 3 and four selections give a badge reading 4. The badge's
            // tooltip lists every selected label.
            if (Multiselection && SelectedItems.Count > MaxDisplyaItem)
            {
                string tooltip = "";
                foreach (TItem item in SelectedItems)
                {
                    // Each name is followed by ", " and a line break. Example: "Red, ⏎Blue, ⏎".
                    if (byField) { tooltip += $"{AllExtension.toString(propText.GetValue(item))}, {Environment.NewLine}"; }
                    else { tooltip += $"{item}, {Environment.NewLine}"; }
                }
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "badge rounded-pill bg-danger");
                builder.AddAttribute(24, "data-bs-toggle", "tooltip");
                builder.AddAttribute(25, "data-bs-placement", "right");
                builder.AddAttribute(26, "title", tooltip);
                builder.AddContent(27, SelectedItems.Count);
                builder.CloseElement();
            }
            else if (!byField)
            {
                if (Multiselection)
                {
                    dispItems = 0;
                    foreach (TItem item in SelectedItems)
                    {
                        if (dispItems >= MaxDisplyaItem) { break; }
                        builder.OpenElement(28, "span");
                        builder.AddAttribute(29, "class", "rounded border px-1");
                        builder.AddContent(30, item);
                        builder.OpenElement(31, "span");
                        builder.AddAttribute(32, "class", "btn-close mx-1");
                        // The close icon deselects only that item through SetSelection(false,
                        // item); Value is not changed in multiselection mode.
                        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetSelection(false, item)));
                        builder.CloseElement();
                        builder.CloseElement();
                        dispItems++;
                    }
                }
                else
                {
                    builder.OpenElement(34, "span");
                    builder.AddContent(35, SelectedItems[0]);
                    builder.CloseElement();
                }
            }
            else if (Multiselection)
            {
                dispItems = 0;
                foreach (TItem item in SelectedItems)
                {
                    if (dispItems >= MaxDisplyaItem) { break; }
                    object text = propText.GetValue(item);
                    builder.OpenElement(36, "span");
                    // Clicking the chip text clicks the combo button by its id, which reaches
                    // onComboClick with real mouse coordinates and so opens the panel.
                    builder.AddAttribute(37, "onclick", "document.getElementById('" + Name + "').click()");
                    builder.AddAttribute(38, "class", "rounded border px-1");
                    builder.AddContent(39, text);
                    builder.OpenElement(40, "span");
                    builder.AddAttribute(41, "class", "btn-close mx-1");
                    builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetSelection(false, item)));
                    builder.CloseElement();
                    builder.CloseElement();
                    dispItems++;
                }
            }
            else
            {
                // Single mode shows only the first entry; SetSelection keeps at most one entry
                // there in that mode.
                object text = propText.GetValue(SelectedItems[0]);
                builder.OpenElement(43, "span");
                builder.AddAttribute(44, "onclick", "document.getElementById('" + Name + "').click()");
                builder.AddContent(45, text);
                builder.CloseElement();
            }
        }
        /// <summary>
        /// The search input binds to filter through oninput, so every keystroke refilters the rows.
        /// Its onkeyup handler drives arrow navigation, Escape and Enter, and its blur handler
        /// shares the close logic with the button.
        /// </summary>
        private void RenderSearchBox(RenderTreeBuilder builder)
        {
            builder.OpenElement(57, "input");
            builder.AddAttribute(58, "id", "txtSearch_" + Name + "_dd");
            builder.AddAttribute(59, "type", "search");
            builder.AddAttribute(60, "placeholder", localizer["Search"].Value);
            builder.AddAttribute(61, "class", "form-control form-control-sm ignorehide p-0");
            builder.AddAttribute(62, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyUpCmb));
            builder.AddAttribute(63, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, onListLeave));
            builder.AddAttribute(64, "autocomplete", "off");
            builder.AddAttribute(65, "value", BindConverter.FormatValue(filter));
            builder.AddAttribute(66, "oninput", EventCallback.Factory.CreateBinder(this, value => { filter = value; }, filter));
            // This is Blazor's binding pattern: it tells the renderer that the browser updates the
            // value attribute itself, so the typed text is not overwritten during diffing.
            builder.SetUpdatesAttributeName("value");
            builder.AddElementReferenceCapture(67, reference => txtSrchBox = reference);
            builder.CloseElement();
            builder.AddMarkupContent(68, "\r\n            <div style=\"height:3px;\"></div>");
        }
        /// <summary>
        /// The fixed ids chkSelectAllCmbItem and btnInverse are the ones onListLeave checks, so
        /// moving focus onto them does not close the panel.
        /// </summary>
        private void RenderSelectAllBar(RenderTreeBuilder builder)
        {
            builder.OpenElement(72, "table");
            builder.AddAttribute(73, "class", "allSelectCmb");
            builder.OpenElement(74, "tr");
            builder.OpenElement(75, "td");
            builder.OpenElement(76, "input");
            builder.AddAttribute(77, "class", "form-check-input ignorehide");
            builder.AddAttribute(78, "type", "checkbox");
            builder.AddAttribute(79, "value", "");
            builder.AddAttribute(80, "id", "chkSelectAllCmbItem");
            builder.AddAttribute(81, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, onListLeave));
            builder.AddAttribute(82, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SelecteAllRows));
            builder.CloseElement();
            builder.AddMarkupContent(83, "\r\n                            ");
            builder.OpenElement(84, "label");
            builder.AddAttribute(85, "class", "form-check-label ignorehide");
            builder.AddAttribute(86, "for", "chkSelectAllCmbItem");
            // Clicking the label forwards the click to the checkbox, so its onchange fires
            // SelecteAllRows.
            builder.AddAttribute(87, "onclick", "document.getElementById('chkSelectAllCmbItem').click();");
            builder.AddContent(88, localizer["All"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(89, "\r\n                        ");
            builder.OpenElement(90, "td");
            builder.AddAttribute(91, "class", "ps-3");
            builder.OpenElement(92, "button");
            builder.AddAttribute(93, "id", "btnInverse");
            builder.AddAttribute(94, "type", "button");
            builder.AddAttribute(95, "class", "btn btn-info btn-xs ignorehide m-0 p-0 px-3");
            builder.AddAttribute(96, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, onListLeave));
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelecteInverseRows));
            builder.AddMarkupContent(98, "<i class=\"bi bi-shuffle ignorehide\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        /// <summary>
        /// Single, non-required combos get a blank first row. Clicking it calls onRowClick(false,
        /// null), which reaches SetSelection's null branch and resets Value to default.
        /// </summary>
        private void RenderListRows(RenderTreeBuilder builder)
        {
            if (!Multiselection && !Required)
            {
                builder.OpenElement(103, "tr");
                builder.AddAttribute(104, "class", "clickable cmbDiv");
                builder.AddAttribute(105, "style", "cursor:pointer;" + (AllExtension.isEmpty(Value) ? SelectedRowStyle : ""));
                builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onRowClick(false, null)));
                builder.AddMarkupContent(107, "<td>&nbsp</td>");
                builder.CloseElement();
            }
            if (DataSource == null) { return; }
            // A fltrSource longer than DataSource means DataSource has shrunk without going
            // through the filter. In that case fltrSource is reset to DataSource and curIndex to
            // 0, so the arrow keys stay inside the list.
            if (fltrSource.Count > DataSource.Count)
            {
                fltrSource = DataSource;
                curIndex = 0;
            }
            if (FieldValue.Length < 1) { RenderPlainRows(builder); }
            else { RenderFieldRows(builder); }
        }
        /// <summary>
        /// Rows come from DataSource in its order, not from fltrSource; they are hidden through
        /// IsVisible only while AlowSearch is on. Clicking a row passes the opposite of its current
        /// state, so in multiselection mode a second click deselects the row. In single mode the
        /// flag is ignored and the row is simply selected again.
        /// </summary>
        private void RenderPlainRows(RenderTreeBuilder builder)
        {
            foreach (TItem item in DataSource)
            {
                if (AlowSearch && !IsVisible(item)) { continue; }
                // Compares Value with the item itself, since in plain mode the item is the value.
                bool isCurrent = Value != null && Value.Equals(item);
                builder.OpenElement(108, "tr");
                builder.AddAttribute(109, "class", "clickable");
                builder.AddAttribute(110, "style", "cursor:pointer;" + (isCurrent ? SelectedRowStyle : ""));
                builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onRowClick(!SelectedItems.Contains(item), item)));
                if (Multiselection)
                {
                    builder.OpenElement(112, "td");
                    builder.OpenElement(113, "input");
                    // The "opt_" prefix lets onListLeave recognise these checkboxes as part of the
                    // list.
                    builder.AddAttribute(114, "id", "opt_" + item);
                    builder.AddAttribute(115, "class", "form-check-input ignorehide");
                    builder.AddAttribute(116, "type", "checkbox");
                    builder.AddAttribute(117, "checked", SelectedItems.Contains(item));
                    builder.AddAttribute(118, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetSelection((bool)e.Value, item)));
                    // Stops the checkbox click from also reaching the row's onclick. Without this,
                    // one click would toggle the item twice and leave it unchanged.
                    builder.AddEventStopPropagationAttribute(151, "onclick", true);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(119, "td");
                builder.AddContent(120, item);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        /// <summary>
        /// Renders in two passes. Rows whose IS_ACTIVE property is true come first and can be
        /// clicked; inactive rows follow, shown in grey with no click handler. If TItem has no
        /// IS_ACTIVE property, every row goes into the first pass and the second pass skips them
        /// all. Rows are always filtered by their FieldText value.
        /// </summary>
        private void RenderFieldRows(RenderTreeBuilder builder)
        {
            PropertyInfo activeProp = typeof(TItem).GetProperty("IS_ACTIVE");
            bool hasActive = activeProp != null;
            foreach (TItem item in DataSource)
            {
                if (hasActive && !AllExtension.toBoolean(activeProp.GetValue(item))) { continue; }
                object itemValue = propValue.GetValue(item);
                object itemText = propText.GetValue(item);
                if (!IsVisible(itemText)) { continue; }
                bool isCurrent = Value != null && Value.Equals((TValue)itemValue);
                builder.OpenElement(121, "tr");
                builder.AddAttribute(122, "class", "clickable cmbDiv");
                builder.AddAttribute(123, "style", "cursor:pointer;" + (isCurrent ? SelectedRowStyle : ""));
                builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onRowClick(!SelectedItems.Contains(item), item)));
                if (Multiselection)
                {
                    builder.OpenElement(125, "td");
                    builder.OpenElement(126, "input");
                    builder.AddAttribute(127, "id", "opt_" + itemValue);
                    builder.AddAttribute(128, "class", "form-check-input ignorehide");
                    builder.AddAttribute(129, "type", "checkbox");
                    // Checkbox state here comes from Values, not from SelectedItems.
                    builder.AddAttribute(130, "checked", Values.Contains((TValue)itemValue));
                    builder.AddAttribute(131, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetSelection((bool)e.Value, item)));
                    builder.AddEventStopPropagationAttribute(152, "onclick", true);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(132, "td");
                builder.AddContent(133, itemText);
                builder.CloseElement();
                builder.CloseElement();
            }
            foreach (TItem item in DataSource)
            {
                // Only rows whose IS_ACTIVE is false get past this check, and only when that
                // property exists.
                if (!hasActive || AllExtension.toBoolean(activeProp.GetValue(item))) { continue; }
                object itemValue = propValue.GetValue(item);
                object itemText = propText.GetValue(item);
                if (!IsVisible(itemText)) { continue; }
                builder.OpenElement(134, "tr");
                builder.AddAttribute(135, "class", "clickable cmbDiv");
                builder.AddAttribute(136, "disabled");
                // An inactive row can still carry the highlight or a checked box if it is the
                // current value or one of the selected values, but it offers no way to change
                // that.
                builder.AddAttribute(137, "style", "cursor:not-allowed;color:gray;" + (AllExtension.equals(Value, (TValue)itemValue) ? SelectedRowStyle : ""));
                if (Multiselection)
                {
                    builder.OpenElement(138, "td");
                    builder.OpenElement(139, "input");
                    builder.AddAttribute(140, "id", "opt_" + itemValue);
                    builder.AddAttribute(141, "class", "form-check-input ignorehide");
                    builder.AddAttribute(142, "type", "checkbox");
                    builder.AddAttribute(143, "checked", AllExtension.contains(Values, (TValue)itemValue, ','));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(144, "td");
                builder.AddContent(145, itemText);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        /// <summary>
        /// Runs setup once, after the first render: it registers with Paging, applies DefaultValue,
        /// rebuilds SelectedItems from Values, and selects the row for Value. It then re-renders so
        /// the button shows that state. Setting Value here raises ValueChanged like any user
        /// change.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
               if(Paging != null && !Paging.FormControlsObjs.ContainsKey(Name))
                {
                    Paging.FormControlsObjs.Add(Name, this); 
                    // Removing the handler before adding it leaves exactly one subscription to
                    // PageStatusChanged.
                    Paging.PageStatusChanged -= PageStatusChange;
                    Paging.PageStatusChanged += PageStatusChange;
                }
                if (Values == null) { Values = new List<TValue>(); }
                if (AllExtension.isEmpty(Value) && !AllExtension.isEmpty(DefaultValue))
                {
                    this.Value = (TValue)DefaultValue;
                }
                if (DataSource != null )
                {
                    if (FieldValue.Length > 0) {
                        if (Values.Count > 0) {
                            // Replaces SelectedItems with a new list in Values order, matched
                            // through propValue.
                            SelectedItems = DataSource.FindAll(x => Values.Contains((TValue)propValue.GetValue(x)));
                        } 
                        if (Value != null)
                        {
                            curIndex = DataSource.FindIndex(x => Value.equals( (TValue)propValue.GetValue(x)));
                            // In single mode this rewrites both lists to the one row. In
                            // multiselection mode it adds the row only if it is missing.
                            if (curIndex > -1) { SetSelection(true, DataSource[curIndex]); }
                        }
                    }
                    else if (Value != null){
                        curIndex = DataSource.FindIndex(x => Value.equals(x));
                        if (curIndex > -1) { SetSelection(true, DataSource[curIndex]); }
                    }
                }
                this.StateHasChanged();
            }
            await base.OnAfterRenderAsync(firstRender);
        }
        /// <summary>
        /// Fills fltrSource from DataSource when it is still empty and no filter is set, then
        /// resolves propValue and propText. On the first call propText is still null, so that fill
        /// tests the items themselves.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (fltrSource != null)
            {
                if (fltrSource.Count == 0 && AllExtension.isEmpty(_filter) && DataSource != null && DataSource.Count > 0) {
                    if(propText == null) { fltrSource = DataSource.FindAll(x => x.contains(filter, ',')); } 
                    else {fltrSource = DataSource.FindAll(x => propText.GetValue(x).contains(filter, ',')); } 
                }
                // The properties are resolved only while propValue is null; after a successful
                // lookup, later changes to FieldValue or FieldText are not applied.
                if (propValue == null) {
                    propValue = typeof(TItem).GetProperty(FieldValue);
                    propText = typeof(TItem).GetProperty(FieldText);
                }
            }
            await base.OnParametersSetAsync();
        }
        /// <summary>
        /// Clears every selection and resets Value, then, if the box is now checked, selects only
        /// the rows in fltrSource. Example: a filter showing 3 of 10 rows selects those 3.
        /// ItemChanged receives the whole list and ValueChanged receives the default value.
        /// </summary>
        private void SelecteAllRows(ChangeEventArgs e)
        {
            SelectedItems.Clear();Values.Clear();
            this.Value = default(TValue);
            if (e.Value != null && bool.Parse(e.Value.ToString()))
            {
                SelectedItems.AddRange(fltrSource);
                if (FieldValue.Length > 0)
                {  
                    foreach (TItem item in fltrSource)
                    {
                        TValue itemValue = (TValue)propValue.GetValue(item);
                        Values.Add(itemValue);
                    }
                }
                else {
                    foreach (TItem item in fltrSource)
                    {
                        TValue itemValue = (TValue)(object)item;
                        Values.Add(itemValue);
                    }
                }
            }
                ItemChanged.InvokeAsync(SelectedItems);
                this.ValueChanged.InvokeAsync(Value);
        }
        /// <summary>
        /// Toggles each row in fltrSource: selected rows are removed from both lists and unselected
        /// rows are added. Rows hidden by the filter keep their state. Example: with A selected and
        /// B and C not, A ends up unselected while B and C end up selected.
        /// </summary>
        private void SelecteInverseRows( EventArgs e)
        {
            if (FieldValue.Length > 0)
            {  
                foreach (TItem member in fltrSource)
                {
                    if (SelectedItems.Contains(member))
                    {
                        SelectedItems.Remove(member);
                        TValue itemValue = (TValue)propValue.GetValue(member);
                        Values.Remove(itemValue);
                    }
                    else if(!SelectedItems.Contains(member)){
                        SelectedItems.Add(member);
                        TValue itemValue = (TValue)propValue.GetValue(member);
                        Values.Add(itemValue);
                    }
                }
            }
            else {
                foreach (TItem member in fltrSource)
                {
                    if (SelectedItems.Contains(member) )
                    {
                        SelectedItems.Remove(member);
                        TValue itemValue = (TValue)(object)member;
                        Values.Remove(itemValue);
                    }
                    else if (!SelectedItems.Contains(member))
                    {
                        SelectedItems.Add(member);
                        TValue itemValue = (TValue)(object)member;
                        Values.Add(itemValue);
                    }
                }
            }
            ItemChanged.InvokeAsync(SelectedItems);
            ValueChanged.InvokeAsync(Value);
        }
        /// <summary>
        /// Multiselection mode adds or removes the item in SelectedItems and Values together and
        /// reports the list through ItemChanged; Value is left alone. Single mode empties both
        /// lists, then stores the item and assigns Value. When the value actually changes, the
        /// Value setter raises the events and rebuilds SelectedItems from the new value.
        /// </summary>
        private void SetSelection(bool selected,object item)
        {
            if (Multiselection) {
                if (selected)
                {
                    if (!SelectedItems.Contains((TItem)item))
                    {
                        SelectedItems.Add((TItem)item);
                        // With no propValue (plain mode) the item itself is stored as the value.
                        if (propValue != null)
                        {Values.Add((TValue)propValue.GetValue((TItem)item));}
                        else {   Values.Add((TValue)item);}
                    }
                }
                else
                {
                    if (SelectedItems.Contains((TItem)item))
                    {
                        SelectedItems.Remove((TItem)item);
                        if (propValue != null) {Values.Remove((TValue)propValue.GetValue((TItem)item));} 
                        else {
                            Values.Remove((TValue)item);
                        }
                    }
                }
                ItemChanged.InvokeAsync(SelectedItems); 
            }
            else
            {
                SelectedItems.Clear(); Values.Clear();
                // A null item comes from the blank row and clears the selection.
                if (item == null) { if (item == null) { this.Value = default(TValue); SelectedItem = default(TItem); } }
                else
                {
                    this.SelectedItem = (TItem)item;
                    // The lists are filled before Value is assigned, so when the value is
                    // unchanged the setter returns early and the lists still hold the item.
                    if (propValue != null) {
                        Values.Add((TValue)propValue.GetValue((TItem)item));
                        SelectedItems.Add((TItem)item);
                        Value = (TValue)propValue.GetValue((TItem)item);
                        this.SelectedItem = (TItem)item;
                    }
                    else {
                        Values.Add((TValue)item);
                        SelectedItems.Add((TItem)item);
                        Value = (TValue)item;
                        this.SelectedItem = (TItem)item;
                    }
                }
            }
        }
        /// <summary>
        /// Reacts to the page's save and cancel states. A Save that does not follow a Delete runs
        /// onLeave to set the "required" message. Cancel clears any message.
        /// </summary>
        private  void PageStatusChange(object obj,EventArgs args)
        {
            DGPaging _Paging = obj as DGPaging;
            if (_Paging == null) { return; }
            if (_Paging.PageLastStatus != AEDVStatus.Delete && _Paging.PageStatus == AEDVStatus.Save) { this.onLeave( args); }
            else if (_Paging.PageStatus == AEDVStatus.Cancel) { this.ErrorMessage = ""; }
        }
        /// <summary>
        /// With no filter every item shows; otherwise the item (or its FieldText value) must
        /// satisfy contains(filter, ',').
        /// </summary>
        private bool IsVisible(object item)
        {
            if (string.IsNullOrEmpty(this.filter)) {return true;}
            if((item).contains(filter, ',')) { return true; }
            return false;
        }
        /// <summary>
        /// After the selection changes, focus is sent back to this control through a task that is
        /// started and not awaited. Single mode then closes the panel, while multiselection keeps
        /// it open for further picks.
        /// </summary>
        private void onRowClick(bool selected , object item)
        {
            this.SetSelection( selected, item);
            MouseEventArgs args = new MouseEventArgs();
            args.PageX = 1;
            var action = new Task(() => Focus(Name, true));
            action.Start();
            if (!Multiselection) {this.js.InvokeVoidAsync("closeCombo", Name); }
        }
        /// <summary>
        /// Only clicks whose PageX plus PageY is nonzero open the panel. The Space branch of
        /// onKeyDownCmb builds arguments with PageX 1 so that its call passes this check.
        /// </summary>
        private void onComboClick(MouseEventArgs e)
        {
            if (e != null && (e.PageX + e.PageY) != 0)
            {
                this.js.InvokeVoidAsync("openCombo", Name);
            }
        }
        /// <summary>
        /// Handles keys on the button. Enter moves focus to the next control in FormControls
        /// (Shift+Enter moves to the previous one), and an index outside the list falls back to the
        /// first control. Example: FormControls [a, b, c] with Name c gives index 3, which is out
        /// of range, so focus goes to a.
        /// </summary>
        private void onKeyDownCmb(KeyboardEventArgs e)
        { 
            if (e.Code.StartsWith("Enter") || e.Key.StartsWith("Enter"))
            {
                if (FormControls != null && FormControls.Count > 0)
                {
                    int curindex = FormControls.IndexOf(Name) + (!e.ShiftKey ? 1 : -1);
                    if (curindex < 0 || FormControls.Count <= curindex) { curindex = 0; }
                    Focus(FormControls[curindex], !e.ShiftKey);
                }
                else { Focus("", !e.ShiftKey); }
            }
            else if (e.Code.StartsWith("Space"))
            {
                MouseEventArgs args = new MouseEventArgs();
                args.PageX = 1;
                filter = "";
                onComboClick(args);
            }
            else if (e.Key.Length == 1)
            {
                // Letter keys (Code "Key…") and numpad keys (Code "Num…") open the panel and start
                // a new filter with just that character, replacing any earlier filter text.
                if (e.Code.StartsWith("Num") || e.Code.StartsWith("Key"))
                {
                    this.js.InvokeVoidAsync("openCombo", Name);
                    filter = e.Key;
                }
            }
            else if (e.Key.Equals("ArrowUp") || e.Key.Equals("ArrowDown")){ onKeyUpCmb(e);}
        }
        /// <summary>
        /// Moves curIndex through fltrSource with wraparound and, in single mode, selects the row
        /// it lands on.
        /// </summary>
        private void onKeyUpCmb(KeyboardEventArgs e)
        {
           if (e == null ||  e.Key == null ) { return; }
           else if (e.Key.Equals("ArrowUp"))
           { curIndex--;
                // Example: four matches with curIndex 0; ArrowUp gives -1, which wraps to 3.
                if (curIndex < 0) {curIndex = (fltrSource.Count < 1 ? 0 : fltrSource.Count - 1);}
                if (!Multiselection && fltrSource.Count > 0 && fltrSource.Count > curIndex) {SetSelection(true, fltrSource[curIndex]);}
                StateHasChanged();
            }
           else if (e.Key.Equals("ArrowDown"))
            {curIndex++;
                // Example: four matches with curIndex 3; ArrowDown gives 4, which wraps to 0. With
                // an empty fltrSource the second check leaves curIndex at -1, so nothing is
                // selected.
                if (fltrSource.Count <= curIndex) { curIndex = 0; }
                if (curIndex >= fltrSource.Count) { curIndex = fltrSource.Count - 1; }
                if (!Multiselection && curIndex > -1 && fltrSource.Count > 0 && fltrSource.Count > curIndex) {SetSelection(true, fltrSource[curIndex]);}
                StateHasChanged();
            }
           else if (e.Code.Equals("Escape"))
           {
                this.js.InvokeVoidAsync("openCombo", Name); 
                this.js.InvokeVoidAsync("setFocus",Name);
            }
           else if (e.Key.Equals("Enter") || e.Code.Equals("Enter"))
           {
                // Clears the filter and calls openCombo, then moves focus along FormControls.
                // Unlike onKeyDownCmb, an index outside the list leaves focus where it is rather
                // than wrapping.
                filter = "";
                this.js.InvokeVoidAsync("openCombo", Name);
                if (FormControls != null && FormControls.Count > 0)
                {
                    int curindex = FormControls.IndexOf(Name) +( !e.ShiftKey ? 1 : -1);
                    if (FormControls.Count > curindex && curindex >=0) {Focus(FormControls[curindex], !e.ShiftKey); }
                }
            }
        }
        /// <summary>
        /// Builds a text form of the selection: Value's text in single mode, or Values joined by
        /// commas in multiselection mode (for example [3, 7] gives "3,7"). A lone "0" counts as
        /// empty, so a numeric zero is not a valid choice. The method sets or clears ErrorMessage
        /// and returns true when there is no error.
        /// </summary>
        public bool CheckValidation()
        {
            string chkValue = Value.toString();
            if (Multiselection) { chkValue = string.Join<TValue>(',', Values.ToArray()).TrimEnd(new char[] { ',', ' ' }); }
            if (chkValue.Trim() == "0") { chkValue = ""; }
            if (Required && AllExtension.isEmpty(chkValue)) { ErrorMessage = $"{localizer["{0} is required!", Caption]}"; }
            else { ErrorMessage = string.Empty; }
            return AllExtension.isEmpty(ErrorMessage);
        }
        /// <summary>
        /// async void because it is attached as a blur handler. It asks the browser for the id of
        /// the newly focused element and keeps the panel open when that id is empty, belongs to the
        /// list (opt_ checkboxes, select-all, inverse), contains this control's Name, or is
        /// offcanvasExample or starts with SwfModel. Any other target closes the panel.
        /// </summary>
        private  async void onListLeave( System.EventArgs  args)
        {
           string activeElementevent = await this.js.InvokeAsync<string>("getActiveElement");
            if (AllExtension.isEmpty(activeElementevent) || activeElementevent.StartsWith("opt_") ||
                activeElementevent.StartsWith("chkSelectAllCmbItem") || activeElementevent.StartsWith("btnInverse")
                || AllExtension.equals(activeElementevent,"offcanvasExample") || activeElementevent.contains(Name, ',')
                || activeElementevent.StartsWith("SwfModel")) { return; }
            await this.js.InvokeVoidAsync("closeCombo", Name);
        }
        /// <summary>
        /// Same test as CheckValidation, but it only sets the "required" message and never clears
        /// it. It is called from PageStatusChange on save.
        /// </summary>
        internal void onLeave( System.EventArgs  args)
        {
           string chkValue = Value.toString();
           if (Multiselection) {
                chkValue = string.Join<TValue >(',', Values.ToArray()).TrimEnd(new char[] { ',', ' ' });}
            if (chkValue.Trim() == "0") { chkValue = "";}
            if (Required && AllExtension.isEmpty(chkValue)) {ErrorMessage = $"{localizer["{0} is required!", Caption]}";}
        }
    }
}
