using System.Collections.Generic;
using System.Data.SqlClient;

/// <summary>
/// Builds the tree rows of one filtered-change object from its server, name and details text.
/// </summary>
internal interface IRowQuery
{
    List<TreeNode> QueryRows(string serverName, string objectName, string details);
}

/// <summary>
/// Reads the tree rows of the reader's current row.
/// </summary>
internal interface IRowReader
{
    List<TreeNode> ReadRows(SqlDataReader dataReader, string dbName);
}
