/*
 * Watches three configuration-store sections and decides which change notifications count as
 * reporting-settings updates. CreateSubscriptions gets the subscription manager from its factory
 * and registers the SQL reporting settings node, the managed-objects tree and the report-preset
 * meta-store section, each without a callback. Each incoming modification then goes through
 * Trigger to DoesNeedToUpdate, which filters on node type, modify mask and path.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace EllaVan.ChangeReporterConfigurator
{
    public class ReportingSettingsSubscription : ConfigurationSubscription
    {
        /// <summary>
        /// The configuration root name and the preset meta-stores name joined with a backslash;
        /// IsPresetMetaStorePath also uses it as a path prefix.
        /// </summary>
        private static readonly string PRESETS_SECTION_PATH = $"{ConfigStorePaths.ConfigurationRootName}\\{ConfigStorePaths.ReportPresetMetaStoresName}";

        protected override IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            var subscriptions = new List<IConfigServerSubscription>();
            var manager = ConfigSubscriptionsMgrFactory.GetInstance();

            subscriptions.Add(CreateSQLReportingSettingsSubscription(manager, null));
            subscriptions.Add(CreateManagedObjectsSubscription(manager, null));
            subscriptions.Add(CreatePresetMetaStoreSubscription(manager, null));

            return subscriptions;
        }

        /// <summary>
        /// Ignores the subscription and the initial-data flag; the result rests only on the
        /// modification's path, mask and data.
        /// </summary>
        protected override bool Trigger(IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification)
        {
            return DoesNeedToUpdate(subscriptionModification.Path, subscriptionModification.ModifyMask, subscriptionModification.ModifiedData);
        }

        /// <summary>
        /// Watches only attribute changes on the settings node itself; unlike the other two, it
        /// sets no recursive add/remove option.
        /// </summary>
        private static IConfigServerSubscription CreateSQLReportingSettingsSubscription(IConfigSubscriptionsMgr subscriptionManager, SubscriptionCallback_t callback)
        {
            return subscriptionManager.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData, EnumNodeModifyContent.enmcAttributesModified, ConfigStorePaths.SQLReportingSettingsPath, callback);
        }

        /// <summary>
        /// Recursive add/remove with all change kinds, so node creation and deletion anywhere below
        /// the managed-objects path are reported.
        /// </summary>
        private static IConfigServerSubscription CreateManagedObjectsSubscription(IConfigSubscriptionsMgr subscriptionManager, SubscriptionCallback_t callback)
        {
            return subscriptionManager.CreateSubscription(EnumSubscribeOptions.ecsoRecursiveAddRemove | EnumSubscribeOptions.ecsoSendModifiedData, EnumNodeModifyContent.enmcAllChanges, ConfigStorePaths.ManagedObjectsPath, callback);
        }

        private static IConfigServerSubscription CreatePresetMetaStoreSubscription(IConfigSubscriptionsMgr subscriptionManager, SubscriptionCallback_t callback)
        {
            return subscriptionManager.CreateSubscription(EnumSubscribeOptions.ecsoRecursiveAddRemove | EnumSubscribeOptions.ecsoSendModifiedData, EnumNodeModifyContent.enmcAllChanges, PRESETS_SECTION_PATH, callback);
        }

        /// <summary>
        /// The prefix match ignores case, and the mask must equal exactly created or deleted, so a
        /// combined mask value does not match.
        /// </summary>
        private static bool IsManagedObjectPath(string path, EnumNodeModifyContent modifyMask)
        {
            return path.StartsWith(ConfigStorePaths.ManagedObjectsPath, StringComparison.OrdinalIgnoreCase)
                   && (modifyMask == EnumNodeModifyContent.enmcNodeDeleted || modifyMask == EnumNodeModifyContent.enmcNodeCreated);
        }

        private static bool IsPresetMetaStorePath(string path, EnumNodeModifyContent modifyMask, IACNode modifiedData)
        {
            return path.StartsWith(PRESETS_SECTION_PATH, StringComparison.OrdinalIgnoreCase) &&
                   modifyMask == EnumNodeModifyContent.enmcAttributesModified &&
                   modifiedData.NodeType == ConfigStorePaths.SQLReportingSettingsRootName;
        }

        /// <summary>
        /// True only for a SQL reporting settings node; for example, enmcNodeCreated under the
        /// managed-objects path with that node type gives true, but any other node type gives
        /// false. The null check must come first, since IsPresetMetaStorePath reads
        /// modifiedData.NodeType.
        /// </summary>
        private static bool DoesNeedToUpdate(string path, EnumNodeModifyContent modifyMask, IACNode modifiedData)
        {
            return modifiedData != null &&
                    modifiedData.NodeType == ConfigStorePaths.SQLReportingSettingsRootName &&
                    (modifyMask == EnumNodeModifyContent.enmcAttributesModified || IsManagedObjectPath(path, modifyMask) || IsPresetMetaStorePath(path, modifyMask, modifiedData));
        }
    }
}
