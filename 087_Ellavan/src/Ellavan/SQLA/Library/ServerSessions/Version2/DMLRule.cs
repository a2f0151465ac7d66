/*
 * Represents one DML rule stored as attributes on a configuration node, with each property reading
 * or writing its attribute directly. On construction, missing attributes default to Exclude for
 * Type and "any" for the four name fields.
 */
using System;

using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.Configuration;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	public class DMLRule : IACNodeCompatible, IEquatable<DMLRule>, IDisposable
	{
		private IACNode node;

		public DMLRule(IACNode node)
		{
			this.node = node;
			InitializeIACNode();
		}

		/// <summary>
		/// Only absent attributes are set, so values already loaded from configuration are kept.
		/// </summary>
		private void InitializeIACNode()
		{
			if (node.CheckAttribute("Type") == null)
				node.SetAttribute("Type", (int)DMLRuleType.Exclude);
			if (node.CheckAttribute("ServerName") == null)
				node.SetAttribute("ServerName", "any");
			if (node.CheckAttribute("DatabaseName") == null)
				node.SetAttribute("DatabaseName", "any");
			if (node.CheckAttribute("TableName") == null)
				node.SetAttribute("TableName", "any");
			if (node.CheckAttribute("ColumnName") == null)
				node.SetAttribute("ColumnName", "any");
		}

		public DMLRuleType Type
		{
			get { return (DMLRuleType)node.GetAttributeInt32("Type"); }
			set { node.SetAttribute("Type", (int)value); }
		}

		public string ServerName
		{
			get { return node.GetAttributeString("ServerName"); }
			set { node.SetAttribute("ServerName", value); }
		}

		public string DatabaseName
		{
			get { return node.GetAttributeString("DatabaseName"); }
			set { node.SetAttribute("DatabaseName", value); }
		}

		public string TableName
		{
			get { return node.GetAttributeString("TableName"); }
			set { node.SetAttribute("TableName", value); }
		}

		public string ColumnName
		{
			get { return node.GetAttributeString("ColumnName"); }
			set { node.SetAttribute("ColumnName", value); }
		}

		/// <summary>
		/// The rule seeded by DMLConfig prints as "Exclude; %; master; %; %", because "any" in any
		/// letter case shows as "%".
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}; {1}; {2}; {3}; {4}",
				Type, FormatString(ServerName), FormatString(DatabaseName), FormatString(TableName), FormatString(ColumnName));
		}

		private static string FormatString(string name)
		{
			if (name.Equals("any", StringComparison.OrdinalIgnoreCase))
				return "%";
			return name;
		}

		public IACNode GetNode()
		{
			return node.CloneNode(true);
		}

		public bool Equals(DMLRule other)
		{
			// Compares ServerName, TableName and ColumnName with case-sensitive ordinal equality,
			// plus Type. DatabaseName takes no part, and a null other throws.
			return
				ServerName.Equals(other.ServerName)
				&& TableName.Equals(other.TableName)
				&& ColumnName.Equals(other.ColumnName)
				&& Type.Equals(other.Type)
				;
		}

		public void Dispose()
		{
			if (node != null)
				node.Dispose();
		}
	}
}
