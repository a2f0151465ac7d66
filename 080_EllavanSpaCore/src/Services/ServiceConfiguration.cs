/*
 * Shared service constants: a host-config mutex name string, plus start and stop timeouts of
 * 30*1000 and 120*1000 that the install and uninstall helpers use.
 */
namespace Ellavan.Spa.Core.Services
{
    public static class ServiceConfiguration
    {
        public static readonly string HostConfigMutexName = @"Ellavan.Spa.Host.Config";

        public static int DefaultStartTimeout
        {
            get { return 30*1000; }
        }
        public static int DefaultStopTimeout
        {
            get { return 120*1000; }
        }
    }
}
