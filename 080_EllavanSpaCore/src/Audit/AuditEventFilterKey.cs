/*
 * Wraps a correlation Guid as a key whose equality and hash code both come only from that Guid, so
 * keys built from the same Guid match in hashed lookups.
 */
namespace Ellavan.Spa.Core.Audit
{
    using System;

    internal class AuditEventFilterKey : IEquatable<AuditEventFilterKey>
    {
        public AuditEventFilterKey(Guid correlationId)
        {
            this.correlationId = correlationId;
        }

        public Guid CorrelationId
        {
            get {
                return this.correlationId;
            }
        }

        public bool Equals(AuditEventFilterKey other)
        {
            // A null argument is never equal to any key.
            if (other == null) {
                return false;
            }

            return this.CorrelationId == other.CorrelationId;
        }

        public override int GetHashCode()
        {
            return this.CorrelationId.GetHashCode();
        }

        private readonly Guid correlationId;
    }
}
