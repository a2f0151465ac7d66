using System;
using System.Security.Principal;

namespace ELMLib.Impersonation
{
    /// <summary>
    /// Impersonates the token's user for the lifetime of this object, and reverts on Dispose.
    /// </summary>
    public class ImpersonationContext : IDisposable
    {
        private WindowsImpersonationContext impersonationContext;

        public ImpersonationContext(IImpersonationToken token)
        {
            // For the inner system token no context is created, so code keeps running as the
            // process identity.
            impersonationContext = token.TokenHandle != ImpersonateHelper.InnerSystemTokenHandle() ? WindowsIdentity.Impersonate(token.TokenHandle) : null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
    {
        if (disposing && impersonationContext != null)
        {
            impersonationContext.Undo();
            impersonationContext.Dispose();
            impersonationContext = null;
        }
    }
    }
}
