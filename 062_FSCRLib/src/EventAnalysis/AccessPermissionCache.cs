/*
 * Comparers that give a sort order to access elements, change elements and file-system events.
 * FSAccessElemComparer orders access elements by their earliest change time. The two ByPath
 * comparers order by object path, ignoring case. FsEventByTimeComparer orders events by time and
 * uses a fixed fallback for events with no time set. The only state any of them holds is that
 * fallback time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using FSCRLib.DatabaseManagement;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.ServerAnalysis;

using Ellavan.Utils;
using Ellavan.FSA;

namespace FSCRLib.EventAnalysis
{
    #region Comparer
    namespace IComparerImplementation
    {
        public sealed class FSAccessElemComparer : IComparer<FSAccessElem>
        {
            /// <summary>
            /// The earliest change is found by copying the keys of hWhenChanged into an ArrayList,
            /// sorting them and taking the first. The keys are cast to DateTime, so they must be
            /// DateTime values. An element with no changes counts as DateTime.MinValue and sorts
            /// before every element that has a change.
            /// </summary>
            public int Compare(FSAccessElem fsae1, FSAccessElem fsae2)
            {
                ArrayList list = new ArrayList(fsae1.hWhenChanged.Keys);
                list.Sort();
                DateTime firstChangeTime;
                if (list.Count > 0)
                    firstChangeTime = (DateTime)list[0];
                else
                    firstChangeTime = DateTime.MinValue;

                ArrayList list2 = new ArrayList(fsae2.hWhenChanged.Keys);
                list2.Sort();
                DateTime firstChangeTime2;
                if (list2.Count > 0)
                    firstChangeTime2 = (DateTime)list2[0];
                else
                    firstChangeTime2 = DateTime.MinValue;

                // Example: changes at 10:00 and 09:00 give 09:00; against an element with no
                // changes (MinValue) the result is positive.
                return firstChangeTime.CompareTo(firstChangeTime2);
            }
        }

        public class FSAccessElemComparerByPath : IComparer<FSAccessElem>
        {
            public int Compare(FSAccessElem firstPath, FSAccessElem secondPath)
            {
                // An ordinal, case-insensitive comparison makes "C:\Data" and "c:\data" equal,
                // with no culture rules applied.
                return string.Compare(firstPath.strObjectPath, secondPath.strObjectPath, StringComparison.OrdinalIgnoreCase);
            }
        }

        public class FSChangeElemComparerByPath : IComparer<FSChangeElem>
        {
            public int Compare(FSChangeElem firstPath, FSChangeElem secondPath)
            {
                return string.Compare(firstPath.strObjectPath, secondPath.strObjectPath, StringComparison.OrdinalIgnoreCase);
            }
        }

        class FsEventByTimeComparer : IComparer<FsEvent>
        {
            /// <summary>
            /// Time that stands in for any event whose When is DateTime.MinValue.
            /// </summary>
            private DateTime defaultTime;

            internal FsEventByTimeComparer(DateTime defaultTime)
            {
                this.defaultTime = defaultTime;
            }

            /// <summary>
            /// Null events throw instead of sorting first. Example: with defaultTime 12:00, an
            /// unset left event and a right event at 11:00 compare as 12:00 against 11:00, so the
            /// result is positive.
            /// </summary>
            public int Compare(FsEvent left, FsEvent right)
            {
                // Check preconditions.
                if (left == null)
                    throw new ArgumentNullException("left");

                if (right == null)
                    throw new ArgumentNullException("right");

                DateTime leftTime = left.When;
                DateTime rightTime = right.When;

                if (leftTime == DateTime.MinValue)
                    leftTime = defaultTime;

                if (rightTime == DateTime.MinValue)
                    rightTime = defaultTime;

                return DateTime.Compare(leftTime, rightTime);
            }
        }
    }
    #endregion
}
