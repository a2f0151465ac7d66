/*
 * Wraps a SqlCommand whose connection is taken from an ISqlConnectionPool in the constructor and
 * handed back in Dispose, after the command itself is disposed. Setters, Cancel, Prepare and the
 * Dispose steps go through Execute. Execute reruns the action on a SqlException that NeedRetry
 * accepts, pausing between attempts and checking the cancellation token before each one. Any other
 * failure, or a retryable one after the retry budget is spent, is rethrown as SqlCommandException
 * with the inner command attached.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Ellavan.Common.Logger.Client;
using Ellavan.SQLA.Common;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
    public partial class SqlCommandEx : IDbCommand
    {
        private readonly ISqlConnectionPool _connectionPool;
        private readonly SqlCommand _command;
        /// <summary>
        /// Taken from _connectionPool once in the constructor and owned until Dispose returns it.
        /// </summary>
        private readonly ISqlConnectionWrapper _connection;
        private readonly CancellationToken _cancellationToken;
        private int _maxRetryCount;
        private int _retryTimeout;

        public SqlCommandEx(    string commandText, 
                                ISqlConnectionPool connectionPool,
                                int dlRetryCount,
                                int dlRetryTimeout,
                                CancellationToken cancellationToken)
        {
            // The text is checked before any connection is taken, so a bad argument leaves the
            // pool untouched.
            if (string.IsNullOrEmpty(commandText)) throw new ArgumentNullException("commandText");
            if (connectionPool == null) throw new ArgumentNullException("connectionPool");

            _connectionPool = connectionPool;
            _connection = connectionPool.GetConnection();

            _command = new SqlCommand(commandText, _connection.SqlConnection);
           
            _cancellationToken = cancellationToken;
     
            // Negative counts and timeouts are clamped to 0. A count of 0 means a single attempt
            // with no retry.
            if (dlRetryCount < 0) 
            { 
                this._maxRetryCount = 0; 
            }
            else
            { 
                this._maxRetryCount = dlRetryCount;
            }

            if (dlRetryTimeout < 0) 
            { 
                this._retryTimeout = 0; 
            }
            else
            { 
                this._retryTimeout = dlRetryTimeout; 
            }
            
            Logger.Debug("A Sql connection has been retrieved from the pool, sql command has been created: " + commandText);
        }

        public void Dispose()
        {
            // The command is disposed before its connection goes back to the pool, and each step
            // runs under the retry policy.
            Execute(() => InnerCommand.Dispose());
            Execute(() => ReleaseConnection());

            Logger.Debug("A Sql connection has been released to the pool, sql command has been disposed: " + _command.CommandText);
        }

        /// <summary>
        /// These members are write-only here. Each assignment goes to the inner command through
        /// Execute, so a retryable SqlException from the setter is retried.
        /// </summary>
        public IDbConnection Connection { set { Execute(() => InnerCommand.Connection = value); } }
        public IDbTransaction Transaction { set { Execute(() => InnerCommand.Transaction = value); } }
        public string CommandText { set { Execute(() => InnerCommand.CommandText = value); } }
        public int CommandTimeout { set { Execute(() => InnerCommand.CommandTimeout = value); } }
        public CommandType CommandType { set { Execute(() => InnerCommand.CommandType = value); } }
        public UpdateRowSource UpdatedRowSource { set { Execute(() => InnerCommand.UpdatedRowSource = value); } }
        public void Cancel() { Execute(() => InnerCommand.Cancel()); }

        public void Prepare() { Execute(() => InnerCommand.Prepare()); }

        /// <summary>
        /// With _maxRetryCount 2, a retryable failure at retryCount 0 or 1 is followed by a wait
        /// and another try, and a failure at retryCount 2 is thrown. That gives at most three
        /// attempts.
        /// </summary>
        private void Execute(Action action)
        {
            int retryCount = 0;
            for(;;)
            {
                _cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    action();
                    break;
                }
                catch (SqlException ex)
                {
                    if(retryCount >= _maxRetryCount || !NeedRetry(ex))
                    {
                        throw new SqlCommandException(ex, InnerCommand);
                    }
                }
                catch (Exception ex)
                {
                    // Non-SQL exceptions are never retried.
                    throw new SqlCommandException(ex, InnerCommand);
                }

                // The pause waits on the token's handle, so a signal there can end it before
                // _retryTimeout milliseconds pass. The next loop then checks for cancellation.
                _cancellationToken.WaitHandle.WaitOne(_retryTimeout);
                retryCount++;
            }            
        }

        /// <summary>
        /// Applies the same retry and cancellation policy as Execute(Action), and returns the value
        /// from the successful call.
        /// </summary>
        private T Execute<T>(Func<T> func)
        {
            int retryCount = 0;
            T result;
            for (;;)
            {
                _cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    result = func();
                    break;
                }
                catch (SqlException ex)
                {
                    if (retryCount >= _maxRetryCount || !NeedRetry(ex))
                    {
                        throw new SqlCommandException(ex, InnerCommand);
                    }
                }
                catch (Exception ex)
                {
                    throw new SqlCommandException(ex, InnerCommand);
                }

                _cancellationToken.WaitHandle.WaitOne(_retryTimeout);
                retryCount++;
            }
            return result;
        }

        /// <summary>
        /// Logs every error in the exception before deciding, including its text when Number is
        /// 50000 or more. It asks for a retry only when at least one error has Class 13. An
        /// exception with no errors is never retried.
        /// </summary>
        private bool NeedRetry(SqlException ex)
        {
            if(ex.Errors.Count == 0)
            {
                Ellavan.Common.Logger.Client.Logger.Debug("Sql command '" + _command.CommandText + "' has been retry because an exception occurred: ExceptionNoSqlErrors");
                return false;                
            }

            foreach (SqlError er in ex.Errors)
            {
                string message = string.Format("[Error:{0}, State:{1}, Class:{2}]", er.Number, er.State, er.Class);
                if (er.Number >= 50000)
                {
                    message += er.Message;
                }

                Ellavan.Common.Logger.Client.Logger.Debug("Sql command '" + _command.CommandText + "' has been retry because an exception occurred: ExceptionSqlErrors,ErrorInfo=" + message);
            }

            foreach (SqlError er in ex.Errors)
            {
                if (er.Class > 10 && er.Class == 13) return true;
            }

            return false;
        }

        private IDbCommand InnerCommand
        {
            get { return _command; }
        }

        private void ReleaseConnection()
        {
            _connectionPool.ReleaseConnection(_connection);
        }

        /// <summary>
        /// These Internal getters read the inner command directly, outside the retry policy.
        /// </summary>
        private IDbConnection ConnectionInternal
        {
            get { return InnerCommand.Connection; }
        }

        private IDbTransaction TransactionInternal
        {
            get { return InnerCommand.Transaction; }
        }

        private string CommandTextInternal
        {
            get { return InnerCommand.CommandText; }
        }

        private int CommandTimeoutInternal
        {
            get { return InnerCommand.CommandTimeout; }
        }

        private CommandType CommandTypeInternal
        {
            get { return InnerCommand.CommandType; }
        }

        private IDataParameterCollection ParametersInternal
        {
            get { return InnerCommand.Parameters; }
        }

        private UpdateRowSource UpdatedRowSourceInternal
        {
            get { return InnerCommand.UpdatedRowSource; }
        }

        /// <summary>
        /// Exposes the inner command's own collection, so parameters added here go straight onto
        /// the SqlCommand.
        /// </summary>
        public SqlParameterCollection Parameters { get { return _command.Parameters; } }
    } // class SqlCommandEx
} // namespace Ellavan.SQLA.Library.DatabaseManagment
