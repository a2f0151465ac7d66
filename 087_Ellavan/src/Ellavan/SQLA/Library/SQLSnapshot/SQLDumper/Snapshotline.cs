/*
 * Wraps one snapshot text line and keeps its unescaped path for sorting.
 */
using System;
namespace Ellavan.SQLA.Library.SQLSnapshot.SQLDumper
{
    public class SnapshotLine
    {
        #region private properties
        private string unescapedPath;
        private string line;
        #endregion
        #region public properties
        public SnapshotLine(string line)
        {
            this.line = line;
            // The line must contain '#': otherwise IndexOf returns -1 and Substring throws. For
            // "x#y" the path is "x" before unescaping.
            Int32 index = line.IndexOf('#');
            unescapedPath = Funcs.UnescapeString(line.Substring(0, index));
        }
        public string UnescapedPath { get { return unescapedPath; } }
        public string Line { get { return line; } }
        #endregion
    }
}
