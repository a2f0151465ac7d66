/*
 * Compares two snapshot files, previous and current, and turns their differences into a filtered,
 * sorted change set. Compare diffs the files through CRVMChangeBuilder and passes the result to
 * VI3EventsAnalyzer together with both paths. It then drops false positives and records matched by
 * Omit rules, and finally sorts the changes and each change's details. The monitoring plan, server
 * name, audit targets and cancellation token given to the constructor are shared by every Compare
 * call. As elements are removed, the added, removed and modified counters on CRVMChanges are
 * decremented so they keep matching the list.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Ellavan.AuditCore;
using Ellavan.Common;
using Ellavan.Common.Logger.Client;
using Ellavan.Vma.Common.Configurations;

using PrivaLio;
using PrivaLio.DataBase;
using PrivaLio.DataBase.CRVM;

namespace Ellavan.Vma.Common
{
    public class SnapshotsComparer
    {
        readonly string _monitoringPlan;
        readonly string _serverName;
        readonly AuditTargetsHolder _auditTargets;
        private readonly CancellationToken _cancellationToken;

        public SnapshotsComparer(string monitoringPlan, string serverName, AuditTargetsHolder auditTargets, CancellationToken cancellationToken)
        {
            _monitoringPlan = monitoringPlan;
            _serverName = serverName;
            _auditTargets = auditTargets;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Passes a null version, so the version test in RemoveFalsePositiveChanges never matches
        /// on this path; only the GUID prefix test can assign an unknown actor.
        /// </summary>
        public CRVMChanges Compare(string sessionId, string targetSystem, CRVMObjectHandler crvmObjectHandler, string previous, string current)
        {
            return Compare(sessionId, targetSystem, null, crvmObjectHandler, previous, current);
        }

        public CRVMChanges Compare(string sessionId, string targetSystem, Version targetVersion, CRVMObjectHandler crvmObjectHandler, string previous, string current)
        {
            CRVMChanges changes = new CRVMChanges();
            CRVMChangeBuilder builder = new CRVMChangeBuilder(crvmObjectHandler, _cancellationToken);
            // Filled by builder.Compare only when a previous file exists. When the current file is
            // missing, it is attached to the result still empty.
            Hashtable infos = new Hashtable();
            if (File.Exists(current))
            {
                // With no usable previous file, changes stays empty, but event analysis below
                // still runs and receives the previous path as given.
                if (!string.IsNullOrEmpty(previous) && File.Exists(previous))
                {
                    Trace.TraceInformation("Comparing the prev crvm {0} with the current {1}.", previous, current);
                    changes = builder.Compare(previous, current, infos);
                }
                Trace.TraceInformation("VI3 Events Analysis ...");
                VI3EventsAnalyzer.ProcessEvents(_auditTargets, sessionId, targetSystem, changes, previous,
                    current, _cancellationToken);
                // Runs after event analysis, so actors that the analysis assigned are taken into
                // account before the empty-actor checks.
                RemoveFalsePositiveChanges(changes, targetSystem, targetVersion);
                Trace.TraceInformation("... done. Total number of changes: " + changes.changes.Count.ToString());
                // The total logged above counts changes before this step, so the two log lines
                // show how many records the Omit rules removed.
                RemoveOmittedActivityRecords(_monitoringPlan, _serverName, changes);
                Trace.TraceInformation("After applying Omit records filter, number of changes: " + changes.changes.Count.ToString());
                // Sorts the change list first, then each change's details with a comparer built
                // from that change's object type and the handler.
                ChangeComparer cc = new ChangeComparer();
                changes.changes.Sort(cc);    
                foreach (CRVMChangeElem ch in changes.changes)
                {
                    ChangeDetailsComparer dc = new ChangeDetailsComparer(ch.strObjectType, crvmObjectHandler);
                    ch.arrDetails.Sort(dc);
                }
            }
            else
            {
                changes.conf_info = infos;
            }
            // Forces a full blocking collection and waits for finalizers on both branches before
            // returning.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            return changes;
        }

        private static void RemoveFalsePositiveChanges(CRVMChanges changes, string targetSystem, Version targetVersion)
        {
            // Walks backwards so that RemoveAt only shifts indices that have already been visited.
            for (int c = changes.changes.Count - 1; c >= 0; c--)
            {
                CRVMChangeElem elem = (CRVMChangeElem) changes.changes[c];

                if (string.IsNullOrEmpty(elem.who))
                {
                    if (elem.strObjectType == ActivityRecordObjectType.VIRTUALMACHINE ||
                        elem.strObjectType == ActivityRecordObjectType.VM_TEMPLATE ||
                        elem.strObjectType == ActivityRecordObjectType.VM_APPLIANCE)
                    {

                        // With a target system that does not contain the vCenter type: version 6.5
                        // gives Minor < 7, which matches; 6.7.1 matches because Build < 2; 6.7.2
                        // and 7.0 do not match. A GUID with the prefix matches whatever the
                        // version.
                        if ((targetSystem != null && !targetSystem.Contains(AuditedSystemType.VMWare_vCenter) &&
                             targetVersion != null && targetVersion.Major == 6 &&
                             (targetVersion.Minor < 7 || (targetVersion.Minor == 7 && targetVersion.Build < 2))) ||
                            elem.strObjectGuid.StartsWith(VIODataItem.VM_CREATE_WITH_WRONG_GUID_PREFIX))
                        {
                            elem.hWhoChanged.Add(Constants.Change.ACTOR_UNKNOWN, null);
                            elem.who = elem.GetWhoChangedString();
                        }
                    }
                    else
                    {
                        // For other object types with no actor, details whose property name
                        // contains the initial import marker are dropped. The element may then be
                        // left empty and be removed below.
                        for (int d = elem.arrDetails.Count - 1; d >= 0; d--)
                        {
                            if (((CRVMChangeDetails)elem.arrDetails[d]).strPropName.Contains(Constants.Change.INITIAL_IMPORT_PROP))
                            {
                                elem.arrDetails.RemoveAt(d);
                            }
                        }
                    }
                }
                
                //Remove changes for fake VM Create event
                if (elem.strObjectType == ActivityRecordObjectType.VIRTUALMACHINE &&
                    elem.ctChangeType == ChangeType.ctModify)
                {
                    for (int d = elem.arrDetails.Count - 1; d >= 0; d--)
                    {
                        CRVMChangeDetails det = (CRVMChangeDetails)elem.arrDetails[d];
                        switch (det.strPropNameVMWare)
                        {
                            case Constants.Change.VM_STATUS_VMWARE:
                            case Constants.Change.VM_HOST_VMWARE:
                            case Constants.Change.VM_NAME_VMWARE:
                            case Constants.Change.VM_RP_VMWARE:
                            case Constants.Change.VM_DATACENTER_VMWARE:
                                // Drops one of these properties only when one side is null, that
                                // is, when the value appeared or vanished. Changes where both the
                                // old and new values are set are kept.
                                if (det.strNewVal is null || det.strOldVal is null)
                                {
                                    elem.arrDetails.RemoveAt(d);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                //Remove changes without details
                if (elem.ctChangeType == ChangeType.ctModify && elem.arrDetails.Count == 0)
                {
                    changes.changes.RemoveAt(c);
                    changes.modified--;
                }
            }
        }

        private void RemoveOmittedActivityRecords(string monitoringPlan, string serverName, CRVMChanges changes)
        {
            for (int c = changes.changes.Count - 1; c >= 0; c--)
            {
                CRVMChangeElem elem = (CRVMChangeElem)changes.changes[c];

                // The out values id and logged are used only in the log message. Read records are
                // logged at Debug, and all other types at TraceVerbose.
                if (OmitStoreHelper.IsActivityRecordOmitted(monitoringPlan, serverName, elem, out int id, out bool logged))
                {
                    (elem.ctChangeType == ChangeType.ChangeTypeRead ? (Action<string>)Logger.Debug : Logger.TraceVerbose)(
                        $"Changes filtered out by Omit (rule type: {elem.ctChangeType}, target type: {elem.strObjectType}, target path: {elem.strObjectPath}, logged: {(logged ? "yes" : "no")}, id: {id})");
                    changes.changes.RemoveAt(c);
                    // Attach and detach hardware records count toward modified. Read records and
                    // any other type adjust no counter.
                    switch (elem.ctChangeType)
                    {
                        case ChangeType.ctAdd:
                            changes.added--;
                            break;
                        case ChangeType.ctRemove:
                            changes.removed--;
                            break;
                        case ChangeType.ctModify:
                        case ChangeType.ChangeTypeAttachHW:
                        case ChangeType.ChangeTypeDetachHW:
                            changes.modified--;
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
