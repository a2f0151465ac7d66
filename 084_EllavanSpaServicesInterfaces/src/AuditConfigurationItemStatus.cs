/*
 * Records the status of an audit configuration item: an error text for the object, per-operation
 * statuses for regular and security operations, and optional statuses for view auditing and log
 * retention. The constructors and Reset helpers keep both collections and ObjectError non-null.
 * The deserialization hooks restore the same state when a serializer skips the constructor.
 * ShouldSerialize and its per-member variants report which parts carry data, so empty parts can be
 * left out of the output and a parent can skip the whole status. Clone builds a deep copy through
 * the copy constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.Interfaces
{
    [Serializable]
    [DataContract]
    public class AuditConfigurationItemStatus : Common.ICloneable<AuditConfigurationItemStatus>
    {
        public AuditConfigurationItemStatus()
        {
            // Leaves ObjectError empty, both collections empty and the two single statuses null,
            // which is exactly the state in which ShouldSerialize returns false.
            ResetObjectError();
            ResetOperations();
            ResetSecurityOperations();
            ResetViewOperation();
            ResetAuditLogRetention();
        }

        public AuditConfigurationItemStatus(AuditConfigurationItemStatus other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Goes through the setter, so a null coming from other still becomes an empty string.
            this.ObjectError = other.ObjectError;
            // Fresh collections are created first so the copies below go into this instance's own
            // lists, not into lists shared with other.
            ResetOperations();
            ResetSecurityOperations();
            ResetViewOperation();
            ResetAuditLogRetention();
            // Each entry is cloned, so later changes to the copy's items do not reach the source.
            other.Operations.ForEach(i => this.Operations.Add(i.Clone()));
            other.SecurityOperations.ForEach(i => this.SecurityOperations.Add(i.Clone()));

            // A null status in the source stays null here, as left by the reset calls above.
            if (other.ViewOperation != null)
            {
                this.ViewOperation = other.ViewOperation.Clone();
            }

            if (other.AuditLogRetention != null)
            {
                this.AuditLogRetention = other.AuditLogRetention.Clone();
            }
        }

        [DataMember]
        [XmlAttribute]
        public string ObjectError
        {
            get
            {
                return this.objectError;
            }
            set
            {
                this.objectError = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Same test as ShouldSerializeObjectError; the setter and hooks turn null into an empty
        /// string, so an empty string is the only no-error value.
        /// </summary>
        public bool IsObjectError()
        {
            return !string.IsNullOrEmpty(this.ObjectError);
        }

        [DataMember]
        public Collection<AuditOperationStatus> Operations
        {
            get
            {
                return this.operations;
            }
        }

        [DataMember]
        [XmlArrayItem(ElementName = "Status")]
        public Collection<OperationStatus<SecurityOperations>> SecurityOperations
        {
            get
            {
                return this.securityOperations;
            }
        }

        [DataMember]
        public OperationStatus<bool> ViewOperation { get; set; }

        [DataMember]
        public OperationStatus<int> AuditLogRetention { get; set; }

        public AuditConfigurationItemStatus Clone()
        {
            return new AuditConfigurationItemStatus(this);
        }

        /// <summary>
        /// Returns the instance to its constructed state, but Operations is emptied in place while
        /// SecurityOperations receives a new collection, so a reference taken earlier to
        /// SecurityOperations no longer tracks this object.
        /// </summary>
        public void Clear()
        {
            ResetObjectError();
            ResetSecurityOperations();
            ResetViewOperation();
            ResetAuditLogRetention();
            Operations.Clear();
        }

        /// <summary>
        /// True when at least one part has content: a status whose only data is two entries in
        /// Operations returns true through ShouldSerializeOperations, while a freshly constructed
        /// one returns false.
        /// </summary>
        public bool ShouldSerialize()
        {
            return ShouldSerializeObjectError()
                || ShouldSerializeOperations()
                || ShouldSerializeSecurityOperations()
                || ShouldSerializeViewOperation()
                || ShouldSerializeAuditLogRetention()
                ;
        }

        public bool ShouldSerializeOperations()
        {
            return Operations.Count > 0;
        }

        public void ResetOperations()
        {
            this.operations = new Collection<AuditOperationStatus>();
        }

        public bool ShouldSerializeSecurityOperations()
        {
            return SecurityOperations.Count > 0;
        }

        private void ResetSecurityOperations()
        {
            this.securityOperations = new Collection<OperationStatus<SecurityOperations>>();
        }

        public bool ShouldSerializeViewOperation()
        {
            return ViewOperation != null;
        }

        private void ResetViewOperation()
        {
            this.ViewOperation = null;
        }

        public bool ShouldSerializeAuditLogRetention()
        {
            return AuditLogRetention != null;
        }

        private void ResetAuditLogRetention()
        {
            this.AuditLogRetention = null;
        }

        public bool ShouldSerializeObjectError()
        {
            return !string.IsNullOrEmpty(this.ObjectError);
        }

        public void ResetObjectError()
        {
            this.objectError = string.Empty;
        }

        /// <summary>
        /// Runs before member values are read; data contract deserialization does not run the
        /// constructor, so this creates the collections while the fields are still null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            if (this.operations == null)
            {
                ResetOperations();
            }

            if (this.securityOperations == null)
            {
                ResetSecurityOperations();
            }
        }

        /// <summary>
        /// objectError is filled directly and bypasses the setter's null check, so an absent value
        /// is turned back into an empty string here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (this.objectError == null)
            {
                ResetObjectError();
            }
        }

        private string objectError;
        private Collection<AuditOperationStatus> operations;
        private Collection<OperationStatus<SecurityOperations>> securityOperations;
    }
}
