/*
 * Turns parsed event-log events that pass DhcpScopeEvent validation into ExtChange records tagged
 * with the DHCP configuration audit flag, and passes them to a downstream conveyer. DhcpScope only
 * stores a scope string and hands it, through Analyze, to an Output instance that does the work.
 * Output.Write converts each event and asks EnqueueChange whether to emit it now or hold it,
 * because some related events arrive as several records that are merged or collapsed first. Held
 * changes sit in a per-instance list whose first entry is the anchor that later events are
 * compared to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventAnalysis.Filters.Comparers;
using SCMLib.Streams.Util;
using SCMLib.TaskInfo.Version3;
using SCMLib.WMIObjects;

namespace SCMLib.DataCollecting.DHCP
{
    class DhcpScope
    {
        private readonly string _dhcpScope;
        public DhcpScope(string dhcpScope)
        {
            _dhcpScope = dhcpScope;
        }

        private string GetDhcpScope()
        {
            return _dhcpScope;
        }

        /// <summary>
        /// Each call creates a new Output, so every returned conveyer has its own held queue; the
        /// scope string is forwarded to DhcpScopeAnalyzedEvent.
        /// </summary>
        public IOutputConveyer<_ParsedEventBase> Analyze(IOutputConveyer<ExtChange> nextLevelParser)
        {
            return new Output(nextLevelParser, GetDhcpScope());
        }

        internal class Output : IOutputConveyer<_ParsedEventBase>
        {
            private readonly IOutputConveyer<ExtChange> _output;
            private readonly string _dhcpScope;
            public Output(IOutputConveyer<ExtChange> output, string dhcpScope)
            {
                _output = output;
                _dhcpScope = dhcpScope;
            }

            /// <summary>
            /// Changes held back for merging, in arrival order; entry 0 is the anchor, and entry 1
            /// is checked for event 106 in the add sequence.
            /// </summary>
            private List<(ExtChange Change, ParsedEventBase ParsedEvent)> _enqueuedChanges = new List<(ExtChange Change, ParsedEventBase ParseEvent)>();

            private static bool mergeChanges = true;

            public void Flush()
            {
                // Held changes are written here only when the thread's named audit data slot holds
                // a value equal to Utils.REL; in either case the queue is left as is before the
                // downstream Flush.
                var data = Thread.GetData(Thread.GetNamedDataSlot(Utils.FLAG_THREAD_AUDIT));
                if (data != null && data.Equals(Utils.REL))
                {
                    foreach (var i in _enqueuedChanges)
                    {
                        _output.Write(i.Change);
                    }
                }
                _output.Flush();
            }

            public void Write(_ParsedEventBase _event)
            {
                // Events that are not ParsedEventBase, or whose id and source fail the validator,
                // are dropped without output.
                var ev = _event as ParsedEventBase;
                if (ev == null)
                    return;


                DhcpScopeEvent dhcpEvent;
                if (DhcpScopeEvent.Validator.IsValidEvent(ev.EventId, ev.EventSource))
                {
                    dhcpEvent = new DhcpScopeEvent(ev);
                }
                else
                    return;

                var dhcpAnalyzer = new DhcpScopeAnalyzedEvent(dhcpEvent, _dhcpScope);
                var exChange = new ExtChange();
                exChange.Change = dhcpAnalyzer.ConvertToChange();
                exChange.Audit = (AuditType)ReportFlags.DHCPConfiguration;
                // False means the change was held, folded into a held change or discarded, so
                // nothing is written now.
                if (!EnqueueChange(exChange, ev))
                    return;
                _output.Write(exChange);
            }

            private void FlushQueue()
            {
                // Writes every held change in arrival order, then empties the queue.
                _enqueuedChanges.ForEach(i => _output.Write(i.Change));
                _enqueuedChanges.Clear();
            }

            private bool EnqueueChange(ExtChange change, ParsedEventBase ev)
            {
                if (!mergeChanges)
                    return true;

                // On an empty queue this yields a default tuple whose Change is null, which the
                // checks below treat as nothing held.
                var firstEnqueued = (from i in _enqueuedChanges select i).FirstOrDefault();

                if (firstEnqueued.Change != null)
                {
                    if (MatchChanges(firstEnqueued.Change.Change, change.Change, false))
                    {
                        // Collapses an add sequence on one exact path: 107 is held, then 106 and
                        // 116 are appended; when 108 follows a held 107, 106 pair, the held
                        // entries are discarded and only the 108 change is written, with its
                        // details cleared. Example: 107, 106, 116, 108 produce one written change.
                        if (firstEnqueued.ParsedEvent.EventId == 107)//adding
                        {
                            if (ev.EventId == 106)//adding
                            {
                                _enqueuedChanges.Add((change, ev));
                                return false;
                            }

                            if (_enqueuedChanges.Count > 1 && _enqueuedChanges[1].ParsedEvent.EventId == 106)//added
                            {
                                if (ev.EventId == 116)//Subnet range added.
                                {
                                    _enqueuedChanges.Add((change, ev));
                                    return false;
                                }

                                if (ev.EventId == 108)//Added
                                {
                                    change.Change.Details.Clear();
                                    _enqueuedChanges.Clear();
                                    return true;
                                }
                            }
                        }

                        // A remove that matches a held modify is folded into the held change's
                        // details and is not written on its own.
                        if (firstEnqueued.Change.Change.ChangeType == ChangeType.modify && change.Change.ChangeType == ChangeType.remove)
                        {
                            DetailCombiner.CombineDetails(firstEnqueued.Change.Change, change.Change);
                            return false;
                        }

                        if (firstEnqueued.Change.Change.ChangeType == ChangeType.modify && change.Change.ChangeType == ChangeType.user)
                        {
                            _enqueuedChanges.Add((change, ev));
                            return false;
                        }
                    }
                }

                // A held 147 followed by a 145 with the same root path: the held change becomes a
                // rename, takes the 145 path and stays held, while the 145 change is retyped to
                // remove and written at once. Example: held path S\A and new path S\B give an IP
                // Address detail with new value A and old value B.
                if (firstEnqueued.Change != null && firstEnqueued.ParsedEvent.EventId == 147 && ev.EventId == 145 &&
                    MatchChanges(firstEnqueued.Change.Change, change.Change, true))

                {
                    //they are the same event, just came separately

                    var modChange = firstEnqueued.Change.Change;

                    //fixing the detail
                    modChange.ChangeType = ChangeType.rename;
                    modChange.Details.Add(new PropertyChange
                    {
                        Name = "IP Address",
                        NewValue = GetParentPath(modChange.ObjectPath) ?? string.Empty,
                        OldValue = GetParentPath(change.Change.ObjectPath) ?? string.Empty
                    });
                    modChange.ObjectPath = change.Change.ObjectPath;


                    change.Change.ChangeType = ChangeType.remove;

                    return true;
                }

                // No merge applied, so everything held is written first, keeping output in arrival
                // order.
                FlushQueue();

                //current change is a separate event and latter could be merged, enqueuing
                if (change.Change.ChangeType == ChangeType.modify || ev.EventId == 107 || ev.EventId == 147)
                {
                    // Modify changes and events 107 and 147 become new anchors because later
                    // events may merge into them.
                    _enqueuedChanges.Add((change, ev));
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Requires equal ObjectType and either identical ObjectPath or, when approxPath is
            /// set, equal paths after dropping the last backslash segment; then the result comes
            /// from WhoWhenComparer.SameWhoWhen.
            /// </summary>
            private bool MatchChanges(ScEvent ch1, ScEvent ch2, bool approxPath)
            {
                if (ch1.ObjectType.Equals(ch2.ObjectType) &&
                    (ch1.ObjectPath.Equals(ch2.ObjectPath) || (approxPath && GetRootPath(ch1.ObjectPath).Equals(GetRootPath(ch2.ObjectPath)))))
                {
                    return WhoWhenComparer.SameWhoWhen(ch1.WhoData, ch2.WhoData, true, true);
                }

                return false;
            }

            private string GetRootPath(string path)
            {
                return GetRootOrParentPath(path, true);
            }

            private string GetParentPath(string path)
            {
                return GetRootOrParentPath(path, false);
            }

            /// <summary>
            /// Splits at the last backslash: for S\A\B the root form gives S\A and the parent form
            /// gives B; a path with no backslash is returned unchanged.
            /// </summary>
            private string GetRootOrParentPath(string path, bool rootpath)
            {
                var index = path.LastIndexOf('\\');
                if (index != -1)
                {
                    path = rootpath ? path.Substring(0, index) : path.Substring(index + 1);
                }

                return path;
            }
        }
    }
}
