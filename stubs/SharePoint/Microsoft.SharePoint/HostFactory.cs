// Stands in for SharePoint's client service host factory (Microsoft.SharePoint.Client.Services): it
// makes a ServiceHost with a BasicHttpBinding endpoint for each service contract at each base address
// (and, with BasicHttpBindingServiceMetadataExchangeEndpointAttribute, a metadata endpoint).
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;

namespace Microsoft.SharePoint.Client.Services
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BasicHttpBindingServiceMetadataExchangeEndpointAttribute : Attribute
    {
    }

    public class MultipleBaseAddressBasicHttpBindingServiceHostFactory : ServiceHostFactory
    {
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            var host = new ServiceHost(serviceType, baseAddresses);
            // Mono's description takes only ServiceBehaviorAttribute from the service class; the
            // class's own behavior attributes join it here, as WCF does (ASP.NET's compatibility
            // requirement is the web server's to check, and Mono leaves it unimplemented).
            foreach (var behavior in serviceType.GetCustomAttributes(true).OfType<IServiceBehavior>()
                .Where(b => !b.GetType().Assembly.GetName().Name.StartsWith("System.", StringComparison.Ordinal)))
            {
                if (!host.Description.Behaviors.Any(b => b.GetType() == behavior.GetType()))
                    host.Description.Behaviors.Add(behavior);
            }
            var contracts = serviceType.GetInterfaces().Where(i => i.GetCustomAttributes(typeof(ServiceContractAttribute), true).Any());
            foreach (var address in baseAddresses)
            {
                foreach (var contract in contracts)
                {
                    var binding = new BasicHttpBinding(address.Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                    host.AddServiceEndpoint(contract, binding, address);
                }
            }
            if (serviceType.GetCustomAttributes(typeof(BasicHttpBindingServiceMetadataExchangeEndpointAttribute), true).Any())
            {
                if (host.Description.Behaviors.Find<ServiceMetadataBehavior>() == null)
                    host.Description.Behaviors.Add(new ServiceMetadataBehavior());
                foreach (var address in baseAddresses)
                    host.AddServiceEndpoint(ServiceMetadataBehavior.MexContractName, MetadataExchangeBindings.CreateMexHttpBinding(), new Uri(address.AbsoluteUri.TrimEnd('/') + "/mex"));
            }
            return host;
        }

        /// <summary>The host for the service a .svc file names ("Type, Assembly"), as IIS asks for it.</summary>
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            return CreateServiceHost(Type.GetType(constructorString, true), baseAddresses);
        }
    }
}

namespace Microsoft.SharePoint.Client.ServerRuntime
{
    internal static class ServerRuntimeNamespace
    {
    }
}

namespace Microsoft.SharePoint.Client
{
    internal static class ClientNamespace
    {
    }
}
