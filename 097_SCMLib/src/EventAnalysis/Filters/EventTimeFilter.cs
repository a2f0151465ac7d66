using System;
using SCMLib.Streams.Util.Filters;
using SCMLib.EventAnalysis.Events;
using System.Globalization;

namespace SCMLib.EventAnalysis.Filters
{
    /// <summary>
    /// Allows to filter events by time range, includung range extension.
    /// </summary>
    public class EventTimeFilter : SimpleFilter<_ParsedEventBase>
    {
        private EventTimeFilterCore m_FilterCore;
        
        /// <summary>
        /// Creates new instance of the <see cref="EventTimeFilter"/>
        /// </summary>
        /// <param name="from">Start of the filtering time range.</param>
        /// <param name="to">End of the filtering time range.</param>
        /// <param name="tolerance">Tolerance is used as a value to which filtering time range will be extended from each side</param>
        public EventTimeFilter(DateTime from, DateTime to, TimeSpan tolerance)
        {
            m_FilterCore = new EventTimeFilterCore(from, to, tolerance);
        }

        /// <summary>
        /// Gets start of the filtering time range.
        /// </summary>
        public DateTime From
        {
            get { return m_FilterCore.m_From; }
        }

        /// <summary>
        /// Gets end of the filtering time range.
        /// </summary>
        public DateTime To
        {
            get { return m_FilterCore.m_To; }
        }

        /// <summary>
        /// Gets range extension
        /// </summary>
        public TimeSpan Extension
        {
            get { return m_FilterCore.m_Extension; }
        }

        /// <summary>
        /// Gets or sets wherever class should trace diagnostic info.
        /// </summary>
        public bool Tracing
        {
            get { return m_FilterCore.m_Tracing; }
            set { m_FilterCore.m_Tracing = value; }
        }

        /// <summary>
        /// Returns the filter core.
        /// </summary>
        protected override SimpleFilter<_ParsedEventBase>.IFilterCore CreateFilterCore()
        {
            return m_FilterCore;
        }

        /// <summary>
        /// Checks whether the event falls into the extended time range.
        /// </summary>
        public bool Filter(_ParsedEventBase t)
        {
            return m_FilterCore.Filter(t);
        }

        /// <summary>
        /// Checks whether the time falls into the extended time range.
        /// </summary>
        public bool Filter(DateTime t)
        {
            return m_FilterCore.Filter(t);
        }

        #region Implementation

        private sealed class EventTimeFilterCore : IFilterCore
        {
            private int m_PrevMS;

            private int m_IncorrectTimesCount;

            internal readonly DateTime m_From;
            
            internal readonly DateTime m_To;
            
            internal readonly TimeSpan m_Extension;

            internal bool m_Tracing;

            public EventTimeFilterCore(DateTime from, DateTime to, TimeSpan extension)
            {
                // Bounds are stored in UTC, so the event time passed to Filter is compared against
                // UTC values.
                m_From = from.ToUniversalTime();
                m_To = to.ToUniversalTime();
                m_Extension = extension;
            }

            #region IFilterCore Members

            public bool Filter(_ParsedEventBase evt)
            {
                if (!PreFilter(evt))
                    return false;

                bool result = Filter(evt.Time);

                // The argument is true when the event was rejected, and that selects the detailed
                // trace line.
                PostFilter(evt, !result);

                return result;
            }

            public bool Filter(DateTime evtTime)
            {
                // The window is widened by the extension on both sides; the start is exclusive and
                // the end is inclusive. Example: From 10:00, extension 5 s; an event at 09:59:56
                // passes, while one at 09:59:55 fails.
                bool startOk = ((evtTime + m_Extension) > m_From);
                bool endOk = ((evtTime - m_Extension) <= m_To);
                return startOk && endOk;
            }

            #endregion //IFilterCore Members
            
            #region Private

            private bool PreFilter(_ParsedEventBase evt)
            {
                if (evt == null)
                    throw new ArgumentNullException("evt");

                // Events whose time is DateTime.MinValue are skipped up to three in a row; the
                // fourth consecutive one throws. Any valid time resets the count.
                if (evt.Time == DateTime.MinValue)
                {
                    if (m_IncorrectTimesCount < 3)
                    {
                        Tracer.TraceInfo(Tracer.Level.Level100, "Event '{0}' time is 'DateTime.MinValue'. Skipping.");
                        m_IncorrectTimesCount++;
                        return false;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("evt", "Time of 'evt' equals 'DateTime.MinValue'");
                    }
                }

                // The counter counts only consecutive bad times, so it resets once a valid event
                // is seen.
                m_IncorrectTimesCount = 0;

                return true;
            }

            private void PostFilter(_ParsedEventBase evt, bool filtered)
            {
                if (m_Tracing)
                {
                    DateTime evtTime = evt.Time;
                    
                    int currentMS = evtTime.Millisecond;

                    // Tracing is thinned out: a line is written only when the hundreds digit of
                    // the millisecond differs from the previous traced event's. Example: 120 ms
                    // after 180 ms writes nothing, and 210 ms after 180 ms writes a line.
                    if ((currentMS / 100) != (m_PrevMS / 100))
                    {
                        if (filtered)
                        {
                            Tracer.TraceFormatInfo(Tracer.Level.Level100, "  Event '{0}'={1}, From={2}, To={3}",
                                evt.EventId,
                                evtTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                                m_From.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), 
                                m_To.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            Tracer.TraceFormatInfo(Tracer.Level.Level100, "  Event '{0}'={1}", evt.EventId, 
                                evt.Time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                        }
                    }

                    m_PrevMS = evtTime.Millisecond;
                }
            }

            #endregion //Private
        }

        #endregion //Implementation
    }
}
