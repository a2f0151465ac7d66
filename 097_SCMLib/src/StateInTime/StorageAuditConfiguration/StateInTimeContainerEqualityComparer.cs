using System.Collections.Generic;
using System.Linq;

namespace SCMLib.StateInTime.StorageAuditConfiguration
{
    /// <summary>
    /// Implements sequence elements comparing <see cref="IEqualityComparer{T}"/> for <see cref="StateInTimeContainerInfo"/>
    /// </summary>
    public class StateInTimeContainerEqualityComparer :IEqualityComparer<StateInTimeContainerInfo>
    {
        private readonly StateInTimeSessionEqualityComparer sessionComparer = new StateInTimeSessionEqualityComparer();

        ///  Assessment of equality of containers
        public bool Equals(StateInTimeContainerInfo x, StateInTimeContainerInfo y)
        {
            // Sessions are compared in order, so the same sessions in a different order are
            // unequal. A null x or y throws.
            return x.ContainerGuid.Equals(y.ContainerGuid) && x.Sessions.SequenceEqual(y.Sessions, sessionComparer);
        }

        /// <inheritdoc cref="IEqualityComparer{T}"/>
        public int GetHashCode(StateInTimeContainerInfo obj)
        {
            // Only the Guid is hashed. This is consistent with Equals, because equal containers
            // always share ContainerGuid.
            return obj.ContainerGuid.GetHashCode();
        }
    }
}
