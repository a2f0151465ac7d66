/*
 * Reads shutdown-related fields from a parsed system event: the user, reason and hexadecimal
 * reason code for 1074, and the recorded shutdown time for 6008. SetKeys picks which part keys
 * apply for the event id. The Init methods then read only keys that were picked and are present,
 * so for any other id every field stays null. The Init methods run both in the constructor and
 * after SetParts, so replaced parts are read again. The nested validator accepts only the five ids
 * handled in this area.
 */
using SCMLib.EventAnalysis.Events;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.AuditTypes.ComputerState
{
	internal partial class ComputerStateEvent : ParsedEventBase
	{
		public ComputerStateEvent(ParsedEventBase peb)
			: base(peb)
		{
			InitShutdownUser();
			InitReason();
			InitShutdownTime();
		}

		protected static readonly EventValidator validator = new ComputerStateEventValidator();

		private string m_reason;

		private string m_shutDownUser;

		private uint? m_reasonCode;

		private string m_shutdownUserKey;
		private string m_reasonKey;
		private string m_reasonCodeKey;

		private string m_shutdownTimeKey;

		private string m_commentKey;

		public static EventValidator Validator => validator;

		public string Reason => m_reason;

		private void SetReason(string reason)
		{
			m_reason = reason;
		}

		public string ShutDownUser => m_shutDownUser;

		private void SetShutDownUser(string shutDownUser)
		{
			m_shutDownUser = shutDownUser;
		}

		public uint? ReasonCode => m_reasonCode;

		private void SetReasonCode(uint? reasonCode)
		{
			m_reasonCode = reasonCode;
		}

		public string ShutDownTime { get; set; }

		public override void SetParts(Dictionary<string, string> parts)
		{
			base.SetParts(parts);
			InitShutdownUser();
			InitReason();
			InitShutdownTime();
		}

		protected override void SetKeys()
		{
			if (EventId == 1074)
			{
				m_shutdownUserKey = Constants.EVENT_USER_NAME_KEY;
				m_reasonKey = Constants.EVENT_COMMENT_KEY;
				m_reasonCodeKey = Constants.EVENT_REASON_CODE_KEY;
			}
			else if (EventId == 6008)
			{
				m_shutdownTimeKey = Constants.SHUTDOWN_TIME_KEY;
				m_commentKey = Constants.COMMENT_KEY;
			}
		}

		protected virtual void InitShutdownUser()
		{
			if (m_shutdownUserKey != null && strParts.TryGetValue(m_shutdownUserKey, out string shutDownUser))
			{
				SetShutDownUser(Funcs.UnescapeString(shutDownUser));
			}
		}

		protected virtual void InitReason()
		{
			if (m_reasonKey != null && strParts.TryGetValue(m_reasonKey, out string reason))
			{
				SetReason(Funcs.UnescapeString(reason));
			}

			if (m_reasonCodeKey != null && strParts.TryGetValue(m_reasonCodeKey, out string reasonCodeStr))
			{
				SetReasonCode(ConvertReasonCode(Funcs.UnescapeString(reasonCodeStr)));
			}
		}

		protected virtual void InitShutdownTime()
		{
			// Needs both keys and both parts to be present; otherwise ShutDownTime keeps its
			// earlier value.
			if (m_shutdownTimeKey != null && m_commentKey != null &&
				strParts.TryGetValue(m_shutdownTimeKey, out string time) && strParts.TryGetValue(m_commentKey, out string date))
			{
				// U+200E is the left-to-right mark; it is removed from the date text before
				// unescaping.
				var separator = '\u200E';
				var dateWithoutSeparator = Funcs.UnescapeString(date.Replace(separator.ToString(), string.Empty));
				var fullTime = Funcs.UnescapeString(time);
				// The result is the date, then EVENT_VALUE_SEPARATOR, then the time.
				ShutDownTime = $"{dateWithoutSeparator}{Constants.EVENT_VALUE_SEPARATOR}{fullTime}";
			}
		}

		/// <summary>
		/// Parses the code as hexadecimal, so "1A" gives 26. Text that is not valid hex, or that
		/// overflows 32 bits, gives null instead of throwing.
		/// </summary>
		private uint? ConvertReasonCode(string reasonCode)
		{
			uint? convertedReasonCode;
			try
			{
				convertedReasonCode = System.Convert.ToUInt32(reasonCode, 16);
			}
			catch
			{
				convertedReasonCode = null;
			}

			return convertedReasonCode;
		}

		private sealed class ComputerStateEventValidator : EventValidator
		{
			public ComputerStateEventValidator()
			{
				// Clears any inherited entries so that only these pairs validate: 1074 and 1075
				// from the shutdown source, and 6005, 6006 and 6008 from the service-state source.
				ValidEvents.Clear();
				foreach (var eventId in new[] { 1074, 1075 })
				{
					ValidEvents.Add(new QualifiedEvent(eventId, Constants.SHUTDOWN_EVENT_SOURCE));
				}

				foreach (var eventId in new[] { 6005, 6006, 6008 })
				{
					ValidEvents.Add(new QualifiedEvent(eventId, Constants.SERVICE_STATE_EVENT_SOURCE));
				}
			}
		}
	}
}
