using System;
using System.ServiceModel;
using Ellavan.SQLA.Common.Services.Interfaces;

namespace Ellavan.SQLA.Common.Services.DataClassification
{
    /// <summary>
    /// Hosts the data classification processor for the collectors on this machine, on net.tcp at
    /// the loopback address (Address).
    /// </summary>
    public sealed class DataClassificationService
    {
        public static readonly Uri Address = new Uri("net.tcp://127.0.0.1:8742/Ellavan/SQLA/DataClassification");

        private readonly ServiceHost host;

        public DataClassificationService(IDataClassificationService processor)
        {
            host = new ServiceHost(processor);
            host.AddServiceEndpoint(typeof(IDataClassificationService), new NetTcpBinding(), Address);
        }

        public void Open(TimeSpan timeout)
        {
            host.Open(timeout);
        }

        public void Close(TimeSpan timeout)
        {
            host.Close(timeout);
        }
    }
}
