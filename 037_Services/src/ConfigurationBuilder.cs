/*
 * Builds the configuration record for a machine from its name or address, or for a phone from a
 * log record. The first GetConfiguration overload finds the OS version and derives the platform
 * with Computer.GetPlatformName, then passes both to the second overload. The second overload
 * returns a PhoneConfiguration for Native and NativeLegacy platforms and a CommonConfiguration for
 * every other platform. The log-record overload names the phone after its device ID and fills its
 * device fields from the owner's directory entry. The listed directory errors from these lookups
 * are logged and leave default or empty values instead of failing the call.
 */
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.Network.Configurations;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Runtime.InteropServices;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Network.Configurations;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Services.ActiveDirectory.Queries;
using Ellavan.ALE.Services.API.Queries;

internal sealed class ConfigurationBuilder : IConfigurationProvider
{
    private readonly IUserManager _userManager;

    private readonly IEnvironment _environment;

    private readonly IDomainInfoProvider _networkScanner;

    private readonly IActiveDirectoryManager _adService;

    private readonly IPrincipalContextProvider _principalContextProvider;

    private readonly ISettings _settings;

    public ConfigurationBuilder(IUserManager userManager, IEnvironment host, IDomainInfoProvider networkScanner, IActiveDirectoryManager adService, IPrincipalContextProvider principalContextProvider, ISettings settings)
    {
        _userManager = userManager;
        _environment = host;
        _networkScanner = networkScanner;
        _adService = adService;
        _principalContextProvider = principalContextProvider;
        _settings = settings;
    }

    public CommonConfiguration GetConfiguration(string nameOrAddress, IEnumerable<System.Net.IPAddress> ipAddresses, Credentials credentials)
    {
        // This can be an empty string, for instance for an IP address when SkipUnknownIPs is set,
        // and it is passed on unchanged.
        var osVersion = GetOSVersion(nameOrAddress, credentials);
        var platform = Computer.GetPlatformName(osVersion);
        return GetConfiguration(nameOrAddress, ipAddresses, platform, osVersion);
    }

    public CommonConfiguration GetConfiguration(string nameOrAddress, IEnumerable<System.Net.IPAddress> ipAddresses, PlatformName installedPlatform, string osVersion)
    {
        switch (installedPlatform)
        {
            case PlatformName.Native:
            case PlatformName.NativeLegacy:
                // The third constructor argument is an empty string here, while the log-record
                // overload passes the device ID.
                return new PhoneConfiguration(nameOrAddress, ipAddresses, string.Empty) { Platform = installedPlatform, OSVersion = osVersion, Role = ComputerRole.Phone };

            default:
                // All platforms other than the two native ones go here, and so does the current
                // host.
                return GetUnixConfiguration(nameOrAddress, ipAddresses, installedPlatform, osVersion);
        }
    }

    public PhoneConfiguration GetConfiguration(IISLogRecord log, Credentials credentials)
    {
        // The device ID becomes both the configuration name and its third constructor argument, so
        // an empty ID is rejected before anything is built.
        if (string.IsNullOrEmpty(log.UriQuery.DeviceId))
            throw new ArgumentException("Cannot create phone configuration - device ID is empty");

        var result = new PhoneConfiguration(log.UriQuery.DeviceId, new[] { log.Address }, log.UriQuery.DeviceId)
        {
            Platform = log.Platform,
            OSVersion = log.OSVersion,
            Role = ComputerRole.Phone
        };

        // When the directory entry is found, this replaces the OSVersion taken from the log, even
        // with an empty string if that attribute is missing.
        GetPhoneProperties(log.User, result, credentials);

        return result;
    }

    private string GetOSVersion(string nameOrAddress, Credentials credentials)
    {
        Logger.Debug("Getting OS version for machine " + nameOrAddress + "...");
        string osVersion = string.Empty;
        // IP addresses get no directory fallback, and when SkipUnknownIPs is set they get an empty
        // version without any network call.
        if (Computer.IsIpAddress(nameOrAddress))
        {
            if (!_settings.SkipUnknownIPs)
                osVersion = _networkScanner.GetOSVersion(nameOrAddress, credentials);
        }
        else 
        {
            osVersion = _networkScanner.GetOSVersion(nameOrAddress, credentials);
            // Only host names reach the directory lookup, because it needs a domain name taken
            // from the name.
            if (string.IsNullOrEmpty(osVersion))
                osVersion = GetOSVersionFromDNS(nameOrAddress, credentials);
        }

        Logger.Debug("OS version for machine " + nameOrAddress + " is " + osVersion);
        return osVersion;
    }

    private static string GetStringProperty(DirectoryEntry computerEntry, string propertyName)
    {
        object value = GetProperty<object>(computerEntry, propertyName);
        // A missing value becomes an empty string, but the log shows <null> so that the two cases
        // can be told apart.
        string result = value == null ? string.Empty : value.ToString();

        Logger.Debug("Property " + propertyName + " has value '" + (value == null ? "<null>" : result) + "'");
        return result;
    }

