/*
 * Turns health-log errors into Windows event log entries. GeneralEvents is a set of factories that
 * each build an EventData with a fixed id, the General category, an entry type and an ordered
 * array of insertion strings. WriteErrorToEventLog chooses a factory in one of two ways: by the
 * error's own id when the error is a HealthLogError, or by its severity otherwise.
 * WriteGeneralEvent unpacks the EventData and passes it to WriteEvent, which writes to the
 * configured event source. Any failure there is traced and not rethrown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using SCMLib.Properties;
using SCMLib.ServerSessions;

namespace SCMLib.LogManagement
{
	public class EventLogWrapper
	{
		/// <summary>
		/// The event source defaults to a resource string. The constructor replaces it only when a
		/// non-empty source is supplied.
		/// </summary>
		protected string eventLogSource = Properties.Resources.HealthEventLogSourceName;

		public EventLogWrapper(string source = null)
		{
			// A null or empty argument keeps the resource default, so new EventLogWrapper() and
			// new EventLogWrapper("") both write to the same source.
			if (!string.IsNullOrEmpty(source))
				eventLogSource = source;
		}

		public void WriteGeneralEvent(EventData defaultEvent)
		{
			// The Category enum is cast to its underlying int because EventInstance takes a
			// numeric category.
			WriteEvent(defaultEvent.Id, (int)defaultEvent.Category, defaultEvent.EntryType, defaultEvent.InsertionStrings);
		}

		/// <summary>
		/// Virtual, so a subclass can capture or redirect events without touching the Windows event
		/// log. Every path in this class ends here.
		/// </summary>
		public virtual void WriteEvent(int id, int category, EventLogEntryType type, string[] parameters)
		{
			EventInstance logEvent = new EventInstance(id, category, type);
			try
			{
				// EventLog.WriteEvent places the parameters into the message text that is
				// registered for this id under the source. The order of the array therefore has to
				// match that message's placeholders.
				EventLog.WriteEvent(eventLogSource, logEvent, parameters);
			}
			catch (Exception ex)
			{
				// Failures such as a missing source or denied access are only traced. The caller
				// carries on and the event is lost.
				Tracer.TraceInfo(String.Format(CultureInfo.InvariantCulture, "WriteEvent: unable to write to event log {0}", ex));
			}
		}

		/// <summary>
		/// moName and itemName are supplied by the caller. ServerName, Text and Time are taken from
		/// the error itself.
		/// </summary>
		public void WriteErrorToEventLog(SCMLib.ServerSessions.Error error, string moName, string itemName)
		{
			HealthLogError healthLogError = error as HealthLogError;
			if (healthLogError != null)
			{
				// The HealthLogError's id picks the factory, and each factory stamps that same id
				// back onto the event. For example, id 2009 produces ErrorDataLoss, with id 2009
				// and type Error.
				switch (healthLogError.Id)
				{
					case 2005:
						WriteGeneralEvent(GeneralEvents.WarningNoManagedObject(error.Text));
						break;
					case 2006:
						WriteGeneralEvent(GeneralEvents.WarningNoTarget(moName, error.Text));
						break;
					case 2007:
						WriteGeneralEvent(GeneralEvents.ErrorNoTarget(moName, error.Text));
						break;
					case 2008:
						WriteGeneralEvent(GeneralEvents.WarningNoDataLoss(moName, itemName, error.ServerName, error.Text));
						break;
					case 2009:
						WriteGeneralEvent(GeneralEvents.ErrorDataLoss(moName, itemName, error.ServerName, error.Text));
						break;
					case 2010:
						WriteGeneralEvent(GeneralEvents.StartDataCollection(moName));
						break;
					case 2011:
						WriteGeneralEvent(GeneralEvents.EndDataCollection(moName));
						break;
					case 2012:
						WriteGeneralEvent(GeneralEvents.EndDataCollectionWithWarning(moName));
						break;
					case 2013:
						WriteGeneralEvent(GeneralEvents.EndDataCollectionWithErrors(moName));
						break;
					case 2014:
						// Item-level cases take the item name from the HealthLogError itself and
						// ignore the itemName parameter.
						WriteGeneralEvent(GeneralEvents.WarningItemNoTarget(moName, healthLogError.ItemName, error.Text));
						break;
					case 2015:
						WriteGeneralEvent(GeneralEvents.ErrorItemNoTarget(moName, healthLogError.ItemName, error.Text));
						break;
					case 6116:
						WriteGeneralEvent(GeneralEvents.ErrorDataCollectorLicenseExpired(moName));
						break;
					case 1009:
						WriteGeneralEvent(GeneralEvents.WarningNoDataLossWoMp(error.Text));
						break;
					case 1010:
						WriteGeneralEvent(GeneralEvents.ErrorDataLossWoMp(error.Text));
						break;
					case 1017:
						WriteGeneralEvent(GeneralEvents.InfoNoDataLoss(moName, itemName, error.ServerName, error.Text));
						break;
					case 1018:
						// The late variants also pass error.Time, which the factory converts to
						// local time and formats as text.
						WriteGeneralEvent(GeneralEvents.LateInfoNoDataLoss(moName, itemName, error.Time, error.ServerName, error.Text));
						break;
					case 1015:
						WriteGeneralEvent(GeneralEvents.LateWarningNoDataLoss(moName, itemName, error.Time, error.ServerName, error.Text));
						break;
					case 1016:
						WriteGeneralEvent(GeneralEvents.LateErrorDataLoss(moName, itemName, error.Time, error.ServerName, error.Text));
						break;
					default:
						// An id not listed above writes no event at all.
						break;
				}
			}
			else
			{
				// A plain Error carries no event id, so its severity decides between the Info,
				// Warning and Error data-loss events.
				switch (error.Severity)
				{
					case SeverityLevel.Warning:
						WriteGeneralEvent(GeneralEvents.WarningNoDataLoss(moName, itemName, error.ServerName, error.Text));
						break;
					case SeverityLevel.Error:
						WriteGeneralEvent(GeneralEvents.ErrorDataLoss(moName, itemName, error.ServerName, error.Text));
						break;
					case SeverityLevel.Info:
						WriteGeneralEvent(GeneralEvents.InfoNoDataLoss(moName, itemName, error.ServerName, error.Text));
						break;
					default:
						// Any severity not matched above is logged as a warning, not dropped.
						WriteGeneralEvent(GeneralEvents.WarningNoDataLoss(moName, itemName, error.ServerName, error.Text));
						break;
				}
			}
		}
	}

	/// <summary>
	/// Each factory returns a new EventData. The length of the insertion array varies by id, from
	/// one to five strings.
	/// </summary>
	public static class GeneralEvents
	{
		public static EventData InfoNoDataLoss(string moName, string itemName, string targetSystem, string message)
		{
			EventData item = new EventData();
			item.Id = 1017;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Information;
			// Slot order is managed object, item, target system, message. This is the same order
			// used by the Warning and Error data-loss variants.
			item.InsertionStrings = new string[] { moName, itemName, targetSystem, message };
			return item;
		}

		public static EventData WarningNoDataLoss(string moName, string itemName, string targetSystem, string message)
		{
			EventData item = new EventData();
			item.Id = 2008;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Warning;
			item.InsertionStrings = new string[] { moName, itemName, targetSystem, message };
			return item;
		}

		public static EventData ErrorDataLoss(string moName, string itemName, string targetSystem, string message)
		{
			EventData item = new EventData();
			item.Id = 2009;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Error;
			item.InsertionStrings = new string[] { moName, itemName, targetSystem, message };
			return item;
		}

		public static EventData WarningNoDataLossWoMp(string message)
		{
			EventData item = new EventData();
			item.Id = 1009;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Warning;
			item.InsertionStrings = new string[] { message };
			return item;
		}

		public static EventData ErrorDataLossWoMp(string message)
		{
			EventData item = new EventData();
			item.Id = 1010;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Error;
			item.InsertionStrings = new string[] { message };
			return item;
		}

		public static EventData LateInfoNoDataLoss(string moName, string itemName, DateTime actualTime, string targetSystem, string message)
		{
			EventData item = new EventData();
			item.Id = 1018;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Information;
			// ToString uses the current culture and local time zone, so the same instant can be
			// written differently on different machines.
			item.InsertionStrings = new string[] { moName, itemName, actualTime.ToLocalTime().ToString(), targetSystem, message };
			return item;
		}

		public static EventData LateWarningNoDataLoss(string moName, string itemName, DateTime actualTime, string targetSystem, string message)
		{
			EventData item = new EventData();
			item.Id = 1015;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Warning;
			item.InsertionStrings = new string[] { moName, itemName, actualTime.ToLocalTime().ToString(), targetSystem, message };
			return item;
		}

		public static EventData LateErrorDataLoss(string moName, string itemName, DateTime actualTime, string targetSystem, string message)
		{
			EventData item = new EventData();
			item.Id = 1016;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Error;
			item.InsertionStrings = new string[] { moName, itemName, actualTime.ToLocalTime().ToString(), targetSystem, message };
			return item;
		}

		public static EventData WarningNoTarget(string moName, string message)
		{
			EventData item = new EventData();
			item.Id = 2006;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Warning;
			// An empty string fills the item slot, keeping the message in third position as in the
			// item-level variant with id 2014.
			item.InsertionStrings = new string[] { moName, string.Empty, message };
			return item;
		}

		public static EventData WarningItemNoTarget(string moName, string itemName, string message)
		{
			EventData item = new EventData();
			item.Id = 2014;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Warning;
			item.InsertionStrings = new string[] { moName, itemName, message };
			return item;
		}

		public static EventData ErrorNoTarget(string moName, string message)
		{
			EventData item = new EventData();
			item.Id = 2007;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Error;
			item.InsertionStrings = new string[] { moName, string.Empty, message };
			return item;
		}

		public static EventData ErrorItemNoTarget(string moName, string itemName, string message)
		{
			EventData item = new EventData();
			item.Id = 2015;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Error;
			item.InsertionStrings = new string[] { moName, itemName, message };
			return item;
		}

		public static EventData WarningNoManagedObject(string message)
		{
			EventData item = new EventData();
			item.Id = 2005;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Warning;
			item.InsertionStrings = new string[] { message };
			return item;
		}

		public static EventData StartDataCollection(string moName)
		{
			EventData item = new EventData();
			item.Id = 2010;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Information;
			item.InsertionStrings = new string[] { moName };
			return item;
		}

		public static EventData EndDataCollection(string moName)
		{
			EventData item = new EventData();
			item.Id = 2011;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Information;
			item.InsertionStrings = new string[] { moName };
			return item;
		}

		public static EventData EndDataCollectionWithWarning(string moName)
		{
			EventData item = new EventData();
			item.Id = 2012;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Warning;
			item.InsertionStrings = new string[] { moName };
			return item;
		}

		public static EventData EndDataCollectionWithErrors(string moName)
		{
			EventData item = new EventData();
			item.Id = 2013;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Error;
			item.InsertionStrings = new string[] { moName };
			return item;
		}

		public static EventData ErrorDataCollectorLicenseExpired(string moName)
		{
			EventData item = new EventData();
			item.Id = 6116;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Error;
			// A trailing empty insertion string is supplied along with the managed object name.
			item.InsertionStrings = new string[] { moName, string.Empty };
			return item;
		}

		public static EventData ErrorCertificate(string message)
		{
			EventData item = new EventData();
			// This uses the same id and Error type as ErrorNoTarget, but leaves both name slots
			// empty and fills only the message.
			item.Id = 2007;
			item.Category = Category.General;
			item.EntryType = EventLogEntryType.Error;
			item.InsertionStrings = new string[] { string.Empty, string.Empty, message };
			return item;
		}
	}
}
