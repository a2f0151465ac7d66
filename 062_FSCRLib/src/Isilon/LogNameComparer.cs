using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace FSCRLib.Isilon
{
    /// <summary>
    /// This class compares the names of Isilon audit logs. 
    /// </summary>
    class LogNameComparer : IComparer<string>
    {

        /// <summary>
        /// This method compares the names of Isilon audit logs to determine the order of log processing.
        /// </summary>
        /// <param name="x">
        /// The name of Isilon audit log.
        /// </param>
        /// <param name="y">
        /// The name of Isilon audit log.
        /// </param>
        /// <returns>
        /// An integer value that determines the order of processing the two  Isilon audit logs.
        /// </returns>
        /// <remarks>
        /// Isilon audit logs may have .log extension or they may not have any extension at all.
        /// In addition to that, the name of each Isilon audit log has hexadecimal format.         
        /// So the names of Isilon audit logs should be sorted in the following order:
        /// 1) All logs with .log extension should be processed first.
        /// 2) All logs with no extension shoud be processed in the end.
        /// 3) Logs with the same extension should be sorted by the name as 
        /// hexadecimal value.
        /// </remarks>
        public int Compare(string x, string y)
        {
            string xExt = Path.GetExtension(x);
            string yExt = Path.GetExtension(y);

            // Names must be hexadecimal integers that fit in 32 bits, or this throws
            // FormatException or OverflowException. "1a.log" becomes 26.
            int xVal = Int32.Parse(Path.GetFileNameWithoutExtension(x), NumberStyles.AllowHexSpecifier);
            int yVal = Int32.Parse(Path.GetFileNameWithoutExtension(y), NumberStyles.AllowHexSpecifier);

            // A longer extension sorts first, so ".log" files come before files with no extension
            // whatever their numbers.
            if (xExt != yExt)
                return -xExt.Length.CompareTo(yExt.Length);
            // Files with no extension sort in descending hex order and ".log" files in ascending
            // order. For example, 1a.log sorts before 1b.log, but 1b sorts before 1a.
            if (xExt == string.Empty)
                return -xVal.CompareTo(yVal);
            return xVal.CompareTo(yVal);
        }
    }
}
