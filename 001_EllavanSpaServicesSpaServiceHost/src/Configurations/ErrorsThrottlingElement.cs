/*
 * Configuration element holding one integer, throttlingInterval, which defaults to 0 when omitted.
 */
using System.Configuration;

namespace Ellavan.Spa.Services.SpaServiceHost.Configurations
{
    internal class ErrorsThrottlingElement : ConfigurationElement
    {
		/// <summary>
		/// The configuration system needs this parameterless constructor to create the element
		/// while reading the file.
		/// </summary>
		public ErrorsThrottlingElement()
		{
		}

		public ErrorsThrottlingElement(int interval)
		{
			ThrottlingInterval = interval;
		}

		[ConfigurationProperty("throttlingInterval", IsRequired = false, DefaultValue = 0)]
		public int ThrottlingInterval
		{
			get { return (int)this["throttlingInterval"]; }
			set { this["throttlingInterval"] = value; }
		}
    }
}
