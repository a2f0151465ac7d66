/*
 * Wraps SQL Server administration for one server and one set of credentials: checking
 * connectivity, reading the login, server name and version, creating, dropping and probing
 * databases, running schema scripts, and checking the stored version and collector codes. Each
 * public operation builds a fresh connection string through GetConnectionStringBuilder from the
 * constructor's values and the current ConnectTimeout, then opens its own connection and disposes
 * it before returning. Most public methods delegate to private helpers that let SqlException
 * escape. The public wrapper traces the error and passes it to
 * DatabaseSqlException.ThrowDatabaseSqlException with a message from ErrorMessageFormats.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.DatabaseInterop
{
    /// <summary>
    /// Holds no open connection between calls, so instances keep only the server, credentials and
    /// optional timeouts.
    /// </summary>
    public class DatabaseService : IDatabaseService
    {
        /// <summary>
        /// Sent as the ApplicationName of every connection string built here, so all sessions this
        /// class opens show the same program name on the server.
        /// </summary>
        private static readonly string ApplicationNameInternal = "Ellavan_Auditor_StateInTime_Database_Feature";

        /// <summary>
        /// Formatted with the bracket-escaped database name by the private CreateDatabase(string)
        /// and run against the server's default catalog.
        /// </summary>
        private static readonly string CreateDatabaseMessageFormat = "<create database statement>";

        private static readonly string SelectDatabaseVersionCommand = "<select database version statement>";

        private static readonly string SelectPropertiesFormat = "<select database properties statement>";

        /// <summary>
        /// The same escaped name fills all three placeholders. Switching to SINGLE_USER WITH
        /// ROLLBACK IMMEDIATE disconnects other sessions and rolls back their open transactions, so
        /// the DROP is not blocked by them. MULTI_USER is restored before the drop runs.
        /// </summary>
        private static readonly string DropDatabaseMessageFormat =
            "ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE ALTER DATABASE [{0}] SET MULTI_USER DROP DATABASE [{0}]";

        /// <summary>
        /// The name sits inside a single-quoted literal, so callers must pass it through
        /// EscapeLiteral first.
        /// </summary>
        private static readonly string SelectDatabasesMessageFormat = @"select database_id from sys.databases where name = '{0}'";

        /// <summary>
        /// Executed unformatted by both HasDatabaseSchema and DatabaseHasSchemaInformation, on a
        /// connection whose initial catalog is the database being checked.
        /// </summary>
        private static readonly string SelectDatabaseInformationSchemaFormat = 
            "USE [{0}] EXEC sp_helptext '[dbo].[RSProps_UPS]'";

        private static readonly string UpdateCollectorCodeSchemeFormat = "<update collector code statement>";

        private static readonly string CreateDatabaseInformationSchemaFormat = "<database information schema text>";

        /// <summary>
        /// Column name looked up case-insensitively in the version query's result to find the
        /// stored version value.
        /// </summary>
        private static readonly string SelectPropertyIdProperty = "PropertyId";

        private static readonly string SelectServerVersionCommand = @"select SERVERPROPERTY('ProductVersion')";

        private static readonly string SelectSqlLoginName = @"SELECT SYSTEM_USER;";

        /// <summary>
        /// Reads the name the server reports for itself, which can differ from the DataSource the
        /// caller connected through.
        /// </summary>
        private static readonly string SelectOriginalSqlServer = "SELECT CONVERT(sysname, SERVERPROPERTY('ServerName'))";

        /// <summary>
        /// Stores the values only and opens nothing, so a bad server or bad credentials surface on
        /// the first call, for example CheckSqlServer. User and password are ignored when
        /// integratedSecurityEnabled is true.
        /// </summary>
        public DatabaseService(string sqlServer, bool integratedSecurityEnabled, string user, string password)
        {
            SqlServer = sqlServer;
            IntegratedSecurityEnabled = integratedSecurityEnabled;
            User = user;
            Password = password;
        }

        public void CheckSqlServer()
        {
            // Opening the connection is the whole check. It succeeds silently, and a login or
            // network failure shows up as SqlException.
            var connectionStringBuilder = GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User, Password);

            try
            {
                using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
                connection.Open();
            }
            catch (SqlException sqlException)
            {
                // The error number is zero-padded to eight digits, so error 4060 is logged as
                // "[00004060]".
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessage, SqlServer, sqlException.Message), sqlException);
            }
        }

        public string GetSqlLoginName()
        {
            var connectionStringBuilder = GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User, Password);
            // Stays null if SYSTEM_USER comes back as a non-string. It is also returned as null if
            // the helper below returns instead of throwing.
            string userName = null;

            try
            {
                using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
                connection.Open();

                using var command = connection.CreateCommand();
                command.CommandText = SelectSqlLoginName;
                using SqlDataReader reader = command.ExecuteReader();
                reader.Read();
                userName = reader.GetValue(0) as string;
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessage, SqlServer, sqlException.Message), sqlException);
            }
            return userName;
        }

        public string GetOriginalSqlServerName()
        {
            // Returned as an empty string only if the exception helper returns without throwing.
            // ExecuteScalar yielding DBNull gives null instead.
            var originalServerName = string.Empty;
            try
            {
                originalServerName = GetOriginalServerNameNoExceptions();
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessage, SqlServer, sqlException.Message), sqlException);
            }
            return originalServerName;
        }

        /// <summary>
        /// Lets SqlException escape so the public wrapper can translate it.
        /// </summary>
        private string GetOriginalServerNameNoExceptions()
        {
            var connectionStringBuilder = GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User, Password);
            using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(SelectOriginalSqlServer, connection);
            return command.ExecuteScalar() as string;
        }

        /// <summary>
        /// Both steps share one try block, so a failure in either is reported with the
        /// database-specific message. If the schema script fails, the database created by the first
        /// step is not dropped here.
        /// </summary>
        public void CreateDatabase(string database, string dbScriptText)
        {
            try
            {
                // The database must exist before the schema step, because that step connects with
                // the new database as its initial catalog.
                CreateDatabase(database);
                UpdateDatabaseSchemaWithoutExceptions(database, dbScriptText);
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessageWithDB, database, SqlServer, sqlException.Message), sqlException);
            }
        }

        /// <summary>
        /// The false after the catch is reached only when the exception helper returns instead of
        /// throwing.
        /// </summary>
        public bool DatabaseExists(string database)
        {
            try
            {
                return DatabaseExistsNoExceptions(database);
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessage, SqlServer, sqlException.Message), sqlException);
            }
            return false;
        }

        public void DeleteDatabase(string database)
        {
            try
            {
                // Escaping "]" keeps the name inside the bracket quoting. For example "a]b"
                // becomes "a]]b" in all three statements.
                var sqlStr = string.Format(DropDatabaseMessageFormat, EscapeIdentifier(database));
                ExecutedDatabaseScript(sqlStr);
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseDeletionErrorMessage, database, SqlServer, sqlException.Message), sqlException);
            }
        }

        /// <summary>
        /// Does nothing for a database that does not exist. For an existing database it checks the
        /// schema marker and then the collector codes, in that order.
        /// </summary>
        public void ValidateDatabaseName(string database, int dbCollectorVersion, IEnumerable<int> compatibleCollectorCodes)
        {
            try
            {
                ValidateDatabaseNameNoExceptions(database, dbCollectorVersion, compatibleCollectorCodes);
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessage, SqlServer, sqlException.Message), sqlException);
            }
        }

        /// <summary>
        /// True when the schema query returns any first cell, false when it returns no rows.
        /// </summary>
        public bool HasSchema(string database)
        {
            try
            {
                return HasDatabaseSchema(database);
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessage, SqlServer, sqlException.Message), sqlException);
            }
            return false;
        }

        public void UpdateDatabaseSchema(string database, string dbScriptText)
        {
            try
            {
                UpdateDatabaseSchemaWithoutExceptions(database, dbScriptText);
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessageWithDB, database, SqlServer, sqlException.Message), sqlException);
            }
        }

        /// <summary>
        /// InvalidDatabaseVersionException is not a SqlException, so it passes through the catch
        /// unchanged. Only server errors are wrapped.
        /// </summary>
        public void ValidateDatabaseVersion(string database, int dbCollectorVersion)
        {
            try
            {
                if (!CurrentDatabaseVersionEqualsDbCollectorVersion(database, dbCollectorVersion))
                    throw new InvalidDatabaseVersionException(database, SqlServer);
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                var errorMessage  = string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessage, SqlServer, sqlException.Message);
                var serverException = sqlException;
                DatabaseSqlException.ThrowDatabaseSqlException(errorMessage, serverException);
            }
        }

        /// <summary>
        /// The collector code and name are formatted straight into the update statement text, which
        /// then runs inside the target database.
        /// </summary>
        public void UpdateDatabaseCollectorCode(string database, int collectorCode, string collectorName)
        {
            try
            {
                // Placeholder 0 is the numeric code and placeholder 1 is the name.
                var updateScript = string.Format(UpdateCollectorCodeSchemeFormat, collectorCode, collectorName);
                UpdateDatabasePropertyWithoutExceptions(database, updateScript);
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessage, SqlServer, sqlException.Message), sqlException);
            }
        }

        /// <summary>
        /// Targets the pool for the server-level connection string, with an empty initial catalog.
        /// </summary>
        public void ClearPool()
        {
            InternalClearPool(GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User, Password));
        }

        /// <summary>
        /// ADO.NET keys pools by the exact connection string, so this clears the pool for
        /// connections made with this database as the catalog. ClearPool leaves that pool alone.
        /// </summary>
        public void ClearDatabasePool(string database)
        {
            InternalClearPool(GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User, Password, database));
        }

        public string GetServerVersion()
        {
            string serverVersion;
            try
            {
                serverVersion = GetServerVersionNoExceptions();
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessage, SqlServer, sqlException.Message), sqlException);
                // Needed because the compiler cannot tell whether the helper throws. The empty
                // string is returned only if it does not.
                serverVersion = string.Empty;
            }
            return serverVersion;
        }

        private string GetServerVersionNoExceptions()
        {
            var connectionStringBuilder = GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User, Password);
            using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(SelectServerVersionCommand, connection);
            return command.ExecuteScalar() as string;
        }

        /// <summary>
        /// Read by GetConnectionStringBuilder each time a connection string is built. Null keeps
        /// the SqlConnectionStringBuilder default.
        /// </summary>
        public int? ConnectTimeout
        {
            get { return _ConnectTimeout; }
            set { _ConnectTimeout = value; }
        }
        private int? _ConnectTimeout;

        /// <summary>
        /// Applied only in UpdateDatabasePropertyWithoutExceptions. Every other command here uses
        /// the SqlCommand default timeout.
        /// </summary>
        public int? CommandTimeout
        {
            get { return _CommandTimeout; }
            set { _CommandTimeout = value; }
        }
        private int? _CommandTimeout;

        public static string ApplicationName => ApplicationNameInternal;

        private string _sqlServer;
        private string SqlServer
        {
            get { return _sqlServer; }
            set { _sqlServer = value; }
        }

        private bool _integratedSecurityEnabled;
        private bool IntegratedSecurityEnabled
        {
            get { return _integratedSecurityEnabled; }
            set { _integratedSecurityEnabled = value; }
        }

        private string _user;
        private string User
        {
            get { return _user; }
            set { _user = value; }
        }

        private string _password;
        private string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        private SqlConnectionStringBuilder GetConnectionStringBuilder(string sqlServer, bool integratedSecurityEnabled, string user, string password)
        {
            // An empty initial catalog makes the server use the login's default database.
            return GetConnectionStringBuilder(sqlServer, integratedSecurityEnabled, user, password, string.Empty);
        }

        private SqlConnectionStringBuilder GetConnectionStringBuilder(string sqlServer, bool integratedSecurityEnabled, string user, string password, string initialCatalog)
        {
            // A new builder on every call, so changes to ConnectTimeout affect the next operation
            // without any reset.
            var connectionStringBuilder = new SqlConnectionStringBuilder
            {
                ApplicationName = ApplicationNameInternal,
                DataSource = sqlServer,
                IntegratedSecurity = integratedSecurityEnabled,
                InitialCatalog = initialCatalog
            };

            // With integrated security the Windows identity is used, and the stored user and
            // password are left out of the connection string.
            if (!integratedSecurityEnabled)
            {
                connectionStringBuilder.UserID = user;
                connectionStringBuilder.Password = password;
            }

            if (ConnectTimeout != null)
                connectionStringBuilder.ConnectTimeout = ConnectTimeout.Value;

            return connectionStringBuilder;
        }

        /// <summary>
        /// Runs any non-query script with the target database as the initial catalog. Both schema
        /// scripts and collector-code updates go through here.
        /// </summary>
        private void UpdateDatabasePropertyWithoutExceptions(string database, string updateScript)
        {
            var connectionStringBuilder = GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User, Password, database);

            using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(updateScript, connection);
            // Null leaves the command at its default timeout, which can cut off long schema
            // scripts.
            if (CommandTimeout != null)
                command.CommandTimeout = CommandTimeout.Value;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses the server-level connection with no catalog, which suits CREATE and DROP DATABASE
        /// statements.
        /// </summary>
        private void ExecutedDatabaseScript(string script)
        {
            var connectionStringBuilder = GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User, Password);

            using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(script, connection);
            command.ExecuteNonQuery();
        }

        private void CreateDatabase(string database)
        {
            var createDatabaseStr = string.Format(CreateDatabaseMessageFormat, EscapeIdentifier(database));
            ExecutedDatabaseScript(createDatabaseStr);
        }

        /// <summary>
        /// Compares only the first row of the version query. If no column named PropertyId exists,
        /// versionIndex stays -1, so the result is true only when dbCollectorVersion is -1.
        /// </summary>
        private bool CurrentDatabaseVersionEqualsDbCollectorVersion(string database, int dbCollectorVersion)
        {
            var connectionStringBuilder = GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User,
                Password, database);

            using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(SelectDatabaseVersionCommand, connection);
            using var reader = command.ExecuteReader();
            // An empty result counts as a mismatch, so ValidateDatabaseVersion throws
            // InvalidDatabaseVersionException for it.
            if (!reader.HasRows)
                return false;

            reader.Read();
            var versionIndex = -1;
            for (var index = 0; index < reader.FieldCount; index++)
            {
                if (!reader.GetName(index).Equals(SelectPropertyIdProperty, StringComparison.CurrentCultureIgnoreCase))
                    continue;
                // This unboxing cast requires the column to hold an int. A value of another type
                // such as bigint throws InvalidCastException, which the SqlException catch in the
                // caller does not translate.
                versionIndex = (int)reader.GetValue(index);
                break;
            }

            return dbCollectorVersion == versionIndex;
        }

        /// <summary>
        /// Connects at server level because the database may not exist yet.
        /// </summary>
        private bool DatabaseExistsNoExceptions(string database)
        {
            var connectionStringBuilder = GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User, Password);

            using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(string.Format(SelectDatabasesMessageFormat, EscapeLiteral(database)), connection);
            // ExecuteScalar returns null when no row matches, so existence means at least one row
            // was returned.
            return command.ExecuteScalar() != null;
        }

        private void ValidateDatabaseNameNoExceptions(string database, int dbCollectorVersion, IEnumerable<int> compatibleCollectorCodes)
        {
            // Calls the public DatabaseExists, so any SqlException raised there is already
            // translated before this method's caller sees it.
            if (!DatabaseExists(database))
                return;

            // The error is raised with a null inner exception because no server error is involved,
            // only a missing or different schema marker.
            if (!DatabaseHasSchemaInformation(database))
            {
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseInformationSchema403, database), null);
            }

            // Runs only when the marker check passed, or when the helper returned without
            // throwing.
            CurrentDatabaseHasRequiredCollectorCode(database, dbCollectorVersion, compatibleCollectorCodes);
        }

        /// <summary>
        /// Passes when there are no property rows, or when any stored code equals
        /// dbCollectorVersion or any of compatibleCollectorCodes. Example: stored
        /// {(5,"X"),(7,"Y")}, version 8 and compatible {3,7} pass through 7. Compatible {3} fails,
        /// and the message names "X".
        /// </summary>
        private void CurrentDatabaseHasRequiredCollectorCode(string database, int dbCollectorVersion, IEnumerable<int> compatibleCollectorCodes)
        {
            var schemas = GetDatabaseProperties(database);
            // A database with no property rows is accepted without any check.
            if (schemas.Count() == 0)
                return;
            
            // Deferred query over a materialized list, so it can be enumerated twice below without
            // touching the database again.
            var schemaCodesList = schemas.Select(schema => schema.Key);

            // current DB collector version is always supported
            if (schemaCodesList.Contains(dbCollectorVersion))
                return;

            // The message uses the value of the first stored row, so with several rows the others
            // are not mentioned.
            if (compatibleCollectorCodes.Intersect(schemaCodesList).Count() == 0)
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseInformationSchema409, database, schemas.First().Value), null);
        }

        /// <summary>
        /// Returns true if database contains valid Ellavan Auditor information schema
        /// </summary>
        /// <param name="database"></param>
        /// <returns>Database has scheme or not</returns>
        private bool DatabaseHasSchemaInformation(string database)
        {
            // Reads every definition row of the procedure and treats the database as valid if any
            // row's combined text matches the expected schema text.
            var connectionStringBuilder = GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User, Password, database);

            using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(SelectDatabaseInformationSchemaFormat, connection);
            using var reader = command.ExecuteReader();

            // Note the direction: no rows at all returns true, the same as a match.
            if (!reader.HasRows)
                return true;

            reader.Read();
            do
            {
                // Joins the first two columns of the row with one space. The result must equal the
                // expected text exactly, with case and whitespace counted.
                var text = string.Format("{0} {1}", Convert.ToString(reader.GetValue(0)), Convert.ToString(reader.GetValue(1)));
                if (text.Equals(CreateDatabaseInformationSchemaFormat))
                    return true;
            }
            while (reader.Read());
            return false;
        }

        /// <summary>
        /// Returns every row of the properties query as (code, name) pairs, in reader order. An
        /// empty list means no rows.
        /// </summary>
        private IEnumerable<KeyValuePair<int, string>> GetDatabaseProperties(string database)
        {
            var sqlConnectionStringBuilder = GetConnectionStringBuilder(SqlServer, IntegratedSecurityEnabled, User, Password, database);
            var properties = new List<KeyValuePair<int, string>>();
            using var connection = new SqlConnection(sqlConnectionStringBuilder.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(SelectPropertiesFormat, connection);
            using var reader = command.ExecuteReader();
            
            while (reader.Read())
            {
                // Convert.ToInt32 accepts any convertible numeric or string value, unlike the
                // direct cast used for the version column.
                properties.Add(new KeyValuePair<int, string>(Convert.ToInt32(reader.GetValue(0)), Convert.ToString(reader.GetValue(1))));
            }
            
            return properties;
        }

        /// <summary>
        /// Differs from DatabaseHasSchemaInformation: this one only tests that the query returns a
        /// first cell and does not compare its text.
        /// </summary>
        private bool HasDatabaseSchema(string database)
        {
            var connectionStringBuilder = GetConnectionStringBuilder(SqlServer,
                IntegratedSecurityEnabled, User, Password, database);

            using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(SelectDatabaseInformationSchemaFormat, connection);
            // A database where the procedure is absent makes sp_helptext raise an error, which
            // HasSchema wraps as a connection error instead of returning false.
            return command.ExecuteScalar() != null;
        }

        /// <summary>
        /// The completion trace is written only if the script ran without throwing.
        /// </summary>
        private void UpdateDatabaseSchemaWithoutExceptions(string database, string dbScriptText)
        {
            Trace.TraceInformation("Creating database \"{0}\" schema...", database);
            UpdateDatabasePropertyWithoutExceptions(database, dbScriptText);
            Trace.TraceInformation("Database \"{0}\" schema is created.", database);
        }

        /// <summary>
        /// A connection is opened first because SqlConnection.ClearPool takes a connection instance
        /// and clears the pool that instance belongs to.
        /// </summary>
        private void InternalClearPool(SqlConnectionStringBuilder connectionStringBuilder)
        {
            try
            {
                using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
                connection.Open();
                // Connections already in use are discarded when they are closed instead of going
                // back to the pool.
                SqlConnection.ClearPool(connection);
            }
            catch (SqlException sqlException)
            {
                Trace.TraceError("{0}: [{1:D8}]", sqlException.Message, sqlException.Number);
                DatabaseSqlException.ThrowDatabaseSqlException(string.Format(ErrorMessageFormats.DatabaseConnectionErrorMessage, SqlServer, sqlException.Message), sqlException);
            }
        }

        /// <summary>
        /// Null passes through as null. The result is meant for use inside [ ] delimiters only.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name?.Replace("]", "]]");
        }

        /// <summary>
        /// Doubles single quotes for use inside a '...' literal. For example "O'Neil" becomes
        /// "O''Neil". Null passes through.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
