/*
 * Turns two WMI snapshot dumps into a filtered list of change records. Compare loads both
 * snapshots into WMIDump objects, diffs them into a third dump, and turns the added, removed and
 * modified objects into ScEvent-based ExtChange items. Each of these goes through FilterEvents,
 * which applies the audit filter and then expands every surviving change through the property
 * rules in ProcessChanges and ProcessRule. Device objects are built separately and skip all
 * filtering. The instance keeps both configurations, the session version, a parser and a shared
 * properties dictionary, and reuses them on every call.
 */
using System.Linq;

namespace SCMLib.WMIObjects
{
    /// <summary>
    /// Provides WMI Object Events.
    /// </summary>
    public class WMIChangeBuilder
    {
        /// <summary>
        /// Default rule table, keyed by (object path or class prefix, property name) as
        /// ProcessChanges looks it up. The static constructor loads it once per process, and the
        /// short ProcessChanges overload uses it for every recursive expansion.
        /// </summary>
        private static readonly SCMLib.EventAnalysis.Rules.RuleDictionary defaultRules;

        private System.Version sessionVersion;

        private SCMLib.TaskInfo.Version3.Configuration configuration;

        private SCMLib.TaskInfo.Version3.Configuration previousConfiguration;

        private WMIParser parser;

        private string serverName;

        private System.Collections.Generic.ICollection<string> validCustomRegistryKeys;

        /// <summary>
        /// Case-insensitive dictionary handed to both snapshot dumps and passed as the payload to
        /// every ProcessChanges call from FilterEvents. Nothing here clears it, so its entries last
        /// for the life of the builder and carry over from one Compare call to the next.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, string> sharedProperties = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

