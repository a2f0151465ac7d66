using System;
using System.IO;
using System.Linq;
using ELMLib;
using sessioninterfaces;
using Xunit;

namespace Security.Tests.ELMLib
{
    public class SessionProviderTests : IDisposable
    {
        private readonly string repository = Path.Combine(Path.GetTempPath(), "i16sessions-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(repository))
                Directory.Delete(repository, true);
        }

        [Fact]
        public void SessionsAreListedAddedAndDeletedInTheRepository()
        {
            var provider = new SessionProvider();
            provider.Initialize(repository, "MO1", eSessionProvider.espEventManager);
            Assert.Empty(provider.AllSessions);
            Assert.Equal(ProviderInitStatus.psError, provider.Status);

            var visible = new Session { DateTimeGenerated = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc), Status = SessionStatus.ssWarning };
            visible.AddRecord("PC1-Security-1-2-3-4.adevt", string.Empty, "PC1", "Security", 0);
            visible.AddRecord("PC1-System-1-2-3-4.adevt", "Log is full", "PC1", "System", 7800);
            visible.AddRecord(string.Empty, "Access denied", "PC2", "Security", 5);
            var hidden = new Session { DateTimeGenerated = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc), IsHiddenSession = true };
            provider.AddSession(visible);
            provider.AddSession(hidden);
            Assert.Single(provider.Sessions);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(repository, "ELMPlugin", "MO1"), "*.session").Length);

            var reloaded = new SessionProvider();
            reloaded.Initialize(repository, "MO1", eSessionProvider.espEventManager);
            Assert.Equal(2, reloaded.AllSessions.Count);
            var session = (Session)reloaded.Sessions.Single();
            Assert.Equal(SessionStatus.ssWarning, session.Status);
            Assert.Equal(visible.DateTimeGenerated, session.DateTimeGenerated.ToUniversalTime());
            Assert.Equal(new[] { "PC1", "PC2" }, session.Computers.Select(c => c.Name).ToArray());
            Assert.Equal(new[] { SessionStatus.ssSuccess, SessionStatus.ssWarning },
                session.Computers[0].LogsList.Select(l => l.Status).ToArray());
            Assert.Equal(SessionStatus.ssError, session.Computers[1].LogsList.Single().Status);
            Assert.Equal("Log is full", session.Computers[0].LogsList[1].ErrorText);

            reloaded.DeleteSession(repository, "MO1", session);
            Assert.Single(reloaded.AllSessions);
            Assert.Single(Directory.GetFiles(Path.Combine(repository, "ELMPlugin", "MO1"), "*.session"));

            reloaded.Clear(repository, "MO1");
            Assert.False(Directory.Exists(Path.Combine(repository, "ELMPlugin", "MO1")));
        }
    }
}
