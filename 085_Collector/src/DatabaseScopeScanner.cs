/*
 * Lists a server's databases once per server name and marks each one enabled under one of three
 * policies: plain availability, read-audit rules or DML-audit rules. Every public method starts
 * from LoadDatabases, which runs one query per server, caches the resulting TaskOptions list and
 * resets all Enabled flags to false on each later call, so callers share and overwrite the same
 * objects. Rules are first narrowed to the server by wildcard matching on a scope name. They are
 * then split into whole-database rules and table-level rules by comparing their table and schema
 * or column fields with one StringTable entry. Table-level rules are checked per database by
 * querying its tables over a separate AG connection.
 */
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Helper.CS;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.Helpers;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

internal sealed class DatabaseScopeScanner
{
    private readonly IScopeProvider scopeProvider;

    /// <summary>
    /// Keyed by IServer.Name ignoring case, so two servers whose names differ only in case share
    /// one entry. Entries are never removed, so a database added on the server later is not seen by
    /// this instance.
    /// </summary>
    private readonly Dictionary<string, List<TaskOptions>> databaseCache = new Dictionary<string, List<TaskOptions>>(StringComparer.InvariantCultureIgnoreCase);

    public DatabaseScopeScanner(IScopeProvider scopeProvider)
    {
        this.scopeProvider = scopeProvider;
    }

    /// <summary>
    /// Enables a database when the server lists it, or when it is the single AG-specific database
    /// allowed by CollectMasterAg. All others keep the false flag that LoadDatabases leaves on
    /// them.
    /// </summary>
    public List<TaskOptions> FilterAvailableDatabases(IServer server, ConnectionFactory connectionFactory, Ellavan.SQLA.Helper.CS.Configuration.EventProcessor eventProcessor)
    {
        var databases = LoadDatabases(server, connectionFactory, eventProcessor.CommandExecuteTimeoutInSeconds);
        foreach (TaskOptions database in databases)
        {
            // Case-insensitive here, while the title check below uses ordinal string equality.
            bool isKnown = server.Databases.Contains(database.GetTitle(), StringComparer.InvariantCultureIgnoreCase);
            if (isKnown)
            {
                database.SetEnabled(true);
            }

            // Needs all three conditions, so a non-AG server or CollectMasterAg off leaves this
            // database to the isKnown check alone.
            bool isAgMaster = server.IsAgMember && eventProcessor.CollectMasterAg && database.GetTitle() == StringTable.jk(-128501112);
            if (isAgMaster)
            {
                database.SetEnabled(true);
            }
        }

        return databases;
    }

    /// <summary>
    /// Returns an empty list, without opening any connection, when no include rule matches this
    /// server's scope name. Otherwise each database is enabled only if HasAuditedReads finds at
    /// least one table that the rules audit.
    /// </summary>
    public List<TaskOptions> GetReadableDatabases(IServer server, ConnectionFactory connectionFactory, ReadsConfig config)
    {
        string serverName = GetScopeServerName(server);
        List<ReadsRule> includeRules = (from rule in config.RuleList.IncludeList
                                        where AD_Utils.IsInWildcards(serverName, rule.Server)
                                        select rule).ToList();
        bool noRules = !CollectionHelper.HasListItems(includeRules);
        List<TaskOptions> result;
        if (noRules)
        {
            result = new List<TaskOptions>();
        }
        else
        {
            // Stays empty when UseExclude is off, so exclude rules are then ignored entirely
            // rather than matched.
            List<ReadsRule> excludeRules = new List<ReadsRule>();
            bool useExclude = config.RuleList.UseExclude;
            if (useExclude)
            {
                excludeRules = (from rule in config.RuleList.ExcludeList
                                where AD_Utils.IsInWildcards(serverName, rule.Server)
                                select rule).ToList();
            }

            List<TaskOptions> databases = LoadDatabases(server, connectionFactory, config.CommandExecuteTimeoutInSeconds);
            foreach (TaskOptions database in databases)
            {
                database.SetEnabled(HasAuditedReads(server, database.GetTitle(), includeRules, excludeRules, connectionFactory, config.CommandExecuteTimeoutInSeconds));
            }

            result = databases;
        }

        return result;
    }

