/*
 * Base for audit items that carry an AuditItemStatus and can be visited by a monitoring visitor;
 * subclasses supply the visit and the clearing of monitored operations. Status starts as a new
 * status, is deep-copied on copy and is recreated after deserialization if absent.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    [Serializable]
    [DataContract]
    public abstract class MonitoredAuditItem : AuditItem
    {
        [DataMember]
        public AuditItemStatus Status { get; set; }

        protected MonitoredAuditItem()
        {
            ResetStatus();
        }

        protected MonitoredAuditItem(MonitoredAuditItem other)
            : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Copies other.Status, which the constructor and hook keep non-null unless a caller
            // assigns null through the public setter.
            this.Status = new AuditItemStatus(other.Status);
        }

        public abstract void AcceptMonitoringItemVisitor(IMonitoredAuditItemVisitor visitor);

        public abstract void ClearMonitoredOperations();

        private void ResetStatus()
        {
            this.Status = new AuditItemStatus();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (Status == null)
            {
                ResetStatus();
            }
        }
    }
}
