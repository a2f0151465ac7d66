/*
 * Impersonates the token's Windows identity from construction until Dispose, which reverts to the
 * previous identity; wrap it in a using block.
 */
using System;
using System.Security.Principal;

namespace Ellavan.PEA.Library
{
    public class ImpersonationContext : IDisposable
    {
        private WindowsImpersonationContext _impersonatedUser;

        public ImpersonationContext(ImpersonationToken token)
        {
            this._impersonatedUser = WindowsIdentity.Impersonate(token.TokenHandle);
        }
        

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Setting the field to null makes repeated Dispose calls do nothing, and a call with
            // disposing false also does nothing.
            if (disposing && this._impersonatedUser != null)
            {
                this._impersonatedUser.Undo();
                this._impersonatedUser.Dispose();
                this._impersonatedUser = null;
            }
        }
    }
}
