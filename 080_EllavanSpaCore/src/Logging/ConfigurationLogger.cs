/*
 * Writes a managed object's configuration to a log as a header line followed by one Info entry per
 * section: the common settings as XML, custom audit items, each exclusion and inclusion list, omit
 * rules and event log IDs. Log reads every section inside the configuration's ExecuteWithLock
 * call, and the formatting and logging run after that call returns. Each per-section helper checks
 * its input for null and then goes through LogStrings, which joins the items with newlines, and
 * LogString, which writes one entry labeled with a section name, a list file name or a formatted
 * key. The public LogCommonConfig overload logs only the serialized common settings, without a
 * label.
 */
namespace Ellavan.Spa.Core.Logging
{
    using global::Common.Logging;
    using Configurations;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Services.Interfaces;
    using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Ellavan.Spa.Core.Properties;

    /// <summary>
    ///     Provides methods for logging configurations.
    /// </summary>
    public static class ConfigurationLogger
    {
        /// <summary>
        ///     Logs the specified configuration.
        /// </summary>
        /// <param name="managedObjectName">
        ///     The name of the managed object.
        /// </param>
        /// <param name="configuration">
        ///     The configuration to log.
        /// </param>
        /// <param name="logger">
        ///     The logger to use.
        /// </param>
        public static void Log(string managedObjectName, IManagedObjectConfiguration configuration, ILog logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            // The header is written before the type checks, so it appears even when the
            // configuration itself is not logged.
            logger.InfoFormat(CultureInfo.InvariantCulture, Resources.Constant_ConfigurationMessageTemplate, managedObjectName);

            // Accepts a ManagedObjectConfiguration directly or one wrapped as the Source of a
            // ManagedObjectConfigurationProxy; any other type, or null, ends in the single
            // no-configuration message of the else branch.
            ManagedObjectConfiguration managedObjectConfiguration = configuration as ManagedObjectConfiguration;
            if (managedObjectConfiguration == null)
            {
                managedObjectConfiguration = (configuration as ManagedObjectConfigurationProxy)?.Source as ManagedObjectConfiguration;
            }

            if (managedObjectConfiguration != null)
            {
                // All sections are read in one ExecuteWithLock call, so they reflect the same
                // state of the configuration; lists are taken through Clone, and the common
                // settings through the CommonConfiguration constructor.
                var data = managedObjectConfiguration.ExecuteWithLock(() => new
                {
                    Parameters = managedObjectConfiguration.GetParameters(),
                    CommonConfiguration = new CommonConfiguration(managedObjectConfiguration.CommonConfiguration),
                    SelectedAuditItems = managedObjectConfiguration.SelectedAuditItems.Clone(),
                    ExcludedSiteCollections = managedObjectConfiguration.ExcludedSiteCollections.Clone(e => e),
                    ExcludedViewSiteCollections = managedObjectConfiguration.ExcludedViewSiteCollections.Clone(e => e),
                    ExcludedViewItemLocations = managedObjectConfiguration.ExcludedViewItemLocations.Clone(e => e),
                    ExcludedSitViewItemLocations = managedObjectConfiguration.ExcludedSitItemLocations.Clone(e => e),
                    ExcludedSitSc = managedObjectConfiguration.ExcludedSitSc.Clone(e => e),
                    ExcludedWebApplications = managedObjectConfiguration.ExcludedWebApplications.Clone(e => e),
                    ExcludedAccounts = managedObjectConfiguration.ExcludedAccounts.Clone(e => e),
                    ExcludedAccountsFromUI = managedObjectConfiguration.ExcludedUIOmits.Clone(e => e),
                    ExcludedEventIds = managedObjectConfiguration.ExcludedEventLogIds.Clone(e => e),
                    IncludedSiteCollections = managedObjectConfiguration.IncludedSiteCollections.Clone(e => e),
                    IncludedViewSites = managedObjectConfiguration.IncludedViewSites.Clone(e => e)
                });

                // Sections are logged in this fixed order; list sections are labeled with their
                // file name from the parameters, while the omit rules are labeled from the item
                // key.
                LogCommonConfig(data.CommonConfiguration, Resources.Constant_CommonConfiguration, logger);
                LoCustomAuditIItems(data.SelectedAuditItems, Resources.Constant_CustomAuditItems, logger);
                LogSiteCollections(data.ExcludedSiteCollections, data.Parameters.ExcludedSiteCollectionsFileName, logger);
                LogSiteCollections(data.ExcludedViewSiteCollections, data.Parameters.ExcludedViewSiteCollectionsFileName, logger);
                LogWebApplications(data.ExcludedWebApplications, data.Parameters.ExcludedWebApplicationsFileName, logger);
                LogViewItemLocations(data.ExcludedViewItemLocations, data.Parameters.ExcludedViewItemLocationsFileName, logger);
                LogSitItems(data.ExcludedSitViewItemLocations, data.Parameters.ExcludedSitItemLocationsFileName, logger);
                LogSitSc(data.ExcludedSitSc, data.Parameters.ExcludedSitScFileName, logger);
                LogAccounts(data.ExcludedAccounts, data.Parameters.ExcludedAccountsFileName, logger);
                LogOmitRules(data.ExcludedAccountsFromUI, data.Parameters.ItemKey, logger);
                LogEventIds(data.ExcludedEventIds, data.Parameters.ExcludedEventLogFileName, logger);
                LogSiteCollections(data.IncludedSiteCollections, data.Parameters.IncludedSiteCollectionsFileName, logger);
                LogSiteCollections(data.IncludedViewSites, data.Parameters.IncludedViewSitesFileName, logger);
            }
            else
            {
                logger.Info(Resources.Constant_NoConfigurationLogging);
            }
        }

