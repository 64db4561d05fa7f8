/*
 * Renders a captioned row of up to five radio buttons built from Values and stores the chosen
 * entry as a byte Value. An entry is either plain text, whose value is its position plus one, or
 * "value|text", and GetValue and GetText split it. Clicking a button stores its value through the
 * Value setter, which raises ValueChanged and ItemChanged, and SetValue clears any error. After
 * rendering, the control applies DefaultValue while Value is empty, then registers with Paging and
 * listens for its status changes. It validates Required on Save and clears the message on Cancel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using peldeTec.Resources;
using System.Linq.Expressions;

namespace peldeTec.Controls;

public partial class SwfRadioB : ValbemexBase
{
    /// <summary>
    /// Backing store for Value; it starts at 0 until a click, DefaultValue or the parent sets it.
    /// </summary>
    private byte _value;
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", "width:max-content");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "input-group mb-1");
        // Without a caption an empty span is still rendered, captured as _label and given
        // _Style[0].
        if (Caption.Length > 0)
        {
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "input-group-text swf-lable");
            __builder.AddAttribute(6, "style", _Style[0]);
            __builder.AddElementReferenceCapture(7, delegate (ElementReference __value)
            {
                _label = __value;
            });
            __builder.AddContent(8, Caption);
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "input-group swf-lable");
            __builder.AddAttribute(11, "style", _Style[0]);
            __builder.AddElementReferenceCapture(12, delegate (ElementReference __value)
            {
                _label = __value;
            });
            __builder.AddContent(13, Caption);
            __builder.CloseElement();
        }
        // The radios sit inside one div with the form-control classes, so the required border and
        // the error border apply to the group as a whole.
        __builder.OpenElement(14, "div");
        __builder.AddAttribute(15, "id", Name);
        __builder.AddAttribute(16, "class", "form-control swf-control " + (AllExtension.isEmpty(ErrorMessage) ? "" : " border-danger"));
        __builder.AddAttribute(17, "style", _Style[1] + ";" + (Required && !Disabled ? "border-color:lightsalmon;" : ""));
        __builder.AddElementReferenceCapture(18, delegate (ElementReference __value)
        {
            _iControl = __value;
        });
        // Each radio has its own name, Name_0 to Name_4, so the browser does not group them. Which
        // one appears checked comes from comparing Value with GetValue for that index on every
        // render.
        if (Values.Count > 0)
        {
            __builder.OpenElement(19, "label");
            __builder.AddAttribute(20, "for", Name + "_0");
            __builder.AddAttribute(21, "class", "me-2");
            __builder.OpenElement(22, "input");
            __builder.AddAttribute(23, "id", Name + "_0");
            __builder.AddAttribute(24, "name", Name + "_0");
            __builder.AddAttribute(25, "type", "radio");
            __builder.AddAttribute(26, "class", "form-check-input");
            __builder.AddAttribute(27, "disabled", Disabled);
            __builder.AddAttribute(28, "value", (object)GetText(0));
            // Two entries that resolve to the same value are both shown checked.
            __builder.AddAttribute(29, "checked", Value == GetValue(0));
            __builder.AddAttribute<MouseEventArgs>(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, delegate ()
            {
                SetValue(0);
            }));
            __builder.AddAttribute<KeyboardEventArgs>(31, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>((object)this, (Action<KeyboardEventArgs>)onKeyDown));
            __builder.CloseElement();
            __builder.AddMarkupContent(32, "\r\n                    ");
            __builder.AddContent(33, GetText(0));
            __builder.CloseElement();
        }
        // This spacer appears once, between the first and second option only.
        __builder.AddMarkupContent(34, "<label style=\"width:20px\"></label>");
        if (Values.Count > 1)
        {
            __builder.OpenElement(35, "label");
            __builder.AddAttribute(36, "for", Name + "_1");
            __builder.AddAttribute(37, "class", "me-2");
            __builder.OpenElement(38, "input");
            __builder.AddAttribute(39, "id", Name + "_1");
            __builder.AddAttribute(40, "name", Name + "_1");
            __builder.AddAttribute(41, "type", "radio");
            __builder.AddAttribute(42, "class", "form-check-input");
            __builder.AddAttribute(43, "disabled", Disabled);
            __builder.AddAttribute(44, "value", (object)GetText(1));
            __builder.AddAttribute(45, "checked", Value == GetValue(1));
            __builder.AddAttribute<MouseEventArgs>(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, delegate ()
            {
                SetValue(1);
            }));
            __builder.AddAttribute<KeyboardEventArgs>(47, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>((object)this, (Action<KeyboardEventArgs>)onKeyDown));
            __builder.CloseElement();
            __builder.AddMarkupContent(48, "\r\n                    ");
            __builder.AddContent(49, GetText(1));
            __builder.CloseElement();
        }
        if (Values.Count > 2)
        {
            __builder.OpenElement(50, "label");
            __builder.AddAttribute(51, "for", Name + "_2");
            __builder.AddAttribute(52, "class", "me-2");
            __builder.OpenElement(53, "input");
            __builder.AddAttribute(54, "id", Name + "_2");
            __builder.AddAttribute(55, "name", Name + "_2");
            __builder.AddAttribute(56, "type", "radio");
            __builder.AddAttribute(57, "class", "form-check-input");
            __builder.AddAttribute(58, "disabled", Disabled);
            __builder.AddAttribute(59, "value", (object)GetText(2));
            __builder.AddAttribute(60, "checked", Value == GetValue(2));
            __builder.AddAttribute<MouseEventArgs>(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, delegate ()
            {
                SetValue(2);
            }));
            __builder.AddAttribute<KeyboardEventArgs>(62, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>((object)this, (Action<KeyboardEventArgs>)onKeyDown));
            __builder.CloseElement();
            __builder.AddMarkupContent(63, "\r\n                    ");
            __builder.AddContent(64, GetText(2));
            __builder.CloseElement();
        }
        if (Values.Count > 3)
        {
            __builder.OpenElement(65, "label");
            __builder.AddAttribute(66, "for", Name + "_3");
            __builder.AddAttribute(67, "class", "me-2");
            __builder.OpenElement(68, "input");
            __builder.AddAttribute(69, "id", Name + "_3");
            __builder.AddAttribute(70, "name", Name + "_3");
            __builder.AddAttribute(71, "type", "radio");
            __builder.AddAttribute(72, "class", "form-check-input");
            __builder.AddAttribute(73, "disabled", Disabled);
            __builder.AddAttribute(74, "value", (object)GetText(3));
            __builder.AddAttribute(75, "checked", Value == GetValue(3));
            __builder.AddAttribute<MouseEventArgs>(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, delegate ()
            {
                SetValue(3);
            }));
            __builder.AddAttribute<KeyboardEventArgs>(77, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>((object)this, (Action<KeyboardEventArgs>)onKeyDown));
            __builder.CloseElement();
            __builder.AddMarkupContent(78, "\r\n                    ");
            __builder.AddContent(79, GetText(3));
            __builder.CloseElement();
        }
        // Only indexes 0 to 4 are rendered, so entries of Values beyond the fifth never appear.
        if (Values.Count > 4)
        {
            __builder.OpenElement(80, "label");
            __builder.AddAttribute(81, "for", Name + "_4");
            __builder.AddAttribute(82, "class", "me-2");
            __builder.OpenElement(83, "input");
            __builder.AddAttribute(84, "id", Name + "_4");
            __builder.AddAttribute(85, "name", Name + "_4");
            __builder.AddAttribute(86, "type", "radio");
            __builder.AddAttribute(87, "class", "form-check-input");
            __builder.AddAttribute(88, "disabled", Disabled);
            __builder.AddAttribute(89, "value", (object)GetText(4));
            __builder.AddAttribute(90, "checked", Value == GetValue(4));
            __builder.AddAttribute<MouseEventArgs>(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, delegate ()
            {
                SetValue(4);
            }));
            __builder.AddAttribute<KeyboardEventArgs>(92, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>((object)this, (Action<KeyboardEventArgs>)onKeyDown));
            __builder.CloseElement();
            __builder.AddMarkupContent(93, "\r\n                    ");
            __builder.AddContent(94, GetText(4));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        if (!AllExtension.isEmpty(ErrorMessage))
        {
            __builder.OpenElement(95, "div");
            __builder.AddAttribute(96, "class", "row align-content-md-start");
            __builder.OpenElement(97, "small");
            __builder.AddAttribute(98, "class", "text-danger");
            __builder.AddContent(99, ErrorMessage);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; }

    /// <summary>
    /// Each entry is "text" or "value|text"; GetValue and GetText describe how the parts are used.
    /// </summary>
    [Parameter]
    public List<string> Values { get; set; }

    [Parameter]
    public EventCallback<byte> ValueChanged { get; set; }
    [Parameter]
    public EventCallback<byte> ItemChanged { get; set; }

    /// <summary>
    /// Runs after every render, so the DefaultValue check repeats, but it acts only while Value
    /// counts as empty. Registration and subscription happen only on the first render. The handler
    /// is removed before it is added, so a repeated add never leaves two subscriptions.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (AllExtension.isEmpty( Value) && !AllExtension.isEmpty(DefaultValue))
            Value= (byte)AllExtension.toInteger(DefaultValue);

        if (firstRender && !(Paging == null) && !Paging.FormControlsObjs.ContainsKey(Name))
        {
            Paging.FormControlsObjs.Add(Name, this);
            Paging.PageStatusChanged -= PageStatusChange;
            Paging.PageStatusChanged += PageStatusChange;
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Called from each radio's click. The error clears on every click, even when the value is
    /// unchanged and the setter returns early.
    /// </summary>
    private void SetValue(int index)
    {
        Value = GetValue(index);
        if (ErrorMessage.Length > 0)
            ErrorMessage = "";
    }
    /// <summary>
    /// "3|Closed" gives 3 at any index, and a plain "Open" at index 0 gives 1. The first piece goes
    /// through AllExtension.toInteger and is then narrowed to byte.
    /// </summary>
    private byte GetValue(int index)
    {
        string[] varr = Values[index].Split('|');
        return (byte)((varr.Length == 1) ? index + 1 : AllExtension.toInteger(varr[0]));
    }
    /// <summary>
    /// Returns the last piece, so "3|Closed" gives "Closed" and a plain "Open" gives itself. With
    /// more bars, as in "a|b|c", the middle pieces are dropped.
    /// </summary>
    private string GetText(int index)
    {
        string[] varr = Values[index].Split('|');
        return varr[varr.Length - 1];
    }
    [Parameter]
    public byte Value
    {
        get { return _value; }
        set
        {
            // Unchanged values return early so the callbacks do not fire.
            if (_value == value) { return; }
            _value = value;
            
            // Both callbacks start without being awaited, so a parent handler may still be running
            // after the setter returns.
            ValueChanged.InvokeAsync(value);
            ItemChanged.InvokeAsync(value);
        }
    }
    /// <summary>
    /// Handler for Paging.PageStatusChanged, and a sender that is not a DGPaging is ignored. On
    /// Save, unless the previous status was Delete, the old message is cleared and onLeave
    /// validates again. On Cancel the message is only cleared, and other statuses leave it
    /// untouched.
    /// </summary>
    void PageStatusChange(object obj, EventArgs args)
    {
        DGPaging vObj = obj as DGPaging;
        if (vObj == null) return;
        if (vObj.PageLastStatus != AEDVStatus.Delete && vObj.PageStatus == AEDVStatus.Save)
        {
            ErrorMessage = "";
            onLeave(args);
        }
        else if (vObj.PageStatus == AEDVStatus.Cancel)
            ErrorMessage = "";
    }

    /// <summary>
    /// Sets the localized required message when Required is set and the stored value counts as
    /// empty under AllExtension.isEmpty. It never clears a message, so callers clear it first, as
    /// PageStatusChange does.
    /// </summary>
    internal void onLeave(EventArgs args)
    {
        if (Required && AllExtension.isEmpty(_value))
            ErrorMessage = $"{localizer["{0} is required!", Caption]}";
    }
}
