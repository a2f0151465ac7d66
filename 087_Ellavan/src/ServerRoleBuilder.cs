/*
 * Turns one object's property text into at most one tree node, choosing the node's shape from a
 * target-type value extracted from those properties. The first two cases nest the target name
 * under the object name in both display text and path, and the last case describes the object
 * alone. Every node gets the same description, built once before the branch.
 */
using System;
using System.Collections.Generic;

internal sealed class ServerRoleBuilder : IRowQuery
{
	public List<TreeNode> QueryRows(string serverName, string objectName, string properties)
	{
		List<TreeNode> nodes = new List<TreeNode>();
		// The description is computed before the branch so all three node shapes share it.
		string description = ResourceStrings2.GetString(-49770735) + TextUtilities.ExtractValue(properties, ResourceStrings2.GetString(-49772216));
		string targetType = TextUtilities.ExtractValue(properties, ResourceStrings2.GetString(-49772241));
		string targetName = TextUtilities.ExtractValue(properties, ResourceStrings2.GetString(-49772229));
		// The match ignores case; an unmatched type falls through to the next test.
		if (targetType.Equals(ResourceStrings2.GetString(-49772281), StringComparison.OrdinalIgnoreCase))
		{
			nodes.Add(new TreeNode(ResourceStrings2.GetString(-49803045) + objectName + ResourceStrings2.GetString(-49772264) + targetName + ResourceStrings2.GetString(-49782354), serverName + ResourceStrings2.GetString(-49780101) + objectName + ResourceStrings2.GetString(-49772053) + targetName + ResourceStrings2.GetString(-49802220), targetName, ResourceStrings2.GetString(-49772043), ResourceStrings2.GetString(-49772086), description));
		}
		else if (targetType.Equals(ResourceStrings2.GetString(-49772069), StringComparison.OrdinalIgnoreCase))
		{
			// This differs from the first branch only in its separators and the kind argument, and
			// its path has no trailing suffix.
			nodes.Add(new TreeNode(ResourceStrings2.GetString(-49803045) + objectName + ResourceStrings2.GetString(-49772114) + targetName + ResourceStrings2.GetString(-49782354), serverName + ResourceStrings2.GetString(-49780101) + objectName + ResourceStrings2.GetString(-49778798) + targetName, targetName, ResourceStrings2.GetString(-49779127), ResourceStrings2.GetString(-49772086), description));
		}
		else if (!properties.ToUpper().Contains(ResourceStrings2.GetString(-49772104)))
		{
			nodes.Add(new TreeNode(ResourceStrings2.GetString(-49803045) + objectName + ResourceStrings2.GetString(-49782354), serverName + ResourceStrings2.GetString(-49780101) + objectName, objectName, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49772086), description));
		}
		// When no branch adds a node the caller gets an empty list, not null.
		return nodes;
	}
}
