/*
 * Creates Windows impersonation tokens for the token providers. It logs a user on, duplicates the
 * logon token at impersonation level and wraps the copy in an ImpersonationToken, which then owns
 * and closes it. The inner system case uses a zero handle, which ImpersonationContext treats as no
 * impersonation.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ELMLib.Impersonation
{
    public class ImpersonateHelper
    {
        internal static ImpersonationToken ImpersonatedLogonUser(string user, string domain, string password, int logonType)
        {
            IntPtr pptoken = IntPtr.Zero;
            ImpersonationToken result;

            IntPtr dupedValue = IntPtr.Zero;
            try
            {
                // Reverting first makes LogonUser run as the process identity rather than as
                // whatever identity the thread is currently impersonating.
                if (UnsafeNativeMethods.RevertToSelf() == false)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                var logonToken = IntPtr.Zero;
                try
                {
                    if (UnsafeNativeMethods.LogonUser(user, domain, password, logonType, (int)LogonUserProvider.LOGON32_PROVIDER_DEFAULT, ref logonToken) == false)
                        throw new Win32Exception(Marshal.GetLastWin32Error());

                    const int impersonationLevel = 2; // SecurityImpersonation
                    if (UnsafeNativeMethods.DuplicateToken(logonToken, impersonationLevel, ref dupedValue) == false)
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                finally
                {
                    // The raw logon token is closed on success and on failure alike, so only the
                    // duplicate leaves this method.
                    if (logonToken != IntPtr.Zero)
                        UnsafeNativeMethods.CloseHandle(logonToken);
                }

                result = new ImpersonationToken(dupedValue);
            }
            catch (Exception)
            {
                // Close the duplicated token if something went wrong
                if (dupedValue != IntPtr.Zero)
                    UnsafeNativeMethods.CloseHandle(dupedValue);

                throw;
            }

            return result;
        }

        internal static ImpersonationToken InnerSystemToken()
        {
            return new ImpersonationToken(InnerSystemTokenHandle());
        }

        internal static IntPtr InnerSystemTokenHandle()
        {
            return IntPtr.Zero;

        }

    }
}
