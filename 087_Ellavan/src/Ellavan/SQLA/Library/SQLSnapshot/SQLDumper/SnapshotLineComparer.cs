using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.SQLDumper
{
    /// <summary>
    /// Orders snapshot lines by their unescaped path, ordinally and ignoring case, so "Abc" and
    /// "abc" compare equal.
    /// </summary>
    public class SnapshotLineComparer : IComparer<SnapshotLine>
    { 
        public int Compare(SnapshotLine x, SnapshotLine y)
        { 
            return String.Compare(x.UnescapedPath, y.UnescapedPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