        /// <summary>
        /// Writes the serialized settings as one bare Info message, without the section label and
        /// line prefix used by the private overload.
        /// </summary>
        public static void LogCommonConfig(CommonConfiguration configuration, ILog logger)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            var message = Serialize(configuration);
            logger.Info(message);
        }

        private static void LogCommonConfig(CommonConfiguration config, string logPart, ILog logger)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            LogString(Serialize(config), logPart, logger);
        }

        private static void LoCustomAuditIItems(CustomAuditItems config, string logPart, ILog logger)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // Each custom audit item becomes one line; an empty Items list yields an empty body,
            // which LogString replaces with the Constant_Empty text.
            LogStrings(config.Items.Select(FormatCustomAuditItem), logPart, logger);
        }

        /// <summary>
        /// Like the other section helpers, this throws on a null list, and that stops all sections
        /// after it in Log from being written.
        /// </summary>
        private static void LogSiteCollections(IEnumerable<string> config, string logPart, ILog logger)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            LogStrings(config, logPart, logger);
        }

        private static void LogAccounts(IEnumerable<string> config, string logPart, ILog logger)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            LogStrings(config, logPart, logger);
        }

        private static void LogWebApplications(IEnumerable<string> config, string logPart, ILog logger)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            LogStrings(config, logPart, logger);
        }

        private static void LogViewItemLocations(IEnumerable<string> config, string logPart, ILog logger)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            LogStrings(config, logPart, logger);
        }

        private static void LogSitItems(IEnumerable<string> config, string logPart, ILog logger)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            LogStrings(config, logPart, logger);
        }

        private static void LogSitSc(IEnumerable<string> config, string logPart, ILog logger)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            LogStrings(config, logPart, logger);
        }

        /// <summary>
        /// The label comes from the Constant_OmitRules template filled with the host item key, and
        /// each rule is formatted from its WhoOmit, UrlOmit and Action values.
        /// </summary>
        private static void LogOmitRules(IEnumerable<OmitRule> config, HostItemKey key, ILog logger)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            LogStrings(config.Select(x => string.Format(Resources.Constant_OmitRule, x.WhoOmit, x.UrlOmit, x.Action)),
                string.Format(Resources.Constant_OmitRules, key), logger);
        }

        private static void LogEventIds(IEnumerable<int> config, string logPart, ILog logger)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // The IDs are formatted with the invariant culture, so the numbers read the same on
            // any locale.
            LogStrings(config.Select(i => i.ToString(CultureInfo.InvariantCulture)), logPart, logger);
        }

        private static void LogStrings(IEnumerable<string> strings, string logPart, ILog logger)
        {
            // The sequence is enumerated once here; items "a" and "b" become "a", a newline, then
            // "b".
            string joinedString = string.Join(Environment.NewLine, strings.ToArray());
            LogString(joinedString, logPart, logger);
        }

        private static void LogString(string str, string logPart, ILog logger)
        {
            // A non-empty body starts on a new line after the label. For an empty body the prefix
            // becomes the Constant_Empty resource, and since the body adds nothing, that resource
            // text is all that follows the label.
            string prefix = Environment.NewLine;
            if (string.IsNullOrEmpty(str))
            {
                prefix = Resources.Constant_Empty;
            }

            // The Constant_LogLinePrefix template gets the label as argument 0 and the prefixed
            // body as argument 1.
            logger.InfoFormat(CultureInfo.InvariantCulture, Resources.Constant_LogLinePrefix, logPart, prefix + str);
        }

        private static string FormatCustomAuditItem(CustomAuditItem item)
        {
            // ObjectType fills argument 0 of the template and Url fills argument 1.
            return string.Format(CultureInfo.InvariantCulture, Resources.Constant_CustomAuditItemToLog, item.ObjectType, item.Url);
        }

        private static string Serialize(CommonConfiguration configuration)
        {
            // Serializes with XmlUtils and the invariant culture, so both LogCommonConfig
            // overloads write the same text for the same settings.
            return XmlUtils.Serialize(configuration, CultureInfo.InvariantCulture);
        }
    }
}
