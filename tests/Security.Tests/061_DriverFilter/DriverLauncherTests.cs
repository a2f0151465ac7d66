using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using DriverFilter.CommonTypes;
using Xunit;

namespace Security.Tests.DriverFilter
{
    // DriverLauncher.Main as the program runs it (mono DriverFilter.exe ...), from a copy in a temp folder
    // with the filter driver stand-in (stubs/FilterDriver) beside it, fed the driver messages the test writes.
    public class DriverLauncherTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "df-" + Guid.NewGuid().ToString("N"));
        private string App => Path.Combine(dir, "app");
        private string StubLog => Path.Combine(dir, "stub.log");

        public DriverLauncherTests()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Security.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            Directory.CreateDirectory(App);
            foreach (string name in new[] { "DriverFilter.exe", "DriverFilter.exe.config", "libFilterDriver.so" })
                File.Copy(Path.Combine(root, "bin", name), Path.Combine(App, name));
        }

        public void Dispose() => Directory.Delete(dir, true);

        private Process Start(string arguments, string messages = null)
        {
            var info = new ProcessStartInfo("mono", Path.Combine(App, "DriverFilter.exe") + " " + arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["FLTSTUB_LOG"] = StubLog;
            if (messages != null)
                info.EnvironmentVariables["FLTSTUB_MESSAGES"] = messages;
            return Process.Start(info);
        }

        // Commands go in before stdin closes: at end of input the command loop would go on reading.
        private string Run(string arguments, string commands = "")
        {
            using (Process p = Start(arguments))
            {
                p.StandardInput.Write(commands);
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(20000));
                return output;
            }
        }

        // START, then LCC and STOP once the port has handed out every message; returns the audit lines.
        private string[] RunStarted(string config, byte[] messages, out string output)
        {
            File.WriteAllText(Path.Combine(dir, "filter.cfg"), config);
            File.WriteAllBytes(Path.Combine(dir, "messages.bin"), messages);
            using (Process p = Start("START filter.cfg FSAUB", Path.Combine(dir, "messages.bin")))
            {
                var read = p.StandardOutput.ReadToEndAsync();
                for (int i = 0; i < 200 && !(File.Exists(StubLog) && File.ReadAllText(StubLog).Contains("pending")); i++)
                    Thread.Sleep(100);
                p.StandardInput.WriteLine("LCC");
                p.StandardInput.WriteLine("STOP");
                Assert.True(p.WaitForExit(20000));
                output = read.Result;
            }
            return Directory.GetFiles(Path.Combine(dir, "audit"), "DriverFilter_*.log").SelectMany(File.ReadAllLines).ToArray();
        }

        private static string Config(string entries) =>
            "<SerializableFilterConfiguration><AuditPath>audit</AuditPath><AuditFileSize>1000000</AuditFileSize>" +
            "<AuditBufferSize>1</AuditBufferSize><WritePartialRecords>true</WritePartialRecords><ErrorLog>true</ErrorLog>" +
            "<FilterEntries>" + entries + "</FilterEntries></SerializableFilterConfiguration>";

        // One driver message: DriverMessageHeader (24), MessageHeader2 (104), the body, then the path and SID
        // text; its time carries the second, which the audit line shows.
        private static byte[] Message(int syscall, byte[] body, int second, bool removable = false, bool flagged = false, string sid = "S-1-5-18")
        {
            byte[] path = Encoding.Unicode.GetBytes(@"\Device\HarddiskVolume1\data\a.txt");
            byte[] sidText = Encoding.Unicode.GetBytes(sid);
            var m = new MemoryStream();
            var w = new BinaryWriter(m);
            foreach (int v in new[] { 0, 24 + 104 + body.Length + path.Length + sidText.Length, 0, 0, syscall, 0 })
                w.Write(v);
            foreach (int v in new[] { 1, 0, path.Length, @"\Device\HarddiskVolume1".Length * 2, 1, removable ? 1 : 0, 2,
                body.Length, path.Length + sidText.Length, 4242, 2026, 1, 2, 3, 4, second, 0, 0 })
                w.Write(v);
            w.Write((long)second);
            foreach (int v in new[] { 0, flagged ? 1 : 0, 0, path.Length, sidText.Length, 0 })
                w.Write(v);
            w.Write(body);
            w.Write(path);
            w.Write(sidText);
            return m.ToArray();
        }

        // Create body: status, information (created), disposition (create), options, access, share, attributes.
        private static byte[] Create() => Ints(0, 0, 2, 0, 2, 0, 0x120089, 1, 0x80, 0);
        // Close body, version 1.
        private static byte[] Close() => Ints(1, 4242, 1, 7, 99);
        // Set-information body: operation, file id, link, rename and basic information, disposition.
        private static byte[] SetInformation(int operation) => Ints(new[] { operation }.Concat(new int[31]).ToArray());

        private static byte[] Ints(params int[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

        private static string Second(int second) => "2026-01-02 03:04:" + second.ToString("D2") + ".000";

        [Fact]
        public void NoArgumentsPrintsTheSyntax()
        {
            Assert.Equal("Command Syntax:", Run("").Trim());
        }

        [Fact]
        public void WriteCfgWritesASampleThatReadsBackEqual()
        {
            Directory.CreateDirectory(Path.Combine(dir, "C:", "Custom", "FSA-UsbBlocker"));
            Run("WRITECFG");
            string text = File.ReadAllText(Path.Combine(dir, "C:", "Custom", "FSA-UsbBlocker", "filter.cfg"));

            Type serializer = Assembly.Load("DriverFilter").GetType("DriverFilter.ConfigSerializer");
            var read = new object[] { null, text };
            Assert.Null(serializer.GetMethod("DeserializeConfig", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, read));
            var c = (FilterConfiguration)read[0];
            FilterEntry e = c.FilterEntries.Single();
            Assert.Equal(new object[] { 1, 2, "AuditPath", true, 3, 5, true, 6, 7, 8L, 9, 10L, 11L, true },
                new object[] { c.AuditBufferSize, c.AuditFileSize, c.AuditPath, c.ErrorLog, c.ErrorLogBackupsCount, c.ErrorLogSize,
                    c.KernelErrorLog, c.MessagesQueueSize, c.ProcessesCacheSize, c.ProcessesCacheUpdateInterval, c.UsersCacheSize,
                    c.UsersCacheUpdateInterval, c.VolumesCacheUpdateInterval, c.WritePartialRecords });
            Assert.Equal(new[] { "Audit,AuditBlocked,AuditPassed,Block,SkipAudit,SkipBlock", "All,Local,Network,Optical,Removable,Unknown",
                    @"\Device\", @"\Device\", "AuditPath", "AuditPath", "S-1-5-18" },
                new[] { string.Join(",", e.Actions), string.Join(",", e.DeviceTypes), e.ImagePaths.Single(), e.Masks.Single(),
                    e.ProcessNames.Single(), e.UserNames.Single(), e.Users.Single().Value });
            Assert.Equal(23, e.Events.Distinct().Count());
            Assert.Equal(new[] { false, true, false, true, false, true },
                new[] { e.DeviceTypesExclusive, e.EventsExclusive, e.ImagePathsExclusive, e.MasksExclusive, e.ProcessNamesExclusive, e.UserNamesExclusive });
        }

        [Fact]
        public void StartAuditsTheMessagesTheRulesKeep()
        {
            string config = Config("<SerializableFilterEntry><DeviceTypes><DeviceType>Local</DeviceType></DeviceTypes>" +
                "<Events><EventId>CreateIfNotExists</EventId><EventId>Delete</EventId><EventId>SetDispositionInformation</EventId></Events>" +
                "<Actions><FilterType>Audit</FilterType></Actions><Volumes><string>C:</string></Volumes></SerializableFilterEntry>");
            byte[] messages = new[]
            {
                Message(101, Create(), 1), Message(101, Create(), 2, removable: true),
                Message(102, Close(), 3, flagged: true), Message(102, Close(), 4),
                Message(104, SetInformation(3), 5), Message(104, SetInformation(2), 6),
            }.SelectMany(b => b).ToArray();

            string[] audit = RunStarted(config, messages, out string output);

            Assert.Equal(new[] { Second(1), Second(3), Second(5) }, audit.Select(l => l.Substring(0, 23)));
            Assert.Equal(new[] { "0- ", "1- ", "2- " }, audit.Select(l => l.Split('\t')[1].Substring(0, 3)));
            string stub = File.ReadAllText(StubLog);
            Assert.Contains("connect -1547224738UsbBlocker", stub);
            Assert.Contains("send type 667 size 40", stub);
            Assert.Contains(@"attach UsbBlocker \device\harddiskvolume1", stub);
            // LCC reports the counters into the service log beside the program (its format is a hidden string).
            Assert.Contains("-1547224450-1547227067-1547224552", File.ReadAllText(App + "-1547223258-1547223083"));
            Assert.Contains("-1547228139", output);
        }

        [Fact]
        public void SkipAuditWinsAndADeleteIsAlsoAuditedAsClose()
        {
            string config = Config("<SerializableFilterEntry><Events><EventId>Delete</EventId><EventId>Close</EventId></Events>" +
                "<Actions><FilterType>Audit</FilterType></Actions></SerializableFilterEntry>" +
                "<SerializableFilterEntry><Users><string>S-1-5-18</string></Users><Actions><FilterType>SkipAudit</FilterType></Actions></SerializableFilterEntry>");
            byte[] messages = Message(102, Close(), 1, flagged: true).Concat(Message(102, Close(), 2, flagged: true, sid: "S-1-5-32-544")).ToArray();

            string[] audit = RunStarted(config, messages, out _);

            Assert.Equal(new[] { Second(2), Second(2) }, audit.Select(l => l.Substring(0, 23)));
        }

        [Fact]
        public void AConfigurationThatDoesNotParseIsReportedAndNothingListens()
        {
            File.WriteAllText(Path.Combine(dir, "bad.cfg"), "<SerializableFilterConfiguration>");
            string output = Run("START bad.cfg FSAUB", "STOP\n");

            Assert.Contains("Filter configuration loading failed with errors: ", output);
            Assert.False(File.Exists(StubLog));
        }
    }
}
