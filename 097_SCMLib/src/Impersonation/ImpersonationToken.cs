namespace SCMLib.Impersonation;

using System;

/// <summary>
/// Impersonation token wrapper (it uses ADVAPI to create and duplicate tokens).
/// </summary>
internal class ImpersonationToken : IDisposable
{
    /// <summary>
    /// Gets handle according to WinAPI definition.
    /// </summary>
    public IntPtr TokenHandle
    {
        get => handle;
    }

    private readonly IntPtr handle;

    /// <summary>
    /// Initializes a new instance of the <see cref="ImpersonationToken"/> class.
    /// </summary>
    /// <param name="token">
    /// The token.
    /// </param>
    internal ImpersonationToken(IntPtr token)
    {
        handle = token;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Zero and -1 are treated as no handle, so a token built from either is never closed.
        // Errors from closing are ignored so Dispose cannot throw.
        if (handle != IntPtr.Zero && handle != new IntPtr(-1))
        {
            try
            {
                NativeMethods.CloseHandle(handle);
            }
// ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }
        }
    }

}
