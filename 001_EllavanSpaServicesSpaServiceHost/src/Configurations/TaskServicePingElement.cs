/*
 * Configuration element for pinging the task service, with integer attributes attempts and
 * attemptInterval, each defaulting to 0 when omitted.
 */
using System.Configuration;

namespace Ellavan.Spa.Services.SpaServiceHost.Configurations
{
    public class TaskServicePingElement: ConfigurationElement
    {
		[ConfigurationProperty("attempts", IsRequired = false, DefaultValue = 0)]
		public int Attempts
		{
			get { return (int)this["attempts"]; }
			set { this["attempts"] = value; }
		}

		[ConfigurationProperty("attemptInterval", IsRequired = false, DefaultValue = 0)]
		public int AttemptInterval
		{
			get { return (int)this["attemptInterval"]; }
			set { this["attemptInterval"] = value; }
		}
    }
}
