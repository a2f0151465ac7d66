/*
 * Extends IOutputConveyer<T> with a read-only BulkSize given as a long.
 */
using System;
using System.Collections.Generic;
using SCMLib.Streams.Util;

namespace SCMLib.HostImpl.AuditArchive
{
    public interface IBulkOutputConveyer<T> : IOutputConveyer<T>
    {
        long BulkSize { get; }
    }
}
