using System;
using System.IO;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.ConfigVersion;
using Ellavan.SQLA.Library.ServerSessions;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Xunit;
using V1 = SQLCRLib.ServerSessions.Version1;

namespace Security.Tests.SQLALibrary
{
    public class SessionTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "sqla-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        [Fact]
        public void DataSaverSessionIsSavedAndReadBack()
        {
            var saver = new DataSaver(new Server("SQL01"), dir);
            saver.StartSession();
            saver.Lcid = 1033;
            File.WriteAllText(saver.TraceLogFullName, "trace");
            saver.SaveSession(true);

            ServerSession loaded = ServerSessionLoader.LoadFromFileAndUpdate(saver.SessionFullName);
            Assert.Equal("SQL01", loaded.ServerName);
            Assert.Equal(saver.Session.StartTime, loaded.StartTime);
            Assert.Equal(1033, loaded.ServerTrace.Lcid);
            // Only files that were written stay named in the saved session.
            Assert.Equal(Path.GetFileName(saver.TraceLogFullName), loaded.TraceLog);
            Assert.Equal(string.Empty, loaded.Snapshot);
            Assert.Equal("SQL01", Assert.Single(ServerSessionFunctions.GetExistingServerSessions(dir, false)).ServerName);
        }

        [Fact]
        public void Version1SessionFileIsReadAndRewrittenInTheCurrentFormat()
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "old" + ServerConfiguration.SnapshotFileExtension);
            var old = new V1.ServerSession { ServerName = "SQL02", Snapshot = "20200101_000000_000.snp", StartTime = new DateTime(2020, 1, 1) };
            old.ServerTrace.Lcid = 1049;
            ConfigHelper.SaveToFile(old, 1u, path);

            ServerSession loaded = ServerSessionLoader.LoadFromFileAndUpdate(path);
            Assert.Equal("SQL02", loaded.ServerName);
            Assert.Equal("20200101_000000_000.snp", loaded.Snapshot);
            Assert.Equal(1049, loaded.ServerTrace.Lcid);

            bool converted;
            ServerSession again = ConfigHelper.LoadFromFile<ServerSession>(path, out converted, typeof(V1.ServerSession));
            Assert.False(converted);
            Assert.Equal("SQL02", again.ServerName);
        }
    }
}
