/*
 * Declares operations for working with SQL Server databases: checking the server, creating,
 * updating, probing and deleting databases from script text, validating names and versions against
 * collector codes, clearing connection pools and reading server and login details.
 */
using System.Collections.Generic;
using System.Data.SqlClient;


namespace Ellavan.DatabaseInterop
{
    public interface IDatabaseService
    {
        void CheckSqlServer();

        void CreateDatabase(string database, string dbScriptText);

        void UpdateDatabaseSchema(string database, string dbScriptText);

        bool DatabaseExists(string database);

        bool HasSchema(string database);

        void DeleteDatabase(string database);

        void ValidateDatabaseName(string database, int dbCollectorVersion, IEnumerable<int> compatibleCollectorCodes);

        void ValidateDatabaseVersion(string database, int dbCollectorVersion);

        void UpdateDatabaseCollectorCode(string database, int collectorCode, string collectorName);

        string GetSqlLoginName();

        string GetOriginalSqlServerName();

        void ClearPool();

        void ClearDatabasePool(string database);

        string GetServerVersion();

        /// <summary>
        /// Nullable, so an implementation may leave this timeout unset.
        /// </summary>
        int? CommandTimeout { get; set; }

        int? ConnectTimeout { get; set; }
    }
}
