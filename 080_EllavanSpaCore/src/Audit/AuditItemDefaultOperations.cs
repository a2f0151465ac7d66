/*
 * Builds the default audit settings for the site, web, list and list item levels. It also builds
 * tables that map the text of Resources properties to audit operation enum values.
 * GetDefaultSiteOperations fills a site model one operation at a time through
 * AuditOperationHelper. The web, list and item defaults are new models with at most a few
 * properties set. The class keeps no state, and every method builds and returns a new object on
 * each call, so a caller can change what it gets without affecting later calls.
 */
namespace Ellavan.Spa.Core.Audit
{
    #region Using Directives

    using System.Collections.Generic;

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Core.Configurations;
    using Ellavan.Spa.Core.Properties;
    using Ellavan.Spa.Services.Interfaces;

    #endregion

    /// <summary>
    ///     The AuditItemDefaultOperations.
    /// </summary>
    public static class AuditItemDefaultOperations
    {
        /// <summary>
        /// Maps the resource text for a deleted site to SiteAuditOperation.SiteDeleted, which is
        /// the only site-level name this class provides.
        /// </summary>
        public static Dictionary<string, SiteAuditOperation> GetSiteOperations2()
        {
            // The collection initializer calls Add for each pair. A null key throws
            // ArgumentNullException, and two resource strings with equal text throw
            // ArgumentException at the second Add. The same holds for every name table below.
            return new Dictionary<string, SiteAuditOperation>
            {
                { Resources.OperationSiteDeleted, SiteAuditOperation.SiteDeleted }
            };
        }

        #region Methods

