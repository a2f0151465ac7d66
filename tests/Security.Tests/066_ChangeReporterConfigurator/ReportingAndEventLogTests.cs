using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EllaVan.ChangeReporterConfigurator;
using Xunit;

namespace Security.Tests.ChangeReporterConfigurator
{
    public class SQLReportingSettingsTests
    {
        [Fact]
        public void ConnectionStringCarriesCredentialsOnlyForSqlAuthentication()
        {
            var settings = new SQLReportingSettings
            {
                SQLServer = "sqlhost\\REPORTS",
                DataBase = "Audit",
                User = "reporter",
                Password = "p@ss",
            };

            var sql = new SqlConnectionStringBuilder(settings.GetConnectionString());
            Assert.Equal("sqlhost\\REPORTS", sql.DataSource);
            Assert.Equal("Audit", sql.InitialCatalog);
            Assert.False(sql.IntegratedSecurity);
            Assert.Equal("reporter", sql.UserID);
            Assert.Equal("p@ss", sql.Password);
            Assert.False(string.IsNullOrEmpty(sql.ApplicationName));

            settings.IsIntegratedSecurityEnabled = true;
            sql = new SqlConnectionStringBuilder(settings.GetConnectionString("Ellavan_CommonDB"));
            Assert.Equal("Ellavan_CommonDB", sql.InitialCatalog);
            Assert.True(sql.IntegratedSecurity);
            Assert.Equal(string.Empty, sql.UserID);
            Assert.Equal(string.Empty, sql.Password);
        }
    }

    [Collection("AuditCore store")]
    public class EventLoggerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "eventlog-" + Guid.NewGuid().ToString("N"));

        public EventLoggerTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WritesStartEndAndErrorEntries()
        {
            IEventLogger logger = new EllavanEventLogger();
            logger.LogStart();
            logger.LogError("Cannot send {0} to {1}", "report", "admin@example.test");
            logger.LogEnd();

            using (var log = new EventLog("Application"))
            {
                var entries = log.Entries.Cast<EventLogEntry>().ToList();
                Assert.Equal(new long[] { 2220, 2222, 2221 }, entries.Select(e => e.InstanceId));
                Assert.Equal("Information Error Information", string.Join(" ", entries.Select(e => e.EntryType)));
                Assert.Equal("Cannot send report to admin@example.test", entries[1].ReplacementStrings.Single());
                Assert.All(entries, e => Assert.Equal("Change Reporter", e.Source));
            }
        }
    }
}
