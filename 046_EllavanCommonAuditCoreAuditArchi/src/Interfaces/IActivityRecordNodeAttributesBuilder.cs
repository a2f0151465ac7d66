/*
 * Declares one Build overload per kind of activity-record data, each taking a target node and one
 * read-only source. The compiler picks the overload from the static type of the source, so callers
 * need no type checks of their own.
 */
using Ellavan.AuditCore;
using System.Collections.Generic;

namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    public interface IActivityRecordNodeAttributesBuilder
    {
        void Build(IACNode node, IReadOnlyActivityRecord source);

        void Build(IACNode node, IReadOnlyPropertyValue source);

        void Build(IACNode node, IReadOnlyPropertyChange source);

        void Build(IACNode node, IReadOnlyPropertyMultipleChange source);

        void Build(IACNode node, IReadOnlyDynamicPropertyChange source);

        void Build(IACNode node, IReadOnlyAttemptPropertyChange source);

        void Build(IACNode node, IReadOnlyPropertyNameChange source);

        /// <summary>
        /// Takes every network entry of a record in one call rather than one item at a time,
        /// matching IReadOnlyActivityRecord.NetworkInfoItems.
        /// </summary>
        void Build(IACNode node, IEnumerable<IReadOnlyNetworkInfo> source);

        void Build(IACNode node, IReadOnlyAccount source);
        void Build(IACNode node, IReadOnlyPropertyNameValue source);

        void Build(IACNode node, IReadOnlyPropertyErrorCauseMessage source);
    }
}
