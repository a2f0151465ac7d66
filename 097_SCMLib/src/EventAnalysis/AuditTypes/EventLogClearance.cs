/*
 * Wraps an ExtChange output so that parsed events written to it are filtered to event-log
 * clearance events, turned into ScEvent changes and forwarded.
 */
using SCMLib.Streams;
using SCMLib.Streams.Util;
using SCMLib.WMIObjects;
using SCMLib.TaskInfo.Version3;
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes
{
    #region EventNormalizer
    internal class EventLogClearance
    {
        public IOutputConveyer<_ParsedEventBase> Analyze(IOutputConveyer<ExtChange> input)
        {
            return new LogClearingNormalizer(input);
        }

        private sealed class LogClearingNormalizer : IOutputConveyer<_ParsedEventBase>
        {
            private IOutputConveyer<ExtChange> inputConveyer;

            public LogClearingNormalizer(IOutputConveyer<ExtChange> input)
            {
                inputConveyer = input;
            }

            #region IOutputConveyer implementation
            /// <summary>
            /// Only forwards to the wrapped conveyer; nothing is buffered at this level.
            /// </summary>
            public void Flush()
            {
                inputConveyer.Flush();
            }

            public void Write(_ParsedEventBase data)
            {
                // Silently drops anything that is not a ParsedEventBase or that fails
                // EventLogClearanceEvent.Validator; each accepted event becomes one change flagged
                // General.
                ParsedEventBase real = data as ParsedEventBase;
                if (real == null)
                    return;
                if (!EventLogClearanceEvent.Validator.IsValidEvent(real.EventId, real.EventSource))
                    return;

                EventLogClearanceEvent ef = new EventLogClearanceEvent(real);
                var ale = new EventLogClearanceAnalyzedEvent(ef);

                ExtChange change = new ExtChange();
                change.Change = ale.ConvertToChange();
                change.Audit = ReportFlags.General;
                inputConveyer.Write(change);
            }
            #endregion
        }
    }
    #endregion
}
