/*
 * Provider for change-summary emails. It turns on sending changes, streams the supplied change
 * nodes, and tallies them by action type into a fixed set of counters that GetSummaries reports.
 * Counting happens inside the iterator as nodes are consumed, so the summaries are complete only
 * after ChangesNodes has been enumerated to the end. Enumerating Summaries before that gives zeros
 * or partial counts. Each new enumeration of ChangesNodes zeroes the counters before counting
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaLio.DataBase;
using Ellavan.AuditCore;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Email.Sender;

namespace Ellavan.Vma.Common.EmailArgsProvider
{
    internal class SummaryEmailSenderArgsProvider : CommonEmailSenderArgsProvider
    {
        private readonly IEnumerable<IACNode> _changes;
        /// <summary>
        /// One counter per reported action. IncrementSummary only updates keys that already exist,
        /// so the summary always lists these seven entries, including those at zero.
        /// </summary>
        private readonly IDictionary<string, uint> _changesCountSummary = new Dictionary<string, uint>
        {
            { EmailConstants.ActionAdded, 0 },
            { EmailConstants.ActionRemoved, 0 },
            { EmailConstants.ActionModified, 0 },
            { EmailConstants.ActionMoved, 0 },
            { EmailConstants.ActionRenamed, 0 },
            { EmailConstants.ActionSuccessfulLogon, 0 },
            { EmailConstants.ActionFailedLogon, 0 },
        };

        public SummaryEmailSenderArgsProvider(HostInfo hostInfo,
                                              ILicenseManager licenseManager,
                                              IEnumerable<IACNode> acNodes,
                                              CollectResult collectResult)
            : base(hostInfo, licenseManager, collectResult)
        {
            _changes = acNodes;
        }

        protected override bool GetSendChanges()
        {
            return true;
        }
        /// <summary>
        /// ResetSummary runs when enumeration starts, not when this method is called. For nodes
        /// with actions Add, Add, Modify, a full pass leaves Added at 2, Modified at 1 and the rest
        /// at 0. Stopping early leaves partial counts.
        /// </summary>
        protected override IEnumerable<IACNode> GetChangesNodes()
        {
            ResetSummary();
            foreach (IACNode node in _changes)
            {
                IncrementSummary(node);
                yield return node;
            }
        }
        protected override IEnumerable<SummaryItem> GetSummaries()
        {
            // Deferred over the live dictionary, so the counts seen are those present when this
            // sequence is enumerated, not when it was created.
            return _changesCountSummary.Select(i => new SummaryItem { ChangeType = i.Key, ChangesCount = i.Value });
        }

        private void ResetSummary()
        {
            // The keys are copied first so the loop writes values without enumerating the
            // dictionary at the same time.
            string[] keys = _changesCountSummary.Keys.ToList().ToArray();
            foreach (string key in keys)
            {
                _changesCountSummary[key] = 0;
            }
        }
        private void IncrementSummary(IACNode node)
        {
            string summary;
            uint count;

            // The action is read as an integer attribute and cast to ChangeType. Values outside
            // the seven listed cases fall to default and are not counted.
            var action = (ChangeType)node.GetAttributeInt32(CommonConfigStorePaths.AcNodeActionAttributeName);
            switch (action)
            {
                case ChangeType.Add:
                    summary = EmailConstants.ActionAdded;
                    count = _changesCountSummary[summary];
                    _changesCountSummary[summary] = count + 1;
                    break;
                case ChangeType.Remove:
                    summary = EmailConstants.ActionRemoved;
                    count = _changesCountSummary[summary];
                    _changesCountSummary[summary] = count + 1;
                    break;
                case ChangeType.Modify:
                    summary = EmailConstants.ActionModified;
                    count = _changesCountSummary[summary];
                    _changesCountSummary[summary] = count + 1;
                    break;
                case ChangeType.Move:
                    summary = EmailConstants.ActionMoved;
                    count = _changesCountSummary[summary];
                    _changesCountSummary[summary] = count + 1;
                    break;
                case ChangeType.Rename:
                    summary = EmailConstants.ActionRenamed;
                    count = _changesCountSummary[summary];
                    _changesCountSummary[summary] = count + 1;
                    break;
                case ChangeType.Success_Logon:
                    summary = EmailConstants.ActionSuccessfulLogon;
                    count = _changesCountSummary[summary];
                    _changesCountSummary[summary] = count + 1;
                    break;
                case ChangeType.Fail_Logon:
                    summary = EmailConstants.ActionFailedLogon;
                    count = _changesCountSummary[summary];
                    _changesCountSummary[summary] = count + 1;
                    break;
                default:
                    break;
            }
        }
    }
}