        static WMIChangeBuilder()
        {
            defaultRules = SCMLib.EventAnalysis.Rules.RuleSet.GetRuleHSet();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SCMLib.WMIObjects.WMIChangeBuilder" /> class.
        /// </summary>
        /// <param name="conf">
        /// The configuration.
        /// </param>
        /// <param name="prevConf">
        /// The previous configuration.
        /// </param>
        /// <param name="sessionVersion">
        /// Version of the server product that was used when the session is collected.
        /// </param>
        /// <param name="iit">
        /// The identity translator.
        /// </param>
        /// <param name="serverName">
        /// The server name.
        /// </param>
        /// <param name="validCustomRegistryKeys">
        /// The valid Customer Registry Keys
        /// </param>
        public WMIChangeBuilder(
            SCMLib.TaskInfo.Version3.Configuration conf,
            SCMLib.TaskInfo.Version3.Configuration prevConf,
            System.Version sessionVersion,
            EllaVan.Parsers.IIdentityTranslator iit,
            string serverName,
            System.Collections.Generic.ICollection<string> validCustomRegistryKeys)
        {
            this.sessionVersion = sessionVersion;
            this.configuration = conf;
            this.previousConfiguration = prevConf;
            // One parser per builder, bound to the identity translator and the session version,
            // and reused by FilterEvents for every change it expands.
            this.parser = new WMIParser(iit, this.sessionVersion);
            this.serverName = serverName;
            this.validCustomRegistryKeys = validCustomRegistryKeys;
        }

        /// <summary>
        /// Compares the WMI dumps of two snapshots.
        /// </summary>
        /// <param name="dir">
        /// The dir.
        /// </param>
        /// <param name="f1">
        /// The earlier snapshot file.
        /// </param>
        /// <param name="f2">
        /// The later snapshot file.
        /// </param>
        /// <returns>
        /// The <see cref="T:System.Collections.Generic.List`1" />.
        /// </returns>
        public System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> Compare(
            string dir,
            SCMLib.ServerSessions.SystemSnapshotFile f1,
            SCMLib.ServerSessions.SystemSnapshotFile f2)
        {
            // list collects the rule-expanded added, removed and modified changes, which later go
            // through the filter chain; list2 holds device changes, which skip that chain.
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list = new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>();
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list2 = new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>();
            SCMLib.WMIObjects.SnapshotDumpReader snapshotDumpReader = null;
            SCMLib.WMIObjects.SnapshotDumpReader snapshotDumpReader2 = null;
            SCMLib.WMIObjects.WMIDump wmidump = null;
            SCMLib.WMIObjects.WMIDump wmidump2 = null;
            // Starts empty and receives the diff result from its own Compare call; the Process*
            // methods then read the added, removed, modified and device dictionaries from it.
            SCMLib.WMIObjects.WMIDump wmidump3 = null;
            try
            {
                snapshotDumpReader = new SCMLib.WMIObjects.SnapshotDumpReader(dir, f1);
                snapshotDumpReader2 = new SCMLib.WMIObjects.SnapshotDumpReader(dir, f2);
                // Both dumps share the builder's sharedProperties dictionary, so whatever one dump
                // puts there is visible to the other and to later rule processing.
                wmidump = new SCMLib.WMIObjects.WMIDump(snapshotDumpReader, this.serverName, this.sharedProperties);
                wmidump2 = new SCMLib.WMIObjects.WMIDump(snapshotDumpReader2, this.serverName, this.sharedProperties);
                wmidump3 = new SCMLib.WMIObjects.WMIDump();
                try
                {
                    // The diff and all processing happen only when the dump comparison returns
                    // true; ShouldProcessCompare is passed in as a callback that picks between the
                    // current and previous configuration. Added and modified objects are resolved
                    // against the later dump and removed ones against the earlier dump, because
                    // FilterEvents looks each object up in the dump it is given.
                    if (wmidump3.Compare(wmidump, wmidump2, new System.Func<bool, bool>(this.ShouldProcessCompare)))
                    {
                        list.AddRange(this.ProcessAddedObjects(wmidump3, wmidump2));
                        list.AddRange(this.ProcessRemovedObjects(wmidump3, wmidump));
                        list.AddRange(this.ProcessModifiedObjects(wmidump3, wmidump2));
                        list2.AddRange(this.ProcessDeviceObjects(wmidump3, wmidump2));
                    }
                }
                catch (System.Exception ex)
                {
                    // Any failure while diffing or processing is traced and swallowed, so whatever
                    // was added to list before the failure still continues to filtering. Failures
                    // while building the readers or dumps are not caught here; they propagate
                    // after the finally block has run.
                    SCMLib.Tracer.TraceFormatInfo("WMI dump parsing failed {0}", new object[]
                    {
                        ex
                    });
                }
            }
            finally
            {
                // Each dump is cleared and disposed, and then the readers, whether or not
                // processing succeeded; the null checks cover a constructor that threw partway
                // through.
                if (wmidump != null)
                {
                    wmidump.Clear();
                    wmidump.Dispose();
                }

                if (wmidump2 != null)
                {
                    wmidump2.Clear();
                    wmidump2.Dispose();
                }

                if (wmidump3 != null)
                {
                    wmidump3.Clear();
                    wmidump3.Dispose();
                }

                if (snapshotDumpReader != null) snapshotDumpReader.Dispose();
                if (snapshotDumpReader2 != null) snapshotDumpReader2.Dispose();
            }

            // This count covers only list, so device changes in list2 are not included.
            SCMLib.Tracer.TraceFormatInfo("WMI.Compare with dump: Found {1} changes on {0}", new object[]
            {
                this.serverName,
                list.Count
            });
            System.Collections.Generic.List<SCMLib.EventAnalysis.Streams.Filter<SCMLib.WMIObjects.ExtChange>> list3 = new System.Collections.Generic.List<SCMLib.EventAnalysis.Streams.Filter<SCMLib.WMIObjects.ExtChange>>();
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list4 = new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>();
            SCMLib.EventAnalysis.Streams.OutputConveyer<SCMLib.WMIObjects.ExtChange> outputConveyer;
            try
            {
                // The upgrade filter is added only when a session version is known; with no
                // filters the chain is built from an empty list.
                if (this.sessionVersion != null)
                {
                    System.Collections.Generic.List<SCMLib.EventAnalysis.Streams.Filter<SCMLib.WMIObjects.ExtChange>> list5 = list3;
                    SCMLib.WMIObjects.OmitUpgradeFilter item = new SCMLib.WMIObjects.OmitUpgradeFilter(this.sessionVersion);
                    list5.Add(item);
                }
            }
            catch (System.Exception ex2)
            {
                SCMLib.Tracer.TraceFormatInfo("Error on omitting WMI debug: {0}", new object[]
                {
                    ex2
                });
            }
            // Changes written to the conveyer pass through the filter chain and land in list4.
            outputConveyer = new SCMLib.EventAnalysis.Filters.FilterChain<SCMLib.WMIObjects.ExtChange>(list3).CreateOutputConveyer(
                    new SCMLib.EventAnalysis.Streams.CollectionOutput<SCMLib.WMIObjects.ExtChange>(list4));
            using (System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>.Enumerator enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SCMLib.WMIObjects.ExtChange extChange = enumerator.Current;
                    outputConveyer.Write(extChange);
                }
            }

            // list4 is counted and returned only after this Flush.
            outputConveyer.Flush();
            SCMLib.Tracer.TraceFormatInfo("WMI.Compare with dump: Filtered {1} changes on {0}", new object[]
            {
                this.serverName,
                list4.Count
            });
            // Device changes are appended after filtering, so the result holds the filtered
            // changes first, then every device change unchanged.
            list4.AddRange(list2);
            return list4;
        }

