/*
 * Serializable pair of report options and workstation-audit switch, taken from a CTaskInfo or
 * given directly. AuditSettingsChecker converts it into concrete audit and log settings.
 */
using FSCRLib.TaskInfo;
using FSCRLib.TaskInfo.Version2;
using System;

#pragma warning disable

namespace FSCRLib.AuditConfigurator.Windows
{
	[Serializable]
	public class Configuration
	{
		private ReportOptions flags;
		private bool auditWorkstation;

		public Configuration(CTaskInfo ti)
		{
			flags = ti.ReportOptions;
			auditWorkstation = ti.OriginalComputerAudit;
		}
		public Configuration(ReportOptions flags, bool auditWorkstation)
		{
			this.flags = flags;
			this.auditWorkstation = auditWorkstation;
		}
		public ReportOptions Flags
		{
			get { return flags; }
		    set { flags = value; }
		}

		public bool AuditWorkstation
		{
			get { return auditWorkstation; }
			set { auditWorkstation = value; }
		}
	}
}