        /// <summary>
        /// The default site configuration.
        /// </summary>
        /// <returns>
        /// The <see cref="SiteOperationsModel"/>.
        /// </returns>
        public static SiteOperationsModel GetDefaultSiteOperations()
        {
            // Security auditing starts as None. Only the web, list and item collections of this
            // model get entries below.
            var siteOperations = new SiteOperationsModel
                                     {
                                         SecurityOperations = SecurityOperations.None
                                     };

            // Each entry is built by AuditOperationHelper.Create from one operation and the
            // AllChildsObjects filter of that level. It is then passed to AddOrUpdate on the
            // matching collection, together with the helper method for that level, which is
            // AddWebOperationLevel for the four web operations.
            var webAddingOperationModel = AuditOperationHelper.Create(WebAuditOperation.WebAdding, SiteLevelWebOperationFilters.AllChildsObjects);
            siteOperations.WebAuditOperations.AddOrUpdate(webAddingOperationModel, AuditOperationHelper.AddWebOperationLevel);

            var webDeletedOperationModel = AuditOperationHelper.Create(WebAuditOperation.WebDeleted, SiteLevelWebOperationFilters.AllChildsObjects);
            siteOperations.WebAuditOperations.AddOrUpdate(webDeletedOperationModel, AuditOperationHelper.AddWebOperationLevel);

            var webMovedOperationModel = AuditOperationHelper.Create(WebAuditOperation.WebMoved, SiteLevelWebOperationFilters.AllChildsObjects);
            siteOperations.WebAuditOperations.AddOrUpdate(webMovedOperationModel, AuditOperationHelper.AddWebOperationLevel);

            var webProvisionedOperationModel = AuditOperationHelper.Create(WebAuditOperation.WebProvisioned, SiteLevelWebOperationFilters.AllChildsObjects);
            siteOperations.WebAuditOperations.AddOrUpdate(webProvisionedOperationModel, AuditOperationHelper.AddWebOperationLevel);

            // The two list operations follow the same pattern with the list-level filter and
            // AddListOperationLevel in place of the web ones.
            var listAddOperationModel = AuditOperationHelper.Create(ListAuditOperation.ListAdded, SiteLevelListOperationFilters.AllChildsObjects);
            siteOperations.ListAuditOperations.AddOrUpdate(listAddOperationModel, AuditOperationHelper.AddListOperationLevel);

            var listDeleteOperationModel = AuditOperationHelper.Create(ListAuditOperation.ListDeleted, SiteLevelListOperationFilters.AllChildsObjects);
            siteOperations.ListAuditOperations.AddOrUpdate(listDeleteOperationModel, AuditOperationHelper.AddListOperationLevel);

            // item operations
            var operationItemAdd = AuditOperationHelper.Create(ItemAuditOperation.ItemAdded, SiteLevelItemOperationFilters.AllChildsObjects);
            // Item operations use SiteLevelItemOperationFilters.AllChildsObjects and
            // AddItemOperationLevel. Each of the ten item entries that follow is added the same
            // way.
            siteOperations.ItemAuditOperations.AddOrUpdate(operationItemAdd, AuditOperationHelper.AddItemOperationLevel);

            var operationItemAttachmentAdded = AuditOperationHelper.Create(ItemAuditOperation.ItemAttachmentAdded, SiteLevelItemOperationFilters.AllChildsObjects);
            siteOperations.ItemAuditOperations.AddOrUpdate(operationItemAttachmentAdded, AuditOperationHelper.AddItemOperationLevel);

            var operationItemAttachmentDeleted = AuditOperationHelper.Create(
                ItemAuditOperation.ItemAttachmentDeleted,
                SiteLevelItemOperationFilters.AllChildsObjects);
            siteOperations.ItemAuditOperations.AddOrUpdate(operationItemAttachmentDeleted, AuditOperationHelper.AddItemOperationLevel);

            var operationItemCheckedIn = AuditOperationHelper.Create(ItemAuditOperation.ItemCheckedIn, SiteLevelItemOperationFilters.AllChildsObjects);
            siteOperations.ItemAuditOperations.AddOrUpdate(operationItemCheckedIn, AuditOperationHelper.AddItemOperationLevel);

            var operationItemCheckedOut = AuditOperationHelper.Create(ItemAuditOperation.ItemCheckedOut, SiteLevelItemOperationFilters.AllChildsObjects);
            siteOperations.ItemAuditOperations.AddOrUpdate(operationItemCheckedOut, AuditOperationHelper.AddItemOperationLevel);

            // ItemUncheckedOut is part of the site defaults, but GetItemOperations has no entry
            // for it, so it cannot be found there from a resource string.
            var operationItemUncheckedOut = AuditOperationHelper.Create(ItemAuditOperation.ItemUncheckedOut, SiteLevelItemOperationFilters.AllChildsObjects);
            siteOperations.ItemAuditOperations.AddOrUpdate(operationItemUncheckedOut, AuditOperationHelper.AddItemOperationLevel);

            var operationItemDeleted = AuditOperationHelper.Create(ItemAuditOperation.ItemDeleted, SiteLevelItemOperationFilters.AllChildsObjects);
            siteOperations.ItemAuditOperations.AddOrUpdate(operationItemDeleted, AuditOperationHelper.AddItemOperationLevel);

            var operationItemFileConverted = AuditOperationHelper.Create(
                ItemAuditOperation.ItemFileConverted,
                SiteLevelItemOperationFilters.AllChildsObjects);
            siteOperations.ItemAuditOperations.AddOrUpdate(operationItemFileConverted, AuditOperationHelper.AddItemOperationLevel);

            var operationItemFileMoved = AuditOperationHelper.Create(ItemAuditOperation.ItemFileMoved, SiteLevelItemOperationFilters.AllChildsObjects);
            siteOperations.ItemAuditOperations.AddOrUpdate(operationItemFileMoved, AuditOperationHelper.AddItemOperationLevel);

            var operationItemUpdated = AuditOperationHelper.Create(ItemAuditOperation.ItemUpdated, SiteLevelItemOperationFilters.AllChildsObjects);
            siteOperations.ItemAuditOperations.AddOrUpdate(operationItemUpdated, AuditOperationHelper.AddItemOperationLevel);

            // By this point the model has gone through four web, two list and ten item AddOrUpdate
            // calls, all with different operations and each with its level's AllChildsObjects
            // filter.
            return siteOperations;
               
        }

