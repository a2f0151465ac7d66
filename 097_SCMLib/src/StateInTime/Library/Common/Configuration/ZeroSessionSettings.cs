/*
 * Holds zero-session settings: upload limit and quorum counts, a maximum database id, and three
 * TimeSpan durations for server lifetime and the upload duration quorums. All six values are value
 * types, so Equals and GetHashCode compare and hash them without null checks.
 */
using System;
using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public class ZeroSessionSettings : IZeroSessionSettings
    {
        public int UploadLimit { get; set; }

        public int UploadQuorum { get; set; }

        public int MaxDatabaseId { get; set; }

        public TimeSpan ServerLifetime { get; set; }

        public TimeSpan UploadDurationQuorum { get; set; }

        public TimeSpan InitialUploadDurationQuorum { get; set; }

        protected bool Equals(ZeroSessionSettings other)
        {
            // TimeSpan.Equals compares tick counts, so a value set with FromMinutes(15) equals one
            // set with FromSeconds(900).
            return UploadLimit == other.UploadLimit && UploadQuorum == other.UploadQuorum && MaxDatabaseId == other.MaxDatabaseId
                   && ServerLifetime.Equals(other.ServerLifetime) && UploadDurationQuorum.Equals(other.UploadDurationQuorum)
                   && InitialUploadDurationQuorum.Equals(other.InitialUploadDurationQuorum);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((ZeroSessionSettings) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = UploadLimit;
                hashCode = (hashCode * 397) ^ UploadQuorum;
                // An int's hash is its own value, so this step behaves the same as the plain XOR
                // used for UploadQuorum.
                hashCode = (hashCode * 397) ^ MaxDatabaseId.GetHashCode();
                hashCode = (hashCode * 397) ^ ServerLifetime.GetHashCode();
                hashCode = (hashCode * 397) ^ UploadDurationQuorum.GetHashCode();
                hashCode = (hashCode * 397) ^ InitialUploadDurationQuorum.GetHashCode();
                return hashCode;
            }
        }
    }
}
