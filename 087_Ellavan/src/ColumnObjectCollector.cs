using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

/// <summary>
/// Yields one detail per table column of the database; a column of the table's primary key is
/// marked. The path is server, database, "Tables", schema.table and the column name.
/// </summary>
internal sealed class ColumnObjectCollector : SqlObjectCollectorBase
{
    public ColumnObjectCollector(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType()
    {
        return "Columns";
    }

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        var primaryKeys = GetPrimaryKeys();
        string prefix = string.Format(@"{0}\{1}\Tables\", ServerName, databaseName);
        using (IDbCommand command = CommandRepository.GetColumns(databaseName))
        using (IDataReader reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                var detail = new DBColumnsDetail();
                detail.server = ServerName;
                detail.db = databaseName;
                detail.name = reader["name"].ToString();
                detail.table_object_id = reader["object_id"].ToString();
                detail.table_name = reader["table_name"].ToString();
                detail.schema_name = reader["schema_name"].ToString();
                string path = prefix + detail.schema_name + "." + detail.table_name + @"\" + detail.name;
                if (IsOmitted(path))
                    continue;
                detail.path = path;
                detail.column_id = reader["column_id"].ToString();
                detail.system_type = reader["system_type"].ToString();
                detail.max_length = reader["max_length"].ToString();
                detail.precision = reader["precision"].ToString();
                detail.scale = reader["scale"].ToString();
                detail.collation_name = reader["collation_name"].ToString();
                detail.is_nullable = reader["is_nullable"].ToString();
                detail.is_identity = reader["is_identity"].ToString();
                detail.primary_key = primaryKeys.Contains(detail.table_object_id + ":" + detail.name);
                yield return detail;
            }
        }
    }

    private HashSet<string> GetPrimaryKeys()
    {
        var keys = new HashSet<string>();
        using (IDbCommand command = CommandRepository.GetAllPrimaryKeys(databaseName))
        using (IDataReader reader = command.ExecuteReader())
        {
            while (reader.Read())
                keys.Add(reader["object_id"] + ":" + reader["name"]);
        }
        return keys;
    }
}
