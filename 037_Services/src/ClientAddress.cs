/*
 * Marshals a client address as a family code followed by a fixed 20-byte buffer.
 */
using System.Runtime.InteropServices;

internal struct ClientAddress
{
    public int AddressFamily;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    public byte[] Address;
}
