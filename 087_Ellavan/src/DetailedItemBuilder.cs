/*
 * Turns one item's text into two TreeNode rows. The first row's description is a value taken from
 * the text, or the whole text when that value is null or empty. The second row is built from
 * another value taken from the text, which appears in its label, its key and its own field.
 */
using System.Collections.Generic;

internal sealed class DetailedItemBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string name, string context, string text)
    {
        List<TreeNode> result = new List<TreeNode>();
        string description = TextUtilities.ExtractValue(text, ResourceStrings2.GetString(-49772424));
        if (string.IsNullOrEmpty(description))
        {
            description = text;
        }
        result.Add(new TreeNode(ResourceStrings2.GetString(-49772472), name + ResourceStrings2.GetString(-49772458), ResourceStrings2.GetString(-49787764), ResourceStrings2.GetString(-49776714), ResourceStrings2.GetString(-49772086), description));
        // This value has no fallback, so the second row is still added when nothing is extracted,
        // with empty text in its label and key.
        string value = TextUtilities.ExtractValue(text, ResourceStrings2.GetString(-49772216));
        result.Add(new TreeNode(ResourceStrings2.GetString(-49772481) + value + ResourceStrings2.GetString(-49782354), name + ResourceStrings2.GetString(-49777027) + value,
            value, ResourceStrings2.GetString(-49776973), ResourceStrings2.GetString(-49772444)));
        return result;
    }
}
