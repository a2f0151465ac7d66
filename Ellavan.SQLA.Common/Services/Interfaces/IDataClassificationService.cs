using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Ellavan.SQLA.Common.Services.Interfaces
{
    /// <summary>
    /// What the collector asks of the host service's data classification.
    /// </summary>
    [ServiceContract]
    public interface IDataClassificationService
    {
        [OperationContract]
        void StartCollect(string moId, List<ServerInfo> servers, DataClassificationConfiguration configuration);

        [OperationContract]
        List<StatusInfo> GetStatus(string moId, TimeSpan delay);

        [OperationContract]
        void RemoveMo(string moId);
    }
}
