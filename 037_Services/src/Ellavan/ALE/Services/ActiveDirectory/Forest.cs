/*
 * Keeps one forest's computers in a shared cache and answers lookups by name, by IP address and by
 * IIS log record, resolving through DNS and Active Directory on a cache miss. Lookups check the
 * cache under a lock first. On a miss, they resolve a host entry, then either merge it into a
 * matching cached Computer or build and cache a new one. Every configuration is created through
 * CreateConfiguration, which adds the Exchange role when the host name is in the lazily loaded
 * list of Exchange servers. Domain controllers are loaded from Active Directory in one batch and
 * tagged with the DC role, plus the PDC role for the PDC role owner.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Net;
using System.Threading;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Network.Configurations;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.ActiveDirectory.Queries;
using Ellavan.ALE.Services.ActiveDirectory.Resources;
using Ellavan.ALE.Services.Network;
using Ellavan.ALE.Services.Network.Configurations;

namespace Ellavan.ALE.Services.ActiveDirectory
{
    internal class Forest : IForest, IComputerProvider
    {
        /// <summary>
        /// Guards _computersCache and the Computer objects inside it; reads take a read lock, and
        /// checks that may add or change entries take the upgradeable lock and upgrade to write
        /// only for the change.
        /// </summary>
        private readonly ReaderWriterLockSlim _cacheLock = new ReaderWriterLockSlim();
        private readonly ProbeRequest _forestInfo;
        private readonly IConfigurationProvider _configCreator;
        private readonly INetworkManager _networkManager;
        /// <summary>
        /// Shared across all lookups and only ever appended to; entries are updated in place
        /// through UpdateConfiguration rather than replaced.
        /// </summary>
        private readonly List<Computer> _computersCache;
        private readonly IPrincipalContextProvider _adService;
        private readonly IActiveDirectoryManager _adManager;
        /// <summary>
        /// Filled on first use by one thread thanks to ExecutionAndPublication; the forest is
        /// queried at most once, and with this mode an exception from the first query is cached and
        /// rethrown on later reads too.
        /// </summary>
        private Lazy<string[]> _exchangeServers;

        public Forest(ProbeRequest forestInfo, Credentials credentials, IConfigurationProvider configCreator, INetworkManager networkManager, IPrincipalContextProvider adService, IActiveDirectoryManager adManager)
        {
            Credentials = credentials;
            _forestInfo = forestInfo;
            _configCreator = configCreator;
            _networkManager = networkManager;
            _computersCache = new List<Computer>();
            _adService = adService;
            _adManager = adManager;
            _exchangeServers = new Lazy<string[]>(() => GetExchangeServersInternal(), LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public Credentials Credentials { get; }

        /// <summary>
        /// Asks the principal context provider for the object GUID, using the probe request's host,
        /// the second context value and this forest's credentials.
        /// </summary>
        public Guid GetId() =>
            _adService.GetObjectGuid(_forestInfo.GetHost(), _forestInfo.GetContext().GetSecondValue(), Credentials);

        /// <summary>
        /// Select is deferred, so each enumeration resolves every name again through
        /// GetComputerByName, though later passes are normally served from the cache.
        /// </summary>
        public IEnumerable<Computer> GetExchangeServers() =>
            GetExchangeServerNames().Select(GetComputerByName);

        /// <summary>
        /// Returns every cached computer that has the DomainController role whenever at least one
        /// exists, whatever domainName is passed; only an empty result triggers the Active
        /// Directory query.
        /// </summary>
        public IEnumerable<Computer> GetDomainControllers(string domainName)
        {
            // The upgradeable lock keeps a second caller from also finding no DCs and loading them
            // again, while plain readers can still proceed.
            using (_cacheLock.EnterUpgrade())
            {
                var computers = _computersCache.Where(r => (r.Role & ComputerRole.DomainController) == ComputerRole.DomainController).ToList();
                if (computers.HasItems())
                {
                    return computers;
                }

                using (_cacheLock.EnterWrite())
                {
                    return CacheAndGetDomainControllers(domainName);
                }
            }
        }

        public Computer GetComputerByName(string computerName)
        {
            // The cache check and the DNS resolution are done separately, so the read lock is not
            // held during network calls.
            Logger.Debug($"Searching computer {computerName} using its machine name");

            using (_cacheLock.EnterRead())
            {
                if (ComputerLookup.TryFindByName(_computersCache, computerName, out var computer))
                {
                    return computer;
                }
            }

            // Two threads can both miss here and resolve the same name; GetComputerByHostEntry
            // searches the cache again under the upgradeable lock, so the second thread merges
            // into the first one's entry instead of adding a duplicate.
            var hostEntry = GetHostEntry(computerName);
            return GetComputerByHostEntry(hostEntry.HostName, new HashSet<IPAddress>(hostEntry.AddressList));
        }

        public Computer GetComputerByIP(IPAddress ipAddress)
        {
            Logger.Debug($"Searching computer by ipAddress({ipAddress})");
            // The address goes through UnmapIPv4 before both the cache lookup and the reverse
            // lookup, so both see the same form of the address.
            ipAddress = ipAddress.UnmapIPv4();
            using (_cacheLock.EnterRead())
            {
                if (ComputerLookup.TryFindByAddress(_computersCache, ipAddress, out var computer))
                {
                    return computer;
                }
            }

            var hostEntry = GetHostEntry(ipAddress);
            return GetComputerByHostEntry(hostEntry.HostName, new HashSet<IPAddress>(hostEntry.AddressList));
        }

        public Computer GetComputerByIISLogRecord(IISLogRecord record)
        {
            // A non-empty DeviceId picks the phone path: the computer is created or matched by
            // device configuration instead of by reverse DNS of the client address.
            var isDeviceIdValid = !string.IsNullOrEmpty(record.UriQuery.DeviceId);
            var ipAddress = record.Address.UnmapIPv4();
            Logger.Debug(
                $"Searching computer by ipAddress {ipAddress} and deviceId [{(isDeviceIdValid ? record.UriQuery.DeviceId : "NA")}]");

            // Held for the whole method so the lookup and any creation or update happen as one
            // step; each mutation upgrades to write only around the actual change.
            using (_cacheLock.EnterUpgrade())
            {
                Computer computer;
                if (!ComputerLookup.TryFindByIisRecord(_computersCache, record, out computer))
                {
                    computer = isDeviceIdValid
                        ? CreateComputerByIISRecordDeviceId(record)
                        : CreateComputerByIISRecordIPAddress(ipAddress, record);
                }
                else if (isDeviceIdValid)
                {
                    // The as-cast gives null when the cached computer has a non-phone
                    // configuration; that computer is then switched to a phone configuration built
                    // from this record.
                    var configuration = computer.ReadConfiguration() as PhoneConfiguration;

                    if (configuration == null)
                    {
                        var newConfiguration = _configCreator.GetConfiguration(record, Credentials);
                        // Carries the computer's known addresses over to the new configuration, so
                        // switching to a phone configuration does not lose addresses.
                        computer.Addresses.ForEach(r => newConfiguration.AddAddress(r));
                        using (_cacheLock.EnterWrite())
                        {
                            computer.UpdateConfiguration(newConfiguration);
                        }
                    }
                    else if (configuration.DeviceId.IsEqual(record.UriQuery.DeviceId))
                    {
                        using (_cacheLock.EnterWrite())
                        {
                            configuration.AddAddress(ipAddress);
                        }
                    }
                }

                return computer;
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply the Exchange server list differently; runs at most
        /// once, through the Lazy in _exchangeServers.
        /// </summary>
        protected virtual string[] GetExchangeServersInternal()
        {
            Logger.Debug($"Searching Exchange servers installed on the domain");
            var settings = _forestInfo.GetContext();

            var servers = new List<string>();
            try
            {
                // The search base is the Microsoft Exchange services container under the
                // configuration partition, built from the probe host and the first context value.
                using (var query = _adManager.Query(
                           "CN=Microsoft Exchange,CN=Services,CN=Configuration," + _forestInfo.GetHost() + "," + settings.GetFirstValue(),
                           Credentials))
                {
                    foreach (var entry in query.Clause
                                 .And(Criteria.Equals("objectClass", "msExchExchangeServerLink" + settings.GetFourthValue()))
                                 .And(Criteria.Equals("objectType", "serviceConnectionPoint"))
                                 .Execute())
                    {
                        var serverName = GetServerName(entry);
                        if (!string.IsNullOrEmpty(serverName))
                        {
                            Logger.Debug($"Found an exchange server {serverName}");
                            servers.Add(serverName);
                        }
                    }
                }
            }
            catch (ServiceException ex)
            {
                // Directory failures come back as a ServiceException with this method's own
                // message, keeping the original as the inner exception.
                throw new ServiceException(ErrorMessages.GetResourceString16(), ex);
            }

            // Entries without a usable name are skipped, so the array can be shorter than the
            // number of directory entries matched.
            return servers.ToArray();
        }

        /// <summary>
        /// Appends without locking; every caller in this class already holds the write lock, which
        /// List&lt;T&gt; needs because it is not safe for concurrent writers.
        /// </summary>
        protected void CacheComputer(Computer computer)
        {
            // At most one computer in the cache may count as local; adding a second local one
            // throws ArgumentException and leaves the cache unchanged.
            if (computer.IsLocal() && _computersCache.Any(r => r.IsLocal()))
            {
                throw new ArgumentException(Messages.This_is_a_second_local_computer);
            }

            Logger.Debug($"Adding {computer.GetLogName()} to cache");
            _computersCache.Add(computer);
        }

        private static string SelectCorrectHostName(string hostName1, string hostName2)
        {
            if (hostName1.IsEqual(hostName2) || IPAddress.TryParse(hostName2, out _))
            {
                return hostName1;
            }

            return IPAddress.TryParse(hostName1, out _) || hostName1.Length <= hostName2.Length
                ? hostName2
                : hostName1;
        }

        /// <summary>
        /// Takes the first targetName value that starts with "ncacn_ip_tcp:" and keeps the text
        /// after its last colon, so "ncacn_ip_tcp:exch01.corp.local" becomes "exch01.corp.local".
        /// If no such value yields a name, it falls back to the hostName attribute, which may
        /// itself be null.
        /// </summary>
        private static string GetServerName(IQueryObject entry)
        {
            string serverName = null;
            var targetName = entry.GetValue<string[]>("targetName");
            if (targetName != null)
            {
                char[] delimiter = { ':' };
                var tcpConnections = targetName.Where(r => r.Match(@"^ncacn_ip_tcp:.*")).ToArray();
                foreach (var connection in tcpConnections)
                {
                    serverName = connection.Split(delimiter, StringSplitOptions.RemoveEmptyEntries).Last();
                    // Only the first TCP binding is used, even when several are present.
                    break;
                }
            }

            if (string.IsNullOrEmpty(serverName))
            {
                serverName = entry.GetValue<string>("hostName");
            }

            return serverName;
        }

        /// <summary>
        /// The whole configuration, including the device identity, comes from the IIS record
        /// through the configuration provider; no DNS lookup is done here.
        /// </summary>
        private Computer CreateComputerByIISRecordDeviceId(IISLogRecord record)
        {
            var computer = new Computer(_configCreator.GetConfiguration(record, Credentials));
            using (_cacheLock.EnterWrite())
            {
                {
                    CacheComputer(computer);
                }
            }

            return computer;
        }

        private Computer CreateComputerByIISRecordIPAddress(IPAddress ipAddress, IISLogRecord record)
        {
            // The host name starts as the reverse-lookup result and may later be replaced by a
            // cached computer's name, or by the bare IP when no cached computer fits.
            var computerHostName = string.Empty;
            var hostEntry = GetHostEntry(ipAddress);
            computerHostName = hostEntry.HostName;
            var hosts = new HashSet<IPAddress>(hostEntry.AddressList);

            // An entry holding only this address, named after that same address, is what
            // GetHostEntry returns when reverse lookup fails. Such an entry carries no information
            // to match on, so cache matching is skipped and a fresh computer is created.
            var computers = hostEntry.AddressList.Length == 1 &&
                            hostEntry.AddressList.Contains(ipAddress) &&
                            hostEntry.HostName == ipAddress.ToString()
                ? new List<Computer>()
                : ComputerLookup.GetComputersMatching(_computersCache, computerHostName, hosts).ToList();
            if (computers.HasItems())
            {
                // A match is accepted only if its platform equals the record's platform or is
                // still Unknown; this keeps, for example, a phone and a PC behind one address from
                // being merged.
                var computer = computers.FirstOrDefault(r => r.Platform == record.Platform || r.Platform == PlatformName.Unknown);
                if (computer != null)
                {
                    computerHostName = SelectCorrectHostName(computer.HostName, computerHostName);
                    var updatedConfiguration = CreateConfiguration(
                        computerHostName,
                        hosts,
                        record.Platform,
                        record.OSVersion);

                    // The rebuilt configuration would otherwise lose roles the cached computer
                    // already had, such as DomainController or Exchange.
                    updatedConfiguration.AddRole(computer.Role);

                    using (_cacheLock.EnterWrite())
                    {
                        computer.UpdateConfiguration(updatedConfiguration);
                    }

                    return computer;
                }
                else
                {
                    // Matches existed but all were on another platform, so the new computer is
                    // identified by the bare IP alone, keeping it apart from the name the other
                    // computer already uses.
                    computerHostName = ipAddress.ToString();
                    hosts = new HashSet<IPAddress> { ipAddress };
                }
            }

            var configuration = CreateConfiguration(
                computerHostName,
                hosts,
                record.Platform,
                record.OSVersion);
            configuration.AddRole(ComputerRole.Computer);

            var newComputer = new Computer(configuration);

            using (_cacheLock.EnterWrite())
            {
                {
                    CacheComputer(newComputer);
                }
            }

            return newComputer;
        }

        /// <summary>
        /// Called only under the write lock, so the computers it adds through CacheComputer are
        /// appended safely.
        /// </summary>
        private IEnumerable<Computer> CacheAndGetDomainControllers(string domainName)
        {
            Logger.Debug($"Searching domain controllers of the {domainName} domain");
            try
            {
                using (var domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(_adService.GetDirectoryContext(domainName, Credentials,
                    DirectoryContextType.Domain)))
                {
                    var dcs = domain.DomainControllers.Cast<DomainController>().ToList();
                    var pdcName = domain.PdcRoleOwner.Name;
                    var computers = CreateDCs(pdcName, dcs);
                    // An empty result is treated as a failure; the ServiceException thrown here is
                    // not one of the filtered directory types, so it passes through the catch
                    // below unchanged.
                    if (!computers.Any())
                    {
                        throw new ServiceException(ErrorMessages.GetResourceString45().AsFormat(domainName));
                    }

                    // Computers are cached only after the whole list is built, so a failure
                    // partway leaves no partial set of DCs in the cache.
                    computers.ForEach(dc => CacheComputer(dc));
                    return computers;
                }
            }
            catch (Exception ex) when (
                ex is ActiveDirectoryServerDownException ||
                ex is ActiveDirectoryObjectNotFoundException ||
                ex is ActiveDirectoryOperationException)
            {
                throw new ServiceException(ErrorMessages.GetResourceString45().AsFormat(domainName), ex);
            }
        }

        /// <summary>
        /// Builds one Computer per controller, marking as PDC the one whose name exactly equals
        /// pdcName.
        /// </summary>
        private IEnumerable<Computer> CreateDCs(string pdcName, IEnumerable<DomainController> dcs)
        {
            Logger.Debug($"Preparing domain controllers");
            var computers = new List<Computer>();
            foreach (DomainController controller in dcs)
            {
                // Kept outside the try so the catch can still add a name-only computer when a
                // later step fails.
                var computerHostName = string.Empty;
                var role = ComputerRole.DomainController;
                try
                {
                    computerHostName = controller.Name;
                    Logger.Debug($"Capturing DC {computerHostName}");
                    if (computerHostName == pdcName)
                    {
                        role = ComputerRole.DomainController | ComputerRole.PDC;
                    }

                    // Reading the controller's IP address and OS version can contact the network
                    // or the directory, which is why this block catches socket and directory
                    // exceptions.
                    var configuration = CreateConfiguration(
                        computerHostName,
                        new[] { IPAddress.Parse(controller.IPAddress) },
                        PlatformName.Windows,
                        controller.OSVersion);
                    configuration.AddRole(role);
                    var computer = new Computer(configuration);
                    computers.Add(computer);
                }
                catch (Exception ex) when (
                    ex is System.Net.Sockets.SocketException ||
                    ex is ActiveDirectoryServerDownException ||
                    ex is ActiveDirectoryObjectNotFoundException ||
                    ex is ActiveDirectoryOperationException)
                {
                    Logger.Debug(ex.ToString());
                    if (!string.IsNullOrEmpty(computerHostName))
                    {
                        // If the name was read but a later step failed, the DC is still listed, by
                        // name only, on the Windows platform with its role. A controller whose
                        // name could not be read is dropped.
                        computers.Add(new Computer(computerHostName, PlatformName.Windows, role));
                    }
                }
            }

            return computers;
        }

        /// <summary>
        /// addressList is changed in place: the cached computer's addresses are merged into it
        /// before the configuration is rebuilt. Callers pass a newly built set, so nothing else
        /// sees that change.
        /// </summary>
        private Computer GetComputerByHostEntry(string hostName, HashSet<IPAddress> addressList)
        {
            Computer computer;
            using (_cacheLock.EnterUpgrade())
            {
                // The cache is searched again here because the caller's earlier check ran under a
                // lock that has since been released.
                computer = ComputerLookup.FindComputer(_computersCache, hostName, addressList);
                if (computer != null)
                {
                    computer.Addresses.ForEach(r => addressList.Add(r));
                    hostName = SelectCorrectHostName(computer.HostName, hostName);
                    // A known platform and OS version are kept; an Unknown platform gets the plain
                    // configuration, which the provider builds with the forest credentials.
                    var updatedConfiguration = computer.Platform != PlatformName.Unknown
                        ? CreateConfiguration(hostName, addressList, computer.Platform, computer.OSVersion)
                        : CreateConfiguration(hostName, addressList);
                    updatedConfiguration.AddRole(computer.Role);
                    using (_cacheLock.EnterWrite())
                    {
                        computer.UpdateConfiguration(updatedConfiguration);
                    }
                }
                else
                {
                    var configuration = CreateConfiguration(hostName, addressList);
                    configuration.AddRole(ComputerRole.Computer);
                    computer = new Computer(configuration);
                    using (_cacheLock.EnterWrite())
                    {
                        CacheComputer(computer);
                    }
                }
            }

            return computer;
        }

        /// <summary>
        /// Both overloads route through UpdateRolesIfRequired, so the first configuration created
        /// in a forest triggers the Exchange query.
        /// </summary>
        private CommonConfiguration CreateConfiguration(string hostName, IEnumerable<IPAddress> addresses)
        {
            var configuration = _configCreator.GetConfiguration(hostName, addresses, Credentials);
            UpdateRolesIfRequired(hostName, configuration);
            return configuration;
        }

        private CommonConfiguration CreateConfiguration(string hostName, IEnumerable<IPAddress> addresses, PlatformName platformName, string osVersion)
        {
            var configuration = _configCreator.GetConfiguration(hostName, addresses, platformName, osVersion);
            UpdateRolesIfRequired(hostName, configuration);
            return configuration;
        }

        private void UpdateRolesIfRequired(string hostName, CommonConfiguration configuration)
        {
            // The check is against the list's entries, which are names as found in the directory;
            // a short host name matches only if the server was listed under that same form.
            if (GetExchangeServerNames().Any(r => r.IsEqual(hostName)))
            {
                configuration.AddRole(ComputerRole.Exchange);
            }
        }

        private IEnumerable<string> GetExchangeServerNames() => _exchangeServers.Value;

        /// <summary>
        /// Reverse-resolves the address, and qualifies the result with the forest's domain names
        /// when it is neither an IP nor a recognised host name. It also makes sure the queried
        /// address is in the returned list.
        /// </summary>
        private IPHostEntry GetHostEntry(IPAddress ipAddress)
        {
            IPHostEntry hostEntry;
            try
            {
                hostEntry = _networkManager.GetHostEntry(ipAddress.ToString());

                if (!Computer.IsIpAddress(hostEntry.HostName) && !Computer.IsHostName(hostEntry.HostName))
                {
                    var domainMachineIp = FindHostEntryInDomains(hostEntry.HostName);
                    if (domainMachineIp != null)
                    {
                        var addresses = new HashSet<IPAddress>(hostEntry.AddressList);
                        // The addresses from both lookups are joined through a set, so an address
                        // found by both appears once.
                        domainMachineIp.AddressList.ForEach(r => addresses.Add(r));

                        hostEntry = new IPHostEntry
                        {
                            HostName = domainMachineIp.HostName,
                            AddressList = addresses.ToArray()
                        };
                    }
                }

                // A reverse lookup may return addresses that leave out the one asked about; adding
                // it keeps later cache matches on this address working.
                if (!hostEntry.AddressList.Contains(ipAddress))
                {
                    var addresses = new HashSet<IPAddress>(hostEntry.AddressList);
                    addresses.Add(ipAddress);
                    hostEntry = new IPHostEntry
                    {
                        HostName = hostEntry.HostName,
                        AddressList = addresses.ToArray()
                    };
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // Resolution failure is not fatal: a warning is logged and an entry named by the
                // IP itself is returned. CreateComputerByIISRecordIPAddress relies on this shape
                // to recognise that nothing was resolved.
                Logger.Warning(string.Format(Messages.NoticeCurrentIPPleaseReportToEllavan, ipAddress, ex.Message));
                return new IPHostEntry
                {
                    HostName = ipAddress.ToString(),
                    AddressList = new[] { ipAddress }
                };
            }
            return hostEntry;
        }

        /// <summary>
        /// Unlike the address overload, this one does not catch SocketException, so a name that
        /// cannot be resolved makes the lookup by name throw.
        /// </summary>
        private IPHostEntry GetHostEntry(string computerName)
        {
            IPHostEntry hostEntry;
            if (Computer.IsHostName(computerName))
            {
                hostEntry = _networkManager.ResolveHostEntry(computerName);
            }
            else
            {
                // A name that is not already a recognised host name is first tried against each
                // forest domain, and resolved as given only if no domain-qualified form resolves.
                hostEntry = FindHostEntryInDomains(computerName);
                if (hostEntry == null)
                {
                    hostEntry = _networkManager.ResolveHostEntry(computerName);
                }
            }

            return hostEntry;
        }

        /// <summary>
        /// Returns the entry for the first domain, in GetNames order, whose qualified name
        /// resolves; a domain that fails is skipped silently, and null means none resolved.
        /// </summary>
        private IPHostEntry FindHostEntryInDomains(string computerName)
        {
            IPHostEntry hostEntry = null;
            foreach (var domain in _forestInfo.GetNames())
            {
                try
                {
                    hostEntry = _networkManager.GetHostEntry(Computer.MakeHostName(domain, computerName));
                    break;
                }
                catch (System.Net.Sockets.SocketException) { }
            }

            return hostEntry;
        }
    }
}
