/*
 * Orders events by their Time, earliest first, using DateTime.Compare.
 */
using System;
using System.Collections.Generic;

namespace FSCRLib.EventAnalysis
{
    class EventByTimeComparer<T> : IComparer<T> where T : IEvent
    {
        public int Compare(T o1, T o2)
        {
            return DateTime.Compare(o1.Time, o2.Time);
        }
    }
}
