/*
 * Immutable holder pairing a session name, a container id and a SitSessionLocation, with value
 * equality over all three fields so two contexts built from equal values compare equal and hash
 * alike.
 */
namespace SCMLib.StateInTime.Library.Common.ContextTaskExecutor
{
    public class SitTaskContext
    {
        private readonly string sessionName;
        private readonly string containerId;
        private readonly SitSessionLocation location;

        public SitTaskContext(string sessionName, string containerId, SitSessionLocation location)
        {
            this.sessionName = sessionName;
            this.containerId = containerId;
            this.location = location;
        }

        public string SessionName
        {
            get
            {
                return sessionName;
            }
        }

        public string ContainerId
        {
            get
            {
                return containerId;
            }
        }

        public SitSessionLocation Location
        {
            get
            {
                return location;
            }
        }

        protected bool Equals(SitTaskContext other)
        {
            // string.Equals is a static, ordinal, case-sensitive comparison that treats two nulls
            // as equal, so contexts with null names or ids still compare without throwing.
            return string.Equals(sessionName, other.sessionName) && string.Equals(containerId, other.containerId) && location == other.location;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requiring the exact runtime type means an instance of a derived class never equals a
            // base instance, even when all three fields match.
            if (obj.GetType() != GetType())
                return false;
            return Equals((SitTaskContext)obj);
        }

        public override int GetHashCode()
        {
            // Null strings contribute 0; the multiply-by-397 and XOR steps mix the fields so
            // swapping session name and container id usually changes the hash.
            return (((sessionName != null ? sessionName.GetHashCode() : 0)*397) ^ (containerId != null ? containerId.GetHashCode() : 0))*397 ^
                   (int)location;
        }
    }
}
