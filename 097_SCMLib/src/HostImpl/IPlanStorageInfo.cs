/*
 * Declares internal views of a plan's storage. These are binary and node-level output conveyers
 * for the activity queue and summary, the summary storage manager, the queue's twin storage I/O,
 * and enqueue and upload counters. A separate interface exposes a collection status.
 */
using SCMLib.ConfServer.DataCollection;
using SCMLib.Storage;
using SCMLib.Streams.Util;
using Ellavan.AuditCore;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.HostImpl
{
    interface IPlanStorageInfo
    {
        IOutputConveyer<byte[]> ActivityQueueBinaryOutput { get; }
        IOutputConveyer<byte[]> ActivitySummaryBinaryOutput { get; }
        IOutputConveyer<IACNode> ActivityQueueOutput { get; }
        IOutputConveyer<IACNode> ActivitySummaryOutput { get; }
        TwinStorageManager ActivitySummaryStorage { get; }
        AuditArchive.TwinStorageIo<IACNode> ActivityQueueIo { get; }
        long EnqueCounter { get; }
        long UploadCounter { get; }
    }


    interface IStatusProvider
    {
        DataCollectionStatus Status { get; }
    }
}
