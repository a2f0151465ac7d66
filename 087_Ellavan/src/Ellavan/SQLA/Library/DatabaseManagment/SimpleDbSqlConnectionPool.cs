/*
 * Keeps no connections. Each request creates and opens a new connection for the fixed server and
 * database, and release disposes it.
 */
using System;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
    public class SimpleDbSqlConnectionPool:ISqlConnectionPool
    {
        private readonly string _serverName;
        private readonly string _dbName;
        private readonly ConnectionFactory _connectionFactory;

        public SimpleDbSqlConnectionPool(string server, string dbName, ConnectionFactory connectionFactory)
        {
            // Null and empty server or database names both raise ArgumentNullException.
            if (string.IsNullOrEmpty(server))  throw new ArgumentNullException("server");
            if (string.IsNullOrEmpty(dbName)) throw new ArgumentNullException("dbName");
            if (connectionFactory == null) throw new ArgumentNullException("connectionFactory");

            _serverName = server;
            _dbName = dbName;
            _connectionFactory = connectionFactory;
        }

        public ISqlConnectionWrapper GetConnection()
        {
            var connection = _connectionFactory.CreateConnection(_serverName, _dbName);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Disposes whatever connection it is given, so the caller must not use it after release.
        /// </summary>
        public void ReleaseConnection(ISqlConnectionWrapper connection)
        {
            connection.Dispose();
        }
    } // class SimpleDbSqlConnectionPool --
}
