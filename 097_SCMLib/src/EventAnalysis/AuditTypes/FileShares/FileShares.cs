/*
 * Filters file share audit events against changes already known for the same objects, and forwards
 * only the new ones. Analyze wraps the receiver in a conveyer that first indexes the supplied
 * changes by their ScEvent. Each event written to the conveyer that passes the file share
 * validator is converted to an ScEvent. It is then merged into every stored change with an equal
 * key through Equalize. It is sent on as a FileShares ExtChange only when no merge succeeded and
 * the time filter accepts it.
 */
using System;
using System.Collections.Generic;
using EllaVan.Parsers;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventAnalysis.Filters.Comparers;
using SCMLib.Streams.Util;
using SCMLib.TaskInfo.Version3;
using SCMLib.WMIObjects;

namespace SCMLib.EventAnalysis.AuditTypes.FileShares
{
    internal class FileShares
    {
        private readonly IIdentityTranslator identityTranslator;
        private readonly SddlParser sddlParser;
        private readonly string netbiosDomainName;

        /// <summary>
        /// A null nameResolver leaves sddlParser null, and that null is passed on to every
        /// AnalyzedEvent the conveyer builds.
        /// </summary>
        public FileShares(IIdentityTranslator identityTranslator, NameResolver nameResolver, string netbiosDomainName)
        {
            this.identityTranslator = identityTranslator;

            if (nameResolver != null)
                this.sddlParser = new SddlParser(nameResolver);

            this.netbiosDomainName = netbiosDomainName;

        }

        /// <summary>
        /// The index is built once from data and Write never adds to it. Two matching new events in
        /// one stream are therefore both forwarded unless a stored change absorbs them.
        /// </summary>
        public IOutputConveyer<_ParsedEventBase> Analyze(IOutputConveyer<ExtChange> receiver,
            EventTimeFilter timesFilter, ICollection<ExtChange> data)
        {
            return new _OutputConveyer(receiver, data, 
                identityTranslator, sddlParser, timesFilter, netbiosDomainName);
        }

        private sealed class _OutputConveyer : IOutputConveyer<_ParsedEventBase>
        {
            /// <summary>
            /// Changes are grouped under their ScEvent, and the ByPathAndType comparer decides
            /// which events share a list.
            /// </summary>
            private readonly Dictionary<ScEvent, List<ExtChange>> storage = new Dictionary<ScEvent, List<ExtChange>>(new ByPathAndType());

            private readonly IOutputConveyer<ExtChange> receiver;
            private readonly IIdentityTranslator identityTranslator;
            private readonly SddlParser sddlParser;
            private readonly EventTimeFilter timesFilter;
            private readonly string netbiosDomainName;

            public _OutputConveyer(IOutputConveyer<ExtChange> receiver, ICollection<ExtChange> data,
                IIdentityTranslator identityTranslator, SddlParser sddlParser, EventTimeFilter timesFilter,
                string netbiosDomainName)
            {
                // Several changes land in one list when the comparer treats their events as equal,
                // and all of them are later offered to Equalize.
                foreach (ExtChange extChange in data)
                {
                    List<ExtChange> extChangeValues;
                    if (!this.storage.TryGetValue(extChange.Change, out extChangeValues))
                    {
                        extChangeValues = new List<ExtChange>();
                        this.storage[extChange.Change] = extChangeValues;
                    }
                    extChangeValues.Add(extChange);
                }

                this.receiver = receiver;
                this.identityTranslator = identityTranslator;
                this.timesFilter = timesFilter;

                this.sddlParser = sddlParser;
                this.netbiosDomainName = netbiosDomainName;
            }

            /// <summary>
            /// Inputs that are not ParsedEventBase, or whose id and source the validator rejects,
            /// are dropped without reaching the receiver.
            /// </summary>
            public void Write(_ParsedEventBase input)
            {
                ParsedEventBase parsedEvent = input as ParsedEventBase;
                if (parsedEvent == null)
                    return;

                FileShareEvent fileShareEvent;
                if (FileShareEvent.Validator.IsValidEvent(parsedEvent.EventId, parsedEvent.EventSource))
                    fileShareEvent = new FileShareEvent(parsedEvent);
                else
                    return;

                var analyzedEvent = new AnalyzedEvent(fileShareEvent, identityTranslator, sddlParser, netbiosDomainName);
                ScEvent source = analyzedEvent.ConvertToChange();
                List<ExtChange> oldChanges;
                bool oldChanged = false;
                if (!this.storage.TryGetValue(source, out oldChanges))
                    oldChanges = new List<ExtChange>();
                // The |= operator does not short-circuit, so every stored change with the same key
                // is equalized, and each may gain the source's who-data even after an earlier one
                // matched.
                foreach (var oldChange in oldChanges)
                {
                    ScEvent oldChangeEvent = oldChange.Change;
                    oldChanged |= Equalize(source, oldChangeEvent);
                }
                // The time filter is checked only after merging, so an event outside the time
                // range still adds its who-data to stored changes.
                if (!oldChanged && timesFilter.Filter(input))
                {
                    var res = new ExtChange();
                    res.Change = source;
                    res.Audit = (AuditType)ReportFlags.FileShares;
                    receiver.Write(res);
                }
            }

            public void Flush()
            {
                receiver.Flush();
            }
        }

        /// <summary>
        /// Compare changes applying the set of rules.
        /// </summary>
        /// <param name="source">First change.</param>
        /// <param name="original">Second change.</param>
        /// <returns>True, if passes the rules; Otherwise, false.</returns>
        private static bool Equalize(ScEvent source, ScEvent original)
        {
            // Equalize changes original in place. A stored change keeps the who-data it absorbs,
            // and a true result suppresses forwarding of the event.
            if (original.ChangeType == ChangeType.Modify)
                return EqualizeModifyOperations(source, original);

            // A change that is not Modify absorbs the event only while its who-data is still
            // empty. Once that list is filled, a later event with the same key is not merged into
            // it.
            if (original.WhoData.Count == 0)
            {
                foreach (SubjectData au in source.WhoData)
                {
                    original.WhoData.Add((SubjectData)au.Clone());
                }
                return true;
            }
            return false;
        }

        #region Equalize

        /// <summary>
        /// Compare modify changes applying the set of rules.
        /// </summary>
        /// <param name="source">First change.</param>
        /// <param name="original">Second change.</param>
        /// <returns>True, if passes the rules; Otherwise, false.</returns>
        private static bool EqualizeModifyOperations(ScEvent source, ScEvent original)
        {
            // Details are compared with PropertiesNameComparer, and every detail of the stored
            // change must appear among the source's details. For example, source {A, B} and stored
            // {A} match, while stored {C} does not.
            var hash = new HashSet20<IScDetail>(new PropertiesNameComparer());

            // When the source has no details the check is skipped, and the stored change absorbs
            // the source.
            if (source.Details.Count > 0)
            {
                hash.Put(source.Details);

                foreach (IScDetail scDetail in original.Details)
                {
                    if (hash.Contains(scDetail)) continue;
                    return false;
                }
            }

            // Who-data is appended, not replaced, so a stored modify change can collect several
            // subjects.
            foreach (SubjectData subjectData in source.WhoData)
            {
                original.WhoData.Add((SubjectData)subjectData.Clone());
            }

            return true;
        }
        #endregion
    }
}
