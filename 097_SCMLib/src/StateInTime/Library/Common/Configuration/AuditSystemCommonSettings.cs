/*
 * Holds the audit system's shared settings (an enabled flag, an identifier and a container name)
 * and compares instances by value rather than by reference.
 */
using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;
using System;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public class AuditSystemCommonSettings : IAuditSystemCommonSettings
    {
        public bool Enabled { get; set; }

        public Guid Id { get; set; }

        public string ContainerName { get; set; }

        protected bool Equals(AuditSystemCommonSettings other)
        {
            // Guid compares by value, and string.Equals treats two null names as equal, which
            // matches the 0 that GetHashCode uses for a null name.
            return Enabled == other.Enabled && Id.Equals(other.Id) && string.Equals(ContainerName, other.ContainerName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact runtime type, so derived instances never compare equal to an
            // instance of this class.
            if (obj.GetType() != GetType())
                return false;
            return Equals((AuditSystemCommonSettings) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Enabled.GetHashCode();
                hashCode = (hashCode * 397) ^ Id.GetHashCode();
                hashCode = (hashCode * 397) ^ (ContainerName != null ? ContainerName.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
