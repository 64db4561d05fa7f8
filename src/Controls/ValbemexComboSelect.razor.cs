/*
 * Renders a captioned multi-row select whose options come from DataSource, either the items
 * themselves or their FieldValue and FieldText properties read by reflection, with items whose
 * IS_ACTIVE is false disabled. Value is bound to the select through Blazor's binder; each new
 * value raises ValueChanged, then ItemChanged with the matching DataSource item, and clears a
 * shown error on Required controls. The required check runs on blur, through CheckValidation and
 * on paging Save events, and a paging Cancel clears it. Initialization registers the control with
 * Paging and sets Type to search.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using peldeTec.Resources;

namespace peldeTec.Controls
{
    public class ValbemexComboSelect<TValue, TItem> : ValbemexBase, iValbemexControl
    {
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private IJSRuntime js { get; set; }

        /// <summary>
        /// Items listed as options; when null, the select is drawn with no options.
        /// </summary>
        [Parameter]
        public List<TItem> DataSource { get; set; }

        /// <summary>
        /// Names of TItem properties giving each option's value and text; an empty FieldValue makes
        /// each item its own value and text.
        /// </summary>
        [Parameter]
        public string FieldValue { get; set; } = "";

        [Parameter]
        public string FieldText { get; set; } = "";

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "mb-1");
            if (Caption.Length > 0)
            {
                __builder.OpenElement(2, "label");
                __builder.AddAttribute(3, "for", Name);
                __builder.AddAttribute(4, "style", _Style[0] + ";text-align:center;");
                __builder.AddElementReferenceCapture(5, new Action<Microsoft.AspNetCore.Components.ElementReference>(__value => _label = __value));
                __builder.AddContent(6, Caption);
                __builder.CloseElement();
            }
            __builder.OpenElement(7, "select");
            __builder.AddAttribute(8, "id", Name);
            // multiple together with size 10 draws a list box ten rows high.
            __builder.AddAttribute(9, "multiple");
            __builder.AddAttribute(10, "style", _Style[1] + ";" + (((Required && !Disabled)) ? "border-color:lightsalmon;" : ""));
            __builder.AddAttribute(11, "type", Type.ToString());
            __builder.AddAttribute(12, "size", "10");
            __builder.AddAttribute(13, "class", "form-control form-select valbemex-control " + CssClass + " " + (AllExtension.isEmpty(ErrorMessage) ? "" : "border-danger"));
            __builder.AddAttribute(14, "disabled", Disabled);
            __builder.AddAttribute(15, "placeholder", PlaceHolder);
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(16, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, onLeave));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(17, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, onKeyDown));
            // Value is formatted for the value attribute, and the binder parses the change event
            // back into TValue and assigns it through the Value setter.
            __builder.AddAttribute(18, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue<TValue>(Value, null));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(19, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<TValue>(this, __value => Value = __value, Value, null));
            // Tells the renderer that the onchange binder updates the value attribute, so the
            // browser-side value is treated as current when diffing.
            __builder.SetUpdatesAttributeName("value");
            __builder.AddElementReferenceCapture(20, new Action<Microsoft.AspNetCore.Components.ElementReference>(__value => _iControl = __value));
            if (DataSource != null)
            {
                if (AllExtension.isEmpty(FieldValue))
                {
                    foreach (var item in DataSource)
                    {
                        __builder.OpenElement(21, "option");
                        __builder.AddAttribute(22, "value", item);
                        __builder.AddContent(23, item);
                        __builder.CloseElement();
                    }
                }
                else
                {
                    // Property lookups are done once per render, not per item.
                    var valueProp = typeof(TItem).GetProperty(FieldValue);
                    var textProp = typeof(TItem).GetProperty(FieldText);

                    foreach (var item in DataSource)
                    {
                        string itemValue = AllExtension.toString(valueProp.GetValue(item));
                        string itemDesc = AllExtension.toString(textProp.GetValue(item));

                        // Items are active unless TItem has an IS_ACTIVE property that converts to
                        // false; inactive items stay listed with the disabled attribute, so they
                        // can be seen but not chosen.
                        bool isActive = typeof(TItem).GetProperty("IS_ACTIVE") != null ? AllExtension.toBoolean(typeof(TItem).GetProperty("IS_ACTIVE").GetValue(item)) : true;

                        if (!isActive)
                        {
                            __builder.OpenElement(24, "option");
                            __builder.AddAttribute(25, "value", itemValue);
                            __builder.AddAttribute(26, "disabled");
                            __builder.AddContent(27, itemDesc);
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.OpenElement(28, "option");
                            __builder.AddAttribute(29, "value", itemValue);
                            __builder.AddContent(30, itemDesc);
                            __builder.CloseElement();
                        }
                    }
                }
            }
            __builder.CloseElement();
            if (!AllExtension.isEmpty(ErrorMessage))
            {
                __builder.OpenElement(31, "div");
                __builder.AddAttribute(32, "class", "row p-2");
                __builder.OpenElement(33, "small");
                __builder.AddAttribute(34, "class", "text-danger align-content-md-center");
                __builder.AddContent(35, ErrorMessage);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        [Parameter]
        public EventCallback<TValue> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<object> ItemChanged { get; set; }


        private TValue _value;

        [Parameter]
        public TValue Value
        {
            get
            {
                return _value;
            }
            set
            {
                // An unchanged value, null included, raises no callbacks.
                if (EqualityComparer<TValue>.Default.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                // ValueChanged fires first, then ItemChanged; neither task is awaited.
                ValueChanged.InvokeAsync(value);

                if (AllExtension.isEmpty(FieldValue))
                {
                    // Without FieldValue the value itself is reported as the item.
                    ItemChanged.InvokeAsync(_value);
                }
                else
                {
                    // The item is the first in DataSource whose FieldValue property, as a string,
                    // equals the new value as a string; with FieldValue "Code" and Value "B" it is
                    // the item whose Code is "B", or default when none matches.
                    var item = DataSource.Where(m => AllExtension.toString(typeof(TItem).GetProperty(FieldValue).GetValue(m)) == AllExtension.toString(_value)).FirstOrDefault();
                    ItemChanged.InvokeAsync(item);
                }

                // A new value clears a shown error only on Required controls.
                if (Required && !AllExtension.isEmpty(ErrorMessage))
                {
                    ErrorMessage = "";
                }
            }
        }

        /// <summary>
        /// Sets the message when the value is empty and Required is set, and then returns false.
        /// </summary>
        public bool CheckValidation()
        {
            // A filled value clears an earlier message, and the result is true only when
            // ErrorMessage is empty afterwards.
            if (Required && AllExtension.isEmpty(_value))
            {
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }
            else
            {
                ErrorMessage = string.Empty;
            }

            return AllExtension.isEmpty(ErrorMessage);
        }

        protected override Task OnInitializedAsync()
        {
            // Registration happens during initialization here, keyed by Name and once per Name;
            // the removal before adding keeps the handler from being attached twice for this
            // instance.
            if (Paging != null)
            {
                if (!Paging.FormControlsObjs.ContainsKey(Name))
                {
                    Paging.FormControlsObjs.Add(Name, this);
                    Paging.PageStatusChanged -= PageStatusChange;
                    Paging.PageStatusChanged += PageStatusChange;
                }
            }
            // Set on every initialization; BuildRenderTree writes it as the select's type
            // attribute.
            Type = inputType.search;

            return base.OnInitializedAsync();
        }

        private void PageStatusChange(object obj, EventArgs args)
        {
            // Same handling as the list control: a Save not following a Delete runs onLeave, and a
            // Cancel clears the message.
            if (!(obj is DGPaging DG)) return;

            if (DG.PageLastStatus != AEDVStatus.Delete && DG.PageStatus == AEDVStatus.Save)
                onLeave(args);
            else if (DG.PageStatus == AEDVStatus.Cancel)
                ErrorMessage = "";
        }

        public void onChange(EventArgs args)
        {
        }

        public void onLeave(EventArgs args)
        {
            // The required check runs only when DataSource has items; with none, or when not
            // Required, the current message is kept.
            if (Required && DataSource != null && (DataSource.Count > 0))
            {
                if (AllExtension.isEmpty(Value))
                {
                    ErrorMessage = $"{localizer["{0} is required!", Caption]}";
                }
                else
                {
                    ErrorMessage = "";
                }
            }
        }
    }
}
