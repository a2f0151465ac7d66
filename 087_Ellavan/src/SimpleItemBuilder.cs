/*
 * Builds a single TreeNode row for an item under the given name. Its description is a value taken
 * from the text, or the whole text when that value is null or empty.
 */
using System.Collections.Generic;

internal sealed class SimpleItemBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string name, string context, string text)
    {
        List<TreeNode> result = new List<TreeNode>();
        string description = TextUtilities.ExtractValue(text, ResourceStrings2.GetString(-49770646));
        if (string.IsNullOrEmpty(description))
        {
            description = text;
        }
        result.Add(new TreeNode(ResourceStrings2.GetString(-49770634), name + ResourceStrings2.GetString(-49770671), ResourceStrings2.GetString(-49787764), ResourceStrings2.GetString(-49776973), ResourceStrings2.GetString(-49772361), description));
        return result;
    }
}
