namespace EllaVan.ChangeReporterConfigurator
{
	using System;

	/// <summary>
	/// Contains common settings that are configured in meta store database.
	/// </summary>
	public class CommonSettingsMetaStoreData
	{
		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="CommonSettingsMetaStoreData" /> class.
		/// </summary>
		/// <param name="defaultDatabaseName">
		/// Name of default database, on the basis of which the new audited database is created.
		/// </param>
		/// <param name="databaseVersion">
		/// Version of the meta store database.
		/// </param>
		public CommonSettingsMetaStoreData(string defaultDatabaseName, int databaseVersion)
		{
			// The name is stored as given; null or empty is not rejected here.
			this.DefaultDatabaseName = defaultDatabaseName;
			// The version is kept as a plain int, with no range check.
			this.DatabaseVersion = databaseVersion;
		}

		/// <summary>
		/// Gets the name of default database, on the basis of which the new audited database is created.
		/// </summary>
		public string DefaultDatabaseName { get; private set; }

		/// <summary>
		/// Gets the version of the meta store database.
		/// </summary>
		public int DatabaseVersion { get; private set; }
	}
}