        internal static System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> ProcessChanges(
            SCMLib.WMIObjects.WMIParser parser,
            SCMLib.WMIObjects.ExtChange change,
            SCMLib.WMIObjects.WMIObject wmiObject,
            object payload)
        {
            // Runs the full ProcessChanges with the static default rules; this is also the
            // overload used for each recursive expansion.
            return SCMLib.WMIObjects.WMIChangeBuilder.ProcessChanges(SCMLib.WMIObjects.WMIChangeBuilder.defaultRules, parser, change, wmiObject, payload);
        }

        /// <summary>
        /// Applies the matching rules to the property changes of a change.
        /// </summary>
        /// <param name="defs">
        /// The defs.
        /// </param>
        /// <param name="parser">
        /// The parser.
        /// </param>
        /// <param name="change">
        /// The change.
        /// </param>
        /// <param name="wmiObject">
        /// The wmi object.
        /// </param>
        /// <param name="payload">
        /// The payload.
        /// </param>
        /// <returns>
        /// The <see cref="T:System.Collections.Generic.List`1" />.
        /// </returns>
        internal static System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> ProcessChanges(
            SCMLib.EventAnalysis.Rules.RuleDictionary defs,
            SCMLib.WMIObjects.WMIParser parser,
            SCMLib.WMIObjects.ExtChange change,
            SCMLib.WMIObjects.WMIObject wmiObject,
            object payload)
        {
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list = new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>();
            SCMLib.DatabaseManagement.ScEvent change2 = change.Change;
            // Only the part before the first dot is kept as the class-level key: a path "A.B=1"
            // gives "A". Split always returns at least one element, so a path with no dot gives
            // the whole path.
            string text = change2.ObjectPath;
            string[] array = text.Split(new char[]
            {
                '.'
            });
            string text2 = (array.Length > 0) ? array[0] : null;

