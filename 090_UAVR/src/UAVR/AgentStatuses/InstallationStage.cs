/*
 * Enumerates an installation operation's kind and progress; zero means undefined or not started.
 */
namespace UAVR.AgentStatuses;

public enum InstallationOperationType
{
    Undefined = 0,
    Install = 1,
    Upgrade = 2,
    UnInstall = 3
}

public enum InstallationStatus
{
    NotStarted = 0,
    Pending = 1,
    Failed = 2,
    Completed = 3
}
