/*
 * Writes entries to a Windows event log. The constructor opens the named log with the given
 * source, WriteEvent packs id, category and entry type into an EventInstance and passes the
 * parameters as its replacement strings, and Dispose releases the log.
 */
using System;
using System.Diagnostics;
using Ellavan.Spa.Common;

namespace Ellavan.UAVR.ServerLib.EventLog
{
	public sealed class EventLogWrapper : IEventLogWriter, IDisposable
	{
		private readonly System.Diagnostics.EventLog _eventLog;

		public EventLogWrapper(string source, string logName)
		{
			_eventLog = new System.Diagnostics.EventLog(logName) { Source = source };
		}

		public void Dispose()
		{
			_eventLog.Dispose();
		}

		public void WriteEvent(long id, int category, System.Diagnostics.EventLogEntryType type, string[] parameters)
		{
			var instance = new EventInstance(id, category, type);
			WriteEventInternal(instance, parameters);
		}

		private void WriteEventInternal(EventInstance instance, string[] parameters)
		{
			_eventLog.WriteEvent(instance, parameters);
		}
	}
}
