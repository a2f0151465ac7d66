using System;
using System.Collections.Generic;
using System.IO;
using PrivaLio;
using sessioninterfaces;
using sessioninterfaces.ChangesManager;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class ChangesManagerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "si-changes-" + Guid.NewGuid().ToString("N"));

        public ChangesManagerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CompressedChangesAreReadBackAndListedByDateRange()
        {
            var manager = new ChangesManager(dir, eSessionProvider.espADCR);
            string ext = manager.GetChangesFileFullExt("_ADCR");
            var times = new[] { new DateTime(2026, 1, 1, 10, 0, 0), new DateTime(2026, 1, 2, 10, 0, 0), new DateTime(2026, 1, 3, 10, 0, 0) };
            var files = new List<string>();
            foreach (DateTime t in times)
                files.Add(manager.SaveChanges(new List<string> { "changed " + t.Day }, AD_Utils.ConstructFileName(t) + ext, true));

            Assert.True(ChangesManager.IsFileCompressed(files[1]));
            Assert.Equal(new List<string> { "changed 2" }, manager.ReadChanges<List<string>>(files[1], string.Empty));

            List<DateTime> available = manager.GetAvailableChanges(dir, "_ADCR");
            available.Sort();
            Assert.Equal(times, available);
            // The range leaves its start out and takes its end in.
            Assert.Equal(new List<DateTime> { times[1], times[2] }, manager.GetfromDatetoDateChanges(available, times[0], times[2]));
        }

        [Fact]
        public void PlainChangesAreReadByDumpNameAndMissingOnesGiveDefault()
        {
            var manager = new ChangesManager(dir, eSessionProvider.espFSCR);
            string file = manager.SaveChanges(new Dictionary<string, int> { { "a", 1 } }, "dump");

            Assert.Equal(Path.Combine(dir, "dump" + ChangesManager.CHANGES_EXTENSION), file);
            Assert.False(ChangesManager.IsFileCompressed(file));
            Assert.Equal(1, manager.ReadChanges<Dictionary<string, int>>("dump")["a"]);
            Assert.Null(manager.ReadChanges<Dictionary<string, int>>("missing"));
        }
    }
}
