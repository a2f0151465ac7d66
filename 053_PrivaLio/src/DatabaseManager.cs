using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Linq;

using PrivaLio.Database;
using PrivaLio.Database.TimeoutManagement;
using PrivaLio.Synchronization;

namespace PrivaLio
{
	/// <summary>
	/// This class contains all methods for work with database.
	/// </summary>
	public class DatabaseManager
	{
		/// <summary>
		/// Name of the DBVersion Table
		/// </summary>
		public const string DBVERSION_TABLE_NAME = "[dbo].[DBVersion]";
		/// <summary>
		/// Timeout values used for connection and database operations
		/// </summary>
		private static IDatabaseTimeout _timeout = new TimeoutRegistryReader();

		#region Connection String

		private static string GetConnectionString(DatabaseConnectionInfo connectionInfo)
		{
            return GetConnectionString(connectionInfo.ServerName, connectionInfo.DatabaseName,
                connectionInfo.WindowsAuthentication, connectionInfo.UserName, connectionInfo.Password);
		}

		private static string GetConnectionString(string serverName, string databaseName, bool integratedSecurity, string userName,
			string password)
		{
			return GetConnectionString(serverName, databaseName, integratedSecurity, userName, password, _timeout.ConnectionTimeout);
		}

		private static string GetConnectionString(string serverName, string databaseName, bool integratedSecurity, string userName,
			string password, int connectionTimeout)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = serverName;
			builder.InitialCatalog = databaseName;
			builder.IntegratedSecurity = integratedSecurity;
			builder.UserID = userName;
			builder.Password = password;
			// Every connection built here also gets the timeout read from the registry reader. The
			// operation timeout is applied separately on each command.
			builder.ConnectTimeout = connectionTimeout;
			return builder.ConnectionString;
		}

		#endregion

		#region Database version

        public static bool CheckDatabaseStructure(string server, string databaseName, bool bIntegrated, string username,
            string password, int databaseVersion, List<int> productList)
        {
            bool result = false;
            string connectString = GetConnectionString(server, databaseName, bIntegrated, username, password);
            // Existence is checked first over a separate connection to master, so a missing
            // database is reported by name instead of as a login failure.
            if (DatabaseExists(server, databaseName, bIntegrated, username, password))
            {
                int operationTimeout = _timeout.OperationTimeout;
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    conn.Open();
                    result = CheckDatabaseStructure(conn, databaseName, databaseVersion, productList, operationTimeout);
                }
            }
            else
            {
                // This exception signals an absent database, which is a different outcome from
                // returning false for a database that is too old.
                throw new DatabaseNotExistsException(string.Format(locStrings.Database_DABASE_NOT_EXISTS, databaseName,
                    server));
            }

