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
        [Fact]
        public void TheViewerListsTheRepositorysLogsAndExportsTheirRecords()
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
            string export = Path.Combine(Dir, "srv1.evt");

            string[] servers = null, logNames = null;
            var windowsOnly = new List<Exception>();
            System.Threading.ThreadExceptionEventHandler seen = (s, e) => windowsOnly.Add(e.Exception);
            Application.ThreadException += seen;
            using (var driver = new FormDriver()
                .On<FormEventViewer>(f =>
                {
                    servers = FormDriver.Field<ComboBox>(f, "comboBoxServer").Items.Cast<string>().ToArray();
                    logNames = FormDriver.Field<ComboBox>(f, "comboBoxEventLog").Items.Cast<string>().ToArray();
                    FormDriver.Field<Button>(f, "btnOk").PerformClick();
                })
                .On(f => f.GetType().Name == "DialogForm", f =>
                {
                    var save = (FileDialog)f.GetType().GetField("owner", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f);
                    ((ComboBox)FileDialogField(save, "fileNameComboBox")).Text = export;
                    ((Button)FileDialogField(save, "openSaveButton")).PerformClick();
                })
                .Answer(DialogResult.OK) // exported
                .Answer(DialogResult.OK) // no program here opens .evt files
                .On<FormEventViewer>(f => f.Close()))
            {
                try
                {
                    using (var viewer = new FormEventViewer(new List<TaskInfo> { task }, string.Empty, new TestHealthDataProvider(), Path.Combine(Dir, "temp")))
                        viewer.ShowDialog();
                }
                finally
                {
                    Application.ThreadException -= seen;
                }
                Assert.True(driver.Done, driver.Stuck);
            }
            // The progress window removes its close item through user32 (Windows), which Mono has not.
            Assert.IsType<EntryPointNotFoundException>(Assert.Single(windowsOnly));

            Assert.Equal(new[] { "srv1" }, servers);
            Assert.Equal(new[] { "12345" }, logNames);
            // The event log file's header: the oldest record and the next record number.
            byte[] evt = File.ReadAllBytes(export);
            Assert.Equal(1u, BitConverter.ToUInt32(evt, 28));
            Assert.Equal(4u, BitConverter.ToUInt32(evt, 24));
        }

        private static object FileDialogField(FileDialog dialog, string name)
        {
            return typeof(FileDialog).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dialog);
        }
    }
}
