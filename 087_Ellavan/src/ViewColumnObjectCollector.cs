/*
 * Builds snapshot records for the view columns that a repository query returns for one database,
 * skipping any whose path matches the omit list. EnumerateDetails reads one row per column and
 * fills a DBViewColumnDetail from it. It then fills in more fields through helper queries for the
 * type name, computed text, full-text flag, XML schema namespace, default constraint and rule
 * before yielding the record. Every helper opens and disposes its own command from
 * CommandRepository against the same databaseName.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Helper.CS;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

/// <summary>
/// Supplies the snapshot object type and the per-column details that SqlObjectCollectorBase works
/// with.
/// </summary>
internal sealed class ViewColumnObjectCollector : SqlObjectCollectorBase
{
	public ViewColumnObjectCollector(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
	    : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
	{
	}

	protected override string GetSnapshotObjectType() => ResourceStrings2.GetString(-49782068);

	/// <summary>
	/// This is a lazy iterator, so the query runs only when enumeration starts. The reader stays
	/// open until the caller finishes enumerating or disposes the enumerator, which also disposes
	/// the command and reader.
	/// </summary>
	protected override IEnumerable<Detail> EnumerateDetails()
	{
		string serv = ServerName;
		string db = databaseName;
		// The path prefix is made of the server, the database and fixed separators. Each column
		// path below extends this prefix.
		string fullViewsPathPrexix = string.Concat(serv, ResourceStrings2.GetString(-49780101), db, ResourceStrings2.GetString(-49782257));
		string path = fullViewsPathPrexix;
		// If the prefix itself is omitted, the whole database is skipped and no query is run.
		if (IsOmitted(path))
		{
			yield break;
		}
		using (IDbCommand comm = CommandRepository.GetDBViewColumns(databaseName))
		using (IDataReader osr = comm.ExecuteReader(CommandBehavior.Default))
		{
			while (osr.Read())
			{
				DBViewColumnDetail dBViewColumnDetail = new DBViewColumnDetail();
				dBViewColumnDetail.server = serv;
				dBViewColumnDetail.db = db;
				dBViewColumnDetail.name = osr[ResourceStrings2.GetString(-49805617)].ToString();
				dBViewColumnDetail.view_object_id = osr[ResourceStrings2.GetString(-49805587)].ToString();
				dBViewColumnDetail.view_name = osr[ResourceStrings2.GetString(-49782020)].ToString();
				dBViewColumnDetail.schema_name = osr[ResourceStrings2.GetString(-49805571)].ToString();
				// The column path is the prefix plus the schema, view and column names, joined by
				// separators.
				path = string.Concat(fullViewsPathPrexix, dBViewColumnDetail.schema_name, ResourceStrings2.GetString(-49801193), dBViewColumnDetail.view_name, ResourceStrings2.GetString(-49780008), dBViewColumnDetail.name);
				// An omitted column is skipped before its remaining fields are read and before any
				// helper query runs for it.
				if (IsOmitted(path))
				{
					continue;
				}
				dBViewColumnDetail.path = path;
				dBViewColumnDetail.column_id = osr[ResourceStrings2.GetString(-49780056)].ToString();
				dBViewColumnDetail.system_type = osr[ResourceStrings2.GetString(-49780040)].ToString();
				dBViewColumnDetail.max_length = osr[ResourceStrings2.GetString(-49780089)].ToString();
				dBViewColumnDetail.precision = osr[ResourceStrings2.GetString(-49780074)].ToString();
				dBViewColumnDetail.scale = osr[ResourceStrings2.GetString(-49780378)].ToString();
				dBViewColumnDetail.collation_name = osr[ResourceStrings2.GetString(-49780358)].ToString();
				dBViewColumnDetail.is_nullable = osr[ResourceStrings2.GetString(-49780415)].ToString();
				dBViewColumnDetail.is_ansi_padded = osr[ResourceStrings2.GetString(-49780397)].ToString();
				dBViewColumnDetail.is_computed = DateConverter.EqualsLiteralText(osr[ResourceStrings2.GetString(-49780418)].ToString());
				dBViewColumnDetail.xml_collection_id = osr[ResourceStrings2.GetString(-49780451)].ToString();
				// These two values are not stored on the record. They are passed to FillRule and
				// FillDefaultConstraint as lookup keys.
				string dataType = osr[ResourceStrings2.GetString(-49780251)].ToString();
				string defaultConstraint = osr[ResourceStrings2.GetString(-49780240)].ToString();
				if (!dBViewColumnDetail.is_not_for_replication.Equals(ResourceStrings2.GetString(-49803522)))
				{
					dBViewColumnDetail.is_not_for_replication = ResourceStrings2.GetString(-49780264);
				}
				dBViewColumnDetail.is_identity = osr[ResourceStrings2.GetString(-49780308)].ToString();
				// The seed, increment and last values are read only when is_identity matches one
				// of the two resource strings. Otherwise these fields keep their default values.
				if (dBViewColumnDetail.is_identity.Equals(ResourceStrings2.GetString(-49803522)) || dBViewColumnDetail.is_identity.Equals(ResourceStrings2.GetString(-49784643)))
				{
					dBViewColumnDetail.seed_value = osr[ResourceStrings2.GetString(-49780290)].ToString();
					dBViewColumnDetail.increment_value = osr[ResourceStrings2.GetString(-49780343)].ToString();
					dBViewColumnDetail.last_value = osr[ResourceStrings2.GetString(-49780329)].ToString();
				}
				// system_type first holds the raw value from the row. Here it is replaced with the
				// name returned by a separate query.
				dBViewColumnDetail.system_type = GetSystemTypeName(dBViewColumnDetail.system_type);
				if (dBViewColumnDetail.is_computed.Equals(ResourceStrings2.GetString(-49803522)))
				{
					dBViewColumnDetail.computed_text = GetComputedText(dBViewColumnDetail.view_object_id, dBViewColumnDetail.column_id);
				}
				dBViewColumnDetail.full_text = GetFullText(dBViewColumnDetail.view_object_id, dBViewColumnDetail.column_id);
				FillXmlSchemaNamespace(dBViewColumnDetail);
				FillDefaultConstraint(dBViewColumnDetail, defaultConstraint);
				FillRule(dBViewColumnDetail, dataType);
				yield return dBViewColumnDetail;
			}
		}
	}

	private string GetSystemTypeName(string typeId)
	{
		using IDbCommand comm = CommandRepository.GetSystemTypeName(databaseName, typeId);
		// ExecuteScalar returns null when the query yields no rows, and calling ToString on null
		// throws NullReferenceException. A database NULL comes back as DBNull, whose ToString
		// returns an empty string.
		string text = comm.ExecuteScalar().ToString();
		return text;
	}

	private string GetComputedText(string viewId, string columnId)
	{
		using IDbCommand comm = CommandRepository.GetComputedText(databaseName, viewId, columnId);
		string text = comm.ExecuteScalar().ToString();
		return text;
	}

	private string GetFullText(string viewId, string columnId)
	{
		using IDbCommand comm = CommandRepository.GetFullText(databaseName, viewId, columnId);
		// Only a null result, meaning no row, gives the second string. A DBNull result still
		// counts as present and gives the first.
		if (comm.ExecuteScalar() != null)
		{
			string text = ResourceStrings2.GetString(-49803522);
			return text;
		}
		string text2 = ResourceStrings2.GetString(-49780264);
		return text2;
	}

	private void FillXmlSchemaNamespace(DBViewColumnDetail viewColumnDetail)
	{
		using IDbCommand comm = CommandRepository.GetXmlSchemaNamespace(databaseName, viewColumnDetail.xml_collection_id);
		using IDataReader osr = comm.ExecuteReader(CommandBehavior.Default);
		// Only the first row is used. With no row, xml_namespace and xml_namespace_schema stay
		// unset.
		if (osr.Read())
		{
			DBViewColumnDetail dBViewColumnDetail = viewColumnDetail;
			string text = osr[ResourceStrings2.GetString(-49805617)].ToString();
			dBViewColumnDetail.xml_namespace = text;
			viewColumnDetail.xml_namespace_schema = osr[ResourceStrings2.GetString(-49805571)].ToString();
		}
	}

	private void FillDefaultConstraint(DBViewColumnDetail viewColumnDetail, string defaultConstraint)
	{
		// When the key equals this resource string, no query is run and default_constraint stays
		// unset.
		if (!defaultConstraint.Equals(ResourceStrings2.GetString(-49800353)))
		{
			using IDbCommand comm = CommandRepository.GetDefaultConstraint(databaseName, defaultConstraint);
			using IDataReader iDataReader = comm.ExecuteReader(CommandBehavior.Default);
			// Each row overwrites default_constraint, so with several rows the last one read wins.
			while (iDataReader.Read())
			{
				DBViewColumnDetail dBViewColumnDetail = viewColumnDetail;
				string text = iDataReader[ResourceStrings2.GetString(-49779609)].ToString();
				dBViewColumnDetail.default_constraint = text;
			}
		}
	}

	/// <summary>
	/// The lookup key is the dataType value read from the column row. Only the first result row
	/// fills rule and rule_schema.
	/// </summary>
	private void FillRule(DBViewColumnDetail viewColumnDetail, string ruleObjectId)
	{
		using IDbCommand comm = CommandRepository.GetRule(databaseName, ruleObjectId);
		using IDataReader iDataReader = comm.ExecuteReader(CommandBehavior.Default);
		if (iDataReader.Read())
		{
			DBViewColumnDetail dBViewColumnDetail = viewColumnDetail;
			string text = iDataReader[ResourceStrings2.GetString(-49805617)].ToString();
			dBViewColumnDetail.rule = text;
			viewColumnDetail.rule_schema = iDataReader[ResourceStrings2.GetString(-49805571)].ToString();
		}
	}
}
