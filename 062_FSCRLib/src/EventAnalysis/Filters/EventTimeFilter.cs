/*
 * Passes events whose time, widened by a tolerance on each side, touches the from–to range. The
 * constructor builds one core, and every CreateFilterCore call returns that same instance.
 * PassFilter spans the whole DateTime range with zero tolerance, so every non-null event passes.
 */
using System;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis.Filters
{
    public class EventTimeFilter : SimpleFilter<IEvent>
    {
        private EventTimeFilterCore m_Filter;

        #region Constructors
        public EventTimeFilter(DateTime from, DateTime to, TimeSpan tolerance) : base()
        {
            m_Filter = new EventTimeFilterCore(from, to, tolerance);
        }
        #endregion

        #region Overrides
        protected override SimpleFilter<IEvent>.IFilterCore CreateFilterCore()
        {
            return m_Filter;
        }
        #endregion

        #region Types
        private sealed class EventTimeFilterCore : IFilterCore
        {
            public EventTimeFilterCore(
                DateTime from,
                DateTime to,
                TimeSpan tolerance
                )
            {
                m_From = from;
                m_To = to;
                m_Tolerance = tolerance;
            }
            #region IFilterCore Members

            public bool Filter(IEvent item)
            {
                if (item == null)
                    throw new ArgumentNullException("item");

                // Example: from 10:00:00, to 10:05:00, tolerance 5s. An event at 09:59:56 gives
                // 10:00:01 >= from, then 09:59:51 <= to, so it passes.
                if ((item.Time + m_Tolerance >= m_From))
                    return (item.Time - m_Tolerance <= m_To);

                return false;
            }
            #endregion
            DateTime m_From;
            DateTime m_To;
            TimeSpan m_Tolerance;

        }
        #endregion

        public static EventTimeFilter PassFilter
        {
            get
            {
                return new EventTimeFilter(DateTime.MinValue, DateTime.MaxValue, TimeSpan.FromSeconds(0));
            }
        }
    }
}