            return result;
        }

        public static bool CheckDatabaseStructure(string server, string databaseName, bool bIntegrated, string username,
            string password, int databaseVersion, int productId)
        {
            // The single-product overload wraps the id in a list so both overloads share one
            // comparison rule.
            List<int> productList = new List<int>(1);
            productList.Add(productId);
            return CheckDatabaseStructure(server, databaseName, bIntegrated, username, password, databaseVersion,
                productList);
        }
        /// <summary>
        /// Checks for the version of the database and if not present return false.
        /// If present than check for the major version of the database and if less than the given database version then
        /// return false else return true
        /// </summary>
        private static bool CheckDatabaseStructure(SqlConnection conn, string databaseName, int databaseVersion, List<int> productList, int timeout)
        {
            bool result = false;
            if (conn.State != ConnectionState.Open)
                conn.Open();

            // Used to check whether the database is supposed to refere to the same product or not
            if (IsDBVersionTablePresent(conn, timeout))
            {
                // The local ProductList holds the rows from the table, while the parameter
                // productList holds the ids the caller accepts. Any one shared id counts as a
                // match.
                Dictionary<int, string> ProductList = Get_dbVersionTable(conn, timeout);
                bool productMatch = false;
                if (ProductList.Count > 0)
                {
                    foreach (int pId in productList)
                    {
                        if (ProductList.ContainsKey(pId))
                        {
                            productMatch = true;
                            break;
                        }
                    }
                }

                // An empty DBVersion table counts as a match, so a database with the table but no
                // product rows is accepted and version-checked. Only a non-empty table that lists
                // none of the given products is rejected.
                if (productMatch || ProductList.Count == 0)
                {
                    int currentDBVersion = GetDatabaseVersionMajor(conn, timeout);
                    Trace.TraceInformation("CurrentDBVersion: " + currentDBVersion.ToString());
                    // Zero is treated as a missing version. GetDatabaseVersionMajor returns -1
                    // when the table has no rows, and -1 passes this test only when
                    // databaseVersion is at most -1. Example: stored Major 5 with expected 4 gives
                    // true, and with expected 6 gives false.
                    if (currentDBVersion != 0 && currentDBVersion >= databaseVersion)
                        result = true;
                }
                else
                {
                    // ProductList is known to be non-empty here, so First() cannot throw. The
                    // message names whichever row the dictionary yields first, not a particular
                    // product.
                    var ex = new IncompatibleDatabaseException(string.Format(LocalizedResources.ResourceText059(), ProductList.First().Value));
                    throw ex;
                }
            }
            else
            {
                // A database without the DBVersion table is reported as incompatible rather than
                // as out of date, so the callers never upgrade it.
                throw new IncompatibleDatabaseException(string.Format(LocalizedResources.ResourceText050(), databaseName, "Stats"));
            }

            return result;
        }


        /// <summary>
        /// Checks for the presense of DB Version Table
        /// </summary>
        /// <returns>True if Table is Present else False</returns>
        private static bool IsDBVersionTablePresent(string server, string databaseName, bool bIntegrated,
            string username, string password)
        {
            bool retVal = false;
            string connectString = GetConnectionString(server, databaseName, bIntegrated, username, password);
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                conn.Open();
                retVal = IsDBVersionTablePresent(conn, _timeout.OperationTimeout);
            }
            return retVal;
        }

        /// <summary>
        /// Checks for the presense of DB Version Table
        /// </summary>
        /// <param name="conn">sql connection used for connecting to the database</param>
        /// <param name="timeout">Database operation timeout</param>
        /// <returns>True if Table is Present else False</returns>
        private static bool IsDBVersionTablePresent(SqlConnection conn, int timeout)
        {
            bool retVal = false;
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            using (SqlCommand cmd = conn.CreateCommand())
            {
                // LIKE with a pattern that has no wildcards matches the name exactly, subject to
                // the server collation. The check looks at the table name in any schema, while
                // later queries read dbo.DBVersion.
                cmd.CommandText = "select 1 from information_schema.tables WHERE TABLE_NAME like @tableName";
                cmd.CommandTimeout = timeout;
                cmd.Parameters.AddWithValue("@tableName", "DBVersion");
                SqlDataReader reader = cmd.ExecuteReader();
                using (reader)
                {
                    // Check if any result was returned
                    retVal = reader.HasRows;
                }
            }
            return retVal;
        }

        
        /// <summary>
        /// Gets all rows from the DBVersion table
        /// </summary>
        /// <returns>Returns Dictionary of Product ID and corresponding version value</returns>
        private static Dictionary<int, string> Get_dbVersionTable(string server, string databaseName, bool bIntegrated,
            string username, string password)
        {
            Dictionary<int, string> retVal = new Dictionary<int, string>();
            string connectString = GetConnectionString(server, databaseName, bIntegrated, username, password);
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                conn.Open();
                retVal = Get_dbVersionTable(conn, _timeout.OperationTimeout);
            }
            return retVal;
        }

        /// <summary>
        /// Gets all rows from the DBVersion table
        /// </summary>
        /// <param name="conn">SQl Connection</param>
        /// <param name="timeout">Database operation timeout</param>
        /// <returns>Returns Dictionary of Product ID and corresponding version value</returns>
        private static Dictionary<int, string> Get_dbVersionTable(SqlConnection conn, int timeout)
        {
            Dictionary<int, string> ProductList = new Dictionary<int, string>();
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("select ProductId, Version from {0}", DBVERSION_TABLE_NAME);
                cmd.CommandTimeout = timeout;
                SqlDataReader reader = cmd.ExecuteReader();
                using (reader)
                {
                    while (reader.Read())
                    {
                        object prdId = reader.GetValue(0);
                        object ver = reader.GetValue(1);
                        try
                        {
                            // A row whose ProductId cannot be converted, or that repeats a
                            // ProductId already added, is traced and skipped. The first value seen
                            // for an id wins.
                            ProductList.Add(Convert.ToInt32(prdId), ver.ToString());
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceError("Error converting to int: {0}\n{1}", prdId.ToString(), ex.ToString());
                        }
                    }
                }
            }
            return ProductList;
        }

        /// <summary>
        /// Return the major version of the database from the DBVersion table
        /// </summary>
        private static int GetDatabaseVersionMajor(string server, string databaseName, bool bIntegrated,
            string username, string password)
        {
            int retVal = 0;
            string connectString = GetConnectionString(server, databaseName, bIntegrated, username, password);
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                conn.Open();
                retVal = GetDatabaseVersionMajor(conn, _timeout.OperationTimeout);
            }
            return retVal;
        }

        private static int GetDatabaseVersionMajor(SqlConnection conn, int timeout)
        {
            int retVal = -1;
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("select Major from {0}", DBVERSION_TABLE_NAME);
                cmd.CommandTimeout = timeout;
                SqlDataReader reader = cmd.ExecuteReader();
                using (reader)
                {
                    // Only the first row's Major is read. The SELECT has no ORDER BY, so with
                    // several product rows the row chosen depends on the server.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        retVal = Convert.ToInt32(reader.GetValue(0));
                    }
                }
            }
            return retVal;
        }

        #endregion

        #region Database Manipulation
        /// <summary>
        /// Checks if a database with the given name exists on the server identified by the connection String or not
        /// </summary>
        public static bool DatabaseExists(string server, string databaseName, bool bIntegrated, string username, string password)
        {
            bool result = false;
            string connectString = GetConnectionString(server, "master", bIntegrated, username, password);
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    // The name is lowered only on the server side, so a databaseName passed with
                    // capitals matches only under a case-insensitive collation. The query runs
                    // against master so that it works even when the target database is missing.
                    cmd.CommandText = "select 1 from sys.databases where Lower(name) = @databaseName";
                    cmd.CommandTimeout = _timeout.OperationTimeout;
                    cmd.Parameters.AddWithValue("@databaseName", databaseName);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        result = reader.HasRows;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method will check for the structure of the database and if the structure if older then the one expected by the application
        /// then it will upgrade the database structure
        /// </summary>
        /// <remarks>
        /// Upgrading the structure of the database will not alter or remove any existing objects
        /// </remarks>
        /// <param name="connectionInfo">The connection object that contains the database connection information</param>
        /// <param name="databaseVersion">The version number of the structure of the database the application expects</param>
        /// <param name="info">The product this database corresponds to</param>
        /// <param name="scriptPath">Path to the script file that can be used to upgrade the database</param>
        public static void CheckAndUpgradeDatabase(DatabaseConnectionInfo connectionInfo, int databaseVersion, ProductDatabaseInfo info, string scriptPath)
        {
            List<ProductDatabaseInfo> productList = new List<ProductDatabaseInfo>(1);
            productList.Add(info);
            CheckAndUpgradeDatabase(connectionInfo, databaseVersion, productList, scriptPath);
        }

		/// <summary>
		/// This method will check for the structure of the database and if the structure if older then the one expected by the application
		/// then it will upgrade the database structure
		/// </summary>
		/// <remarks>
		/// Upgrading the structure of the database will not alter or remove any existing objects
		/// </remarks>
		/// <param name="info">The connection object that contains the database connection information</param>
		/// <param name="databaseVersion">The version number of the structure of the database the application expects</param>
		/// <param name="productsInfo">The products this database corresponds to</param>
        /// <param name="scriptPath">Path to the script file that can be used to upgrade the database</param>
        public static void CheckAndUpgradeDatabase(DatabaseConnectionInfo info, int databaseVersion, IEnumerable<ProductDatabaseInfo> productsInfo, string scriptPath)
        {
            CheckAndUpgradeDatabase(info.ServerName, info.DatabaseName, info.WindowsAuthentication, info.UserName, info.Password, databaseVersion, productsInfo, scriptPath);
		}

		/// <summary>
		/// This method will check for the structure of the database and if the structure if older then the one expected by the application
		/// then it will upgrade the database structure
		/// </summary>
		/// <remarks>
		/// Upgrading the structure of the database will not alter or remove any existing objects
		/// </remarks>
		/// <param name="databaseVersion">The version number of the structure of the database the application expects</param>
        /// <param name="info">The product this database corresponds to</param>
        /// <param name="scriptPath">Path to the script file that can be used to upgrade the database</param>
        public static void CheckAndUpgradeDatabase(string server, string databaseName, bool bIntegrated, string username, string password, int databaseVersion, ProductDatabaseInfo info, string scriptPath)
        {
            List<ProductDatabaseInfo> productList = new List<ProductDatabaseInfo>(1);
            productList.Add(info);
            CheckAndUpgradeDatabase(server, databaseName, bIntegrated, username, password, databaseVersion, productList, scriptPath);
        }

        /// <summary>
        /// This method will check for the structure of the database and if the structure if older then the one expected by the application
        /// then it will upgrade the database structure
        /// </summary>
        /// <remarks>
        /// Upgrading the structure of the database will not alter or remove any existing objects
        /// </remarks>
        /// <param name="databaseVersion">The version number of the structure of the database the application expects</param>
        /// <param name="info">The products this database corresponds to</param>
        /// <param name="scriptPath">Path to the script file that can be used to upgrade the database</param>
        public static void CheckAndUpgradeDatabase(string server, string databaseName, bool bIntegrated, string username, string password, int databaseVersion, IEnumerable<ProductDatabaseInfo> info, string scriptPath)
        {
            string connection = GetConnectionString(server, databaseName, bIntegrated, username, password);
            bool databaseUpToDate = true;
            int timeout = _timeout.OperationTimeout;
            using (SqlConnection conn = new SqlConnection(connection))
            {
                conn.Open();
                try
                {
                    List<int> prodCodeList = new List<int>();
                    foreach (var i in info)
                        prodCodeList.Add(i.ProductId);
                    // A DatabaseNotExistsException is treated as out of date so the script runs.
                    // An IncompatibleDatabaseException is not caught here and leaves the method
                    // before any upgrade or DBVersion row is written.
                    databaseUpToDate = CheckDatabaseStructure(conn, databaseName, databaseVersion, prodCodeList, timeout);
                }
                catch (DatabaseNotExistsException)
                {
                    databaseUpToDate = false;
                }

                if (!databaseUpToDate)
                {
                    // Must match the name used in UpgradeDatabase so both paths share the same
                    // lock.
                    string mutexName = @"Global\NW_SA_DBUPGRADE_" + databaseName;
                    try
                    {
                        using (var mutex = SynchronizationPrimitives.CreateMutex(mutexName))
                        {
                            // The mutex name is built from the database name with the Global
                            // prefix, so every process on this machine upgrading the same database
                            // waits here and the script never runs twice at once. Other databases
                            // use other mutexes and do not block each other.
                            mutex.WaitOne();
                            UpgradeDatabase(conn, timeout, scriptPath);
                            mutex.ReleaseMutex();
                        }
                    }
                    catch (Exception x)
                    {
                        // Any upgrade failure, including a script error or a timeout, is only
                        // traced and not rethrown. The DBVersion rows below are still populated
                        // afterwards, so callers cannot tell from this method whether the upgrade
                        // ran.
                        Trace.TraceError(string.Format(locStrings.Database_INSTALL_PROC_FAIL, databaseName, x.Message, x.StackTrace));
                    }
                }

                // This runs whether the database was already current, was upgraded, or failed to
                // upgrade. It is given every product passed in, not only the one that matched.
                foreach (var i in info)
                {
                    DB_Utils.PopulateDBVersion(conn, i.ProductId, i.ProductName);
                }
            }
        }
        #endregion

        #region Stored procedures

        public static void UploadBranding(string server, string databaseName, bool bIntegrated, string username, string password,
            string LinkText, string LinkAction, byte[] ReportLogo)
        {
            // Every pooled connection in the process is cleared before this call, not only the
            // pools for this database.
            SqlConnection.ClearAllPools();
            var connString = GetConnectionString(server, databaseName, bIntegrated, username, password);
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                UploadBranding(conn, _timeout.OperationTimeout, LinkText, LinkAction, ReportLogo);
            }
        }

        private static void UploadBranding(SqlConnection conn, int timeout, string LinkText, string LinkAction, byte[] ReportLogo)
        {
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "SetBrandSettings";
                cmd.Parameters.Add(new SqlParameter("@LinkText", SqlDbType.NVarChar));
                cmd.Parameters.Add(new SqlParameter("@LinkAction", SqlDbType.NVarChar));
                // No size is given, so the length comes from the assigned value. A null array is
                // sent as a null parameter only if ADO.NET maps it that way, and DBNull.Value is
                // not substituted.
                cmd.Parameters.Add(new SqlParameter("@ReportLogo", SqlDbType.VarBinary));
                cmd.Parameters["@LinkText"].Value = LinkText;
                cmd.Parameters["@LinkAction"].Value = LinkAction;
                cmd.Parameters["@ReportLogo"].Value = ReportLogo;
                cmd.CommandTimeout = timeout;
                cmd.ExecuteNonQuery();
            }

        }

        public static void UpgradeDatabase(string server, string databaseName, bool bIntegrated,
            string username, string password, string scriptPath)
        {
            string connection = GetConnectionString(server, databaseName, bIntegrated, username, password);
			string mutexName = @"Global\NW_SA_DBUPGRADE_" + databaseName;
            try
            {
				using (var mutex = SynchronizationPrimitives.CreateMutex(mutexName))
				{
					// The mutex is taken before the connection opens, so waiting callers do not
					// hold database connections.
					mutex.WaitOne();
					using (SqlConnection conn = new SqlConnection(connection))
					{
						conn.Open();
						UpgradeDatabase(conn, _timeout.OperationTimeout, scriptPath);
					}
					mutex.ReleaseMutex();
				}
            }
            catch (Exception x)
            {
                Trace.TraceError(string.Format(locStrings.Database_INSTALL_PROC_FAIL, databaseName, x.Message, x.StackTrace));
            }
        }

        private static void UpgradeDatabase(SqlConnection conn, int timeout, string scriptPath)
        {
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            using (SqlCommand cmd = conn.CreateCommand())
            {
                using (StreamReader sr = new StreamReader(File.OpenRead(scriptPath)))
                {
                    // The whole file is sent as a single batch. GO separators are a client tool
                    // convention and are not understood by the server in a single command.
                    cmd.CommandText = sr.ReadToEnd();
                }
                cmd.CommandTimeout = timeout;
                cmd.ExecuteNonQuery();
            }

        }

        public static void DatabaseCleanUp(string server, string databaseName, bool bIntegrated,
            string username, string password, int storeRecDays)
        {
            DatabaseCleanUp(server, databaseName, bIntegrated, username, password, storeRecDays, null, null);
        }

        public static void DatabaseCleanUp(string server, string databaseName, bool bIntegrated, string username,
            string password, int storeRecDays, string moName)
        {
            DatabaseCleanUp(server, databaseName, bIntegrated, username, password, storeRecDays, moName, null);
        }

        public static void DatabaseCleanUp(string server, string databaseName, bool bIntegrated,
            string username, string password, int storeRecDays, int productCode)
        {
            DatabaseCleanUp(server, databaseName, bIntegrated, username, password, storeRecDays, null, productCode);
        }

        public static void DatabaseCleanUp(string server, string databaseName, bool bIntegrated, string username,
            string password, int storeRecDays, string moName, int? productCode)
        {
            string connectString = GetConnectionString(server, databaseName, bIntegrated, username, password);
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "dbo.OldRecords_Delete";
                    cmd.Parameters.Add(new SqlParameter("@regLasted", SqlDbType.DateTime));
                    // The cutoff is computed from local time and then converted to UTC. Example:
                    // with storeRecDays 30, records registered before the time exactly 30 days
                    // ago, in UTC, are passed as the cutoff. A negative value moves the cutoff
                    // into the future.
                    DateTime date = DateTime.Now;
                    date = date.AddDays(-1 * storeRecDays);
                    cmd.Parameters["@regLasted"].Value = date.ToUniversalTime();

                    // Optional parameters are added only when given, so the stored procedure's own
                    // defaults apply when they are omitted.
                    if (moName != null)
                    {
                        cmd.Parameters.Add(new SqlParameter("@MOName", SqlDbType.NVarChar));
                        cmd.Parameters["@MOName"].Value = moName;
                    }
                    if (productCode.HasValue)
                    {
                        cmd.Parameters.Add(new SqlParameter("@ProductCode", SqlDbType.Int));
                        cmd.Parameters["@ProductCode"].Value = productCode;
                    }
                    cmd.CommandTimeout = _timeout.OperationTimeout;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion


    }
}
