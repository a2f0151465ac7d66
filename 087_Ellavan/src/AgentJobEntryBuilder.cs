/*
 * Builds a one-element list with a single tree node for the step branch of an agent job, naming it
 * from the given path and taking the database name out of the source text.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common;

sealed class AgentJobEntryBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string path, string jobID, string source)
    {
        var sqlPermissionSources = new List<TreeNode>();

        string database = TextUtilities.ExtractValue(source, ResourceStrings2.GetString(-49772424));
        // When extraction yields null or empty, the whole source string is used as the database
        // name.
        if (string.IsNullOrEmpty(database))
        {
            database = source;
        }

        sqlPermissionSources.Add(new TreeNode(DetailsType.SQLAgent_Job.ToString() + ResourceStrings2.GetString(-49772311) + DetailsType.SQLAgent_Job_Step.ToString() + ResourceStrings2.GetString(-49772311), path + ResourceStrings2.GetString(-49772411), ResourceStrings2.GetString(-49787764), ResourceStrings2.GetString(-49778665), ResourceStrings2.GetString(-49772361), database));

        return sqlPermissionSources;
    }

}
