/*
 * Defines a configuration section with an optional errorsThrottling element whose integer
 * throttlingInterval is stored in and read from the base ConfigurationElement indexer under the
 * attribute's own name.
 */
using System.Configuration;

namespace Ellavan.Spa.Services.SpaService.Configurations
{
    internal class ConfigSectionHandler : ConfigurationSection
    {
        [ConfigurationProperty("errorsThrottling", IsRequired = false)]
        public ErrorsThrottlingElement ErrorsThrottling
        {
            get { return (ErrorsThrottlingElement)this["errorsThrottling"]; }
            set { this["errorsThrottling"] = value; }
        }
    }

    internal class ErrorsThrottlingElement : ConfigurationElement
    {
        public ErrorsThrottlingElement()
        {
        }

        /// <summary>
        /// Lets code build the element with a given interval without loading it from a config file.
        /// </summary>
        public ErrorsThrottlingElement(int throttlingInterval)
        {
            ThrottlingInterval = throttlingInterval;
        }

        /// <summary>
        /// When the attribute is absent the value reads as 0; the getter's cast depends on the
        /// property being declared as int.
        /// </summary>
        [ConfigurationProperty("throttlingInterval", IsRequired = false, DefaultValue = 0)]
        public int ThrottlingInterval
        {
            get { return (int)this["throttlingInterval"]; }
            set { this["throttlingInterval"] = value; }
        }
    }
}
