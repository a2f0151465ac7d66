namespace EllaVan.ChangeReporterConfigurator
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Represents audited system information, that is: audited system identifier and
	/// collection of scope item which are intended for audited system.
	/// </summary>
	public class AuditedSystemInfo
	{
		/// <summary>
		/// Gets or sets the audited system identifier.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets scope items which are intended to specified audited system.
		/// </summary>
		public IEnumerable<Guid> ScopeItems { get; set; }
	}
}
