using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

/// <summary>
/// Yields one detail per foreign key of a table; the path is server, database, "Tables",
/// schema.table and the key name.
/// </summary>
internal sealed class TableKeyObjectCollector : SqlObjectCollectorBase
{
    public TableKeyObjectCollector(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType()
    {
        return "Keys";
    }

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        string prefix = string.Format(@"{0}\{1}\Tables\", ServerName, databaseName);
        using (IDbCommand command = CommandRepository.GetTableKeys(databaseName))
        using (IDataReader reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                var detail = new DBTableKeysDetail();
                detail.server = ServerName;
                detail.db = databaseName;
                detail.name = reader["name"].ToString();
                detail.object_id = reader["object_id"].ToString();
                detail.table_object_id = reader["parent_object_id"].ToString();
                detail.table_name = reader["table_name"].ToString();
                detail.schema_name = reader["schema_name"].ToString();
                string path = prefix + detail.schema_name + "." + detail.table_name + @"\" + detail.name;
                if (IsOmitted(path))
                    continue;
                detail.path = path;
                detail.create_date = DateConverter.ToDateString(reader["create_date"]);
                detail.modify_date = DateConverter.ToDateString(reader["modify_date"]);
                detail.is_disabled = reader["is_disabled"].ToString();
                detail.is_not_for_replication = reader["is_not_for_replication"].ToString();
                detail.is_not_trusted = reader["is_not_trusted"].ToString();
                detail.delete_referential_action_desc = reader["delete_referential_action_desc"].ToString();
                detail.update_referential_action_desc = reader["update_referential_action_desc"].ToString();
                yield return detail;
            }
        }
    }
}
