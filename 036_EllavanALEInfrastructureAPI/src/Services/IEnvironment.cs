/*
 * Exposes facts about the host and the current user as read-only properties, from the current time
 * and network addresses to the OS, runtime version and time zone.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Ellavan.ALE.Infrastructure.API.Services
{
    public interface IEnvironment
    {
        DateTime NowDateTime { get; }

        Version AleVersion { get; }

        string AccountName { get; }

        string DomainName { get; }

        string UserName { get; }

        string MachineName { get; }

        string HostName { get; }

        IReadOnlyCollection<IPAddress> AddressList { get; }

        string OSVersion { get; }

        string OSDrive { get; }

        string ClrVersion { get; }

        TimeZoneInfo TimeZone { get; }
    }
}
