using System;
using System.Linq;
using System.Net;

using Ellavan.ALE.DomainModel.Network.Configurations;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Services;

namespace Ellavan.ALE.DomainModel.Network
{
    /// <summary>
    /// Names and kinds of computers as the examiners and the logs use them.
    /// </summary>
    public static class NetworkExtensions
    {
        /// <summary>
        /// The computer as log lines and messages name it: its host name, or its addresses when it
        /// has none.
        /// </summary>
        public static string GetLogName(this Computer computer)
        {
            return string.IsNullOrEmpty(computer.HostName) ? computer.Addresses.ToAleFormat() : computer.HostName;
        }

        /// <summary>
        /// True for the computer this program runs on: its first name label is this machine's
        /// name, or one of its addresses is a loopback address.
        /// </summary>
        public static bool IsLocal(this Computer computer)
        {
            return GetNetbiosName(computer.HostName ?? string.Empty).IsEqual(Environment.MachineName)
                || computer.Addresses.Any(IPAddress.IsLoopback);
        }

        /// <summary>
        /// True only for a platform known not to be Windows; an unknown platform may be Windows.
        /// </summary>
        public static bool IsNonWindows(this Computer computer)
        {
            return computer.Platform != PlatformName.Windows && computer.Platform != PlatformName.Unknown;
        }

        /// <summary>
        /// The first label of a host name: "pc1.corp.local" gives "pc1".
        /// </summary>
        public static string GetNetbiosName(this string hostName)
        {
            var index = hostName.IndexOf('.');
            return index < 0 ? hostName : hostName.Substring(0, index);
        }

        /// <summary>
        /// The host name without its first label: "pc1.corp.local" gives "corp.local", and a name
        /// with no domain part gives an empty string.
        /// </summary>
        public static string GetDomainName(this string hostName)
        {
            var index = hostName.IndexOf('.');
            return index < 0 ? string.Empty : hostName.Substring(index + 1);
        }

        public static string GetComputerDescription(this IConfiguration configuration)
        {
            return "{0} ({1})".AsFormat(configuration.HostName, configuration.Addresses.ToAleFormat());
        }

        /// <summary>
        /// The computer this program runs on, as the environment describes it.
        /// </summary>
        public static Computer GetLocalComputer(this IEnvironment environment)
        {
            var configuration = new CommonConfiguration(environment.HostName, environment.AddressList)
            {
                Platform = Computer.GetPlatformName(environment.OSVersion),
                OSVersion = environment.OSVersion,
                Role = ComputerRole.Computer
            };

            return new Computer(configuration);
        }
    }
}
