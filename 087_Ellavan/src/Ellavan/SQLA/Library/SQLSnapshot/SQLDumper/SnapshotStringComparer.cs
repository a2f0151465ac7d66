/*
 * Compares strings ordinally while ignoring case, matching the ordering SnapshotLineComparer
 * applies to paths.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.SQLDumper
{
    public class SnapshotStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return String.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }
    }
}
