/*
 * Connection pool contract: GetConnection lends a wrapper usable as IDbConnection or through its
 * SqlConnection, and ReleaseConnection takes it back.
 */
using System.Data;
using System.Data.SqlClient;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
    public interface ISqlConnectionPool
    {
        ISqlConnectionWrapper GetConnection();

        void ReleaseConnection(ISqlConnectionWrapper connection);
    }

    public interface ISqlConnectionWrapper : IDbConnection
    {
        SqlConnection SqlConnection { get; }
    }
}
