/*
 * Turns one ScEvent and its ChangesData into audit-archive ActivityRecord objects, and then into
 * IACNode nodes. Build3 drives the flow by enumerating GetActivityRecord. GetActivityRecord builds
 * one record per WhoData entry (exactly one is required), picks an object path through GetObjPath
 * and converts the event's details with GetRecordDetails. Along the way, the isArchiveOnly
 * collections supplied by the caller are cleared and refilled with the record and details that the
 * changes filter marks as omitted, so after each step they describe only the current record.
 * Build3 then hands those same collections and the record to the node builders before calling
 * Create.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.Common.Helpers.CommonMessages;
using SCMLib.DatabaseManagement;
using PropertyChange = Ellavan.Common.AuditCore.AuditArchive.Models.PropertyChange;
using DynamicPropertyChange = Ellavan.Common.AuditCore.AuditArchive.Models.DynamicPropertyChange;
using PropertyMultipleChange = Ellavan.Common.AuditCore.AuditArchive.Models.PropertyMultipleChange;
using PropertyNameChange = Ellavan.Common.AuditCore.AuditArchive.Models.PropertyNameChange;
using AttemptPropertyChange = Ellavan.Common.AuditCore.AuditArchive.Models.AttemptPropertyChange;
using PropertyNameValue = Ellavan.Common.AuditCore.AuditArchive.Models.PropertyNameValue;

namespace Ellavan.WSA.ChangesProcessing
{


    /// <summary>
    /// All members are static and no state is kept between calls; working state travels through
    /// parameters, chiefly the isArchiveOnly collections, which the methods both clear and fill.
    /// </summary>
    public class ActivityRecordBuilder
    {
        /// <summary>
        /// Returns one node per activity record, built by arnb after excludeRecord has been given
        /// the archive-only collections. GetActivityRecord rejects any event whose WhoData count is
        /// not 1, so the returned collection holds a single node, and that ArgumentException
        /// surfaces here as soon as the foreach starts.
        /// </summary>
        public static IEnumerable<IACNode> Build3(
            ScEvent change,
            ChangesData changesData,
            ActivityRecordNodeBuilder arnb,
            ICollection<IReadOnlyActivityRecord> isArchiveOnlyRecords,
            ICollection<IReadOnlyPropertyChange> isArchiveOnlyPropertyChanges,
            ICollection<IReadOnlyPropertyMultipleChange> isArchiveOnlyPropertyMultipleChanges,
            ICollection<IReadOnlyDynamicPropertyChange> isArchiveOnlyDynPropertyChanges,
            ICollection<IReadOnlyPropertyNameChange> isArchiveOnlyPropertyNameChanges,
            ICollection<IReadOnlyAttemptPropertyChange> isArchiveOnlyAttemptPropChanges,
            ICollection<IReadOnlyPropertyNameValue> isArchiveOnlyPropertyNameValueChanges,
            ActivityRecordNodeExcludeAttributesBuilder excludeRecord
            )
        {
            ActivityRecord activityRecord = null;
            var list = new Collection<IACNode>();
            // GetActivityRecord is a lazy iterator, so the collections passed in are cleared and
            // refilled just before each record is yielded. Reading them inside this loop body
            // therefore sees the omissions for the current record only.
            foreach (var rec in GetActivityRecord(
                         change, changesData, isArchiveOnlyRecords,
                         isArchiveOnlyPropertyChanges, isArchiveOnlyPropertyMultipleChanges,
                         isArchiveOnlyDynPropertyChanges,
                         isArchiveOnlyPropertyNameChanges, isArchiveOnlyAttemptPropChanges,
                         isArchiveOnlyPropertyNameValueChanges
                     ))
            {
                activityRecord = rec;
                // The node time follows the record's time, which GetActivityRecord takes from the
                // WhoData entry's When rather than from the event.
                arnb.NodeTime = activityRecord.Time;
                // The correlation id is set here, not in GetActivityRecord, so records obtained by
                // calling GetActivityRecord directly keep whatever CorrelationId they were
                // constructed with.
                activityRecord.CorrelationId = change.SubjectCorrelationId;
                // The exclude builder receives the collections again on every pass; at this point
                // they hold the current record's archive-only items.
                excludeRecord.IsArchiveOnlyRecords = isArchiveOnlyRecords;
                excludeRecord.IsArchiveOnlyPropertyChanges = isArchiveOnlyPropertyChanges;
                excludeRecord.IsArchiveOnlyPropertyMultipleChanges = isArchiveOnlyPropertyMultipleChanges;
                excludeRecord.IsArchiveOnlyDynamicPropertyChanges = isArchiveOnlyDynPropertyChanges;
                excludeRecord.IsArchiveOnlyPropertyNameChanges = isArchiveOnlyPropertyNameChanges;
                excludeRecord.IsArchiveOnlyAttemptPropertyChanges = isArchiveOnlyAttemptPropChanges;
                excludeRecord.IsArchiveOnlyNameValueProperties = isArchiveOnlyPropertyNameValueChanges;
                // arnb is shared across iterations, so its NodeTime and ActivityRecord are
                // overwritten before each Create call.
                arnb.ActivityRecord = activityRecord;
                list.Add(arnb.Create());
            }

            return list;
        }

        /// <summary>
        /// Every archive-only collection is optional. When one is null, that kind of omission is
        /// simply not reported, but the filter still runs and the record is still yielded with all
        /// of its details.
        /// </summary>
        public static IEnumerable<ActivityRecord> GetActivityRecord(
           ScEvent change,
           ChangesData changesData,
           ICollection<IReadOnlyActivityRecord> isArchiveOnlyRecords = null,
           ICollection<IReadOnlyPropertyChange> isArchiveOnlyPropertyChanges = null,
           ICollection<IReadOnlyPropertyMultipleChange> isArchiveOnlyPropertyMultipleChanges = null,
           ICollection<IReadOnlyDynamicPropertyChange> isArchiveOnlyDynPropertyChanges = null,
           ICollection<IReadOnlyPropertyNameChange> isArchiveOnlyPropertyNameChanges = null,
           ICollection<IReadOnlyAttemptPropertyChange> isArchiveOnlyAttemptPropChanges = null,
           ICollection<IReadOnlyPropertyNameValue> isArchiveOnlyPropertyNameValueChanges = null)
        {
            // Exactly one actor is accepted; with zero or two WhoData entries the method throws
            // before yielding anything. Because this is an iterator, the throw happens on the
            // first MoveNext, not at the call itself.
            if (change.WhoData.Count != 1)
            {
                throw new ArgumentException($"Expected WhoData count 1, got {change.WhoData.Count}");
            }

            foreach (SubjectData whoDatum in change.WhoData)
            {
                // Stays null when no filter is configured, in which case no detail is treated as
                // omitted.
                ICollection<IScDetail> omittedDetaills = null;
                // Cleared per actor so that the collection only ever holds the record built in
                // this pass.
                isArchiveOnlyRecords?.Clear();

                // The change type enum is stored as its integer value, and the time comes from the
                // actor entry. Display, server and managed-object fields are copied from
                // changesData as they are.
                ActivityRecord currentActivityRecord = new ActivityRecord((int)change.ChangeType, whoDatum.When)
                {
                    AuditItemType = changesData.DisplayInfo.Type,
                    AuditItemValue = changesData.DisplayInfo.DisplayName,
                    Where = changesData.Server,
                    ManagedObject = changesData.ManagedObjectGuid,
                    ManagedObjectName = changesData.ManagedObjectUiName,
                    AuditSystem = changesData.AuditSystemGuid,
                    Account = new Account()
                    {
                        Name = whoDatum.Who
                    },
                    ObjectType = change.ObjectType,
                    ObjectPath = GetObjPath(change)
                };
                // The filter decides whether the whole record is archive-only and, through the out
                // parameter, which of its details are; the && skips the call entirely when no
                // filter exists.
                if (changesData.Filter != null &&  changesData.Filter.IsActivityRecordOmit(change, changesData.Server, whoDatum.Who,out omittedDetaills))
                {
                    // The record goes into the archive-only collection before its Details are
                    // assigned; since it is the same object, the details set below are visible
                    // through that collection too.
                    isArchiveOnlyRecords?.Add(currentActivityRecord);
                }

                // Details can end up null, because GetRecordDetails returns null when the event
                // has no details.
                currentActivityRecord.Details = GetRecordDetails(change, omittedDetaills,
                    isArchiveOnlyPropertyChanges,
                    isArchiveOnlyPropertyMultipleChanges,
                    isArchiveOnlyDynPropertyChanges,
                    isArchiveOnlyPropertyNameChanges,
                    isArchiveOnlyAttemptPropChanges,
                    isArchiveOnlyPropertyNameValueChanges);

                yield return currentActivityRecord;
            }
        }

        /// <summary>
        /// Picks the first non-empty value of ObjectPathLocal and ObjectPath, falling back to a
        /// fixed message. For example, an empty ObjectPathLocal with ObjectPath set returns
        /// ObjectPath, and both null or empty returns NoObjectPath.
        /// </summary>
        static string GetObjPath(ScEvent change)
        {
            if (!string.IsNullOrEmpty(change.ObjectPathLocal))
            {
                return change.ObjectPathLocal;
            }
            if (!string.IsNullOrEmpty(change.ObjectPath))
            {
                return change.ObjectPath;
            }

            return SuperElasticSearchWriterHelperMessages.NoObjectPath;
        }
        /// <summary>
        /// Converts scevent to RecordDetails
        /// </summary>
        /// <param name="isArchiveOnlyPropertyChanges">If specified and there is isArchiveOnlyValues, fills them to them</param>
        /// <param name="isArchiveOnlyPropertyMultipleChanges">If specified and there is isArchiveOnlyValues, fills them to them</param>
        /// <param name="isArchiveOnlyDynPropertyChanges">If specified and there is isArchiveOnlyValues, fills them to them</param>
        /// <param name="isArchiveOnlyPropertyNameChanges">If specified and there is isArchiveOnlyValues, fills them to them</param>
        /// <param name="isArchiveOnlyAttemptPropChanges">If specified and there is isArchiveOnlyValues, fills them to them</param>
        /// <param name="isArchiveOnlyPropertyNameValueChanges">If specified and there is isArchiveOnlyValues, fills them to them</param>
        private static RecordDetails GetRecordDetails(ScEvent change,
            ICollection<IScDetail> omittedDetaills,
            ICollection<IReadOnlyPropertyChange> isArchiveOnlyPropertyChanges,
            ICollection<IReadOnlyPropertyMultipleChange> isArchiveOnlyPropertyMultipleChanges,
            ICollection<IReadOnlyDynamicPropertyChange> isArchiveOnlyDynPropertyChanges,
            ICollection<IReadOnlyPropertyNameChange> isArchiveOnlyPropertyNameChanges,
            ICollection<IReadOnlyAttemptPropertyChange> isArchiveOnlyAttemptPropChanges,
            ICollection<IReadOnlyPropertyNameValue> isArchiveOnlyPropertyNameValueChanges
            )
        {
            RecordDetails recordDetails = null;

            // All six output collections are emptied first, even when the event has no details, so
            // stale entries from an earlier record never survive into this one.
            isArchiveOnlyPropertyChanges?.Clear();
            isArchiveOnlyPropertyMultipleChanges?.Clear();
            isArchiveOnlyDynPropertyChanges?.Clear();
            isArchiveOnlyPropertyNameChanges?.Clear();
            isArchiveOnlyAttemptPropChanges?.Clear();
            isArchiveOnlyPropertyNameValueChanges?.Clear();

            // With no details the method returns null rather than an empty RecordDetails.
            if (change.Details.Count != 0)
            {
                PropertyChange pc = null;
                DynamicPropertyChange dpc = null;
                PropertyMultipleChange pmc = null;
                PropertyNameChange pnc = null;
                AttemptPropertyChange apc = null;
                PropertyNameValue pnv = null;
                bool isOmittedProp;

                // One list per detail kind; entries in each keep the order in which they appear in
                // change.Details.
                var changes = new List<PropertyChange>();
                var multipleChanges = new List<PropertyMultipleChange>();
                var dynamicChanges = new List<DynamicPropertyChange>();
                var nameChanges = new List<PropertyNameChange>();
                var attemptChanges = new List<AttemptPropertyChange>();
                var nameValueProperties = new List<PropertyNameValue>();

                // The lists are attached before they are filled; the loop adds to them through the
                // local references, so the RecordDetails sees every entry.
                recordDetails = new RecordDetails()
                {
                    Changes = changes,
                    MultipleChanges = multipleChanges,
                    DynamicChanges = dynamicChanges,
                    NameChanges = nameChanges,
                    AttemptChanges = attemptChanges,
                    NameValueProperties = nameValueProperties
                };
                foreach (var detail in change.Details)
                {
                    // Membership uses Contains on the filter's omitted collection, so a detail
                    // counts as omitted only if that collection's equality check matches it.
                    isOmittedProp = omittedDetaills != null && omittedDetaills.Contains(detail);

                    // Detail types without a case here are dropped without trace. In every case
                    // the source Name fills both Name and InternalName.
                    switch (detail.DetailType)
                    {
                        case SCMLib.DatabaseManagement.ScDetailsTypes.PropertyChange:
                            var oldPropRenderer = detail as SCMLib.DatabaseManagement.PropertyChange;
                            pc = new PropertyChange()
                            {
                                Name = oldPropRenderer.Name,
                                InternalName = oldPropRenderer.Name,
                                OldValue = oldPropRenderer.OldValue,
                                NewValue = oldPropRenderer.NewValue
                            };
                            // An omitted detail is recorded in two places: the archive-only
                            // collection here, and the record's own list just below, so it is
                            // never removed from the record.
                            if (isOmittedProp && isArchiveOnlyPropertyChanges!=null)
                            {
                                isArchiveOnlyPropertyChanges.Add(pc);
                            }

                            changes.Add(pc);
                            break;

                        case SCMLib.DatabaseManagement.ScDetailsTypes.DynamicPropertyChange:
                            var oldDynamicPropRenderer = detail as SCMLib.DatabaseManagement.DynamicPropertyChange;
                            dpc = new DynamicPropertyChange()
                            {
                                Name = oldDynamicPropRenderer.Name,
                                InternalName = oldDynamicPropRenderer.Name,
                                OldValue = oldDynamicPropRenderer.OldValue,
                                NewValue = oldDynamicPropRenderer.NewValue
                            };
                            if (isOmittedProp && isArchiveOnlyDynPropertyChanges != null)
                            {
                                isArchiveOnlyDynPropertyChanges.Add(dpc);
                            }

                            dynamicChanges.Add(dpc);
                            break;

                        // A name change carries no values, only the property name.
                        case SCMLib.DatabaseManagement.ScDetailsTypes.PropertyName:
                            var oldPropName = detail as SCMLib.DatabaseManagement.PropertyNameChange;
                            pnc = new PropertyNameChange()
                            {
                                InternalName = oldPropName.Name,
                                Name = oldPropName.Name
                            };
                            if (isOmittedProp && isArchiveOnlyPropertyNameChanges != null)
                            {
                                isArchiveOnlyPropertyNameChanges.Add(pnc);
                            }

                            nameChanges.Add(pnc);
                            break;

                        // Old values map to RemovedValues and new values to AddedValues.
                        case SCMLib.DatabaseManagement.ScDetailsTypes.PropertyMultipleChange:
                            var oldMultiValuesPropRenderer = detail as SCMLib.DatabaseManagement.PropertyMultipleChange;
                            pmc = new PropertyMultipleChange()
                            {
                                Name = oldMultiValuesPropRenderer.Name,
                                InternalName = oldMultiValuesPropRenderer.Name,
                                RemovedValues = oldMultiValuesPropRenderer.OldValue,
                                AddedValues = oldMultiValuesPropRenderer.NewValue
                            };
                            if (isOmittedProp && isArchiveOnlyPropertyMultipleChanges != null)
                            {
                                isArchiveOnlyPropertyMultipleChanges.Add(pmc);
                            }

                            multipleChanges.Add(pmc);
                            break;

                        case SCMLib.DatabaseManagement.ScDetailsTypes.AttemptPropertyChange:
                            var attemptedOldPropRenderer = detail as SCMLib.DatabaseManagement.AttemptPropertyChange;
                            apc = new AttemptPropertyChange()
                            {
                                InternalName = attemptedOldPropRenderer.Name,
                                Name = attemptedOldPropRenderer.Name,
                                OldValue = attemptedOldPropRenderer.OldValue,
                                NewValue = attemptedOldPropRenderer.NewValue
                            };
                            if (isOmittedProp && isArchiveOnlyAttemptPropChanges != null)
                            {
                                isArchiveOnlyAttemptPropChanges.Add(apc);
                            }

                            attemptChanges.Add(apc);
                            break;

                        // A name-value detail holds a single Value rather than an old/new pair.
                        case ScDetailsTypes.PropertyNameValue:
                            var propNameAndVal = detail as SCMLib.DatabaseManagement.PropertyNameValue;
                            pnv = new PropertyNameValue()
                            {
                                InternalName = propNameAndVal.Name,
                                Name = propNameAndVal.Name,
                                Value = propNameAndVal.Value
                            };
                            if (isOmittedProp && isArchiveOnlyPropertyNameValueChanges != null)
                            {
                                isArchiveOnlyPropertyNameValueChanges.Add(pnv);
                            }

                            nameValueProperties.Add(pnv);
                            break;
                    }
                }
            }

            // Null only when change.Details was empty; otherwise all six lists are non-null, and
            // they are empty if no detail matched a known type.
            return recordDetails;
        }
    }
}
