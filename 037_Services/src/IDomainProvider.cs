using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Services;

/// <summary>
/// Typed factory; domains it creates are released through IReleasableFactory.
/// </summary>
public interface IDomainProvider : IReleasableFactory
{
    IDomain GetDomain(string domainName, Credentials credentials);
}
