using System.Threading;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// The named events other processes set to cancel a data collection or another task
    /// (AppCommon.WatchCancellation waits on them). Written from its caller; null when the event
    /// has not been created by the process that cancels.
    /// </summary>
    public static class SharedEventHelper
    {
        public static EventWaitHandle GetCancelEvent(bool isDataCollection)
        {
            EventWaitHandle handle;
            string name = isDataCollection ? "EllavanVMADataCollectionCancel" : "EllavanVMACancel";
            return EventWaitHandle.TryOpenExisting(name, out handle) ? handle : null;
        }
    }
}
