using System.Collections.Generic;
using Ellavan.AuditCore;

/// <summary>
/// One step of the change-handler chain: takes a batch of activity records built from a session's
/// changes. Written from its implementations (buffering, snapshot, composite) and ChangesConsumer.
/// </summary>
internal interface IChangeBatchSink
{
    void SaveChanges(IEnumerable<IACNode> changes);
}
