/*
 * Turns a report's stored events into a flat sequence of activity-record nodes, for example as
 * items for an email. Create asks the report source for four kinds of data: security, view and
 * audit events, plus snapshot changes. Each kind's data-set accessors go through a
 * DataSetCustomReader, which is given the log writer. The records it returns are translated by one
 * shared AuditChangeFactory into AuditChange values, keeping only the Visible mask. The four
 * result streams are concatenated in that fixed order, and each change is wrapped into an IACNode
 * carrying the audit system, managed object and item value given to the constructor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.AuditArchive;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using System;

namespace Ellavan.Spa.Core.Reports.Email
{
    public class EmailChangeItemsFactory<TKey, TPosition>: ICreationPolicy<IEnumerable<IACNode>>
    {
        public EmailChangeItemsFactory(IReportData<TKey, TPosition> source, Guid auditSystem, IManagedObject managedObject, string itemValue, IDataSetWriter<LogEventInfo> logWriter, IFormatProvider formatProvider, IDataSetReaderLogEventFactory logEventFactory)
        {
            _source = source;
            _logWriter = logWriter;
            _formatProvider = formatProvider;
            _logEventFactory = logEventFactory;
            _auditSystem = auditSystem;
            _ManagedObject = managedObject;
            _ItemValue = itemValue;
        }

        public IEnumerable<IACNode> Create()
        {
            // The four fetches and the ReadSkippingErrors calls run when Create is called. The
            // final SelectMany and Select are deferred, so nodes are built only as the caller
            // enumerates them, and a new NodeFactory is made for each record.
            var auditEvents = _source.GetAuditEvents();
            var securityEvents = _source.GetSecurityEvents();
            var viewEvents = _source.GetViewEvents();
            var snapshotChanges = _source.GetSnapshotChanges();
            // One translator serves all four record types, since ReadSkippingErrors takes it as an
            // IContextCreationPolicy for each T.
            var eventTranslator = new AuditChangeFactory(_formatProvider, VisibilityMasks.Visible);
            return new[]
                {
                    ReadSkippingErrors(securityEvents.Select(x => Utils.SafeCast<IDataSetAccessor<SecurityEvent>>(x.DataSetAccessor)), eventTranslator),
                    ReadSkippingErrors(viewEvents.Select(x => Utils.SafeCast<IDataSetAccessor<ViewEvent>>(x.DataSetAccessor)), eventTranslator),
                    ReadSkippingErrors(auditEvents.Select(x => Utils.SafeCast<IDataSetAccessor<Event>>(x.DataSetAccessor)), eventTranslator),
                    ReadSkippingErrors(snapshotChanges.Select(x => Utils.SafeCast<IDataSetAccessor<SnapshotChange>>(x.DataSetAccessor)), eventTranslator),
                }
                .SelectMany(x => x)
                .Select(x => ActivityRecordHelper.GetActivityRecordNode(x, null, _auditSystem, _ManagedObject, _ItemValue, new NodeFactory()));
        }

        /// <summary>
        /// Reads every record from the accessors with the log-event factory and log writer, then
        /// maps each one to an AuditChange through y.Create.
        /// </summary>
        private IEnumerable<AuditChange> ReadSkippingErrors<T>(IEnumerable<IDataSetAccessor<T>> x, IContextCreationPolicy<AuditChange, T> y) where T : class
        {
            return new DataSetCustomReader(_logEventFactory).GetRecords(x, _logWriter).Select(y.Create);
        }

        private readonly IReportData<TKey, TPosition> _source;
        private readonly IDataSetWriter<LogEventInfo> _logWriter;
        private readonly IFormatProvider _formatProvider;
        private readonly IDataSetReaderLogEventFactory _logEventFactory;
        private readonly Guid _auditSystem;
        private readonly string _ItemValue;
        private readonly IManagedObject _ManagedObject;
    }
}
