/*
 * Serializable holder that pairs a list of DML audit triggers with a list of database names. Both
 * lists start empty.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	[Serializable]
	public class DMLTriggersInfo
	{
		private List<DMLAuditTrigger> m_DMLAuditTriggers = new List<DMLAuditTrigger>();
		private List<string> m_databases = new List<string>();
		
		public DMLTriggersInfo()
		{
		}
		/// <summary>
		/// Stores the lists it is given as they are, without copying them, so a null argument
		/// leaves that property null.
		/// </summary>
		public DMLTriggersInfo(List<DMLAuditTrigger> m_triggers, List<string> m_databases)
		{
			this.DMLAuditTriggers = m_triggers;
			this.Databases = m_databases;
		}
		/// <summary>
		/// Gets or sets the DML audittriggers.
		/// </summary>
		/// <value>The DML audittriggers.</value>
		public List<DMLAuditTrigger> DMLAuditTriggers
		{
			get { return m_DMLAuditTriggers; }
			set { m_DMLAuditTriggers = value; }
		}
		public List<string> Databases
		{
			get { return m_databases; }
			set { m_databases = value; }
		}
	}
}
