/*
 * Passes each configuration, audit-control and delivery-settings call unchanged to the Channel
 * that ClientBaseEx<IConfigurationService> exposes, then returns whatever the service returns. The
 * System.Configuration.Configuration given to the constructor goes only to the base class. The
 * class adds one behaviour of its own, a Ping reached through IPingService, which also writes a
 * trace line. No method checks or changes its arguments, so null or invalid settings reach the
 * remote service as they are.
 */
using Common.Logging;

using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
    internal class ConfigurationServiceClient 
        : ClientBaseEx<IConfigurationService>, IConfigurationService, IPingService
    {
    	public ConfigurationServiceClient(System.Configuration.Configuration configuration)
    		: base(configuration)
    	{
    	}


        #region Fields

        /// <summary>
        /// Static, so one logger is shared by every instance of this client; it is used only by
        /// Ping.
        /// </summary>
        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        #endregion

        #region IConfigurationService methods

        public AuditConfiguration GetAuditConfiguration()
        {
            AuditConfiguration configuration = Channel.GetAuditConfiguration();            
            return configuration;
        }

        /// <summary>
        /// skipUninstall is passed on unchanged; whatever it does is decided by the service, not
        /// here.
        /// </summary>
        public void SetAuditConfiguration(AuditConfiguration configuration, bool skipUninstall)
        {
            Channel.SetAuditConfiguration(configuration, skipUninstall);
        }

        public AuditConfiguration GetRealTimeConfiguration()
        {
            AuditConfiguration configuration = Channel.GetRealTimeConfiguration();
            return configuration;
        }

        public void SetRealTimeConfiguration(AuditConfiguration configuration)
        {
            Channel.SetRealTimeConfiguration(configuration);
        }

        public CommonConfiguration GetCommonConfiguration()
        {
            CommonConfiguration configuration = Channel.GetCommonConfiguration();          
            return configuration; 
        }

        public void SetCommonConfiguration(CommonConfiguration configuration)
        {
            Channel.SetCommonConfiguration(configuration);
        }

        public CustomAuditItems GetSelectedAuditItems()
        {
            CustomAuditItems customAuditItems = Channel.GetSelectedAuditItems();
            return customAuditItems;
        }

        public void SetSelectedAuditItems(CustomAuditItems customAuditItems)
        {
            Channel.SetSelectedAuditItems(customAuditItems);
        }

        public void SetDeliverySettings(DeliverySettings deliverySettings)
        {
            Channel.SetDeliverySettings(deliverySettings);
        }

        public DeliverySettings GetDeliverySettings()
        {
            var settings = Channel.GetDeliverySettings();
            return settings;
        }

        public void StartAudit()
        {
            Channel.StartAudit();
        }

        public void StopAudit()
        {
            Channel.StopAudit();
        }
        
        public void UpdateEventServiceConnection()
        {
            Channel.UpdateEventServiceConnection();
        }

        /// <summary>
        /// The update flag is passed through as is; this method does not read it.
        /// </summary>
        public void ApplyCurrentConfiguration(bool update)
        {
            Channel.ApplyCurrentConfiguration(update);
        }
               
        #endregion

        #region IPingService methods

        /// <summary>
        /// Explicit interface implementation, so Ping is reachable only through an IPingService
        /// reference, not through the public surface of the client.
        /// </summary>
        void IPingService.Ping()
        {
            ((IPingService)Channel).Ping();
            // The trace is written only after the remote Ping has returned, so a ping that throws
            // leaves no trace line despite the "Calling" wording.
            log.Trace($@"Calling {nameof(IConfigurationService)}::{nameof(IPingService)}::Ping()...");
            return;
        }

        #endregion
        
    }
}
