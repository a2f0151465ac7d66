/*
 * Implements the host-management contract by passing each call, with its arguments unchanged, to
 * the Channel supplied by a base class built from configuration.
 */
using Ellavan.Spa.Services.Interfaces.HostManagement;

internal sealed class HostManagementClient : Ellavan.Spa.Common.Services.ClientBaseEx<IHostManagement>, IHostManagement
{
    public HostManagementClient(System.Configuration.Configuration configuration) : base(configuration)
    {
    }

    public void ForceCollectSit(string impersonationLogin, string impersonationPassword)
    {
        Channel.ForceCollectSit(impersonationLogin, impersonationPassword);
    }
}
