/*
 * Lists agent lifecycle stages: install, uninstall and upgrade progress, plus running and
 * availability states, with Unknown as the zero default.
 */
namespace UAVR.AgentStatuses;

using System;

[Serializable]
public enum AgentStage
{
    Unknown = 0,
    InstallationPending = 1,
    InstallationFailed = 2,
    Installed = 3,
    UnInstallationPending = 4,
    UnInstallationFailed = 5,
    UnInstallationComplete = 6,
    UpgradePending = 7,
    UpgradeFailed = 8,
    UpgradeComplete = 9,
    Outdated = 10,
    Offline = 11,
    Disabled = 12,
    Running = 13
}
