using System;
using System.Collections.Generic;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;

namespace Ellavan.ALE.DomainModel.ActiveDirectory
{
    /// <summary>
    /// Лес Active Directory, которому принадлежит домен.
    /// </summary>
    public interface IForest
    {
        Credentials Credentials { get; }

        Guid GetId();

        IEnumerable<Computer> GetExchangeServers();

        IEnumerable<Computer> GetDomainControllers(string domainName);
    }
}
