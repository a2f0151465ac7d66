using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.ServerLib.EventLog;
using Microsoft.Win32;
using UAVR.ServerLib;
using Xunit;

namespace Security.Tests.UAVRServerLib
{
    [Collection("AuditCore store")]
    public class ServerTests
    {
        [Fact]
        public void EventLogWriterWritesToTheEventLogAndDropsARepeatWithinItsTimeout()
        {
            string folder = Path.Combine(Path.GetTempPath(), "eventlog-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            try
            {
                EventLog.CreateEventSource("UAVR Server", "UAVR");
                using (var wrapper = new EventLogWrapper("UAVR Server", "UAVR"))
                {
                    var writer = new EventLogWriter(wrapper, TimeSpan.FromMilliseconds(300), "srv-1");
                    writer.AppendRecord(EventsHelper.GetCommonWarningWithoutMoEvent("disk full"));
                    writer.AppendRecord(EventsHelper.GetCommonWarningWithoutMoEvent("disk full"));
                    writer.AppendRecord(EventsHelper.GetCommonErrorWithoutItemEvent("mo-1", "no share"));
                    Thread.Sleep(600);
                    writer.AppendRecord(EventsHelper.GetCommonWarningWithoutMoEvent("disk full"));
                }

                using (var log = new EventLog("UAVR"))
                {
                    var entries = log.Entries.Cast<EventLogEntry>().ToList();
                    Assert.Equal(new long[] { 2005, 2007, 2005 }, entries.Select(e => e.InstanceId));
                    Assert.Equal(new[] { EventLogEntryType.Warning, EventLogEntryType.Error, EventLogEntryType.Warning }, entries.Select(e => e.EntryType).ToArray());
                    Assert.Equal(new[] { "srv-1", "disk full" }, entries[0].ReplacementStrings);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ServerPortComesFromTheRegistryElse9004()
        {
            FieldInfo cache = typeof(ServerSettings).GetField("m_serverPort", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ellavan\UAVR"))
                    key.SetValue("Port", 9100, RegistryValueKind.DWord);
                cache.SetValue(null, null);
                Assert.Equal(9100, ServerSettings.ServerPort);

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ellavan\UAVR"))
                    key.DeleteValue("Port");
                cache.SetValue(null, null);
                Assert.Equal(9004, ServerSettings.ServerPort);
            }
            finally
            {
                cache.SetValue(null, null);
            }
        }
    }
}
