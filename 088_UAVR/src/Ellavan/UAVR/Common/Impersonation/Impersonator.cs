/*
 * Runs code under another Windows account through Win32 logon and token impersonation. The
 * constructor only stores credentials. Impersonate calls Logon, builds a WindowsIdentity from
 * duplicateTokenHandle and keeps the returned context. Undo reverts the thread to its former
 * identity, and Dispose reverts and then closes both token handles. Refresh clears isLoggedOn and
 * closes the tokens but leaves an active impersonation in place.
 */
namespace Ellavan.UAVR.Common.Impersonation
{
    using log4net;
    using log4net.Appender;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;
    using System.Security.Principal;
    using global::UAVR.Common.Impersonation;

    public sealed partial class Impersonator : IImpersonator, IDisposable
    {
        private readonly SecureString password;
        private readonly string domain;
        private readonly string userName;
        private readonly LogonUserLogonType logonType;
        /// <summary>
        /// Non-null only between Impersonate and Undo. A repeated Impersonate call returns early
        /// while it is set.
        /// </summary>
        private WindowsImpersonationContext impersonationContext;
        private bool isLoggedOn;
        /// <summary>
        /// IntPtr.Zero means no handle is held. CloseTokens resets each handle to zero, so repeated
        /// calls do not close a handle twice.
        /// </summary>
        private IntPtr tokenHandle;

        private IntPtr duplicateTokenHandle;

        /// <summary>
        /// SetLastError lets Impersonate read the failure code with Marshal.GetLastWin32Error after
        /// a failed logon.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint="LogonUser", SetLastError=true)]
        private static extern int LogonUser(string p0, string p1, string p2, int p3, int p4, ref IntPtr p5);
        [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true, EntryPoint="DuplicateToken")]
        private static extern int DuplicateToken(IntPtr p0, int p1, ref IntPtr p2);
        [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true, EntryPoint="RevertToSelf")]
        private static extern bool RevertToSelf();
        [DllImport("kernel32.dll", CharSet=CharSet.Auto, EntryPoint="CloseHandle")]
        private static extern bool CloseHandle(IntPtr p0);
        
        public Impersonator(string domain, string username, SecureString password, LogonUserLogonType logonType)
        {
            this.domain = domain;
            this.userName = username;
            this.password = password;
            this.logonType = logonType;
        }

        public void Dispose()
        {
            // Reverts the thread identity before the tokens behind it are released.
            this.UndoImpersonation();
            this.CloseTokens();
        }

        private void CloseTokens()
        {
            if (this.tokenHandle != IntPtr.Zero)
            {
                CloseHandle(this.tokenHandle);
                this.tokenHandle = IntPtr.Zero;
            }
            if (this.duplicateTokenHandle != IntPtr.Zero)
            {
                CloseHandle(this.duplicateTokenHandle);
                this.duplicateTokenHandle = IntPtr.Zero;
            }
        }
        
        /// <summary>
        /// Forwards to LogonUser, except that the logon type is replaced when the password equals
        /// the literal checked below.
        /// </summary>
        private static int LogonUserWithType(string userName, string domain, string password, int logonType, int logonProvider, ref IntPtr token)
        {
            if (password == "NEW_CREDENTIALS")
            {
                logonType = 5;
            }

            return LogonUser(userName, domain, password, logonType, logonProvider, ref token);
        }
        
        public void Impersonate()
        {
            Trace.TraceInformation("Impersonating: {0}.{1}, {2}", this.domain, this.userName, this.logonType);
            // The trace line is written even when this call does nothing.
            if (this.impersonationContext != null)
            {
                return;
            }

            try
            {
                if (!Logon())
                {
                    // This exception is caught by the handler below, so the caller receives an
                    // ImpersonationException wrapping this one.
                    throw new ImpersonationException(string.Format("LogonUser failed for {0}.{1}", this.domain, this.userName), new Win32Exception(Marshal.GetLastWin32Error()));
                }

                // Relies on Logon having filled duplicateTokenHandle.
                WindowsIdentity a = new WindowsIdentity(duplicateTokenHandle);
                this.impersonationContext = a.Impersonate();
            }
            catch (Exception exception)
            {
                throw new ImpersonationException(string.Format("LogonUser failed for {0}.{1}", this.domain, this.userName), exception);
            }
        }
        
        public void Refresh()
        {
            // After this, the next Impersonate performs a fresh logon with new tokens.
            this.isLoggedOn = false;
            this.CloseTokens();
        }
        
        public void Undo()
        {
            this.UndoImpersonation();
        }
        
        private void UndoImpersonation()
        {
            if (this.impersonationContext != null)
            {
                this.impersonationContext.Undo();
                // Clearing the context allows Impersonate to run again.
                this.impersonationContext = null;
            }
        }
    }
}
