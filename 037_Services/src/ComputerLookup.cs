/*
 * Locates Computer entries in a collection by host name, IP address, phone device id or IIS log
 * record, as extension methods over any enumerable. FindComputer tries the name lookup first and
 * falls back to the first address that matches. GetComputersMatching collects every computer
 * matched by name or by any address. TryFindByIisRecord tries the device id first, then an address
 * restricted to the record's platform. Each successful match writes a debug log line, and all
 * address lookups except the IIS one skip IPAddress.None.
 */
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Services.Network.Configurations;
using System.Collections.Generic;
using System.Linq;
using System.Net;

internal static class ComputerLookup
{
    internal static Computer FindComputer(this IEnumerable<Computer> collection, string hostName, IEnumerable<IPAddress> ipAddresses)
    {
        Computer result;
        // TryFindByName leaves result null when it fails, so if neither lookup matches the method
        // returns null.
        if (!collection.TryFindByName(hostName, out result))
        {
            collection.TryFindByAddresses(ipAddresses, out result);
        }

        return result;
    }

    internal static IEnumerable<Computer> GetComputersMatching(this IEnumerable<Computer> collection, string hostName, IEnumerable<IPAddress> ipAddresses)
    {
        var result = new HashSet<Computer>();

        Computer found;
        if (collection.TryFindByName(hostName, out found))
        {
            result.Add(found);
        }

        // Unlike FindComputer, every computer holding each address is added, not just the first
        // one; the set keeps a computer matched by both name and address only once.
        foreach (var ipAddress in ipAddresses.Where(ip => ip != IPAddress.None))
        {
            collection
                .Where(c => c.Addresses.Any(a => a.Equals(ipAddress)))
                .ForEach(c =>
                {
                    Logger.Debug($"Computer '{c.GetLogName()}' was found by ip address '{ipAddress}'.");
                    result.Add(c);
                });
        }

        return result.Distinct();
    }

    internal static bool TryFindByAddresses(
        this IEnumerable<Computer> collection,
        IEnumerable<IPAddress> ipAddresses,
        out Computer computer)
    {
        computer = null;

        // Addresses are tried in the given order and the first one with any match wins, so if two
        // addresses match different computers, the computer for the earlier address is returned.
        foreach (var ipAddress in ipAddresses)
        {
            if (TryFindByAddress(collection, ipAddress, out computer))
            {
                return true;
            }
        }

        return false;
    }

    internal static bool TryFindByAddress(this IEnumerable<Computer> collection, IPAddress ipAddress, out Computer computer)
    {
        computer = null;

        if (ipAddress != IPAddress.None)
        {
            computer = collection.FirstOrDefault(c => c.Addresses.Any(a => a.Equals(ipAddress)));
            if (computer != null)
            {
                Logger.Debug($"Computer '{computer.GetLogName()}' was found by ip address '{ipAddress}'.");
                return true;
            }
        }

        return false;
    }

    internal static bool TryFindByName(this IEnumerable<Computer> collection, string hostName, out Computer computer)
    {
        // Two separate passes give HostName priority over Name: a later element whose HostName
        // matches beats an earlier element that matches only by Name.
        computer = collection.FirstOrDefault(c => c.HostName.IsEqual(hostName));
        if (computer != null)
        {
            Logger.Debug($"Computer '{hostName}' was found by name.");
            return true;
        }
        computer = collection.FirstOrDefault(c => c.Name.IsEqual(hostName));
        if (computer != null)
        {
            Logger.Debug($"Computer '{hostName}' was found by name.");
            return true;
        }

        return false;
    }

    internal static bool TryFindByIisRecord(this IEnumerable<Computer> collection, IISLogRecord record, out Computer computer)
    {
        computer = null;

        if (collection.TryFindByDeviceId(record.UriQuery.DeviceId, out computer)) return true;

        var ipAddress = NetworkExtensions2.UnmapIPv4(record.Address);

        // Both the platform and the unmapped address must match, and IPAddress.None is not
        // filtered out here.
        computer = collection
            .FirstOrDefault(c => c.Platform == record.Platform && c.Addresses.Any(a => a.Equals(ipAddress)));

        if (computer != null)
        {
            Logger.Debug($"Computer '{computer.GetLogName()}' was found by ip address '{ipAddress}'.");
            return true;
        }

        return false;
    }

    internal static bool TryFindByDeviceId(this IEnumerable<Computer> collection, string deviceId, out Computer computer)
    {
        computer = null;

        if (!string.IsNullOrEmpty(deviceId))
        {
            // ReadConfiguration is called on each element until one matches. Only elements whose
            // configuration is a PhoneConfiguration can match, and a null or empty id returns
            // false without scanning.
            computer = collection.FirstOrDefault(c => c.ReadConfiguration() is PhoneConfiguration phone && deviceId.IsEqual(phone.DeviceId));
            if (computer != null)
            {
                Logger.Debug($"Computer '{computer.GetLogName()}' was found by device id '{deviceId}'");
                return true;
            }
        }

        return false;
    }
}
