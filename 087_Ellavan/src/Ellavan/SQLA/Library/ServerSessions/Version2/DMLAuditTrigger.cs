/*
 * Builds the text of a DML audit trigger script for one table by filling SQL templates held in
 * resources. GetCreateScript first turns the primary keys into parameter and select fragments. It
 * then builds insert, delete and update sections for each audited column and appends closing
 * statements chosen by the row limit. Last, it formats all of this into one outer template,
 * together with table and schema names at several escaping levels and the omit include and exclude
 * filters. The escape helpers double single quotes once per nesting level, so names survive being
 * embedded in quoted SQL strings.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Ellavan.SQLA.Helper.CS.Configuration;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	[Serializable]
	public class DMLAuditTrigger
	{
		private string m_DatabaseName = string.Empty;
		private string m_TableName = string.Empty;
		private string m_TableSchemaName = string.Empty;
		private List<string> m_PKeys = new List<string>();

		private List<DMLAuditColumn> m_AuditColumns = new List<DMLAuditColumn>();

		public DMLAuditTrigger(string databaseName, string tableSchemaName, string tableName)
		{
			this.DatabaseName = databaseName;
			this.TableSchemaName = tableSchemaName;
			this.TableName = tableName;
		}

		private static readonly char IndentChar = ' ';

		public string Name
		{
			// Uses the raw, unescaped schema and table names in the same template that
			// GetCreateScript fills with escaped names for escapedSchemaTable.
			get { return string.Format(ResourceStrings.ResourceText14(), TableSchemaName, TableName); }
		}

		public string DatabaseName
		{
			get { return m_DatabaseName; }
			set { m_DatabaseName = value; }
		}

		public string TableName
		{
			get { return m_TableName; }
			set { m_TableName = value; }
		}

		public string TableSchemaName
		{
			get { return m_TableSchemaName; }
			set { m_TableSchemaName = value; }
		}

		public List<string> PKeys
		{
			get { return m_PKeys; }
			set { m_PKeys = value; }
		}

		public List<DMLAuditColumn> AuditColumns
		{
			get { return m_AuditColumns; }
			set { m_AuditColumns = value; }
		}

		/// <summary>
		/// Only Row10, Row100 and Row1000 map to a fragment; every other value yields an empty
		/// string.
		/// </summary>
		private string GetProcWithStatus(DMLAuditMaximumRows x)
		{
			string result = string.Empty;
			switch (x)
			{
				case DMLAuditMaximumRows.Row10:
					result = ResourceStrings2.GetString(-49760411);
					break;
				case DMLAuditMaximumRows.Row100:
					result = ResourceStrings2.GetString(-49760392);
					break;
				case DMLAuditMaximumRows.Row1000:
					result = ResourceStrings2.GetString(-49760434);
					break;
			}
			return result;
		}

		/// <summary>
		/// Uses the same mapping shape as GetProcWithStatus; an empty result makes GetCreateScript
		/// skip the statement appended after the column sections.
		/// </summary>
		private string GetProcWithStatement(DMLAuditMaximumRows x)
		{
			string result = string.Empty;
			switch (x)
			{
				case DMLAuditMaximumRows.Row10:
					result = ResourceStrings2.GetString(-49777569);
					break;
				case DMLAuditMaximumRows.Row100:
					result = ResourceStrings2.GetString(-49760417);
					break;
				case DMLAuditMaximumRows.Row1000:
					result = ResourceStrings2.GetString(-49760431);
					break;
			}
			return result;
		}

		/// <summary>
		/// omits must not be null, since its flags are read without a check. With no primary keys,
		/// the update section gets nothing from the columns and is replaced by a fixed template.
		/// </summary>
		public string GetCreateScript(DMLAuditMaximumRows maxRows, OmitInfoList omits, bool useTriggerOmit)
		{
			string pkName, pkSelect;
			string ins = string.Empty;
			string del = string.Empty;
			string upd = string.Empty;
			pkName = string.Empty;
			pkSelect = string.Empty;
			string sprocStatus = GetProcWithStatus(maxRows);
			string sprocStatement = GetProcWithStatement(maxRows);
			string createProcMaxRows = string.Empty;

			string pkUpdate;

			foreach (string pk in PKeys)
			{
				// The key is quote-escaped at level 2 for doubly nested literals, so O'Id becomes
				// O''''Id. The variable form below uses level 1 with the column-name replacement.
				string pkNameStr = EscapeString(pk, 2);

				pkUpdate = EscapeColumnName(pk, 1);

				pkName = pkName + string.Format(ResourceStrings2.GetString(-49760470), pkNameStr, pkUpdate)
					+ ResourceStrings2.GetString(-49760487);

				pkSelect = pkSelect + string.Format(ResourceStrings2.GetString(-49760280), pkNameStr, pkUpdate)
					+ ResourceStrings2.GetString(-49760487);

				// Adds one varchar(MAX) parameter per key, each ending in a comma; only the update
				// template receives this list.
				createProcMaxRows += $@"@{pkUpdate} varchar(MAX),";
			}

			// With no keys, insert and delete get a fixed placeholder parameter. Otherwise 10
			// characters are cut from the end to drop the separator appended after the final key,
			// so that separator's length must match this count.
			pkName = string.IsNullOrEmpty(pkName) ? "@PrimeryKeyField varchar(MAX)," : pkName.Remove(pkName.Length - 10);

			if (!string.IsNullOrEmpty(pkSelect))
			{
				// Applies the same 10-character trim to the select list; an empty list stays
				// empty.
				pkSelect = pkSelect.Remove(pkSelect.Length - 10);
			}

			// create scripts for each column
			foreach (DMLAuditColumn column in AuditColumns)
			{
				string columnName = column.Name;
				string columnNameStr = EscapeString(columnName, 2);

				string columnNameForVariable = EscapeColumnName(columnName, 1);

				ins += string.Format(ResourceStrings.ResourceText15(),
					columnNameStr, columnNameForVariable, pkName, sprocStatus, column.Expression);

				del += string.Format(ResourceStrings.ResourceText08(),
					columnNameStr, columnNameForVariable, pkName, sprocStatus, column.Expression);

				// Update fragments need the key select list, so they are built only when keys
				// exist.
				if (PKeys.Count > 0)
				{
					upd += string.Format(ResourceStrings.ResourceText13(),
						columnNameStr, columnNameForVariable, pkSelect, sprocStatus, createProcMaxRows, column.Expression);
				}
			}

			if (PKeys.Count == 0)
			{
				upd = ResourceStrings.ResourceText12();
			}

			// Appends the row-limit statement once per section, after all column fragments; a
			// keyless update section already holds its fixed template and gets nothing more.
			if (!string.IsNullOrEmpty(sprocStatement))
			{
				ins += string.Format(ResourceStrings.ResourceText09(), sprocStatement);

				del += string.Format(ResourceStrings.ResourceText09(), sprocStatement);

				if (PKeys.Count > 0)
				{
					upd += string.Format(ResourceStrings.ResourceText10(), sprocStatement);
				}
			}
			else if (PKeys.Count > 0)
			{
				// Without a row-limit statement, a keyed update section still gets its own fixed
				// ending, while insert and delete get none.
				upd += ResourceStrings.ResourceText11();
			}

			string tableName = TableName;
			// Level 0 applies only the column-name replacement with no quote doubling, level 1
			// adds doubling for variable names, and EscapeString at level 2 gives the quoted
			// literal.
			string escapedTableName = EscapeColumnName(tableName, 0);
			string quotedTableName = EscapeString(tableName, 2);
			string variableTableName = EscapeColumnName(tableName, 1);

			string tableSchemaName = TableSchemaName;
			string escapedTableSchemaName = EscapeColumnName(tableSchemaName, 0);
			string quotedTableSchemaName = EscapeString(tableSchemaName, 2);
			string variableTableSchemaName = EscapeColumnName(tableSchemaName, 1);

			string escapedName = Name;

			string escapedSchemaTable = string.Format(ResourceStrings.ResourceText14(), escapedTableSchemaName, escapedTableName);
			string variableSchemaTable = string.Format(ResourceStrings.ResourceText14(), variableTableSchemaName, variableTableName);

			// The argument order is fixed, from the trigger name at index 0 to the variable schema
			// name at index 15. The two omit flags become 1 only when both the omit setting and
			// useTriggerOmit are on, matching the include and exclude helpers, which otherwise
			// return empty.
			return string.Format(ResourceStrings.ResourceText05(),
				escapedName,
				quotedTableName,
				ins,
				del,
				upd,
				ResourceStrings.ResourceText07(),
				quotedTableSchemaName,
				DatabaseName,
				GetBool(omits.UseInclude && useTriggerOmit),
				GetBool(omits.UseExclude && useTriggerOmit),
				GetIncludeString(omits, useTriggerOmit),
				GetExcludeString(omits, useTriggerOmit),
				variableSchemaTable,
				escapedSchemaTable,
				variableTableName,
				variableTableSchemaName);
		}

		private static string GetIncludeString(OmitInfoList omits, bool useTriggerOmit)
		{
			if (!omits.UseInclude || !useTriggerOmit)
				return string.Empty;
			return GetMustIncludeString(omits.IncludeList[OmitActionType.Dml], 6, true);
		}

		private static string GetExcludeString(OmitInfoList omits, bool useTriggerOmit)
		{
			if (!omits.UseExclude || !useTriggerOmit)
				return string.Empty;
			return GetMustIncludeString(omits.ExcludeList[OmitActionType.Dml], 10, false);
		}

		/// <summary>
		/// Emits two lines per omit value: a who/workstation/application match built from resource
		/// fragments, with each value passed through EscapeSafe, then an "and 1" or "and 0" line
		/// from isSkip. Include lists pass a 6-space indent and true; exclude lists pass 10 and
		/// false. An empty list yields an empty string.
		/// </summary>
		private static string GetMustIncludeString(List<IOmitValue> list, int before, bool isSkip)
		{
			var result = new StringBuilder();
			var whitespace = new string(IndentChar, before);
			foreach (IOmitValue value in list)
			{
				result.AppendLine(whitespace
						+ ResourceStrings2.GetString(-49760324) + EscapeSafe(value.Who)
						+ ResourceStrings2.GetString(-49760384) + EscapeSafe(value.Workstation)
						+ ResourceStrings2.GetString(-49760668) + EscapeSafe(value.Application)
						+ ResourceStrings2.GetString(-49760695));
				result.AppendLine($"{whitespace} and {GetBool(isSkip)}");
			}
			return result.ToString();
		}

		private static string EscapeColumnName(string source, int level)
		{
			// Null or empty names pass through unchanged; otherwise a resource-defined replacement
			// runs before quote escaping.
			if (string.IsNullOrEmpty(source))
				return source;
			return EscapeString(source.Replace(ResourceStrings2.GetString(-49802220), ResourceStrings2.GetString(-49788655)), level);
		}

		private static string EscapeString(string source, int level)
		{
			if (string.IsNullOrEmpty(source) || level == 0)
				return source;
			// Each single quote becomes 2 × level quotes: level 1 turns a'b into a''b, level 2
			// into a''''b, and level 0 leaves the text as is.
			return source.Replace("'", new string('\'', 2 * level));
		}

		private static string EscapeSafe(string source)
		{
			// Null or empty input gives an empty string. The replacements run in order, each on
			// the previous result, so '*' becomes '%' after the first two substitutions and before
			// the last two.
			if (string.IsNullOrEmpty(source))
				return string.Empty;
			return source.Replace(ResourceStrings2.GetString(-49797470), ResourceStrings2.GetString(-49760732))
				.Replace(ResourceStrings2.GetString(-49760706), ResourceStrings2.GetString(-49760714))
				.Replace('*', '%')
				.Replace(ResourceStrings2.GetString(-49799238), ResourceStrings2.GetString(-49760760))
				.Replace("'", ResourceStrings2.GetString(-49760766));
		}

		private static string GetBool(bool val)
		{
			return val ? "1" : "0";
		}
	}
}
