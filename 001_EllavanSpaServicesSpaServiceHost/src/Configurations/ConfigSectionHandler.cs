/*
 * Maps the spaServiceHostConfiguration section onto two optional child elements, errorsThrottling
 * and taskServicePing. Each property reads and writes through the base indexer under its attribute
 * name.
 */
using System.Configuration;

namespace Ellavan.Spa.Services.SpaServiceHost.Configurations
{
	internal class ConfigSectionHandler : ConfigurationSection
	{
		/// <summary>
		/// The section's name in SpaServiceHost.exe.config.
		/// </summary>
		public const string ConfigSectionName = "spaServiceHostConfiguration";

		/// <summary>
		/// When the element is omitted, the configuration system supplies one with default values,
		/// so ThrottlingInterval reads 0.
		/// </summary>
		[ConfigurationProperty("errorsThrottling", IsRequired = false)]
		public ErrorsThrottlingElement ErrorsThrottling
		{
			get { return (ErrorsThrottlingElement)this["errorsThrottling"]; }
			set { this["errorsThrottling"] = value; }
		}

		[ConfigurationProperty("taskServicePing", IsRequired = false)]
		public TaskServicePingElement TaskServicePing
		{
			get { return (TaskServicePingElement)this["taskServicePing"]; }
			set { this["taskServicePing"] = value; }
		}
	}
}
