/*
 * Keeps Windows impersonation active for the lifetime of the object. The constructor starts
 * impersonating the user behind the handle, and Dispose ends the impersonation and then disposes
 * the handle.
 */
using System;
using System.Security.Principal;
using Ellavan.ALE.Infrastructure.API.Logging;
using UAParser;

sealed class ImpersonationScope : IDisposable
{
    private readonly SafeNativeHandle handle;

    private readonly WindowsImpersonationContext impersonationContext;

    public ImpersonationScope(SafeNativeHandle handle)
    {
        this.handle = handle;

        // Impersonation starts here, so the handle must already hold a usable user token.
        this.impersonationContext = WindowsIdentity.Impersonate(handle.DangerousGetHandle());
    }

    public void Dispose()
    {
        Logger.Debug("Disposing an impersonator");
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.impersonationContext.Dispose();
        }

        this.handle.Dispose();
    }
}
