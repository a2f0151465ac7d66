using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

/// <summary>
/// Windows calls of the collectors' task windows (007, 003).
/// </summary>
public static class Win32SDK
{
    private const int LOGON32_LOGON_BATCH = 4;
    private const int LOGON32_PROVIDER_DEFAULT = 0;

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);

    /// <summary>
    /// Whether the account can log on as a batch job, as the scheduled task will run it; error
    /// gets the reason when it cannot.
    /// </summary>
    public static bool CheckSchedTaskAccount(string domain, string user, string password, ref string error)
    {
        IntPtr token;
        try
        {
            if (!LogonUser(user, string.IsNullOrEmpty(domain) ? "." : domain, password, LOGON32_LOGON_BATCH, LOGON32_PROVIDER_DEFAULT, out token))
            {
                error = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                return false;
            }
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
        CloseHandle(token);
        return true;
    }
}
