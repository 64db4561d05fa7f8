/*
 * Renders a captioned numeric input for a Value of type TValue and keeps two views of it.
 * bindValue is the text in the box: it is formatted with Format while the input has type text, and
 * it loses its commas while focus switches the input to type number for editing. The change and
 * blur handlers parse that text back as the underlying numeric type, and each real change of Value
 * raises ValueChanged and ItemChanged and reformats the text. The control registers itself by Name
 * with Paging when one is given, and CheckValidation sets the localized required message that is
 * shown under the input.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using peldeTec.Resources;

namespace peldeTec.Controls;

/// <summary>
/// Decimal, int, short and byte, and their nullable forms, are parsed as numbers. Any other TValue
/// receives the raw text through a cast, and when that cast fails the exception ends in the
/// handlers' catch blocks.
/// </summary>
public class SwfNum<TValue> : ValbemexBase, iValbemexControl
{
    /// <summary>
    /// Backing store for Value; the setter compares against it, so an equal assignment neither
    /// reformats the text nor raises callbacks.
    /// </summary>
    private TValue _value;
    // A nullable number type is parsed as the type it wraps.
    private static readonly string _typeName = (Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue)).Name;
    /// <summary>
    /// onKeyUp sets this only while the box is in number mode, and blur clears it. OnChange uses
    /// the event's text only when it is true; otherwise it re-parses the stored value.
    /// </summary>
    private bool lChange = false;
    /// <summary>
    /// Input type attribute. It is text while the formatted value is displayed and number while the
    /// box is focused for editing.
    /// </summary>
    private string bindType { get; set; } = "text";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", "width:max-content");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "input-group mb-1");
        // Only a non-empty caption gets the clickable label that raises OnLableClicked. Without a
        // caption a bare span is still rendered, captured as _label and given _Style[0].
        if (Caption.Length > 0)
        {
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "input-group-text swf-lable");
            __builder.AddAttribute(6, "style", _Style[0]);
            __builder.AddAttribute<MouseEventArgs>(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onLblClick));
            __builder.AddElementReferenceCapture(8, delegate (ElementReference __value)
            {
                _label = __value;
            });
            __builder.AddContent(9, Caption);
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "input-group");
            __builder.AddAttribute(12, "style", _Style[0]);
            __builder.AddElementReferenceCapture(13, delegate (ElementReference __value)
            {
                _label = __value;
            });
            __builder.AddContent(14, Caption);
            __builder.CloseElement();
        }
        __builder.OpenElement(15, "input");
        __builder.AddAttribute(16, "id", Name);
        // The right alignment comes after _Style[1], so it overrides any text-align set there.
        // Enabled required fields also get a salmon border.
        __builder.AddAttribute(17, "style", _Style[1] + (";text-align:right;" + (Required && !Disabled ? "border-color:lightsalmon;" : "")));
        __builder.AddAttribute(18, "class", "form-control swf-control " + (AllExtension.isEmpty(ErrorMessage) ? "" : "border-danger"));
        __builder.AddAttribute(19, "type", bindType);
        __builder.AddAttribute(20, "autocomplete", "off");
        __builder.AddAttribute(21, "disabled", Disabled);
        __builder.AddAttribute(22, "placeholder", PlaceHolder);
        __builder.AddAttribute(23, "min", MinValue);
        __builder.AddAttribute(24, "max", MaxValue);
        __builder.AddAttribute(25, "maxlength", MaxLength);
        __builder.AddAttribute(26, "tabindex", TabIndex);
        __builder.AddAttribute(27, "onfocus", new Action(OnFocus));
        __builder.AddAttribute(28, "onblur", new Action(OnLeave));
        // The box always shows bindValue, never Value directly, so the handlers control whether it
        // holds formatted or plain text.
        __builder.AddAttribute(29, "value", bindValue);
        __builder.AddAttribute<ChangeEventArgs>(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        __builder.AddAttribute<ChangeEventArgs>(31, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        __builder.AddAttribute<KeyboardEventArgs>(32, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyUp));
        __builder.AddAttribute<KeyboardEventArgs>(33, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
        __builder.AddElementReferenceCapture(34, delegate (ElementReference __value)
        {
            _iControl = __value;
        });
        __builder.CloseElement();
        __builder.CloseElement();
        if (!AllExtension.isEmpty(ErrorMessage))
        {
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "row align-content-md-start");
            __builder.OpenElement(37, "small");
            __builder.AddAttribute(38, "class", "text-danger");
            __builder.AddContent(39, ErrorMessage);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(40, "\r\n\r\n");
        // Hides the browser spin buttons that a number input would otherwise show while it is
        // being edited.
        __builder.AddMarkupContent(41, "<style>\r\n    /* Chrome, Safari, Edge, Opera */\r\n    input::-webkit-outer-spin-button,\r\n    input::-webkit-inner-spin-button {\r\n        -webkit-appearance: none;\r\n        margin: 0;\r\n    }\r\n\r\n    /* Firefox */\r\n    input[type=number] {\r\n        -moz-appearance: textfield;\r\n    }\r\n</style>");
    }

    [Parameter]
    public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter]
    public EventCallback<object> ItemChanged { get; set; }
    [Parameter]
    public EventCallback<ChangeEventArgs> OnInputChanged { get; set; }

    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; }

    [Parameter]
    public EventCallback<EventArgs> OnLableClicked { get; set; }
    /// <summary>
    /// Rendered only as the input's min and max attributes; the parse paths below do not clamp
    /// against them.
    /// </summary>
    [Parameter]
    public decimal MinValue { get; set; }
    [Parameter]
    public decimal MaxValue { get; set; }

    [Parameter]
    public int MaxLength { get; set; } = 15;

    /// <summary>
    /// Starts as "0", so a control whose Value is still default(TValue) shows 0, because the setter
    /// returns early and never reformats it.
    /// </summary>
    private string _bValue = "0";

    private string bindValue
    {
        get { return _bValue; }
        set
        {
            _bValue = value;
        }
    }

    /// <summary>
    /// Adds this control to Paging.FormControlsObjs under Name once; a later control with the same
    /// Name is not added.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (Paging != null && !Paging.FormControlsObjs.ContainsKey(Name))
        {
            Paging.FormControlsObjs.Add(Name, this);
        }
        await base.OnInitializedAsync();
    }

    [Parameter]
    public TValue Value
    {
        get { return _value; }
        set
        {
            // An equal assignment returns here without refreshing the text. Handlers that must
            // restore the display form reformat bindValue themselves after assigning.
            if (EqualityComparer<TValue>.Default.Equals(value, _value)) { return; }
            _value = value;
            // Set FormatString for value
            if (!AllExtension.isEmpty(Format))
                bindValue = AllExtension.toDecimal(_value).ToString(Format);
            else
                bindValue = AllExtension.toString(_value);
            
            // Both callbacks are started without being awaited, so the setter returns before the
            // parent handlers finish.
            ValueChanged.InvokeAsync(value);
            ItemChanged.InvokeAsync(value);

            // Any change of value clears a required message left by CheckValidation, without
            // checking again whether the new value is empty.
            if (Required && !AllExtension.isEmpty(ErrorMessage) )
                ErrorMessage = "";
        }
    }

    /// <summary>
    /// Sets the required message when the value is empty and Required is set, and then returns
    /// false.
    /// </summary>
    public bool CheckValidation()
    {
        // Clears the earlier message first, so the result reflects only this check. Example: with
        // Required set, Caption Amount and a value that AllExtension.isEmpty treats as empty, it
        // stores the localized "{0} is required!" filled with Amount and returns false.
        ErrorMessage = string.Empty;
        // Check Required
        if (Required && AllExtension.isEmpty(_value))
            ErrorMessage = $"{localizer["{0} is required!", Caption]}";

        return AllExtension.isEmpty(ErrorMessage);
    }
    private async void onLblClick(EventArgs e)
    {
        await OnLableClicked.InvokeAsync(e);
    }
    /// <summary>
    /// Prepares the text for the number input. An empty box becomes "0", and group commas are
    /// removed, so "1,234.50" becomes "1234.50", a form the number input can hold.
    /// </summary>
    private async void OnFocus()
    {
        if (AllExtension.toString(bindValue) == "")
            bindValue = "0";
        if (bindValue.Contains(","))
            bindValue = bindValue.Replace(",", "");
        
        bindType = "number";
        StateHasChanged();
    }
    private void OnInput(ChangeEventArgs args)
    {
        // Passes each keystroke's event to the parent without touching Value; Value changes only
        // on change or blur.
        OnInputChanged.InvokeAsync(args);
    }
    /// <summary>
    /// Parses the edited text back into TValue after removing separators, then reformats it for
    /// display. A text the Parse call cannot read (a "C" or "P" display, or an empty string) is
    /// swallowed as in OnChange, which leaves Value as it was.
    /// </summary>
    private void OnLeave()
    {
        //Value
        try
        {
        // Commas are stripped again because blur can arrive while the text still has its formatted
        // form. For TValue int? the name is Int32, and the boxed int unboxes into int? in the
        // cast.
        if (_typeName.Equals("Decimal"))
            Value = (TValue)(object)decimal.Parse(AllExtension.toString(bindValue.Replace(",", "")));
        else if (_typeName.Equals("Int32"))
            Value = (TValue)(object)int.Parse(AllExtension.toString(bindValue.Replace(",", "")));
        else if (_typeName.Equals("Int16"))
            Value = (TValue)(object)short.Parse(AllExtension.toString(bindValue.Replace(",", "")));
        else if (_typeName.Equals("Byte"))
            Value = (TValue)(object)byte.Parse(AllExtension.toString(bindValue.Replace(",", "")));
        else
            Value = (TValue)(object)AllExtension.toString(bindValue);
        }
        catch (Exception)
        {
        }
        // Format Value
        if (!AllExtension.isEmpty(Format))
            bindValue = AllExtension.toDecimal(_value).ToString(Format);
        else
            bindValue = AllExtension.toString(_value);
        // Editing is over. Until a key is released in number mode again, OnChange ignores the
        // event text.
        lChange = false;
        StateHasChanged();
        //Display
        bindType = "text";
        // Switches back to the text input so the formatted display form is shown.
        StateHasChanged();
    }
    private async void onKeyUp(KeyboardEventArgs e)
    {
        // Keys released while the box is in text mode do not count as an edit.
        if (bindType == "number")
        {
            lChange = true;
        }
    }
    private void OnChange(ChangeEventArgs args)
    {
        try
        {
            object evalue = args.Value;
            // Without a key-up since focus, the event's text is discarded and the stored value is
            // parsed instead, so Value stays as it was.
            if (!lChange)
                evalue = _value;

            if (evalue == null || evalue == "")
                evalue = "0";
            if (_typeName.Equals("Decimal"))
                Value = (TValue)(object)decimal.Parse(evalue.ToString());
            else if (_typeName.Equals("Int32"))
                Value = (TValue)(object)int.Parse(evalue.ToString());
            else if (_typeName.Equals("Int16"))
                Value = (TValue)(object)short.Parse(evalue.ToString());
            else if (_typeName.Equals("Byte"))
                Value = (TValue)(object)byte.Parse(evalue.ToString());
            else if (evalue != null)
                Value = (TValue)(object)AllExtension.toString(evalue);
            //Format Value
            bindType = "text";
            // Runs after Value is assigned, so an entry equal to the stored value, which the
            // setter skips, still gets its display form back. Example: with Format N2 and a stored
            // 1234.5, the box shows 1,234.50 under a culture that groups with commas.
            if (!AllExtension.isEmpty(Format))
                bindValue = AllExtension.toDecimal(_value).ToString(Format);
            else
                bindValue = AllExtension.toString(_value);
        }
        catch (Exception)
        {
        }
    }
    // Convert Value To Display Value
    protected string FormatValueAsString(TValue value)
    {
        // Uses the same rule as the setter and handlers. An empty Format gives the raw text;
        // otherwise the value is converted to decimal and formatted, so Format N0 turns 1234 into
        // 1,234 under comma grouping.
        if (AllExtension.isEmpty(Format))
            return AllExtension.toString(value);

        return AllExtension.toDecimal(value).ToString(Format);
    }
}