    /// <summary>
    /// Unlike GetReadableDatabases, builds a result for every database even when no rule matches
    /// the server. Each DatabaseResult is then simply disabled.
    /// </summary>
    public List<DatabaseResult> GetDmlResults(IServer server, ConnectionFactory connectionFactory, DMLConfig config)
    {
        string serverName = GetScopeServerName(server);
        var serverRules = from rule in config.Rules
                          where AD_Utils.IsInWildcards(serverName, rule.ServerName)
                          select rule;
        // A rule whose table and column both equal the shared marker entry applies to the whole
        // database. Every other rule is judged per table and column in BuildDmlResult.
        List<DMLRule> databaseRules = (from rule in serverRules
                                       where rule.TableName.Equals(StringTable.jk(-128511456)) && rule.ColumnName.Equals(StringTable.jk(-128511456))
                                       select rule).ToList();
        List<DMLRule> tableRules = (from rule in serverRules
                                    where !(rule.TableName.Equals(StringTable.jk(-128511456)) && rule.ColumnName.Equals(StringTable.jk(-128511456)))
                                    select rule).ToList();
        var databases = LoadDatabases(server, connectionFactory, config.CommandExecuteTimeoutInSeconds);
        List<DatabaseResult> results = (from database in databases
                                        select BuildDmlResult(server, database, databaseRules, tableRules, connectionFactory, config.CommandExecuteTimeoutInSeconds)).ToList();
        return results;
    }

    /// <summary>
    /// AG members are matched by the name of the scope item the provider returns for them, so rules
    /// written for that scope apply to every member. Other servers are matched by their own name.
    /// </summary>
    private string GetScopeServerName(IServer server)
    {
        bool isAgMember = server.IsAgMember;
        string name;
        if (isAgMember)
        {
            name = scopeProvider.GetItem(server).Name;
        }
        else
        {
            name = server.Name;
        }

        return name;
    }

