/*
 * Holds the product's service module name and executable file name in one instance, created at
 * type initialisation and returned by Get. It also derives Windows service names from the host of
 * an instance URL, and can append a numeric suffix until the name is free on this machine.
 */
using System;
using System.Globalization;
using Ellavan.Spa.Common;
using CommonServiceHelper = Ellavan.Spa.Common.ServiceHelper;

namespace Ellavan.Spa.Core.Services
{
    public class ServiceInfo
    {
        private string serviceModuleName;
        private string serviceFileName;
        private static readonly ServiceInfo _instance = InitServiceInfo();

        private void SetServiceModuleName(string serviceModuleName)
        {
            this.serviceModuleName = serviceModuleName;
        }

        private void SetServiceFileName(string serviceFileName)
        {
            this.serviceFileName = serviceFileName;
        }

        public static ServiceInfo Get()
        {
            return _instance;
        }

        public string ServiceModuleName => serviceModuleName;

        public string ServiceFileName => serviceFileName;

        /// <summary>
        /// Tries the base name, then name_1, name_2 and so on. If SpaService_portal and
        /// SpaService_portal_1 are both taken, it returns SpaService_portal_2. Checking the name
        /// and creating the service are separate steps.
        /// </summary>
        public string GetUniqueServiceName(string instanceName)
        {
            var name = GetServiceName(instanceName);

            var result = name;
            var suffix = 0;
            while (CommonServiceHelper.ServiceExists(result))
            {
                suffix++;
                result = string.Format(CultureInfo.InvariantCulture, @"{0}_{1}", name, suffix);
            }

            return result;
        }

        public string GetServiceName(string instanceName)
        {
            var hostName = GetHostName(instanceName);
            // An instance URL whose host is portal, even with a port and path, gives
            // SpaService_portal; the port and path are dropped.
            return string.Format(CultureInfo.InvariantCulture, @"SpaService_{0}", hostName);
        }

        private string GetHostName(string instanceName)
        {
            // The Uri constructor throws UriFormatException when the instance name is not an
            // absolute URI.
            var instanceUri = new Uri(instanceName);
            return instanceUri.Host;
        }

        private static ServiceInfo InitServiceInfo()
        {
            var instance = new ServiceInfo();
            instance.SetServiceModuleName("Ellavan Auditor SPA Core");
            instance.SetServiceFileName(@"SpaHostService.exe");
            return instance;
        }
    }
}
