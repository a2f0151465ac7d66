/*
 * Read-only view of one activity record, made of scalar fields plus nested Account,
 * NetworkInfoItems and Details views. Every scalar property has a field of the same name in
 * Names.ActivityRecord. The nested views match its Account, NetworkInfo and Details classes.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    using System;
    using System.Collections.Generic;

    public interface IReadOnlyActivityRecord
    {
        Guid CorrelationId { get; }

        string ObjectPath { get; }

        string ObjectType { get; }

        int Action { get; }

        string Where { get; }

        DateTime Time { get; }

        IReadOnlyAccount Account { get; }

        IEnumerable<IReadOnlyNetworkInfo> NetworkInfoItems { get; }

        IReadOnlyRecordDetails Details { get; }

        Guid AuditSystem { get; }

        Guid ManagedObject { get; }

        string ManagedObjectName { get; }

        string AuditItemValue { get; }

        string AuditItemType { get; }

        int MatchedRecordsCount { get; }
    }
}
