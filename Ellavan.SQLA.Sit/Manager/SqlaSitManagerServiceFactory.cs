using System;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Manager;
using Ellavan.Common.Sit.Status.EventViewer;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.SQLA.Sit.Manager
{
    /// <summary>
    /// Makes the SQL auditing state-in-time manager: one service that is also the status calculator,
    /// with its own cancellation source.
    /// </summary>
    public sealed class SqlaSitManagerServiceFactory : ICreationPolicy<SitServiceProducts>
    {
        private readonly ICreationPolicy<string, ITracer> tracer;
        private readonly ICreationPolicy<IConfigServer> configServer;
        private readonly ICreationPolicy<ISitEventWriter> eventWriter;
        private readonly Func<string, bool> checkItemType;
        private readonly bool ignoreUnknownStatuses;
        private readonly TimeSpan delayStatusesCalculation;

        public SqlaSitManagerServiceFactory(ICreationPolicy<string, ITracer> tracer, ICreationPolicy<IConfigServer> configServer,
            ICreationPolicy<ISitEventWriter> eventWriter, Func<string, bool> checkItemType, bool ignoreUnknownStatuses,
            TimeSpan delayStatusesCalculation)
        {
            this.tracer = tracer;
            this.configServer = configServer;
            this.eventWriter = eventWriter;
            this.checkItemType = checkItemType;
            this.ignoreUnknownStatuses = ignoreUnknownStatuses;
            this.delayStatusesCalculation = delayStatusesCalculation;
        }

        public SitServiceProducts Create()
        {
            var cancellation = new SitCancellationTokenSource();
            var manager = new SqlaSitManagerService(tracer.Create("SqlaSitManager"), configServer, eventWriter,
                checkItemType, ignoreUnknownStatuses, delayStatusesCalculation, cancellation);
            return new SitServiceProducts
            {
                Service = manager,
                StatusCalculator = manager,
                CancellationTokenSource = cancellation
            };
        }
    }
}