        /// <summary>
        ///     The default web configuration.
        /// </summary>
        /// <returns>
        ///     The <see cref="WebOperationsModel" />.
        /// </returns>
        public static WebOperationsModel GetDefaultWebOperations()
        {
            // Unlike the site default, this adds no web, list or item operations. It only sets
            // security auditing to None and sets AuditView with Operation false and the ThisObject
            // filter.
            var webOperations = new WebOperationsModel
            {
                SecurityOperations = SecurityOperations.None,
                AuditView = new AuditOperationModel<bool, WebLevelViewWebOperationFilters>()
                {
                    Operation = false,
                    OperationFilter = WebLevelViewWebOperationFilters.ThisObject
                }
            };

            // The returned model holds only these two settings beyond what its constructor sets.
            return webOperations;
        }

        /// <summary>
        ///     The default list configuration.
        /// </summary>
        /// <returns>
        ///     The <see cref="ListOperationsModel" />.
        /// </returns>
        public static ListOperationsModel GetDefaultListOperations()
        {
            // Returns a new list model with only what its constructor sets, because nothing is
            // configured here.
            var listOperations = new ListOperationsModel();
            return listOperations;
        }

        /// <summary>
        ///     The default list item configuration.
        /// </summary>
        /// <returns>
        ///     The <see cref="ListItemOperationsModel" />.
        /// </returns>
        public static ListItemOperationsModel GetDefaultItemOperations()
        {
            // As with the list default, the item model is returned exactly as its constructor
            // leaves it.
            var listItemModel = new ListItemOperationsModel();
            return listItemModel;
        }

        /// <summary>
        /// Web operations 
        /// </summary>
        /// <returns>
        ///     The <see cref="Dictionary" />.
        /// </returns>
        public static Dictionary<string, WebAuditOperation> GetWebOperations()
        {
            // The keys are the resource texts for the same four web operations that
            // GetDefaultSiteOperations adds. Reading the indexer with text that matches none of
            // them throws KeyNotFoundException, so use TryGetValue where the text may not match.
            return new Dictionary<string, WebAuditOperation>
                       {
                           { Resources.OperationWebAdding, WebAuditOperation.WebAdding },
                           { Resources.OperationWebDeleted, WebAuditOperation.WebDeleted },
                           { Resources.OperationWebMoved, WebAuditOperation.WebMoved },
                           { Resources.OperationWebProvisioned, WebAuditOperation.WebProvisioned }
                       };
        }

        /// <summary>
        /// List operations 
        /// </summary>
        /// <returns>
        ///     The <see cref="Dictionary" />.
        /// </returns>
        public static Dictionary<string, ListAuditOperation> GetListOperations()
        {
            // The keys are the resource texts for the two list operations, ListAdded and
            // ListDeleted, which are also the ones in the site default.
            return new Dictionary<string, ListAuditOperation>
                       {
                           { Resources.OperationListAdded, ListAuditOperation.ListAdded },
                           { Resources.OperationListDeleted, ListAuditOperation.ListDeleted }
                       };
        }

        /// <summary>
        /// Item operations 
        /// </summary>
        /// <returns>
        ///     The <see cref="Dictionary" />.
        /// </returns>
        public static Dictionary<string, ItemAuditOperation> GetItemOperations()
        {
            // Holds nine names, one for each item operation in the site default except
            // ItemUncheckedOut. The key order here does not affect lookups.
            return new Dictionary<string, ItemAuditOperation>
                       {
                           { Resources.OperationItemAdded, ItemAuditOperation.ItemAdded },
                           { Resources.OperationItemAttachmentAdded, ItemAuditOperation.ItemAttachmentAdded },
                           { Resources.OperationItemAttachmentDeleted, ItemAuditOperation.ItemAttachmentDeleted },
                           { Resources.OperationItemCheckedIn, ItemAuditOperation.ItemCheckedIn },
                           { Resources.OperationItemCheckedOut, ItemAuditOperation.ItemCheckedOut },
                           { Resources.OperationItemDeleted, ItemAuditOperation.ItemDeleted },
                           { Resources.OperationItemFileConverted, ItemAuditOperation.ItemFileConverted },
                           { Resources.OperationItemFileMoved, ItemAuditOperation.ItemFileMoved },
                           { Resources.OperationItemUpdated, ItemAuditOperation.ItemUpdated }
                       };
        }
        #endregion
    }
}
