using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using sessioninterfaces.ComputerCollectionTypes;
using sessioninterfaces.SharedObjectType;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class CustomComputerCollectionTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "si-computers-" + Guid.NewGuid().ToString("N"));

        public CustomComputerCollectionTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FileListAndCustomListGiveTheirComputers()
        {
            string list = Path.Combine(dir, "servers.txt");
            File.WriteAllLines(list, new[] { "pc01  # office", "", "pc02", "pc01" });
            Platform windows = PlatformCollection.DefaulCollection[(int)Platform.Windows];

            var fileSource = new FilePathSource(list);
            Assert.Equal(new List<string> { "pc01", "pc02" }, fileSource.GetItems(false, false));

            var scope = new List<DiscoverySharedObject>
            {
                DiscoverySharedObject.CreateDiscoverySharedObject(windows, new ComputerNameSource("srv-a")),
                DiscoverySharedObject.CreateDiscoverySharedObject(windows, fileSource),
                DiscoverySharedObject.CreateDiscoverySharedObject(new Platform(7, "Other"), new ComputerNameSource("filer-b"))
            };
            Assert.Equal(new List<string> { "srv-a", "pc01  # office", "pc02", "pc01" }, ISharedObjectType.GetComputers(scope, true));
            Assert.Equal(new List<string> { "filer-b" }, ISharedObjectType.GetComputers(scope, false));
        }

        [Fact]
        public void WatchedFileListPicksUpAnEdit()
        {
            string list = Path.Combine(dir, "watched.txt");
            File.WriteAllLines(list, new[] { "pc01" });
            var source = new FilePathSource(list);
            try
            {
                Assert.Equal(new List<string> { "pc01" }, source.GetItems(true, true));

                File.WriteAllLines(list, new[] { "pc01", "pc03" });
                var clock = Stopwatch.StartNew();
                while (!source.GetItems(true, true).Contains("pc03") && clock.Elapsed < TimeSpan.FromSeconds(15))
                    Thread.Sleep(100);
                Assert.Contains("pc03", source.GetItems(true, true));
            }
            finally
            {
                source.CloseWatcherAndClearItems();
            }
        }
    }
}
