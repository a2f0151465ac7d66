namespace Ellavan.SharePoint.Audit.Features.FarmFeature
{
    using System;
    using System.Runtime.InteropServices;

    using Common.Logging;

    using Ellavan.Spa.Common;

    using Ellavan.SharePoint.Audit.Configurations;
    using Ellavan.SharePoint.Diagnostics;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("e943083f-24a7-47b4-90aa-24bf5f0996f6")]
    public class FarmFeatureEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Called after feature activated.
        /// </summary>
        /// <param name="properties">An <see cref="T:Microsoft.SharePoint.SPFeatureReceiverProperties"/> object that represents the properties of the event.</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            if (null == properties)
            {
                return;
            }

            ILog farmLogger = null;
            try
            {
                RegisterLoggingService(properties.Definition.Farm);

                farmLogger = SharePointLogManager.GetCurrentClassLogger();
                farmLogger.Info("Activating feature was successfully completed");
            }
            catch (Exception ex)
            {
                if (null != farmLogger)
                {
                    farmLogger.Error("Activating SharePoint feature failed.", ex);
                }
                else
                {
                    Utils.OutputDebugString("Activating SharePoint feature failed.", ex);
                }
            }
        }

        /// <summary>
        /// Called before feature deactivated.
        /// </summary>
        /// <param name="properties">An <see cref="T:Microsoft.SharePoint.SPFeatureReceiverProperties"/> object that represents the properties of the event.</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            if (null == properties)
            {
                return;
            }

            var farmLogger = SharePointLogManager.GetCurrentClassLogger();
            try
            {
                farmLogger.Info("Deactivating feature started.");
                var farm = properties.Definition.Farm;

                GetManager(farm).RemoveConfiguration();
                farmLogger.Info("Remove configuration was successfully finished.");

                farmLogger = null;
                UnregisterLoggingService(farm);
                Utils.OutputDebugString("Deactivating SharePoint feature was successfully finished.");
            }
            catch (Exception ex)
            {
                if (null != farmLogger)
                {
                    farmLogger.Error("Deactivating SharePoint feature failed.", ex);
                }
                else
                {
                    Utils.OutputDebugString("Deactivating SharePoint feature failed.", ex);
                }
            }
        }

        /// <summary>
        /// Get manager.
        /// </summary>
        /// <param name="farm">SharePoint farm</param>
        private static ConfigurationMediator GetManager(SPFarm farm)
        {
            var dataManager = new SharePointObjectManager(farm);

            var configurationManager = new ConfigurationManager(dataManager);
            var holder = new ConfigurationHolder(new PropertyStorageModel(dataManager));
            return new ConfigurationMediator(configurationManager, holder);
        }

        /// <summary>
        /// Register logging service.
        /// </summary>
        /// <param name="farm">SharePoint farm</param>
        private static void RegisterLoggingService(SPFarm farm)
        {
            if (null != farm)
            {
                var service = LoggingService.Get(farm);
                if (null == service)
                {
                    service = new LoggingService(farm);
                    service.Update();
                    if (service.Status != SPObjectStatus.Online)
                    {
                        service.Provision();
                    }
                }
            }
        }

        /// <summary>
        /// Unregister logging service.
        /// </summary>
        /// <param name="farm">SharePoint farm</param>
        private static void UnregisterLoggingService(SPFarm farm)
        {
            if (null != farm)
            {
                var service = LoggingService.Get(farm);
                if (null != service)
                {
                    service.Delete();
                }
            }
        }
        
    }
}
