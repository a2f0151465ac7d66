/*
 * Wraps a Windows event log, writing events through a configured source and registering new
 * sources with their message files in the registry. Each instance owns its EventLog and releases
 * it in Dispose.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace ELMLib
{
	public sealed class EventLogWrapper : IEventLogWrapper, IDisposable
	{
		private readonly EventLog eventLog;

		public EventLogWrapper(string source, string logName)
		{
			this.eventLog = new EventLog(logName) {Source = source};
		}

		public void Dispose()
		{
			this.eventLog.Dispose();
		}

		public void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters)
		{
			var instance = new EventInstance(id, category, type);
			WriteEventEx(instance, parameters);
		}

		public static bool SourceExists(string source)
		{
			return EventLog.SourceExists(source);
		}

		/// <summary>
		/// CreateEventSource runs first so the registry key exists; e.g. log Application and source
		/// Src give HKLM\SYSTEM\CurrentControlSet\Services\EventLog\Application\Src. Both steps
		/// need write access to HKLM.
		/// </summary>
		public static void RegisterSource(string source, string logName, string sourceDllPath, int categoryCount)
		{
			EventLog.CreateEventSource(source, logName);

			string keyPath = string.Format(CultureInfo.InvariantCulture, @"SYSTEM\CurrentControlSet\Services\EventLog\{0}", logName);
			keyPath = System.IO.Path.Combine(keyPath, source);

			using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath, true))
			{
				// Category texts and event message texts both come from the same DLL.
				regkey.SetValue("CategoryMessageFile", sourceDllPath, Microsoft.Win32.RegistryValueKind.String);
				regkey.SetValue("EventMessageFile", sourceDllPath, Microsoft.Win32.RegistryValueKind.String);
				regkey.SetValue("CategoryCount", categoryCount, Microsoft.Win32.RegistryValueKind.DWord);
			}
		}

		private void WriteEventEx(EventInstance instance, string[] parameters)
		{
			// The parameters become the event's replacement strings.
			this.eventLog.WriteEvent(instance, (object[])parameters);
		}
	}
}
