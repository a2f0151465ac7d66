/*
 * Read-only LTS session setting: a creation period held as a TimeSpan.
 */
using System;

namespace SCMLib.StateInTime.Library.Common.Configuration.Interfaces
{
    public interface ILtsSessionSettings
    {
        TimeSpan CreationPeriod { get; }
    }
}
