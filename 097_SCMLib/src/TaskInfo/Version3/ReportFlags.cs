using System;

namespace SCMLib.TaskInfo.Version3
{
    /// <summary>
    /// The areas of a server's configuration a plan audits, one bit each.
    /// </summary>
    [Flags]
    public enum ReportFlags : ulong
    {
        None = 0,
        General = 1UL << 0,
        Hardware = 1UL << 1,
        Software = 1UL << 2,
        Services = 1UL << 3,
        ScheduledTasks = 1UL << 4,
        LUG = 1UL << 5,
        FileShares = 1UL << 6,
        AuditPolicies = 1UL << 7,
        RegistryGeneral = 1UL << 8,
        RegistryDefaultValues = 1UL << 9,
        RemovableStorage = 1UL << 10,
        DNSConfiguration = 1UL << 11,
        DNSResource = 1UL << 12,
        DHCPConfiguration = 1UL << 13,
        DnsServer = 1UL << 14,
        DhcpServer = 1UL << 15,
        Security = 1UL << 16,
        Schedule = 1UL << 17,
        Setup = 1UL << 18,
        System = 1UL << 19,
        SubinheritRegistryPermissions = 1UL << 20
    }
}
