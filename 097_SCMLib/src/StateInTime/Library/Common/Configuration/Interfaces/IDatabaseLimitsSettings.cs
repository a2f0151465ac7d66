/*
 * Read-only integer limits for database work: a command timeout, bulk counts and maximum bulk
 * sizes for conf objects, security and ACL data, and an optimization period.
 */
namespace SCMLib.StateInTime.Library.Common.Configuration.Interfaces
{
    public interface IDatabaseLimitsSettings
    {
        int CommandTimeoutSeconds { get; }

        int ConfObjectsBulkCount { get; }
        
        int ConfObjectsMaxBulkSize { get; }

        int ConfSecurityBulkCount { get; }

        int ConfSecurityAclBulkCount { get; }

        int OptimizationPeriodSeconds { get; }
        int ConfSecurityAclMaxBulkSize { get; }
    }
}
