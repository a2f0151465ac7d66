using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FileBackupper;
using Xunit;

namespace Security.Tests.FileBackupperTests
{
    public class MainClassTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fb-" + Guid.NewGuid().ToString("N"));

        public MainClassTests()
        {
            Directory.CreateDirectory(dir);
            // Each run of the program starts with no dated folder chosen yet.
            typeof(MainClass).GetField("backupByDatePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
        }

        public void Dispose() => Directory.Delete(dir, true);

        private string Backups => Path.Combine(dir, "Setup Backups");

        [Fact]
        public void BacksUpEachFileWithNumberedNamesAndADatedCopy()
        {
            string file = Path.Combine(dir, "app.config");
            File.WriteAllText(file, "one");

            Assert.Equal(0, MainClass.Main(file));
            File.WriteAllText(file, "two");
            Assert.Equal(0, MainClass.Main(file));

            Assert.Equal("one", File.ReadAllText(Path.Combine(Backups, "app.config.backup")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(Backups, "app.config (1).backup")));
            string dated = Directory.GetDirectories(Backups).Single();
            Assert.Equal("one", File.ReadAllText(Path.Combine(dated, "app.config.backup")));
        }

        [Fact]
        public void FromFolderReadsTheFileThereAndBacksItUpBesideTheGivenPath()
        {
            string source = Path.Combine(dir, "source");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "web.config"), "from source");

            Assert.Equal(0, MainClass.Main("/from=", source, Path.Combine(dir, "web.config")));

            Assert.Equal("from source", File.ReadAllText(Path.Combine(Backups, "web.config.backup")));
        }

        [Fact]
        public void RestoreMergesMissingLinesOfTheNewestBackup()
        {
            string file = Path.Combine(dir, "settings.ini");
            File.WriteAllLines(file, new[] { "a=1" });
            MainClass.Main(file);
            File.WriteAllLines(file, new[] { "a=1", "b=2", "c=3", "d=4" });
            MainClass.Main(file);
            File.WriteAllLines(file, new[] { "a=1", "#c=3" });

            Assert.Equal(0, MainClass.Main("/restore", file));

            Assert.Equal(new[] { "a=1", "#c=3", "", "################## Added from backup: ###############", "b=2", "d=4",
                "#####################################################" }, File.ReadAllLines(file));
        }

        [Fact]
        public void MissingFilesAreSkipped()
        {
            string file = Path.Combine(dir, "absent.config");

            Assert.Equal(0, MainClass.Main(file));
            Assert.Equal(0, MainClass.Main("/restore", file));

            Assert.False(Directory.Exists(Backups));
            Assert.False(File.Exists(file));
        }
    }
}
