/*
 * Holds numeric database limits: bulk counts and maximum bulk sizes for object and security data,
 * plus a command timeout and an optimisation period in seconds. All seven integers take part in
 * both equality and hashing, so instances with equal fields produce equal hashes.
 */
using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public class DatabaseLimitsSettings : IDatabaseLimitsSettings
    {
        public int ConfObjectsBulkCount { get; set; }

        public int CommandTimeoutSeconds { get; set; }

        public int ConfObjectsMaxBulkSize { get; set; }

        public int ConfSecurityBulkCount { get; set; }

        public int ConfSecurityAclBulkCount { get; set; }

        public int OptimizationPeriodSeconds { get; set; }

        public int ConfSecurityAclMaxBulkSize { get; set; }

        protected bool Equals(DatabaseLimitsSettings other)
        {
            // Every field is a plain int, so equality is a field-by-field value comparison with no
            // null cases to handle.
            return ConfObjectsBulkCount == other.ConfObjectsBulkCount
                && CommandTimeoutSeconds == other.CommandTimeoutSeconds
                && ConfObjectsMaxBulkSize == other.ConfObjectsMaxBulkSize
                && ConfSecurityBulkCount == other.ConfSecurityBulkCount
                && ConfSecurityAclBulkCount == other.ConfSecurityAclBulkCount
                && OptimizationPeriodSeconds == other.OptimizationPeriodSeconds
                && ConfSecurityAclMaxBulkSize == other.ConfSecurityAclMaxBulkSize;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((DatabaseLimitsSettings) obj);
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running value by 397 and XORs in the next field. unchecked
            // lets large products, such as 104857600 * 397, wrap instead of throwing.
            unchecked
            {
                return ((((((ConfObjectsBulkCount * 397) ^ CommandTimeoutSeconds) * 397 ^ ConfObjectsMaxBulkSize) * 397 ^
                         ConfSecurityBulkCount) * 397 ^ ConfSecurityAclBulkCount) * 397 ^
                        OptimizationPeriodSeconds) * 397 ^ ConfSecurityAclMaxBulkSize;
            }
        }
    }
}
