/*
 * Builds configurations. A common configuration for a host and its addresses comes either from a
 * credentialed lookup or from a known platform and version. A phone configuration is built from an
 * IIS log record and credentials.
 */
using System.Collections.Generic;
using System.Net;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Network.Configurations;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Services.Network.Configurations;

internal interface IConfigurationProvider
{
    CommonConfiguration GetConfiguration(string hostName, IEnumerable<IPAddress> addresses, Credentials credentials);

    CommonConfiguration GetConfiguration(string hostName, IEnumerable<IPAddress> addresses, PlatformName platform, string version);

    PhoneConfiguration GetConfiguration(IISLogRecord logRecord, Credentials credentials);
}
