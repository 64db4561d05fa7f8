/*
 * Builds a tree in which each node keeps its children in a dictionary keyed by value, or by text
 * when no value is given. Adding a child links it back to this node and numbers it from one.
 */
namespace peldeTec.Controls;

public class TreeNode
{
    public bool Selected { get; set; } = false;
    public bool Expand { get; set; } = false;

    public string Text { get; set; }
    public string Value { get; set; }

    public int Index { get; set; }

    public int Count { get { return aTree.Count; } }

    public TreeNode ParentNode { get; private set; }
    public TreeNode LastSelected { get; set; }

    private Dictionary<string, TreeNode> aTree = new Dictionary<string, TreeNode>();
    public List<TreeNode> ChildNodes { get { return aTree.Values.ToList(); } }

    public TreeNode Add(string text)
    {
        return Add(text, "");
    }

    public TreeNode Add(string text, string value)
    {
        string key = (value.isEmpty() ? text : value);
        // A duplicate key adds nothing and returns null.
        if (aTree.ContainsKey(key)) { return null; }

        // Index is the child count plus one, so the first child gets 1, and after Clear numbering
        // starts again at 1.
        TreeNode aTreeNode = new TreeNode() { Text = text, Value = key, Index = aTree.Count + 1 };
        aTreeNode.ParentNode = this;
        aTree.Add(key, aTreeNode);

        return aTreeNode;
    }

    public void Clear()
    {
        aTree.Clear();
    }
}
