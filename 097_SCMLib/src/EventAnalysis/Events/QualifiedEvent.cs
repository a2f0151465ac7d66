/*
 * Identifies an event by ID and source, comparing sources without regard to case, so (4663, "Abc")
 * equals (4663, "ABC"). The hash uses the same case-insensitive comparer, which keeps it
 * consistent with Equals.
 */
using System;
namespace SCMLib.EventAnalysis.Events
{
	public class QualifiedEvent
	{
		private int eventId;

		private string source;

		public QualifiedEvent(int eventId, string source)
		{
			this.eventId = eventId;
			this.source = source;
		}

		public int EventId
		{
			get
			{
				return eventId;
			}
		}

		public string Source
		{
			get
			{
				return source;
			}
		}

		public override bool Equals(object obj)
		{
			QualifiedEvent qualifiedEvent = obj as QualifiedEvent;
			if (qualifiedEvent == null)
			{
				return false;
			}
			if (qualifiedEvent.eventId == eventId)
			{
				return StringComparer.OrdinalIgnoreCase.Equals(qualifiedEvent.source, source);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return eventId ^ StringComparer.OrdinalIgnoreCase.GetHashCode(source);
		}
	}
}
