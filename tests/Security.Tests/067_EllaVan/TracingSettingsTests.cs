using System;
using System.Diagnostics;
using System.IO;
using EllaVan.CommonHelper.Tracing;
using Xunit;

namespace Security.Tests.CommonHelper
{
    public class TracingSettingsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ch-" + Guid.NewGuid().ToString("N"));
        private string Own => Path.Combine(dir, "own");
        private string Common => Path.Combine(dir, "common");

        public TracingSettingsTests()
        {
            Directory.CreateDirectory(Own);
            Directory.CreateDirectory(Common);
        }

        public void Dispose() => Directory.Delete(dir, true);

        private static void WriteSettings(string folder, string xml) =>
            File.WriteAllText(Path.Combine(folder, GlobalTracingSettingsFileNames.TracingDefinitionsFileName), xml);

        private static string Settings(string level, int logSize) =>
            $"<TracingSettings><LogSize>{logSize}</LogSize><FilesCount>2</FilesCount><Level>{level}</Level><ReopenTimeMsec>100</ReopenTimeMsec></TracingSettings>";

        [Fact]
        public void SettingsComeFromOwnFileThenCommonFileThenDefaults()
        {
            var manager = new CommonTracingSettingsManager(Own, Common);
            WriteSettings(Common, Settings("Verbose", 7));
            TracingSettings settings = manager.LoadSettings();
            Assert.Equal(RichTraceLevel.Verbose, settings.Level);
            Assert.Equal(7, settings.LogSize);

            WriteSettings(Own, Settings("Error", 9));
            Assert.Equal(RichTraceLevel.Error, manager.LoadSettings().Level);

            // A broken own file and an empty common one leave the built-in values.
            WriteSettings(Own, "<TracingSettings><Level>");
            WriteSettings(Common, string.Empty);
            settings = manager.LoadSettings();
            Assert.Equal(TracingSettingsDefaultValues.Level, settings.Level);
            Assert.Equal(TracingSettingsDefaultValues.LogSize, settings.LogSize);
        }

        [Fact]
        public void LinesPassAtTheLoadedLevelOnly()
        {
            WriteSettings(Common, Settings("Verbose", 7));
            var text = new StringWriter();
            var listener = new TextWriterTraceListener(text);
            RichTraceLevel before = TraceHelper.TraceLevel;
            Trace.Listeners.Add(listener);
            try
            {
                // What SetTraceLevel does with the settings the PELVEVO start loads.
                TraceHelper.TraceLevel = PELVEVOTraceHelper.LoadCommon(Common).Level;
                string id = Guid.NewGuid().ToString("N");
                TraceHelper.TraceVerbose("verbose " + id);
                TraceHelper.TraceDebug("debug " + id);
                listener.Flush();
                Assert.Contains("verbose " + id, text.ToString());
                Assert.DoesNotContain("debug " + id, text.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                TraceHelper.TraceLevel = before;
            }
        }
    }
}
