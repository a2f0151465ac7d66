/*
 * Hands out the bulk-copy managers and database operators used by the upload code through one
 * process-wide IDatabaseTools instance. Callers go through Instance, and HookInstance swaps that
 * instance, so every later Instance call returns the substitute.
 */
using System.Data.SqlClient;
using SCMLib.StateInTime.Library.EllavanLogging;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public sealed class DatabaseToolsFactory : IDatabaseTools
    {
        private static IDatabaseTools _instance = new DatabaseToolsFactory();

        public static IDatabaseTools Instance
        {
            get
            {
                return _instance;
            }
        }

        internal static void HookInstance(IDatabaseTools registry)
        {
            _instance = registry;
        }

        public IBulkCopyManager CreateBulkCopyManager(SqlConnection connection, int operationTimeout)
        {
            return new SQLBulkCopyManager(connection, operationTimeout);
        }

        public IDatabaseOperator CreateDatabaseOperator(string connectionString, int operationTimeout, ITraceLogger trace)
        {
            // Every operator gets the provider name held in SQLProvider.sProvider.
            return new DatabaseOperator(SQLProvider.sProvider, connectionString, operationTimeout, trace);
        }
    }
}