            foreach (SCMLib.DatabaseManagement.IScDetail scDetail in change2.Details)
            {
                // Only PropertyChange details can match a rule; other detail types add nothing.
                SCMLib.DatabaseManagement.PropertyChange propertyChange = scDetail as SCMLib.DatabaseManagement.PropertyChange;
                if (propertyChange != null)
                {
                    try
                    {
                        SCMLib.EventAnalysis.Rules.Rule rule;
                        // An exact (full path, property) rule takes precedence over a (class
                        // prefix, property) rule, and at most one rule is applied per property.
                        if (defs.TryGetValue(new System.ValueTuple<string, string>(text, propertyChange.Name), out rule))
                        {
                            list.AddRange(SCMLib.WMIObjects.WMIChangeBuilder.ProcessRule(parser, change2, propertyChange, wmiObject, rule, change.Audit, payload));
                        }
                        else if (defs.TryGetValue(new System.ValueTuple<string, string>(text2, propertyChange.Name), out rule))
                        {
                            list.AddRange(SCMLib.WMIObjects.WMIChangeBuilder.ProcessRule(parser, change2, propertyChange, wmiObject, rule, change.Audit, payload));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failing property is traced and skipped, so the other properties of the
                        // same event are still processed.
                        SCMLib.Tracer.TraceFormatInfo("WMI Error on parsing rule for event {0}, property {1}: {2}", new object[]
                        {
                            change.Change.ObjectPath,
                            propertyChange.Name,
                            ex
                        });
                    }
                }
            }

            // The loop walks a copy because list grows while it runs. Each generated change is fed
            // back through the default rules, so the derived changes of derived changes are also
            // appended, after their parents.
            foreach (SCMLib.WMIObjects.ExtChange change3 in new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>(list))
            {
                list.AddRange(SCMLib.WMIObjects.WMIChangeBuilder.ProcessChanges(parser, change3, wmiObject, payload));
            }

            return list;
        }

        /// <summary>
        /// The convert WMI class to SC object.
        /// </summary>
        /// <param name="wmiObj">
        /// The WMI obj.
        /// </param>
        /// <returns>
        /// The <see cref="!:ScEvent" />.
        /// </returns>
        internal static SCMLib.DatabaseManagement.ScEvent ConvertWmiObjToScEvent(SCMLib.WMIObjects.WMIObject wmiObj)
        {
            // The event takes the object's unescaped full name as its path, and each property
            // becomes a PropertyChange with a NewValue and a null OldValue. ChangeType is not set.
            SCMLib.DatabaseManagement.ScEvent scEvent = new SCMLib.DatabaseManagement.ScEvent();
            scEvent.ObjectPath = SCMLib.Funcs.UnescapeString(wmiObj.GetStrFullName());
            foreach (System.Collections.Generic.KeyValuePair<string, SCMLib.WMIObjects.WMIObjectProperty> keyValuePair in wmiObj.GetDictProperties())
            {
                SCMLib.WMIObjects.WMIObjectProperty value = keyValuePair.Value;
                SCMLib.DatabaseManagement.PropertyChange propertyChange = new SCMLib.DatabaseManagement.PropertyChange();
                propertyChange.Name = SCMLib.Funcs.UnescapeString(value.GetStrName());
                propertyChange.NewValue = value.GetStrValue();
                propertyChange.OldValue = null;
                scEvent.Details.Add(propertyChange);
            }

            return scEvent;
        }

        private static System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> ProcessRule(
            SCMLib.WMIObjects.WMIParser parser,
            SCMLib.DatabaseManagement.ScEvent sourceEvent,
            SCMLib.DatabaseManagement.PropertyChange property,
            SCMLib.WMIObjects.WMIObject wmiObject,
            SCMLib.EventAnalysis.Rules.Rule sourceRule,
            SCMLib.TaskInfo.Version3.AuditType audit,
            object payload)
        {
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list = new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>();
            // The rule is cloned because ParseObject can replace it through ref; this keeps the
            // shared rule in the dictionary unchanged.
            SCMLib.EventAnalysis.Rules.Rule rule = (SCMLib.EventAnalysis.Rules.Rule)sourceRule.Clone();
            SCMLib.WMIObjects.ExtChange change = new SCMLib.WMIObjects.ExtChange();
            // The clone keeps the event's path, type and change type but starts with no details.
            // The details of each result come from the parser's output further down.
            change.Change = (SCMLib.DatabaseManagement.ScEvent)sourceEvent.Clone();
            change.Change.Details.Clear();
            change.Audit = (SCMLib.TaskInfo.Version3.AuditType)audit.Clone();
            // The payload is attached to this template change only for rules of the Generic audit
            // type.
            if (sourceRule.auditType == SCMLib.DatabaseManagement.WMIAuditType.Generic)
            {
                change.Payload = payload;
            }

