/*
 * Hosts the HostManagement service type and carries a HostManagementParams object, which
 * operations can reach through their OperationContext. When WCF applies configuration, the host
 * reads this service's elements from SpaServiceHost.exe.config beside the executing assembly. It
 * then makes sure the description has an authorization behavior and a debug behavior.
 */
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using Ellavan.Spa.Common;
using Ellavan.Spa.Services.SpaServiceHost.HostManagement;

namespace Ellavan.Spa.Services.SpaServiceHost.Services
{
    internal class HostManagementService : System.ServiceModel.ServiceHost
    {
        private HostManagementParams _params;

        public HostManagementService(HostManagementParams theParams)
            : base(typeof(HostManagement.HostManagement))
        {
            // The base constructor has already returned here, so anything it invoked saw Params as
            // null.
            Params = theParams;
        }

        private static readonly string ConfigFile = @"SpaServiceHost.exe.config";

        protected override void ApplyConfiguration()
        {
            // The path comes from the assembly's own directory, not the working directory, so the
            // file is found wherever the process is started from.
            var configFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ConfigFile);

            // .NET names a service's configuration after its type (ServiceBehavior's default); Mono
            // leaves the name empty, so it is given that default here.
            if (string.IsNullOrEmpty(Description.ConfigurationName))
                Description.ConfigurationName = Description.ServiceType.FullName;

            // This must come after the name fix above, because the service elements are selected
            // by ConfigurationName.
            LoadConfigurationSectionFromFile(configFile);
            // The returned behaviors are discarded; these two calls only ensure each behavior
            // exists.
            GetVerifyMetadataBehaviour(Description);
            GetDebugBehavior(Description);
        }

        protected HostManagementParams Params
        {
            get { return _params; }
            set { _params = value; }
        }

        public static HostManagementParams GetParams(OperationContext context)
        {
            var host = GetAppService(context);
            // Null when there is no current context or the context's host is some other type.
            return host == null ? (HostManagementParams) null : host.Params;
        }

        private static HostManagementService GetAppService(OperationContext context)
        {
            HostManagementService result = null;
            if (context != null)
            {
                if (context.Host is HostManagementService)
                {
                    HostManagementService host = (HostManagementService)context.Host;
                    result = host;
                }
            }

            return result;
        }

        private void LoadConfigurationSectionFromFile(string configFile)
        {
            new ConfigurationHelper(configFile)
                .GetServiceElements(Description.ConfigurationName)
                .ForEach(LoadConfigurationSection);
        }

        private static ServiceDebugBehavior GetDebugBehavior(ServiceDescription description)
        {
            // A behavior already loaded from configuration is kept as is; a default one is added
            // only when none exists.
            var debugBehavior = description.Behaviors.Find<ServiceDebugBehavior>();
            if (debugBehavior != null)
            {
                return debugBehavior;
            }

            debugBehavior = new ServiceDebugBehavior();
            description.Behaviors.Add(debugBehavior);
            return debugBehavior;
        }

        private static ServiceAuthorizationBehavior GetVerifyMetadataBehaviour(ServiceDescription description)
        {
            var behaviour = description.Behaviors.Find<ServiceAuthorizationBehavior>();
            if (behaviour == null)
            {
                behaviour = new ServiceAuthorizationBehavior();
                description.Behaviors.Add(behaviour);
            }
            return behaviour;
        }
    }
}
