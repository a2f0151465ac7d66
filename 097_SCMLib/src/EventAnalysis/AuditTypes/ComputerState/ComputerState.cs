/*
 * Wraps an output conveyer so that parsed system events about shutdown and service state become
 * computer-state changes. Analyze returns a conveyer whose Write checks each incoming event
 * against the validator, builds an analyzed event and writes an ExtChange to the source. 1074 and
 * 1075 events are never written. Instead, their user and reason are kept in an EventData field,
 * attached to the next 6006 event and then cleared. Flush passes straight through to the source.
 * Because this state lives in a single conveyer instance, the pairing depends on events arriving
 * in order through that same instance.
 */
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using SCMLib.Streams.Util;
using SCMLib.TaskInfo.Version3;
using SCMLib.WMIObjects;

namespace SCMLib.EventAnalysis.AuditTypes.ComputerState
{
    internal class ComputerState
    {
        private readonly string _serverName;

        public ComputerState(string serverName)
        {
            _serverName = serverName;
        }

        public string ServerName => _serverName;

        public IOutputConveyer<_ParsedEventBase> Analyze(IOutputConveyer<ExtChange> _source)
        {
            return new ComputerStateReceivingConveyer(_source, ServerName);
        }

        private sealed class ComputerStateReceivingConveyer : IOutputConveyer<_ParsedEventBase>
        {
            private readonly IOutputConveyer<ExtChange> _source;
            private readonly string _serverName;
            /// <summary>
            /// Carries the user, reason and reason code from the latest 1074 event until a 1075 or
            /// 6006 clears them; as a struct field, its members are updated in place.
            /// </summary>
            private EventData _data;

            public ComputerStateReceivingConveyer(IOutputConveyer<ExtChange> source, string serverName)
            {
                _source = source;
                _serverName = serverName;
            }

            public void Flush()
            {
                _source.Flush();
            }

            public void Write(_ParsedEventBase src)
            {
                // Events that are not a ParsedEventBase are dropped without output.
                var winlogEventBase = src as ParsedEventBase;
                if (winlogEventBase == null)
                {
                    return;
                }

                ComputerStateEvent newEvent;
                if (ComputerStateEvent.Validator.IsValidEvent(winlogEventBase.EventId, winlogEventBase.EventSource))
                {
                    newEvent = new ComputerStateEvent(winlogEventBase);
                }
                else
                {
                    return;
                }

                var analyzedEvent = new ComputerStateAnalyzedEvent(newEvent, _serverName);

                if (analyzedEvent.SomeEvent.EventId == 1074)
                {
                    //then we should store this information and try to join it with 6006 event
                    if (string.IsNullOrEmpty(_data.Reason))
                    {
                        _data.Who = newEvent.ShutDownUser;
                        _data.Reason = newEvent.Reason;
                        _data.ReasonCode = newEvent.ReasonCode;
                    }
                    else
                    {
                        if (!(newEvent.ReasonCode == 327935u))
                        {
                            _data.Who = newEvent.ShutDownUser;
                            _data.Reason = newEvent.Reason;
                            _data.ReasonCode = newEvent.ReasonCode;
                        }
                    }
                    // A 1074 produces no output of its own.
                    return;
                }
                else if (analyzedEvent.SomeEvent.EventId == 1075)
                {
                    // A 1075 discards the pending data so that it cannot attach to a later 6006.
                    _data.Who = null;
                    _data.Reason = null;
                    _data.ReasonCode = null;
                    return;
                }
                else if (analyzedEvent.SomeEvent.EventId == 6006)
                {
                    // Setting WhoAccuracy to ABSOLUTE makes ConvertToChange copy Who into the
                    // subject.
                    if (!string.IsNullOrEmpty(_data.Who))
                    {
                        analyzedEvent.Who = _data.Who;
                        analyzedEvent.WhoAccuracy = PropertyAccuracy.ABSOLUTE;
                    }

                    if (!string.IsNullOrEmpty(_data.Reason))
                    {
                        var detail = new PropertyNameChange();
                        // The stored reason becomes a name-only detail after a fixed prefix.
                        detail.Name = Constants.POSSIBLE_ADMIN_ROW + _data.Reason;
                        analyzedEvent.AddDetails(detail);
                    }

                    // Cleared after use, so one 1074 attaches to at most one 6006.
                    _data.Who = null;
                    _data.Reason = null;
                    _data.ReasonCode = null;
                }
                
                // Only 6005, 6006 and 6008 reach this point; each is written as a change with the
                // general audit flag.
                var windowsChange = new ExtChange
                {
                    Change = analyzedEvent.ConvertToChange(),
                    Audit = (AuditType)ReportFlags.General
                };

                _source.Write(windowsChange);
            }
        }
    }
}
