/*
 * Builds a processing chain for registry audit events and uses it to attach "who" data to change
 * records that already exist. Analyze builds the chain from the inside out: OutputConveyer is
 * built first and indexes the supplied ExtChanges by audit type, an optional Windows 2008 filter
 * wraps it, and FirstStepOutputConveyer goes outermost, so callers write raw parsed events to it.
 * Each raw event is wrapped as an object-access event for its log version, kept only if it targets
 * a registry object type, analyzed into ScEvents, and merged into the matching stored changes. The
 * merge helpers change the target ScEvent's WhoData in place. OutputConveyer.Write forwards
 * nothing downstream; it passes on only Flush calls.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using SCMLib.DatabaseManagement;
using SCMLib.ServerAnalysis;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Events.ObjectAccess;
using SCMLib.EventAnalysis.Events.ObjectAccess.Filters;
using SCMLib.EventAnalysis.Events.ObjectAccess.RegistryAccess;
using SCMLib.WMIObjects;
using SCMLib.Streams.Util.Filters;
using SCMLib.EventAnalysis.Rules;
using System.Text.RegularExpressions;

namespace SCMLib.EventAnalysis.AuditTypes.Registry
{
    /// <summary>
    /// Stateless apart from the node and log type given at construction; the merge helpers are
    /// static and shared with the nested conveyers.
    /// </summary>
    class Registry
    {
        #region Fields
        readonly BaseNode _node;
        /// <summary>
        /// Chooses which event wrapper FirstStepOutputConveyer builds and whether the W2K8 filter
        /// is put into the chain.
        /// </summary>
        readonly WinLog _logType;
        #endregion

        #region Constructor
        public Registry(BaseNode node, WinLog logType)
        {
            _node = node;
            _logType = logType;
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Returns the head of the chain. extChanges is read once while OutputConveyer is built, so
        /// changes added to the collection later are never matched, but their Change objects are
        /// kept by reference and changed by the merges.
        /// </summary>
        public SCMLib.Streams.Util.IOutputConveyer<_ParsedEventBase> Analyze(SCMLib.Streams.Util.IOutputConveyer<ExtChange> outputConveyer, ICollection<ExtChange> extChanges)
        {
            SCMLib.Streams.Util.IOutputConveyer<RegistryEvent> result = new OutputConveyer(outputConveyer, extChanges);
            Filter<RegistryEvent>  patchFilter =  null;
            // Only W2K8 logs get the extra filter stage; for the other log types,
            // FirstStepOutputConveyer writes straight into OutputConveyer.
            if (_logType == WinLog.W2K8)
            {
                patchFilter = new W2k8RegistryFilter(20000);
            }
            if (patchFilter != null)
            {
                result = patchFilter.CreateOutputConveyer(result);
            }
            // Resulting order for W2K8 is FirstStepOutputConveyer, then the filter conveyer, then
            // OutputConveyer.
            return new FirstStepOutputConveyer(result, _node, _logType);
        }
        /// <summary>
        /// Rules by target change type. A Modify target takes data only from a Modify source,
        /// merged by value. A Create target merges by value from a Modify source, and has its
        /// WhoData replaced by clones when the source is a Create. A Delete target has its WhoData
        /// replaced by clones whatever the source type. Any other target type is left unchanged.
        /// Cloning keeps the target from sharing SubjectData instances with the source.
        /// </summary>
        private static void Merge(ScEvent from, ScEvent to)
        {
                //add who data, merge details
                switch (to.ChangeType)
                {
                    case ChangeType.Modify:
                        if (from.ChangeType == ChangeType.Modify)
                        {
                            MergeByRegistryValue(from, to);
                        }
                        break;
                    case ChangeType.Create:
                        if (from.ChangeType == ChangeType.Modify)
                        {
                            MergeByRegistryValue(from, to);
                        }
                        if (from.ChangeType == ChangeType.Create)
                        {
                            //replace
                            to.WhoData.Clear();
                            foreach (SubjectData sd in from.WhoData)
                            {
                                to.WhoData.Add((SubjectData)sd.Clone());
                            }
                        }
                        break;
                    case ChangeType.Delete:
                        //replace
                        to.WhoData.Clear();
                        foreach (SubjectData sd in from.WhoData)
                        {
                            to.WhoData.Add((SubjectData)sd.Clone());
                        }
                        break;
                }
        }

        /// <summary>
        /// Puts the source detail names into a set compared by PropertiesNameComparer and walks the
        /// target details. If any target detail name is missing from the source, the method returns
        /// and appends nothing. A target DynamicPropertyChange whose NewValue is null clears the
        /// target WhoData before the append. When the source has no details, the check is skipped
        /// and the source who data is always appended. Example: source {A,B}, target {A with null
        /// NewValue} gives cleared then appended; target {C} leaves the target untouched.
        /// </summary>
        private static void MergeByRegistryValue(ScEvent from, ScEvent to)
        {
            if (from.Details.Count > 0)
            {
                SCMLib.Streams.Util.HashSet20<IScDetail> toNames = new SCMLib.Streams.Util.HashSet20<IScDetail>(new SCMLib.EventAnalysis.Filters.Comparers.PropertiesNameComparer());

                toNames.Put(from.Details);

                foreach (IScDetail detail in to.Details)
                {
                    if (!toNames.Contains(detail))
                    {
                        return;
                    }
                    DynamicPropertyChange propertyChange = detail as DynamicPropertyChange;
                    if (propertyChange != null)
                    {
                        if (propertyChange.NewValue == null)
                        {
                            to.WhoData.Clear();
                        }
                    }
                }
                
            }
            foreach (SubjectData subjectData in from.WhoData)
            {
                to.WhoData.Add((SubjectData)subjectData.Clone());
            }
        }

        /// <summary>
        /// The key template is matched case-insensitively against parentKeyName. When the record
        /// also has a value template, overrideWhoData is set and the first PropertyChange in the
        /// source whose name matches is searched for. If the source holds no PropertyChange,
        /// valueNameMatch stays null and only the key match counts.
        /// </summary>
        private static void MergeByRegistryValueMatch(ScEvent from, ScEvent to, RegistryRecord registryRecord, string parentKeyName)
        {
            #region determine whether there are changes of registry value or not
            bool overrideWhoData = false;
            Match valueMatch = Regex.Match(parentKeyName, registryRecord.registryKey.template,
                                                RegexOptions.IgnoreCase);
            Match valueNameMatch = null;

            if (registryRecord.registryValue != null)
            {
                overrideWhoData = true;
                PropertyChange propertyChange = null;
                foreach (IScDetail detail in from.Details)
                {
                    propertyChange = detail as PropertyChange;
                    if(propertyChange != null)
                    {
                        valueNameMatch = Regex.Match(propertyChange.Name, registryRecord.registryValue.template,
                                            RegexOptions.IgnoreCase);
                        if (valueNameMatch.Success)
                        {
                            break;
                        }
                    }
                }
            }
            #endregion

            // valueNameMatch holds the last name tried, and the loop breaks on success. So this
            // rejects the event when the key fails, or when names were tested and none matched.
            if(!valueMatch.Success ||
                (valueNameMatch != null && !valueNameMatch.Success))
            {
                return;
            }
            
            switch (to.ChangeType)
            {
                // Modify targets only collect who data from Modify sources, appended after the
                // existing entries.
                case ChangeType.Modify:
                    if (from.ChangeType != ChangeType.Modify)
                    {
                        return;
                    }
                    foreach (SubjectData sd in from.WhoData)
                    {
                        to.WhoData.Add((SubjectData)sd.Clone());
                    }
                    break;
                // With no value template, who data is copied only into a Create target that has
                // none yet, so the Clear below removes nothing. With a value template, clones from
                // a Modify source are appended.
                case ChangeType.Create:
                    if (!overrideWhoData)
                    {
                        if (to.WhoData.Count > 0)
                        {
                            return;
                        }
                        //replace
                        to.WhoData.Clear();
                        foreach (SubjectData sd in from.WhoData)
                        {
                            to.WhoData.Add((SubjectData)sd.Clone());
                        }
                    }
                    else
                    {
                        if (from.ChangeType != ChangeType.Modify)
                        {
                            return;
                        }
                        foreach (SubjectData sd in from.WhoData)
                        {
                            to.WhoData.Add((SubjectData)sd.Clone());
                        }
                    }
                    break;
                // With no value template, the who data is replaced. With one, only a Modify source
                // counts, and the old entries are cleared only when a property name actually
                // matched; otherwise the clones are appended.
                case ChangeType.Delete:
                    if (!overrideWhoData)
                    {
                        //replace
                        to.WhoData.Clear();
                        foreach (SubjectData sd in from.WhoData)
                        {
                            to.WhoData.Add((SubjectData)sd.Clone());
                        }
                    }
                    else 
                    {
                        if (from.ChangeType != ChangeType.Modify)
                        {
                            return;
                        }
                        //replace
                        if (valueNameMatch != null)
                        {
                            to.WhoData.Clear();
                        }
                        foreach (SubjectData sd in from.WhoData)
                        {
                            to.WhoData.Add((SubjectData)sd.Clone());
                        }
                    }
                    break;
                default:
                    return;
            }
        }
        #endregion
        #region FirstStepOutputConveyer
        /// <summary>
        /// First stage: turns generic parsed events into RegistryEvents tied to this node.
        /// </summary>
        sealed class FirstStepOutputConveyer : SCMLib.Streams.Util.IOutputConveyer<_ParsedEventBase>
        {
            readonly WinLog _logType;
            readonly BaseNode _node;
            readonly SCMLib.Streams.Util.IOutputConveyer<RegistryEvent> _outConveyer;
            public FirstStepOutputConveyer(SCMLib.Streams.Util.IOutputConveyer<RegistryEvent> outputConveyer, BaseNode node, WinLog logType)
            {
                _outConveyer = outputConveyer;
                _logType = logType;
                _node = node;
            }
            #region IOutputConveyer<ParsedEvent> Members

            public void Flush()
            {
                _outConveyer.Flush();
            }

            public void Write(_ParsedEventBase item)
            {
                // Items that are not ParsedEventBase are dropped silently.
                ParsedEventBase evt = item as ParsedEventBase;
                if (evt == null)
                {
                    return;
                }
                OaEvent result;

                // Each log version is checked with OaEvent.Validator before its wrapper is built.
                // An unknown log type or a rejected event ID or source drops the event.
                if (_logType == WinLog.W2K && OaEvent.Validator.IsValidEvent(evt.EventId, evt.EventSource))
                {
                    result = new W2kRegistryEvent(evt);
                }
                else if (_logType == WinLog.W2K3 && OaEvent.Validator.IsValidEvent(evt.EventId, evt.EventSource))
                {
                    result = new W2k3RegistryEvent(evt);
                }
                else if (_logType == WinLog.W2K8 && OaEvent.Validator.IsValidEvent(evt.EventId, evt.EventSource))
                {
                    result = new W2k8RegistryEvent(evt);
                }
                else
                {
                    return;
                }
                // Drops object-access events whose object type is not a registry type.
                if (!RegistryEvent.ValidObjectType(result.ObjectType))
                {
                    return;
                }
                RegistryEvent re = new RegistryEvent(_node, result);
                _outConveyer.Write(re);
            }

            #endregion
        }
        #endregion

        #region OutputConveyer
        /// <summary>
        /// Last stage: indexes the stored changes once. Key and link changes are grouped by
        /// ObjectPath, ignoring case. Value changes stay in a flat list because they are matched by
        /// regex, not by path.
        /// </summary>
        sealed class OutputConveyer : SCMLib.Streams.Util.IOutputConveyer<RegistryEvent>
        {
            readonly Dictionary<string, List<ExtChange>> _registryKeyGuidMap = new Dictionary<string, List<ExtChange>>(StringComparer.OrdinalIgnoreCase);
            readonly List<ExtChange> _registryValueGuidMap = new List<ExtChange>();
            readonly Dictionary<string, List<ExtChange>> _registryLinkGuidMap = new Dictionary<string, List<ExtChange>>(StringComparer.OrdinalIgnoreCase);
            readonly SCMLib.Streams.Util.IOutputConveyer<ExtChange> _outputConveyer;
            public OutputConveyer(SCMLib.Streams.Util.IOutputConveyer<ExtChange> outputConveyer, ICollection<ExtChange> extChanges)
            {
                _outputConveyer = outputConveyer;
                foreach(ExtChange extChange in extChanges)
                {
                    // ExtChanges with other audit types are ignored and never merged.
                    switch(extChange.Rule.auditType)
                    {
                        case WMIAuditType.RegistryKey:
                            List<ExtChange> _extChanges = null;
                            if (!_registryKeyGuidMap.TryGetValue(extChange.Change.ObjectPath, out _extChanges))
                            {
                                _extChanges = new List<ExtChange>();
                                _registryKeyGuidMap[extChange.Change.ObjectPath] = _extChanges;
                            }
                            _extChanges.Add(extChange);
                            break;
                        case WMIAuditType.RegistryValue:
                            _registryValueGuidMap.Add(extChange);
                            break;
                        case WMIAuditType.RegistryLink:
                            List<ExtChange> _registryLinks = null;
                            if (!_registryLinkGuidMap.TryGetValue(extChange.Change.ObjectPath, out _registryLinks))
                            {
                                _registryLinks = new List<ExtChange>();
                                _registryLinkGuidMap[extChange.Change.ObjectPath] = _registryLinks;
                            }
                            _registryLinks.Add(extChange);
                            break;
                    }
                }
            }
            #region IOutputConveyer<RegistryEvent> Members

            public void Flush()
            {
                _outputConveyer.Flush();
            }

            /// <summary>
            /// Converts one RegistryEvent into zero or more ScEvents and merges each one first by
            /// key path, then against the value rules. Any exception is traced and swallowed, so
            /// one bad event does not stop the stream.
            /// </summary>
            public void Write(RegistryEvent item)
            {
                try
                {
                    AnalyzedRegistryEvent re = new AnalyzedRegistryEvent(item);
                    foreach (ScEvent _re in re.ConvertToChange())
                    {
                        MergeByRegistryKey(_re);

                        MergeByRegistryLink(_re);
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Registry event {0} ({1}) analysis failed: {2}", item.EventId, item.ObjectName, e);
                }
            }
            #endregion

            private void MergeByRegistryKey(ScEvent from)
            {
                if(from.ObjectPath == null)
                {
                    return;
                }
                // On a miss, TryGetValue sets changes to null; the ?? turns that into an empty
                // list so the loop runs zero times.
                List<ExtChange> changes = new List<ExtChange>();
                _registryKeyGuidMap.TryGetValue(from.ObjectPath, out changes);
                changes = changes ?? new List<ExtChange>();
                foreach (ExtChange extChange in changes)
                {
                    ScEvent _to = extChange.Change;
                    Registry.Merge(from, _to);
                }
                
            }
            private void MergeByRegistryLink(ScEvent from)
            {
                if (from.ObjectPath == null)
                {
                    return;
                }
                string regKeyName = string.Empty;
                // The literal has two leading backslashes. Example:
                // "\\Registry\Machine\SOFTWARE\X" gives "SOFTWARE\X". Paths without that prefix
                // leave regKeyName empty, and the empty name is still matched against every
                // template.
                if (from.ObjectPath.StartsWith(@"\\Registry\Machine\", StringComparison.OrdinalIgnoreCase))
                {
                    regKeyName = from.ObjectPath.Substring(@"\\Registry\Machine\".Length);
                }

                // Every value-audit change is tried against each source event with every registry
                // record of its rule. A rule that is not a RegistryLinkRule makes the cast throw,
                // which Write catches and traces.
                foreach (ExtChange extChange in _registryValueGuidMap)
                {
                    ScEvent _to = extChange.Change;
                    foreach (RegistryRecord registryRecord in ((RegistryLinkRule)extChange.Rule).registryRecords)
                    {
                        Registry.MergeByRegistryValueMatch(from, _to, registryRecord, regKeyName);
                    }      
                }                
            }
            
        }
        #endregion
    }
}
