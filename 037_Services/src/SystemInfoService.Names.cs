using System;
using System.Linq;
using Ellavan.ALE.DomainModel.Security;

sealed partial class SystemInfoService
{
    /// <summary>
    /// The NetBIOS name of the host's domain: the local one from the environment, a remote one
    /// from WMI.
    /// </summary>
    public string GetNetBiosName(string host, Credentials credentials)
    {
        if (NetworkExtensions2.IsCurrentHost(_environment, host))
            return Environment.UserDomainName;
        using (var query = _wmiManager.Query(host, credentials, WMITypes.OperatingSystem, "Win32_NTDomain"))
        {
            var queryObject = query.ExecuteForOne();
            return queryObject == null ? String.Empty : queryObject.GetValue<string>("DomainName");
        }
    }

    /// <summary>
    /// Finds the zone of this machine whose standard and daylight names match.
    /// </summary>
    private static bool TryParseWindowsTimeZoneByStandardName(string standardName, string daylightName, out TimeZoneInfo result)
    {
        result = TimeZoneInfo.GetSystemTimeZones()
            .FirstOrDefault(zone => zone.StandardName == standardName && zone.DaylightName == daylightName);
        return result != null;
    }
}
