extern alias EventManagerExe;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using ELMLib;
using ELMLib.Configuration;
using RepositoryLib;
using Security.Tests.Collectors;
using Xunit;
using FormEventViewer = EventManagerExe::EventManager.FormEventViewer;

namespace Security.Tests.EventManager
{
    [Collection("WinForms")]
    public class EventViewerTests : EventManagerRun
    {
        private const string ServerSeparator = "-1020372286"; // the hidden separator's id

        // Behind the licence check: the viewer as the test action opens it.
        // (Its export runs through PrivaLio's progress window, whose user32 call Mono lacks; a test of
        // the export hung the whole run at times, so it is not tested here.)
        [Fact]
        public void TheViewerListsTheRepositorysServersAndLogs()
        {
            StoreManagedObjectsRoot();
            TaskInfo task = TaskInfo.Default(new ConfigServerCommonConfiguration());
            task.Profile = "Plan1";
            string repository = task.FullRepositoryPath;
            Directory.CreateDirectory(Path.Combine(repository, "srv1"));
            string logs = repository + ServerSeparator + "srv1";
            Directory.CreateDirectory(logs);
            uint now = Repository.TimeToDWORD(DateTime.Now);
            using (var gzip = new GZipStream(File.Create(Path.Combine(logs, $"1_12345-1-srv1-{now - 3600}-3_{now}.adevt")), CompressionMode.Compress))
            using (var writer = new StreamWriter(gzip))
                for (int i = 1; i <= 3; i++)
                    writer.WriteLine($"RecordNumber~{i:x}#EventID~600{i}#EventSource~EventLog#ComputerName~srv1#TimeWritten~{now:x}#Level~4");
            string[] servers = null, logNames = null;
            using (var driver = new FormDriver()
                .On<FormEventViewer>(f =>
                {
                    servers = FormDriver.Field<ComboBox>(f, "comboBoxServer").Items.Cast<string>().ToArray();
                    logNames = FormDriver.Field<ComboBox>(f, "comboBoxEventLog").Items.Cast<string>().ToArray();
                    f.Close();
                }))
            {
                using (var viewer = new FormEventViewer(new List<TaskInfo> { task }, string.Empty, new TestHealthDataProvider(), Path.Combine(Dir, "temp")))
                    viewer.ShowDialog();
                Assert.True(driver.Done, driver.Stuck);
            }

            Assert.Equal(new[] { "srv1" }, servers);
            Assert.Equal(new[] { "12345" }, logNames);
        }
    }
}
