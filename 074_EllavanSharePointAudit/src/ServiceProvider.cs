/*
 * Supplies the audit code with an event service client and an audit log manager, both tied to the
 * local SharePoint farm. The constructor builds a lock and a configuration holder that reads farm
 * property storage. On each GetEventService call, the stored connection text is read as XML client
 * configuration under the lock. The first endpoint for the IEventService contract becomes a NetTcp
 * client, and it replaces the cached client and configuration pair. GetAuditLogManager builds a
 * fresh manager on every call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Common.Logging;
using Microsoft.SharePoint.Administration;
using Ellavan.SharePoint.Audit.Configurations;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.SharePoint.Audit
{
    internal class ServiceProvider : IServiceProvider {
        #region Constructors

        /// <summary>
        /// Its full name is matched against each endpoint's Contract string and is shown in the
        /// error when no endpoint matches.
        /// </summary>
        static readonly Type eventServiceContractType = typeof( IEventService );
        static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds the most recently built client together with the configuration text it came from;
        /// it is replaced by a swap inside the lock.
        /// </summary>
        ServiceData currentEventService;
        readonly ConfigurationHolder configManager;
        readonly CustomResourceWrapper< ILockPolicy > lockObj;

        public ServiceProvider() {
            IThreadingModel threading = new MultithreadedModel<MonitorResourceLock>();
            // The lock comes from a monitor-based threading model and guards the rebuilding and
            // swapping of currentEventService.
            lockObj = WrappersHelper.CreateResourceWrapper( threading.CreateLockObject() );
            var objManager = new SharePointObjectManager( SPFarm.Local );
            var storage = new PropertyStorageModel( objManager );
            configManager = new ConfigurationHolder( storage );
            // Starting with an empty pair means the field is not null before the first
            // GetEventService call.
            currentEventService = new ServiceData();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Text that is not valid XML for this type makes Deserialize throw an
        /// InvalidOperationException rather than return null.
        /// </summary>
        static WcfCustomClientConfiguration GetConfiguration( string configuration ) {
            var serializer = new XmlSerializer(typeof (WcfCustomClientConfiguration));
            using (var stream = new StringReader( configuration ) ) {
                return serializer.Deserialize( stream ) as WcfCustomClientConfiguration;
            }
        }

        static System.Collections.Generic.IEnumerable< ClientEndpointElement > GetServiceEndpoints( System.Collections.Generic.IEnumerable< ClientEndpointElement > endpoints, Type contractType ) {
            // This is a lazy, case-sensitive string comparison, so an endpoint's Contract must
            // spell the namespace-qualified interface name exactly.
            return endpoints.Where( i => i.Contract == contractType.FullName );
        }

        static EventServiceClient GetEventServiceClient( WcfCustomClientConfiguration config ) {
            var binding = new System.ServiceModel.NetTcpBinding();
            logger.Debug("Creating connection to event service without security");
            // Only the endpoint address is taken from the configuration; the binding is built
            // here, so transport security is always off.
            binding.Security.Mode = System.ServiceModel.SecurityMode.None;
            binding.Security.Transport.ClientCredentialType = System.ServiceModel.TcpClientCredentialType.None;

            // When several endpoints match, the first one declared wins.
            ClientEndpointElement endpoint = GetServiceEndpoints( config.ServiceModel.Client.Endpoints, eventServiceContractType ).FirstOrDefault();
            if( endpoint == null )
                throw new ArgumentException( string.Format( CultureInfo.InvariantCulture, "Cannot find an endpoint for the contract '{0}'.", eventServiceContractType.FullName ), "config" );

            var address = new System.ServiceModel.EndpointAddress( endpoint.Address );
            var result = new EventServiceClient( binding, address );
            // If adding a behavior throws, the half-built client is disposed before the exception
            // is rethrown, so the caller never receives it.
            try {
                if( !string.IsNullOrEmpty( endpoint.BehaviorConfiguration ) ) {
                    // Every endpoint behavior whose name matches adds one CallbackDebugBehavior,
                    // copying only IncludeExceptionDetailInFaults.
                    var behaviors = config.ServiceModel.Behaviors.EndpointBehaviors.Where( i => i.Name == endpoint.BehaviorConfiguration );
                    foreach( var behavior in behaviors ) {
                        result.ChannelFactory.Endpoint.Behaviors.Add( new System.ServiceModel.Description.CallbackDebugBehavior( behavior.CallbackDebug.IncludeExceptionDetailInFaults ) );
                    }
                }
            } catch {
                Utils.Dispose( result );
                throw;
            }

            return result;
        }

        private EventServiceClient GetCurrentFarmEventService()
        {
            // Reading the connection text, building the client and swapping it all happen under
            // one lock, so concurrent callers replace the cached pair one at a time.
            using ( new AutoLock( lockObj.Get() ) ) {
                string configuration = configManager.EventServiceConnection;
                var client = new ServiceData() { Configuration = configuration };
                client.Client = GetEventServiceClient( GetConfiguration( client.Configuration ) );
                // After the swap, the field holds the new pair and the local variable holds the
                // previous one.
                Utils.Swap( ref currentEventService, ref client );
            }
            return currentEventService.Client;
        }

        public IEventService GetEventService()
        {
            return GetCurrentFarmEventService();
        }

        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// No caching or locking happens here; each call gets its own object manager for
        /// SPFarm.Local.
        /// </summary>
        public IAuditLogManager GetAuditLogManager() {
            var objMgr = new SharePointObjectManager( SPFarm.Local );
            return new AuditLogManager( objMgr );
        }
        #endregion

        private class ServiceData
        {
            public string Configuration { get; set; }
            public EventServiceClient Client { get; set; }
        }
    }
}
