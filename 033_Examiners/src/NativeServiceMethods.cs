/*
 * P/Invoke declarations for the advapi32 service control manager calls that WindowsServiceReader
 * makes. CharSet.Unicode binds the wide variants, so strings cross as UTF-16, matching the LPWStr
 * fields in ServiceConfig. SetLastError keeps the Win32 error readable after a failure;
 * CloseServiceHandle is declared without it.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable S3218, SA1404, SA1313, SA1600, SA1615, SA1602, SA1649

internal sealed class NativeServiceMethods
{
    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern bool QueryServiceConfig(
        IntPtr hService,
        IntPtr lpServiceConfig,
        int cbBufSize,
        out int pcbBytesNeeded);


    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern IntPtr OpenSCManager(
        string machineName,
        string databaseName,
        AccessRights dwDesiredAccess);


    [DllImport("advapi32.dll")]
    internal static extern bool CloseServiceHandle(IntPtr hSCObject);


    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern IntPtr OpenService(
        IntPtr hSCManager,
        string lpServiceName,
        AccessRights dwDesiredAccess);

    /// <summary>
    /// Called twice by the reader. With a null lpServices and zero cbBufSize it only reports the
    /// needed size through pcbBytesNeeded. lpResumeHandle carries the position between calls.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern bool EnumServicesStatus(
        IntPtr hSCManager,
        ServiceType dwServiceType,
        ServiceStateFilter dwServiceState,
        IntPtr lpServices,
        int cbBufSize,
        ref int pcbBytesNeeded,
        ref int lpServicesReturned,
        ref int lpResumeHandle);
}
#pragma warning restore S3218, SA1404, SA1313, SA1600, SA1615, SA1602, SA1649
