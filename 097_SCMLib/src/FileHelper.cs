/*
 * Copies files through the Win32 CopyFile call after adding the extended-length prefix to both
 * paths, so paths longer than the usual MAX_PATH limit can be used.
 */
using System;
using System.Runtime.InteropServices; // DllImport, Marshal, CharSet
using System.ComponentModel; // Win32Exception

namespace SCMLib
{
    /// <summary>
    /// P/Invoke Wrappers for FileFunctions
    /// </summary>
	public class FileHelper
	{
		[DllImport(@"kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern bool CopyFile(string p0, string p1, bool p2);

        /// <summary>Copies the file</summary>
        /// <param name="from">source location</param>
        /// <param name="to">destination</param>
        /// <param name="overwrite">true to overwrite</param>
        public static void FileCopy(string from, string to, bool overwrite)
        {
            // CopyFile's third argument means fail if the target exists, hence the negation:
            // overwrite true passes false.
            if (!CopyFile(AddExtendedPathPrefix(from), AddExtendedPathPrefix(to), !overwrite))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        public const string PREFIX_UNC = @"\\";
        public const string LP_PREFIX_LOCAL = @"\\?\";
        public const string LP_PREFIX_UNC = @"\\?\UNC\";

        /// <summary>
        /// Paths that already carry a prefix are returned as they are. A UNC path gets the UNC
        /// form, so \\server\share\f becomes \\?\UNC\server\share\f. Any other path gets the local
        /// prefix, so C:\f becomes \\?\C:\f.
        /// </summary>
        private static string AddExtendedPathPrefix(string path)
        {
            if (path.StartsWith(LP_PREFIX_LOCAL))
                return path;
            if (path.StartsWith(LP_PREFIX_UNC))
                return path;
            if (!path.StartsWith(PREFIX_UNC))
                return LP_PREFIX_LOCAL + path;
            return path.Replace(PREFIX_UNC, LP_PREFIX_UNC);
        }
	}
}
