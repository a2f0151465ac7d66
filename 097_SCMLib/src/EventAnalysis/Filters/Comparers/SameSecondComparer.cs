/*
 * Orders DateTime values, treating two as equal when they are at most one second apart and share
 * the same Second field.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Filters.Comparers
{
    /// <summary>
    /// Compares members of SubjectData.When member with accuracy to seconds
    /// </summary>
    internal class SameSecondComparer : IComparer<DateTime>
    {
        public int Compare(DateTime a, DateTime b)
        {
            if (SameSeconds(a, b))
                return 0;
            return DateTime.Compare(a, b);
        }

        internal static bool SameSeconds(DateTime a, DateTime b, bool MakeSecondsAccurate = true)
        {
            // 10:00:05.9 and 10:00:06.1 are 0.2 s apart but differ in Second, so they only match
            // with the flag off.
            return ((a - b).Duration() <= TimeSpan.FromSeconds(1))
                && (!MakeSecondsAccurate || a.Second == b.Second);
        }

        public static DateTime MakeAccurateToSeconds(DateTime a)
        {
            // One second is 10,000,000 ticks, so 10:00:05.9 becomes 10:00:05.0 and Kind is kept.
            return new DateTime(a.Ticks - (a.Ticks % 10000000), a.Kind);
        }
    }
}
