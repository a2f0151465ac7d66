/*
 * Logs on lazily with stored credentials the first time a context is requested. It keeps the token
 * for reuse and returns a new ImpersonationContext on each call. The provider owns the token and
 * closes it on Dispose.
 */
using FSCRLib.ImportHelper.NativeUtilities;
using System;
using System.Runtime.CompilerServices;

namespace FSCRLib.ImportHelper
{
  public class ImpersonationContextProvider : IImpersonationContextProvider, IDisposable
  {
    private LogonCredentials _credentails;
    private ImpersonationToken _impToken;

    public ImpersonationContextProvider(LogonCredentials credentials)
    {
      this._credentails = credentials;
    }

    private void Logon()
    {
      // Null credentials mean no impersonation: no token is made, and GetImpersonationContext
      // returns null, which the callers' using blocks tolerate.
      if (this._impToken != null || this._credentails == null)
        return;
      TokenProvider tokenProvider = new TokenProvider(this._credentails.UserName, this._credentails.Password);
      this._impToken = tokenProvider.CreateToken();
    }

    public ImpersonationContext GetImpersonationContext()
    {
      this.Logon();
      return this._impToken == null ? (ImpersonationContext) null : new ImpersonationContext(this._impToken);
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize((object) this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!disposing || this._impToken == null)
        return;
      this._impToken.Dispose();
      // With the field nulled, a later GetImpersonationContext logs on again from the still-stored
      // credentials.
      this._impToken = (ImpersonationToken) null;
    }
  }
}
