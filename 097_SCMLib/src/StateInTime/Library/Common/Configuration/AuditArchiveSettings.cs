/*
 * Holds the audit archive configuration: a required database version, two retention periods,
 * archive paths and the account used to reach them. Instances compare by value, so two settings
 * objects built separately can be checked for equality or used as dictionary keys. Equals and
 * GetHashCode read the same seven properties, so equal instances hash alike, and Password is left
 * out of both.
 */
using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public class AuditArchiveSettings : IAuditArchiveSettings
    {
        public int RequiredDatabaseVersion { get; set; }

        public int RetentionPeriodForSessions { get; set; }

        public int RetentionPeriodForAuditedData { get; set; }

        public bool UseCustomAccount { get; set; }

        public string Path { get; set; }

        public string Account { get; set; }

        public string ShortTermArchivePath { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Integers and the flag compare by value, and strings compare ordinally with
        /// string.Equals, which treats two nulls as equal. Password is not compared, so two
        /// instances that differ only in password are equal.
        /// </summary>
        protected bool Equals(AuditArchiveSettings other)
        {
            return RequiredDatabaseVersion == other.RequiredDatabaseVersion
                   && RetentionPeriodForSessions == other.RetentionPeriodForSessions
                   && RetentionPeriodForAuditedData == other.RetentionPeriodForAuditedData
                   && UseCustomAccount == other.UseCustomAccount
                   && string.Equals(Path, other.Path)
                   && string.Equals(Account, other.Account)
                   && string.Equals(ShortTermArchivePath, other.ShortTermArchivePath);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requiring the exact runtime type means a subclass instance never equals a base
            // instance, even when every value matches.
            if (obj.GetType() != GetType())
                return false;
            return Equals((AuditArchiveSettings) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets each multiply by 397 wrap on overflow instead of throwing in a
            // checked build. A null string adds 0, which matches string.Equals treating two nulls
            // as equal.
            unchecked
            {
                var hashCode = RequiredDatabaseVersion;
                hashCode = (hashCode * 397) ^ RetentionPeriodForSessions;
                hashCode = (hashCode * 397) ^ RetentionPeriodForAuditedData;
                hashCode = (hashCode * 397) ^ UseCustomAccount.GetHashCode();
                hashCode = (hashCode * 397) ^ (Path != null ? Path.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Account != null ? Account.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ShortTermArchivePath != null ? ShortTermArchivePath.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
