using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

/// <summary>
/// Yields one detail per index of a view; the path is server, database, schema.view and the index.
/// </summary>
internal sealed class ViewIndexObjectCollector : SqlObjectCollectorBase
{
    public ViewIndexObjectCollector(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType()
    {
        return "DBViewIndexes";
    }

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        string prefix = string.Format(@"{0}\{1}\", ServerName, databaseName);
        using (IDbCommand command = CommandRepository.GetDBViewIndex(databaseName))
        using (IDataReader reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                var detail = new DBViewIndexDetail();
                detail.server = ServerName;
                detail.db = databaseName;
                detail.name = reader["name"].ToString();
                detail.view_object_id = reader["view_object_id"].ToString();
                detail.view_name = reader["view_name"].ToString();
                detail.schema_name = reader["schema_name"].ToString();
                string path = string.Format(@"{0}{1}.{2}\{3}", prefix, detail.schema_name, detail.view_name, detail.name);
                if (IsOmitted(path))
                    continue;
                detail.path = path;
                detail.index_id = reader["index_id"].ToString();
                detail.type = reader["type"].ToString();
                detail.is_unique = reader["is_unique"].ToString();
                detail.data_space_id = reader["data_space_id"].ToString();
                detail.ignore_dup_key = reader["ignore_dup_key"].ToString();
                detail.is_primary_key = reader["is_primary_key"].ToString();
                detail.is_unique_constraint = reader["is_unique_constraint"].ToString();
                detail.fill_factor = reader["fill_factor"].ToString();
                detail.is_padded = reader["is_padded"].ToString();
                detail.is_disabled = reader["is_disabled"].ToString();
                detail.is_hypothetical = reader["is_hypothetical"].ToString();
                detail.allow_row_locks = reader["allow_row_locks"].ToString();
                detail.allow_page_locks = reader["allow_page_locks"].ToString();
                yield return detail;
            }
        }
    }
}
