using System;
using System.ServiceModel;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.Services.DataClassification;
using Ellavan.SQLA.Common.Services.Interfaces;

namespace Ellavan.SQLA.Common.Services
{
    public interface IHostServiceProvider
    {
        IDataClassificationService GetDataClassificationClient();

        void CheckHostService();
    }

    /// <summary>
    /// The collector's link to the host service (SqlaServiceHost) on this machine: a data
    /// classification client on the host's endpoint, made on first use. CheckHostService reports a
    /// host that can't be reached as a warning when the maintenance settings ask for the managers.
    /// </summary>
    public sealed class HostServiceProvider : IHostServiceProvider, IDisposable
    {
        private readonly bool managersRequired;
        private readonly EventWriter log;
        private readonly Ellavan.Spa.Common.CancellationToken cancel;
        private ChannelFactory<IDataClassificationService> factory;
        private IDataClassificationService client;

        public HostServiceProvider(bool managersRequired, EventWriter log, Ellavan.Spa.Common.CancellationToken cancel)
        {
            this.managersRequired = managersRequired;
            this.log = log;
            this.cancel = cancel;
        }

        public IDataClassificationService GetDataClassificationClient()
        {
            cancel.ThrowIfCancellationRequested();
            if (client == null)
            {
                factory = new ChannelFactory<IDataClassificationService>(new NetTcpBinding(),
                    new EndpointAddress(DataClassificationService.Address));
                client = factory.CreateChannel();
            }
            return client;
        }

        public void CheckHostService()
        {
            if (!managersRequired)
                return;
            try
            {
                ((ICommunicationObject)GetDataClassificationClient()).Open();
            }
            catch (Exception ex)
            {
                log.WriteWarningEvent("The host service is not available.", ex);
            }
        }

        public void Dispose()
        {
            try
            {
                (client as ICommunicationObject)?.Close();
                factory?.Close();
            }
            catch (Exception)
            {
                (client as ICommunicationObject)?.Abort();
                factory?.Abort();
            }
        }
    }
}
