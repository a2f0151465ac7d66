/*
 * Describes per-system audit settings as nested objects whose TranslateMember fields are mapped to
 * and from configuration. Field initializers create every nested object except Agents, which stays
 * null until something assigns it. BulkImportLimitsType starts from the defaults of
 * SitImportOptions.BulkImportLimits and can turn its values back into that type through
 * GetBulkLimits.
 */
using FSCRLib.StaticReports.DataBase;

namespace FSCRLib.ConfServer
{
	internal class AuditedSystemConfig
	{
		// Fields
		[TranslateMember("Enabled")]
		internal bool CollectorEnabled;
		/// <summary>
		/// The attribute is given "AutoAudit" rather than the field name, just as CollectorEnabled
		/// above is given "Enabled".
		/// </summary>
		[TranslateMember("AutoAudit")]
		internal bool AuditAutoConfiguration;
		/// <summary>
		/// Has no initializer, so it is null until assigned.
		/// </summary>
		[TranslateMember]
		internal ManagedObjectConfig.AgentsType Agents;
		[TranslateMember]
		internal FsaConfig FsaConfiguration = new FsaConfig();
		[TranslateMember]
		internal ReportingSettingsType ReportingSettings = new ReportingSettingsType();
		[TranslateMember]
		internal StateInTimeReportingType StateInTimeReporting = new StateInTimeReportingType();

		// Nested Types
		internal class BulkImportLimitsType
		{
			// Fields
			[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal int ConfSecurityAclMaxBulkSize;
			[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal int ConfSecurityAclBulkCount;
			[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal int ConfObjectsMaxBulkSize;
			[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal int ConfObjectsBulkCount;
			[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal int ConfSecurityBulkCount;

			// Methods
			internal BulkImportLimitsType()
			{
				// Copies the limits from a fresh SitImportOptions.BulkImportLimits, so these
				// fields start equal to that type's defaults rather than zero.
				SitImportOptions.BulkImportLimits limits = new SitImportOptions.BulkImportLimits();
				this.ConfSecurityAclMaxBulkSize = limits.ConfSecurityAclMaxBulkSize;
				this.ConfSecurityAclBulkCount = limits.ConfSecurityAclBulkCount;
				this.ConfObjectsMaxBulkSize = limits.ConfObjectsMaxBulkSize;
				this.ConfObjectsBulkCount = limits.ConfObjectsBulkCount;
				this.ConfSecurityBulkCount = limits.ConfSecurityBulkCount;
			}

			/// <summary>
			/// Builds a new limits object from the current field values, so changing it later
			/// leaves this instance unchanged.
			/// </summary>
			internal SitImportOptions.BulkImportLimits GetBulkLimits()
			{
				SitImportOptions.BulkImportLimits limits = new SitImportOptions.BulkImportLimits();
				limits.ConfSecurityAclMaxBulkSize = this.ConfSecurityAclMaxBulkSize;
				limits.ConfSecurityAclBulkCount = this.ConfSecurityAclBulkCount;
				limits.ConfObjectsMaxBulkSize = this.ConfObjectsMaxBulkSize;
				limits.ConfObjectsBulkCount = this.ConfObjectsBulkCount;
				limits.ConfSecurityBulkCount = this.ConfSecurityBulkCount;
				return limits;
			}
		}

		internal class StateInTimeReportingType
		{
			// Fields
			[TranslateMember]
			internal bool Enabled;
			/// <summary>
			/// DaclReporting, SaclReporting and DaclWithShareLevelReporting are writable but carry
			/// MissingRead Preserve, unlike Enabled above.
			/// </summary>
			[TranslateMember(MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal bool DaclReporting;
			[TranslateMember(MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal bool SaclReporting;
			/// <summary>
			/// The only reporting flag here that starts as true.
			/// </summary>
			[TranslateMember(MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal bool DaclWithShareLevelReporting = true;
			[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal bool StoreNullMask;
			[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal bool IncludeOwnership;
			[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal bool EnableS4uDebugMode;
			/// <summary>
			/// In decimal, 0x5a0 is 1440 and 0xa8c0 below is 43200.
			/// </summary>
			[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal int ZeroSessionUpdateInterval = 0x5a0;
			[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal int SqlOperationTimeout = 0xa8c0;
			/// <summary>
			/// A whole nested object marked ReadOnly, whose constructor fills it with the library's
			/// default limits.
			/// </summary>
			[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal BulkImportLimitsType BulkImportLimits = new BulkImportLimitsType();
		}

		/// <summary>
		/// Holds the SQL reporting connection, where UserName and Password sit beside
		/// WindowsAuthentication and this class does not clear them.
		/// </summary>
		internal class ReportingSettingsType
		{
			// Fields
			[TranslateMember]
			internal bool Enabled;
			[TranslateMember]
			internal string Database;
			[TranslateMember]
			internal string SqlServerInstance;
			[TranslateMember]
			internal bool WindowsAuthentication;
			[TranslateMember]
			internal string UserName;
			[TranslateMember]
			internal string Password;
		}
	}
}
