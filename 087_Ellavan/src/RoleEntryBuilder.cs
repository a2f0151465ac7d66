/*
 * Returns a list holding exactly one tree node for the given server instance, with a path taken
 * from the active node.
 */
using System.Collections.Generic;

sealed class RoleEntryBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string serverInstance, string strClusterName, string activeNode)
    {
        string acPath = null;
        List<TreeNode> acl = new List<TreeNode>();
        // If a value can be extracted from activeNode, it becomes the node's last argument; if the
        // extraction is null or empty, the whole activeNode string is used instead.
        string activeNodeAC = TextUtilities.ExtractValue(activeNode, ResourceStrings2.GetString(-49772424));
        if (!string.IsNullOrEmpty(activeNodeAC))
            acPath = activeNodeAC;
        else
            acPath = activeNode;
        acl.Add(new TreeNode(ResourceStrings2.GetString(-49772472), serverInstance + ResourceStrings2.GetString(-49772458), ResourceStrings2.GetString(-49787764), ResourceStrings2.GetString(-49776714), ResourceStrings2.GetString(-49772086), acPath));
        return acl;
    }
}
