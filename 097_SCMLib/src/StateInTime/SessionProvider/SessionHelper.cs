/*
 * Holds two process-wide string-keyed caches of SIT session providers, which the static
 * constructor creates once before first use and which never change afterwards.
 */
using SCMLib.StateInTime.Library.Common.Storage;
using SCMLib.StateInTime.Library.Common.Threading;

namespace SCMLib.StateInTime.SessionProvider
{
    public class SessionHelper
    {
        static SessionHelper()
        {
            ZeroSessionCache = new ThreadSafeMap<string, ISitSessionProvider>();
            DatabaseSessionCache = new ThreadSafeMap<string, ISitSessionProvider>();
        }

        public static ThreadSafeMap<string, ISitSessionProvider> ZeroSessionCache { get; }

        public static ThreadSafeMap<string, ISitSessionProvider> DatabaseSessionCache { get; }
    }
}
