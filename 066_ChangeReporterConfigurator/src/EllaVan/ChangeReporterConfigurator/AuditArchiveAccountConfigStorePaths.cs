namespace EllaVan.ChangeReporterConfigurator
{
	/// <summary>
	/// Provides constants for changereporter's config store structure.
	/// </summary>
	public static class AuditArchiveAccountConfigStorePaths
	{
		/// <summary>
		/// Audit archive account node path.
		/// </summary>
		public static readonly string AccountNodePath = @"AuditArchive";

		/// <summary>
		/// Gets account name attribute.
		/// </summary>
		public static readonly string AccountNameAttribute = @"AccountName";

		/// <summary>
		/// Gets account password attribute.
		/// </summary>
		public static readonly string AccountPasswordAttribute = @"AccountPassword";

		/// <summary>
		/// Gets use custom account attribute.
		/// </summary>
		public static readonly string AccountUseCustomAttribute = @"UseCustomAccount";
	}
}
