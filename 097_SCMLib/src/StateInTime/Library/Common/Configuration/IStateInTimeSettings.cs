/*
 * Read-only state-in-time settings: an enabled flag plus nested groups for LTS sessions, the zero
 * session and database limits.
 */
using System;
using System.Collections.Generic;
using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public interface IStateInTimeSettings
    {
        bool Enabled { get; }

        ILtsSessionSettings LtsSession { get; }

        IZeroSessionSettings ZeroSession { get; }

        IDatabaseLimitsSettings DatabaseLimits { get; }
    }
}
