using System;
using System.Runtime.InteropServices;


/// <summary>
/// Calls into the directory services library; the caller owns the output buffer.
/// </summary>
static class NativeDirectoryMethods
{
    /// <summary>
    /// Unquotes a relative distinguished name value; the lengths are counted in characters.
    /// </summary>
    [DllImport("Ntdsapi.dll", EntryPoint = "DsUnquoteRdnValue", CharSet = CharSet.Unicode)]
    internal static extern int DsUnquoteRdnValue(int quotedLength, string quotedValue, ref int unquotedLength, IntPtr unquotedValue);
}
