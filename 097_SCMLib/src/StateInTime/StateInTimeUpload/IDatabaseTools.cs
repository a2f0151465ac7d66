using System;
using System.Collections.Generic;
using SCMLib.StateInTime.Library.EllavanLogging;
using System.Data.SqlClient;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IDatabaseTools
    {
        IDatabaseOperator CreateDatabaseOperator(string connectionString, int operationTimeout, ITraceLogger trace);
        IBulkCopyManager CreateBulkCopyManager(SqlConnection connection, int operationTimeout);
    }
}
