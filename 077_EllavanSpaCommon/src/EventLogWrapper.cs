/*
 * Writes entries to a Windows event log under a fixed source, and registers such a source together
 * with the message file that supplies its event and category text. An instance holds one EventLog
 * until it is disposed; the static members act only on the machine-wide registration.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Ellavan.Spa.Common
{
    public sealed class EventLogWrapper : IEventLogWriter, IDisposable
    {
        private readonly EventLog eventLog;

        private const string registryEventLog = @"SYSTEM\CurrentControlSet\services\eventlog\{0}";

        public EventLogWrapper(string source, string logName)
        {
            this.eventLog = new EventLog(logName)
            {
                Source = source
            };
        }

        public void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters)
        {
            // The parameters fill the numbered insertion places of the message with the given id,
            // which is looked up in the source's message file.
            var instance = new EventInstance(id, category, type);

            this.WriteCore(instance, parameters);
        }

        private void WriteCore(EventInstance instance, string[] parameters)
        {
            this.eventLog.WriteEvent(instance, parameters);
        }

        public void Dispose()
        {
            this.eventLog.Dispose();
        }

        public static bool SourceExists(string source)
        {
            return EventLog.SourceExists(source);
        }

        public static void RegisterSource(string source, string logName, string sourceDllPath, int categoryCount)
        {
            // CreateEventSource must run first so that the registry key opened below exists; it
            // throws if the source is already registered, so check SourceExists beforehand.
            EventLog.CreateEventSource(source, logName);

            // The key is the log's key under HKEY_LOCAL_MACHINE, with the source name appended as
            // a subkey.
            var key = Path.Combine(string.Format(CultureInfo.InvariantCulture, registryEventLog, logName), source);

            using (var eventKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, writable: true))
            {
                if (eventKey == null)
                {
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture, "Cannot open registry key: {0}", key));
                }

                // Event and category text both come from the same DLL; CategoryCount tells the
                // viewer how many categories it defines.
                eventKey.SetValue("EventMessageFile", sourceDllPath, Microsoft.Win32.RegistryValueKind.String);
                eventKey.SetValue("CategoryMessageFile", sourceDllPath, Microsoft.Win32.RegistryValueKind.String);
                eventKey.SetValue("CategoryCount", categoryCount, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }
    }
}
