/*
 * Binds OperationStatus to AuditOperation as a sealed, cloneable type whose constructors forward
 * to the base class.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    [Serializable]
    [DataContract]
    public sealed class AuditOperationStatus : OperationStatus<AuditOperation>, Common.ICloneable<AuditOperationStatus>
    {
        public AuditOperationStatus()
        {
        }

        public AuditOperationStatus(AuditOperationStatus other)
            : base(other)
        {
        }

        public AuditOperationStatus(AuditOperation operation)
            : base(operation)
        {
        }

        /// <summary>
        /// Hides the base Clone to return the derived type; CloneCore, the overridable base hook,
        /// likewise builds an AuditOperationStatus rather than a plain base instance.
        /// </summary>
        public new AuditOperationStatus Clone()
        {
            return new AuditOperationStatus(this);
        }

        protected override OperationStatus<AuditOperation> CloneCore()
        {
            return new AuditOperationStatus(this);
        }
    }
}
