/*
 * Audit item for a snapshot whose monitoring is a single Enabled flag. Both visitor entry points
 * funnel into AcceptCore, which calls Visit on the visitor as an IMonitoredAuditItemVisitor.
 * IsEmpty, ShouldSerializeEnabled and ClearMonitoredOperations all hinge on Enabled, and
 * ShouldSerializeNameCore returns false for this type.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    [DataContract]
    [Serializable]
    public class SnapshotAuditItem : MonitoredAuditItem, Ellavan.Spa.Common.ICloneable<SnapshotAuditItem>
    {
        public SnapshotAuditItem()
        { }
                
        public SnapshotAuditItem(SnapshotAuditItem other)
            : base(other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            this.Enabled = other.Enabled;
        }

        /// <summary>
        /// Fixed identifier returned by GetCentralAdministrationSnapshotId.
        /// </summary>
        private static readonly Guid id = new Guid("{E3C68DA1-CBB0-41E5-B3FD-E1DC338BA6EB}");

        [DataMember]
        [XmlAttribute]
        public bool Enabled { get; set; }
        
        /// <summary>
        /// The IAuditItemVisitor is passed on as an IMonitoredAuditItemVisitor, so the Visit
        /// overload chosen is the one on that interface.
        /// </summary>
        public override void Accept(IAuditItemVisitor visitor)
        {
            AcceptCore(visitor);
        }

        public override void AcceptMonitoringItemVisitor(IMonitoredAuditItemVisitor visitor)
        {
            AcceptCore(visitor);
        }

        private void AcceptCore(IMonitoredAuditItemVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        public override bool IsEmpty
        {
            get { return !ShouldSerializeEnabled(); }
        }
        
        public override void ClearMonitoredOperations()
        {
            this.Enabled = false;
        }
                
        /// <summary>
        /// A false Enabled is left out of XML output, and IsEmpty reuses this test, so a disabled
        /// item also counts as empty.
        /// </summary>
        public bool ShouldSerializeEnabled()
        {
            return this.Enabled;
        }
       
        public static Guid GetCentralAdministrationSnapshotId()
        {
            return id;
        }

        public SnapshotAuditItem Clone()
        {
            return new SnapshotAuditItem(this);
        }

        protected override bool ShouldSerializeNameCore()
        {
            return false;
        }
    }
}
