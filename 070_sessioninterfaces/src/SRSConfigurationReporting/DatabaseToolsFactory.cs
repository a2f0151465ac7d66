/*
 * Builds database helpers that take their timeout from an IDatabaseTimeout. Each factory method
 * reads OperationTimeout once, at creation, and passes the int on, so later changes to the timeout
 * source do not reach an object already built.
 */
using System.Data.SqlClient;
using sessioninterfaces.SRSConfigurationReporting.TemeoutManagement;
using System.Windows.Forms;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class DatabaseToolsFactory
    {
        //operator for work with database
        public static DatabaseOperator GetDatabaseOperator(string provider, string connectionString, IDatabaseTimeout dbTimeout)
        {
            return new DatabaseOperator(provider, connectionString, dbTimeout.OperationTimeout);
        }


        public static SQLBulkCopyManager GetBulkCopyManager(SqlConnection connection, IDatabaseTimeout dbTimeout)
        {
            return new SQLBulkCopyManager(connection, dbTimeout.OperationTimeout);
        }
    }
}
