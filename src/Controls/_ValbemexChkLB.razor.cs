/*
 * Checkbox list over Data. Each item shows a checkbox whose checked state comes from whether the
 * item's value, as text, is in SelectedValues. Toggling a box adds or removes that value in the
 * same SelectedValues list the parent passed in, so the parent's list is updated in place with no
 * change callback. ChildContent is rendered after the boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace peldeTec.Controls
{
    public class _ValbemexChkLB<TItem> : ComponentBase
    {
        [Parameter] public IEnumerable<TItem> Data { get; set; } 
        [Parameter] public Func<TItem, string> TextField { get; set; }
        [Parameter] public Func<TItem, object> ValueField { get; set; }
        [Parameter] public string Style { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }

        [Parameter] public List<string> SelectedValues { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", Style);
            if (Data != null)
            {
                foreach (TItem item in Data)
                {
                    string text = TextField?.Invoke(item);
                    // Values are compared as strings, so an item with value 5 matches the entry
                    // "5".
                    string value = ValueField?.Invoke(item)?.ToString();
                    bool isChecked = false;
                    if (SelectedValues.Contains(value))
                    {
                        isChecked = true;
                    }
                    builder.OpenElement(2, "input");
                    builder.AddAttribute(3, "type", "checkbox");
                    builder.AddAttribute(4, "checked", isChecked);
                    // The lambda captures this item's value string, so each box updates its own
                    // entry.
                    builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, new Action<ChangeEventArgs>(eventArgs => CheckboxClicked(value, eventArgs.Value))));
                    builder.CloseElement();
                    builder.AddContent(6, text);
                    // Each box is followed by its text and a line break, so there is one item per
                    // line.
                    builder.AddMarkupContent(7, " <br>");
                }
            }
            builder.AddContent(8, ChildContent);
            builder.CloseElement();
        }

        public void CheckboxClicked(string aSelectedId, object aChecked)
        {
            // The event value is cast to bool, which fits the checkbox change event.
            if ((bool)aChecked)
            {
                // The Contains checks keep the list free of duplicates and make removing an absent
                // value a no-op.
                if (!SelectedValues.Contains(aSelectedId)) SelectedValues.Add(aSelectedId);
            }
            else
            {
                if (SelectedValues.Contains(aSelectedId)) SelectedValues.Remove(aSelectedId);
            }
            StateHasChanged();
        }
    }
}