    /// <summary>
    /// On a cache hit the stored list itself is returned after its flags are cleared. That means
    /// flags set on a list returned earlier are overwritten by this call.
    /// </summary>
    private List<TaskOptions> LoadDatabases(IServer server, ConnectionFactory connectionFactory, int timeout)
    {
        bool isCached = databaseCache.ContainsKey(server.Name);
        List<TaskOptions> result;
        if (isCached)
        {
            List<TaskOptions> cached = databaseCache[server.Name];
            cached.ForEach(delegate (TaskOptions database)
            {
                database.SetEnabled(false);
            });
            result = cached;
        }
        else
        {
            List<TaskOptions> databases = new List<TaskOptions>();
            using (ISqlConnectionWrapper connection = connectionFactory.CreateConnection(server))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(StringTable.jk(-128501089), connection.SqlConnection))
                {
                    command.CommandTimeout = timeout;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            TaskOptions database = new TaskOptions();
                            // The casts throw if a column is null or of another type, and then
                            // nothing is cached for this server, so the next call queries again.
                            database.SetTitle((string)reader[StringTable.jk(-128514718)]);
                            database.SetPriority((int)reader[StringTable.jk(-128500903)]);
                            databases.Add(database);
                        }
                    }
                }
            }

            // Add runs only after the reader finishes, so a failed query leaves no partial entry
            // in the cache.
            databaseCache.Add(server.Name, databases);
            result = databases;
        }

        return result;
    }

    /// <summary>
    /// Cheap checks come first: system databases, databases the server does not list, a matching
    /// whole-database exclude, or no include of any kind. Each returns false before any connection
    /// is opened.
    /// </summary>
    private static bool HasAuditedReads(IServer server, string databaseName, List<ReadsRule> includeRules, List<ReadsRule> excludeRules, ConnectionFactory connectionFactory, int timeout)
    {
        if (TSQLHelper.IsSystemDb(databaseName))
        {
            return false;
        }

        if (!server.Databases.Contains(databaseName))
        {
            return false;
        }

        List<ReadsRule> databaseIncludes = (from rule in includeRules
                                            where rule.Table.Equals(StringTable.jk(-128511456)) && rule.SchemaName.Equals(StringTable.jk(-128511456))
                                            select rule).ToList();
        List<ReadsRule> tableIncludes = (from rule in includeRules
                                         where !(rule.Table.Equals(StringTable.jk(-128511456)) && rule.SchemaName.Equals(StringTable.jk(-128511456)))
                                         select rule).ToList();
        List<ReadsRule> databaseExcludes = (from rule in excludeRules
                                            where rule.Table.Equals(StringTable.jk(-128511456)) && rule.SchemaName.Equals(StringTable.jk(-128511456))
                                            select rule).ToList();
        List<ReadsRule> tableExcludes = (from rule in excludeRules
                                         where !(rule.Table.Equals(StringTable.jk(-128511456)) && rule.SchemaName.Equals(StringTable.jk(-128511456)))
                                         select rule).ToList();

        // A whole-database exclude wins over any include, including a whole-database include for
        // the same name.
        foreach (ReadsRule rule in databaseExcludes)
        {
            if (AD_Utils.IsInWildcards(databaseName, rule.DbName))
            {
                return false;
            }
        }

        bool includesWholeDatabase = false;
        foreach (ReadsRule rule in databaseIncludes)
        {
            if (AD_Utils.IsInWildcards(databaseName, rule.DbName))
            {
                includesWholeDatabase = true;
                break;
            }
        }

        List<ReadsRule> matchingTableIncludes = (from rule in tableIncludes
                                                 where AD_Utils.IsInWildcards(databaseName, rule.DbName)
                                                 select rule).ToList();
        // Table-level includes are kept only when their DbName pattern matches this database, so
        // rules for other databases cost nothing in the loop below.
        if (!includesWholeDatabase && !CollectionHelper.HasListItems(matchingTableIncludes))
        {
            return false;
        }

        List<ReadsRule> matchingTableExcludes = (from rule in tableExcludes
                                                 where AD_Utils.IsInWildcards(databaseName, rule.DbName)
                                                 select rule).ToList();
        using (ISqlConnectionWrapper connection = connectionFactory.CreateAgConnection(server))
        {
            connection.Open();
            // The database name is built into the query text twice; the StringTable pieces supply
            // the rest of the statement.
            string query = StringTable.jk(-128500949) + databaseName + StringTable.jk(-128500749) + databaseName + StringTable.jk(-128500775);
            using (SqlCommand command = new SqlCommand(query, connection.SqlConnection))
            {
                command.CommandTimeout = timeout;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string schema = (string)reader[StringTable.jk(-128500839)];
                        string table = (string)reader[StringTable.jk(-128502677)];
                        // Per row, a table counts as audited if the whole database is included or
                        // any matching table include covers its schema and table. A matching table
                        // exclude can then cancel it. Example: the first row hits an exclude and
                        // is skipped, the second passes, and the method returns true without
                        // reading further rows.
                        bool audited = includesWholeDatabase;
                        if (!audited)
                        {
                            foreach (ReadsRule rule in matchingTableIncludes)
                            {
                                if (AD_Utils.IsInWildcards(schema, rule.SchemaName) && AD_Utils.IsInWildcards(table, rule.Table))
                                {
                                    audited = true;
                                    break;
                                }
                            }
                        }

                        if (audited)
                        {
                            foreach (ReadsRule rule in matchingTableExcludes)
                            {
                                if (AD_Utils.IsInWildcards(schema, rule.SchemaName) && AD_Utils.IsInWildcards(table, rule.Table))
                                {
                                    audited = false;
                                    break;
                                }
                            }
                        }

                        if (audited)
                        {
                            // Returning inside the using blocks still disposes the reader, command
                            // and connection.
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The result starts disabled and keeps the title and priority from LoadDatabases. Early
    /// returns hand back that disabled result with no object names.
    /// </summary>
    private static DatabaseResult BuildDmlResult(IServer server, TaskOptions database, List<DMLRule> databaseRules, List<DMLRule> tableRules, ConnectionFactory connectionFactory, int timeout)
    {
        var result = new DatabaseResult();
        result.SetTitle(database.GetTitle());
        result.SetPriority(database.GetPriority());
        result.SetEnabled(false);
        string databaseName = database.GetTitle();

        if (TSQLHelper.IsSystemDb(databaseName))
        {
            return result;
        }

        if (!server.Databases.Contains(databaseName))
        {
            return result;
        }

        bool allowsWholeDatabase = false;
        // Rules are read in order, and a matching Exclude returns at once. With a matching Include
        // followed by a matching Exclude, the database ends disabled.
        foreach (DMLRule rule in databaseRules)
        {
            if (AD_Utils.IsInWildcards(databaseName, rule.DatabaseName))
            {
                if (rule.Type == DMLRuleType.Exclude)
                {
                    return result;
                }

                if (rule.Type == DMLRuleType.Include)
                {
                    allowsWholeDatabase = true;
                }
            }
        }

        List<DMLRule> matchingRules = (from rule in tableRules
                                       where AD_Utils.IsInWildcards(databaseName, rule.DatabaseName)
                                       select rule).ToList();
        // Each row is one column of one table. A column passes if the whole database is allowed or
        // an Include rule matches its qualified table and column, and no matching Exclude does.
        using (ISqlConnectionWrapper connection = connectionFactory.CreateAgConnection(server))
        {
            connection.Open();
            string query = StringTable.jk(-128502662) + databaseName + StringTable.jk(-128500749) + databaseName + StringTable.jk(-128502553) + databaseName + StringTable.jk(-128502613);
            using (SqlCommand command = new SqlCommand(query, connection.SqlConnection))
            {
                command.CommandTimeout = timeout;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string schema = (string)reader[StringTable.jk(-128500839)];
                        string table = (string)reader[StringTable.jk(-128502677)];
                        string column = (string)reader[StringTable.jk(-128502424)];
                        // The qualified name joins schema and table with a StringTable separator,
                        // and rule TableName patterns are matched against this joined form rather
                        // than the bare table.
                        string qualifiedTable = schema + StringTable.jk(-128502406) + table;
                        bool audited = allowsWholeDatabase;
                        if (!audited)
                        {
                            audited = matchingRules.Any((DMLRule rule) => rule.Type == DMLRuleType.Include && MatchesTableAndColumn(rule, qualifiedTable, column));
                        }

                        if (audited)
                        {
                            audited = !matchingRules.Any((DMLRule rule) => rule.Type == DMLRuleType.Exclude && MatchesTableAndColumn(rule, qualifiedTable, column));
                        }

                        if (audited)
                        {
                            // A table with several passing columns is recorded once, because the
                            // name is added only if it is not already present.
                            if (!result.GetObjectNames().Contains(qualifiedTable))
                            {
                                result.GetObjectNames().Add(qualifiedTable);
                            }
                        }
                    }
                }
            }
        }

        // Enabled only when at least one table survived the rules, so a whole-database Include on
        // a database with no returned rows still ends disabled.
        result.SetEnabled(result.GetObjectNames().Any());
        return result;
    }

    /// <summary>
    /// Both patterns must match: the rule's TableName against the schema-qualified table, and its
    /// ColumnName against the column.
    /// </summary>
    private static bool MatchesTableAndColumn(DMLRule rule, string qualifiedTable, string column)
    {
        bool matches = AD_Utils.IsInWildcards(qualifiedTable, rule.TableName) && AD_Utils.IsInWildcards(column, rule.ColumnName);
        return matches;
    }
}
