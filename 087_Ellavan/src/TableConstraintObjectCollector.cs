/*
 * Collects table-constraint snapshot details for one database by running two commands in turn and
 * yielding one detail per row not on the omit list. Both passes share EnumerateConstraints, which
 * builds each row's path from the server, database, schema, table and constraint name, checks it
 * against the omit list, then fills the remaining fields. Enumeration is lazy, so each command
 * runs only when the caller iterates that far, and stopping early disposes the open reader and
 * command.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class TableConstraintObjectCollector : SqlObjectCollectorBase
{
	public TableConstraintObjectCollector(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
	    : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
	{
	}

	/// <summary>
	/// This is the type key the base class uses for these snapshots, taken from a resource string.
	/// </summary>
	protected override string GetSnapshotObjectType()
	{
		return ResourceStrings2.GetString(-49779620);
	}

	protected override IEnumerable<Detail> EnumerateDetails()
	{
		// The name prefix starts equal to the path prefix and is passed by value, so overwriting
		// it for each row inside EnumerateConstraints leaves the second pass starting from the
		// original value.
		string pathPrefix = this.ServerName + ResourceStrings2.GetString(-49780101) + this.databaseName + ResourceStrings2.GetString(-49779976);
		string namePrefix = pathPrefix;
		using (IDbCommand command = this.CommandRepository.GetTableConstraints(this.databaseName))
		{
			foreach (DBTableConstraintsDetail detail in this.EnumerateConstraints(command, namePrefix, pathPrefix))
			{
				yield return detail;
			}
		}
		// The second command runs only after the first reader has been read to the end and
		// disposed, so at most one reader is open at a time.
		using (IDbCommand command = this.CommandRepository.GetTableCheckConstraints(this.databaseName))
		{
			foreach (DBTableConstraintsDetail detail in this.EnumerateConstraints(command, namePrefix, pathPrefix))
			{
				yield return detail;
			}
		}
	}

	private IEnumerable<DBTableConstraintsDetail> EnumerateConstraints(IDbCommand command, string namePrefix, string pathPrefix)
	{
		using (IDataReader reader = command.ExecuteReader(CommandBehavior.Default))
		{
			while (reader.Read())
			{
				DBTableConstraintsDetail dbtableConstraintsDetail = new DBTableConstraintsDetail();
				dbtableConstraintsDetail.server = this.ServerName;
				dbtableConstraintsDetail.db = this.databaseName;
				// Columns read with ToString become strings, and a database null becomes an empty
				// string.
				dbtableConstraintsDetail.name = reader[ResourceStrings2.GetString(-49805617)].ToString();
				dbtableConstraintsDetail.object_id = reader[ResourceStrings2.GetString(-49805587)].ToString();
				dbtableConstraintsDetail.table_object_id = reader[ResourceStrings2.GetString(-49779213)].ToString();
				dbtableConstraintsDetail.table_name = reader[ResourceStrings2.GetString(-49780023)].ToString();
				dbtableConstraintsDetail.schema_name = reader[ResourceStrings2.GetString(-49805571)].ToString();
				// The path is built as prefix, schema, separator, table, separator, constraint
				// name; for example, schema S, table T and constraint C give prefix + S + sep + T
				// + sep + C.
				namePrefix = string.Concat(new string[]
				{
					pathPrefix,
					dbtableConstraintsDetail.schema_name,
					ResourceStrings2.GetString(-49801193),
					dbtableConstraintsDetail.table_name,
					ResourceStrings2.GetString(-49779240),
					dbtableConstraintsDetail.name
				});
				// Omitted rows are skipped before the remaining columns are read, so they yield
				// nothing.
				if (this.IsOmitted(namePrefix))
				{
					continue;
				}
				dbtableConstraintsDetail.path = namePrefix;
				// Dates go through DateConverter rather than ToString, so their format follows
				// that helper.
				dbtableConstraintsDetail.create_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49779810)]);
				dbtableConstraintsDetail.modify_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49776675)]);
				dbtableConstraintsDetail.is_ms_shipped = reader[ResourceStrings2.GetString(-49779292)].ToString();
				dbtableConstraintsDetail.is_published = reader[ResourceStrings2.GetString(-49779280)].ToString();
				dbtableConstraintsDetail.is_schema_published = reader[ResourceStrings2.GetString(-49779299)].ToString();
				dbtableConstraintsDetail.definition = reader[ResourceStrings2.GetString(-49779609)].ToString();
				dbtableConstraintsDetail.is_system_name = reader[ResourceStrings2.GetString(-49779594)].ToString();
				yield return dbtableConstraintsDetail;
			}
		}
	}
}
