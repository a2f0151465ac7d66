/*
 * Holds fixed session identifier strings shared as named constants.
 */
namespace SCMLib.StateInTime.SessionProvider
{
    public static class WellKnownSessions
    {
        /// <summary>
        /// Deliberately null, so comparisons against Zero are null checks.
        /// </summary>
        public static readonly string Zero = null;
        public static readonly string Database = "00000000-0000-0000-0000-000000000001";
    }
}