            string text = change.Change.ObjectPath;
            string text2 = change.Change.ObjectPathLocal;
            string text3 = change.Change.ObjectType;
            // ParseObject can rewrite the path, local path, object type and rule from the WMI
            // object. A false result drops this property, giving an empty list.
            if (!SCMLib.WMIObjects.WMIParser.ParseObject(wmiObject, sourceRule, ref text, ref text2, ref text3, ref rule))
            {
                return list;
            }

            change.Change.ObjectPath = text;
            change.Change.ObjectPathLocal = text2;
            change.Change.ObjectType = text3;
            change.Rule = rule;
            // The parser turns one property's old and new values into zero or more changes under
            // the adjusted rule and the event's change type.
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list2 = parser.ParsePropertyModified(change.Rule, property.Name, property.OldValue, property.NewValue, true, change.Change.ChangeType);
            foreach (SCMLib.WMIObjects.ExtChange extChange in list2)
            {
                // Each result gets a fresh clone of the template event with the parser's details,
                // a clone of the parser's rule, the parser's payload and a clone of the template's
                // audit. No object is shared between two outputs except the detail items and the
                // payload.
                SCMLib.WMIObjects.ExtChange extChange2 = new SCMLib.WMIObjects.ExtChange();
                extChange2.Change = (SCMLib.DatabaseManagement.ScEvent)change.Change.Clone();
                extChange2.Change.Details.Clear();
                foreach (SCMLib.DatabaseManagement.IScDetail scDetail in extChange.Change.Details)
                {
                    extChange2.Change.Details.Add(scDetail);
                }

                extChange2.Rule = (SCMLib.EventAnalysis.Rules.Rule)extChange.Rule.Clone();
                extChange2.Payload = extChange.Payload;
                extChange2.Audit = (SCMLib.TaskInfo.Version3.AuditType)change.Audit.Clone();
                list.Add(extChange2);
            }

            return list;
        }

        private System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> ProcessAddedObjects(SCMLib.WMIObjects.WMIDump comparison, SCMLib.WMIObjects.WMIDump snapshotDump)
        {
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list = new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>();
            foreach (System.Collections.Generic.KeyValuePair<string, SCMLib.WMIObjects.WMIObject> keyValuePair in comparison.GetDictAddedObjects())
            {
                SCMLib.WMIObjects.WMIObject value = keyValuePair.Value;
                // Dump keys are escaped, so the path is stored unescaped here and escaped again in
                // FilterEvents for the lookup.
                string text = SCMLib.Funcs.UnescapeString(keyValuePair.Key);
                SCMLib.DatabaseManagement.ScEvent scEvent = new SCMLib.DatabaseManagement.ScEvent();
                scEvent.ObjectPath = text;
                scEvent.ChangeType = SCMLib.DatabaseManagement.ChangeType.Add;
                foreach (System.Collections.Generic.KeyValuePair<string, SCMLib.WMIObjects.WMIObjectProperty> keyValuePair2 in value.GetDictProperties())
                {
                    SCMLib.WMIObjects.WMIObjectProperty value2 = keyValuePair2.Value;
                    SCMLib.DatabaseManagement.PropertyChange propertyChange = new SCMLib.DatabaseManagement.PropertyChange();
                    propertyChange.Name = SCMLib.Funcs.UnescapeString(value2.GetStrName());
                    // An added object has only new values; OldValue is left unset.
                    propertyChange.NewValue = value2.GetStrValue();
                    scEvent.Details.Add(propertyChange);
                }

                SCMLib.WMIObjects.ExtChange item = new SCMLib.WMIObjects.ExtChange();
                item.Change = scEvent;
                list.Add(item);
            }

            // Filtered against the later dump, the one where added objects exist.
            return this.FilterEvents(list, snapshotDump);
        }

