/*
 * Impersonates a token's user on the calling thread from construction until Stop or Dispose.
 * Suspend gives a disposable pause that drops back to the previous identity and resumes when
 * disposed. Start and Stop share a lock and a null check, so repeating either call does nothing
 * extra.
 */
namespace SCMLib.Impersonation;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

/// <summary>
/// A Wrapper class around WindowsImpersonationContext
/// </summary>
[SuppressMessage("Microsoft.Maintainability",
    "CA1506:AvoidExcessiveClassCoupling",
    Justification = "The antivirus will complain otherwise.")]
internal class ImpersonationContext : IDisposable
{
    private readonly object innerLock = new object();
    private WindowsImpersonationContext internalIC = null;
    /// <summary>
    /// Only the raw handle is kept, so the ImpersonationToken must stay undisposed for as long as
    /// Start may still run, including when a suspension ends.
    /// </summary>
    private readonly IntPtr token;

    internal ImpersonationContext(ImpersonationToken impersonationToken)
    {
        token = impersonationToken.TokenHandle;
        Start();
    }

    /// <summary>
    /// Starts impersonation.
    /// </summary>
    public void Start()
    {
        lock (innerLock)
        {
            if (internalIC == null)
            {
                internalIC = WindowsIdentity.Impersonate(token);
            }
        }
    }

    /// <summary>
    /// Temporary suspends the current impersonation.
    /// </summary>
    public ImpersonationInterruption Suspend()
    {
        return new ImpersonationInterruption(this);
    }

    /// <summary>
    /// Stops the impersonation and undoes all the changes made.
    /// </summary>
    public void Stop()
    {
        lock (innerLock)
        {
            if (internalIC != null)
            {
                // Undo restores the identity that was in effect before Impersonate. Resetting the
                // field to null lets a later Start impersonate again.
                internalIC.Undo();
                internalIC.Dispose();
                internalIC = null;
            }
        }
    }

    #region IDisposable Members
    public void Dispose()
    {
        Stop();
    }
    #endregion

    public class ImpersonationInterruption : IDisposable
    {
        private readonly ImpersonationContext ic;

        public ImpersonationInterruption(ImpersonationContext ic)
        {
            this.ic = ic;
            this.ic.Stop();
        }

        public void Dispose()
        {
            ic.Start();
        }
    }
}
