/*
 * Lists the table triggers of one database through the command repository and yields one
 * DBTableTriggersDetail per row, lazily as the caller iterates. Unlike the stored-procedure
 * source, it does no owner or permission lookups, so only the single trigger query runs.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class TableTriggerSource : SqlObjectCollectorBase
{
    public TableTriggerSource(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType() => ResourceStrings2.GetString(-49782180);

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        // The prefix ends with a different resource string than the stored-procedure source uses,
        // so trigger paths are built on their own prefix.
        string pathPrefix = string.Concat(ServerName, ResourceStrings2.GetString(-49780101), databaseName, ResourceStrings2.GetString(-49779976));
        using (IDbCommand command = CommandRepository.GetTableTriggers(databaseName))
        using (IDataReader reader = command.ExecuteReader(CommandBehavior.Default))
        {
            while (reader.Read())
            {
                DBTableTriggersDetail detail = new DBTableTriggersDetail();
                detail.server = ServerName;
                detail.db = databaseName;
                detail.name = reader[ResourceStrings2.GetString(-49805617)].ToString();
                detail.object_id = reader[ResourceStrings2.GetString(-49805587)].ToString();
                detail.table_object_id = reader[ResourceStrings2.GetString(-49781863)].ToString();
                detail.table_name = reader[ResourceStrings2.GetString(-49780023)].ToString();
                detail.schema_name = reader[ResourceStrings2.GetString(-49805571)].ToString();
                // The path is the prefix, then the schema, a separator, the owning table's name,
                // another separator and the trigger name. Because of this, an omit entry must
                // include the table to match a trigger, and changing the order changes which
                // triggers are skipped.
                string path = string.Concat(pathPrefix, detail.schema_name, ResourceStrings2.GetString(-49801193), detail.table_name, ResourceStrings2.GetString(-49782167), detail.name);
                // Skipped rows never reach the date and flag reads below.
                if (IsOmitted(path))
                {
                    continue;
                }
                detail.path = path;
                detail.create_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49779810)]);
                detail.modify_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49776675)]);
                detail.is_ms_shipped = reader[ResourceStrings2.GetString(-49779292)].ToString();
                detail.is_disabled = reader[ResourceStrings2.GetString(-49779568)].ToString();
                detail.is_not_for_replication = reader[ResourceStrings2.GetString(-49782016)].ToString();
                detail.is_instead_of_trigger = reader[ResourceStrings2.GetString(-49782152)].ToString();
                // The reader stays open between yields, and the using blocks dispose the command
                // and reader when iteration finishes or is abandoned.
                yield return detail;
            }
        }
    }
}
