/*
 * Forwards LUG events whose id is in LUG.EventBasedEventIds to a downstream conveyer as ExtChange
 * records. Each event is converted through AnalyzedEvent and W2k8LugEvent, and events the
 * lower-bound time filter rejects are dropped.
 */
using System;
using System.Linq;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters;
using SCMLib.Streams.Util;
using SCMLib.TaskInfo.Version3;
using SCMLib.WMIObjects;
using ParsedEventBase = SCMLib.EventAnalysis.Events.ParsedEventBase;

// ReSharper disable once CheckNamespace
namespace SCMLib.EventAnalysis.AuditTypes.LUG.Outputs
{
    internal class EventbasedOutput : IOutputConveyer<_ParsedEventBase>
    {
        private readonly EventTimeFilter _lowerBoundFilter;
        private readonly IOutputConveyer<ExtChange> _output;

        public EventbasedOutput(IOutputConveyer<ExtChange> output, EventTimeFilter lowerBoundFilter)
        {
            _output = output;
            _lowerBoundFilter = lowerBoundFilter;
        }
        /// <summary>
        /// Holds no state of its own; flushing only passes through.
        /// </summary>
        public void Flush()
        {
            _output.Flush();
        }


        public void Write(_ParsedEventBase data)
        {
            var ev = data as ParsedEventBase;

            if (ev == null ||
                !W2k8LugEvent.Validator.IsValidEvent(ev.EventId, ev.EventSource) ||
                !LUG.EventBasedEventIds.Contains(ev.EventId))
                return;

            // Conversion runs before the time check. Only the first converted change is forwarded,
            // so an empty result would throw.
            var converted = new AnalyzedEvent(new W2k8LugEvent(ev)).ConvertToChange();
            if (_lowerBoundFilter.Filter(data))
                _output.Write(new ExtChange { Change = converted[0], Audit = (AuditType)ReportFlags.LUG});
        }
    }
}
