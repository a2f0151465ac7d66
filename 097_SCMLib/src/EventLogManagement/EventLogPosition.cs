/*
 * Identifies a place in an event log by record number plus the UTC time the record was written.
 * Helpers convert between DateTime and whole seconds counted from Jan1st1970.
 */
using System;
using System.Diagnostics.Eventing.Reader;

namespace SCMLib.EventLogManagement
{
	public class EventLogPosition
	{
		public static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// For example, 86400 converts to exactly one day after Jan1st1970; the reverse conversion
		/// drops fractional seconds.
		/// </summary>
		public static DateTime ConvertTime(uint recordTime)
		{
			return Jan1st1970.AddSeconds(recordTime);
		}

		public static uint ConvertTime(DateTime dt)
		{
			var ts = dt - Jan1st1970;
			return (uint)ts.TotalSeconds;
		}

		private readonly ulong recordNumber;

		private readonly DateTime timeWritten;

		/// <summary>EventLogPosition copy constructor</summary>
		public EventLogPosition(EventLogPosition position)
		{
			recordNumber = position.RecordNumber;
			timeWritten = position.TimeWritten;
		}

		/// <summary>EventLogPosition constructor</summary>
		public EventLogPosition(ulong recordNumber, DateTime timeWritten)
		{
			this.recordNumber = recordNumber;
			this.timeWritten = timeWritten;
		}

		/// <summary>EventLogPosition constructor</summary>
		public EventLogPosition(EventRecord record)
		{
			// RecordId and TimeCreated must both have values, since Nullable.Value throws
			// otherwise.
			recordNumber = (ulong)record.RecordId.Value;

			// !!! do not remove UTC conversion
			timeWritten = record.TimeCreated.Value.ToUniversalTime();
		}

		/// <summary>
		/// Each access returns a fresh position with record 0 and DateTime.MinValue.
		/// </summary>
		public static EventLogPosition Initial => new EventLogPosition(default(ulong), DateTime.MinValue);

		public ulong RecordNumber => recordNumber;

		public DateTime TimeWritten => timeWritten;

		/// <summary>
		/// Two positions are equal when both record number and written time match; GetHashCode
		/// combines the same two values, so it agrees with Equals.
		/// </summary>
		public static bool operator ==(EventLogPosition pos1, EventLogPosition pos2)
		{
			if (pos1.RecordNumber != pos2.RecordNumber)
			{
				return false;
			}

			return pos1.TimeWritten == pos2.TimeWritten;
		}

		public static bool operator !=(EventLogPosition pos1, EventLogPosition pos2)
		{
			return !(pos1 == pos2);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is EventLogPosition))
			{
				return false;
			}

			return this == (EventLogPosition)obj;
		}

		public override int GetHashCode()
		{
			return RecordNumber.GetHashCode() ^ TimeWritten.GetHashCode();
		}
	}
}
