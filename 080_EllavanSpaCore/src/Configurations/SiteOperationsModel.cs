/*
 * Holds site-level audit settings: four sets of operation models for site, web, list and item
 * operations, plus the inherited security operations. The constructor fills each set with defaults
 * from AuditOperationModelHelper, and the sets are only replaced through private setters called
 * there, so afterwards callers change contents rather than references. Assign pulls another
 * model's settings into this one and CopyOperations pushes this model's settings into a
 * SiteAuditItem, each going through the base class first and then the four sets in the same order.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public class SiteOperationsModel : SharePointObjectOperationsModel
    {
        #region Construction

        /// <summary>
        /// All four sets must be created here, because Assign and CopyOperations use them without
        /// null checks.
        /// </summary>
        public SiteOperationsModel()
        {
            SetSiteAuditOperations(
                AuditOperationModelHelper.CreateDefaultHashSet<SiteAuditOperation, SiteLevelSiteOperationFilters>());
            SetWebAuditOperations(
                AuditOperationModelHelper.CreateDefaultHashSet<WebAuditOperation, SiteLevelWebOperationFilters>());
            SetListAuditOperations(
                AuditOperationModelHelper.CreateDefaultHashSet<ListAuditOperation, SiteLevelListOperationFilters>());
            SetItemAuditOperations(
                AuditOperationModelHelper.CreateDefaultHashSet<ItemAuditOperation, SiteLevelItemOperationFilters>());
        }

        #endregion

        #region Methods

        public void Assign(SiteOperationsModel source)
        {
            if (source == null) throw new ArgumentNullException("source");
            // Copies the inherited security operations first, before the four per-level sets.
            base.Assign(source);

            // Calls Assign on the existing set instances instead of swapping references, since the
            // properties expose no public setter; the source's sets are non-null because only the
            // constructor sets them.
            SiteAuditOperations.Assign(source.SiteAuditOperations);
            WebAuditOperations.Assign(source.WebAuditOperations);
            ListAuditOperations.Assign(source.ListAuditOperations);
            ItemAuditOperations.Assign(source.ItemAuditOperations);
            SecurityOperations = source.SecurityOperations;
        }

        public void CopyOperations(SiteAuditItem dest)
        {
            if (dest == null) throw new ArgumentNullException("dest");
            // The base call writes the security operations to dest.Security; dest's own four sets
            // must already exist, as they are used directly.
            base.CopyOperations(dest);
            dest.SiteAuditOperations.Assign(SiteAuditOperations);
            dest.WebAuditOperations.Assign(WebAuditOperations);
            dest.ListAuditOperations.Assign(ListAuditOperations);
            dest.ItemAuditOperations.Assign(ItemAuditOperations);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-only to callers; the set's contents may change through Assign but the instance
        /// stays the same for the model's lifetime.
        /// </summary>
        public HashSet<AuditOperationModel<SiteAuditOperation, SiteLevelSiteOperationFilters>> SiteAuditOperations
        {
            get { return _siteAuditOperations; }
        }

        /// <summary>
        /// Called only from the constructor, which keeps the instance fixed after construction.
        /// </summary>
        private void SetSiteAuditOperations(HashSet<AuditOperationModel<SiteAuditOperation, SiteLevelSiteOperationFilters>> value)
        {
            _siteAuditOperations = value;
        }

        public HashSet<AuditOperationModel<WebAuditOperation, SiteLevelWebOperationFilters>> WebAuditOperations
        {
            get { return _webAuditOperations; }
        }

        private void SetWebAuditOperations(HashSet<AuditOperationModel<WebAuditOperation, SiteLevelWebOperationFilters>> value)
        {
            _webAuditOperations = value;
        }

        public HashSet<AuditOperationModel<ListAuditOperation, SiteLevelListOperationFilters>>
            ListAuditOperations
        {
            get { return _listAuditOperations; }
        }

        private void SetListAuditOperations(
            HashSet<AuditOperationModel<ListAuditOperation, SiteLevelListOperationFilters>> value)
        {
            _listAuditOperations = value;
        }

        public HashSet<AuditOperationModel<ItemAuditOperation, SiteLevelItemOperationFilters>>
            ItemAuditOperations
        {
            get { return _itemAuditOperations; }
        }

        private void SetItemAuditOperations(
            HashSet<AuditOperationModel<ItemAuditOperation, SiteLevelItemOperationFilters>> value)
        {
            _itemAuditOperations = value;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Backing fields for the four per-level sets, each paired with its site-level filter type.
        /// </summary>
        private HashSet<AuditOperationModel<SiteAuditOperation, SiteLevelSiteOperationFilters>> _siteAuditOperations;
        private HashSet<AuditOperationModel<WebAuditOperation, SiteLevelWebOperationFilters>> _webAuditOperations;
        private HashSet<AuditOperationModel<ListAuditOperation, SiteLevelListOperationFilters>> _listAuditOperations;
        private HashSet<AuditOperationModel<ItemAuditOperation, SiteLevelItemOperationFilters>> _itemAuditOperations;

        #endregion
    }
}
