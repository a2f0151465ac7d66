/*
 * Returns a single tree node built from fixed resource strings plus objectID. Its database is
 * extracted from db by marker, or is db itself when extraction yields null or empty.
 */
using System.Collections.Generic;
using System.Data;

sealed class FallbackEntryBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string objectID, string objectViewID, string db)
    {
        var sqlPermissionSources = new List<TreeNode>();

        string database = TextUtilities.ExtractValue(db, ResourceStrings2.GetString(-49772424));
        if (string.IsNullOrEmpty(database))
        {
            database = db;
        }

        sqlPermissionSources.Add(new TreeNode(ResourceStrings2.GetString(-49772472), objectID + ResourceStrings2.GetString(-49772458), ResourceStrings2.GetString(-49787764), ResourceStrings2.GetString(-49776714), ResourceStrings2.GetString(-49772086), database));

        return sqlPermissionSources;
    }

}
