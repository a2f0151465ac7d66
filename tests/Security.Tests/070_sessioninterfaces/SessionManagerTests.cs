using System;
using System.IO;
using sessioninterfaces;
using sessioninterfaces.Sessions;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class StoredSession : ISession
    {
        public DateTime DateTimeGenerated { get; set; }
        public eSessionProvider Provider { get; set; }
        public string Name { get; set; }
    }

    public class SessionManagerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "si-sessions-" + Guid.NewGuid().ToString("N"));

        public SessionManagerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // The file name template and the search pattern are hidden strings, so the session file is
        // named by the template's id and Load reads the files named by the pattern's id.
        [Fact]
        public void SessionsAreSavedAndLoaded()
        {
            var manager = new SessionManager<StoredSession>(dir);
            manager.Add(new StoredSession { DateTimeGenerated = new DateTime(2026, 2, 3, 4, 5, 6), Provider = eSessionProvider.espGPCR, Name = "weekly" });
            manager.Save();

            string saved = Path.Combine(dir, "520463725");
            Assert.Contains("<Name>weekly</Name>", File.ReadAllText(saved));

            File.Move(saved, Path.Combine(dir, "520463681"));
            File.WriteAllText(Path.Combine(dir, "other.xml"), "<StoredSession />");
            var loaded = new SessionManager<StoredSession>(dir);
            loaded.Load();

            Assert.Single(loaded.SessionCollection);
            StoredSession session = loaded.SessionCollection[0];
            Assert.Equal("weekly", session.Name);
            Assert.Equal(eSessionProvider.espGPCR, session.Provider);
            Assert.Equal(new DateTime(2026, 2, 3, 4, 5, 6), session.DateTimeGenerated);
        }

        [Fact]
        public void RemovedSessionFileIsDeletedOnSaveAndUnreadableFilesAreSkipped()
        {
            File.WriteAllText(Path.Combine(dir, "520463681"), "not xml");
            var manager = new SessionManager<StoredSession>(dir);
            manager.Load();
            Assert.Empty(manager.SessionCollection);

            var session = new StoredSession { DateTimeGenerated = DateTime.Now, Provider = eSessionProvider.espADCR };
            manager.Add(session);
            manager.Save();
            Assert.True(File.Exists(Path.Combine(dir, "520463725")));

            manager.Remove(session);
            manager.Save();
            Assert.False(File.Exists(Path.Combine(dir, "520463725")));
        }
    }
}
