/*
 * Wraps a managed object configuration by passing it to the base proxy, and keeps a data set
 * writer alongside it. Its only override rejects a null common configuration.
 */
using System;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
    class ConfigurationProxy : ManagedObjectConfigurationProxy
    {
        readonly IDataSetWriter<LogEventInfo> dataSetWriter;

        public ConfigurationProxy(IManagedObjectConfiguration managedObjectConfiguration, IDataSetWriter<LogEventInfo> dataSetWriter) :
            base(managedObjectConfiguration)
        {
            this.dataSetWriter = dataSetWriter;
        }

        protected override void SetCommonConfiguration(CommonConfiguration configuration)
        {
            // Throws ArgumentNullException before base.SetCommonConfiguration runs, so a null
            // value never reaches the base class.
            if (configuration == null) throw new ArgumentNullException("configuration");

            base.SetCommonConfiguration(configuration);
        }
    }
}
