/*
 * Four IRowQuery builders each turn one object's details into a list holding exactly one TreeNode.
 * ObjectEntryCollector picks the builder by object type. Both role builders and
 * DatabaseRoleEntryBuilder pass the details text through TextUtilities.ExtractValue with a
 * resource key. AssemblyEntryBuilder uses dbName in the caption and passes details on unchanged.
 */
using System.Collections.Generic;

internal sealed class ServerRoleEntryBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string dbName, string objectName, string details)
    {
        List<TreeNode> rows = new List<TreeNode>();
        // The details arrive already passed through TextUtilities.CleanText by
        // ObjectEntryCollector, so ExtractValue works on cleaned text.
        string roleName = TextUtilities.ExtractValue(details, ResourceStrings2.GetString(-49772216));
        // The second argument joins dbName and roleName with a resource separator, so the same
        // role name in two databases yields two different values.
        rows.Add(new TreeNode(ResourceStrings2.GetString(-49772481) + roleName + ResourceStrings2.GetString(-49782354),
            dbName + ResourceStrings2.GetString(-49777027) + roleName, roleName,
            ResourceStrings2.GetString(-49776973), ResourceStrings2.GetString(-49772086)));
        return rows;
    }
}
internal sealed class DatabaseRoleEntryBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string dbName, string objectName, string details)
    {
        List<TreeNode> rows = new List<TreeNode>();
        // The extracted value goes in as the last constructor argument rather than into the
        // caption, which here is a fixed resource string.
        string value = TextUtilities.ExtractValue(details, ResourceStrings2.GetString(-49772424));
        rows.Add(new TreeNode(ResourceStrings2.GetString(-49772472), dbName + ResourceStrings2.GetString(-49772458),
            ResourceStrings2.GetString(-49787764), ResourceStrings2.GetString(-49776714),
            ResourceStrings2.GetString(-49772361), value));
        return rows;
    }
}
internal sealed class AssemblyEntryBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string dbName, string objectName, string details)
    {
        List<TreeNode> rows = new List<TreeNode>();
        string caption = ResourceStrings2.GetString(-49772370) + dbName + ResourceStrings2.GetString(-49782354);
        rows.Add(new TreeNode(caption, dbName, dbName,
            ResourceStrings2.GetString(-49780853), ResourceStrings2.GetString(-49772086), details));
        return rows;
    }
}
internal sealed class ServerRoleEntryBuilderAlt : IRowQuery
{
    public List<TreeNode> QueryRows(string dbName, string objectName, string details)
    {
        List<TreeNode> rows = new List<TreeNode>();
        // This differs from ServerRoleEntryBuilder only in the ExtractValue key and the last
        // TreeNode argument; the caption and path are built the same way.
        string roleName = TextUtilities.ExtractValue(details, ResourceStrings2.GetString(-49772351));
        rows.Add(new TreeNode(ResourceStrings2.GetString(-49772481) + roleName + ResourceStrings2.GetString(-49782354),
            dbName + ResourceStrings2.GetString(-49777027) + roleName, roleName,
            ResourceStrings2.GetString(-49776973), ResourceStrings2.GetString(-49772444)));
        return rows;
    }
}
