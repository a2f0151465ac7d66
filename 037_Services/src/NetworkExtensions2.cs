/*
 * Extension helpers for network lookups: filtering host addresses down to usable IPv4/IPv6 ones,
 * resolving a host entry without throwing on DNS failure, converting IPv4-mapped IPv6 addresses
 * back to plain IPv4, and checking whether a name matches the current host.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.Network;

internal static class NetworkExtensions2
{
    public static IEnumerable<IPAddress> FilterUsableAddresses(this IEnumerable<IPAddress> sequence)
    {
        IEnumerable<IPAddress> enumerable = sequence;
        List<IPAddress> list = enumerable.Where(address => !IPAddress.IsLoopback(address) && (address.AddressFamily == AddressFamily.InterNetwork || address.AddressFamily == AddressFamily.InterNetworkV6)).ToList();
        // When nothing survives the filter, a one-element sequence holding IPAddress.None is
        // returned instead, so callers never receive an empty result.
        if (list.Count <= 0)
        {
            return new[]
            {
                IPAddress.None
            };
        }

        return list;
    }

    public static IPHostEntry ResolveHostEntry(this INetworkManager source, string hostName)
    {
        IPHostEntry result;
        try
        {
            IPHostEntry hostEntry = source.GetHostEntry(hostName);
            result = hostEntry;
        }
        catch (SocketException ex)
        {
            // Only SocketException is caught and logged at debug level; any other exception from
            // GetHostEntry propagates to the caller.
            string message = "DNS entry does not exist. SocketException message: " + ex.Message;
            Logger.Debug(message);
            // The fallback entry keeps the requested name and an empty address list, so callers
            // can test for no addresses rather than handling an exception.
            result = new IPHostEntry
            {
                HostName = hostName,
                AddressList = new IPAddress[0]
            };
        }

        return result;
    }

    public static System.Net.IPAddress UnmapIPv4(this IPAddress value)
    {
        // An IPv4-mapped IPv6 address (::ffff:a.b.c.d) carries the IPv4 address in its last four
        // of sixteen bytes, hence indexes 12 to 15; all other addresses are returned unchanged.
        if (value.IsIPv4MappedToIPv6)
        {
            byte[] bytes = value.GetAddressBytes();
            value = new IPAddress(new[]
            {
                bytes[12],
                bytes[13],
                bytes[14],
                bytes[15]
            });
        }

        return value;
    }

    public static bool IsCurrentHost(this IEnvironment source, string computer) { return source.HostName.IsEqual(computer); }
}
