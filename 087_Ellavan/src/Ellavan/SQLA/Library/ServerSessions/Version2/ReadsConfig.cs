/*
 * Builds read-auditing settings from a configuration node tree. ReadsConfig reads an enabled flag,
 * a command timeout and an optional rule-list child, and hands that child to ReadsRuleList.
 * ReadsRuleList fills separate include and exclude lists of ReadsRule entries from the child's own
 * children. Each constructor disposes the node it is given once loading ends, and nested children
 * are disposed as they are parsed, so every value must be read before construction returns. All
 * settings are fixed after construction because the setters are private.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	public class ReadsConfig
	{
		#region private members
		private bool _enabled;
		private ReadsRuleList _ruleList;
		private int _commandExecuteTimeoutInSeconds;
		#endregion

		#region construction
		/// <summary>
		/// A null node skips Load, so every setting keeps its field default: Enabled is false,
		/// RuleList is null and the timeout is 0, not the 60 that Load passes when it reads a real
		/// node.
		/// </summary>
		public ReadsConfig(IACNode node)
		{
			if (node == null)
				return;

			using (node)
			{
				Load(node);
			}
		}
		#endregion

		#region public interface
		public bool Enabled
		{
			get { return _enabled; }
		}
		private void SetEnabled(bool value)
		{
			_enabled = value;
		}

		public ReadsRuleList RuleList
		{
			get { return _ruleList; }
		}
		private void SetRuleList(ReadsRuleList value)
		{
			_ruleList = value;
		}

		public int CommandExecuteTimeoutInSeconds
		{
			get { return _commandExecuteTimeoutInSeconds; }
		}
		private void SetCommandExecuteTimeoutInSeconds(int value)
		{
			_commandExecuteTimeoutInSeconds = value;
		}
		#endregion

		#region private interface
		private void Load(IACNode node)
		{
			// Enabled is written only when the attribute exists, so a missing attribute leaves it
			// false.
			var enabled = node.CheckAttribute(SqlQuestStrings.IsEnabled);
			if (enabled != null)
				SetEnabled(enabled.GetBool());

			SetCommandExecuteTimeoutInSeconds(node.GetAttributeInt32(SqlQuestStrings.CommandExecuteTimeoutInSeconds, 60));

			var rulelistNode = node.CheckChildByName(SqlQuestStrings.RuleList);
			// Without a rule-list child, RuleList stays null, and callers must check it before
			// use.
			if (rulelistNode != null)
				SetRuleList(new ReadsRuleList(rulelistNode));
		}
		#endregion
	}

	public class ReadsRuleList
	{
		#region private members
		private bool _useExcludeRule;
		private readonly List<ReadsRule> _includeList = new List<ReadsRule>();
		private readonly List<ReadsRule> _excludeList = new List<ReadsRule>();
		#endregion
		#region construction
		public ReadsRuleList(IACNode node)
		{
			if (node == null)
				return;

			using (node)
			{
				Load(node);
			}
		}
		#endregion
		#region public interface
		public bool UseExclude
		{
			get { return _useExcludeRule; }
		}
		private void SetUseExclude(bool value)
		{
			_useExcludeRule = value;
		}

		public List<ReadsRule> IncludeList
		{
			get { return _includeList; }
		}
		public List<ReadsRule> ExcludeList
		{
			get { return _excludeList; }
		}
		#endregion
		#region private interface
		private void Load(IACNode node)
		{
			var use = node.CheckAttribute(SqlQuestStrings.UseExcludeRules);
			if (use != null)
				SetUseExclude(use.GetBool());

			// Exclude rules are parsed before include rules, each into its own list; UseExclude is
			// only stored here and does not decide which list gets filled.
			var exclude = node.CheckChildByName(SqlQuestStrings.ExcludeList);
			if (exclude != null)
				using (exclude)
					ParseRuleList(exclude, ExcludeList);

			var include = node.CheckChildByName(SqlQuestStrings.IncludeList);
			if (include != null)
				using (include)
					ParseRuleList(include, IncludeList);
		}
		private void ParseRuleList(IACNode node, List<ReadsRule> list)
		{
			// Each child is one rule and is disposed right after it is read. ParseRule returns
			// null only for a null child, so every non-null child adds a rule.
			foreach (var child in node.ChildrenDict.Values)
			{
				using (child)
				{
					var rule = ParseRule(child);
					if (rule != null)
						list.Add(rule);
				}
			}
		}
		private ReadsRule ParseRule(IACNode node)
		{
			if (node == null)
				return null;

			var rule = new ReadsRule();

			var server = node.CheckAttribute(SqlQuestStrings.Server);
			if (server != null)
				rule.Server = server.GetString();

			var db = node.CheckAttribute(SqlQuestStrings.DbName);
			if (db != null)
				rule.DbName = db.GetString();

			var schemaName = node.CheckAttribute(SqlQuestStrings.TableSchema);
			if (schemaName != null)
				rule.SchemaName = schemaName.GetString();

			var table = node.CheckAttribute(SqlQuestStrings.Table);
			if (table != null)
				rule.Table = table.GetString();

			return rule;
		}
		#endregion
	}

	public class ReadsRule
	{
		/// <summary>
		/// Any attribute missing from a rule node leaves the matching property null.
		/// </summary>
		public string Server { get; set; }
		public string DbName { get; set; }
		public string SchemaName { get; set; }
		public string Table { get; set; }
	}
}
