/*
 * Base for the dispose pattern: Dispose runs managed cleanup then unmanaged cleanup and suppresses
 * finalization. Subclasses override the two empty hooks and call the base version.
 */
namespace MembershipTracker.Common {
    public class DisposableObject : System.IDisposable {
        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                ReleaseManagedResources();
            }
            // Runs whether or not disposing is true, unlike the managed hook above.
            ReleaseUnManagedResources();
        }
        protected virtual void ReleaseManagedResources() {
        }
        protected virtual void ReleaseUnManagedResources() {
        }
    }
}
