/*
 * Collects the results of applying an audit configuration into one AuditConfigurationItemsStatus,
 * with entries keyed by site, web, list and list item. The event receiver, security, view,
 * retention and object-error callbacks each fetch or create the entry for the reported object and
 * record errors for each operation. For site, web and list results, the handler also finds the
 * same object in the source configuration and walks its child configurations. Each child gets a
 * status carrying an "Error on parent." message, but only for the related operations. All
 * callbacks share updatedItems, so later calls overwrite or add to earlier results, and
 * UpdatedItems should be read after every callback has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Ellavan.Spa.Common;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Configurations
{
    internal class AuditConfigurationEventHandler : IAuditConfigurationEventHandler
    {
        /// <summary>
        /// Configuration that AuditConfigurationHelper searches to find the reported object and its
        /// child webs, lists and items.
        /// </summary>
        private readonly AuditConfiguration source;
        private readonly AuditConfigurationItemsStatus updatedItems;
        /// <summary>
        /// When true, OnObjectError for sites, webs and lists returns early on that level's
        /// not-found exception types, so nothing is recorded for them. List item errors are
        /// recorded regardless.
        /// </summary>
        private readonly bool skipNotFoundObject;

        public AuditConfigurationEventHandler(AuditConfiguration source, bool skipNotFoundObject)
        {
            this.source = source;
            this.updatedItems = new AuditConfigurationItemsStatus();
            this.skipNotFoundObject = skipNotFoundObject;
        }

        /// <summary>
        /// Returns the same instance the callbacks fill, so it reflects every call made so far.
        /// </summary>
        public AuditConfigurationItemsStatus UpdatedItems
        {
            get { return updatedItems; }
        }

        #region IEventReceiverChangeHandler

        public void OnReceiverUpdate(SiteKey key, AuditOperationsStatus<AuditOperation> status)
        {
            // Creates the site entry on first report, so a site entry exists even when there are
            // no related operations.
            var itemStatus = updatedItems.SiteItems.GetValueWithCreate(key);

            // Each related operation gets an entry. On failure, that entry's errors are replaced
            // by the exception message.
            status.RelatedOperations.ForEach(i => SetOperationStatus(itemStatus, i, status.Exception));

            #region iterating child web and list items
            
            var helper = new AuditConfigurationHelper(source);
            var actualSiteConfig = helper.Find(key);

            if (actualSiteConfig != null)
            {
                // webList only gates the walk and supplies the set that child webs are resolved
                // from. The loop itself visits every web configuration of the site, and with
                // processChildsWebs true each one also recurses into its own child webs.
                var webList = AuditConfigurationHelper.GetChildWebs(actualSiteConfig.Id.Id, actualSiteConfig.WebConfigurations);

                if (webList != null)
                {
                    // Children change only for operations in RelatedOperations, and
                    // updateObjectError false leaves their ObjectError alone. With no exception
                    // the message is empty, so the matching child operations get a fresh status
                    // with no errors.
                    actualSiteConfig.WebConfigurations.ForEach(i =>
                        SetErrorOperationStatus(key, i, webList.ConvertToHashSet(), GetChildErrorMessage(status),
                            status.RelatedOperations, false, true));
                }
            }

            #endregion
        }

        public void OnReceiverUpdate(WebSiteKey key, AuditOperationsStatus<AuditOperation> status)
        {
            var itemStatus = updatedItems.WebItems.GetValueWithCreate(key);

            status.RelatedOperations.ForEach(i => SetOperationStatus(itemStatus, i, status.Exception));

            #region iterating child list items

            var helper = new AuditConfigurationHelper(source);

            // Computed once and reused for every list; the site and list overloads compute it once
            // per child instead.
            string childError = GetChildErrorMessage(status);
            var actualWebConfig = helper.Find(key);
            if (actualWebConfig != null)
            {
                actualWebConfig.ListConfigurations.ForEach(i => SetErrorOperationStatus(key, i, childError, status.RelatedOperations, false));
            }

            #endregion
        }

        public void OnReceiverUpdate(ListKey key, AuditOperationsStatus<AuditOperation> status)
        {
            var itemStatus = updatedItems.ListItems.GetValueWithCreate(key);

            status.RelatedOperations.ForEach(i => SetOperationStatus(itemStatus, i, status.Exception));

            #region iterating child item items

            var helper = new AuditConfigurationHelper(source);

            var actualListConfig = helper.Find(key);
            if (actualListConfig != null)
            {
                actualListConfig.ItemConfigurations.ForEach(i => SetErrorOperationStatus(key, i, GetChildErrorMessage(status), status.RelatedOperations, false));
            }

            #endregion
        }

        public void OnReceiverUpdate(ListItemKey key, AuditOperationsStatus<AuditOperation> status)
        {
            var itemStatus = updatedItems.ListItemItems.GetValueWithCreate(key);
            // List items have no child configurations, so only the item's own operations are
            // recorded.
            status.RelatedOperations.ForEach(i => SetOperationStatus(itemStatus, i, status.Exception));
        }

        #endregion

        #region ISecurityAuditChangeHandler Members

        /// <summary>
        /// Only the site overload records security results; the web and list overloads below accept
        /// the call and record nothing.
        /// </summary>
        public void OnSecurityUpdate(SiteKey key, SecurityOperations operations, Exception ex)
        {
            SetOperationStatus(updatedItems.SiteItems.GetValueWithCreate(key), operations, ex);
        }

        public void OnSecurityUpdate(WebSiteKey key, SecurityOperations operations, Exception ex)
        {
        }

        public void OnSecurityUpdate(ListKey key, SecurityOperations operations, Exception ex)
        {
        }

        public void OnAuditLogRetentionUpdate(SiteKey key, int value, Exception ex)
        {
            // Stores the retention value on the site entry together with any error.
            SetAuditLogRetentionStatus(updatedItems.SiteItems.GetValueWithCreate(key), value, ex);
        }

        #endregion

        #region IViewAuditChangeHandler Members

        /// <summary>
        /// Only the site overload records view results; the web and list overloads record nothing.
        /// </summary>
        public void OnViewUpdate(SiteKey key, bool enabled, Exception ex)
        {
            SetViewOperationStatus(updatedItems.SiteItems.GetValueWithCreate(key), enabled, ex);
        }

        public void OnViewUpdate(WebSiteKey key, bool enabled, Exception ex)
        {
        }

        public void OnViewUpdate(ListKey key, bool enabled, Exception ex)
        {
        }

        #endregion

        #region IObjectErrorHandler Members

        public void OnObjectError(SiteKey key, Exception ex, SiteAuditConfiguration config)
        {
            if (skipNotFoundObject)
            {
                // Only these three exception types are skipped at site level; any other exception
                // is still recorded.
                if ((ex as SiteNotFoundException != null) || (ex as WebApplicationNotFoundException != null) || ex as FarmNotFoundException != null)
                    return;
            }

            var helper = new AuditConfigurationHelper(source);
            SiteAuditConfiguration actualConfig = helper.Find(key);
            HashSet<AuditOperation> relatedOperations = new HashSet<AuditOperation>();
            // Built even when ex is null, which gives just the "Error on parent. " prefix.
            string childError = GetChildErrorMessage(GetObjectError(ex));

            if (actualConfig != null)
            {

                // If the looked-up site has no audit settings of any kind, the site gets no
                // ObjectError and relatedOperations stays empty.
                if (ContainsAuditOperations(actualConfig))
                {
                    updatedItems.SiteItems.GetValueWithCreate(key).ObjectError = GetObjectError(ex);
                    // Related operations come from the config argument, not actualConfig. Its web,
                    // list and item operations are mapped through GetNativeOperation into one set,
                    // so duplicates collapse and the site's own SiteOperations are left out.
                    relatedOperations = config.WebOperations.Select(i => WebServiceAuditOperationHelper.GetNativeOperation(i)).Concat(
                        config.ListOperations.Select(i => WebServiceAuditOperationHelper.GetNativeOperation(i))).Concat(
                            config.ItemOperations.Select(i => WebServiceAuditOperationHelper.GetNativeOperation(i))).ConvertToHashSet();
                }
                // Runs even when relatedOperations is empty. Children then get no operation
                // entries, and because All over an empty Operations is true, each child with no
                // errored operations still gets childError as its ObjectError.
                SetErrorStatusForChild(key, actualConfig, relatedOperations, childError);
            }
        }

        public void OnObjectError(WebSiteKey key, Exception ex, WebAuditConfiguration config)
        {
            if (skipNotFoundObject)
            {
                if (ex as WebSiteNotFoundException != null)
                    return;
            }

            var helper = new AuditConfigurationHelper(source);
            WebAuditConfiguration actualConfig = helper.Find(key);
            HashSet<AuditOperation> relatedOperations = new HashSet<AuditOperation>();
            string childError = GetChildErrorMessage(GetObjectError(ex));

            if (actualConfig != null)
            {

                if (ContainsAuditOperations(actualConfig))
                {
                    updatedItems.WebItems.GetValueWithCreate(key).ObjectError = GetObjectError(ex);

                    // Web operations are left out here; only list and item operations are passed
                    // down to the child lists.
                    relatedOperations = config.ListOperations.Select(i => WebServiceAuditOperationHelper.GetNativeOperation(i)).Concat(
                        config.ItemOperations.Select(i => WebServiceAuditOperationHelper.GetNativeOperation(i))).ConvertToHashSet();
                }
                SetErrorStatusForChild(key, actualConfig, relatedOperations, childError);
            }
        }

        public void OnObjectError(ListKey key, Exception ex, ListAuditConfiguration config)
        {
            if (skipNotFoundObject)
            {
                if (ex as ListNotFoundException != null)
                    return;
            }

            var helper = new AuditConfigurationHelper(source);
            ListAuditConfiguration actualConfig = helper.Find(key);
            HashSet<AuditOperation> relatedOperations = new HashSet<AuditOperation>();
            string childError = GetChildErrorMessage(GetObjectError(ex));

            if (actualConfig != null)
            {

                if (ContainsAuditOperations(actualConfig))
                {
                    updatedItems.ListItems.GetValueWithCreate(key).ObjectError = GetObjectError(ex);

                    // Only item operations can apply to the items below a list.
                    relatedOperations = config.ItemOperations.Select(i => WebServiceAuditOperationHelper.GetNativeOperation(i)).ConvertToHashSet();
                }

                SetErrorStatusForChild(key, actualConfig, relatedOperations, childError);
            }
        }

        /// <summary>
        /// There is no skipNotFoundObject check and there are no children to walk; only the item's
        /// own ObjectError is set.
        /// </summary>
        public void OnObjectError(ListItemKey key, Exception ex, ItemAuditConfiguration config)
        {
            var helper = new AuditConfigurationHelper(source);
            ItemAuditConfiguration actualConfig = helper.Find(key);

            if (actualConfig != null && ContainsAuditOperations(actualConfig))
            {
                updatedItems.ListItemItems.GetValueWithCreate(key).ObjectError = GetObjectError(ex);
            }
        }

        #endregion

        /// <summary>
        /// Same walk as the site OnReceiverUpdate, but with updateObjectError true, so children
        /// without errored operations receive the parent message as their ObjectError.
        /// </summary>
        private void SetErrorStatusForChild(SiteKey key, SiteAuditConfiguration beforeOptimization, HashSet<AuditOperation> relatedOperations, string error)
        {

            #region iterate child web and lisr items and update error status for them

            var webList = AuditConfigurationHelper.GetChildWebs(beforeOptimization.Id.Id, beforeOptimization.WebConfigurations);
            if (webList != null)
            {
                beforeOptimization.WebConfigurations.ForEach(
                    i => SetErrorOperationStatus(key, i, webList.ConvertToHashSet(), error, relatedOperations, true, true));
            }

            #endregion
        }

        private void SetErrorStatusForChild(WebSiteKey key, WebAuditConfiguration beforeOptimization, HashSet<AuditOperation> relatedOperations, string error)
        {

            #region iterate child list items and update error status for them

            beforeOptimization.ListConfigurations.ForEach(
                i => SetErrorOperationStatus(key, i, error, relatedOperations, true));
            
            #endregion
        }

        private void SetErrorStatusForChild(ListKey key, ListAuditConfiguration beforeOptimization, HashSet<AuditOperation> relatedOperations, string error)
        {

            #region iterate child item items and update error status for them

            beforeOptimization.ItemConfigurations.ForEach(
                i => SetErrorOperationStatus(key, i, error, relatedOperations, true));
            
            #endregion

        }

        /// <summary>
        /// Returns an empty string when the status has no exception. Otherwise an exception with
        /// message "Access denied" gives "Error on parent. Access denied".
        /// </summary>
        private static string GetChildErrorMessage(AuditOperationsStatus<AuditOperation> status)
        {
            if (status.Exception == null)
            {
                return string.Empty;
            }

            return GetChildErrorMessage(GetObjectError(status.Exception));
        }

        private static string GetChildErrorMessage(string parentError)
        {
            return string.Format(CultureInfo.InvariantCulture, "Error on parent. {0}", parentError);
        }

        /// <summary>
        /// Only the site level also counts security settings and audit log trimming retention as
        /// audit settings.
        /// </summary>
        private static bool ContainsAuditOperations(SiteAuditConfiguration config)
        {
            return ContainsEventReceiverOperations(config) ||
                config.SecurityOperations != null ||
                config.AuditLogTrimmingRetention != null;
        }

        /// <summary>
        /// Each level checks only the operation lists it holds: a site checks four, a web three, a
        /// list two and an item one.
        /// </summary>
        public static bool ContainsEventReceiverOperations(SiteAuditConfiguration config)
        {
            return config.SiteOperations.Count != 0 || config.WebOperations.Count != 0 ||
                config.ListOperations.Count != 0 || config.ItemOperations.Count != 0;
        }
        
        private static bool ContainsAuditOperations(WebAuditConfiguration config)
        {
            return ContainsEventReceiverOperations(config);
        }

        public static bool ContainsEventReceiverOperations(WebAuditConfiguration config)
        {
            return config.WebOperations.Count != 0 || config.ListOperations.Count != 0 ||
                config.ItemOperations.Count != 0;
        }

        private static bool ContainsAuditOperations(ListAuditConfiguration config)
        {
            return ContainsEventReceiverOperations(config);
        }

        public static bool ContainsEventReceiverOperations(ListAuditConfiguration config)
        {
            return config.ListOperations.Count != 0 || config.ItemOperations.Count != 0;
        }

        private static bool ContainsAuditOperations(ItemAuditConfiguration config)
        {
            return ContainsEventReceiverOperations(config);
        }

        public static bool ContainsEventReceiverOperations(ItemAuditConfiguration config)
        {
            return config.ItemOperations.Count != 0;
        }

        /// <summary>
        /// GetValueWithCreate makes the entry exist even on success. A null ex leaves any errors
        /// already stored in place, while an exception replaces them with its message alone.
        /// </summary>
        private static void SetOperationStatus(MonitoredItemStatus itemStatus, AuditOperation operation, Exception ex)
        {
            var status = itemStatus.Operations.GetValueWithCreate(operation);

            if (ex != null)
            {
                status.Errors.Clear();
                status.Errors.Add(ex.Message);
            }
        }

        private static void SetOperationStatus(MonitoredItemStatus itemStatus, SecurityOperations operation, Exception ex)
        {
            var status = itemStatus.SecurityOperations.GetValueWithCreate(operation);

            if (ex != null)
            {
                status.Errors.Clear();
                status.Errors.Add(ex.Message);
            }
        }

        /// <summary>
        /// Creates the holder lazily; the view flag is stored even when the update failed.
        /// </summary>
        private static void SetViewOperationStatus(MonitoredItemStatus itemStatus, bool enabled, Exception ex)
        {
            if (itemStatus.ViewOperation == null)
            {
                itemStatus.ViewOperation = new SingleOperationStatus<bool>();
            }

            SetSingleOperationStatus(itemStatus.ViewOperation, enabled, ex);
        }

        /// <summary>
        /// Same lazy creation as the view status, but for the retention value.
        /// </summary>
        private static void SetAuditLogRetentionStatus(MonitoredItemStatus itemStatus, int value, Exception ex)
        {
            if (itemStatus.AuditLogRetention == null)
            {
                itemStatus.AuditLogRetention = new SingleOperationStatus<int>();
            }

            SetSingleOperationStatus(itemStatus.AuditLogRetention, value, ex);
        }

        /// <summary>
        /// Value is set before ex is checked, so a failed update still records the attempted value.
        /// </summary>
        private static void SetSingleOperationStatus<T>(SingleOperationStatus<T> operationStatus, T value, Exception ex)
        {
            operationStatus.Value = value;

            if (ex != null)
            {
                operationStatus.Status.Errors.Clear();
                operationStatus.Status.Errors.Add(ex.Message);
            }
        }

        private static string GetObjectError(Exception ex)
        {
            if (ex == null)
            {
                return string.Empty;
            }
            else
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Stores one status on the web entry for each web, list and item operation of config that
        /// is in relatedOperations. It then descends into the web's lists and, if processChildsWebs
        /// is set, into its child webs.
        /// </summary>
        private void SetErrorOperationStatus(SiteKey siteKey, WebAuditConfiguration config, HashSet<WebAuditConfiguration> webs, string error, HashSet<AuditOperation> relatedOperations, bool updateObjectError, bool processChildsWebs)
        {
            // A single AuditOperationStatus is built per call and stored under every matching
            // operation of this web, so those entries share one Errors list.
            var status = GetOperationStatus(error);
            WebSiteKey key = new WebSiteKey(config.Id, siteKey);
            var itemStatus = updatedItems.WebItems.GetValueWithCreate(key);

            #region update web status

            // Operations are compared by their native form, the same form used to build
            // relatedOperations.
            config.WebOperations.Where(i => relatedOperations.Contains(WebServiceAuditOperationHelper.GetNativeOperation(i)))
                .ForEach(i => itemStatus.Operations.AddOrUpdate(WebServiceAuditOperationHelper.GetNativeOperation(i), status));

            #endregion

            #region update list status

            config.ListOperations.Where(i => relatedOperations.Contains(WebServiceAuditOperationHelper.GetNativeOperation(i)))
                 .ForEach(i => itemStatus.Operations.AddOrUpdate(WebServiceAuditOperationHelper.GetNativeOperation(i), status));

            #endregion

            #region update list item status

            config.ItemOperations.Where(i => relatedOperations.Contains(WebServiceAuditOperationHelper.GetNativeOperation(i)))
                .ForEach(i => itemStatus.Operations.AddOrUpdate(WebServiceAuditOperationHelper.GetNativeOperation(i), status));

            #endregion

            #region iterate child list items

            config.ListConfigurations
                .ForEach(i => SetErrorOperationStatus(key, i, error, relatedOperations, updateObjectError));

            #endregion

            #region iterate child webs

            // webs is passed unchanged into each recursion, so every level looks for its children
            // in the whole web set of the site.
            if (processChildsWebs)
            {
                var webs1 = AuditConfigurationHelper.GetChildWebs(config.Id, webs);
                if (webs1 != null)
                {
                    webs1.ForEach(i => SetErrorOperationStatus(siteKey, i, webs, error, relatedOperations, updateObjectError, processChildsWebs));
                }
            }

            #endregion

            // Checked after the children are processed and only against this web's own Operations.
            // Example: if web operation A is in relatedOperations and error is non-empty, A has
            // one error, so ObjectError is left as is. With no match and no earlier errored
            // entries, ObjectError becomes error.
            if (updateObjectError)
            {
                if (itemStatus.Operations.All(i => i.Value.Errors.Count == 0))
                {
                    itemStatus.ObjectError = error;
                }
            }
        }

        /// <summary>
        /// Same steps as the web overload, without web operations or child webs.
        /// </summary>
        private void SetErrorOperationStatus(WebSiteKey webSiteKey, ListAuditConfiguration config, string error, HashSet<AuditOperation> relatedOperations, bool updateObjectError)
        {
            ListKey key = new ListKey(config.Id, webSiteKey);
            var status = GetOperationStatus(error);
            var itemStatus = updatedItems.ListItems.GetValueWithCreate(key);

            #region update list status

            config.ListOperations.Where(i => relatedOperations.Contains(WebServiceAuditOperationHelper.GetNativeOperation(i)))
                 .ForEach(i => itemStatus.Operations.AddOrUpdate(WebServiceAuditOperationHelper.GetNativeOperation(i), status));

            #endregion

            #region update list item status

            config.ItemOperations.Where(i => relatedOperations.Contains(WebServiceAuditOperationHelper.GetNativeOperation(i)))
                .ForEach(i => itemStatus.Operations.AddOrUpdate(WebServiceAuditOperationHelper.GetNativeOperation(i), status));

            #endregion

            #region iterate child list items

            config.ItemConfigurations
                .ForEach(i => SetErrorOperationStatus(key, i, error, relatedOperations, updateObjectError));

            #endregion

            if (updateObjectError)
            {
                if (itemStatus.Operations.All(i => i.Value.Errors.Count == 0))
                {
                    itemStatus.ObjectError = error;
                }
            }
        }

        private void SetErrorOperationStatus(ListKey listKey, ItemAuditConfiguration config, string error, HashSet<AuditOperation> relatedOperations, bool updateObjectError)
        {
            var status = GetOperationStatus(error);
            // Builds the item key from the item Id and the parent list key, the same key
            // OnReceiverUpdate and OnObjectError use for items.
            ListItemKey key = new ListItemKey(config.Id, listKey);
            var itemStatus = updatedItems.ListItemItems.GetValueWithCreate(key);
            #region update list item status

            config.ItemOperations.Where(i => relatedOperations.Contains(WebServiceAuditOperationHelper.GetNativeOperation(i)))
                .ForEach(i => itemStatus.Operations.AddOrUpdate(WebServiceAuditOperationHelper.GetNativeOperation(i), status));

            #endregion

            // As at web level, an item whose operations carry errors keeps its existing
            // ObjectError.
            if (updateObjectError)
            {
                if (itemStatus.Operations.All(i => i.Value.Errors.Count == 0))
                {
                    itemStatus.ObjectError = error;
                }
            }
        }

        /// <summary>
        /// A null or empty error gives a status with no errors, which is how a successful parent
        /// resets the matching child entries.
        /// </summary>
        private static AuditOperationStatus GetOperationStatus(string error)
        {
            var status = new AuditOperationStatus();

            if (!string.IsNullOrEmpty(error))
            { 
                status.Errors.Add(error);
            }

            return status;
        }
    }
}
