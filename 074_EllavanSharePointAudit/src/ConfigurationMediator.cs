/*
 * Coordinates changes to the audit configuration: the active AuditConfiguration lives in a
 * ConfigurationHolder, and additions and removals are pushed through an IConfigurationManager.
 * SetConfiguration runs a sequence under elevated privileges: remove the old receivers, give the
 * holder the optimized new configuration, then add the new receivers. The per-item outcome of the
 * remove and add phases is collected into an AuditConfigurationUpdateResult. Optimizing prunes
 * operations that a parent scope already lists, down the site, web, list and item tree. The
 * unoptimized request is kept alongside and given to the status handlers as their reference
 * configuration.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ellavan.SharePoint.Audit.Configurations;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using ILog = Common.Logging.ILog;

namespace Ellavan.SharePoint.Audit
{
    internal class ConfigurationMediator
    {
        private readonly IConfigurationManager configurationManager;
        private readonly ConfigurationHolder configurationHolder;
        private readonly ISecurityHelper securityHelper;

        /// <summary>
        /// Static so the static pruning helpers and the diagnostic handlers can share it.
        /// </summary>
        private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Uses SecurityUtils for elevation; the three-argument overload accepts any other
        /// ISecurityHelper.
        /// </summary>
        public ConfigurationMediator(IConfigurationManager configurationManager, ConfigurationHolder configurationHolder)
            : this(configurationManager, configurationHolder, new SecurityUtils())
        {
        }

        public ConfigurationMediator(IConfigurationManager configurationManager, ConfigurationHolder configurationHolder, ISecurityHelper securityHelper)
        {
            this.configurationManager = configurationManager;
            this.configurationHolder = configurationHolder;
            this.securityHelper = securityHelper;
        }

        public AuditConfiguration GetConfiguration()
        {
            return this.configurationHolder.GetConfiguration();
        }

        public AuditConfigurationUpdateResult SetConfiguration(AuditConfiguration configuration, bool force, AuditConfiguration removedConfiguration)
        {
          // With SecurityUtils, an exception from the core step is logged and rethrown.
          return this.securityHelper.RunWithElevatedPrivileges(() => this.SetConfigurationCore(configuration, force, removedConfiguration), logger);
        }

        private AuditConfigurationUpdateResult SetConfigurationCore(AuditConfiguration configuration, bool force, AuditConfiguration removedConfiguration)
        {
          AuditConfigurationUpdateResult updateResult = new AuditConfigurationUpdateResult();

          AuditConfiguration assignedConfig = this.configurationHolder.GetConfiguration();
          // removedConfigMerged is the unoptimized request merged with removedConfiguration and is
          // used only as the beforeOptimization reference for the delete phase's status handler.
          AuditConfiguration removedConfigMerged = this.GetMergedConfiguration(configuration, new[] { removedConfiguration });

          logger.Debug("Remove unused event recieivers");
          // The removal set is the held configuration plus the optimized removedConfiguration, so
          // items the caller drops explicitly are included even when the holder does not list
          // them.
          AuditConfiguration curConfigMerged =
              this.GetMergedConfiguration(
                  assignedConfig,
                  new[] { this.GetOptimizeConfiguration(removedConfiguration) });

          AuditConfiguration newConfig = GetOptimizeConfiguration(configuration);

          logger.DebugFormat(CultureInfo.InvariantCulture, "Merged current configuration is: {0}", AuditConfigurationHelper.Serialize(curConfigMerged));
          // With force, all of curConfigMerged is removed; otherwise DeleteUnusedEventReceivers
          // first runs RemoveCommonAuditOperations against newConfig before removing.
          updateResult.RemovedConfiguration =
              force
                  ? this.DeleteConfiguration(curConfigMerged, removedConfigMerged)
                  : this.DeleteUnusedEventReceivers(curConfigMerged, newConfig, removedConfigMerged);

          logger.Debug("Set new audit configurations");
          // The holder is updated after removal and before addition, so if adding throws, the
          // holder already holds newConfig.
          this.configurationHolder.SetConfiguration(newConfig);

          logger.Debug("Add new configuration");
          // The removal status is passed on so RemoveFailedOperations can drop what failed to
          // remove; without force, items already in curConfigMerged are compared out as well.
          updateResult.AddedConfiguration = force
              ? this.AddEventReceivers(
                  newConfig,
                  updateResult.RemovedConfiguration,
                  configuration)
              : this.AddNewConfiguration(
                  newConfig,
                  curConfigMerged,
                  updateResult.RemovedConfiguration,
                  configuration);

          return updateResult;
        }

        /// <summary>
        /// Uses a composite built from no handlers, so per-item results are neither logged
        /// diagnostically nor collected.
        /// </summary>
        public void AddConfiguration()
        {
            AuditConfiguration newConfiguration = this.configurationHolder.GetConfiguration();
            this.configurationManager.AddConfiguration(newConfiguration, GetEventHandler());
        }

        public void RemoveConfiguration()
        {
            AuditConfiguration removedConfiguration = this.configurationHolder.GetConfiguration();
            this.configurationManager.RemoveConfiguration(removedConfiguration, GetEventHandler());
        }

        private static IAuditConfigurationEventHandler GetEventHandler(params IAuditConfigurationEventHandler[] handlers)
        {
            return new CompositeConfigurationHandler(handlers);
        }

        /// <summary>
        /// objectNotFoundTraceLevel is Warning in the delete phase and Error in the add phase.
        /// </summary>
        private static IAuditConfigurationEventHandler GetDiagnosticEventHandler(string operationTag,
                                                                                 System.Diagnostics.TraceEventType objectNotFoundTraceLevel)
        {
            return new DiagnosticConfigurationEventHandler(logger, operationTag, objectNotFoundTraceLevel);
        }

        /// <summary>
        /// The helper mutates the AuditConfiguration built here from unusedConfig rather than
        /// unusedConfig itself.
        /// </summary>
        private AuditConfigurationItemsStatus DeleteUnusedEventReceivers(
            AuditConfiguration unusedConfig, AuditConfiguration newConfig,
            AuditConfiguration beforeOptimization)
        {
            var diffHelper = new AuditConfigurationHelper(new AuditConfiguration(unusedConfig));
            diffHelper.RemoveCommonAuditOperations(newConfig);

            return this.DeleteConfiguration(diffHelper.Configuration, beforeOptimization);
        }

        private AuditConfigurationItemsStatus DeleteConfiguration(
            AuditConfiguration configuration, AuditConfiguration beforeOptimization)
        {
            // The flag, true here and false in AddConfigurationCore, is the only difference
            // between the two phases' status handlers; UpdatedItems is read after
            // RemoveConfiguration returns.
            var updateEventHandler = new AuditConfigurationEventHandler(
                beforeOptimization, true);

            this.configurationManager.RemoveConfiguration(
                configuration, GetEventHandler(GetDiagnosticEventHandler("Delete", System.Diagnostics.TraceEventType.Warning), updateEventHandler));

            return updateEventHandler.UpdatedItems;
        }

        /// <summary>
        /// Merges each entry of otherConfiguration in array order into a new AuditConfiguration
        /// built from source; an empty array yields just that rebuilt source.
        /// </summary>
        private AuditConfiguration GetMergedConfiguration(AuditConfiguration source, params AuditConfiguration[] otherConfiguration)
        {
            var config = new AuditConfiguration(source);
            otherConfiguration.ForEach(
                i => config.MergeWith(new[] { i }));
            return config;
        }

        private AuditConfigurationItemsStatus AddNewConfiguration(
            AuditConfiguration newConfig, AuditConfiguration oldConfig,
            AuditConfigurationItemsStatus removedItemsStatus, AuditConfiguration beforeOptimization)
        {
            // Order matters: failed removals are dropped first, then what oldConfig already has,
            // and RemoveNotUsedItems runs on what is left.
            var diffHelper = new AuditConfigurationHelper(new AuditConfiguration(newConfig));
            diffHelper.RemoveFailedOperations(removedItemsStatus);
            diffHelper.RemoveCommonAuditOperations(oldConfig);
            diffHelper.RemoveNotUsedItems();

            return this.AddConfigurationCore(diffHelper.Configuration, beforeOptimization);
        }

        private AuditConfigurationItemsStatus AddEventReceivers(AuditConfiguration configuration, AuditConfigurationItemsStatus removedItemsStatus,
                                                                 AuditConfiguration beforeOptimization)
        {
            // Unlike AddNewConfiguration, nothing is compared against the old configuration, so
            // with force every item that survives the failure filter is added again.
            var diffHelper = new AuditConfigurationHelper(new AuditConfiguration(configuration));
            diffHelper.RemoveFailedOperations(removedItemsStatus);
            diffHelper.RemoveNotUsedItems();

            return this.AddConfigurationCore(diffHelper.Configuration, beforeOptimization);
        }

        private AuditConfigurationItemsStatus AddConfigurationCore(
            AuditConfiguration configuration, AuditConfiguration beforeOptimization)
        {
            var updateEventHandler = new AuditConfigurationEventHandler(beforeOptimization, false);
            this.configurationManager.AddConfiguration(
                configuration, GetEventHandler(GetDiagnosticEventHandler("Add", System.Diagnostics.TraceEventType.Error), updateEventHandler));

            return updateEventHandler.UpdatedItems;
        }

        /// <summary>
        /// Works in place. Example: a site with ItemOperations {Add} and a web with {Add, Delete}
        /// leaves the web with {Delete}, and that web's lists are then compared against {Add,
        /// Delete}.
        /// </summary>
        internal static void OptimizeConfiguration(AuditConfiguration configuration)
        {
            configuration.SiteConfigurations.ForEach(
                RemoveDuplicateOperations);

            var diffHelper = new AuditConfigurationHelper(configuration);
            diffHelper.RemoveNotUsedItems();
        }

        private AuditConfiguration GetOptimizeConfiguration(AuditConfiguration source)
        {
            var optimizedConfiguration = new AuditConfiguration(source);
            OptimizeConfiguration(optimizedConfiguration);
            return optimizedConfiguration;
        }

        private static void RemoveDuplicateOperations(
            ItemAuditConfiguration itemConfig, HashSet<ItemAuditOperation> parentItemOperations)
        {
            itemConfig.ItemOperations.ExceptWith(parentItemOperations);
        }

        private static void RemoveDuplicateOperations(
            ListAuditConfiguration listConfig,
            HashSet<ListAuditOperation> parentListOperations, HashSet<ItemAuditOperation> parentItemOperations)
        {
            listConfig.ListOperations.ExceptWith(parentListOperations);
            listConfig.ItemOperations.ExceptWith(parentItemOperations);

            if (listConfig.ItemOperations.Count > 0)
            {
                // Rebinds only the local parameter, so sibling lists are still compared against
                // the set the caller passed in.
                parentItemOperations = parentItemOperations.Concat(listConfig.ItemOperations).ConvertToHashSet();
            }

            listConfig.ItemConfigurations.ForEach(
                i => RemoveDuplicateOperations(
                         i, parentItemOperations));
        }

        /// <summary>
        /// The web's own WebOperations are never added to a parent set; only its list and item sets
        /// grow for its lists.
        /// </summary>
        private static void RemoveDuplicateOperations(
            WebAuditConfiguration webConfig,
            HashSet<WebAuditOperation> parentWebOperations,
            HashSet<ListAuditOperation> parentListOperations, HashSet<ItemAuditOperation> parentItemOperations)
        {
            webConfig.WebOperations.ExceptWith(parentWebOperations);
            webConfig.ListOperations.ExceptWith(parentListOperations);
            webConfig.ItemOperations.ExceptWith(parentItemOperations);

            if (webConfig.ListOperations.Count > 0)
            {
                parentListOperations = parentListOperations.Concat(webConfig.ListOperations).ConvertToHashSet();
            }

            if (webConfig.ItemOperations.Count > 0)
            {
                parentItemOperations = parentItemOperations.Concat(webConfig.ItemOperations).ConvertToHashSet();
            }

            var listOperations = parentListOperations;
            var itemOperations = parentItemOperations;

            webConfig.ListConfigurations.ForEach(
                i => RemoveDuplicateOperations(
                         i, listOperations, itemOperations));
        }


        /// <summary>
        /// Walks the web tree depth-first; child webs found by GetChildWebs receive the same parent
        /// sets this call received, not the sets enlarged by this web.
        /// </summary>
        private static void RemoveDuplicateOperations(
            WebAuditConfiguration webConfig, HashSet<WebAuditConfiguration> webItems,
            HashSet<WebAuditOperation> parentWebOperations,
            HashSet<ListAuditOperation> parentListOperations, HashSet<ItemAuditOperation> parentItemOperations)
        {
            RemoveDuplicateOperations(webConfig, parentWebOperations, parentListOperations, parentItemOperations);

            foreach (WebAuditConfiguration childWeb in AuditConfigurationHelper.GetChildWebs(webConfig.Id, webItems))
            {
                RemoveDuplicateOperations(childWeb, webItems, parentWebOperations, parentListOperations, parentItemOperations);
            }
        }

        /// <summary>
        /// With no root web, the site's webs stay unpruned, and an error is logged only if the site
        /// has webs.
        /// </summary>
        private static void RemoveDuplicateOperations(SiteAuditConfiguration siteConfig)
        {
            WebAuditConfiguration rootWeb = AuditConfigurationHelper.GetRootWeb(siteConfig.WebConfigurations);
            if (rootWeb == null && siteConfig.WebConfigurations.Any())
            {
                logger.ErrorFormat(CultureInfo.InvariantCulture, "Web configuration is incorrect. Root web site not found. Site Id: {0}", siteConfig.Id.ToString());
            }

            if (rootWeb != null)
            {
                RemoveDuplicateOperations(rootWeb, siteConfig.WebConfigurations, siteConfig.WebOperations, siteConfig.ListOperations, siteConfig.ItemOperations);
            }
        }
    }
}
