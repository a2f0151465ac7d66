using System;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

namespace Ellavan.SQLA.Library.DMLAudit
{
    /// <summary>
    /// Checks that the audit account may still alter a monitored database (ALTER on it), so DML
    /// audit objects are only touched where that succeeds; a failure is reported for the server.
    /// </summary>
    public class DatabaseHealthChecker
    {
        private const string HasAlterPermissionSql = "SELECT HAS_PERMS_BY_NAME(@dbName, 'DATABASE', 'ALTER')";

        private readonly string _serverName;
        private readonly string _databaseName;
        private readonly ConnectionConfiguration _connectionConfiguration;
        private readonly ISqlConnectionPool _connectionPool;
        private readonly EventWriter _eventWriter;
        private readonly CancellationToken _cancellationToken;

        public DatabaseHealthChecker(string serverName, string databaseName, ConnectionConfiguration connectionConfiguration, ISqlConnectionPool connectionPool, EventWriter eventWriter, CancellationToken cancellationToken)
        {
            _serverName = serverName;
            _databaseName = databaseName;
            _connectionConfiguration = connectionConfiguration;
            _connectionPool = connectionPool;
            _eventWriter = eventWriter;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// True when the permission is missing or cannot be checked.
        /// </summary>
        public bool GetHasPrivilegesExceptions()
        {
            try
            {
                using (var command = DMLAuditHelper.CreateCommand(HasAlterPermissionSql, _connectionPool, _connectionConfiguration, _cancellationToken))
                {
                    command.Parameters.AddWithValue("@dbName", _databaseName);
                    return !Equals(command.ExecuteScalar(), 1);
                }
            }
            catch (SqlCommandException ex)
            {
                _eventWriter.WriteTargetWarningEvent(_serverName, "No ALTER permission on database " + _databaseName, ex);
                return true;
            }
        }
    }
}