        private System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> ProcessRemovedObjects(SCMLib.WMIObjects.WMIDump comparison, SCMLib.WMIObjects.WMIDump snapshotDump)
        {
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list = new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>();
            foreach (System.Collections.Generic.KeyValuePair<string, SCMLib.WMIObjects.WMIObject> keyValuePair in comparison.GetDictRemovedObjects())
            {
                SCMLib.WMIObjects.WMIObject value = keyValuePair.Value;
                string text = SCMLib.Funcs.UnescapeString(keyValuePair.Key);
                SCMLib.DatabaseManagement.ScEvent scEvent = new SCMLib.DatabaseManagement.ScEvent();
                scEvent.ObjectPath = text;
                scEvent.ChangeType = SCMLib.DatabaseManagement.ChangeType.Delete;
                foreach (System.Collections.Generic.KeyValuePair<string, SCMLib.WMIObjects.WMIObjectProperty> keyValuePair2 in value.GetDictProperties())
                {
                    SCMLib.WMIObjects.WMIObjectProperty value2 = keyValuePair2.Value;
                    SCMLib.DatabaseManagement.PropertyChange propertyChange = new SCMLib.DatabaseManagement.PropertyChange();
                    propertyChange.Name = SCMLib.Funcs.UnescapeString(value2.GetStrName());
                    // A removed object has only old values, taken from the earlier snapshot.
                    propertyChange.OldValue = value2.GetStrValue();
                    scEvent.Details.Add(propertyChange);
                }

                SCMLib.WMIObjects.ExtChange item = new SCMLib.WMIObjects.ExtChange();
                item.Change = scEvent;
                list.Add(item);
            }

            // Filtered against the earlier dump, because a removed object is found only there.
            return this.FilterEvents(list, snapshotDump);
        }

        private System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> ProcessModifiedObjects(SCMLib.WMIObjects.WMIDump comparison, SCMLib.WMIObjects.WMIDump snapshotDump)
        {
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list = new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>();
            foreach (System.Collections.Generic.KeyValuePair<string, SCMLib.WMIObjects.WMIObject> keyValuePair in comparison.GetDictModifiedObjects())
            {
                SCMLib.WMIObjects.WMIObject value = keyValuePair.Value;
                string text = SCMLib.Funcs.UnescapeString(keyValuePair.Key);
                SCMLib.DatabaseManagement.ScEvent scEvent = new SCMLib.DatabaseManagement.ScEvent();
                scEvent.ObjectPath = text;
                scEvent.ChangeType = SCMLib.DatabaseManagement.ChangeType.Modify;
                foreach (System.Collections.Generic.KeyValuePair<string, SCMLib.WMIObjects.WMIObjectProperty> keyValuePair2 in value.GetDictProperties())
                {
                    SCMLib.WMIObjects.WMIObjectProperty value2 = keyValuePair2.Value;
                    SCMLib.DatabaseManagement.PropertyChange propertyChange = new SCMLib.DatabaseManagement.PropertyChange();
                    propertyChange.Name = SCMLib.Funcs.UnescapeString(value2.GetStrName());
                    propertyChange.NewValue = value2.GetStrValue();
                    // Modified properties carry both values, and the comparison dump supplies
                    // both.
                    propertyChange.OldValue = value2.GetStrOldValue();
                    scEvent.Details.Add(propertyChange);
                }

                SCMLib.WMIObjects.ExtChange item = new SCMLib.WMIObjects.ExtChange();
                item.Change = scEvent;
                list.Add(item);
            }

            return this.FilterEvents(list, snapshotDump);
        }

