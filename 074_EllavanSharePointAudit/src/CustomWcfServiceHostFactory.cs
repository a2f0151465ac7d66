/*
 * Sets up WCF service hosts whose message size and serializer object-graph limits can be raised
 * from web.config appSettings. CreateServiceHost passes only HTTP and HTTPS base addresses to the
 * base factory and subscribes OnHostOpening to the new host. When the host opens, DoHostOpenning
 * reads both settings once and applies them to every endpoint that uses a BasicHttpBinding;
 * endpoints with other bindings are left alone. A setting that is missing or not an integer leaves
 * the matching WCF default in place. Subclasses can override DoHostOpenning, and the stateful
 * factory calls this version first.
 */
using System;
using System.Linq;
using System.Web.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Microsoft.SharePoint.Client.Services;

namespace Ellavan.SharePoint.Audit
{
    /// <summary>
    /// Factory that creates host for service
    /// </summary>
    /// <remarks>
    ///  Class extents default <see cref="MultipleBaseAddressBasicHttpBindingServiceHostFactory"/>
    /// it was added possibility to set max message size and max items in object graph by web service configuration parameter
    /// </remarks> 
    internal class CustomWcfServiceHostFactory : MultipleBaseAddressBasicHttpBindingServiceHostFactory
    {
        /// <summary>
        /// Both keys are looked up in appSettings, so they are set as add elements there, for
        /// example MaxContentLengthSize set to 10485760.
        /// </summary>
        private const string maxContentLengthSizeAttributeName = "MaxContentLengthSize";
        private const string maxItemsInObjectGraphAttributeName = "MaxItemsInObjectGraph";

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // Any other scheme is dropped here, so a net.tcp base address never reaches the base
            // factory.
            var httpBaseAddresses = baseAddresses.Where(
                ba => ba.Scheme.Equals(Uri.UriSchemeHttp) || ba.Scheme.Equals(Uri.UriSchemeHttps));

            // The base factory may return null, and in that case no handler is attached.
            var result = base.CreateServiceHost(serviceType, httpBaseAddresses.ToArray());
            if (result != null)
            {
                try
                {
                    // Limits are applied in Opening because endpoints and bindings from
                    // configuration already exist then, and they can still be changed before the
                    // host listens. If subscribing throws, the host is disposed and the exception
                    // is thrown again.
                    result.Opening += OnHostOpening;
                }
                catch
                {
                    ((IDisposable)result).Dispose();
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// The settings are read once per opening and shared by all endpoints. Only
        /// BasicHttpBinding endpoints get the size quotas and the per-operation object-graph limit.
        /// </summary>
        protected virtual void DoHostOpenning(ServiceHost host)
        {
            if (host.Description != null && host.Description.Endpoints != null)
            {
                var configurationParameters = GetConfigurationParameters();
                foreach (var endpoint in host.Description.Endpoints)
                {
                    if (endpoint != null && endpoint.Binding != null)
                    {
                        var basicHttpBinding = endpoint.Binding as BasicHttpBinding;

                        if (basicHttpBinding != null)
                        {
                            ConfigureBasicHttpBinding(basicHttpBinding, configurationParameters);

                            ConfigureEndPointBehaviour(endpoint, configurationParameters);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If the sender is not a ServiceHost, the event is ignored.
        /// </summary>
        private void OnHostOpening(object sender, EventArgs e)
        {
            var host = sender as ServiceHost;
            if (host != null)
            {
                DoHostOpenning(host);
            }
        }

        /// <summary>
        /// One value drives four quotas. For example, 10485760 sets MaxReceivedMessageSize,
        /// MaxArrayLength, MaxBytesPerRead and MaxStringContentLength all to 10485760. With no
        /// value, the binding keeps its own quotas.
        /// </summary>
        private static void ConfigureBasicHttpBinding(
                                BasicHttpBinding basicBinding, ConfigurationParameters configurationParameters)
        {
            if (configurationParameters.MaxContentLentgh.HasValue)
            {
                basicBinding.MaxReceivedMessageSize = configurationParameters.MaxContentLentgh.Value;
                basicBinding.ReaderQuotas.MaxArrayLength = configurationParameters.MaxContentLentgh.Value;
                basicBinding.ReaderQuotas.MaxBytesPerRead = configurationParameters.MaxContentLentgh.Value;
                basicBinding.ReaderQuotas.MaxStringContentLength = configurationParameters.MaxContentLentgh.Value;
            }
        }

        /// <summary>
        /// Only operations that already carry a DataContractSerializerOperationBehavior get the new
        /// limit, and the rest are skipped.
        /// </summary>
        private static void ConfigureEndPointBehaviour(
             ServiceEndpoint endPoint, ConfigurationParameters configurationParameters)
        {
            if (configurationParameters.MaxItemsInObjectGraph.HasValue)
            {
                foreach (var operation in endPoint.Contract.Operations)
                {
                    var behavior = operation.Behaviors.Find 
                                  <DataContractSerializerOperationBehavior>();
                    if (behavior != null)
                    {
                        behavior.MaxItemsInObjectGraph = 
                                 configurationParameters.MaxItemsInObjectGraph.Value;
                    }
                }
            }
        }

        private static ConfigurationParameters GetConfigurationParameters()
        {
            return new ConfigurationParameters
            {
                MaxContentLentgh = GetIntConfigurationParameter(maxContentLengthSizeAttributeName),
                MaxItemsInObjectGraph = GetIntConfigurationParameter(maxItemsInObjectGraphAttributeName)
            };
        }

        /// <summary>
        /// Returns null when the key is missing or TryParse fails. For example, "65536" gives 65536
        /// and "abc" gives null.
        /// </summary>
        private static int? GetIntConfigurationParameter(string parameterName)
        {
            var storedValueString = WebConfigurationManager.AppSettings[parameterName];

            int storedValue = 0;
            if (storedValueString != null && Int32.TryParse(storedValueString, out storedValue))
            {
                return storedValue;
            }

            return null;
        }

        /// <summary>
        /// A null property means the matching limit is left unchanged.
        /// </summary>
        private struct ConfigurationParameters
        {
            public int? MaxContentLentgh { get; set; }

            public int? MaxItemsInObjectGraph { get; set; }
        }
    }
}
