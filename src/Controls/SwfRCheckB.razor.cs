/*
 * Renders a captioned row of up to ten checkboxes from the Values entries and keeps two parallel
 * selections: the numbers of the checked boxes in Value and their captions in Text. Each entry is
 * either "number|text" or plain text, and a plain entry's number is its position plus one. A click
 * toggles the box's number and caption through the Value and Text setters, which raise the change
 * callbacks, and then clears any error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace peldeTec.Controls
{
    public partial class SwfRCheckB : ValbemexBase
    {
        /// <summary>
        /// The list of items to display in the check box group.
        /// </summary>
        [Parameter]
        public List<String> Values { get; set; }
        /// <summary>
        /// Event triggered when the selection changes.
        /// </summary>
        [Parameter]
        public EventCallback<byte[]> ValueChanged { get; set; }  // Event triggered when the selection changes
        /// <summary>
        /// Event triggered when the selected text changes.
        /// </summary>
        [Parameter]
        public EventCallback<String[]> TextChanged { get; set; }
        /// <summary>
        /// Raised right after ValueChanged with the same array, so a parent can follow the
        /// selection without two-way binding.
        /// </summary>
        [Parameter]
        public EventCallback<byte[]> ItemChanged { get; set; }
        /// <summary>
        /// The currently selected item numbers.
        /// </summary>
        private byte[] _value = new byte[0];
        [Parameter]
        /// <summary>
        /// The currently selected item numbers (for binding).
        /// </summary>
        public byte[] Value
        {
            get { return _value; }
            set
            {
                // The default comparer compares array references, so any new array counts as a
                // change even with equal contents; SetValue always builds a new one.
                if (EqualityComparer<byte[]>.Default.Equals(_value, value)) return;
                _value = value;
                // The returned task is not awaited, so the setter returns before an async handler
                // finishes.
                ValueChanged.InvokeAsync(value);  // Notify parent component about the change (for `@bind-Value`)
                ItemChanged.InvokeAsync(value);  // Notify parent component about the change
            }
        }
        private string[] _text = new string[0];
        [Parameter]
        public string[] Text
        {
            get { return _text; }
            set
            {
                if (EqualityComparer<string[]>.Default.Equals(_text, value)) return;
                _text = value;
                TextChanged.InvokeAsync(value);  // Notify parent component about the change (for `@bind-Text`)
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:max-content");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-group mb-1");

            builder.OpenElement(4, "span");
            // With an empty caption the span loses the input-group-text styling.
            builder.AddAttribute(5, "class", Caption.Length > 0 ? "input-group-text swf-lable" : "input-group swf-lable");
            builder.AddAttribute(6, "style", _Style[0]);
            builder.AddElementReferenceCapture(7, reference => _label = reference);
            builder.AddContent(8, Caption);
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "id", Name);
            builder.AddAttribute(11, "class", "form-control swf-control");
            builder.AddAttribute(12, "style", _Style[1]);
            builder.AddElementReferenceCapture(13, reference => _iControl = reference);

            // Item 0 is drawn before a 20px spacer and items 1 to 9 after it; entries past the
            // tenth are never rendered, and the spacer appears even when Values is empty.
            if (Values.Count > 0) BuildItem(builder, 0);
            builder.AddMarkupContent(14, "<label style=\"width:20px\"></label>");
            for (byte i = 1; i < 10 && i < Values.Count; i++)
            {
                BuildItem(builder, i);
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildItem(RenderTreeBuilder builder, byte index)
        {
            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "for", GetName(index));
            builder.AddAttribute(22, "class", "me-2");
            builder.OpenElement(23, "input");
            builder.AddAttribute(24, "id", GetName(index));
            builder.AddAttribute(25, "name", GetName(index));
            builder.AddAttribute(26, "type", "checkbox");
            builder.AddAttribute(27, "class", "form-check-input");
            builder.AddAttribute(28, "disabled", Disabled);
            builder.AddAttribute(29, "value", GetText(index));
            // Checked state comes from the numbers in Value, so entries that share a number show
            // as checked together.
            builder.AddAttribute(30, "checked", Value.Contains(GetValue(index)));
            // Index is this call's own parameter, so each box's handler toggles its own entry.
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetValue(index)));
            builder.AddAttribute(32, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            builder.CloseElement();
            builder.AddMarkupContent(33, " ");
            builder.AddContent(34, GetText(index));
            builder.CloseElement();
        }

        private void SetValue(byte index)
        {
            List<byte> selected = new List<byte>();
            // The stored number is the box's own value: "7|Seven" toggles 7, a plain "Seven" its
            // position plus one.
            byte itemValue = GetValue(index);
            selected.AddRange(Value);
            // A present number is removed and a new one appended, so Value keeps click order: with
            // Values {"A","B"}, clicking B then A gives {2,1}.
            if (selected.Contains(itemValue)) { selected.Remove(itemValue); } else { selected.Add(itemValue); }
            Value = selected.ToArray();
            List<string> selectedTexts = new List<string>();
            selectedTexts.AddRange(Text);
            // Text is toggled by matching the caption string, independently of the number in
            // Value.
            if (selectedTexts.Contains(GetText(index))) { selectedTexts.Remove(GetText(index)); } else { selectedTexts.Add(GetText(index)); }
            Text = selectedTexts.ToArray();
            if (ErrorMessage.Length > 0) ErrorMessage = "";
        }

        private string GetName(int index)
        {
            // For Name "opt" and index 3 this gives "opt_3"; N0 adds group separators only from
            // 1000 up, which the indexes passed here never reach.
            return Name + "_" + index.ToString("N0");
        }
        private byte GetValue(int index)
        {
            string[] Txt = Values[index].Split('|');
            // "7|Seven" yields 7, and plain "Seven" at index 2 yields 3; with more than one '|',
            // only the first piece is read as the number.
            return (byte)(Txt.Length == 1 ? (index + 1) : Txt[0].toInteger());
        }
        private string GetText(int index)
        {
            string[] Txt = Values[index].Split('|');
            // The text is the piece after the last '|', so "7|Seven" gives "Seven" and a plain
            // entry gives itself.
            return Txt[Txt.Length - 1];
        }
    }
}
