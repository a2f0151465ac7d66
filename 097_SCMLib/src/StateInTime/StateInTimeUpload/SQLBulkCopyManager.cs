/*
 * Copies one or more DataTables into SQL Server tables inside a single transaction, and retries
 * the whole batch on some SQL errors. WriteToDatabase first reopens the connection through
 * TimeoutOpenSqlConnection. It then decides whether to add CheckConstraints by looking the
 * database up once per data source and database name, and keeps the answer in a static dictionary
 * shared by all instances. Each pass either commits every table or rolls back. The catch path then
 * uses the exception type and SQL error number to choose between another pass and a rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public class SQLBulkCopyManager : IBulkCopyManager
    {
        public SQLBulkCopyManager(SqlConnection connection, int operationTimeout)
        {
            _connection = connection;
            SetOperationTimeout(operationTimeout);
        }

        /// <summary>
        /// Keyed by DatabaseData, whose equality ignores case, so 'SRV'/'Db' and 'srv'/'db' share
        /// one entry. It lives for the whole process, and an entry is added only after the lookup
        /// query returns without throwing.
        /// </summary>
        private static readonly Dictionary<DatabaseData, bool> fileGrowthConfiguration = new Dictionary<DatabaseData, bool>();
        private SqlConnection _connection;
        private bool _isFileGrowthConfigured;
        /// <summary>
        /// The constructor always overwrites this with its argument.
        /// </summary>
        private int _operationTimeout = 300; // 5 min
        private int _maxDeadLocksCount = 4000;
        private int _maxRetryTransactionCount = 3;
        private int _fireTriggers = -1;
        private int _batchSize = 50000;

        private int GetOperationTimeout()
        {
            return _operationTimeout;
        }

        private void SetOperationTimeout(int value)
        {
            _operationTimeout = value;
        }

        /// <summary>
        /// Treats the database as configured when sys.databases has a row whose name starts with
        /// the connection's database name and whose id parses to a positive integer. Because of
        /// LIKE with a trailing '%', 'Sales' also matches 'Sales2', and ExecuteScalar takes the
        /// first row. No row, a null result or an id of zero gives false.
        /// </summary>
        private static bool GetFileGrowthConfigured(SqlConnection connection)
        {
            object dbId = null;
            string query = "select database_id from sys.databases where name like @dbName + '%'";
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.Parameters.AddWithValue("@dbName", connection.Database);
                dbId = cmd.ExecuteScalar();
                int id;
                if (dbId != null && Int32.TryParse(dbId.ToString(), out id))
                    return id > 0;
            }
            return false;
        }

        public void WriteToDatabase(DataTable[] Tables, string[] destinations)
        {
            DatabaseData dbData = null;
            int retryAttemptCount = 0, deadLocksCount = 0;
            bool success = false;
            // Open on this wrapper only acts on a closed or broken connection, so calling it at
            // the top of each pass leaves an open connection as it is and reopens one after a
            // failed pass.
            IOpenConnectionOperation connectionOperation = new TimeoutOpenSqlConnection(_connection);
            while (!success)
            {
                connectionOperation.Open();
                var options = SqlBulkCopyOptions.Default;
                try
                {
                    // A failure while checking is only logged. Options stay at Default and no
                    // entry is cached, so the next call checks again.
                    dbData = new DatabaseData();
                    dbData.SetDataSource(_connection.DataSource);
                    dbData.SetDatabase(_connection.Database);
                    bool isConfigured;
                    if (!fileGrowthConfiguration.TryGetValue(dbData, out isConfigured))
                    {
                        Trace.TraceInformation("Checking if file growth is already configured on database [{0}] with source [{1}] ...", _connection.Database, _connection.DataSource);
                        isConfigured = GetFileGrowthConfigured(_connection);
                        Trace.TraceInformation("File growth already configured => [{0}]", isConfigured);
                        fileGrowthConfiguration.Add(dbData, isConfigured);
                    }
                    if (isConfigured)
                        options = options | SqlBulkCopyOptions.CheckConstraints;
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("Failed to check if file growth is configured on database due to [{0}]", e);
                }
                using (SqlTransaction transaction = _connection.BeginTransaction("BulkCopyTransaction"))
                {
                    using (SqlBulkCopy s = new SqlBulkCopy(_connection, options, transaction))
                    {
                        try
                        {
                            s.BulkCopyTimeout = _operationTimeout;
                            // Only surplus tables are rejected; surplus destination names are
                            // ignored. The exception is thrown inside the try, so it goes through
                            // rollback and, not being a SqlException, is rethrown without a retry.
                            if (Tables.GetLength(0) > destinations.GetLength(0))
                            {
                                throw new Exception("There are more tables to copy, than names to copy them to");
                            }
                            // All tables share one SqlBulkCopy and one transaction, so tables pair
                            // with names by index, and a failure on any table undoes the ones
                            // already written. An empty Tables array commits an empty transaction.
                            for (int i = 0; i < Tables.GetLength(0); i++)
                            {
                                s.DestinationTableName = destinations[i];
                                s.WriteToServer(Tables[i]);
                            }
                            transaction.Commit();
                            success = true;
                        }
                        catch (Exception e)
                        {
                            retryAttemptCount++;

                            Trace.TraceError("Exception while trying to BulkInsert [{0}] [{1}] [Attempt {2}]...", e.GetType(), e.Message, retryAttemptCount);

                            // A rollback that throws InvalidOperationException is counted and
                            // tolerated until it has happened more than _maxRetryTransactionCount
                            // times (the fourth), and then the original exception is rethrown. Any
                            // other rollback failure is logged and rethrown at once, ending the
                            // loop.
                            try
                            {
                                transaction.Rollback();
                            }
                            catch (InvalidOperationException ioe)
                            {
                                deadLocksCount++;
                                Trace.TraceError("Exception while trying to Rollback transaction [{0}] [{1}]...", ioe.GetType(), ioe.Message);
                                if (deadLocksCount > _maxRetryTransactionCount)
                                {
                                    throw e;
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError("Exception while trying to Rollback transaction [{0}] [{1}]...", ex.GetType(), ex.Message);
                                if (ex.GetType().Name == "COMException")
                                {
                                    Trace.TraceError("BulkCopyManager try no: {1}: {0}", ex.ToString(), retryAttemptCount);
                                }
                                else
                                {
                                    Trace.TraceError("DatabaseOperator try no: {1}: {0}", ex.ToString(), retryAttemptCount);
                                }

                                if (ex.GetType().Name == "SqlException")
                                {
                                    Trace.TraceError("SQL error : {0} SqlError number:{1} General SqlException:{2}",
									((SqlException)ex).Number, retryAttemptCount, ((SqlException)ex).ToString());
                                }
                                
                                throw ex;
                            }
                            // Error 1205, logged as a deadlock, bumps retryAttemptCount a second
                            // time, so it uses up two attempts. With a limit of 3, a deadlock on
                            // the first pass leaves the count at 2 and retries, and a second
                            // deadlock brings it to 4 and rethrows. Error 1105 is rethrown at
                            // once.
                            if (e.GetType().Name == "SqlException")
                            {
                                Trace.TraceError("BulkCopyManager try no: " + retryAttemptCount.ToString() + ": " + ((SqlException)e).ToString() + " Sql error " + ((SqlException)e).Number.ToString());
                                if (((SqlException)e).Number == 1205)
                                {
                                    retryAttemptCount++;
                                    Trace.TraceError("The transaction was chosen to be deadlock victim. RetryCount:" + retryAttemptCount.ToString());
                                }
                                if (((SqlException)e).Number == 1105)
                                {
                                    Trace.TraceError("Attempting Rollback transaction" + ((SqlException)e).ToString());
                                    throw e;
                                }
                            }
                            // Non-SQL exceptions are never retried. Other SqlExceptions retry
                            // until the count reaches _maxRetryTransactionCount: failures on
                            // passes one and two loop again, and the third rethrows.
                            if (e.GetType().Name == "SqlException")
                            {
                                if (retryAttemptCount >= _maxRetryTransactionCount)
                                {
                                    throw e;
                                }
                            }
                            else
                            {
                                throw e;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Key for the static cache: a data source and database name pair compared without regard
        /// to case.
        /// </summary>
        private sealed class DatabaseData
        {
            private string _dataSource;
            private string _database;

            internal string GetDataSource()
            {
                return _dataSource;
            }

            internal void SetDataSource(string source)
            {
                _dataSource = source;
            }

            internal string GetDatabase()
            {
                return _database;
            }

            internal void SetDatabase(string value)
            {
                _database = value;
            }

            public override bool Equals(object obj)
            {
                DatabaseData dbData = obj as DatabaseData;
                if (dbData != null)
                    return DbDataEquals(dbData);
                return false;
            }

            public bool DbDataEquals(DatabaseData obj)
            {
                DatabaseData dbData = obj as DatabaseData;
                if (dbData.GetDataSource().Equals(GetDataSource(), StringComparison.CurrentCultureIgnoreCase))
                {
                    return dbData.GetDatabase().Equals(GetDatabase(), StringComparison.CurrentCultureIgnoreCase);
                }

                return false;
            }

            public override int GetHashCode()
            {
                // Lowercasing both parts before hashing keeps the hash in line with the
                // case-insensitive Equals, so names that differ only in case land on the same key.
                return GetDataSource().ToLower().GetHashCode() ^ GetDatabase().ToLower().GetHashCode();
            }
        }
    }
}
