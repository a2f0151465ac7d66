/*
 * Turns one audit change into an activity record and wraps that record in a node.
 * ActivityRecordHelper fills an ActivityRecordBuilder with the change, the system and object ids,
 * the item value and a fresh correlation id. It then calls Create and passes the record to
 * RecordNodeBuilder along with the product code, the change time and the membership id. Create
 * copies the change's fields and groups its details into single-valued and multi-valued changes.
 * It also groups the object properties into plain and name/value lists and yields null details
 * when every group is empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Core.AuditArchive.Models;
using Ellavan.Spa.Common.Data.Audit;

using ActivityRecord = Ellavan.Spa.Common.Core.AuditArchive.Models.ActivityRecord;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// Converts Audit record to ActivityRecord, both must have, at least, non null instances for all their properties
    /// </summary>
    internal class ActivityRecordBuilder : Ellavan.Spa.Common.ICreationPolicy<ActivityRecord>
    {
        /// <summary>
        /// Inputs for Create, each set through its property first; Create reads them without
        /// changing them.
        /// </summary>
        private AuditChange _chg;
        private Guid _correlationId;
        private Guid _auditSystemId;
        private IManagedObject _managedObject;
        private string _itemValue;

        public AuditChange Source
        {
            get { return _chg; }
            set { _chg = value; }
        }

        public Guid CorrelationId
        {
            get { return _correlationId; }
            set { _correlationId = value; }
        }

        public Guid AuditSystemId
        {
            get { return _auditSystemId; }
            set { _auditSystemId = value; }
        }

        public IManagedObject ManagedObject
        {
            get { return _managedObject; }
            set { _managedObject = value; }
        }

        public string ItemValue
        {
            get { return _itemValue; }
            set { _itemValue = value; }
        }

        /// <summary>
        /// Only Source and ManagedObject are checked; CorrelationId, AuditSystemId and ItemValue
        /// are copied exactly as set.
        /// </summary>
        public ActivityRecord Create()
        {
            if (Source == null)
                throw new InvalidOperationException("Null change is unacceptable");

            if (ManagedObject == null)
                throw new InvalidOperationException("Null ManagedObject is unacceptable");

            // ChangeType is stored as its int value, the record time is the change time, and
            // Details is null when the change has neither details nor properties. NetworkInfoItems
            // receives a deferred sequence: the iterator body reads the change's Workstation and
            // Mac only when the record enumerates it.
            var res = new ActivityRecord(AuditSystemId, ManagedObject, (int)Source.ChangeType, Source.WhenChanged)
            {
                CorrelationId = CorrelationId,
                ObjectPath = Source.ObjectPath,
                ObjectType = Source.ObjectType,
                Account = new Account
                {
                    Name = Source.Who
                },
                Url = Source.ObjectUrl,
                NetworkInfoItems = GetNetworkItems(Source),
                Where = Source.WhereChanged,
                Details = GetDetails(Source.ChangeDetails, Source.ObjectProperties),
                AuditItemValue = ItemValue,
                AuditItemType = Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.NodeType
            };

            return res;
        }

        /// <summary>
        /// Yields at most one item. For example, a workstation name with a null Mac gives one
        /// NetworkInfo whose MacAddress is null, and when both are null the sequence is empty.
        /// </summary>
        private static IEnumerable<NetworkInfo> GetNetworkItems(AuditChange x)
        {
            if (x.Workstation != null || x.Mac != null)
                yield return new NetworkInfo
                {
                    Workstation = x.Workstation,
                    MacAddress = x.Mac
                };
        }

        /// <summary>
        /// Each list is created only when its first entry appears, so empty groups stay null rather
        /// than empty. Both inputs are enumerated directly and must not be null. Example: one
        /// single-valued and one multi-valued detail with no properties give Changes and
        /// MultipleChanges one entry each, while Properties and NameValueProperties stay null.
        /// </summary>
        private static IReadOnlyRecordDetails GetDetails(IEnumerable<AuditChangeDetail> changeDetails,
            IEnumerable<AuditObjectProperty> objProps)
        {
            // creation of object is performance critical => hence ifs instead of linq
            ICollection<PropertyChange> simpleChanges = null;
            ICollection<PropertyMultipleChange> multipleChanges = null;
            ICollection<PropertyValue> props = null;
            ICollection<PropertyNameValue> nvprops = null;

            foreach (AuditChangeDetail change in changeDetails)
            {
                // Entries whose IsMultipleValue is anything other than false go to the
                // multi-valued list.
                if (change.IsMultipleValue == false)
                {
                    if (simpleChanges == null)
                        simpleChanges = new List<PropertyChange>();

                    simpleChanges.Add(CreateSimpleChange(change));
                }
                else
                {
                    if (multipleChanges == null)
                        multipleChanges = new List<PropertyMultipleChange>();

                    multipleChanges.Add(CreateMultiChange(change));
                }
            }

            foreach (AuditObjectProperty objProp in objProps)
            {
                // Properties flagged IsObjProps become plain name/value pairs; the rest become
                // name/value properties that also carry an internal name.
                if (objProp.IsObjProps)
                {
                    if (props == null)
                        props = new List<PropertyValue>();

                    props.Add(CreateProp(objProp));
                }
                else
                {
                    if (nvprops == null)
                        nvprops = new List<PropertyNameValue>();

                    nvprops.Add(CreateNVProp(objProp));
                }   
            }

            // A RecordDetails is returned only when at least one group has entries; otherwise the
            // caller gets null.
            if (simpleChanges != null || multipleChanges != null || props != null || nvprops != null)
            {
                return new RecordDetails
                {
                    Changes = simpleChanges,
                    MultipleChanges = multipleChanges,
                    Properties = props,
                    NameValueProperties = nvprops
                };
            }

            return null;
        }

        private static PropertyValue CreateProp(AuditObjectProperty x)
        {
            var res = new PropertyValue();
            res.Name = x.DisplayName;
            res.Value = x.Value;
            return res;
        }

        private static PropertyNameValue CreateNVProp(AuditObjectProperty x)
        {
            var res = new PropertyNameValue();
            res.Name = x.DisplayName;
            // InternalName is filled from DisplayName, so the two names are always equal for these
            // entries.
            res.InternalName = x.DisplayName;
            res.Value = x.Value;
            return res;
        }

        private static PropertyChange CreateSimpleChange(AuditChangeDetail x)
        {
            var res = new PropertyChange();
            res.Name = x.DisplayName;
            res.InternalName = x.Name;
            res.OldValue = x.OldValue;
            res.NewValue = x.NewValue;
            return res;
        }

        private static PropertyMultipleChange CreateMultiChange(AuditChangeDetail x)
        {
            var res = new PropertyMultipleChange();
            res.Name = x.DisplayName;
            res.InternalName = x.Name;
            // For multi-valued changes the old value is stored as the removed values and the new
            // value as the added values.
            res.RemovedValues = x.OldValue;
            res.AddedValues = x.NewValue;
            return res;
        }
    }

    /// <summary>
    /// Entry point that runs the builder and then the node builder in order, so callers never touch
    /// ActivityRecordBuilder directly.
    /// </summary>
    public static class ActivityRecordHelper
    {
        /// <summary>
        /// Each call produces a new correlation id, so two calls for the same change give records
        /// with different ids. The node time and the record time both come from WhenChanged.
        /// </summary>
        public static IACNode GetActivityRecordNode(AuditChange change, Guid? membershipId, Guid auditSystem, IManagedObject managedObject, string itemValue, Ellavan.Common.AuditCore.AuditArchive.Interfaces.ICreationPolicy<IACNode> nodeFactory)
        {
            var ar = BuildActivityRecord(change, auditSystem, managedObject, itemValue);

            return new RecordNodeBuilder(nodeFactory) {ProductId = ProductInfo.Get().SubProductCode, NodeTime = change.WhenChanged, ActivityRecord = ar, MembershipId=membershipId}.Create();
        }

        private static ActivityRecord BuildActivityRecord(AuditChange x, Guid y, IManagedObject z, string itemValue)
        {
            var builder = new ActivityRecordBuilder
                              {
                                  AuditSystemId = y,
                                  ManagedObject = z,
                                  Source = x,
                                  CorrelationId = Guid.NewGuid(),
                                  ItemValue =  itemValue
                              };
            return builder.Create();
        }
    }
}
