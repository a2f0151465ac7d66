using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.Services;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Library.DatabaseManagment;

namespace Ellavan.SQLA.Library.DataClassification
{
    /// <summary>
    /// Patches a container's activity records with the data classification of the objects they
    /// touch, as the host service's data classification gives it. That classification was not
    /// shipped (the host's processor keeps the collectors' requests and classifies nothing), so the
    /// records pass unchanged.
    /// </summary>
    public sealed class DataClassificationPatcher : INodePatcher, IDisposable
    {
        private readonly string containerId;
        private readonly IHostServiceProvider hostServices;
        private readonly DataClassificationOmit omits;
        private readonly ConnectionFactory connectionFactory;
        private readonly EventWriter log;

        public DataClassificationPatcher(string containerId, IHostServiceProvider hostServices, DataClassificationOmit omits,
            ConnectionFactory connectionFactory, EventWriter log)
        {
            this.containerId = containerId;
            this.hostServices = hostServices;
            this.omits = omits;
            this.connectionFactory = connectionFactory;
            this.log = log;
        }

        public void Patch(IEnumerable<IACNode> arNode)
        {
        }

        public void Dispose()
        {
        }
    }
}
