/*
 * Routed test page at /testComp that exercises SComboBox<string> in two ways. The first is one box
 * over Options whose choices are shown as a joined line below it. The second is a table with one
 * box per RowData over TagOptions. Each box gets an identity text selector and an identity
 * CreateItem, so item and display text are the same string. SelectedChanged callbacks store the
 * chosen list either in SelectedValues or on the row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace peldeTec.Controls
{
    [Route("/testComp")]
    public class TestComponent : ComponentBase
    {
        /// <summary>
        /// Each entry gives one table row, and its SelectedTags is set when that row's box changes.
        /// </summary>
        private List<RowData> TableData = new()
        {
            new() { Name = "Alpha" },
            new() { Name = "Beta" }
        };

        List<string> TagOptions = new()
        {
            "Urgent", "High", "Medium", "Low"
        };

        List<string> Options = new()
        {
            "Alpha", "Bravo", "Charlie", "Delta"
        };

        /// <summary>
        /// Starts empty, so the "Selected:" line is blank until the first change.
        /// </summary>
        List<string> SelectedValues = new();

        public class RowData
        {
            public string Name { get; set; } = string.Empty;
            /// <summary>
            /// The list is replaced whole by the combo box's list, not merged.
            /// </summary>
            public List<string> SelectedTags { get; set; } = new();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:500px;height:auto;");
            builder.OpenComponent<SComboBox<string>>(2);
            builder.AddComponentParameter(3, "Items", Options);
            builder.AddComponentParameter(4, "ItemTextSelector", new Func<string, string>(item => item));
            // The Action overload taking only the list picks the page-level handler.
            builder.AddComponentParameter(5, "SelectedChanged", EventCallback.Factory.Create<List<string>>(this, new Action<List<string>>(OnSelectedChanged)));
            builder.AddComponentParameter(6, "CreateItem", new Func<string, string>(input => input));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "mt-3");
            builder.AddContent(10, "Selected: ");
            // The values are joined with ", ", so "Alpha" and "Delta" show as "Alpha, Delta".
            builder.AddContent(11, string.Join(", ", SelectedValues));
            builder.CloseElement();
            builder.OpenElement(13, "table");
            builder.AddAttribute(14, "class", "table table-bordered");
            builder.AddMarkupContent(15, "<thead><tr><th>Item</th>\r\n            <th>Tags</th></tr></thead>\r\n    ");
            builder.OpenElement(16, "tbody");
            foreach (var row in TableData)
            {
                builder.OpenElement(17, "tr");
                builder.OpenElement(18, "td");
                builder.AddContent(19, row.Name);
                builder.CloseElement();
                builder.OpenElement(21, "td");
                builder.OpenComponent<SComboBox<string>>(22);
                builder.AddComponentParameter(23, "Items", TagOptions);
                builder.AddComponentParameter(24, "ItemTextSelector", new Func<string, string>(item => item));
                // The lambda captures the loop's row, so each box writes to its own row.
                builder.AddComponentParameter(25, "SelectedChanged", EventCallback.Factory.Create<List<string>>(this, new Action<List<string>>(selected => OnSelectedChanged(row, selected))));
                builder.AddComponentParameter(26, "CreateItem", new Func<string, string>(input => input));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            // Raises positioned elements inside the table to z-index 1000, so content in such a
            // layer draws above the rows below it.
            builder.AddMarkupContent(28, "<style>\r\n    table .position-absolute {\r\n        z-index: 1000;\r\n    }\r\n\r\n\r\n</style>");
        }

        private void OnSelectedChanged(RowData row, List<string> selected)
        {
            row.SelectedTags = selected;
        }

        private void OnSelectedChanged(List<string> selected)
        {
            SelectedValues = selected;
        }
    }
}
