namespace EllaVan.ChangeReporterConfigurator
{
	using System;

	/// <summary>
	/// The constructor Throw uses: the message with the configuration server's error as cause.
	/// </summary>
	public sealed partial class ConfigStoreException
	{
		public ConfigStoreException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
