/*
 * Orders access elements by the earliest key in each element's hWhenChanged, found by sorting a
 * copy of the keys.
 */
using System;
using System.Collections;
using FSCRLib.DatabaseManagement;
using FSCRLib.TaskInfo;

namespace FSCRLib.EventAnalysis.IComparerImplementation
{
    public class FSAccessCompare : System.Collections.Generic.IComparer<FSAccessElem>
    {
        public int Compare(FSAccessElem fsae1, FSAccessElem fsae2)
        {
            ArrayList times1 = new ArrayList(fsae1.hWhenChanged.Keys);
            times1.Sort();
            // The keys must be DateTime values, and an empty hWhenChanged makes taking the first
            // key throw.
            DateTime time1 = (DateTime)times1[0];

            ArrayList times2 = new ArrayList(fsae2.hWhenChanged.Keys);
            times2.Sort();
            DateTime time2 = (DateTime)times2[0];

            return time1.CompareTo(time2);
        }
    }
}
