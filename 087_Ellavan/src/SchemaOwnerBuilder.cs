using System.Collections.Generic;

/// <summary>
/// Builds the tree row of a schema whose owner changed: the schema under its database, with the
/// new owner from the details text as its target.
/// </summary>
internal sealed class SchemaOwnerBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string serverName, string objectName, string details)
    {
        string owner = TextUtilities.ExtractValue(details, "Owner");
        var rows = new List<TreeNode>();
        rows.Add(new TreeNode(
            "Schemas\\" + objectName,
            serverName + "\\Schemas\\" + objectName,
            objectName,
            "Schema",
            "Owner",
            string.IsNullOrEmpty(owner) ? details : owner));
        return rows;
    }
}
