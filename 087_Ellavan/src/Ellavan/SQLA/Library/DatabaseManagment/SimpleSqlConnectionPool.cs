/*
 * Shares nothing between callers. GetConnection creates and opens a new server-level connection
 * through the factory on each call, and ReleaseConnection disposes the connection it is given.
 */
using System;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
    public class SimpleSqlConnectionPool:ISqlConnectionPool
    {
        private readonly string _server;
        private readonly ConnectionFactory _connectionFactory;

        public SimpleSqlConnectionPool(string server, ConnectionFactory connectionFactory)
        {
            // An empty server name is rejected the same way as null.
            if (string.IsNullOrEmpty(server))  throw new ArgumentNullException("server");
            if (connectionFactory == null) throw new ArgumentNullException("connectionFactory");

            _server = server;
            _connectionFactory = connectionFactory;
        }

        public ISqlConnectionWrapper GetConnection()
        {
            var connection =  _connectionFactory.CreateConnection(_server);
            connection.Open();
            return connection;
        }

        public void ReleaseConnection(ISqlConnectionWrapper connection)
        {
            connection.Dispose();
        }
    } // class SimpleSqlConnectionPool --
}
