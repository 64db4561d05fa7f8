/*
 * Recursive tree renderer: each instance lists the child nodes of Node as list items, each with a
 * selectable label and, for items whose Count is above zero, an expand toggle. An expanded item
 * renders a nested ValbemexTreeNode for its own children and passes AfterSelect on to it. This
 * lets a click at any depth reach the same callback. The toggle flips TreeNode.Expand on the
 * shared node object and re-renders, so expand state lives in the data, not in the component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;

namespace peldeTec.Controls
{
    /// <summary>
    /// Renders the children of Node, not Node itself. Expanded children render their own
    /// ValbemexTreeNode, so the depth follows the expanded path.
    /// </summary>
    public class ValbemexTreeNode : ComponentBase
    {
        [Parameter] public TreeNode Node { get; set; }

        [Parameter] public EventCallback AfterSelect { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Node != null)
            {
                builder.OpenElement(0, "ul");
                builder.AddAttribute(1, "style", "list-style:none;");
                foreach (var item in Node.ChildNodes)
                {
                    builder.OpenElement(2, "li");
                    // The toggle icon shows a minus square when expanded and a plus square when
                    // collapsed.
                    if (item.Count > 0)
                    {
                        builder.OpenElement(3, "label");
                        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => UpdateExpand(item))));
                        if (item.Expand)
                        {
                            builder.AddMarkupContent(5, "<span class=\"bi bi-dash-square p-0\" style=\"font-size: 1.1rem;color:cornflowerblue;\"></span>");
                        }
                        else
                        {
                            builder.AddMarkupContent(6, "<span class=\"bi bi-plus-square p-0\" style=\"font-size: 1.1rem;color:cornflowerblue;\"></span>");
                        }
                        builder.CloseElement();
                    }
                    builder.OpenElement(7, "label");
                    builder.AddAttribute(8, "class", "px-1 rounded");
                    builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => SelectNode(item))));
                    // Selected items get a light gray background, and the flag is set by the owner
                    // handling AfterSelect.
                    builder.AddAttribute(10, "style", "background-color: " + (item.Selected ? "lightgray" : "White") + ";");
                    builder.AddContent(11, item.Text);
                    builder.CloseElement();
                    if (item.Expand)
                    {
                        builder.OpenComponent<ValbemexTreeNode>(12);
                        builder.AddComponentParameter(13, "Node", item);
                        // Wrapping the received AfterSelect forwards nested selections to the same
                        // handler as the top level.
                        builder.AddComponentParameter(14, "AfterSelect", EventCallback.Factory.Create(this, AfterSelect));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // Each instance emits this style block, so one block appears per rendered level. The
            // hover rule applies to every label, and the other rules inside the comment markers
            // have no effect.
            builder.AddMarkupContent(15, "<style>\r\n/*     ul {\r\n        --icon-space: 1.4em;\r\n        list-style: none;\r\n        align-items: start;\r\n        padding: 0;\r\n    }\r\n\r\n    li {\r\n        padding-left: var(--icon-space);\r\n        align-items: start;\r\n    }\r\n */\r\n    label:hover {\r\n        color: blue;\r\n        font-weight: bold;\r\n        cursor: pointer;\r\n    }\r\n</style>");
        }

        private void SelectNode(TreeNode nd)
        {
            // The clicked node is passed as the callback argument. The returned task is not
            // awaited, so the re-render does not wait for the handler.
            AfterSelect.InvokeAsync(nd);
            StateHasChanged();
        }

        private void UpdateExpand(TreeNode nd)
        {
            // The change is made on the node object itself, so the expand state survives
            // re-renders and is shared with anything else holding the node.
            nd.Expand = !nd.Expand;
            StateHasChanged();
        }
    }
}
