/*
 * Carries the settings ScManager.CreateService needs, with defaults set in the constructor:
 * automatic start, normal error control, quoted file name, unquoted arguments, full access and no
 * dependencies.
 */
using System.Collections.Generic;
using System.ServiceProcess;

namespace Ellavan.Spa.Common.Wrappers
{
    internal class ServiceCreateParameters
    {
        public ServiceCreateParameters(string serviceName, string fileName, ServiceType serviceType)
        {
            this.ServiceName = serviceName;
            this.FileName = fileName;
            this.ServiceType = serviceType;
            this.StartMode = ServiceStartMode.Automatic;
            this.ErrorControl = NativeMethods.ServiceErrorControl.Normal;
            this.AddQuotesToFileName = true;
            this.AddQuotesToArguments = false;
            this.DesiredAccess = NativeMethods.ServiceAccessRights.AllAccess;
            // An empty list converts to a null dependency string, so by default no dependencies
            // are sent.
            this.Dependencies = new List<string>();
        }

        public string ServiceName { get; set; }

        public string DisplayName { get; set; }

        public string FileName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool AddQuotesToFileName { get; set; }

        public bool AddQuotesToArguments { get; set; }

        /// <summary>
        /// May stay null, in which case the binary path is the file name alone.
        /// </summary>
        public string[] Arguments { get; set; }

        public ServiceStartMode StartMode { get; set; }

        public ServiceType ServiceType { get; set; }

        public NativeMethods.ServiceAccessRights DesiredAccess { get; set; }

        public NativeMethods.ServiceErrorControl ErrorControl { get; set; }

        public ICollection<string> Dependencies { get; private set; }

        public string LoadOrderGroup { get; set; }

        /// <summary>
        /// Applied after the service is created, and only when not null or empty.
        /// </summary>
        public string Description { get; set; }
    }
}
