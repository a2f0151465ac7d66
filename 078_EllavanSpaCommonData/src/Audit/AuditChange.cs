/*
 * Records one audited change to an object: its path, URL and type, the kind of change, when and
 * where it happened, who made it and from which workstation and MAC address, plus lists of object
 * properties and change details. Both lists are created empty by the constructor, and again before
 * deserialization if they are null, so code reading a deserialized record never finds them null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Common.Data.Audit
{
    [DataContract]
    public sealed class AuditChange
    {
        public AuditChange()
        {
            InitObjectProperties();
            InitChangeDetails();
        }

        [DataMember]
        public System.String ObjectPath { get; set; }

        [DataMember]
        public System.String ObjectUrl { get; set; }

        [DataMember]
        public System.String ObjectType { get; set; }

        /// <summary>
        /// The only member marked IsRequired, so a serialized record without a change type fails to
        /// deserialize.
        /// </summary>
        [DataMember(IsRequired = true)]
        public AuditChangeType ChangeType { get; set; }

        [DataMember]
        public System.DateTime WhenChanged { get; set; }

        [DataMember]
        public System.String WhereChanged { get; set; }

        [DataMember]
        public System.String Who { get; set; }

        [DataMember]
        public System.String Workstation { get; set; }

        [DataMember]
        public System.String Mac { get; set; }

        /// <summary>
        /// The setter is private, so callers fill the existing list rather than replacing it.
        /// </summary>
        [DataMember]
        public ICollection<AuditObjectProperty> ObjectProperties { get; private set; }

        [DataMember]
        public ICollection<AuditChangeDetail> ChangeDetails { get; private set; }

        /// <summary>
        /// True only when at least one property is present, which lets serializers that follow the
        /// ShouldSerialize naming pattern leave out an empty list.
        /// </summary>
        public bool ShouldSerializeObjectProperties()
        {
            return ObjectProperties.Count > 0;
        }

        public bool ShouldSerializeChangeDetails()
        {
            return ChangeDetails.Count > 0;
        }

        private void InitObjectProperties()
        {
            ObjectProperties = new List<AuditObjectProperty>();
        }

        private void InitChangeDetails()
        {
            ChangeDetails = new List<AuditChangeDetail>();
        }

        /// <summary>
        /// DataContractSerializer does not run constructors, so without this callback a payload
        /// that lacks either list would leave it null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            if (ObjectProperties == null)
                InitObjectProperties();

            if (ChangeDetails == null)
                InitChangeDetails();
        }
    }
}
