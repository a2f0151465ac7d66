/*
 * P/Invoke declarations into MACResolver.dll: ResolveMAC passes an IP string as a BSTR, receives
 * the MAC as an out BSTR and returns a 32-bit int, while Cleanup takes nothing.
 */
namespace Ellavan.Spa.Services.SpaService
{
   using System.Runtime.CompilerServices;
   using System.Runtime.InteropServices;

   internal static class NativeMethods
   {
      [DllImport("MACResolver.dll", EntryPoint = "ResolveMAC")]
      [return: MarshalAs(UnmanagedType.I4)]
      internal static extern int ResolveMAC([MarshalAs(UnmanagedType.BStr)] string ip, [MarshalAs(UnmanagedType.BStr)] out string mac);

      [DllImport("MACResolver.dll", EntryPoint = "Cleanup")]
      internal static extern void Cleanup();
   }
}
