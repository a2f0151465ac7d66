/*
 * Builds two tree nodes for one agent job step. Both carry the same id, name and category, all
 * built around the step ID taken from jobStepID, and they differ only in the tooltip resource.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common;

sealed class AgentJobStepEntryBuilder : IRowQuery
{
    public List<TreeNode> QueryRows(string path, string jobID, string jobStepID)
    {
        var sqlPermissionSources = new List<TreeNode>();

        string stepID = TextUtilities.ExtractValue(jobStepID, ResourceStrings2.GetString(-49772516));
        // Unlike the job builder, there is no fallback here. If extraction finds nothing, stepID
        // and database keep whatever ExtractValue returned, and the node ids and names are still
        // built from them.
        string database = TextUtilities.ExtractValue(jobStepID, ResourceStrings2.GetString(-49772424));

        sqlPermissionSources.Add(new TreeNode(DetailsType.SQLAgent_Job.ToString() + ResourceStrings2.GetString(-49772311) + DetailsType.SQLAgent_Job_Step.ToString() + ResourceStrings2.GetString(-49782314) + stepID + ResourceStrings2.GetString(-49782354), path + ResourceStrings2.GetString(-49772317) + stepID, stepID, ResourceStrings2.GetString(-49778665), ResourceStrings2.GetString(-49772444), database));
        sqlPermissionSources.Add(new TreeNode(DetailsType.SQLAgent_Job.ToString() + ResourceStrings2.GetString(-49772311) + DetailsType.SQLAgent_Job_Step.ToString() + ResourceStrings2.GetString(-49782314) + stepID + ResourceStrings2.GetString(-49782354), path + ResourceStrings2.GetString(-49772317) + stepID, stepID, ResourceStrings2.GetString(-49778665), ResourceStrings2.GetString(-49772086), database));

        return sqlPermissionSources;
    }

}
