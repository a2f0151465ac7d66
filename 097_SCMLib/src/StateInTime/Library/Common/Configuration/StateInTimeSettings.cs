using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    /// <summary>
    /// The state-in-time settings of one monitoring plan.
    /// </summary>
    public class StateInTimeSettings : IStateInTimeSettings
    {
        public bool Enabled { get; set; }

        public ILtsSessionSettings LtsSession { get; set; }

        public IZeroSessionSettings ZeroSession { get; set; }

        public IDatabaseLimitsSettings DatabaseLimits { get; set; }
    }
}
