/*
 * Impersonates one fixed user on the calling thread; credentials and logon type are set at
 * construction. Impersonate logs on through LogonUserFix from CoreInterfaces.dll, duplicates the
 * token, impersonates the duplicate and keeps the context until Undo or Dispose reverts it. Every
 * failure reaches the caller as an ImpersonationException.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using Ellavan.UAVR.Common.Impersonation;
using UAVR.Common.Impersonation;

namespace ELMLib.Impersonation
{
    public sealed class Impersonator : IImpersonator
    {
        #region Win32 API Imports
        
        #region LogonUser

        /// <summary>
        /// Returns an int that is nonzero on success, unlike the bool RevertToSelf. SetLastError
        /// lets Marshal.GetLastWin32Error read its error.
        /// </summary>
        [DllImport("CoreInterfaces.dll", SetLastError = true)]
        private static extern int LogonUserFix(String username, String domain, String password, int logonType, int logonProvider, ref IntPtr token);

        #endregion
     
        #region DuplicateToken

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int DuplicateToken(IntPtr ExistingTokenHandle, int ImpersonationLevel, ref IntPtr DuplicateTokenHandle);
           
        #endregion

        #region RevertToSelf

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool RevertToSelf();
        #endregion

        #region CloseHandle

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle);

        #endregion

        #endregion

        private readonly SecureString _password;
        private readonly string _username;
        private readonly string _domain;
        private readonly LogonUserLogonType _logonType;

        public Impersonator(string domain, string username, SecureString password, LogonUserLogonType logonType)
        {
            _domain = domain;
            _username = username;
            _password = password;
            _logonType = logonType;
        }

        #region Public interface

        public void Dispose()
        {
            UndoImpersonation();
        }

        public void Impersonate()
        {
            Tracer.TraceInfo(0, string.Format("Impersonating user:'{0}\\{1}' logonType:'{2}'", _domain, _username, _logonType));
            IntPtr accessToken = IntPtr.Zero;
            IntPtr duplicateAccessToken = IntPtr.Zero;
            WindowsIdentity newId = null;

            try
            {
                // The conditions short-circuit, so a failed step skips the ones after it.
                // Duplication uses level 2, the SecurityImpersonation level named in
                // ImpersonateHelper.
                if (RevertToSelf()
                    && LogonUserFix(_username, _domain, SecureStringServices.SecureStringToString(_password), (int) _logonType, 0, ref accessToken) != 0
                    && DuplicateToken(accessToken, 2, ref duplicateAccessToken) != 0)
                {
                    newId = new WindowsIdentity(duplicateAccessToken);
                    impersonationContext = newId.Impersonate();
                }
                else
                    throw new ImpersonationException(string.Format("Failed to logon with identity:'{0}\\{1}'", _domain, _username), new Win32Exception(Marshal.GetLastWin32Error()));
            }
            catch (Exception ex)
            {
                // This also catches the ImpersonationException thrown just above, so a failed step
                // arrives wrapped twice, with the Win32 error two levels down.
                throw new ImpersonationException(string.Format("Failed to logon with identity:'{0}\\{1}'", _domain, _username), ex);
            }
            finally
            {
                // Both raw handles are closed whether or not the logon succeeded. The active
                // impersonation is held only in impersonationContext.
                if (accessToken != IntPtr.Zero)
                    CloseHandle(accessToken);

                if (duplicateAccessToken != IntPtr.Zero)
                    CloseHandle(duplicateAccessToken);
            }
        }

        public void Undo()
        {
            UndoImpersonation();
        }
        #endregion

        #region Private internals

        private WindowsImpersonationContext impersonationContext;

        /// <summary>
        /// Setting the field to null makes a second Undo or Dispose do nothing.
        /// </summary>
        private void UndoImpersonation()
        {
            if (impersonationContext != null)
            {
                impersonationContext.Undo();
                impersonationContext = null;
            }
        }

        #endregion
    }
}
