/*
 * An Error that describes one specific event log entry by event id and insertion strings. Its
 * entry type comes from Severity. Its Text is always rebuilt from the id and the strings.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FSCRLib.ServerSessions
{
    [Serializable]
    public class HealthLogEvent : Error
    {
		private int eventId;

	    private List<string> insertionStrings = new List<string>();

		/// <summary>
		/// Constructor used for deserialization
		/// </summary>
		protected HealthLogEvent(){}


	    public HealthLogEvent(SeverityLevel severity, int eventId, IList<string> insertionStrings)
		{
			Severity = severity;
			this.eventId = eventId;
			// The caller's list is copied, so later changes to it do not affect this event.
			this.insertionStrings.AddRange(insertionStrings);
		}

	    public int EventId
		{
			get { return eventId; }
		}

	    public IList<string> InsertionStrings
		{
			get { return this.insertionStrings.AsReadOnly() ; }
		}

	    [XmlIgnore]
		public EventLogEntryType EntryType
		{
			get 
			{
				if (this.Severity == SeverityLevel.Error)
					return EventLogEntryType.Error;
				else if (this.Severity == SeverityLevel.Warning)
					return EventLogEntryType.Warning;
				return EventLogEntryType.Information;
			}
		}

		public override string Text
		{
			get
			{
				// Text is built from EventId and the insertion strings joined by newlines, so the
				// setter below discards any assigned value.
				return Funcs.Formatter("[{0}] {1}", this.EventId, string.Join(Environment.NewLine, (new List<string>(this.InsertionStrings)).ToArray()));
			}
			set
			{

			}
		}
    }
}
