namespace SCMLib.Impersonation;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;

/// <summary>
/// Helper class thar creates ImpersonationToken using ADVAPI.
/// </summary>
[SuppressMessage("Microsoft.Maintainability",
    "CA1506:AvoidExcessiveClassCoupling",
    Justification = "The antivirus will complain otherwise.")]
[SuppressMessage("Microsoft.Maintainability",
    "CA1502:AvoidExcessiveComplexity",
    Justification = "The antivirus will complain otherwise.")]
internal class ImpersonateHelper
{

    #region ADVAPI-related functionality

    /// <summary>
    /// Service account password, used
    /// as a flag indicating that password
    /// for a service account should be taken
    /// from a database.
    /// </summary>
    public const string ServiceAccountWellKnownPassword = @"_SA_{262E99C9-6160-4871-ACEC-4E61736B6F21}";

    /// <summary>
    /// Creates impersonation token.
    /// </summary>
    /// <param name="userName">
    /// The user name.
    /// </param>
    /// <param name="domain">
    /// The user domain.
    /// </param>
    /// <param name="password">
    /// The user password.
    /// </param>
    /// <param name="logonType">
    /// The logon type as sent to advapi32.dll.
    /// See WinApi documentation and LogonType enum for details
    /// </param>
    /// <returns>
    /// See <see cref="ImpersonationToken"/>
    /// </returns>
    /// <exception cref="Win32Exception">
    /// The call to WinAPI failed.
    /// </exception>
    public static ImpersonationToken CreateImpersonationToken(string userName, string domain, string password, int logonType)
    {

        // Both handles start at zero so the cleanup paths below can tell which native handles were
        // actually opened.
        IntPtr token = IntPtr.Zero;
        IntPtr tokenDuplicate = IntPtr.Zero;

        try
        {
            try
            {
                // On failure the error code is read right away, before any other native call can
                // overwrite the thread's last error.
                if (NativeMethods.LogonUser(
                    userName,
                    domain,
                    password,
                    logonType,
                    (int)ImpersonationData.LogonProvider.DEFAULT,
                    ref token)
                    == false)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // The logon token is duplicated at SecurityImpersonation level, which lets the
                // caller impersonate with it on this thread.
                if (NativeMethods.DuplicateToken(token, (int)ImpersonationData.ImpersonationLevel.SecurityImpersonation, ref tokenDuplicate) == false)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // The logon token is only needed to make the duplicate, so it is closed here on
                // success and on failure alike.
                if (token != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(token);
                }
            }

            // From here on the returned ImpersonationToken owns the duplicate and closes it on
            // Dispose.
            return new ImpersonationToken(tokenDuplicate);
        }
        catch (Exception)
        {
            // If anything failed after the duplicate was made, it is closed here so the handle is
            // not leaked before the exception is rethrown.
            if (tokenDuplicate != IntPtr.Zero)
            {
                NativeMethods.CloseHandle(tokenDuplicate);
            }

            throw;
        }
    }

    /// <summary>
    /// Copies the token handle within the current process with the same access, so the copy can be
    /// disposed on its own without closing the original. The new handle is marked inheritable.
    /// </summary>
    public static ImpersonationToken DuplicateHandle(ImpersonationToken original)
    {
        IntPtr token = IntPtr.Zero;
        using (Process currentProcess = Process.GetCurrentProcess())
        {
            if (NativeMethods.DuplicateHandle(
                currentProcess.Handle,
                original.TokenHandle,
                currentProcess.Handle,
                out token,
                0,
                true,
                (int)ImpersonationData.Options.DuplicateSameAccess) == false)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        return new ImpersonationToken(token);
    }

    /// <summary>
    /// A helper method that splits a user name
    /// (in the form of "domain\userName" into
    /// "domain" and "userName" parts and creates a
    /// NetworkCredential from them.
    /// </summary>
    /// <param name="fullUserName">
    /// "domain\userName" pair.
    /// </param>
    /// <param name="password">
    /// The password.
    /// </param>
    /// <returns>
    /// New NetworkCredential.
    /// </returns>
    public static NetworkCredential SplitDomain(string fullUserName, string password)
    {
        // Only a name with exactly one backslash is split. "CORP\svc" gives domain "CORP" and user
        // "svc", while "a\b\c" or a name with no backslash stays whole with a null domain.
        string foundName = fullUserName;
        string domain = null;

        // A null name throws here, so callers must pass a name.
        if (foundName.Contains("\\"))
        {
            string[] parts = foundName.Split('\\');
            if (parts.Length == 2)
            {
                foundName = parts[1];
                domain = parts[0];
            }
        }

        return new NetworkCredential(foundName, password, domain);
    }

    /// <summary>
    /// A helper-method that examines network credentials to determine
    /// the type of the account used.
    /// </summary>
    /// <param name="config">
    /// The configuration that needs to be verified.
    /// </param>
    /// <returns>
    /// True if the service account is used, False otherwise.
    /// </returns>
    public static bool IsServiceAccount(NetworkCredential config)
    {
        if (config != null)
        {
            return IsServiceAccount(config.UserName, config.Password);
        }

        return false;
    }

    /// <summary>
    /// A helper-method that examines customer credentials
    /// to determine the type of the account used.
    /// </summary>
    /// <param name="userName">
    /// The account name.
    /// </param>
    /// <param name="password">
    /// The password.
    /// </param>
    /// <returns>
    /// True if the service account is used, False otherwise.
    /// </returns>
    public static bool IsServiceAccount(string userName, string password)
    {
        // A name counts as a service account only when it ends in "$" or has a domain part, and
        // the password equals the marker constant. Any other password, or a null name, gives
        // false.
        if (userName != null)
        {
            if (userName.EndsWith(@"$") ||
                userName.Contains(@"\"))
            {
                return password == ServiceAccountWellKnownPassword;
            }
        }

        return false;
    }

    /// <summary>
    /// Indicates whether the current process is running under the context
    /// of an account that has local administrator rights.
    /// </summary>
    /// <returns>
    /// True if the process is running under context of an account with local administrator rights.
    /// False otherwise.
    /// </returns>
    public static bool IsInLocalAdminRole()
    {
        // This checks the identity of the current thread, so under impersonation it reports on the
        // impersonated account.
        WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();

        WindowsPrincipal princ = new WindowsPrincipal(currentIdentity);
        return princ.IsInRole(WindowsBuiltInRole.Administrator);
    }
    #endregion
}
