/*
 * Collects a snapshot of the server instance as a detail record holding its id, name, version,
 * edition, collation, status flags, configuration settings and permissions. The omit list is
 * checked on the instance path before any follow-up query runs. Each follow-up helper opens its
 * own command while the main reader is still open inside the iterator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class ServerDetailProvider : DetailProviderBase
{
    public ServerDetailProvider(string serverName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType()
    { return ResourceStrings2.GetString(-49780853); }

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        string serverPath = this.ServerName + ResourceStrings2.GetString(-49799912);

        using (IDbCommand command = this.CommandRepository.GetServers())
        using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
        {
            while (reader.Read())
            {
                ServerInstanceDetail instance = new ServerInstanceDetail();
                instance.server = this.ServerName;
                instance.id = reader[ResourceStrings2.GetString(-49780769)].ToString();
                instance.name = reader["name"].ToString();

                string detailPath = serverPath + instance.name;
                if (IsOmitted(detailPath)) continue;

                instance.path = detailPath;
                instance.modify_date = DateConverter.ToDateString(reader["modify_date"]);
                instance.server_version = reader[ResourceStrings2.GetString(-49780817)].ToString();
                instance.server_edition = reader[ResourceStrings2.GetString(-49780807)].ToString();
                instance.collation = GetCollation();
                instance.status = GetStatus(instance.name);
                instance.configurations = GetConfigurations();
                instance.permissions = GetPermissions();
                yield return instance;
            }
        }
    }

    /// <summary>
    /// Requires the collation command to return a row, because ExecuteScalar gives null for an
    /// empty result and ToString would then throw.
    /// </summary>
    private string GetCollation()
    {
        using (IDbCommand command = this.CommandRepository.GetServerCollation())
        {
            return command.ExecuteScalar().ToString();
        }
    }

    /// <summary>
    /// Reads only the first row without checking Read's result, so the command must return a row.
    /// The status column is split on commas: "x,y,z" gives three entries, and "x,,y" also gives
    /// three, one of them empty.
    /// </summary>
    private string[] GetStatus(string serverName)
    {
        using (IDbCommand command = this.CommandRepository.GetServerStatus(serverName))
        using (IDataReader reader = command.ExecuteReader(CommandBehavior.Default))
        {
            reader.Read();
            return reader[ResourceStrings2.GetString(-49782776)].ToString().Split(new char[] { ',' });
        }
    }

    private List<ServerInstanceConfig> GetConfigurations()
    {
        List<ServerInstanceConfig> configurations = new List<ServerInstanceConfig>();
        using (IDbCommand command = this.CommandRepository.GetServersConfguration())
        using (IDataReader reader = command.ExecuteReader(CommandBehavior.Default))
        {
            while (reader.Read())
            {
                // Each configuration row becomes a name plus two integer columns. The direct (int)
                // casts require both columns to hold int values, so a DBNull or a wider type
                // throws InvalidCastException.
                configurations.Add(new ServerInstanceConfig(reader["name"].ToString(), (int)reader[ResourceStrings2.GetString(-49780847)], (int)reader[ResourceStrings2.GetString(-49781147)]));
            }
        }
        return configurations;
    }

    private List<string> GetPermissions()
    {
        List<string> permissions = new List<string>();
        // The permission query takes two resource-string arguments and the number 100. Each
        // returned row becomes one text entry through DateConverter.DescribeRecord.
        using (IDbCommand command = this.CommandRepository.GetServerPermissions(ResourceStrings2.GetString(-49785487), 100, ResourceStrings2.GetString(-49800353)))
        using (IDataReader reader = command.ExecuteReader(CommandBehavior.Default))
        {
            while (reader.Read())
            {
                permissions.Add(DateConverter.DescribeRecord(reader));
            }
        }
        return permissions;
    }
}
