/*
 * Lists task categories. Undefined is zero, so a default-initialised value means no category was
 * set.
 */
using UAVR.Common;
using TaskLib;

namespace TaskLib
{
    public enum TaskType
    {
        Undefined = 0,
        Installation,
        SRSRetentionDB,
        SRSSessionReplication,
        ReportMailer,
        SessionRetention,
        Subscription,
        Reconfigure,
        ComputerStatusRefresh,
        InstallationManagement
    }


}