        private System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> ProcessDeviceObjects(
            SCMLib.WMIObjects.WMIDump comparison,
            SCMLib.WMIObjects.WMIDump snapshotDump)
        {
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list = new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>();
            foreach (System.Collections.Generic.KeyValuePair<string, SCMLib.WMIObjects.WMIObject> keyValuePair in comparison.GetDeviceObjects())
            {
                SCMLib.WMIObjects.WMIObject value = keyValuePair.Value;
                string text = SCMLib.Funcs.UnescapeString(keyValuePair.Key);
                SCMLib.DatabaseManagement.ScEvent scEvent = new SCMLib.DatabaseManagement.ScEvent();
                scEvent.ObjectPath = text;
                // Every device object is reported as a Modify, and its details are
                // PropertyNameValue entries instead of old/new PropertyChange pairs.
                scEvent.ChangeType = SCMLib.DatabaseManagement.ChangeType.Modify;
                foreach (System.Collections.Generic.KeyValuePair<string, SCMLib.WMIObjects.WMIObjectProperty> keyValuePair2 in value.GetDictProperties())
                {
                    SCMLib.WMIObjects.WMIObjectProperty value2 = keyValuePair2.Value;
                    SCMLib.DatabaseManagement.PropertyNameValue propertyNameValue = new SCMLib.DatabaseManagement.PropertyNameValue();
                    propertyNameValue.Name = SCMLib.Funcs.UnescapeString(value2.GetStrName());
                    propertyNameValue.Value = value2.GetStrValue();
                    // This is a case-sensitive match. A Partitions property adds no detail; it
                    // only gives the path a prefix, so key "X" becomes "WIN32_DISK/X". Using text
                    // every time keeps a repeated match from stacking the prefix.
                    if (propertyNameValue.Name == "Partitions")
                    {
                        scEvent.ObjectPath = "WIN32_DISK/" + text;
                    }
                    else if (propertyNameValue.Name == "InserterClass")
                    {
                        // The InserterClass value is broken into inner properties by comparing it
                        // against an empty string; only the inner values are used, as each
                        // detail's Value.
                        foreach (SCMLib.DatabaseManagement.DynamicPropertyChange dynamicPropertyChange in SCMLib.WMIObjects.WMIParser.ArrayInnerPropsCompare(string.Empty, propertyNameValue.Value))
                        {
                            SCMLib.DatabaseManagement.PropertyNameValue propertyNameValue2 = new SCMLib.DatabaseManagement.PropertyNameValue();
                            string name = dynamicPropertyChange.Name;
                            if (System.StringComparer.OrdinalIgnoreCase.Equals(name, "Class"))
                            {
                                propertyNameValue2.Name = SCMLib.WMIObjects.WMIParser.DeviceClassProperty;
                            }
                            else if (System.StringComparer.OrdinalIgnoreCase.Equals(name, "Description"))
                            {
                                propertyNameValue2.Name = SCMLib.WMIObjects.WMIParser.DeviceClassDescriptionProperty;
                            }
                            else if (System.StringComparer.OrdinalIgnoreCase.Equals(name, "ClassGuid"))
                            {
                                propertyNameValue2.Name = SCMLib.WMIObjects.WMIParser.DeviceClassGuidProperty;
                            }
                            else
                            {
                                // Inner names are matched case-insensitively, and only Class,
                                // Description, ClassGuid and DriverDate become details, under the
                                // parser's device-class names; any other inner name is skipped.
                                // Outer properties other than Partitions and InserterClass add
                                // nothing.
                                if (!System.StringComparer.OrdinalIgnoreCase.Equals(name, "DriverDate"))
                                {
                                    continue;
                                }
                                propertyNameValue2.Name = SCMLib.WMIObjects.WMIParser.DeviceClassDriverDateProperty;
                            }

                            propertyNameValue2.Value = dynamicPropertyChange.NewValue;
                            scEvent.Details.Add(propertyNameValue2);
                        }
                    }
                }

                SCMLib.WMIObjects.ExtChange extChange = new SCMLib.WMIObjects.ExtChange();
                // Device changes get a bare rule marked with the Device audit type instead of a
                // rule from the rule table, and they get no audit or payload.
                extChange.Rule = new SCMLib.EventAnalysis.Rules.Rule();
                extChange.Rule.auditType = SCMLib.DatabaseManagement.WMIAuditType.Device;
                extChange.Change = scEvent;
                list.Add(extChange);
            }

            return list;
        }

