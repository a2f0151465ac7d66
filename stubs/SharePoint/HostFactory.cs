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

        /// <summary>Opens a host for the service type as IIS would for its .svc file.</summary>
        public ServiceHost CreateHost(Type serviceType, params Uri[] baseAddresses)
        {
            return CreateServiceHost(serviceType, baseAddresses);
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
