/*
 * Builds SQLite connections through the base provider. For each new connection it then sends
 * SQLite's library log to Tracer instead of the default handler and turns on extended result
 * codes. The settings passed in are handed to the base and also kept in connSet.
 */
using System;
using System.Data.SQLite;

namespace FSCRLib.SQLiteWrappers
{
    internal class CustomConnectionProvider : ConnectionProviderBase
    {
        public CustomConnectionProvider(DbConnectionSettings settings)
            : base(settings)
        {
            connSet = settings;
        }

        public override SQLiteConnection CreateConnection()
        {
            SQLiteConnection connection = base.CreateConnection();
            SQLiteLog.RemoveDefaultHandler();
            // The log event is static and is touched on every CreateConnection call. Removing the
            // handler before adding it keeps this provider's handler subscribed once, rather than
            // once per connection created.
            SQLiteLog.Log -= new SQLiteLogEventHandler(OnSQLiteLog);
            SQLiteLog.Log += new SQLiteLogEventHandler(OnSQLiteLog);
            connection.SetExtendedResultCodes(true);
            return connection;
        }

        private void OnSQLiteLog(object sender, LogEventArgs e)
        {
            // Log entries whose error code equals 17 are dropped. Every other message is traced as
            // a format string with no arguments.
            if (e.ErrorCode.Equals(17))
            {
                return;
            }

            Tracer.TraceFormatInfo(e.Message, Array.Empty<object>());
        }
    }
}
