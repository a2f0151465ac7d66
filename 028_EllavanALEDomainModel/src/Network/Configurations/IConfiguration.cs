using System.Collections.Generic;
using System.Net;

namespace Ellavan.ALE.DomainModel.Network.Configurations
{
    /// <summary>
    /// What is known of a computer: its names, addresses, platform and roles.
    /// </summary>
    public interface IConfiguration
    {
        IReadOnlyCollection<IPAddress> Addresses { get; }

        string HostName { get; }

        PlatformName Platform { get; }

        ComputerRole Role { get; }

        string OSVersion { get; }
    }
}
