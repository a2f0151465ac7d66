/*
 * Holds two sets of audit operations for a list, one for list-level and one for item-level
 * operations, both filled by a helper in the constructor. Assign pulls both sets in from another
 * model, and CopyOperations pushes them out to a ListAuditItem, each through an Assign call on
 * each set.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Core.Configurations
{
    public class ListOperationsModel
    {
        private HashSet<AuditOperationModel<ListAuditOperation, ListLevelListOperationFilters>>
            _listAuditOperations;
        private HashSet<AuditOperationModel<ItemAuditOperation, ListLevelItemOperationFilters>>
            _itemAuditOperations;

        public ListOperationsModel()
        {
            ListAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ListAuditOperation, ListLevelListOperationFilters>();
            ItemAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ItemAuditOperation, ListLevelItemOperationFilters>();
        }

        /// <summary>
        /// A null source throws before either set is touched; the list set is handled before the
        /// item set.
        /// </summary>
        public void Assign(ListOperationsModel source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            ListAuditOperations.Assign(source.ListAuditOperations);
            ItemAuditOperations.Assign(source.ItemAuditOperations);
        }

        /// <summary>
        /// Mirrors Assign in the other direction: this model is the source, and dest receives both
        /// sets.
        /// </summary>
        public void CopyOperations(ListAuditItem dest)
        {
            if (dest == null)
            {
                throw new ArgumentNullException("dest");
            }
            dest.ListAuditOperations.Assign(ListAuditOperations);
            dest.ItemAuditOperations.Assign(ItemAuditOperations);
        }

        public HashSet<AuditOperationModel<ListAuditOperation, ListLevelListOperationFilters>>
            ListAuditOperations
        {
            get { return _listAuditOperations; }
            // Only the constructor calls these private setters, so each set object stays the same
            // instance for the model's lifetime.
            private set { _listAuditOperations = value; }
        }

        public HashSet<AuditOperationModel<ItemAuditOperation, ListLevelItemOperationFilters>>
            ItemAuditOperations
        {
            get { return _itemAuditOperations; }
            private set { _itemAuditOperations = value; }
        }
    }
}
