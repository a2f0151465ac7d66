/*
 * Counts down a fixed positive millisecond budget with a Stopwatch that starts stopped. Start and
 * Pause resume and halt the time being used, and time used adds up across pauses.
 * RemainingMilliseconds is the budget minus the elapsed time, forced to zero once used up, and
 * IsExpired is true exactly when it reaches zero. Before the first Start, the full budget remains.
 */
using System;
using System.Diagnostics;

namespace Ellavan.IUT.Library
{
    public class TimeoutTracker
    {
        private readonly int m_nMilliseconds;
        private readonly int m_nInitValue;
        private readonly Stopwatch m_Timer = new Stopwatch();

        public TimeoutTracker(int timeoutMilliseconds)
        {
            if (timeoutMilliseconds <= 0)
                throw new ArgumentOutOfRangeException(GlobalLang.MilsecondEmpty);

            m_nMilliseconds = timeoutMilliseconds;
            m_nInitValue = timeoutMilliseconds;
        }

        public int RemainingMilliseconds
        {
            get
            {
                int seconds = m_nInitValue - (int)m_Timer.Elapsed.TotalMilliseconds;

                // Any result outside 1 to the budget becomes 0. For example, a budget of 1000 with
                // 1200 ms elapsed gives -200, which is reported as 0, so IsExpired turns true.
                if (seconds <= 0 || seconds > m_nMilliseconds)
                    seconds = 0;

                return seconds;
            }
        }
        public bool IsExpired => RemainingMilliseconds == 0;

        public void Start()
        {
            m_Timer.Start();
        }

        public void Pause()
        {
            m_Timer.Stop();
        }
    }
}
