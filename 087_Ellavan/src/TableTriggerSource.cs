using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class TableTriggerSource : SqlObjectCollectorBase
{
    protected override string __ncd2911925df3ec3c36aced44() => ResourceStrings2.GetString(-49782180);

    protected override IEnumerable<Detail> GetDetails()
    {
        string pathPrefix = string.Concat(zp, ResourceStrings2.GetString(-49780101), databaseName, ResourceStrings2.GetString(-49779976));
        using (IDbCommand command = zq.GetTableTriggers(databaseName))
        using (IDataReader reader = command.ExecuteReader(CommandBehavior.Default))
        {
            while (reader.Read())
            {
                DBTableTriggersDetail detail = new DBTableTriggersDetail();
                detail.server = zp;
                detail.db = databaseName;
                detail.name = reader[ResourceStrings2.GetString(-49805617)].ToString();
                detail.object_id = reader[ResourceStrings2.GetString(-49805587)].ToString();
                detail.table_object_id = reader[ResourceStrings2.GetString(-49781863)].ToString();
                detail.table_name = reader[ResourceStrings2.GetString(-49780023)].ToString();
                detail.schema_name = reader[ResourceStrings2.GetString(-49805571)].ToString();
                string path = string.Concat(pathPrefix, detail.schema_name, ResourceStrings2.GetString(-49801193), detail.table_name, ResourceStrings2.GetString(-49782167), detail.name);
                if (zx(path))
                {
                    continue;
                }
                detail.path = path;
                detail.create_date = DateConverter.abc(reader[ResourceStrings2.GetString(-49779810)]);
                detail.modify_date = DateConverter.abc(reader[ResourceStrings2.GetString(-49776675)]);
                detail.is_ms_shipped = reader[ResourceStrings2.GetString(-49779292)].ToString();
                detail.is_disabled = reader[ResourceStrings2.GetString(-49779568)].ToString();
                detail.is_not_for_replication = reader[ResourceStrings2.GetString(-49782016)].ToString();
                detail.is_instead_of_trigger = reader[ResourceStrings2.GetString(-49782152)].ToString();
                yield return detail;
            }
        }
    }
}
