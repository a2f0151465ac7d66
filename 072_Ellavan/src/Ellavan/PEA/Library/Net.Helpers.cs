/*
 * Builds text descriptions of the running system. One is an OS string from OSInfo's name, edition
 * and service pack, plus a platform word from OSBits. The other is a list of installed .NET
 * Framework versions read from registry subkeys. Each method catches exceptions, traces them and
 * returns whatever text it has built, which may be empty.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using PrivaLio;

namespace Ellavan.PEA.Library
{
	/// <summary>
	/// Utility class for current environment information
	/// </summary>
	public class EnvironmentHelper
	{
		/// <summary>
		/// Retrieves OS version formated string
		/// </summary>
		/// <returns>OS version. E.g.: Windows 2000 Professional Service Pack 4</returns>
		public static string GetOsVersion()
		{
			// Stays empty if GetOsVersionFromOsInfo finds no OS name or fails.
			string retVal = string.Empty;

			GetOsVersionFromOsInfo(ref retVal);

			return retVal;
		}

		/// <summary>
		/// This function returns a separated string containing the version strings of all the
		/// installed .Net Framework version on the local system
		/// </summary>
		public static string GetDotNetVersion()
		{
			RegistryKey ndpKey = null;
			string regAddress = null;
			string retVal = string.Empty;
			try
			{
				// Registry.GetValue takes a full path that starts with the root key's name, so the
				// path is built from the local-machine key's name plus a resource string.
				regAddress = Registry.LocalMachine.ToString() + ResourceStringLoader.GetString(1030559584);

				ndpKey = Registry.LocalMachine.OpenSubKey(ResourceStringLoader.GetString(1030559608));

				// Each subkey corresponds to an installed .Net Framework version
				using (ndpKey)
				{
					// If the key cannot be opened, ndpKey is null, this call throws, and the catch
					// leads to an empty result.
					foreach (string regVersion in ndpKey.GetSubKeyNames())
					{
						// When the subkey lacks the named value, the subkey name plus a resource
						// suffix is used instead.
						string keyVersion = (string)Registry.GetValue(regAddress + ResourceStringLoader.GetString(1030559608) + regVersion, ResourceStringLoader.GetString(1030559526), regVersion + ResourceStringLoader.GetString(1030559544));

						// Versions are joined with a resource separator, with none before the
						// first.
						if (string.IsNullOrEmpty(retVal))
						{
							retVal = keyVersion;
						}
						else
						{
							retVal = retVal + ResourceStringLoader.GetString(1030559501) + keyVersion;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError(ResourceStringLoader.GetString(1030559492) + ex.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Leaves osVersion unchanged unless OSInfo reports a name. Edition, platform and service
		/// pack are each appended with the same separator only when non-empty, so a missing edition
		/// gives name, platform, service pack.
		/// </summary>
		public static void GetOsVersionFromOsInfo(ref string osVersion)
		{
			try
			{
				string platform = GetPlatform();
				string version = OSInfo.Name;
				string edition = OSInfo.Edition;
				string servicePack = OSInfo.ServicePack;

				if (!string.IsNullOrEmpty(version))
				{
					osVersion = version + (string.IsNullOrEmpty(edition) ? string.Empty : (ResourceStringLoader.GetString(1030556978) + edition)) + (string.IsNullOrEmpty(platform) ? string.Empty : (ResourceStringLoader.GetString(1030556978) + platform)) + (string.IsNullOrEmpty(servicePack) ? string.Empty : (ResourceStringLoader.GetString(1030556978) + servicePack));
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError(ResourceStringLoader.GetString(1030557923) + ex.ToString());
			}
		}

		/// <summary>
		/// Only X64 and X86 map to text. Any other platform, Unknown included, or a failure returns
		/// an empty string, which the OS string then leaves out.
		/// </summary>
		public static string GetPlatform()
		{
			OSBits.Platform platform = OSBits.Platform.Unknown;
			string retVal = string.Empty;

			try
			{
				OSBits osBits = new OSBits();
				platform = osBits.GetPlatform();

				if (platform == OSBits.Platform.X64)
				{
					retVal = ResourceStringLoader.GetString(1030557916);
				}

				if (platform == OSBits.Platform.X86)
				{
					retVal = ResourceStringLoader.GetString(1030557904);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError(ResourceStringLoader.GetString(1030557860) + ex.ToString());
			}

			return retVal;
		}
	}
}
