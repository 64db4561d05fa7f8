/*
 * Renders a select and a text input side by side in one input group, each with its own value:
 * CmbValue for the select and Value for the text. Options come from DataSource, either the items
 * themselves or, when FieldValue is set, values and texts read through a PropertyInfo cache built
 * from the first item's type after rendering. Choosing an option sets CmbValue through a binder,
 * which raises CmbValueChanged and CmbItemChanged with the matching item; committed text sets
 * Value, which raises ValueChanged and TextChanged. The control registers with Paging under both
 * element ids, and required checks, error display and page Save and Cancel handling all test the
 * text Value.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using peldeTec.Resources;
using System.Reflection;


namespace peldeTec.Controls
{
    public partial class ValbemexTextLbl : ValbemexBase, iValbemexControl
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:max-content");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-group mb-1");

            builder.OpenElement(4, "select");
            builder.AddAttribute(5, "id", "cmb" + Name);
            // A required, enabled control gives the select the lightsalmon border as well as the
            // input.
            builder.AddAttribute(6, "style", _Style[0] + ";" + (Required && !Disabled ? "border-color:lightsalmon;" : ""));
            // Unlike the input, the select also carries CssClass.
            builder.AddAttribute(7, "class", "form-control form-select input-group-text valbemex-lable " + CssClass + " " + (AllExtension.isEmpty(ErrorMessage) ? "" : "border-danger"));
            builder.AddAttribute(8, "disabled", Disabled);
            builder.AddAttribute(9, "placeholder", PlaceHolder);
            builder.AddAttribute(10, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, onCmbLeave));
            builder.AddAttribute(11, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            // Binds the select both ways: CmbValue renders as a string, the onchange binder
            // assigns the browser's string back, and SetUpdatesAttributeName tells the renderer
            // that onchange updates value so its diff stays in step with the DOM. After a user
            // pick CmbValue holds a string; e.g. a parent value of 5 becomes "5", and since 5 and
            // "5" differ, the change callbacks run.
            builder.AddAttribute(12, "value", BindConverter.FormatValue(AllExtension.toString(CmbValue)));
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder<string>(this, selected => CmbValue = selected, AllExtension.toString(CmbValue)));
            builder.SetUpdatesAttributeName("value");
            if (DataSource != null)
            {
                // With no FieldValue each item's own string form is both the option's value and
                // its text.
                if (AllExtension.isEmpty(FieldValue))
                {
                    foreach (var item in DataSource)
                    {
                        builder.OpenElement(14, "option");
                        builder.AddAttribute(15, "value", item);
                        builder.AddContent(16, item);
                        builder.CloseElement();
                    }
                }
                else if (aPropInfo.ContainsKey(FieldValue))
                {
                    foreach (var item in DataSource)
                    {
                        // Every item must have the first item's type, because the cached
                        // PropertyInfo objects come from it; FieldText, when set, must also name
                        // one of its properties.
                        string itemValue = AllExtension.toString(aPropInfo[FieldValue].GetValue(item));
                        // Without FieldText the value is also the option's text.
                        string itemText = AllExtension.isEmpty(FieldText) ? itemValue : AllExtension.toString(aPropInfo[FieldText].GetValue(item));
                        builder.OpenElement(17, "option");
                        builder.AddAttribute(18, "value", itemValue);
                        builder.AddContent(19, itemText);
                        builder.CloseElement();
                    }
                }
            }
            builder.CloseElement();

            builder.OpenElement(21, "input");
            builder.AddAttribute(22, "id", Name);
            builder.AddAttribute(23, "style", _Style[1] + ";" + (Required && !Disabled ? "border-color:lightsalmon;" : ""));
            builder.AddAttribute(24, "type", Type.ToString());
            builder.AddAttribute(25, "class", "form-control valbemex-control " + (AllExtension.isEmpty(ErrorMessage) ? "" : " border-danger"));
            builder.AddAttribute(26, "disabled", Disabled);
            builder.AddAttribute(27, "placeholder", PlaceHolder);
            builder.AddAttribute(28, "autocomplete", "off");
            // MaxLength is decimal here, so the fallback is 999m; below 1, e.g. 0 or 0.5, gives
            // 999, while 20 gives 20.
            builder.AddAttribute(29, "maxlength", MaxLength < 1 ? 999m : MaxLength);
            builder.AddAttribute(30, "tabindex", TabIndex);
            builder.AddAttribute(31, "value", Value);
            builder.AddAttribute(32, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, onLeave));
            builder.AddAttribute(33, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
            builder.AddAttribute(34, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            builder.AddAttribute(35, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            builder.AddElementReferenceCapture(36, reference => _iControl = reference);
            builder.CloseElement();
            builder.CloseElement();

            if (!AllExtension.isEmpty(ErrorMessage))
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "row align-content-md-start");
                builder.OpenElement(39, "small");
                builder.AddAttribute(40, "class", "text-danger");
                builder.AddContent(41, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
   
        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<string> TextChanged { get; set; }

        [Parameter]
        public EventCallback<ChangeEventArgs> OnInputChanged { get; set; }

        /// <summary>
        /// Set only by the parent; this control reads no model attributes.
        /// </summary>
        [Parameter]
        public decimal MaxLength { get; set; }
        #region CMBOBOX
        // CMBOBOX인 경우 키 등 
        [Parameter]
        public EventCallback<object> CmbValueChanged { get; set; }

        [Parameter]
        public EventCallback<object> CmbItemChanged { get; set; }

        /// <summary>
        /// Item list for the select; null renders no options, and the PropertyInfo cache is built
        /// from its first item.
        /// </summary>
        [Parameter]
        public List<Object> DataSource { get; set; }
        /// <summary>
        /// Item property used as each option's value and for matching CmbValue back to an item;
        /// empty makes the items themselves the values.
        /// </summary>
        [Parameter]
        public string FieldValue { get; set; } = "";

        /// <summary>
        /// Item property shown as option text; empty shows the value instead.
        /// </summary>
        [Parameter]
        public string FieldText { get; set; } = "";
        /// <summary>
        /// Property name to PropertyInfo, filled once from the first item's type; while empty, no
        /// FieldValue options render and no item is matched.
        /// </summary>
        Dictionary<string, PropertyInfo> aPropInfo = new Dictionary<string, PropertyInfo>();


        #endregion

        /// <summary>
        /// Starts null, so the first non-null CmbValue raises the callbacks.
        /// </summary>
        private object _cmbvalue;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // With no model to load from, DefaultValue applies on any pass where Value is empty,
            // and raises ValueChanged like any other set.
            if (AllExtension.isEmpty(Value) && !AllExtension.isEmpty(DefaultValue))
            {
                Value = AllExtension.toString(DefaultValue);
            }

            // Until the property cache is filled, a DataSource that arrives later fills it.
            if (firstRender || (aPropInfo.Count < 1 && !AllExtension.isEmpty(FieldValue)))
            {

                // Checks only Name, then adds both "cmb" + Name and Name, the select's and the
                // input's ids; a later pass finds Name present and skips this.
                if (Paging != null && !Paging.FormControlsObjs.ContainsKey(Name))
                {
                    Paging.FormControlsObjs.Add("cmb" + Name, this);
                    Paging.FormControlsObjs.Add(Name, this);
                    Paging.PageStatusChanged -= new System.EventHandler(this.PageStatusChange); // 이미 등록된 이벤트면 제거
                    Paging.PageStatusChanged += new System.EventHandler(this.PageStatusChange); // Paging Page에서 조회/저장, 취소 시 반응
                }
                // Only the first item's type is read; a null or empty DataSource leaves the cache
                // empty, so a later pass can try again when FieldValue is set.
                var firstItem = DataSource?.FirstOrDefault();
                if (firstItem != null)
                {
                    foreach(PropertyInfo p in firstItem.GetType().GetProperties())
                    {
                        aPropInfo.Add(p.Name, p);
                    }
                    // Re-renders so options that depend on the cache appear.
                    StateHasChanged();
                }
            }
            return base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Unlike ValbemexText, this Value is not written to any model.
        /// </summary>
        private string _value = "";
        [Parameter]
        public string Value
        {
            get { return _value; }
            set
            {
                // Re-setting an equal string raises nothing; null and "" differ.
                if (EqualityComparer<string>.Default.Equals(value, _value))
                {
                    return;
                }
                _value = value;

                // Both callbacks get the same value and are started without being awaited.
                ValueChanged.InvokeAsync(value);
                TextChanged.InvokeAsync(value);
            }
        }
        [Parameter]
        public object CmbValue
        {
            get { return _cmbvalue; }
            set
            {
                // An unchanged value returns here, null included. Example: null to "A" fires; "A" to
                // "A" returns here.
                if (Equals(_cmbvalue, value))
                {
                    return;
                }
                // Stored before the callbacks, so handlers reading CmbValue see the new value.
                _cmbvalue = value;

                CmbValueChanged.InvokeAsync(value);

                // Without FieldValue, the selected value itself is passed. With FieldValue, items
                // are matched by string form, since the browser returns strings. The result is the
                // first match, or null if none; before the items are known no item is raised.
                if (AllExtension.isEmpty(FieldValue))
                {
                    CmbItemChanged.InvokeAsync(_cmbvalue);

                }
                else if (DataSource != null && aPropInfo.ContainsKey(FieldValue))
                {
                    var val = DataSource.Where(m => AllExtension.toString(aPropInfo[this.FieldValue].GetValue(m)) == AllExtension.toString(_cmbvalue)).FirstOrDefault();
                    CmbItemChanged.InvokeAsync(val);
                }
                // A new selection clears a shown required message, though that message concerns
                // the text Value; onLeave, onCmbLeave or CheckValidation set it again while Value
                // stays empty.
                if (Required && !AllExtension.isEmpty(ErrorMessage))
                {
                    ErrorMessage = "";
                }
            }
        }
        /// <summary>
        /// Like ValbemexText, this checks the text Value, not CmbValue, and returns false when it
        /// sets the required message.
        /// </summary>
        public bool CheckValidation()
        {
            if (Required && AllExtension.isEmpty(_value))
            {
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }
            else
            {
                // Clears any earlier message, including one set on blur.
                ErrorMessage = String.Empty;
            }
            return AllExtension.isEmpty(ErrorMessage);
        }

        private void PageStatusChange(Object obj, EventArgs args)
        {
            // Re-renders for any sender before the DGPaging check.
            StateHasChanged();

            DGPaging paging = obj as DGPaging;
            if (paging == null)
            {
                return;
            }

            // As in ValbemexText, a Save not directly after a Delete runs the blur check on the
            // text Value, and Cancel clears the message.
            if (paging.PageLastStatus != AEDVStatus.Delete && paging.PageStatus == AEDVStatus.Save)
            {
                onLeave(args);
            }
            else if (paging.PageStatus == AEDVStatus.Cancel)
            {
                ErrorMessage = "";
            }   
        }

        #region Event Handler
        private void OnInput(ChangeEventArgs args)
        {
            OnInputChanged.InvokeAsync(args); // 상위 entry 등에서 캡쳐할 필요가 있는 경우에 Event 발행
        }

        private void OnChange(ChangeEventArgs args)
        {
            // Committing the text raises the value callbacks and drops any shown error, even when
            // the new text is empty.
            Value = AllExtension.toString(args.Value);
            if ( !AllExtension.isEmpty(ErrorMessage))
            {
                ErrorMessage = "";
            }
        }
        internal void onLeave(EventArgs args)
        {
            // Only sets the message; clearing is left to OnChange, CmbValue changes,
            // CheckValidation and Cancel.
            if (Required && AllExtension.isEmpty(Value))
            {
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }
        }

        internal void onCmbLeave(EventArgs args)
        {

            // Leaving the select tests the text Value, not CmbValue, so picking an option alone
            // does not satisfy Required.
            if (Required && AllExtension.isEmpty(Value))
            {
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }

        }
        #endregion EventHangler

        [Inject] IStringLocalizer<Resource> localizer { get; set; }       
    }
}
