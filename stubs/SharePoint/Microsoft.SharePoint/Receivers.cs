// Stands in for SharePoint's event receiver and feature receiver base classes (Microsoft.SharePoint):
// the farm of this stand-in (SPFarm) creates the registered receiver classes by name and calls them.
namespace Microsoft.SharePoint
{
    public class SPEventReceiverBase
    {
        public bool EventFiringEnabled { get; set; } = true;
    }

    public class SPItemEventReceiver : SPEventReceiverBase
    {
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
        public virtual void ItemUpdated(SPItemEventProperties properties) { }
        public virtual void ItemDeleting(SPItemEventProperties properties) { }
        public virtual void ItemDeleted(SPItemEventProperties properties) { }
        public virtual void ItemCheckedIn(SPItemEventProperties properties) { }
        public virtual void ItemCheckedOut(SPItemEventProperties properties) { }
        public virtual void ItemUncheckedOut(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentAdded(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentDeleted(SPItemEventProperties properties) { }
        public virtual void ItemFileConverted(SPItemEventProperties properties) { }
        public virtual void ItemFileMoved(SPItemEventProperties properties) { }
    }

    public class SPListEventReceiver : SPEventReceiverBase
    {
        public virtual void ListAdded(SPListEventProperties properties) { }
        public virtual void ListDeleting(SPListEventProperties properties) { }
        public virtual void ListDeleted(SPListEventProperties properties) { }
    }

    public class SPWebEventReceiver : SPEventReceiverBase
    {
        public virtual void SiteDeleting(SPWebEventProperties properties) { }
        public virtual void SiteDeleted(SPWebEventProperties properties) { }
        public virtual void WebAdding(SPWebEventProperties properties) { }
        public virtual void WebProvisioned(SPWebEventProperties properties) { }
        public virtual void WebDeleting(SPWebEventProperties properties) { }
        public virtual void WebDeleted(SPWebEventProperties properties) { }
        public virtual void WebMoved(SPWebEventProperties properties) { }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
    }
}
