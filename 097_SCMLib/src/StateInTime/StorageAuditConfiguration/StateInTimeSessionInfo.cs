/*
 * Pairs a session identifier with the moment of that session. The container's text output embeds
 * this record's ToString once per session.
 */
using System;
using System.Text;

namespace SCMLib.StateInTime.StorageAuditConfiguration
{
	public class StateInTimeSessionInfo
	{
		private Guid id;

		private DateTime sessionDateTime;

		public Guid Identificator
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		public DateTime SessionDateTime
		{
			get
			{
				return this.sessionDateTime;
			}
			set
			{
				this.sessionDateTime = value;
			}
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// Writes two lines joined by CRLF, the identifier first and the date-time second, in
			// the current culture's default format.
			stringBuilder.AppendFormat("Ssession id = {0}\r\nSessionDateTime = {1}", this.Identificator, this.SessionDateTime);
			return stringBuilder.ToString();
		}
	}
}
