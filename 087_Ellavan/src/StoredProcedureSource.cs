/*
 * Lists the stored procedures of one database through the command repository and yields one
 * DBStoredProcedureDetail per result row, lazily as the caller iterates. Each row's path is built
 * from server, database, schema and procedure name, and rows whose path IsOmitted matches are
 * skipped before their other columns are read. The owner name comes from the principal id column:
 * two id values map to fixed names, and any other id triggers a separate scalar lookup.
 * Permissions are fetched with a further query per yielded row. All of this runs while the main
 * reader is still open.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.Common.Logger.Client;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class StoredProcedureSource : SqlObjectCollectorBase
{
    public StoredProcedureSource(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType() => ResourceStrings2.GetString(-49779370);

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        // Server and database stay the same for the whole enumeration, so this prefix is built
        // once outside the loop and reused for every row's path.
        string pathPrefix = string.Concat(ServerName, ResourceStrings2.GetString(-49780101), databaseName, ResourceStrings2.GetString(-49779108));
        using (IDbCommand command = CommandRepository.GetStoredProcedures(databaseName))
        using (IDataReader reader = command.ExecuteReader(CommandBehavior.Default))
        {
            while (reader.Read())
            {
                DBStoredProcedureDetail detail = new DBStoredProcedureDetail();
                detail.server = ServerName;
                detail.db = databaseName;
                detail.name = reader[ResourceStrings2.GetString(-49805617)].ToString();
                detail.object_id = reader[ResourceStrings2.GetString(-49805587)].ToString();
                detail.schema_name = reader[ResourceStrings2.GetString(-49805571)].ToString();
                string path = string.Concat(pathPrefix, detail.schema_name, ResourceStrings2.GetString(-49801193), detail.name);
                // The omit check uses only the three columns read so far, so a skipped procedure
                // costs no date, flag, owner or permission reads.
                if (IsOmitted(path))
                {
                    continue;
                }
                detail.path = path;
                detail.modify_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49779162)]);
                detail.create_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49779810)]);
                detail.is_execution_replicated = reader[ResourceStrings2.GetString(-49779152)].ToString();
                detail.uses_ansi_nulls = reader[ResourceStrings2.GetString(-49779178)].ToString();
                detail.uses_quoted_identifier = reader[ResourceStrings2.GetString(-49778948)].ToString();
                detail.is_recompiled = reader[ResourceStrings2.GetString(-49779005)].ToString();
                detail.encrypted = reader[ResourceStrings2.GetString(-49779025)].ToString();
                string principalId = reader[ResourceStrings2.GetString(-49780164)].ToString();
                // There are three cases. An empty id gets one fixed name, one specific id value
                // gets another fixed name, and any other id is looked up through
                // ReadPrincipalName.
                if (principalId.Equals(string.Empty))
                {
                    detail.principal_name = ResourceStrings2.GetString(-49779009);
                }
                else if (principalId.Equals(ResourceStrings2.GetString(-49779022)))
                {
                    detail.principal_name = ResourceStrings2.GetString(-49779067);
                }
                else
                {
                    string principalName = ReadPrincipalName(principalId);
                    // Null means the lookup query returned no row. In that case the raw id is
                    // stored as the name, and a warning records the path and the id.
                    if (principalName == null)
                    {
                        detail.principal_name = principalId;
                        Logger.TraceWarning(string.Concat(ResourceStrings2.GetString(-49797470), GetLogContext(), ResourceStrings2.GetString(-49779047), path, ResourceStrings2.GetString(-49779378), principalId));
                    }
                    else
                    {
                        detail.principal_name = principalName;
                    }
                }
                // This runs one more query per procedure, so the cost grows with the number of
                // procedures that are not omitted.
                detail.permissions = ReadSelectPermissions(1, detail.object_id);
                // Because of yield, the command and reader stay open between items and are
                // disposed when iteration ends or the caller stops early.
                yield return detail;
            }
        }
    }

    /// <summary>
    /// Runs a scalar query for the id and returns its first value as a string. ExecuteScalar gives
    /// null when there are no rows, and the ?. keeps that null instead of throwing, which the
    /// caller checks for.
    /// </summary>
    private string ReadPrincipalName(string principalId)
    {
        string principalName = default(string);
        using (IDbCommand command = CommandRepository.GetPrincipalName(databaseName, principalId))
        {
            string text = command.ExecuteScalar()?.ToString();
            principalName = text;
        }
        return principalName;
    }
}
