/*
 * Builds a single tree row for a database under an instance, choosing the row's kind by which of
 * two markers occurs later in the path.
 */
using System.Collections.Generic;

internal sealed class EntryBuilder : IRowQuery
{
	public List<TreeNode> QueryRows(string instanceName, string databaseName, string path)
	{
		string kind;
		List<TreeNode> rows = new List<TreeNode>();
		// An absent first marker has index -1, so it counts as earlier unless the second marker is
		// also absent, in which case the second kind is used.
		kind = path.LastIndexOf(ResourceStrings2.GetString(-49770510)) < path.LastIndexOf(ResourceStrings2.GetString(-49770559))
			? ResourceStrings2.GetString(-49770561)
			: ResourceStrings2.GetString(-49770537);
		rows.Add(new TreeNode(
			ResourceStrings2.GetString(-49803045) + databaseName + ResourceStrings2.GetString(-49782354),
			instanceName + ResourceStrings2.GetString(-49780101) + databaseName,
			databaseName,
			ResourceStrings2.GetString(-49782362),
			ResourceStrings2.GetString(-49772086),
			kind));
		return rows;
	}
}
