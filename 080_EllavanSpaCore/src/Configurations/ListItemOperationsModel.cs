/*
 * Holds the item-level audit operations chosen for a list item. It can take its operations from
 * another model or copy them into a ListItemAuditItem.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public class ListItemOperationsModel
    {
        private HashSet<AuditOperationModel<ItemAuditOperation, ItemLevelItemOperationFilters>> mItemAuditOperations;

        /// <summary>
        /// Starts with the default set that AuditOperationModelHelper builds for item operations
        /// and item-level filters.
        /// </summary>
        public ListItemOperationsModel()
        {
            ItemAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ItemAuditOperation, ItemLevelItemOperationFilters>();
        }

        /// <summary>
        /// Fills this model's set from the source's set through Assign, keeping this model's own
        /// set instance.
        /// </summary>
        public void Assign(ListItemOperationsModel source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            ItemAuditOperations.Assign(source.ItemAuditOperations);
        }

        /// <summary>
        /// Works in the opposite direction to Assign, passing this model's operations into the
        /// audit item's own set.
        /// </summary>
        public void CopyOperations(ListItemAuditItem dest)
        {
            if (dest == null)
            {
                throw new ArgumentNullException("dest");
            }
            dest.ItemAuditOperations.Assign(ItemAuditOperations);
        }

        public HashSet<AuditOperationModel<ItemAuditOperation, ItemLevelItemOperationFilters>> ItemAuditOperations
        {
            get { return mItemAuditOperations; }
            // The setter is private, so the set is chosen only in the constructor and callers
            // change its contents rather than replacing it.
            private set
            {
                mItemAuditOperations = value;
            }
        }
    }
}
