using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;
using System;
using System.Linq;
using System.Text;
using AuditConfiguration = Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration;
using AuditOperationStatus = Ellavan.Spa.Services.Interfaces.AuditOperationStatus;
using AuditOperation = Ellavan.Spa.Services.Interfaces.AuditOperation;

namespace Ellavan.Spa.Core.Configurations
{
    /// <summary>
    /// Contains helpers than simplify working with @see Ellavan.Spa.Services.FarmAuditItem and creating @see Ellavan.Spa.Services.AuditConfiguration
    /// </summary>
    public static class AuditConfigurationHelper
    {
        /// <summary>
        /// Returns AuditConfiguration that represent removed configuration.
        /// It contains operation from source which not allowed by settings
        /// and object identities.
        /// AuditLogRetention will be set to 0
        /// </summary>
        /// <param name="source">FarmAuditItem to process</param>
        /// <returns></returns>
        public static AuditConfiguration GetRemovedConfiguration(FarmAuditItem source)
        {
            FarmAuditItem item = null;
            if (source != null)
            {
                // Work on a clone so that clearing operations and resetting retention never
                // changes the caller's tree.
                item = source.Clone();
                // Items not in a working state lose all monitored operations, while working items
                // lose only the operations whose removal succeeded.
                item.Traverse<SharePointAuditItem>(x => RestoreStateAndClearRemovedOperations(x));
                // Children left empty by the clearing step are dropped, so the result lists only
                // what still needs to be turned off.
                item.RemoveEmptySharePointChilds();
            }

            // A null source reaches the converter as null, so no exception is thrown here and the
            // converter decides what an empty configuration looks like.
            var result = new AuditConfigurationConverter(item)
            {
                // AuditLogRetention 0 means that all audit is disabled
                EmptyAuditLogRetention = 0
            }.Convert();            

            return result;
        }

        /// <summary>
        /// Updates AuditItems' properties by using updateAction
        /// </summary>
        /// <param name="source"></param>
        /// <param name="updateAction"></param>
        public static void UpdateAuditItems(this FarmAuditItem source, Action<SharePointAuditItem> updateAction)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // The action runs in place on every SharePoint item in the tree, and no copy is made.
            source.Traverse<SharePointAuditItem>(updateAction);
        }

        /// <summary>
        /// Merges audit configurations and applies AuditItemPropertyMerger
        /// </summary>
        /// <param name="source">Configuration to be merged to the dest</param>
        /// <param name="dest">configuration to be updated</param>
        ///  /// <param name="copyOnlyReference">
        /// If oneMergedData is a collection of the SharePointAuditItem items then create a new item and use the reference as is.
        /// Do not merge actual item data. 
        /// Example for using:
        /// <code>
        ///     var auditItem0 = new AuditItem<string>(); // e.g. auditItem0.Status.LastUpdateID = 0
        ///     var auditItem1 = new AuditItem<string>(); // e.g. auditItem1.Status.LastUpdateID = 1
        ///     var merger = new AuditItemTreeMerger(copyOnlyReference: true); // default is false
        ///     var result = merger.Merge(auditItem0, auditItem1); 
        ///     Assert.AreNotSame(auditItem0, result); // the result is a new created item @see AuditItemExtensions.Clone(@this)
        ///     Assert.AreSame(auditItem1, result); // the copied data is the same reference as in the source
        /// </code>
        /// </param>
        /// <param name="customPropertyMerger">
        /// A merger that is specified along with the custom merging logic.
        /// If the merge source and destination are configurations of the different hosts then should be used.
        /// @see AuditItemSharePointHostMerger
        /// </param>
        /// <returns>Merged configuration with name owner or group.</returns>
        public static FarmAuditItem Merge(FarmAuditItem source, FarmAuditItem dest, bool copyOnlyReference, IAuditItemPropertyMerger customPropertyMerger = null)
        {
            // With copyOnlyReference set, merged items keep the source references rather than
            // copies of their data.
            var merger = new AuditItemTreeMerger(copyOnlyReference, customPropertyMerger);
            var result = merger.Merge(source, dest);

            return result;
        }

        #region helpers

        /// <summary>
        /// Clears Removed operations from x
        /// </summary>
        /// <param name="x"></param>
        private static void RestoreStateAndClearRemovedOperations(SharePointAuditItem x, int auditLogRetention = 0)
        {
            // first step
            // restore state            
            if (x.Status.State != AuditItemState.Warning && x.Status.State != AuditItemState.Enabled)
            {
                // An item that is neither Warning nor Enabled is treated as not working, so
                // everything it monitors is cleared and its site retention is reset.
                x.ClearMonitoredOperations();
                if (x is SiteAuditItem)
                    (x as SiteAuditItem).AuditLogTrimmingRetention = auditLogRetention;

                // Skips the removed-configuration checks, which only apply to items whose last
                // update ran.
                return;
            }

            // If the removed configuration itself failed, it is unknown what was removed, so
            // nothing is cleared.
            if (x.Status.LastUpdateResult.RemovedConfiguration.IsObjectError())
            {
                // we can't determine removed configuration if error during update
                // so in this case we cannot remove operations, because it can break user
                // audit configuration
                return;
            }

            // second step                                   
            // clear Removed audit Operations
            var successAuditOperations = x.Status.LastUpdateResult.RemovedConfiguration.Operations.SafeCast<AuditOperationStatus, OperationStatus<AuditOperation>>().GetSuccessOperations();
            var successSecurityOperations = x.Status.LastUpdateResult.RemovedConfiguration.SecurityOperations.GetSuccessOperations();
            // Only operations reported as successfully removed are taken off the item, and failed
            // ones stay in place.
            x.RemoveOperations(successAuditOperations);
            x.RemoveOperations(successSecurityOperations);
            // remove ViewOperation if able
            if (x is WebAuditItem)
            {
                // A missing view-operation status counts as no error, so the view operation is
                // removed in that case as well.
                if (!HasError(x.Status.LastUpdateResult.RemovedConfiguration.ViewOperation))
                {
                    (x as WebAuditItem).RemoveViewOperation();
                }
            }

            // clear AuditLogRetention
            if (x is SiteAuditItem)
            {
                // Retention is reset to auditLogRetention, which is 0 when called from
                // GetRemovedConfiguration, unless the retention update reported an error.
                if (!HasError(x.Status.LastUpdateResult.RemovedConfiguration.AuditLogRetention))
                {
                    (x as SiteAuditItem).AuditLogTrimmingRetention = auditLogRetention;
                }
            }
        }

        /// <summary>
        /// Returns true if the status is set and contains an error
        /// </summary>
        /// <param name="status"></param>
        private static bool HasError<T>(OperationStatus<T> status)
        {
            // Null means no status was recorded, and that is treated as success rather than an
            // error.
            if (status == null)
            {
                return false;
            }

            return status.IsContainsError();
        }
        #endregion
    }
}
