/*
 * Reads the schemas of one database and yields a DBSchemaDetail for each schema whose path is not
 * omitted. Each detail also gets date strings, the database id, and permissions and extended
 * properties read with class 3. The query runs only once iteration starts, and the command and
 * reader are disposed when iteration ends.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class SchemaSource : SqlObjectCollectorBase {
    public SchemaSource(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    override protected string GetSnapshotObjectType() { return "DB Schemas"; }
    override protected IEnumerable<Detail> EnumerateDetails() {
        string prefix = ServerName + ResourceStrings2.GetString(-49780101) + databaseName + ResourceStrings2.GetString(-49778798);

        // Checks the prefix minus its last character first, so an omit entry for the whole schema
        // container ends enumeration before the query is issued.
        if (IsOmitted(prefix.Remove(prefix.Length - 1))) yield break;
        using (IDbCommand cmd = CommandRepository.GetSchemas(databaseName))
        using (IDataReader reader = cmd.ExecuteReader()) {
            while (reader.Read()) {
                DBSchemaDetail detail = new DBSchemaDetail();
                detail.server = ServerName;
                detail.db = databaseName;
                detail.name = reader["name"].ToString();
                string path = prefix + detail.name;
                // Each schema is also checked on its own full path, and omitted ones are skipped
                // before their remaining columns are read.
                if (IsOmitted(path)) continue;
                detail.path = path;
                detail.schema_id = reader["schema_id"].ToString();
                detail.owner = reader["owner"].ToString();
                detail.modify_date = DateConverter.ToDateString(reader["modify_date"]);
                detail.create_date = DateConverter.ToDateString(reader["create_date"]);
                detail.database_id = GetDatabaseId();
                detail.permissions = ReadSelectPermissions(3 /* schema */, detail.schema_id);
                detail.ext_properties = ReadDatabaseExtendedProperties(3 /* schema */, detail.schema_id);
                yield return detail;
            }
        }
    }
}
