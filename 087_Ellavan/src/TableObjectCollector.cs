/*
 * Collects a Tables snapshot for one database. It reads the table list through the command
 * repository and yields one DBTableDetail for each table the omit list does not exclude. Each
 * yielded table triggers further lookups: its filegroup, its LOB data space when one is set, and
 * its select permissions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class TableObjectCollector : SqlObjectCollectorBase
{
    public TableObjectCollector(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    #region Overriden methods

    protected override string GetSnapshotObjectType()
    {
        return "Tables";
    }

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        // The prefix joins the server and database names with separator strings. A table path then
        // adds the schema and table name, so schema dbo and table Orders give the prefix followed
        // by dbo.Orders.
        String pathPrefix = this.ServerName + ResourceStrings2.GetString(-49780101) + this.databaseName + ResourceStrings2.GetString(-49779976);
        // Both readers stay open while items are yielded, so they are disposed only when the
        // caller finishes or abandons the enumeration.
        using (var tablesReader = CommandRepository.GetTables(databaseName))
        using (var dataReader = tablesReader.ExecuteReader())
            while (dataReader.Read())
            {
                var item = new DBTableDetail();
                item.server = this.ServerName;
                item.db = this.databaseName;
                item.name = dataReader["name"].ToString();
                item.schema_name = dataReader["SchemaName"].ToString();
                String path = pathPrefix + item.schema_name + "." + item.name;
                // Omitted tables are skipped before any per-table lookup runs.
                if (IsOmitted(path))
                    continue;
                item.path = path;
                item.table_id = dataReader["object_id"].ToString();
                item.schema_id = dataReader["schema_id"].ToString();
                item.modify_date = DateConverter.ToDateString(dataReader["modify_date"]);
                item.create_date = DateConverter.ToDateString(dataReader["create_date"]);
                item.uses_ansi_nulls = dataReader["uses_ansi_nulls"].ToString();
                item.is_replicated = dataReader["is_replicated"].ToString();
                item.group_name = this.GetFileGroup(item.table_id);
                // A lob_data_space_id of "0" skips the data space lookup, so text_filegroup and
                // the partition fields stay unset.
                if (!dataReader["lob_data_space_id"].ToString().Equals("0"))
                {
                    String space_id = dataReader["lob_data_space_id"].ToString();
                    GetPartitionInfo(item, space_id);
                }
                item.permissions = this.ReadSelectPermissions(1, item.table_id);
                yield return item;
            }
    }

    protected string GetFileGroup(string table_id)
    {
        using (var groupReader = CommandRepository.GetFileGroup(databaseName, table_id))
        using (var dataReader = groupReader.ExecuteReader())
        {
            if (dataReader.Read())
            {
                // Only the first column of the first row is used; if there is no row, the empty
                // string is returned.
                return dataReader[0].ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }

    private void GetPartitionInfo(DBTableDetail item, string space_id)
    {
        using (var metaReader = CommandRepository.GetDataSpace(databaseName, space_id))
        using (var dataReader = metaReader.ExecuteReader())
        {
            if (dataReader.Read())
            {
                // A data space of type FG fills text_filegroup. Any other type marks the table as
                // partitioned and records the space name as its partition scheme. If there is no
                // row, the item is left unchanged.
                if (dataReader["type"].ToString().Equals("FG"))
                {
                    item.text_filegroup = dataReader["name"].ToString();
                }
                else
                {
                    item.table_is_partitioned = "1";
                    item.partition_scheme = dataReader["name"].ToString(); ;
                }
            }
        }
    }

    #endregion
}
