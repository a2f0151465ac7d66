/*
 * Each lookup takes a name and credentials and returns a time zone, OS version, domain name or
 * NetBIOS name.
 */
using System;
using Ellavan.ALE.DomainModel.Security;

internal interface IDomainInfoProvider
{
    TimeZoneInfo GetTimeZone(string name, Credentials credentials);

    string GetOSVersion(string name, Credentials credentials);

    string GetDomainName(string name, Credentials credentials);

    string GetNetBiosName(string name, Credentials credentials);
}
