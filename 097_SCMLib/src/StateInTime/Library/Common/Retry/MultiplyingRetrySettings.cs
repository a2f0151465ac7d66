/*
 * Stores a total timeout, an initial timeout and a timeout multiplier for retrying, with no checks
 * or defaults beyond zero.
 */
using System;

namespace SCMLib.StateInTime.Library.Common.Retry
{
    /// <summary>
    /// Serializable lets binary serialization copy instances through their three private fields.
    /// </summary>
    [Serializable]
    public class MultiplyingRetrySettings
    {
        private int _totalTimeout;
        private int _initialTimeout;
        private double _timeoutMultiplier;

        public int TotalTimeout
        {
            get { return _totalTimeout; }
            set { _totalTimeout = value; }
        }

        public int InitialTimeout
        {
            get { return _initialTimeout; }
            set { _initialTimeout = value; }
        }

        public double TimeoutMultiplier
        {
            get { return _timeoutMultiplier; }
            set { _timeoutMultiplier = value; }
        }
    }
}
