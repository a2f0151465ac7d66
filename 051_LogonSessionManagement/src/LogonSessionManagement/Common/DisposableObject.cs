/*
 * Base for the dispose pattern: Dispose always runs the unmanaged hook, runs the managed hook only
 * when disposing is true, then suppresses finalization; subclasses override the empty hooks.
 */
using System;
namespace LogonSessionManagement.Common
{
    public class DisposableObject : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ReleaseManagedResources();
            }

            this.ReleaseUnManagedResources();
        }

        protected virtual void ReleaseManagedResources()
        {

        }

        protected virtual void ReleaseUnManagedResources()
        {

        }
    }
}
