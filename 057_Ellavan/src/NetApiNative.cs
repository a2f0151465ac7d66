/*
 * Declares Netapi32 P/Invoke entry points for querying and enumerating users, groups, local groups
 * and workstation data, plus a helper that turns a nonzero status code into an exception. Each
 * function returns its data through an out buffer that Netapi32 allocates, and NetApiBufferFree
 * releases that buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Ellavan.Registry;

internal static class NetApiNative
{
    [DllImport("Netapi32", CharSet = CharSet.Unicode)]
    public static extern int NetUserGetInfo(string servername, string username, int level, out nint bufptr);

    [DllImport("Netapi32", CharSet = CharSet.Unicode)]
    public static extern int NetGroupGetInfo(string servername, string groupname, int level, out nint bufptr);

    [DllImport("Netapi32", CharSet = CharSet.Unicode)]
    public static extern int NetLocalGroupGetInfo(string servername, string groupname, int level, out nint bufptr);

    [DllImport("Netapi32")]
    public static extern int NetApiBufferFree(nint buffer);

    /// <summary>
    /// The enumeration calls take resume_handle by ref, so a caller can repeat the call with the
    /// same variable to fetch later pages.
    /// </summary>
    [DllImport("Netapi32", CharSet = CharSet.Unicode)]
    public static extern int NetLocalGroupEnum(string servername, int level, out nint bufptr, int prefmaxlen, out int entriesread, out int totalentries, ref int resume_handle);

    [DllImport("Netapi32", CharSet = CharSet.Unicode)]
    public static extern int NetUserEnum(string servername, int level, int filter, out nint bufptr, int prefmaxlen, out int entriesread, out int totalentries, ref int resume_handle);

    [DllImport("Netapi32", CharSet = CharSet.Unicode)]
    public static extern int NetLocalGroupGetMembers(string servername, string groupname, int level, out nint bufptr, int prefmaxlen, out int entriesread, out int totalentries, ref int resume_handle);

    [DllImport("Netapi32", CharSet = CharSet.Unicode)]
    private static extern int NetWkstaGetInfo(string servername, int level, out nint bufptr);


    /// <summary>
    /// A zero status is treated as success and returns. Any other value throws a
    /// Win32ErrorException, which also carries the code in its Data under the key "ErrorCode".
    /// </summary>
    public static void ThrowWin32Error(int error)
    {
        if (error != 0)
        {
            Win32ErrorException exception = new Win32ErrorException(error);
            exception.Data[nameof(Win32ErrorException.ErrorCode)] = error;
            throw exception;
        }
    }
}
