/*
 * Compares an old and a new list of shares and reports the differences as FsEvent records. It also
 * holds small helpers that stamp N/A who-data on events, test an event against a time window, and
 * test its success or failure against ReportOptions flags. Shares are matched by UNC path. Each
 * changed property of a matched share becomes its own Modify event, cloned from a per-match
 * template. Remove and Add events come from two separate nested passes over both lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.AccessControl;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.DatabaseManagement.v320;
using FSCRLib.Entities;
using FSCRLib.EventAnalysis.Filters;
using FSCRLib.Properties;
using FSCRLib.ShareAnalysis;
using FSCRLib.TaskInfo;
using EllaVan.IdentityManagement.Domain;
using EllaVan.Parsers;

namespace FSCRLib.EventAnalysis.Filters
{
    internal static class ReportFilter
    {
        /// <summary>
        /// Both sequences are enumerated once per element of the other, so the cost grows with the
        /// product of their lengths. If several new shares share one UNC path with an old share,
        /// Modify events are produced for each match. Remove and Add events are emitted only when
        /// bRemoved is true.
        /// </summary>
        public static ICollection<FsEvent> DetectShareChange(IEnumerable<ShareInfo> oldShareList, IEnumerable<ShareInfo> newShareList, bool bRemoved, IIdentityTranslator idTranslator)
        {
            FsEvent evtMod;
            FsDetail fsDetail;
            bool removed = false;

            List<FsEvent> shareReport = new List<FsEvent>();

            foreach (ShareInfo oldShare in oldShareList)
            {
                // `removed` becomes true once any new share matches this old share by UNC path; a
                // Remove event is emitted only when it stays false.
                removed = false;

                foreach (ShareInfo newShare in newShareList)
                {
                    if (!oldShare.CompareByUncPath(newShare))
                    {
                        continue;
                    }
                    removed = true;

                    evtMod = new FsEvent();
                    evtMod.ChangeType = ChangeType.Modify;
                    evtMod.ObjectPath = oldShare.ConstructUncPath();
                    evtMod.ObjectType = TechnicalResources.Share;

                    if (!oldShare.CompareByLocalPath(newShare))
                    {
                        // A change is reported only when both local paths are non-empty, so a
                        // share gaining or losing a local path produces no event here.
                        if (!string.IsNullOrEmpty(oldShare.LocalPath) &&
                            !string.IsNullOrEmpty(newShare.LocalPath))
                        {
                            fsDetail = new FsDetail();
                            fsDetail.PropName = "Local Path";
                            fsDetail.OldVal = oldShare.LocalPath;
                            fsDetail.NewVal = newShare.LocalPath;
                            // evtMod acts as a template: its Details are reset before each
                            // property, and a clone is stored so that each reported event carries
                            // only that property's change.
                            evtMod.Details.Clear();
                            evtMod.Details.Add(fsDetail);
                            shareReport.Add((FsEvent)evtMod.Clone());
                        }
                    }

                    // A null binary form on either side suppresses the comparison. The parsed
                    // descriptors come from SharePermissions, read as binary from offset 0.
                    if (!String.Equals(oldShare.SharePermissionsBinary, newShare.SharePermissionsBinary) &&
                        oldShare.SharePermissionsBinary != null &&
                        newShare.SharePermissionsBinary != null)
                    {
                        FsDetail mdpd = PropertyProcessor.ParseSharePermissionsModified(
                            new RawSecurityDescriptor(oldShare.SharePermissions.GetSecurityDescriptorBinaryForm(), 0),
                            new RawSecurityDescriptor(newShare.SharePermissions.GetSecurityDescriptorBinaryForm(), 0),
                            idTranslator);

                        // The detail returned by the parser is renamed in place to the
                        // share-permissions property.
                        fsDetail = mdpd;
                        fsDetail.PropName = TechnicalResources.Share_Permissions;

                        evtMod.Details.Clear();
                        evtMod.Details.Add(fsDetail);
                        shareReport.Add((FsEvent)evtMod.Clone());
                    }

                    // A limit of zero on either side suppresses reporting: 10 to 25 is reported, 0
                    // to 25 is not.
                    if (oldShare.UserLimit != newShare.UserLimit &&
                       (oldShare.UserLimit != 0 && newShare.UserLimit != 0))
                    {
                        fsDetail = new FsDetail();
                        fsDetail.PropName = "User limit";
                        fsDetail.OldVal = oldShare.UserLimit.ToString(CultureInfo.InvariantCulture);
                        fsDetail.NewVal = newShare.UserLimit.ToString(CultureInfo.InvariantCulture);
                        fsDetail = PropertyProcessor.ParseShareUserLimit(fsDetail);

                        evtMod.Details.Clear();
                        evtMod.Details.Add(fsDetail);
                        shareReport.Add((FsEvent)evtMod.Clone());
                    }

                    // String inequality is by value, so null versus empty still counts as a
                    // change.
                    if (oldShare.Remark != newShare.Remark)
                    {
                        fsDetail = new FsDetail();
                        fsDetail.PropName = TechnicalResources.Property_Description;
                        fsDetail.OldVal = oldShare.Remark;
                        fsDetail.NewVal = newShare.Remark;

                        evtMod.Details.Clear();
                        evtMod.Details.Add(fsDetail);
                        shareReport.Add((FsEvent)evtMod.Clone());
                    }

                    if (oldShare.ShareFlags != newShare.ShareFlags)
                    {
                        // No PropName is set here; the flags parser expands the old and new values
                        // into one or more details, and all of them go on a single event.
                        fsDetail = new FsDetail();
                        fsDetail.OldVal = oldShare.ShareFlags.ToString(CultureInfo.InvariantCulture);
                        fsDetail.NewVal = newShare.ShareFlags.ToString(CultureInfo.InvariantCulture);
                        evtMod.Details.Clear();
                        foreach (var item in PropertyProcessor.ParseShareFlagsModified(fsDetail))
                            evtMod.Details.Add(item);
                        shareReport.Add((FsEvent)evtMod.Clone());
                    }
                }

                if (!removed && bRemoved)
                {
                    FsEvent evtDel = new FsEvent();
                    evtDel.ChangeType = ChangeType.Remove;
                    evtDel.ObjectPath = oldShare.ConstructUncPath();
                    evtDel.ObjectType = TechnicalResources.Share;
                    shareReport.Add(evtDel);
                }
            }

            // Second pass for additions: `added` becomes true when the new share's UNC path exists
            // in the old list. Add events are also gated by bRemoved.
            foreach (ShareInfo newShare in newShareList)
            {
                bool added = false;
                foreach (ShareInfo oldShare in oldShareList)
                {
                    if (newShare.CompareByUncPath(oldShare))
                    {
                        added = true;
                    }
                }

                if (!added && bRemoved)
                {
                    FsEvent evtAdd = new FsEvent();
                    evtAdd.ChangeType = ChangeType.Add;
                    evtAdd.ObjectPath = newShare.ConstructUncPath();
                    evtAdd.ObjectType = TechnicalResources.Share;
                    shareReport.Add(evtAdd);
                }
            }
            return shareReport;
        }

        /// <summary>
        /// Every event's who-data is replaced by a single fresh N/A entry carrying the snapshot
        /// time.
        /// </summary>
        internal static void ConvertToNa(IEnumerable<FsEvent> list, DateTime snapshotTimestamp)
        {
            foreach (FsEvent item in list)
            {
                WhoData whodata = new WhoData(
                    TechnicalResources.NotApplicable,
                    snapshotTimestamp,
                    TechnicalResources.NotApplicable);
                item.WhoData.Clear();
                item.WhoData.Add(whodata);
            }
        }

        /// <summary>
        /// Bounds are inclusive. An event outside the window still passes when isEntity is false
        /// and it has no who-data; otherwise null is returned. For example, with a window of 1 to
        /// 5, an event at 6 passes only if it is not an entity and has no who-data.
        /// </summary>
        public static FsEvent FilterByTime(FsEvent fsEvent, DateTime from, DateTime till, bool isEntity)
        {
            if ((fsEvent.When >= from && fsEvent.When <= till) ||
                (!isEntity && fsEvent.WhoData.Count == 0))
            {
                return fsEvent;
            }
            return null;
        }

        public static bool FilterChangesByFlags(FsEvent fsEvent, ReportOptions flags)
        {
            // && binds tighter than ||, so the result is true when a succeeded event has
            // FilterSucceededModifications set or a failed event has FilterFailedModifications
            // set.
            if (fsEvent.IsSuccess &&
                (flags & ReportOptions.FilterSucceededModifications) > 0 ||
                !fsEvent.IsSuccess &&
                (flags & ReportOptions.FilterFailedModifications) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool FilterAccessesByFlags(FsEvent fsEvent, ReportOptions flags)
        {
            // Same rule as FilterChangesByFlags, but using the read flags instead.
            if (fsEvent.IsSuccess &&
                (flags & ReportOptions.FilterSucceededReads) > 0 ||
                !fsEvent.IsSuccess &&
                (flags & ReportOptions.FilterFailedReads) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
