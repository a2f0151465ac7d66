/*
 * Converts a Win32 error code into a more specific .NET exception. The Win32Exception is kept as
 * the inner exception, and the message starts with the caller's prefix.
 */
using System;
using System.ComponentModel;
using System.IO;

internal sealed class Win32ErrorMapper
{
    public static Exception MapException(int error, string prefix)
    {
        Win32Exception win32Exception = new Win32Exception(error);
        Exception result;
        // Codes 1326 to 1331 and code 5 become UnauthorizedAccessException, while codes 2 and 53
        // become FileNotFoundException. Any other code, for example 87, returns the bare
        // Win32Exception, whose message does not include the prefix.
        if (1326 <= error && error <= 1331)
        {
            result = new UnauthorizedAccessException(prefix + StringResolver.GetString(-1676263206) + win32Exception.Message, win32Exception);
        }
        else if (error == 2 || error == 53)
        {
            result = new FileNotFoundException(prefix + StringResolver.GetString(-1676263206) + win32Exception.Message, win32Exception);
        }
        else if (error == 5)
        {
            result = new UnauthorizedAccessException(prefix + StringResolver.GetString(-1676263206) + win32Exception.Message, win32Exception);
        }
        else
        {
            result = win32Exception;
        }
        return result;
    }
}
