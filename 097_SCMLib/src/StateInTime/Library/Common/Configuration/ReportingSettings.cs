/*
 * Holds reporting database connection settings: whether reporting is enabled, whether Windows
 * authentication is used, the database and SQL Server instance names, and SQL credentials.
 * Equality and hashing cover the same five properties.
 */
using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public class ReportingSettings : IReportingSettings
    {
        public bool Enabled { get; set; }

        public bool WindowsAuthentication { get; set; }

        public string Database { get; set; }

        public string SqlServerInstance { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Password is not compared, so two settings that differ only in password are equal.
        /// string.Equals compares ordinally and treats two nulls as equal.
        /// </summary>
        protected bool Equals(ReportingSettings other)
        {
            return Enabled == other.Enabled
                   && WindowsAuthentication == other.WindowsAuthentication
                   && string.Equals(Database, other.Database)
                   && string.Equals(SqlServerInstance, other.SqlServerInstance)
                   && string.Equals(UserName, other.UserName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((ReportingSettings) obj);
        }

        public override int GetHashCode()
        {
            // A null string adds 0, and unchecked lets each multiply by 397 wrap rather than
            // throw.
            unchecked
            {
                var hashCode = Enabled.GetHashCode();
                hashCode = (hashCode * 397) ^ WindowsAuthentication.GetHashCode();
                hashCode = (hashCode * 397) ^ (Database != null ? Database.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SqlServerInstance != null ? SqlServerInstance.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (UserName != null ? UserName.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
