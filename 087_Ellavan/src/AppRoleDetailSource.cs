/*
 * Lists the application roles of one database as detail records, one per row from the command
 * repository's app-role query, yielded lazily. Each record's path joins server, database and role
 * name and is checked against the omit list before the other columns are read. Owned schemas and
 * extended properties come from base-class helpers keyed by the role's principal id.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

sealed class AppRoleDetailSource : SqlObjectCollectorBase
{
    public AppRoleDetailSource(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType()
    { return ResourceStrings2.GetString(-49780205); }

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        string server = ServerName;

        string db = databaseName;

        // Built once outside the loop, because every role's path is this prefix followed by the
        // role name.
        string basePath = string.Concat(server, ResourceStrings2.GetString(-49780101), db, ResourceStrings2.GetString(-49780155));

        // As an iterator, the command and reader stay open while records are yielded, and both are
        // disposed when the caller finishes or stops enumerating early.
        using (IDbCommand cmd = CommandRepository.GetAPPRoles(db))
        using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
        {
            while (reader.Read())
            {
                DBAppRoleDetail detRet = new DBAppRoleDetail();

                detRet.server = server; detRet.db = db;

                detRet.name = reader[ResourceStrings2.GetString(-49805617)].ToString();

                string recPath = string.Concat(basePath, detRet.name);

                // Checked before the remaining columns are read, so omitted roles never trigger
                // the owned-schema or extended-property lookups.
                if (IsOmitted(recPath))
                    continue;

                detRet.path = recPath;

                detRet.principal_id = reader[ResourceStrings2.GetString(-49780164)].ToString();

                detRet.default_schema_name = reader[ResourceStrings2.GetString(-49780215)].ToString();

                detRet.modify_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49776675)]);

                detRet.create_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49779810)]);

                detRet.database_id = GetDatabaseId();

                // The principal id is the reader value as a string, and it is passed to both
                // lookups as is.
                detRet.schemas = ReadOwnedSchemas(detRet.principal_id);

                detRet.ext_properties = ReadDatabaseExtendedProperties(4, detRet.principal_id);

                yield return detRet;
            }
        }
    }
}
