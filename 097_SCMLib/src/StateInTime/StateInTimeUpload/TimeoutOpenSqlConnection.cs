/*
 * Opens a SqlConnection in up to three attempts, pausing between them for a delay read from the
 * registry through TimeoutSqlConnectionRegistryReader.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Threading;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public class TimeoutOpenSqlConnection : IOpenConnectionOperation
    {
        private SqlConnection _connection;
        private TimeoutSqlConnectionRegistryReader _settings = new TimeoutSqlConnectionRegistryReader();

        public TimeoutOpenSqlConnection(SqlConnection connection)
        {
            _connection = connection;
        }

        public void Open()
        {
            Exception e;
            int numRetries = 3;
            // Read once per Open call and passed to Thread.Sleep, so it counts milliseconds; zero
            // or a negative value means retry without pausing.
            int connectionTimeout = _settings.ConnectionTimeout;
            while (true){
                try
                {                    
                    // A broken connection is closed first so it can be opened again. An already
                    // open connection is left alone and the loop exits at once.
                    if (_connection.State == ConnectionState.Broken){
                        _connection.Close();
                    }
                    if (_connection.State == ConnectionState.Closed){
                        _connection.Open();
                    }
                    break;
                }
                catch (Exception ex){                    
                    e = ex;
                    numRetries--;
                    // The logged attempt is the count of tries left, not the try number: failures
                    // log 2, then 1, then 0, and the third is rethrown.
                    Trace.TraceError("Exception opening connection [{0}] [{1}] [Attempt {2}]...", e.GetType(), e.Message, numRetries);
                    if (e is SqlException){
                        Trace.TraceError("Exception ErrorCode: {0}", ((SqlException)e).Number);
                    }
                    if (numRetries <= 0){
                        throw e;
                    }
                    if (connectionTimeout > 0){
                        Thread.Sleep(connectionTimeout);
                    }
                }
            }
        }
    }
}
