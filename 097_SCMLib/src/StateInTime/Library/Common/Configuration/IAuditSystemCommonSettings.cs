/*
 * Read-only audit system settings: enabled flag, Guid identifier and container name.
 */
using System;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public interface IAuditSystemCommonSettings
    {
        bool Enabled { get; }
        Guid Id { get; }
        string ContainerName { get; }
    }
}
