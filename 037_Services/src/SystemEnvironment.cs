/*
 * Exposes facts about the local machine and process, mostly read from Environment on each access.
 * WMI supplies the OS description, and the DNS host entry is resolved once and then cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.Network;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.Wmi;
using NetworkExtensions = Ellavan.ALE.DomainModel.Network.NetworkExtensions;

internal sealed class SystemEnvironment : IEnvironment
{
	private readonly IWmiManager _wmiManager;
	private readonly INetworkManager _networkManager;

	private readonly object _hostEntryLock = new object();
	private volatile IPHostEntry _hostEntry;

	public SystemEnvironment(IWmiManager wmiManager, INetworkManager networkManager)
	{
		_wmiManager = wmiManager;
		_networkManager = networkManager;
	}


	#region Public

	/// <summary>
	/// Gets now date time in environment's timezone.
	/// </summary>
	/// <value>The now.</value>
	public DateTime NowDateTime => DateTime.Now;

	public Version AleVersion => Assembly.GetExecutingAssembly().GetName().Version;

	public string AccountName => $"{Environment.UserDomainName}\\{Environment.UserName}";

	public string DomainName => SafeInvokeRead(() => Environment.UserDomainName);

	public string UserName => SafeInvokeRead(() => Environment.UserName);

	public string MachineName => SafeInvokeRead(() => Environment.MachineName);

	public string OSVersion => GetOSVersion();

	public string ClrVersion => Environment.Version.ToString();

	public TimeZoneInfo TimeZone => TimeZoneInfo.Local;

	public string HostName => DNSHostEntry.HostName;

	public IReadOnlyCollection<IPAddress> AddressList => DNSHostEntry.AddressList;

	public string OSDrive => SafeInvokeRead(() => Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows)));

	/// <summary>
	/// A SystemException from the reader becomes an empty string for DomainName, UserName,
	/// MachineName and OSDrive. AccountName reads Environment directly and is not covered by this.
	/// </summary>
	private static string SafeInvokeRead(Func<string> getStringFunc)
	{
		try
		{
			return getStringFunc();
		}
		catch (SystemException)
		{
			return string.Empty;
		}
	}

	private string GetOSVersion()
	{
		const string valueIfExceptionOccured = "UNKNOWN";

		try
		{
			// The WMI query runs on every OSVersion read, against MachineName with the current
			// credentials. A found object yields Caption and Version joined by a space, while no
			// object or an AleException gives UNKNOWN.
			using (IStringQuery<IQueryObject> query = _wmiManager.Query(MachineName, this.GetCurrentCredentials(), WmiConstant.Namespace.CIMV2, "Win32_OperatingSystem"))
			{
				IQueryObject result = query.ExecuteForOne();

				if (result == null)
				{
					return valueIfExceptionOccured;
				}

				return result.GetValue<string>("Caption") + ' ' + result.GetValue<string>("Version");
			}
		}
		catch (AleException ex)
		{
			Logger.Debug(ex.ToString());
		}

		return valueIfExceptionOccured;
	}

	#endregion Public

	private IPHostEntry DNSHostEntry
	{
		get
		{
			// Double-checked locking: the volatile field lets readers skip the lock once an entry
			// is published, and the second check inside the lock keeps concurrent first callers
			// from resolving twice.
			if (_hostEntry != null)
			{
				return _hostEntry;
			}
			lock (_hostEntryLock)
			{
				if (_hostEntry == null)
				{
					try
					{
						_hostEntry = _networkManager.GetHostEntry(_networkManager.GetHostName());
					}
					catch (SocketException ex)
					{
						// A failed lookup leaves the field null, so the next access tries again.
						// HostName and AddressList both go through this same cached entry.
						throw new UnexpectedBehaviorException("Failed to get host entry", ex);
					}
				}
			}

			return _hostEntry;
		}
	}
}
