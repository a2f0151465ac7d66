/*
 * Groups one container's identifier with its reporting, state-in-time, audit system and scope
 * settings. Two containers are compared by the values of those nested settings rather than by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public class ContainerConfiguration : IContainerConfiguration
    {
        public Guid Id { get; set; }

        public IReportingSettings Reporting { get; set; }

        public IStateInTimeSettings StateInTime { get; set; }

        public IAuditSystemCommonSettings AuditSystem { get; set; }

        public IEnumerable<IScopeCommonSettings> Scopes { get; set; }

        protected bool Equals(ContainerConfiguration other)
        {
            // The static object.Equals returns true for two nulls and false for one null.
            // Otherwise it calls the nested object's own Equals, so the nested classes' value
            // equality decides the result.
            return Id.Equals(other.Id)
                && Equals(Reporting, other.Reporting)
                && Equals(StateInTime, other.StateInTime)
                && Equals(AuditSystem, other.AuditSystem)
                && (Scopes == null ? other.Scopes == null : other.Scopes != null && Scopes.SequenceEqual(other.Scopes));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((ContainerConfiguration) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((((Id.GetHashCode() * 397) ^ (Reporting != null ? Reporting.GetHashCode() : 0)) * 397 ^
                         (StateInTime != null ? StateInTime.GetHashCode() : 0)) * 397 ^
                        (AuditSystem != null ? AuditSystem.GetHashCode() : 0)) * 397 ^ (Scopes != null ? Scopes.GetHashCode() : 0);
            }
        }
    }
}
