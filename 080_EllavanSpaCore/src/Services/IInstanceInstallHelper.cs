/*
 * Creates an instance configuration and installs, starts and queries the Windows service for the
 * instance, including its ServiceControllerStatus.
 */
using System.ServiceProcess;
using Ellavan.Spa.Core.Configurations;

namespace Ellavan.Spa.Core.Services
{
    public interface IInstanceInstallHelper
    {
        IManagedObjectConfiguration CreateConfiguration();

        void InstallService();
        void StartService();
        bool IsServiceInstalled();
        bool IsServiceStarted();
        ServiceControllerStatus GetServiceStatus();
    }
}
