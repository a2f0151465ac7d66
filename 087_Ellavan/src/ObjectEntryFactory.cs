/*
 * Builds tree nodes for one object from a text record. It pulls a kind, a name and two description
 * values out of the record with ExtractValue. The kind selects one of two node layouts, each
 * combining server, database and object name. When the kind matches neither, a database-level node
 * is built, unless the uppercased record contains a given marker. The returned list holds one node
 * or none.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Builds tree entries for a database object described by a text record.
/// </summary>
internal sealed class ObjectEntryFactory : IRowQuery
{
    #region Public Methods
    public List<TreeNode> QueryRows(string server, string database, string data)
    {
        List<TreeNode> list = new List<TreeNode>();
        // The description joins two values extracted from the record and is shared by every
        // branch.
        string description = ResourceStrings2.GetString(-49770899)
            + TextUtilities.ExtractValue(data, ResourceStrings2.GetString(-49772216))
            + ResourceStrings2.GetString(-49800377)
            + TextUtilities.ExtractValue(data, ResourceStrings2.GetString(-49772194));
        string objectKind = TextUtilities.ExtractValue(data, ResourceStrings2.GetString(-49772241));
        string objectName = TextUtilities.ExtractValue(data, ResourceStrings2.GetString(-49772229));
        // The kind comparison ignores case. The third branch is reached only when neither kind
        // matches.
        if (objectKind.Equals(ResourceStrings2.GetString(-49772281), StringComparison.OrdinalIgnoreCase))
        {
            list.Add(new TreeNode(
                ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49772264) + objectName + ResourceStrings2.GetString(-49782354),
                server + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49772053) + objectName + ResourceStrings2.GetString(-49802220),
                objectName,
                ResourceStrings2.GetString(-49772043),
                ResourceStrings2.GetString(-49772086),
                description));
        }
        else if (objectKind.Equals(ResourceStrings2.GetString(-49772069), StringComparison.OrdinalIgnoreCase))
        {
            list.Add(new TreeNode(
                ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49772114) + objectName + ResourceStrings2.GetString(-49782354),
                server + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778798) + objectName,
                objectName,
                ResourceStrings2.GetString(-49779127),
                ResourceStrings2.GetString(-49772086),
                description));
        }
        else if (!data.ToUpper().Contains(ResourceStrings2.GetString(-49772104)))
        {
            list.Add(new TreeNode(
                ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354),
                server + ResourceStrings2.GetString(-49780101) + database,
                database,
                ResourceStrings2.GetString(-49782362),
                ResourceStrings2.GetString(-49772086),
                description));
        }
        // Empty when the kind matches neither branch and the marker is present.
        return list;
    }
    #endregion
}
