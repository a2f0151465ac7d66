/*
 * Collects the database roles of one database as snapshot details, one per row returned by the
 * repository's role query. Each row's name is appended to a server-and-database prefix to form a
 * path, and paths the omit list matches are skipped. For each kept role, further commands fetch
 * its owner, owned schemas, members and extended properties, all while the outer reader is still
 * open.
 */
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;
using System;
using System.Collections.Generic;
using System.Data;

sealed class DbRoleCollector : SqlObjectCollectorBase
{
    public DbRoleCollector(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType()
    {
        return ResourceStrings2.GetString(-49778742);
    }
    /// <summary>
    /// This is an iterator, so nothing runs until the caller enumerates. The command and reader are
    /// disposed when enumeration finishes or the enumerator is disposed early.
    /// </summary>
    protected override IEnumerable<Detail> EnumerateDetails()
    {
        // The prefix is the same for every row, so it is built once before the loop.
        String prefix = ServerName + ResourceStrings2.GetString(-49780101) + databaseName + ResourceStrings2.GetString(-49778934);
        using (IDbCommand cmd = CommandRepository.GetDBRoles(databaseName))
        {
            using (IDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    DbDbRoleDetail detail = new DbDbRoleDetail();
                    detail.server = ServerName;
                    detail.db = databaseName;
                    detail.name = reader[ResourceStrings2.GetString(-49805617)].ToString();
                    String type = prefix + detail.name;
                    // The omit check comes before the per-role queries, so an omitted role costs
                    // no extra round trips.
                    if (IsOmitted(type))
                    {
                        continue;
                    }
                    detail.path = type;
                    detail.principal_id = reader[ResourceStrings2.GetString(-49780164)].ToString();
                    detail.modify_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49776675)]);
                    detail.create_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49779810)]);
                    detail.owner = getOwnerPrincipal(reader[ResourceStrings2.GetString(-49778720)].ToString());
                    detail.database_id = GetDatabaseId();
                    // The principal id is passed on as text to the schema, member and
                    // extended-property lookups.
                    detail.schemas = ReadOwnedSchemas(detail.principal_id);
                    detail.members = GetDbDbRoleRoleMembers(detail.principal_id);
                    detail.ext_properties = ReadDatabaseExtendedProperties(4, detail.principal_id);
                    yield return detail;
                }
            }
        }
    }
    /// <summary>
    /// Runs a scalar query built from the owner value in the role row and returns its text.
    /// </summary>
    private String getOwnerPrincipal(String data)
    {
        String result = "";
        using (IDbCommand cmd = CommandRepository.GetOwnerPrincipal(databaseName, data))
        {
            String value = cmd.ExecuteScalar().ToString();
            result = value;
        }
        return result;
    }
    /// <summary>
    /// Adds one name per returned row, read with the same column key as the role name. Returns an
    /// empty list when there are no rows.
    /// </summary>
    private List<String> GetDbDbRoleRoleMembers(String id)
    {
        List<String> list = new List<String>();
        using (IDbCommand cmd = CommandRepository.GetDbDbRoleRoleMembers(databaseName, id))
        {
            using (IDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(reader[ResourceStrings2.GetString(-49805617)].ToString());
                }
            }
        }
        return list;
    }
}
