/*
 * Reads the service's optional configuration section with its errors-throttling and logger
 * elements. BuildReport formats the current values as indented XML-like text for logging.
 */
using System.Configuration;
using System.Text;

namespace SqlaServiceHost.Configuration
{
    sealed class ConfigSectionHandler : ConfigurationSection
    {
        /// <summary>
        /// The element name as it appears in the configuration file.
        /// </summary>
        private const string ErrorsThrottlingConfigurationName = "errorsThrottling";

        [ConfigurationProperty(ErrorsThrottlingConfigurationName, IsRequired = false)]
        public ThrottlingElement ErrorsThrottling
        {
            // Reads the element through the section's property indexer, keyed by the configured
            // name.
            get => (ThrottlingElement) this[ErrorsThrottlingConfigurationName];
            set => this[ErrorsThrottlingConfigurationName] = value;
        }

        private const string LoggerConfigurationName = "loggerConfiguration";

        /// <summary>
        /// Optional, so a file without this element still loads.
        /// </summary>
        [ConfigurationProperty(LoggerConfigurationName, IsRequired = false)]
        public LoggerElement LoggerConfiguration
        {
            get => (LoggerElement)this[LoggerConfigurationName];
            set => this[LoggerConfigurationName] = value;
        }

        /// <summary>
        /// Builds a multi-line text of attribute values. A null section or element turns each value
        /// into empty text, because null-conditional access yields null and both string.Format and
        /// concatenation render null as empty.
        /// </summary>
        public static string BuildReport(ConfigSectionHandler section)
        {
            var indent = "  ";
         
            var xmlText = new StringBuilder();
            xmlText.AppendLine();
            xmlText.AppendLine("  <ellavan.sqla.service>");
            xmlText.AppendLine(indent + "<errorsThrottling ");
            // Two indents nest the attribute under its element. For an interval of 5000 this gives
            // the line with durationIntervalMsec="5000".
            xmlText.AppendLine(string.Format("{0}{0}durationIntervalMsec=\"{1}\"", indent, section?.ErrorsThrottling?.ThrottlingInterval));
            xmlText.AppendLine(indent + "/>");
            xmlText.AppendLine(indent + indent + "cultureName=\"" + section?.LoggerConfiguration?.Level);
            xmlText.AppendLine(string.Format("{0}{0}logTraceMaxSizeKb=\"{1}\"", indent, section?.LoggerConfiguration?.LogSize));
            xmlText.AppendLine(string.Format("{0}{0}enableTempFileTracing=\"{1}\"", indent, section?.LoggerConfiguration?.FilesCount));
            xmlText.AppendLine(indent + indent + "<traceSourcesLevels>");
            // Log file entries are written only when the collection exists. Each one is a
            // name="level" line at three indents.
            if (section?.LoggerConfiguration?.LogFiles != null)
            {
                foreach (LogFileElement item in section.LoggerConfiguration.LogFiles)
                {
                    xmlText.AppendLine(indent + indent + indent + item.Name +  "=\"" + item.Level + "\"");
                }
            }

            return xmlText.ToString();
        }

    }
}
