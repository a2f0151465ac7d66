/*
 * Returns one tree node whose id, name and category are built around sysServerID. The path is
 * extended by sysServerID, and the caller's database is passed through unchanged.
 */
using System.Collections.Generic;
using System.Data;

sealed class ProcedureEntryBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string path, string sysServerID, string database)
    {
        var sqlPermissionSources = new List<TreeNode>();

        sqlPermissionSources.Add(new TreeNode(ResourceStrings2.GetString(-49803045) + sysServerID + ResourceStrings2.GetString(-49782354), path + ResourceStrings2.GetString(-49780101) + sysServerID + ResourceStrings2.GetString(-49770617), sysServerID, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49770594), database));

        return sqlPermissionSources;
    }

}
