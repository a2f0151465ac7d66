using System;
using System.IO;
using LogonSessionManagement;
using LogonSessionManagement.Interfaces.LogonSession;
using Xunit;

namespace Security.Tests.LogonSessionManagementTests
{
    public class LogonSessionStorageTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lsm-" + Guid.NewGuid().ToString("N"));

        public LogonSessionStorageTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        // The connection string's key is a hidden string, so the store's first database use stops
        // at SQLite's "Data Source cannot be empty" before any file or schema is made.
        [Fact]
        public void ProcessingContextSessionsAndRetentionStopAtTheHiddenConnectionStringKey()
        {
            string db = Path.Combine(dir, "sessions.db");
            Action<LogonSessionStorage>[] jobs =
            {
                storage => storage.OpenProcessingContext("agent"),
                storage => storage.GetSessions(new SessionQuery(DateTime.UtcNow)),
                storage => storage.DoRetention(DateTime.UtcNow, SessionType.Completed)
            };
            foreach (var job in jobs)
            {
                using (var storage = new LogonSessionStorage(db))
                {
                    Assert.Throws<ArgumentException>(() => job(storage));
                }
            }
            Assert.False(File.Exists(db));
        }

        [Fact]
        public void RetentionOfUndefinedSessionsReturnsWithoutOpeningTheDatabase()
        {
            using (var storage = new LogonSessionStorage(Path.Combine(dir, "sessions.db")))
            {
                storage.DoRetention(DateTime.UtcNow, SessionType.Undefined);
            }
        }
    }
}
