/*
 * Groups one container's read-only settings under its Guid: reporting, state-in-time, audit
 * system, and a sequence of scope settings.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public interface IContainerConfiguration
    {
        Guid Id { get; }

        IReportingSettings Reporting { get; }

        IStateInTimeSettings StateInTime { get; }

        IAuditSystemCommonSettings AuditSystem { get; }

        IEnumerable<IScopeCommonSettings> Scopes { get; }
    }
}