        private System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> FilterEvents(
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> defaultChanges,
            SCMLib.WMIObjects.WMIDump sccmDump)
        {
            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list = new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>();

            // Returning early skips building the audit filter when there is nothing to filter.
            if (defaultChanges.Count == 0)
            {
                return list;
            }

            System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange> list2 = new System.Collections.Generic.List<SCMLib.WMIObjects.ExtChange>();
            // The audit filter checks changes against the given dump, the audit set and the Audit
            // values of both configurations joined with &, plus the valid custom registry keys.
            SCMLib.EventAnalysis.Filters.AuditFilter1 auditFilter = new SCMLib.EventAnalysis.Filters.AuditFilter1(sccmDump, SCMLib.EventAnalysis.Rules.AuditSet.GetAuditSet(), this.previousConfiguration.Audit & this.configuration.Audit, this.validCustomRegistryKeys);
            SCMLib.EventAnalysis.Streams.OutputConveyer<SCMLib.WMIObjects.ExtChange> outputConveyer = auditFilter.CreateOutputConveyer(new SCMLib.EventAnalysis.Streams.CollectionOutput<SCMLib.WMIObjects.ExtChange>(list2));
            foreach (SCMLib.WMIObjects.ExtChange extChange in defaultChanges)
            {
                outputConveyer.Write(extChange);
            }

            // Changes that pass reach list2, which is read only after this Flush.
            outputConveyer.Flush();
            foreach (SCMLib.WMIObjects.ExtChange extChange2 in list2)
            {
                try
                {
                    // The path is escaped again to match the dump's keys. Each surviving change is
                    // then expanded through the default rules, with sharedProperties as the
                    // payload.
                    SCMLib.WMIObjects.WMIObject wmiObject = sccmDump.FindObject(SCMLib.Funcs.EscapeString(extChange2.Change.ObjectPath, false));
                    list.AddRange(SCMLib.WMIObjects.WMIChangeBuilder.ProcessChanges(this.parser, extChange2, wmiObject, this.sharedProperties));
                }
                catch (System.Exception ex)
                {
                    // A failing change is traced and skipped, so the other changes in the batch
                    // are still returned.
                    SCMLib.Tracer.TraceFormatInfo("Error on processing WMI message {0}: {1}", new object[]
                    {
                        extChange2.Change.ObjectPath,
                        ex
                    });
                }
            }

            return list;
        }

        private bool ShouldProcessCompare(bool current)
        {
            // true selects the current configuration and false the previous one.
            SCMLib.TaskInfo.Version3.Configuration configuration = current ? this.configuration : this.previousConfiguration;
            // The result can be true only when the DNSConfiguration or DNSResource audit entry is
            // set.
            bool flag = configuration.Audit[SCMLib.TaskInfo.Version3.ReportFlags.DNSConfiguration] || configuration.Audit[SCMLib.TaskInfo.Version3.ReportFlags.DNSResource];

            if (flag)
            {
                // The result also requires that every flag in Audit.Flags is RegistryGeneral,
                // RegistryDefaultValues, DNSResource, DHCPConfiguration or RemovableStorage.
                // DNSConfiguration is not in that set, so its presence in Flags makes Any true and
                // the result false.
                flag = !configuration.Audit.Flags.Any(delegate (SCMLib.TaskInfo.Version3.ReportFlags reportFlags)
                {
                    return reportFlags != SCMLib.TaskInfo.Version3.ReportFlags.RegistryGeneral &&
                                             reportFlags != SCMLib.TaskInfo.Version3.ReportFlags.RegistryDefaultValues &&
                                             reportFlags != SCMLib.TaskInfo.Version3.ReportFlags.DNSResource &&
                                             reportFlags != SCMLib.TaskInfo.Version3.ReportFlags.DHCPConfiguration &&
                                             reportFlags != SCMLib.TaskInfo.Version3.ReportFlags.RemovableStorage;
                });
            }

            // Flags {DNSResource, DHCPConfiguration} give true; {DNSResource, DNSConfiguration}
            // give false; flags with neither DNS entry set give false.
            return flag;
        }
    }
}
