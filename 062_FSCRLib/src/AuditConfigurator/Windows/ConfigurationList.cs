/*
 * Serializable holder of the required audit states and event log settings. The setters copy the
 * given collection into a new list, so later changes to the source do not reach it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

#pragma warning disable

namespace FSCRLib.AuditConfigurator.Windows
{
	[Serializable]
	class ConfigurationList
	{
		private List<AuditState> auditSettings = new List<AuditState>();

		private List<LogInfo> logSettings = new List<LogInfo>();

		public ICollection<AuditState> AuditSettings
		{
			get 
			{
				// A null field is replaced by an empty list on read, so callers never get null.
				if (auditSettings == null)
					auditSettings = new List<AuditState>();
				return auditSettings;
			}
			set
			{
				auditSettings = new List<AuditState>(value);
			}
		}

		public ICollection<LogInfo> LogSettings
		{
			get 
			{
				if (logSettings == null)
					logSettings = new List<LogInfo>();
				return logSettings;
			}

			set
			{
				logSettings = new List<LogInfo>(value);
			}
		}

		/// <summary>
		/// Just before serialization, each non-null list is replaced with a fresh List copy of
		/// itself.
		/// </summary>
		[OnSerializing]
		internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
		{
			if(auditSettings != null)
				auditSettings = new List<AuditState>(auditSettings);
			if(logSettings != null)
				logSettings = new List<LogInfo>(logSettings);
		}
	}
}
