namespace EllaVan.ChangeReporterConfigurator
{
	using System;

	/// <summary>
	/// Contains information about audited systems which are configured in meta store
	/// database.
	/// </summary>
	public partial class AuditedSystemMetaStoreData
	{
		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="AuditedSystemMetaStoreData" /> class.
		/// </summary>
		/// <param name="id">Identifier of the audited system.</param>
		/// <param name="databaseCollectorCode">
		/// Audited system type: 1. for Activedirectory; 2. for NetApp.
		/// </param>
		public AuditedSystemMetaStoreData(Guid id, int databaseCollectorCode)
		{
			// The constructor does not check the code; any int is kept as given, including values
			// other than the 1 and 2 the documentation lists.
			this.Id = id;
			// Both properties have private setters, so the pair is fixed for the life of the
			// instance.
			this.DatabaseCollectorCode = databaseCollectorCode;
		}

		/// <summary>
		/// Gets the audited system's identifier.
		/// </summary>
		public Guid Id { get; private set; }

		/// <summary>
		/// Gets the code which defines the type of the audited system: 1 for
		/// Activedirectory; 2 for NetApp.
		/// </summary>
		public int DatabaseCollectorCode { get; private set; }
	}
}
