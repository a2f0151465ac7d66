/*
 * Groups a record's detail items into eight typed sequences. Each element type has its own Build
 * overload in IActivityRecordNodeAttributesBuilder and its own names class under Names, such as
 * PropertyChange or PropertyNameValue.
 */
using System.Collections.Generic;

namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    public interface IReadOnlyRecordDetails
    {
        IEnumerable<IReadOnlyPropertyValue> Properties { get; }

        IEnumerable<IReadOnlyPropertyChange> Changes { get; }

        IEnumerable<IReadOnlyPropertyMultipleChange> MultipleChanges { get; }

        IEnumerable<IReadOnlyDynamicPropertyChange> DynamicChanges { get; }

        IEnumerable<IReadOnlyPropertyNameChange> NameChanges { get; }

        IEnumerable<IReadOnlyAttemptPropertyChange> AttemptChanges { get; }

        IEnumerable<IReadOnlyPropertyNameValue> NameValueProperties { get; }

        IEnumerable<IReadOnlyPropertyErrorCauseMessage> ErrorCauseMessages { get; }
    }
}
