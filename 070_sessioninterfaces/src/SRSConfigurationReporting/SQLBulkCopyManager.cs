/*
 * Writes a set of DataTables to SQL Server tables inside one transaction with SqlBulkCopy,
 * retrying the whole write after some SQL errors. Each attempt reopens the connection through
 * TimeoutOpenSqlConnection. It then looks up whether a matching temporary object table exists,
 * once per server and database pair; the answer is cached in a static dictionary shared by all
 * instances, and a positive answer turns on constraint checking. Rollback failures, out-of-space
 * errors, non-SQL errors and an exhausted retry count end the loop by throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using sessioninterfaces.SRSConfigurationReporting.TemeoutManagement;
using System.Data;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class SQLBulkCopyManager
    {
        private SqlConnection _connection = null;
        /// <summary>
        /// Seconds; copied into SqlBulkCopy.BulkCopyTimeout on each attempt, and shared with the
        /// BulkCopyTimeout property.
        /// </summary>
        private int _operationTimeout = 300; //5 min. Default value
        private bool _storeReceivedData = false;
        private int _batchSize = 4000;
        /// <summary>
        /// Retry ceiling compared with retryCount. With the default 3, a non-deadlock SqlException
        /// fails on the third attempt and a repeated deadlock fails on the second.
        /// </summary>
        private int deadlockErrorCount = 3;
        private int _storeRecDays = -1;
        private int _storeRecBlockSize = 50000;

        /// <summary>
        /// Chains to the single-argument constructor first, so the connection is stored before the
        /// timeout replaces the 300-second default.
        /// </summary>
        public SQLBulkCopyManager(SqlConnection connection, int operationTimeout)
            : this(connection)
        {
            OperationTimeout = operationTimeout;
        }

        public int OperationTimeout
        {
            get
            {
                return _operationTimeout;
            }
            set
            {
                _operationTimeout = value;
            }
        }

        public SQLBulkCopyManager(SqlConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Static, so each lookup result is shared by every manager in the process; a pair is
        /// queried again only until its first successful lookup.
        /// </summary>
        private static readonly Dictionary<ServerDatabaseKey, bool> dicRecreatedTables = new Dictionary<ServerDatabaseKey, bool>();

        /// <summary>
        /// Counts objects in the connection's database whose names match the LIKE pattern, where
        /// [_] is a literal underscore and the later _ matches any one character. The database name
        /// has ] doubled so it stays inside the bracketed identifier. Returns true for a count
        /// above zero, and false for a null or non-numeric result.
        /// </summary>
        private static bool getRecTablesStatus(SqlConnection connection)
        {
            object status = null;
            string query = string.Format("USE [{0}] select count(*) from sys.objects where name like 'objectvalues[_]obj_tmp'", connection.Database.Replace("]", "]]"));
            using (var command = connection.CreateCommand())
            {
                command.CommandText = query;
                status = command.ExecuteScalar();
                if (status != null && int.TryParse(status.ToString(), out int ct))
                {
                    return ct > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Tables[i] is written to destinations[i], and extra destinations are ignored. The method
        /// returns only after a commit; otherwise it throws.
        /// </summary>
        public void WriteToDatabase(DataTable[] Tables, string[] destinations)
        {
            int retryCount = 0;
            int rollbackRetryCount = 0;
            bool storeReceivedData = false;
            // Created once per call and reused, so every retry goes through the same three-try
            // open logic.
            IOpenConnectionOperation openConnection = new TimeoutOpenSqlConnection(_connection);
            // Идёт транзакция, пока код не выполнится успешно
            while (storeReceivedData == false)
            {
                // Открытие соединения как таковое
                openConnection.Open();
                // Reset on each attempt, so CheckConstraints comes back only from the cached
                // lookup.
                SqlBulkCopyOptions options = SqlBulkCopyOptions.Default;

                //выполнение транзакции по записи в базу данных
                try
                {
                    ServerDatabaseKey currDestClass = new ServerDatabaseKey();
                    currDestClass.SetServer(_connection.DataSource);
                    currDestClass.SetDatabase(_connection.Database);
                    // If the lookup throws, the catch below only logs it and the pair stays
                    // uncached, so the next attempt or call queries again; that write goes ahead
                    // without CheckConstraints.
                    if (dicRecreatedTables.TryGetValue(currDestClass, out bool isRecreated) == false)
                    {
                        Trace.TraceInformation("Bulk Copy on the database: {0} and {1} server performed the first", _connection.Database, _connection.DataSource);
                        isRecreated = getRecTablesStatus(_connection);
                        Trace.TraceInformation("Table isRecreated = {0}", isRecreated);
                        dicRecreatedTables.Add(currDestClass, isRecreated);
                    }
                    if (isRecreated)
                    {
                        options |= SqlBulkCopyOptions.CheckConstraints;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("WriteToDatabase TraceWarning WARNING exception:{0}", ex);
                }
                // The transaction and the bulk copy are disposed at the end of every attempt,
                // before the loop opens the next one.
                using (SqlTransaction transaction = _connection.BeginTransaction(IsolationLevel.Serializable.ToString()))
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(_connection, options, transaction))
                {
                    try
                    {
                        bulkCopy.BulkCopyTimeout = _operationTimeout;
                        // More tables than destinations throws here; the catch below rolls back
                        // and rethrows it, because it is not a SqlException.
                        if (Tables.GetLength(0) <= destinations.GetLength(0))
                        {
                            for (int i = 0; i < Tables.GetLength(0); i++)
                            {
                                bulkCopy.DestinationTableName = destinations[i];
                                bulkCopy.WriteToServer(Tables[i]);
                            }
                        }
                        else
                        {
                            throw new Exception("Error in SQLBulkCopyMager WriteToDatabase. Not corrected array of records.ErrCode[180320102001]");
                        }
                        transaction.Commit();
                        storeReceivedData = true;
                        // storeReceivedData is now true, so this ends the loop.
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // Counted once for every failure; a deadlock adds a second increment
                        // below.
                        retryCount++;
                        Trace.TraceError("Exception Type:{0} Message:{1} WriteToDatabase retryCount:{2}", ex.GetType(), ex.Message, retryCount);
                        try
                        {
                            transaction.Rollback();
                        }
                        catch (System.InvalidOperationException ex_rollback)
                        {
                            // An InvalidOperationException from Rollback is tolerated up to three
                            // times across retries; the fourth rethrows the original write error,
                            // not the rollback error.
                            rollbackRetryCount++;
                            Trace.TraceError("Exception Type:{0} Message:{1} WriteToDatabase rollback exception rollbackRetryCount:{2}", ex_rollback.GetType(), ex_rollback.Message, rollbackRetryCount);
                            if (rollbackRetryCount > 3)
                            {
                                throw ex;
                            }
                        }
                        catch (Exception ex_rollback)
                        {
                            // Any other rollback failure ends the method by rethrowing the
                            // rollback exception in place of the write error.
                            Trace.TraceError("WriteToDatabase exception ex_rollback.GetType().Name:{0} ex_rollback.Message:{1}", ex_rollback.GetType(), ex_rollback.Message);
                            if (ex_rollback.GetType().Name == "COMException")
                            {
                                Trace.TraceError("WriteToDatabase rollback failed with COMException retryCount=" + retryCount.ToString() + " ex_rollback.ToString()=" + ex_rollback.ToString());
                            }
                            else
                            {
                                Trace.TraceError("WriteToDatabase rollback failed retryCount=" + retryCount.ToString() + " ex_rollback.ToString()=" + ex_rollback.ToString());
                            }
                            if (ex_rollback.GetType().Name == "SqlException")
                            {
                                Trace.TraceError("WriteToDatabase rollback failed with SqlException. ex_rollback.Number={0} retryCount={1} ex_rollback.ToString()={2}", ((SqlException)ex_rollback).Number, retryCount.ToString(), ((SqlException)ex_rollback).ToString());
                            }
                            throw ex_rollback;
                        }

                        if (ex.GetType().Name == "SqlException")
                        {
                            Trace.TraceError("WriteToDatabase exception with SqlException " + retryCount.ToString() + ", " + ((SqlException)ex).ToString() + ", ex.Number=" + ((SqlException)ex).Number.ToString());
                            // 1205 is SQL Server's deadlock-victim error. With deadlockErrorCount
                            // 3, a first deadlock takes retryCount from 0 to 2 and retries; a
                            // second takes it to 4 and throws below.
                            if (((SqlException)ex).Number == 1205)
                            {
                                retryCount++;
                                Trace.TraceError("WriteToDatabase exception with deadlock found retryCount incement recryCount=" + retryCount.ToString());
                            }
                            // 1105 is rethrown at once, with no retry.
                            if (((SqlException)ex).Number == 1105)
                            {
                                Trace.TraceError("WriteToDatabase exception with SqlException not enough space in the database" + ((SqlException)ex).ToString());
                                throw ex;
                            }
                        }

                        // Only SqlExceptions are retried; a non-deadlock one fails on the third
                        // attempt (retryCount 1, 2, 3). Every other exception type is rethrown
                        // after the rollback.
                        if (ex.GetType().Name == "SqlException")
                        {
                            if (retryCount >= deadlockErrorCount)
                            {
                                throw ex;
                            }
                        }
                        else
                        {
                            throw ex;
                        }

                        continue;
                    }
                }
            }
        }

       

        /// <summary>
        /// Alias of OperationTimeout; both read and write _operationTimeout.
        /// </summary>
        public int BulkCopyTimeout
        {
            get
            {
                return _operationTimeout;
            }
            set
            {
                _operationTimeout = value;
            }
        }

        public int BatchSize
        {
            get
            {
                return _batchSize;
            }
            set
            {
                _batchSize = value;
            }
        }

        public int DeadLockErrorCount
        {
            get
            {
                return deadlockErrorCount;
            }
            set
            {
                deadlockErrorCount = value;
            }
        }

        /// <summary>
        /// Backed by the _storeReceivedData field, which is separate from the local
        /// storeReceivedData flag in WriteToDatabase.
        /// </summary>
        public bool DeleteOldRecs
        {
            get
            {
                return _storeReceivedData;
            }
            set
            {
                _storeReceivedData = value;
            }
        }
        public int StoreRecDays
        {
            get
            {
                return _storeRecDays;
            }
            set
            {
                _storeRecDays = value;
            }
        }

        public int StoreRecBlockSize
        {
            get
            {
                return _storeRecBlockSize;
            }
            set
            {
                _storeRecBlockSize = value;
            }
        }

        /// <summary>
        /// Dictionary key that pairs a server name with a database name, compared without regard to
        /// case.
        /// </summary>
        private sealed class ServerDatabaseKey
        {
            private string serverName;
            private string databaseName;

            internal string GetDatabase()
            {
                return databaseName;
            }

            internal void SetDatabase(string value)
            {
                databaseName = value;
            }

            internal string GetServer()
            {
                return serverName;
            }

            internal void SetServer(string value)
            {
                serverName = value;
            }

            public override bool Equals(object obj)
            {
                ServerDatabaseKey other = obj as ServerDatabaseKey;
                if (other != null)
                    return this.MatchesKey(other);
                return false;
            }

            public bool MatchesKey(ServerDatabaseKey obj2)
            {
                ServerDatabaseKey obj1 = obj2;

                // Compares server, then database, with current-culture case-insensitive rules; the
                // argument must be non-null.
                if (obj1.GetServer().Equals(this.GetServer(), StringComparison.CurrentCultureIgnoreCase))
                    if (obj1.GetDatabase().Equals(this.GetDatabase(), StringComparison.CurrentCultureIgnoreCase))
                        return true;
                return false;
            }

            public override int GetHashCode()
            {
                // Lowercases both parts so that keys Equals treats as equal also hash alike; both
                // names must be non-null here.
                return GetServer().ToLower().GetHashCode() ^ GetDatabase().ToLower().GetHashCode();
            }
        }
    }
}
