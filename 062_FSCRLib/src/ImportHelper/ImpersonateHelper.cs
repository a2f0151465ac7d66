/*
 * Logs a user on through the native logon call, duplicates the resulting token, and hands the
 * duplicate to an ImpersonationToken, which then owns and closes it. The original logon handle is
 * closed on both success and failure, while the duplicate is closed here only when a step fails.
 */
using FSCRLib.ImportHelper.NativeUtilities;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FSCRLib.ImportHelper
{
  internal class ImpersonateHelper
  {
    internal static ImpersonationToken CreateImpersonationToken(
      string domain,
      string logonName,
      string password,
      int logonType)
    {
      IntPtr logonToken = IntPtr.Zero;
      IntPtr duplicatedToken = IntPtr.Zero;
      try
      {
        try
        {
          if (!NativeMethods.LogonUser(domain, logonName, password, logonType, 0, ref logonToken))
            throw new Win32Exception(Marshal.GetLastWin32Error());
          if (!NativeMethods.DuplicateToken(logonToken, 2, ref duplicatedToken))
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
        finally
        {
          if (logonToken != IntPtr.Zero)
            NativeMethods.CloseHandle(logonToken);
        }
        // The wrap happens after the finally block, so the logon handle is already closed and only
        // the duplicate lives on inside the returned object.
        ImpersonationToken impersonationToken = new ImpersonationToken(duplicatedToken);
        return impersonationToken;
      }
      catch (Exception)
      {
        if (duplicatedToken != IntPtr.Zero)
          NativeMethods.CloseHandle(duplicatedToken);
        // Rethrows the original exception, including the Win32Exception built from the last error
        // code.
        throw;
      }
    }
  }
}
