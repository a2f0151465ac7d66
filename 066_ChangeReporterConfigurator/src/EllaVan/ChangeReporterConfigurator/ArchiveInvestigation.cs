namespace EllaVan.ChangeReporterConfigurator
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Represents investigation for access from Enterprise Manager's investigation tool.
	/// </summary>
	public class ArchiveInvestigation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ArchiveInvestigation" />
		/// class.
		/// </summary>
		public ArchiveInvestigation()
		{
			// Every new investigation takes the one fixed settings identifier from
			// ArchiveInvestigationConfigStorePaths, so all instances share the same Id until a
			// caller assigns another.
			this.Id = ArchiveInvestigationConfigStorePaths.InvestigationObjectNodeName;
			// The name is the Id's default Guid text form, hyphenated with no braces, so it
			// changes only if Name is set separately.
			this.Name = this.Id.ToString();
			this.Cookie = Guid.Empty;
			this.Command = string.Empty;
			this.PreviousCommand = string.Empty;
			// Empty arrays rather than null let callers enumerate ManagedObjects and
			// AuditedSystems without a null check on a fresh instance.
			this.ManagedObjects = new Guid[0];
			this.AuditedSystems = new Guid[0];
			// From and To are left null, so a new investigation has no date range.
			this.ReportingSettings = new SQLReportingSettings();
		}

		/// <summary>
		/// Gets or sets <c>Id</c> value.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets investigation's name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets access cookie of investigation.
		/// </summary>
		public Guid Cookie { get; set; }

		/// <summary>
		/// Gets or sets investigation's command.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Command determines investigation's settings loading in core.
		/// For example: if Command == start, settings will be loaded and
		/// Status will be Loading, if settings have been loaded then Command
		/// changed to ExecuteReports and Status to Reporting.
		/// </para>
		/// </remarks>
		public string Command { get; set; }

		/// <summary>
		/// Gets or sets investigation's previous command.
		/// </summary>
		public string PreviousCommand { get; set; }

		/// <summary>
		/// Gets or sets investigation's date range's start.
		/// </summary>
		public DateTime? From { get; set; }

		/// <summary>
		/// Gets or sets investigation's date range's end.
		/// </summary>
		public DateTime? To { get; set; }

		/// <summary>
		/// Gets or sets investigation's managed objects.
		/// </summary>
		public IEnumerable<Guid> ManagedObjects { get; set; }

		/// <summary>
		/// Gets or sets investigation's audited systems.
		/// </summary>
		public IEnumerable<Guid> AuditedSystems { get; set; }

		/// <summary>
		/// Gets or sets settings which are intended for Microsoft SQL server as
		/// reports data source. These settings are used to produce trend reports,
		/// in addition to regular reports.
		/// </summary>
		public SQLReportingSettings ReportingSettings { get; set; }
	}
}
