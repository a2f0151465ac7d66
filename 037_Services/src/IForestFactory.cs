/*
 * Releasable factory that creates a forest object from a probe request and credentials.
 */
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Services;

internal interface IForestFactory : IReleasableFactory
{
    IForest Create(ProbeRequest forestInfo, Credentials credentials);
}
