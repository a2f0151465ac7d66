/*
 * Mirrors the native DNS address-array layout and converts its entries into IPAddress values. The
 * one-element AddrArray only reserves the first slot; GetIp reads every entry by walking raw
 * memory.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SCMLib.DataCollecting.DNS_Api
{
	// ReSharper disable UnusedAutoPropertyAccessor.Global
	// ReSharper disable UnusedMember.Global
	// ReSharper disable UnusedMember.Local
	// ReSharper disable UnassignedGetOnlyAutoProperty
	// ReSharper disable InconsistentNaming
	// ReSharper disable FieldCanBeMadeReadOnly.Global
	// ReSharper disable MemberCanBeInternal
	// ReSharper disable UnusedMember.Local

	#region DnsAddrArray
	
	[StructLayout(LayoutKind.Sequential)]
	internal struct DnsAddrArray
	{
		internal int MaxCount;
		internal int AddrCount;
		internal int Tag;
		internal ushort Family;
		internal ushort WordReserved;
		internal int Flags;
		internal int MatchFlag;
		internal int Reserved1;
		internal int Reserved2;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
		internal DnsAddr[] AddrArray;

		/// <summary>
		/// Reads the header to get AddrCount, then walks the entries, which start at byte 32. That
		/// offset is the header size: seven 4-byte ints plus two 2-byte ushorts. Each step advances
		/// by one DnsAddr. Only IPv4 and IPv6 entries are added, so the result can be shorter than
		/// AddrCount.
		/// </summary>
		internal static IPAddress[] GetIp(IntPtr data)
		{
			var ips = new List<IPAddress>();
			var dar = (DnsAddrArray) Marshal.PtrToStructure(data, typeof(DnsAddrArray));
			var positioner = 32;
			for (var i = 0; i < dar.AddrCount; i++)
			{
				var addr = (DnsAddr) Marshal.PtrToStructure(new IntPtr(data.ToInt64() + positioner), typeof(DnsAddr));
				if (addr.MaxSa.AddrFamily == AddressFamily.Ipv4)
				{
					ips.Add(new IPAddress((long) addr.MaxSa.Ipv4Address));
				}
				else if (addr.MaxSa.AddrFamily == AddressFamily.Ipv6)
				{
					ips.Add(new IPAddress(addr.MaxSa.Ipv6Address));
				}
				positioner += Marshal.SizeOf(typeof(DnsAddr));
			}
			return ips.ToArray();
		}
	}

	#endregion

}
