/*
 * Starts impersonating the token's user in the constructor and reverts in Dispose, so a using
 * block bounds the impersonated region.
 */
using FSCRLib.ImportHelper.NativeUtilities;
using System;
using System.Runtime.CompilerServices;
using System.Security.Principal;

namespace FSCRLib.ImportHelper
{
  public class ImpersonationContext : IDisposable
  {
    private WindowsImpersonationContext _impContext;

    internal ImpersonationContext(ImpersonationToken token)
    {
      this._impContext = WindowsIdentity.Impersonate(token.TokenHandle);
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize((object) this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // Clearing the field after Undo makes a second Dispose a no-op; the token is not owned here
      // and is never closed by this class.
      if (!disposing || this._impContext == null)
        return;
      this._impContext.Undo();
      this._impContext.Dispose();
      this._impContext = (WindowsImpersonationContext) null;
    }
  }
}
