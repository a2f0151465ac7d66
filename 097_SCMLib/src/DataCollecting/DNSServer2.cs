/*
 * Models a DNS server and its zones as nodes of a snapshot tree. The server node reads the first
 * MicrosoftDNS_Server WMI instance from the host's ROOT\MicrosoftDNS namespace and turns it into a
 * record. Its children are the zones enumerated through the native DNS RPC API, followed by a
 * RootHints item and a Cache item. Each zone node queries its detailed zone info on its first
 * snapshot, flattens the native structure into a name/value dictionary and merges that into its
 * record. FailedRelatives on both node types builds placeholder records for dependent classes,
 * each tagged with the owning node's path.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using SCMLib.DataCollecting.DNS_Api;
using SCMLib.Impersonation;

namespace SCMLib.DataCollecting
{
	internal class DNSServer2 : DNSContainer2
	{
		/// <summary>
		/// Flag set used only to turn the numeric DebugLogLevel into readable names. For example,
		/// 0x4001 renders as a name list holding Queries and UDP. Because of [Flags], a value with
		/// bits that no member covers renders as a plain number.
		/// </summary>
		[Flags]
		private enum ServerLogLevel
		{
			None = 0,
			Queries = 0x1,
			Notifications = 0x10,
			Updates = 0x20,
			Request = 0x100,
			Response = 0x200,
			Outgoing = 0x1000,
			Incoming = 0x2000,
			UDP = 0x4000,
			TCP = 0x8000,
			Details = 0x1000000,
			LogUnmatchedIncomingResponsePackets = 0x2000000
		}

		public const string BaseClassName = "MicrosoftDNS_Server";
		/// <summary>
		/// WMI server object captured by the constructor. GetSnapshotRecord converts it into the
		/// record that this node reports.
		/// </summary>
		private EditableManagementObject _allData;

		/// <summary>
		/// Connects to ROOT\MicrosoftDNS on the given host and keeps only the first
		/// MicrosoftDNS_Server instance. If the query yields no instance, it throws "DNS not
		/// configured". The early return inside the enumerator block is what skips that throw on
		/// success.
		/// </summary>
		public DNSServer2(string host, System.Net.NetworkCredential creds, ErrorHandlerWithPredefinedProvider handler) : base(host)
		{
			ConnectionOptions connOptions;
			var mgmtScope = new ManagementScope();
			this.host = host;
			mgmtScope.Path.Server = host;
			mgmtScope.Path.NamespacePath = @"ROOT\MicrosoftDNS";
			connOptions = new ConnectionOptions();
			// An explicit user name and password are set only for non-null credentials that
			// ImpersonateHelper does not classify as a service account. Otherwise the connection
			// runs under the calling identity.
			if (creds != null && !ImpersonateHelper.IsServiceAccount(creds))
			{
				connOptions.Username = creds.UserName;
				connOptions.Password = creds.Password;
			}
			mgmtScope.Options = connOptions;
			this.handler = handler;
			var query = new SelectQuery(@"MicrosoftDNS_Server");
			using (var searcher = new ManagementObjectSearcher(mgmtScope, query))
			{
				using (var results = searcher.Get())
				{
					using (var enumerator = results.GetEnumerator())
					{
						if (enumerator.MoveNext())
						{
							_allData = new EditableManagementObject(enumerator.Current as ManagementObject);
							return;
						}
					}
					throw new Exception(@"DNS not configured");
				}
			}
		}

		/// <summary>
		/// Static list of placeholder records for the server's dependent classes. It is followed by
		/// the zone-level placeholders, so callers get the whole subtree in one list.
		/// </summary>
		public static IEnumerable<RecordBuilder> FullFailedRelatives(string Host)
		{
			var retval = new List<RecordBuilder>
			{
				new RecordBuilder(Host, @"ROOT\MicrosoftDNS", @"Forwarders", true),
				new RecordBuilder(Host, @"ROOT\MicrosoftDNS", @"ServerRootHints", true),
				new RecordBuilder(Host, @"ROOT\MicrosoftDNS", @"_DNSZones", true)
			};
			retval.AddRange(DNSZone2.FullFailedRelatives(Host));
			return retval;
		}

		/// <summary>
		/// Copies every placeholder from FullFailedRelatives and sets its "DNS Server Object"
		/// property to this server's path, which is the host name.
		/// </summary>
		public override RecordBuilder[] FailedRelatives
		{
			get
			{
				var result = new List<RecordBuilder>();
				foreach (var base_relative in FullFailedRelatives(Host))
				{
					var record = base_relative;
					record[@"DNS Server Object"] = Path;
					result.Add(record);
				}
				return result.ToArray();
			}
		}

		/// <summary>
		/// Builds the server record from the WMI data, sets the server path as both key property
		/// and ordinary property, and marks it failed when the node is omitted. It then rewrites
		/// DebugLogLevel as flag names.
		/// </summary>
		public override RecordBuilder GetSnapshotRecord()
		{
			var result = (RecordBuilder) this._allData;
			result.SetKeyProperty(@"DNS Server Object", this.Path);
			result.AddProperty(@"DNS Server Object", this.Path);
			result.IsFailed = this.isOmitted;
			try
			{
				int loglevel;
				// A value that does not parse as an int is left unchanged. For example, "16385"
				// parses to 0x4001 and becomes the Queries and UDP names.
				if (int.TryParse(result[@"DebugLogLevel"].ToString(), out loglevel))
				{
					result[@"DebugLogLevel"] = ((ServerLogLevel) loglevel).ToString();
				}
			}
			catch (Exception)
			{
				// Reached when reading or converting the property throws. In that case the enum
				// value itself is stored rather than its string.
				result[@"DebugLogLevel"] = ServerLogLevel.None;
			}
			return result;
		}

		public override string Name
		{
			get
			{
				return this.Host;
			}
		}

		/// <summary>
		/// Lazy iterator, so the native zone enumeration runs only when a caller starts
		/// enumerating. Zones come first, then RootHints and Cache.
		/// </summary>
		public override IEnumerable<DNSItem2> ChildItems
		{
			get
			{
				// All filter flags are combined so the native call returns zones of every kind.
				// Each zone's pszZoneName serves as both its zone name and its container name.
				foreach (var zone in DNSZone2.EnumZones(this.Host, ZoneRequestFilter.Primary | ZoneRequestFilter.Secondary | ZoneRequestFilter.AutoCreated | ZoneRequestFilter.Forward | ZoneRequestFilter.Reverse | ZoneRequestFilter.Forwarder | ZoneRequestFilter.Stub | ZoneRequestFilter.DsIntegrated | ZoneRequestFilter.NonDsinegrated | ZoneRequestFilter.DomainDp | ZoneRequestFilter.ForestDp | ZoneRequestFilter.LegacyDp))
				{
					yield return new DNSZone2(zone, this, zone.pszZoneName);
				}
				yield return new RootHints(this);
				yield return new Cache(this);
			}
		}

		public override string ClassName
		{
			get
			{
				return "MicrosoftDNS_Server";
			}
		}

		/// <summary>
		/// The server path is just the host name. Zone paths are built by combining this path with
		/// the zone's container name.
		/// </summary>
		public override string Path
		{
			get
			{
				return this.Name;
			}
		}
	}

	internal class DNSZone2 : DNSContainer2
	{
		/// <summary>
		/// Native zone entry copied out during enumeration. Its pszZoneName is the key used for the
		/// later detail query.
		/// </summary>
		private DnssrvRpcZoneW2K rpcZone;
		private DNSServer2 dnsserver;
		private Dictionary<string, object> zoneData;
		/// <summary>
		/// Set after the first QueryZone call, so the native detail query runs at most once per
		/// zone instance and later snapshots reuse zoneData.
		/// </summary>
		private bool bStaticDataRetreived;

		public DNSZone2(DnssrvRpcZoneW2K zone, DNSServer2 dnsserver, string item_name) : base(dnsserver.Host)
		{
			this.rpcZone = zone;
			this.zoneName = zone.pszZoneName;
			this.containerName = item_name;
			this.dnsserver = dnsserver;
			this.host = dnsserver.Host;
		}

		public static string[] ClassNames
		{
			get
			{
				return new[] {"MicrosoftDNS_Zone"};
			}
		}

		public static IEnumerable<RecordBuilder> FullFailedRelatives(string Host)
		{
			var retval = new List<RecordBuilder>();
			retval.Add(new RecordBuilder(Host, @"ROOT\MicrosoftDNS", @"_DNSZones", true));
			retval.AddRange(DNSDomain2.FullFailedRelatives(Host));
			return retval;
		}

		/// <summary>
		/// Each placeholder gets a "DNS Server Object" key property holding this zone's path, the
		/// server path plus the zone container name.
		/// </summary>
		public override RecordBuilder[] FailedRelatives
		{
			get
			{
				var result = new List<RecordBuilder>();
				foreach (var base_relative in FullFailedRelatives(Host))
				{
					var record = base_relative;
					record.AddKeyProperty(@"DNS Server Object", Path);
					result.Add(record);
				}

				return result.ToArray();
			}
		}

		public override string Name
		{
			get
			{
				return this.zoneName;
			}
		}

		public override string ClassName
		{
			get
			{
				return "MicrosoftDNS_Zone";
			}
		}

		public override string Path
		{
			get
			{
				return Funcs.Combine(this.dnsserver.Path, this.ContainerName);
			}
		}

		/// <summary>
		/// Starts from the base record, adds the zone name, then overlays the zone dictionary. A
		/// dictionary key that matches an existing property overwrites it. The detail query always
		/// asks for the Longhorn layout.
		/// </summary>
		public override RecordBuilder GetSnapshotRecord()
		{
			var result = base.GetSnapshotRecord();
			result[@"DNS Zone Name"] = this.containerName;
			if (!this.bStaticDataRetreived)
			{
				zoneData = QueryZone(ClientMajorVersion.Longhorn);
				this.bStaticDataRetreived = true;
			}
			foreach (var info in this.zoneData)
			{
				result[info.Key] = info.Value;
			}
			return result;
		}

		/// <summary>
		/// Opens an RPC handle to the host and asks for zones matching the flags. It then copies
		/// each native zone structure into a managed list. Both the handle and the returned buffer
		/// are released in the finally block, even when marshaling throws.
		/// </summary>
		internal static ICollection<DnssrvRpcZoneW2K> EnumZones(string host_name, ZoneRequestFilter flags)
		{
			var collectedZones = new List<DnssrvRpcZoneW2K>();
			IntPtr rpcHandle;
			int errorcode = DNS_Api.NativeMethods._ctor(host_name, out rpcHandle);
			if (errorcode != 0)
			{
				System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(errorcode);
			}
			IntPtr zones = IntPtr.Zero;
			try
			{
				errorcode = DNS_Api.NativeMethods.EnumZones(rpcHandle, host_name, flags, out zones);
				if (errorcode != 0)
				{
					System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(errorcode);
				}
				var list = (DnssrvRpcZoneListW2K) System.Runtime.InteropServices.Marshal.PtrToStructure(zones, typeof(DnssrvRpcZoneListW2K));
				// The zone pointer array starts one pointer width into the buffer, after the count
				// field and its padding. On 64-bit, zone 0's pointer is read at offset 8 and zone
				// 1's at offset 16.
				var offset = IntPtr.Size;
				for (var i = 0; i < list.dwZoneCount; i++)
				{
					var zoneptr = System.Runtime.InteropServices.Marshal.ReadIntPtr(zones, offset);
					var zone = (DnssrvRpcZoneW2K) System.Runtime.InteropServices.Marshal.PtrToStructure(zoneptr, typeof(DnssrvRpcZoneW2K));
					offset += IntPtr.Size;
					collectedZones.Add(zone);
				}

				return collectedZones;
			}
			finally
			{
				// A failed handle open throws before this try, so Finalizer runs only for a handle
				// that was actually opened.
				DNS_Api.NativeMethods.Finalizer(rpcHandle);
				if (zones != IntPtr.Zero)
				{
					System.Runtime.InteropServices.Marshal.FreeHGlobal(zones);
				}
			}
		}

		/// <summary>
		/// Fetches the zone info buffer, marshals it with the structure that matches the requested
		/// version, and flattens it through the matching PopulateZone overload. The buffer is freed
		/// once the dictionary has been built.
		/// </summary>
		private Dictionary<string, object> QueryZone(ClientMajorVersion version)
		{
			IntPtr dnsServerInformationPtr = IntPtr.Zero;
			try
			{
				IntPtr ptr = this.QueryZoneInfoPtr(this.rpcZone.pszZoneName, version);
				dnsServerInformationPtr = ptr;
				// Version 0 selects the older W2K layout. Any version other than 0 or Longhorn
				// throws ArgumentOutOfRangeException.
				if (version == 0)
				{
					var zone_data = (DnsRpcZoneInfoW2K) Marshal.PtrToStructure(dnsServerInformationPtr, typeof(DnsRpcZoneInfoW2K));
					var zone_result = zone_data;
					return this.PopulateZone(zone_result);
				}
				else if (version == ClientMajorVersion.Longhorn)
				{
					var zone_data = (DnsRpcZoneInfoLonghorn) Marshal.PtrToStructure(dnsServerInformationPtr, typeof(DnsRpcZoneInfoLonghorn));
					return this.PopulateZone(zone_data);
				}
				else
				{
					throw new ArgumentOutOfRangeException("version", version, null);
				}
			}
			finally
			{
				if (dnsServerInformationPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(dnsServerInformationPtr);
				}
			}
		}

		/// <summary>
		/// Opens a separate RPC handle for each call and chooses QueryZoneInfo or QueryZoneInfo2 by
		/// version. The handle is released before returning. The returned buffer belongs to the
		/// caller, and QueryZone frees it.
		/// </summary>
		private IntPtr QueryZoneInfoPtr(string zone, ClientMajorVersion version)
		{
			IntPtr rpc_handle;
			int errorcode = DNS_Api.NativeMethods._ctor(this.Host, out rpc_handle);
			if (errorcode != 0)
			{
				Marshal.ThrowExceptionForHR(errorcode);
			}
			IntPtr zoneInformationPointer = IntPtr.Zero;
			try
			{
				if (version == 0)
				{
					errorcode = DNS_Api.NativeMethods.QueryZoneInfo(rpc_handle, this.Host, zone, out zoneInformationPointer);
				}
				else if (version == ClientMajorVersion.Longhorn)
				{
					errorcode = DNS_Api.NativeMethods.QueryZoneInfo2(rpc_handle, this.Host, zone, out zoneInformationPointer);
				}
				else
				{
					throw new ArgumentOutOfRangeException("version", version, null);
				}
				if (errorcode != 0)
				{
					Marshal.ThrowExceptionForHR(errorcode);
				}
				return zoneInformationPointer;
			}
			finally
			{
				DNS_Api.NativeMethods.Finalizer(rpc_handle);
			}
		}

		/// <summary>
		/// W2K layout. A null scavenging-server pointer becomes an empty string; otherwise it is
		/// decoded through IP4_ARRAY. Flag integers pass through Convert.ToBoolean, so any nonzero
		/// value maps to true. AllowUpdate, SecureSecondaries and NotifyLevel stay numeric.
		/// </summary>
		private Dictionary<string, object> PopulateZone(DnsRpcZoneInfoW2K info)
		{
			object value_scavenge_servers;
			var result = new Dictionary<string, object>();
			if (info.aipScavengeServers == IntPtr.Zero)
			{
				value_scavenge_servers = string.Empty;
			}
			else
			{
				var x = IP4_ARRAY.GetIp(info.aipScavengeServers);
				value_scavenge_servers = x;
			}
			result["ScavengingServers"] = value_scavenge_servers;
			result["Type"] = info.dwZoneType;
			result["ReverseLookup"] = Convert.ToBoolean(info.fReverse);
			result["AllowUpdate"] = info.fAllowUpdate;
			result["Paused"] = Convert.ToBoolean(info.fPaused);
			result["Shutdown"] = Convert.ToBoolean(info.fShutdown);
			result["AutoCreated"] = Convert.ToBoolean(info.fAutoCreated);
			result["UseDatabase"] = Convert.ToBoolean(info.fUseDatabase);
			result["SecureSecondaries"] = info.fSecureSecondaries;
			result["NotifyLevel"] = info.fNotifyLevel;
			result["UseWins"] = Convert.ToBoolean(info.fUseWins);
			result["UseNbtStatForReverseLookup"] = Convert.ToBoolean(info.fUseNbstat);
			result["AgingEnabled"] = Convert.ToBoolean(info.fAging);
			result["NoRefreshInterval"] = info.dwNoRefreshInterval;
			result["RefreshInterval"] = info.dwRefreshInterval;
			result["AvailForScavengeTime"] = info.dwAvailForScavengeTime;
			result["ZoneFile"] = info.DataFile;
			return result;
		}

		/// <summary>
		/// Longhorn layout. Each of the five address-list pointers becomes an empty string when
		/// null, and otherwise an IPAddress array decoded by DnsAddrArray. The remaining fields
		/// follow the W2K overload, with forwarder settings and last-success timestamps added as
		/// raw values.
		/// </summary>
		private Dictionary<string, object> PopulateZone(DnsRpcZoneInfoLonghorn info)
		{
			object value_masters;
			object value_local_masters;
			object value_notifylist;
			object value_secondaries;
			object value_scavenge_servers;
			var result = new Dictionary<string, object>();
			if (info.aipScavengeServers == IntPtr.Zero)
			{
				value_scavenge_servers = string.Empty;
			}
			else
			{
				var x = DnsAddrArray.GetIp(info.aipScavengeServers);
				value_scavenge_servers = x;
			}
			result["ScavengingServers"] = value_scavenge_servers;
			if (info.aipMasters == IntPtr.Zero)
			{
				value_masters = string.Empty;
			}
			else
			{
				var x = DnsAddrArray.GetIp(info.aipMasters);
				value_masters = x;
			}
			result["Masters"] = value_masters;
			if (info.aipSecondaries == IntPtr.Zero)
			{
				value_secondaries = string.Empty;
			}
			else
			{
				var x = DnsAddrArray.GetIp(info.aipSecondaries);
				value_secondaries = x;
			}
			result["SecondaryServers"] = value_secondaries;
			if (info.aipNotify == IntPtr.Zero)
			{
				value_notifylist = string.Empty;
			}
			else
			{
				var x = DnsAddrArray.GetIp(info.aipNotify);
				value_notifylist = x;
			}
			// The notify address list is stored under the "AllowedList" key.
			result["AllowedList"] = value_notifylist;
			if (info.aipLocalMasters == IntPtr.Zero)
			{
				value_local_masters = string.Empty;
			}
			else
			{
				var x = DnsAddrArray.GetIp(info.aipLocalMasters);
				value_local_masters = x;
			}
			result["LocalMasters"] = value_local_masters;
			result["Type"] = info.dwZoneType;
			result["ReverseLookup"] = Convert.ToBoolean(info.fReverse);
			result["AllowUpdate"] = info.fAllowUpdate;
			result["Paused"] = Convert.ToBoolean(info.fPaused);
			result["Shutdown"] = Convert.ToBoolean(info.fShutdown);
			result["AutoCreated"] = Convert.ToBoolean(info.fAutoCreated);
			result["UseDatabase"] = Convert.ToBoolean(info.fUseDatabase);
			result["SecureSecondaries"] = info.fSecureSecondaries;
			result["NotifyLevel"] = info.fNotifyLevel;
			result["UseWins"] = Convert.ToBoolean(info.fUseWins);
			result["UseNbtStatForReverseLookup"] = Convert.ToBoolean(info.fUseNbstat);
			result["AgingEnabled"] = Convert.ToBoolean(info.fAging);
			result["NoRefreshInterval"] = info.dwNoRefreshInterval;
			result["RefreshInterval"] = info.dwRefreshInterval;
			result["AvailForScavengeTime"] = info.dwAvailForScavengeTime;
			result["ForwarderTimeout"] = info.dwForwarderTimeout;
			result["ForwarderSlave"] = Convert.ToBoolean(info.fForwarderSlave);
			result["LastSuccessSoaCheckTimestamp"] = info.dwLastSuccessfulSoaCheck;
			result["LastSuccessZoneXfrTimestamp"] = info.dwLastSuccessfulXfr;
			result["ZoneFile"] = info.DataFile;
			return result;
		}
	}
}
