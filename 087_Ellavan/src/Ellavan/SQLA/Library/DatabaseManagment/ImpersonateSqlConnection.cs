/*
 * Wraps a SqlConnection so that each member call, except Dispose and the raw SqlConnection
 * accessor, runs inside an ImpersonationContext. The context is built from the stored token and
 * disposed as soon as that single call returns. Callers use ISqlConnectionWrapper and get the same
 * results as from the underlying connection. The token is kept for the wrapper's whole lifetime,
 * and each call enters a new context.
 */
using System.Data;
using System.Data.SqlClient;
using ELMLib.Impersonation;

namespace Ellavan.SQLA.Library.DatabaseManagment
{ 
    public class ImpersonateSqlConnection : ISqlConnectionWrapper
    {
        private readonly IImpersonationToken _token;
        /// <summary>
        /// Created in the constructor and never replaced, so Open, Close and the getters all act on
        /// this one instance.
        /// </summary>
        private readonly SqlConnection _connection;

        public ImpersonateSqlConnection(IImpersonationToken token, string connectionString)
        {
            _token = token;
            _connection = new SqlConnection(connectionString);
        }

        /// <summary>
        /// Returns the inner connection without entering a context, so work done directly on it,
        /// such as commands built over it, runs outside the wrapper's scoping.
        /// </summary>
        public SqlConnection SqlConnection => _connection;

        public string ConnectionString
        {
            get
            {
                using (new ImpersonationContext(_token)) return _connection.ConnectionString;
            }
            set
            {
                using (new ImpersonationContext(_token)) _connection.ConnectionString = value;
            }
        }

        public int ConnectionTimeout
        {
            get
            {
                using (new ImpersonationContext(_token)) return _connection.ConnectionTimeout;
            }
        }

        public string Database
        {
            get
            {
                using (new ImpersonationContext(_token)) return _connection.Database;
            }
        }

        public ConnectionState State
        {
            get
            {
                using (new ImpersonationContext(_token)) return _connection.State;
            }
        }

        public IDbTransaction BeginTransaction()
        {
            using (new ImpersonationContext(_token)) return _connection.BeginTransaction();
        }

        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            using (new ImpersonationContext(_token)) return _connection.BeginTransaction(il);
        }

        public void ChangeDatabase(string databaseName)
        {
            using (new ImpersonationContext(_token)) _connection.ChangeDatabase(databaseName);
        }

        public void Close()
        {
            using (new ImpersonationContext(_token)) _connection.Close();
        }

        public IDbCommand CreateCommand()
        {
            using (new ImpersonationContext(_token)) return _connection.CreateCommand();
        }

        public void Open()
        {
            using (new ImpersonationContext(_token)) _connection.Open();
        }

        /// <summary>
        /// Disposes the connection without an ImpersonationContext. The token itself is not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            _connection.Dispose();
        }
    }
} // namespace Ellavan.SQLA.Library.DatabaseManagment --
