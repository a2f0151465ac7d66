/*
 * Holds a raw token handle, exposes it for impersonation and closes it when disposed.
 */
using FSCRLib.ImportHelper.NativeUtilities;
using System;
using System.Runtime.CompilerServices;

namespace FSCRLib.ImportHelper
{
  internal class ImpersonationToken : IDisposable
  {
    private IntPtr _token;

    internal ImpersonationToken(IntPtr token)
    {
      this._token = token;
    }

    public IntPtr TokenHandle => this._token;

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize((object) this);
    }

    protected virtual void Dispose(bool b)
    {
      // Zero and the invalid-handle value are skipped, and any exception from the close call is
      // swallowed so that Dispose does not throw.
      if (this._token != IntPtr.Zero && this._token != UFunctionsNS.NativeMethods.INVALID_HANDLE_VALUE)
      {
        try
        {
          NativeMethods.CloseHandle(this._token);
        }
        catch
        {
        }
      }
    }
  }
}
