using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using Ellavan.DatabaseInterop;
using Xunit;

namespace Security.Tests.DatabaseInterop
{
    public class DatabaseServiceTests
    {
        // A loopback port that was just free, so the connection is refused at once: no SQL Server here.
        private static string UnreachableServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "tcp:127.0.0.1," + port;
        }

        [Fact]
        public void NameAndVersionValidationReportTheUnreachableServer()
        {
            string server = UnreachableServer();
            var service = new DatabaseService(server, false, "auditor", "secret") { ConnectTimeout = 2 };

            var byName = Assert.Throws<DatabaseSqlException>(() => service.ValidateDatabaseName("SiT", 7, new[] { 6, 7 }));
            var byVersion = Assert.Throws<DatabaseSqlException>(() => service.ValidateDatabaseVersion("SiT", 7));

            foreach (var exception in new[] { byName, byVersion })
            {
                Assert.StartsWith("Cannot connect to SQL Server \"" + server + "\": ", exception.Message);
                Assert.IsType<SqlException>(exception.SqlException);
                Assert.Same(exception.SqlException, exception.InnerException);
            }
        }
    }
}
