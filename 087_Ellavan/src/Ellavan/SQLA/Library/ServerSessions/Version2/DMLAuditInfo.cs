/*
 * Holds, in serializable form, the names of an audit file and a triggers file and a flag for
 * whether the audit was removed. It converts implicitly from the Version1 type by copying those
 * three values.
 */
using System;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	[Serializable]
	public class DMLAuditInfo
	{
		private string m_AuditFileName = string.Empty;
		private bool m_isAuditRemoved = false;
		private string m_TriggersFileName = string.Empty;

		public DMLAuditInfo()
		{
		}

		public string AuditFileName
		{
			get { return m_AuditFileName; }
			// A null assignment is stored as an empty string, so this getter and
			// TriggersFileName's never return null.
			set { m_AuditFileName = value ?? string.Empty; }
		}

		public string TriggersFileName
		{
			get { return m_TriggersFileName; }
			set { m_TriggersFileName = value ?? string.Empty; }
		}

		public bool IsAuditRemoved
		{
			get { return m_isAuditRemoved; }
			set { m_isAuditRemoved = value; }
		}

		/// <summary>
		/// Convert <see cref="SQLCRLib.ServerSessions.Version1.DMLAuditInfo"/> to <see cref="DMLAuditInfo"/>
		/// </summary>
		public static implicit operator DMLAuditInfo(SQLCRLib.ServerSessions.Version1.DMLAuditInfo old)
		{
			return new DMLAuditInfo
			{
				AuditFileName = old.AuditFileName,
				IsAuditRemoved = old.IsAuditRemoved,
				TriggersFileName = old.TriggersFileName
			};
		}
	}
}
