/*
 * Builds the change sink for one task in a single call: a new ChangeHandlerBuilder validates the
 * arguments and returns the composite of the snapshot processor and the buffering writer.
 */
using System;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;

internal static class ChangeHandlerFactory
{
    internal static IChangeBatchSink CreateChangeHandler(TaskDescriptor configuration, CrvmSession session, System.Threading.CancellationToken cancellationToken, IHealthDataProvider healthDataProvider, AuditArchiveConfiguration archiveConfiguration, Action processDataProcessed)
    {
        var builder = new ChangeHandlerBuilder(configuration, session, cancellationToken, healthDataProvider, archiveConfiguration, processDataProcessed);
        return builder.Build();
    }
}
