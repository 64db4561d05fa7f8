/*
 * Renders a searchable multi-select dropdown. Typing into the input filters Items by their display
 * text, clicking a row adds it to or removes it from SelectedItems, and an extra row can build a
 * new item from the typed text. Every change to the selection is reported through SelectedChanged
 * with the component's own list. The dropdown opens and closes only when the input is clicked, and
 * the input's placeholder summarizes the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace peldeTec.Controls
{
    public class SComboBox<TItem> : ComponentBase
    {
        [Parameter] public List<TItem> Items { get; set; } = new();
        [Parameter] public bool AllowCreate { get; set; } = true;
        [Parameter] public Func<TItem, string> ItemTextSelector { get; set; }
        [Parameter] public EventCallback<List<TItem>> SelectedChanged { get; set; }
        [Parameter] public Func<string, TItem> CreateItem { get; set; }

        public List<TItem> SelectedItems { get; set; } = new();
        public string SearchText { get; set; } = string.Empty;
        public bool ShowDropdown { get; set; } = false;

        /// <summary>
        /// Keeps items whose display text contains SearchText, ignoring case; an empty SearchText
        /// matches every item, so the full list shows before any typing. Example: with "Apple" and
        /// "Pineapple", typing "APP" keeps both. The list is rebuilt on each read, so the render
        /// loop and the create check each filter separately.
        /// </summary>
        private List<TItem> FilteredItems =>
        Items.Where(i => ItemTextSelector(i).Contains(SearchText, StringComparison.OrdinalIgnoreCase))
        .ToList();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "position-relative");

            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "class", "form-control");
            builder.AddAttribute(4, "placeholder", GetPlaceholder());
            // oninput copies the text into SearchText on every keystroke, so the next render
            // filters live; the onchange binder below writes the same field when the input
            // commits.
            builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, FilterItems));
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDropdown));
            builder.AddAttribute(7, "value", BindConverter.FormatValue(SearchText));
            builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, value => SearchText = value, SearchText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(9, "<span class=\"position-absolute top-50 end-0 translate-middle-y pe-2\"><i class=\"bi bi-caret-down-fill\"></i></span>");

            if (ShowDropdown)
            {
                builder.OpenElement(10, "ul");
                builder.AddAttribute(11, "class", "list-group position-absolute w-100 z-3");
                builder.AddAttribute(12, "style", "max-height: 200px; overflow-y: auto;");
                foreach (var item in FilteredItems)
                {
                    builder.OpenElement(13, "li");
                    builder.AddAttribute(14, "class", "list-group-item list-group-item-action d-flex justify-content-between align-items-center");
                    builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSelect(item)));
                    // Membership uses the item type's default equality, the same test ToggleSelect
                    // uses to add or remove.
                    if (SelectedItems.Contains(item))
                    {
                        builder.AddMarkupContent(16, "<i class=\"bi bi-check-lg text-primary\"></i>");
                    }
                    builder.AddContent(17, ItemTextSelector(item));
                    builder.CloseElement();
                }

                // The create row needs creation allowed, a CreateItem delegate, non-blank text,
                // and no filtered item whose text equals it ignoring case. Example: typing "apple"
                // while "Apple" exists shows no create row, but "appl" does.
                if (AllowCreate && CreateItem != null && !string.IsNullOrWhiteSpace(SearchText) && !FilteredItems.Any(i => ItemTextSelector(i).Equals(SearchText, StringComparison.OrdinalIgnoreCase)))
                {
                    builder.OpenElement(18, "li");
                    builder.AddAttribute(19, "class", "list-group-item list-group-item-action text-muted fst-italic");
                    builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateNewItem(SearchText)));
                    builder.AddContent(21, "+ Create \"");
                    builder.AddContent(22, SearchText);
                    builder.AddContent(23, "\"");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// With no selection the prompt shows; one or two items show their texts joined, such as
        /// "Red, Blue"; three or more show a count such as "4 items selected".
        /// </summary>
        private string GetPlaceholder()
        {
            if (SelectedItems.Count == 0)
            return "Search or create...";
            if (SelectedItems.Count < 3)
                return string.Join(", ", SelectedItems.Select(ItemTextSelector));
            return $"{SelectedItems.Count} items selected";
        }

        private void ToggleDropdown()
        {
            ShowDropdown = !ShowDropdown;
        }

        private void FilterItems(ChangeEventArgs e)
        {
            SearchText = e.Value?.ToString() ?? "";
        }

        /// <summary>
        /// Adds the item if absent or removes it if present, then passes the same SelectedItems
        /// instance to the parent; the dropdown stays open for further picks.
        /// </summary>
        private async Task ToggleSelect(TItem item)
        {
            if (SelectedItems.Contains(item))
            SelectedItems.Remove(item);
            else
                SelectedItems.Add(item);
            await SelectedChanged.InvokeAsync(SelectedItems);
        }

        /// <summary>
        /// Repeats the create conditions from render time before building anything. The new item
        /// goes into the Items list the parent passed in and into the selection, and clearing the
        /// search lets the filter show the whole list again.
        /// </summary>
        private async Task CreateNewItem(string input)
        {
            if (AllowCreate && CreateItem != null)
            {
                var newItem = CreateItem(input);
                Items.Add(newItem);
                SelectedItems.Add(newItem);
                SearchText = "";
                await SelectedChanged.InvokeAsync(SelectedItems);
            }
        }
    }
}
