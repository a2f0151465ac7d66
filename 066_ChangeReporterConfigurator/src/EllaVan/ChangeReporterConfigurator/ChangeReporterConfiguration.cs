#pragma warning disable SA1649

namespace EllaVan.ChangeReporterConfigurator
{
	/// <summary>
	/// Represents ChangeReporter configuration.
	/// Contains configuration of settings and subscriptions.
	/// </summary>
	public class ChangeReporterConfiguration
	{
		/// <summary>
		/// Gets or sets global settings of ChangeReporter.
		/// </summary>
		public Settings Settings { get; set; } = new Settings();

		/// <summary>
		/// Gets or sets ChangeReporter subscriptions.
		/// </summary>
		public SubscriptionsRoot Subscriptions { get; set; }
	}
}
