/*
 * Represents a network computer or device whose host name, addresses, platform, OS version and
 * role all live in a replaceable IConfiguration. The shorthand constructors build a
 * CommonConfiguration through the private Configuration helper and chain to the main constructor,
 * which stores it through UpdateConfiguration. Static helpers classify OS description strings and
 * host-name text. Equality rests on the host name alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Ellavan.ALE.DomainModel.Network.Configurations;
using Ellavan.ALE.Infrastructure.API.Logging;

using Ellavan.ALE.Infrastructure.API.Extensions;

namespace Ellavan.ALE.DomainModel.Network
{
	public sealed class Computer : IEquatable<Computer> 
	{
		private IConfiguration _configuration;

		public Computer(IConfiguration configuration)
		{
			// This runs before the log call, so a null configuration throws ArgumentNullException
			// instead of failing while the message is built.
			UpdateConfiguration(configuration);
			Logger.Debug(string.Format(@"New computer instance: Platform = {0}; HostName = {1}; Addresses = {2}; Role = {3};", 
				configuration.Platform, _configuration.HostName, configuration.Addresses.ToAleFormat(), configuration.Role));
		}

		/// <summary>
		/// A computer known only by its name, from an event or a directory entry.
		/// </summary>
		public Computer(string hostName)
			: this(hostName, PlatformName.Unknown, ComputerRole.Computer)
		{
		}

		/// <summary>
		/// A computer known only by its address; the address is also its name.
		/// </summary>
		public Computer(IPAddress address)
			: this(Configuration(address.ToString(), address, PlatformName.Unknown, ComputerRole.Computer))
		{
		}

		/// <summary>
		/// A computer known only by host name gets the IPAddress.None placeholder as its single
		/// address.
		/// </summary>
		public Computer(string hostName, PlatformName platform, ComputerRole role)
			: this(Configuration(hostName, IPAddress.None, platform, role))
		{
		}

		public string Name
		{
			/*
			  Only Windows computers have NetBIOS name. 
			  We assume that if HostName can't be converted to IPAddress, it IS a Windows machine.
			 */
			get
			{
				IPAddress address;
				// A host name that parses as an IP address is returned as is; any other name is
				// reduced with GetNetbiosName.
				if (!IPAddress.TryParse(HostName, out address))
				{
					return HostName.GetNetbiosName();
				}

				return HostName;
			}
		}

		public IEnumerable<IPAddress> Addresses => _configuration.Addresses;

		public string HostName => _configuration.HostName;

		public PlatformName Platform => _configuration.Platform;

		public string OSVersion => _configuration.OSVersion;

		public ComputerRole Role => _configuration.Role;

		/// <summary>
		/// Checks run in order and the first match wins, so text matching both Android and Linux
		/// gives Android. iPad and iPhone both map to PlatformName.iPhone.
		/// </summary>
		public static PlatformName GetPlatformName(string systemInfo)
		{
			if (systemInfo.Match(@"Windows"))
			{
				return PlatformName.Windows;
			}
			else if (systemInfo.Match(@"Android"))
			{
				return PlatformName.Android;
			}
			else if (systemInfo.Match(@"iPad") || systemInfo.Match(@"iPhone"))
			{
				return PlatformName.iPhone;
			}
			else if (systemInfo.Match(@"Mac OS"))
			{
				return PlatformName.MacOS;
			}
			else if (systemInfo.Match(@"Linux"))
			{
				return PlatformName.Linux;
			}

			return PlatformName.Unknown;
		}

		public static string MakeHostName(string domainName, string computerName)
		{
			string domainSuffix = @"." + domainName;

			// The suffix check ignores case, so computerName "pc1" with domain "corp.local" gives
			// "pc1.corp.local", while "PC1.CORP.LOCAL" is returned unchanged.
			if (!computerName.EndsWith(domainSuffix, StringComparison.OrdinalIgnoreCase))
			{
				computerName = computerName + domainSuffix;
			}

			return computerName;
		}

		public static bool IsHostName(string computerName)
		{
			return computerName.Contains(".") && !IsIpAddress(computerName);
		}

		public static bool IsIpAddress(string name)
		{
			IPAddress address;
			return IPAddress.TryParse(name, out address);

		}

		public void UpdateConfiguration(IConfiguration configuration)
		{
			_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		}

		public IConfiguration ReadConfiguration() => _configuration;

		/// <summary>
		/// A phone (or other mobile device) found through its logons, not a domain computer.
		/// </summary>
		public bool IsPhone() => Role.HasFlag(ComputerRole.Phone);

		public bool Equals(Computer other)
		{
			if (null == other)
			{
				return false;
			}

			if (this == other)
			{
				return true;
			}

			// Only host names are compared; addresses, platform and role play no part.
			return HostName.IsEqual(other.HostName);
		}

		public override string ToString() => _configuration.ToString();

		private static CommonConfiguration Configuration(string hostName, IPAddress address, PlatformName platform, ComputerRole role)
		{
			return new CommonConfiguration(hostName, new[] { address })
				   {
					   Platform = platform,
					   Role = role,
					   OSVersion = platform != PlatformName.Unknown ? platform.ToString() : string.Empty
				   };
		}
	}
}
