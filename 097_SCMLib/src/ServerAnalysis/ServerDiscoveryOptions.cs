/*
 * Holds the retry and suspend settings for server discovery, with a serializable default instance
 * and two factory presets. Default matches the field initialisers: a retry count of 2, a
 * multiplier of 2 and an initial suspend of 500 ms. NoRetry differs only in its retry count of 0.
 */
using System;

namespace SCMLib.ServerAnalysis
{
    #region ServerDiscoveryOptions
    [Serializable]
    public class ServerDiscoveryOptions
    {
        #region member variables

        /// <summary>
        /// These initial values are what a new ServerDiscoveryOptions() gets, and they are the same
        /// values Default sets.
        /// </summary>
        private int m_lsaOpenHandleRetryCount = 2;
        private int m_suspendMultiplier = 2;
        private int m_initialSuspendMs = 500;

        #endregion

        #region constructor/destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerDiscoveryOptions"/> class.
        /// </summary>
        public ServerDiscoveryOptions()
        {
        }

        #endregion

        #region properties

        public int LsaOpenHandleRetryCount
        {
            get { return m_lsaOpenHandleRetryCount; }
            set { m_lsaOpenHandleRetryCount = value; }
        }

        public int SuspendMultiplier
        {
            get { return m_suspendMultiplier; }
            set { m_suspendMultiplier = value; }
        }

        public int InitialSuspendMs
        {
            get { return m_initialSuspendMs; }
            set { m_initialSuspendMs = value; }
        }

        /// <summary>
        /// Each access returns a new instance, so a caller that changes the result cannot alter
        /// later callers' settings.
        /// </summary>
        internal static ServerDiscoveryOptions Default
        {
            get
            {
                return new ServerDiscoveryOptions
                {
                    LsaOpenHandleRetryCount = 2,
                    SuspendMultiplier = 2,
                    InitialSuspendMs = 500
                };
            }
        }

        /// <summary>
        /// Keeps the multiplier and the initial suspend at their defaults and sets the retry count
        /// to 0.
        /// </summary>
        internal static ServerDiscoveryOptions NoRetry
        {
            get
            {
                return new ServerDiscoveryOptions
                {
                    LsaOpenHandleRetryCount = 0,
                    SuspendMultiplier = 2,
                    InitialSuspendMs = 500
                };
            }
        }

        #endregion
    }
    #endregion
}
