/*
 * Holds the audit operations chosen at web level for webs, lists and items, plus the view audit
 * setting, on top of the base SharePointObjectOperationsModel state. The constructor seeds each
 * set from AuditOperationModelHelper defaults, Assign copies another model into this one, and
 * CopyOperations pushes this model's settings into a WebAuditItem.
 */
using System;
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;
using WebAuditOperation = Ellavan.Spa.Services.Interfaces.WebAuditOperation;
using ListAuditOperation = Ellavan.Spa.Services.Interfaces.ListAuditOperation;
using ItemAuditOperation = Ellavan.Spa.Services.Interfaces.ItemAuditOperation;

namespace Ellavan.Spa.Core.Configurations
{
    public class WebOperationsModel : SharePointObjectOperationsModel
    {
        public WebOperationsModel()
        {
            WebAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<WebAuditOperation, WebLevelWebOperationFilters>();
            ListAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ListAuditOperation, WebLevelListOperationFilters>();
            ItemAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ItemAuditOperation, WebLevelItemOperationFilters>();
            // View auditing starts off, with its filter set to AllChildsObjects.
            AuditView = new AuditOperationModel<bool, WebLevelViewWebOperationFilters>
            {
                Operation = false,
                OperationFilter = WebLevelViewWebOperationFilters.AllChildsObjects
            };
        }

        /// <summary>
        /// The base part is copied first, then each set through Assign on this model's existing
        /// set, so the set properties are never reassigned here; AuditView is taken directly from
        /// source.
        /// </summary>
        public void Assign(WebOperationsModel source)
        {
            if (source == null) throw new ArgumentNullException("source");
            base.Assign(source);
            WebAuditOperations.Assign(source.WebAuditOperations);
            ListAuditOperations.Assign(source.ListAuditOperations);
            ItemAuditOperations.Assign(source.ItemAuditOperations);
            AuditView = source.AuditView;
        }

        public void CopyOperations(WebAuditItem dest)
        {
            if (dest == null) throw new ArgumentNullException("dest");
            // Mirrors Assign in the other direction: base operations first, then the three sets
            // and AuditView are written into dest; a null dest throws before anything is copied.
            base.CopyOperations(dest);
            dest.WebAuditOperations.Assign(WebAuditOperations);
            dest.ListAuditOperations.Assign(ListAuditOperations);
            dest.ItemAuditOperations.Assign(ItemAuditOperations);
            dest.AuditView = AuditView;
        }

        public AuditOperationModel<bool, WebLevelViewWebOperationFilters> AuditView { get; set; }
        /// <summary>
        /// Settable only inside the class, so callers change the set's contents rather than replace
        /// it.
        /// </summary>
        public HashSet<AuditOperationModel<WebAuditOperation, WebLevelWebOperationFilters>> WebAuditOperations { get; private set; }
        private void SetWebAuditOperations(HashSet<AuditOperationModel<WebAuditOperation, WebLevelWebOperationFilters>> value)
        {
            WebAuditOperations = value;
        }
        public HashSet<AuditOperationModel<ListAuditOperation, WebLevelListOperationFilters>> ListAuditOperations { get; private set; }
        private void SetListAuditOperations(HashSet<AuditOperationModel<ListAuditOperation, WebLevelListOperationFilters>> value)
        {
            ListAuditOperations = value;
        }
        public HashSet<AuditOperationModel<ItemAuditOperation, WebLevelItemOperationFilters>> ItemAuditOperations { get; private set; }
        private void SetItemAuditOperations(HashSet<AuditOperationModel<ItemAuditOperation, WebLevelItemOperationFilters>> value)
        {
            ItemAuditOperations = value;
        }
    }
}
