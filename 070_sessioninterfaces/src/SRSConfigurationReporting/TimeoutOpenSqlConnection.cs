/*
 * Opens a SqlConnection in up to three attempts, pausing between failures for the
 * registry-configured ConnectionTimeout. A broken connection is closed first so it can be
 * reopened; a connection that is already open, or in any other state that is not closed, is left
 * as is. After the third failure the last exception is rethrown.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using PrivaLio;
using System.Threading;
using sessioninterfaces.SRSConfigurationReporting.TemeoutManagement;
using System.Data;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class TimeoutOpenSqlConnection : IOpenConnectionOperation
    {
        private SqlConnection _connection;
        private TimeoutSqlConnectionRegistryReader _configuration = new TimeoutSqlConnectionRegistryReader();

        public TimeoutOpenSqlConnection(SqlConnection connection)
        {
            _connection = connection;
        }

        //Открытие соединения как таковое
        public void Open()
        {//Открытие соединения как таковое
            Exception lastError = null;            
            // Attempts allowed: failures take count to 2 and then 1 with a pause after each, and
            // the third failure reaches 0 and throws.
            int count = 3;
            int connectionTimeout = _configuration.ConnectionTimeout;
            while (true)
            {
                try
                {
                    if (_connection.State == ConnectionState.Broken)
                    {
                        _connection.Close();
                    }
                    if (_connection.State == ConnectionState.Closed)
                    {
                        _connection.Open();
                    }
                    break;
                }
                catch(Exception e)
                {
                    lastError = e;
                    count--;
                    Trace.TraceError("OpenConnection Error: Type:{0} Message:{1} retryCount:{2}", lastError.GetType(), lastError.Message, count);
                    if (lastError is SqlException)
                    {
                        Trace.TraceError("OpenConnection Connection failed with SqlException exception={0}", ((SqlException)lastError).Number);
                    }
                    if (count <= 0)
                    {
                        throw lastError;
                    }

                    if (connectionTimeout > 0)
                    {
                        // Thread.Sleep takes milliseconds, so the 10000 default from
                        // TimeoutSqlConnectionRegistryReader is a 10-second pause; zero or a
                        // negative value skips the pause.
                        Thread.Sleep(connectionTimeout);
                    }
                    continue;
                }
            }
        }
    }
}
