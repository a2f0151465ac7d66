namespace EllaVan.ChangeReporterConfigurator
{
	/// <summary>
	/// Define account and password for use to connect to audit archive
	/// instead of account configured and established on report service.
	/// </summary>
	public class AuditArchiveAccount
	{
		/// <summary>
		/// Gets or sets whether to use custom login.
		/// </summary>
		public bool UseCustomAccount { get; set; }

		/// <summary>
		/// Gets or sets account login in the form "DOMAIN\User".
		/// </summary>
		public string AccountName { get; set; }

		/// <summary>
		/// Gets or sets password.
		/// </summary>
		public string AccountPassword { get; set; }
	}
}
