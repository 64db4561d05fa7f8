/*
 * Renders a captioned single-line input, or a textarea when Rows is above 1, and keeps its string
 * Value in step with the property of the cascaded EditContext model that Field names. On the first
 * render it reads that property's DataAnnotations to fill Caption, Required and MaxLength, loads
 * the model value into the backing field, and registers with Paging so page Save and Cancel events
 * drive the required message. Typed text reaches Value only on the change event, and the Value
 * setter writes the model and raises ValueChanged and TextChanged. A non-empty ErrorMessage, set
 * by OnLeave or CheckValidation, adds a message row under the field.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using peldeTec.Resources;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace peldeTec.Controls
{
    public partial class ValbemexText : ValbemexBase, iValbemexControl
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:max-content");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-group mb-1");
            // Caption must not be null, since its Length is read directly. Without a caption an
            // empty div still takes the first style slot and the _label capture.
            if (Caption.Length > 0)
            {
                builder.OpenElement(4, "label");
                builder.AddAttribute(5, "class", "input-group-text valbemex-lable");
                builder.AddAttribute(6, "for", Name);
                builder.AddAttribute(7, "style", _Style[0]);
                builder.AddElementReferenceCapture(8, reference => _label = reference);
                builder.AddContent(9, Caption);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "style", _Style[0]);
                builder.AddElementReferenceCapture(12, reference => _label = reference);
                builder.CloseElement();
            }

            // Rows of 0 or 1 give the single-line input; e.g. Rows 3 gives a three-row textarea.
            if (Rows > 1)
            {
                builder.OpenElement(13, "textarea");
                builder.AddAttribute(14, "id", Name);
                builder.AddAttribute(15, "style", _Style[1]);
                builder.AddAttribute(16, "rows", Rows);
                builder.AddAttribute(17, "cols", Cols);
                builder.AddAttribute(18, "class", "form-control valbemex-control " + CssClass);
                builder.AddAttribute(19, "disabled", Disabled);
                builder.AddAttribute(20, "placeholder", PlaceHolder);
                // A MaxLength below 1 is replaced by 999; e.g. 0 gives 999, 40 gives 40.
                builder.AddAttribute(21, "maxlength", MaxLength < 1 ? 999 : MaxLength);
                builder.AddAttribute(22, "tabindex", TabIndex);
                builder.AddAttribute(23, "value", Value);
                // Inline browser script that selects the whole text when the textarea gains focus;
                // the single-line input has no such handler.
                builder.AddAttribute(24, "onfocus", "this.select()");
                builder.AddAttribute(25, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnLeave));
                builder.AddAttribute(26, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
                builder.AddAttribute(27, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
                // Keydown in the textarea goes to the empty OnTAKeyDown, not to onKeyDown.
                builder.AddAttribute(28, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnTAKeyDown));
                builder.AddElementReferenceCapture(29, reference => _iControl = reference);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(30, "input");
                builder.AddAttribute(31, "id", Name);
                // A required, enabled input gets a lightsalmon border; the textarea branch does
                // not add it.
                builder.AddAttribute(32, "style", _Style[1] + ";" + (Required && !Disabled ? "border-color:lightsalmon;" : ""));
                builder.AddAttribute(33, "type", Type.ToString());
                // An error message adds border-danger here; this branch does not append CssClass,
                // unlike the textarea.
                builder.AddAttribute(34, "class", "form-control valbemex-control " + (AllExtension.isEmpty(ErrorMessage) ? "" : " border-danger"));
                builder.AddAttribute(35, "disabled", Disabled);
                builder.AddAttribute(36, "placeholder", PlaceHolder);
                builder.AddAttribute(37, "autocomplete", "off");
                builder.AddAttribute(38, "maxlength", MaxLength < 1 ? 999 : MaxLength);
                builder.AddAttribute(39, "tabindex", TabIndex);
                builder.AddAttribute(40, "value", Value);
                builder.AddAttribute(41, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnLeave));
                builder.AddAttribute(42, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
                // Value is rendered one way; OnChange copies the committed text back, so Value
                // changes on the change event, not on each keystroke.
                builder.AddAttribute(43, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
                builder.AddAttribute(44, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
                builder.AddElementReferenceCapture(45, reference => _iControl = reference);
                builder.CloseElement();
            }
            builder.CloseElement();

            if (!AllExtension.isEmpty(ErrorMessage))
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "row align-content-md-start");
                builder.OpenElement(48, "small");
                builder.AddAttribute(49, "class", "text-danger");
                builder.AddContent(50, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        #region External Variables
        /// <summary>
        /// Supplies the model that Field binds to; every read of _model is guarded by a Field check
        /// first, so an unbound control never touches it.
        /// </summary>
        [CascadingParameter] private EditContext EditContext { get; set; }

        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<string> TextChanged { get; set; }

        [Parameter]
        public EventCallback<ChangeEventArgs> OnInputChanged { get; set; }

        /// <summary>
        /// Set by the parent or, on first render, by a MaxLengthAttribute on the bound property;
        /// values below 1 render as 999.
        /// </summary>
        [Parameter]
        public int MaxLength { get; set; }

        [Parameter]
        public int Rows { get; set; }

        /// <summary>
        /// Used only as the textarea's cols attribute.
        /// </summary>
        [Parameter]
        public int Cols { get; set; }

        private object _model => EditContext.Model;
        #endregion
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }
       
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // This runs after every render, not just the first, so a Value emptied later gets
            // DefaultValue back. Setting Value also writes to the model, so a bound control waits
            // until the model's value is loaded below.
            if (AllExtension.isEmpty(Value) && !AllExtension.isEmpty(DefaultValue) && !(firstRender && Field.Length > 0 && _model != null))
            {
                // Example: a bound property holding "" and DefaultValue "A": the first pass skips
                // this, the loaded "" triggers StateHasChanged, and the next pass sets Value to
                // "A", which also writes "A" into the model.
                Value = AllExtension.toString(DefaultValue);
            }

            if (firstRender)
            {
                if (Field.Length > 0 && _model != null)
                {
                    // A bound control without a Name takes one from Field, e.g. Field "Code" gives
                    // "txt_Code"; the id and the Paging key use it, and the re-render below shows
                    // it.
                    if (AllExtension.isEmpty(Name))
                    {
                        Name = "txt_" + Field;
                    }
                    // Field must name a public property of the model; GetProperty returns null
                    // otherwise.
                    var prop = _model.GetType().GetProperty(Field);
                    var attrs = prop.GetCustomAttributes(true);
                    // Attributes are matched by exact type, so subclasses of Display, Required or
                    // MaxLength are not picked up.
                    foreach (var attr in attrs)
                    {
                        // label의 표시명을 결정
                        if (attr.GetType().Equals(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute)) && AllExtension.isEmpty(Caption))
                        {
                            // Display.Name serves as the resource key; a Caption already given
                            // wins over it.
                            var display = (DisplayAttribute)attr;
                            Caption = localizer[display.Name];
                        }
                        else if (attr.GetType().Equals(typeof(System.ComponentModel.DataAnnotations.RequiredAttribute)))
                        {
                            var required = (RequiredAttribute)attr;
                            // A plain [Required] has AllowEmptyStrings false, so the control
                            // becomes required; AllowEmptyStrings = true leaves it optional.
                            Required = !required.AllowEmptyStrings;
                        }
                        else if (attr.GetType().Equals(typeof(System.ComponentModel.DataAnnotations.MaxLengthAttribute)))
                        {
                            MaxLength = ((MaxLengthAttribute)attr).Length;
                        }
                    }
                    // Assigns the backing field, not Value, so loading neither writes back to the
                    // model nor raises ValueChanged or TextChanged.
                    _value = AllExtension.toString(prop.GetValue(_model));

                    // Re-renders so the caption, required border, maxlength and loaded value
                    // appear without waiting for another render.
                    StateHasChanged();
                }
                // Registration is keyed by Name, so it runs after the derived Name is set, and a
                // Name already present is neither added nor subscribed again.
                if (Paging != null && !Paging.FormControlsObjs.ContainsKey(Name))
                {
                    Paging.FormControlsObjs.Add(Name, this);
                    Paging.PageStatusChanged -= new System.EventHandler(this.PageStatusChange); // 이미 등록된 이벤트면 제거
                    Paging.PageStatusChanged += new System.EventHandler(this.PageStatusChange); // Paging Page에서 조회/저장, 취소 시 반응
                }
            }
             return base.OnAfterRenderAsync(firstRender);
        }

        private string _value = "";
        [Parameter]
        public string Value
        {
            get { return _value; }
            set
            {
                // Re-setting an equal string neither rewrites the model nor re-raises the
                // callbacks; null and "" count as different.
                if (EqualityComparer<string>.Default.Equals(value, _value))
                {
                    return;
                }
                _value = value;

                // Only a string is stored, so the bound property must accept a string.
                if (Field.Length > 0 && _model != null)
                {
                    //서브클래새 구현부Property를 모델에 연결
                    var prop = _model.GetType().GetProperty(Field);
                    prop.SetValue(_model, _value);
                }

                // Both callbacks get the same value and are started without being awaited.
                ValueChanged.InvokeAsync(value);
                TextChanged.InvokeAsync(value);
            }
        }

        /// <summary>
        /// This flags an empty value when Required is set. It returns false when it sets the
        /// message in ErrorMessage.
        /// </summary>
        public bool CheckValidation()
        {
            if (Required && AllExtension.isEmpty(_value))
            {
                // Caption fills {0}, so a control captioned "Code" gets that name inside the
                // localized message.
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }
            else
            {
                // Clears any earlier message, including one set by OnLeave, so a filled control
                // shows no error after validation.
                ErrorMessage = String.Empty;
            }
            return AllExtension.isEmpty(ErrorMessage);
        }

        private void PageStatusChange(Object obj, EventArgs args)
        {
            // Re-renders before looking at the sender, so any sender refreshes the control.
            StateHasChanged();

            DGPaging paging = obj as DGPaging;
            if (paging == null)
            {
                return;
            }
                    
            // A Save not directly after a Delete runs the same required check as leaving the
            // field.
            if (paging.PageLastStatus != AEDVStatus.Delete && paging.PageStatus == AEDVStatus.Save)
            {
                OnLeave(args);
            }
            else if ( paging.PageStatus == AEDVStatus.Cancel)
            {
                // Cancel drops the message so a discarded edit leaves no error shown.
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
           // Committing the text runs the model write and callbacks and drops any shown error,
           // even when the new text is empty; OnLeave or CheckValidation set it again.
           Value = AllExtension.toString(args.Value);
            if ( !AllExtension.isEmpty(ErrorMessage))
            {
                ErrorMessage = "";
            }
         }
        internal void OnLeave(EventArgs args)
        {
            // Only sets the message; clearing is left to OnChange, CheckValidation and Cancel.
            if (Required && AllExtension.isEmpty(Value))
            {
                ErrorMessage = $"{localizer["{0} is required!", Caption]}";
            }
         }

        /// <summary>
        /// Has no body, so textarea keys are received and ignored.
        /// </summary>
        internal void OnTAKeyDown(KeyboardEventArgs e)
        {
        }
        #endregion EventHangler

        [Inject] IStringLocalizer<Resource> localizer { get; set; }
        /// <summary>
        /// Names the model property to bind; the empty default leaves the control unbound and skips
        /// all model reads and writes.
        /// </summary>
        [Parameter]
        public string Field { get; set; } = string.Empty;
    }
}
