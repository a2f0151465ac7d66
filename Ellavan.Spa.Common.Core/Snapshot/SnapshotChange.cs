using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Common.Data.Snapshot
{
    /// <summary>
    /// One change found between two farm snapshots: what object changed, how, where and when, its
    /// properties and the details of the change.
    /// </summary>
    [DataContract]
    [KnownType(typeof(SingleProperty))]
    [KnownType(typeof(MultipleProperty))]
    [KnownType(typeof(SingleChangeDetail))]
    [KnownType(typeof(MultiChangeDetail))]
    public class SnapshotChange
    {
        public SnapshotChange(ObjectType objectType, ChangeType changeType)
        {
            ObjectType = objectType;
            ChangeType = changeType;
            ObjectProperties = new Collection<SnapshotProperty>();
            Details = new Collection<ChangeDetail>();
        }

        [DataMember]
        public ObjectType ObjectType { get; set; }

        [DataMember]
        public ChangeType ChangeType { get; set; }

        [DataMember]
        public string ObjectPath { get; set; }

        [DataMember]
        public string WhereChanged { get; set; }

        [DataMember]
        public DateTime WhenChanged { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public Collection<SnapshotProperty> ObjectProperties { get; private set; }

        [DataMember]
        public Collection<ChangeDetail> Details { get; private set; }
    }
}
