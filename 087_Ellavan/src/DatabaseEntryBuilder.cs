/*
 * Builds tree nodes for a database and, when a table can be extracted from db, for that table as
 * well. One database node is always added, plus three more when there is a table.
 */
using System;
using System.Collections.Generic;
using System.Data;

sealed class DatabaseEntryBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string objectID, string ODBTableID, string db)
    {
        var sqlPermissionSources = new List<TreeNode>();

        // The database name is extracted with the literal "[" marker; if that gives null or empty,
        // the raw db string is used whole.
        string database = TextUtilities.ExtractValue(db, @"[");
        if (string.IsNullOrEmpty(database))
        {
            database = db;
        }

        sqlPermissionSources.Add(new TreeNode(ResourceStrings2.GetString(-49770634), objectID + ResourceStrings2.GetString(-49770671), ResourceStrings2.GetString(-49787764), ResourceStrings2.GetString(-49776973), ResourceStrings2.GetString(-49772086), database));


        // The table is extracted from the same raw db string with the "." marker. An empty result
        // leaves only the first node, so the list holds either one or four entries.
        string table = TextUtilities.ExtractValue(db, @".");
        if (!String.IsNullOrEmpty(table))
        {
            sqlPermissionSources.Add(new TreeNode(ResourceStrings2.GetString(-49772481) + table + ResourceStrings2.GetString(-49782354), objectID + ResourceStrings2.GetString(-49777027) + table, table, ResourceStrings2.GetString(-49776973), ResourceStrings2.GetString(-49772444), database));
            sqlPermissionSources.Add(new TreeNode(ResourceStrings2.GetString(-49770634), objectID + ResourceStrings2.GetString(-49770671), ResourceStrings2.GetString(-49787764), ResourceStrings2.GetString(-49776973), ResourceStrings2.GetString(-49772361), database));
            sqlPermissionSources.Add(new TreeNode(ResourceStrings2.GetString(-49772472), objectID + ResourceStrings2.GetString(-49772458), ResourceStrings2.GetString(-49787764), ResourceStrings2.GetString(-49776714), ResourceStrings2.GetString(-49772086), database));
        }

        return sqlPermissionSources;
    }

}
