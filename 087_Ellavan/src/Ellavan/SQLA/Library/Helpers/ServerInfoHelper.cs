/*
 * Checks whether the login of a connection belongs to a fixed server role by asking SQL Server
 * through IS_SRVROLEMEMBER. The admin overloads differ only in how they build the connection.
 */
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.DatabaseManagment;
using System;
using System.Data;

namespace Ellavan.SQLA.Library.Helpers
{
    public static class ServerInfoHelper
    {
        public static bool IsUserInAdminRole(String server, Ellavan.SQLA.Library.DatabaseManagment.ConnectionFactory connectionFactory)
        {
            // The factory call is wrapped in a delegate so that IsUserInRole creates, opens and
            // disposes the connection itself.
            return ServerInfoHelper.IsUserInRole("serveradmin".DS(), () => connectionFactory.CreateConnection(server));
        }

        public static bool IsUserInAdminRole(IServer server, Ellavan.SQLA.Library.DatabaseManagment.ConnectionFactory connectionFactory)
        {
            return ServerInfoHelper.IsUserInRole("serveradmin".DS(), () => connectionFactory.CreateConnection(server));
        }

        public static bool IsUserInRole(String role, Func<ISqlConnectionWrapper> cnFunc)
        {
            // IS_SRVROLEMEMBER yields NULL for an unknown role or login; isnull turns that into 0,
            // so the scalar comes back as a bit and is read as bool.
            String buf = "select cast(isnull(is_srvrolemember(@role),0) as bit)";

            using (ISqlConnectionWrapper conn = cnFunc())
            {
                conn.Open();
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandTimeout = 60;
                    cmd.CommandText = buf;
                    IDbDataParameter roleParam = cmd.CreateParameter();
                    roleParam.ParameterName = "@role";
                    roleParam.Value = (object)role ?? DBNull.Value;
                    cmd.Parameters.Add(roleParam);
                    object val = cmd.ExecuteScalar();
                    // Guard for a DBNull scalar before the cast to bool.
                    if (val == DBNull.Value)
                        return false;
                    if (!(bool)val)
                        return false;
                    return true;
                }
            }
        }
    }
}
