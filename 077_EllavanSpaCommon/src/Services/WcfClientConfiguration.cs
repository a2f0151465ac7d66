/*
 * Builds a WCF client endpoint description from a given Configuration object rather than the
 * application's own configuration. GetServiceEndpoint takes the first client endpoint that
 * ConfigurationHelper returns for the contract and endpoint name. It then fills in the address
 * with its identity and headers, the binding built from the bindings section, and the endpoint
 * behaviors, all read from the same service model section group. The result is the nested
 * ServiceEndpoint class, which inside this type hides the WCF class of the same name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;

namespace Ellavan.Spa.Common.Services
{
    public class WcfClientConfiguration
    {
        public WcfClientConfiguration(Configuration configuration)
        {
            Configuration = configuration;
        }

        public ServiceEndpoint GetServiceEndpoint(Type contractType, string endpointConfigurationName)
        {
            var helper = new ConfigurationHelper(Configuration);

            ChannelEndpointElement channelEndpoint = helper.GetClientChannelEndpoints(
                contractType,
                endpointConfigurationName).FirstOrDefault();

            // When no client endpoint matches, the method returns null rather than throwing.
            if (channelEndpoint == null)
            {
                return null;
            }

            ServiceModelSectionGroup group = helper.GetServiceModelSection();

            var serviceEndpoint = new ServiceEndpoint
                                      {
                                          Address = new EndpointAddress(
                                              channelEndpoint.Address,
                                              GetIdentity(channelEndpoint.Identity),
                                              channelEndpoint.Headers.Headers),
                                          Binding = CreateBinding(
                                              channelEndpoint.Binding,
                                              channelEndpoint.BindingConfiguration,
                                              group)
                                      };

            AddBehaviors(channelEndpoint.BehaviorConfiguration, serviceEndpoint, group);

            return serviceEndpoint;
        }

        private static void AddBehaviors(
            string behaviorConfiguration,
            ServiceEndpoint serviceEndpoint,
            ServiceModelSectionGroup group)
        {
            // Indexes the endpoint behaviors by the endpoint's behaviorConfiguration name, then
            // turns each extension element into a behavior by invoking its non-public instance
            // CreateBehavior method through reflection.
            foreach (BehaviorExtensionElement me in group.Behaviors.EndpointBehaviors[behaviorConfiguration])
            {
                Type behaviorType = me.GetType();

                object behavior = behaviorType.InvokeMember(
                    "CreateBehavior",
                    BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                    null,
                    me,
                    null,
                    CultureInfo.InvariantCulture);

                // Null results are skipped. A non-null result that is not an IEndpointBehavior
                // makes the cast throw, and KeyedByTypeCollection rejects a second behavior of the
                // same type.
                if (behavior != null)
                {
                    serviceEndpoint.Behaviors.Add((System.ServiceModel.Description.IEndpointBehavior)behavior);
                }
            }
        }

        private static EndpointIdentity GetIdentity(IdentityElement element)
        {
            // Checks the identity kinds in a fixed order: user principal name, service principal
            // name, DNS, RSA, then certificate. It uses the first one whose value was set in
            // configuration rather than left at its default, and returns null when none was set.
            PropertyInformationCollection props = element.ElementInformation.Properties;

            if ((props["userPrincipalName"].ValueOrigin != PropertyValueOrigin.Default))
            {
                return EndpointIdentity.CreateUpnIdentity(element.UserPrincipalName.Value);
            }
            
            if ((props["servicePrincipalName"].ValueOrigin != PropertyValueOrigin.Default))
            {
                return EndpointIdentity.CreateSpnIdentity(element.ServicePrincipalName.Value);
            }
            
            if ((props["dns"].ValueOrigin != PropertyValueOrigin.Default))
            {
                return EndpointIdentity.CreateDnsIdentity(element.Dns.Value);
            }

            if ((props["rsa"].ValueOrigin != PropertyValueOrigin.Default))
            {
                return EndpointIdentity.CreateRsaIdentity(element.Rsa.Value);
            }

            if ((props["certificate"].ValueOrigin != PropertyValueOrigin.Default))
            {
                var identityCertificates = new X509Certificate2Collection();

                // The certificate element holds Base64 text, which is decoded and imported into
                // the collection.
                identityCertificates.Import(Convert.FromBase64String(element.Certificate.EncodedValue));

                if (identityCertificates.Count == 0)
                {
                    throw new InvalidOperationException("Unable to load the certificate identity.");
                }

                // The first certificate becomes the primary identity and the rest are passed as
                // supporting certificates, so three imported certificates give one primary and two
                // supporting.
                X509Certificate2 primaryCertificate = identityCertificates[0];
                identityCertificates.RemoveAt(0);

                return EndpointIdentity.CreateX509CertificateIdentity(
                    primaryCertificate, 
                    identityCertificates);
            }

            return null;
        }

        private static System.ServiceModel.Channels.Binding CreateBinding(
            string bindingType, 
            string bindingName, 
            ServiceModelSectionGroup group)
        {
            // bindingType names a binding section such as basicHttpBinding, and bindingName
            // selects a named configuration inside that section.
            BindingCollectionElement bindings = group.Bindings[bindingType];

            if (bindings.ConfiguredBindings.Count > 0)
            {
                IBindingConfigurationElement bindingConfig = bindings.ConfiguredBindings.FirstOrDefault(
                    b =>
                    {
                        return b.Name == bindingName;
                    });

                // A matching named configuration is turned into a binding by BindingFactory, and
                // its configured settings are then applied to that binding.
                if (bindingConfig != null)
                {
                    System.ServiceModel.Channels.Binding binding = BindingFactory.GetBinding(bindingConfig);

                    if (bindingConfig != null)
                    {
                        bindingConfig.ApplyConfiguration(binding);
                    }

                    return binding;
                }
            }

            // When the section has no configured bindings or none matches the name, the section's
            // default binding is used.
            return BindingFactory.GetDefaultBinding(bindings);
        }

        #region Properties

        /// <summary>
        /// Read on each GetServiceEndpoint call, so replacing it affects later calls only.
        /// </summary>
        public Configuration Configuration { get; set; }

        #endregion

        #region ServiceEndpoint class

        public class ServiceEndpoint
        {
            public ServiceEndpoint()
            {
                this.Behaviors = new KeyedByTypeCollection<IEndpointBehavior>();
            }

            #region Properties

            public EndpointAddress Address { get; set; }

            public System.ServiceModel.Channels.Binding Binding { get; set; }

            /// <summary>
            /// Created empty in the constructor and filled by AddBehaviors; only the getter is
            /// public.
            /// </summary>
            public KeyedByTypeCollection<IEndpointBehavior> Behaviors { get; private set; }

            #endregion
        }

        #endregion
    }
}
