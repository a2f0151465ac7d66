/*
 * Runs SQL text and stored procedures as non-query commands on one SqlConnection that the
 * constructor opens and Dispose releases. Every execute method goes through ExecuteNonQuery, which
 * builds a fresh command, attaches the open transaction if there is one, and returns the output
 * parameter's value. StartTransaction sets shared transaction state that the nested Transaction
 * handle clears on Commit or Rollback, so only one transaction can be open per executor at a time.
 */
namespace Ellavan.Spa.Core.Database
{
    using Ellavan.Spa.Common.Database;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Ellavan.Spa.Core.Properties;

    internal sealed class DbExecutor : IDBExecutor
    {
        /// <summary>
        /// Copied into every command's CommandTimeout; the default 0 makes SqlCommand wait with no
        /// time limit.
        /// </summary>
        private readonly int timeoutInSec;
        private readonly SqlConnection connection;

        /// <summary>
        /// Non-null only between StartTransaction and Commit or Rollback; while it is set, a second
        /// StartTransaction throws.
        /// </summary>
        private SqlTransaction transaction;

        /// <summary>
        /// Mirrors whether transaction is open; ExecuteNonQuery checks this flag, not the field, to
        /// decide whether to attach the transaction.
        /// </summary>
        private bool hasTransaction;

        /// <summary>
        /// The connection opens here, so a bad connection string or unreachable server fails at
        /// construction rather than on the first command.
        /// </summary>
        public DbExecutor(string connectionString, int timeoutInSec = 0)
        {
            this.timeoutInSec = timeoutInSec;

            connection = BuildSqlConnection(connectionString);
            connection.Open();
        }

        public void ExecuteCommand(string commandText)
        {
            // The result is discarded; it is null anyway because no output parameter is passed.
            _ = ExecuteNonQuery(commandText, null, null, CommandType.Text);
        }

        public object ExecuteCommand(string commandText, IEnumerable<SqlParameter> parameters, SqlParameter outParam)
        {
            return ExecuteNonQuery(commandText, parameters, outParam, CommandType.Text);
        }

        public object ExecuteStoredProcedure(string procedureName, IEnumerable<SqlParameter> parameters, SqlParameter outParam)
        {
            return ExecuteNonQuery(procedureName, parameters, outParam, CommandType.StoredProcedure);
        }

        public void Dispose()
        {
            if (connection != null)
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// The returned handle is the only way to commit or roll back and so clear the state that
        /// allows a new transaction.
        /// </summary>
        public ITransaction StartTransaction()
        {
            if (transaction != null)
            {
                throw new InvalidOperationException(Resources.Constant_TransactionAlreadyStarted);
            }

            transaction = connection.BeginTransaction();
            hasTransaction = true;

            return new Transaction(this);
        }

        private static SqlConnection BuildSqlConnection(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(Resources.Constant_ConnectionString);
            }

            return new SqlConnection(connectionString);
        }

        private object ExecuteNonQuery(string commandText, IEnumerable<SqlParameter> parameters, SqlParameter outputParameter, CommandType commandType)
        {
            object result = null;
            using (SqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = commandText;
                cmd.CommandType = commandType;
                cmd.CommandTimeout = timeoutInSec;

                // SqlClient rejects a command on a connection with a pending local transaction
                // unless the command carries that transaction.
                if (hasTransaction)
                {
                    cmd.Transaction = transaction;
                }

                if (parameters != null)
                {
                    foreach (var parameter in parameters)
                    {
                        cmd.Parameters.Add(parameter);
                    }
                }

                if (outputParameter != null)
                {
                    cmd.Parameters.Add(outputParameter);
                }

                cmd.ExecuteNonQuery();

                // The output value is read only after execution, once SqlClient has filled it;
                // without an output parameter the method returns null.
                if (outputParameter != null)
                {
                    result = outputParameter.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Works directly on the owning executor's private fields, so its Commit and Rollback
        /// change the executor's shared state.
        /// </summary>
        private sealed class Transaction : ITransaction
        {
            private readonly DbExecutor databaseManager;

            public Transaction(DbExecutor dm)
            {
                databaseManager = dm;
            }

            public void Commit()
            {
                // A second Commit or Rollback on the same handle throws here, because the first
                // call already set the field to null.
                if (databaseManager.transaction == null)
                {
                    throw new InvalidOperationException(Resources.Constant_TransactionNotStarted);
                }

                databaseManager.transaction.Commit();
                databaseManager.transaction = null;
                databaseManager.hasTransaction = false;
            }

            public void Rollback()
            {
                if (databaseManager.transaction == null)
                {
                    throw new InvalidOperationException(Resources.Constant_TransactionNotStarted);
                }

                databaseManager.transaction.Rollback();
                databaseManager.transaction = null;
                databaseManager.hasTransaction = false;
            }

            public void Dispose()
            {
                if (databaseManager.transaction != null)
                {
                    databaseManager.transaction.Dispose();
                }
            }
        }
    }
}
