/*
 * Declares a host-to-MAC-address lookup interface and binds two exports of MACResolver.dll, one
 * resolving a host name to a MAC string through an out parameter and one cleanup call.
 */
using System.Runtime.InteropServices;

namespace Ellavan.Spa.Core
{
    internal interface IMacAddressProvider
    { 
        string Get(string host);
    }

    internal static class NativeMethods
    {
        [DllImport("MACResolver.dll", EntryPoint = "ResolveMAC")]
        internal static extern int ResolveMAC([MarshalAs(UnmanagedType.BStr)] string host, [MarshalAs(UnmanagedType.BStr)] out string mac);

        [DllImport("MACResolver.dll", EntryPoint = "Cleanup")]
        internal static extern void Cleanup();
    }
}
