/*
 * Writes events to a named Windows event log under a given source, and provides static helpers to
 * check for a source and register one. Registration creates the source and then points its
 * registry entry at a message DLL, so event ids and categories can be resolved to text.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Ellavan.Spa.Common;

namespace Ellavan.Vma.Common.Logging
{
    public sealed class EventLogWrapper : IEventLogWriter
    {
        private readonly EventLog m_eventLog;

        public EventLogWrapper(string source, string logName)
        {
            this.m_eventLog = new EventLog(logName);
            // The source must be set before any write, because EventLog.WriteEvent uses it to tag
            // the entries.
            this.m_eventLog.Source = source;
        }

        public void Dispose()
        {
            this.m_eventLog.Dispose();
        }
        
        public void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters)
        {
            // Builds an EventInstance from the id, category and entry type; parameters fill the
            // insertion strings of the message for that id.
            var lei = new EventInstance(id, category, type);
            this.WriteEvent(lei, parameters);
        }

        public static bool SourceExists(string source)
        {
            return EventLog.SourceExists(source);
        }

        public static void RegisterSource(string source, string logName, string sourceDllPath, int categoryCount)
        {
            // EventLog.CreateEventSource throws if the source is already registered, so
            // SourceExists can be checked first.
            EventLog.CreateEventSource(source, logName);


            // Registry key of the source under its log; for example, log "Application" and source
            // "Svc" give SYSTEM\CurrentControlSet\Services\EventLog\Application\Svc.
            var key = Path.Combine(string.Format(CultureInfo.InvariantCulture, @"SYSTEM\CurrentControlSet\Services\EventLog\{0}", logName), source);


            using (var k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, true))
            {
                // The same DLL supplies both event messages and category names, and CategoryCount
                // gives the number of categories it holds.
                k.SetValue("EventMessageFile", sourceDllPath, Microsoft.Win32.RegistryValueKind.String);
                k.SetValue("CategoryMessageFile", sourceDllPath, Microsoft.Win32.RegistryValueKind.String);
                k.SetValue("CategoryCount", categoryCount, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        private void WriteEvent(EventInstance eventInstance, params string[] parameters)
        {
            this.m_eventLog.WriteEvent(eventInstance, parameters);
        }
    }
}
