namespace EllaVan.ChangeReporterConfigurator
{
	/// <summary>
	/// Provides constants for the backup managed objects config store structure.
	/// </summary>
	public static class BackupManagedObjectConfigStorePaths
	{
		/// <summary>
		/// Backup managed objects node path.
		/// </summary>
		public static readonly string ManagedObjectsTrashNodePath = @"ManagedObjectsTrash";
	}
}