    private static T GetProperty<T>(DirectoryEntry computerEntry, string propertyName)
        where T : class
    {
        // If the stored value is not of type T, the 'as' cast yields null, so a type mismatch
        // looks the same as a missing property.
        object obj = computerEntry.Properties[propertyName]?.Value;
        if (obj != null)
            return obj as T;

        return null;
    }

    private static void CheckFeatureEntry(DirectoryEntry secondLevelFeatureEntry, string requiredFeatureName)
    {
        // A missing child entry becomes a ServiceException, which GetPhoneProperties catches and
        // logs.
        if (secondLevelFeatureEntry == null)
            throw new ServiceException("No " + requiredFeatureName + " feature");
    }

    private string GetOSVersionFromDNS(string name, Credentials credentials)
    {
        string result = string.Empty;
        string domainName = NetworkExtensions.GetDomainName(name);
        // A name with no domain part returns an empty string without querying the directory.
        if (string.IsNullOrEmpty(domainName))
            return string.Empty;

        try
        {
            string netbiosName = NetworkExtensions.GetNetbiosName(name);
            // The search base puts the whole domain name into one DC component, so a domainName of
            // "corp" gives "CN=Computers,DC=corp".
            using (var query = _adService.Query("CN=Computers,DC=" + domainName, credentials))
            {
                var criteria = query.Clause.And(Criteria.Equals("objectClass", "computer")).And(Criteria.Equals("dnsHostName", netbiosName));
                var activeDirectoryEntry = criteria.ExecuteForOne();
                if (activeDirectoryEntry != null)
                    return activeDirectoryEntry.GetValue<string>("operatingSystemVersion") ?? string.Empty;
            }
        }
        catch (ServiceException ex)
        {
            Logger.Debug(ex.ToString());
        }

        return result;
    }

    private void GetPhoneProperties(User deviceOwner, PhoneConfiguration deviceConfiguration, Credentials credentials)
    {
        // The scope is declared outside the try so that the finally block can dispose it even if a
        // later step throws.
        IDisposable userEntryScope = null;
        try
        {
            var domainEntry = (DirectoryEntry)_userManager.GetUserEntry(deviceOwner, credentials, out userEntryScope);

            // The lookup goes down two levels: from the owner's entry to a child named
            // DEVICEAUTHINFRA, then to a child named after the device ID.
            var authenticationType = domainEntry.Children.OfType<DirectoryEntry>()
                .FirstOrDefault(de => de.Name.Match("DEVICEAUTHINFRA"));

            CheckFeatureEntry(authenticationType, "DEVICEAUTHINFRA");

            DirectoryEntry activeDirectoryEntry =
                authenticationType.Children.OfType<DirectoryEntry>()
                    .FirstOrDefault(x => x.Name.Match(deviceConfiguration.DeviceId));

            CheckFeatureEntry(activeDirectoryEntry, deviceConfiguration.DeviceId);

            // Each attribute is read on its own, and any missing one is stored as an empty string.
            deviceConfiguration.IMEI = GetStringProperty(activeDirectoryEntry, "msDRM-IdentityCertificate");
            deviceConfiguration.OSVersion = GetStringProperty(activeDirectoryEntry, "msDRM-OSVersion");
            deviceConfiguration.PhoneNumber = GetStringProperty(activeDirectoryEntry, "msDRM-PhoneNumber");
            deviceConfiguration.FriendlyName = GetStringProperty(activeDirectoryEntry, "msDRM-FriendlyName");
            deviceConfiguration.MobileOperator = GetStringProperty(activeDirectoryEntry, "msDRM-MobileOperator");
            deviceConfiguration.DeviceModel = GetStringProperty(activeDirectoryEntry, "msDRM-DeviceModel");
            deviceConfiguration.DeviceType = GetStringProperty(activeDirectoryEntry, "msDRM-DeviceType");
        }
        catch (Exception ex) when (ex is COMException || ex is ActiveDirectoryServerDownException || ex is ActiveDirectoryOperationException || ex is ActiveDirectoryObjectNotFoundException || ex is ServiceException)
        {
            // We will ignore these exceptions as this means that there is no External Devices support on the server.
            Logger.Debug(ex.ToString());
        }
        finally
        {
            if (userEntryScope != null)
                userEntryScope.Dispose();
        }
    }

    private CommonConfiguration GetUnixConfiguration(string nameOrAddress, IEnumerable<System.Net.IPAddress> ipAddresses, PlatformName platform, string osversion)
    {
        var skipFromReplication = NetworkExtensions2.IsCurrentHost(_environment, nameOrAddress);

        // For the current host, the passed addresses are ignored and the host's own addresses are
        // used after filtering.
        var itemIpAddresses = skipFromReplication ? NetworkExtensions2.FilterUsableAddresses(_environment.AddressList) : ipAddresses;

        // Sorting by AddressFamily puts IPv4 (InterNetwork, 2) before IPv6 (InterNetworkV6, 23),
        // and the stable sort keeps the input order within each family.
        var configuration = new CommonConfiguration(nameOrAddress, itemIpAddresses.OrderBy(x => x.AddressFamily).ToList())
        {
            Platform = platform,
            OSVersion = osversion
        };

        // Other machines keep the default Role.
        if (skipFromReplication)
            configuration.Role = ComputerRole.NetworkScanner;

        return configuration;
    }
}
