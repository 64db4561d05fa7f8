/*
 * Wraps a ValbemexTreeNode for Source in a bordered, scrolling box and handles selection from any
 * depth. AfterSelect keeps at most one node marked Selected at a time. It clears the previous one,
 * marks the new one and reports it through AfterNodeSelect.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace peldeTec.Controls
{
    /// <summary>
    /// Scrollable frame around the root ValbemexTreeNode, sized by Height and Width. It tracks
    /// which node is selected.
    /// </summary>
    public class ValbemexTreeView : ComponentBase
    {
        /// <summary>
        /// Remembers the last selected node so its Selected flag can be cleared when another is
        /// chosen.
        /// </summary>
        private TreeNode selectedNode;

        [Parameter] public TreeNode Source { get; set; }
        [Parameter] public TreeNode SelectedNode { get; set; }

        [Parameter] public EventCallback AfterNodeSelect { get; set; }

        [Parameter] public string Height { get; set; } = "800px";
        [Parameter] public string Width { get; set; } = "300px";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "border overflow-scroll m-1 p-0");
            builder.AddAttribute(2, "style", "height:" + Height + ";width:" + Width);
            builder.OpenComponent<ValbemexTreeNode>(3);
            builder.AddComponentParameter(4, "Node", Source);
            builder.AddComponentParameter(5, "AfterSelect", EventCallback.Factory.Create(this, new Action<object>(AfterSelect)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void AfterSelect(object node)
        {
            if (selectedNode != null)
            {
                selectedNode.Selected = false;
            }
            // The argument comes from ValbemexTreeNode.SelectNode, which always passes a TreeNode.
            selectedNode = (TreeNode)node;
            selectedNode.Selected = true;
            // The task is not awaited, so this handler returns before the parent finishes handling
            // the selection.
            AfterNodeSelect.InvokeAsync(selectedNode);
        }
    }
}
