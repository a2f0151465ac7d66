/*
 * Normalizes a path string by collapsing each run of backslashes into one and trimming backslashes
 * from both ends, then putting back a leading double backslash when the input began with one. A
 * null path throws at the StartsWith check.
 */
using System;
using System.Text;

namespace UAVR.Common.Helpers
{
    public static class FilePathHelper
    {
        public static string FixPath(string filePath)
        {
            if (IsUNCPath(filePath))
            {
                return PrepareUNCPath(filePath);
            }
            return PrepareLocalPath(filePath);
        }

        private static string PrepareLocalPath(string filePath)
        {
            return RemoveDuplicatedSlashes(filePath).Trim('\\');
        }

        /// <summary>
        /// Keeps only the first backslash of each consecutive run, so a\\\b becomes a\b; forward
        /// slashes are copied unchanged.
        /// </summary>
        private static string RemoveDuplicatedSlashes(string filePath)
        {
            var result = new StringBuilder(filePath.Length);
            var skip = false;
            foreach (var ch in filePath)
            {
                if (ch == '\\')
                {
                    if (skip == false)
                    {
                        result.Append(ch);
                        skip = true;
                    }
                }
                else
                {
                    result.Append(ch);
                    skip = false;
                }
            }
            return result.ToString();
        }

        private static string PrepareUNCPath(string filePath)
        {
            var uncStart = @"\\";
            // Collapsing leaves one leading backslash, which the trim removes, so both are
            // prepended again; for example \\\srv\\share\ becomes \srv\share\, then srv\share,
            // then \\srv\share.
            return uncStart + RemoveDuplicatedSlashes(filePath).Trim('\\');
        }

        private static bool IsUNCPath(string filePath)
        {
            return filePath.StartsWith(@"\\");
        }
    }
}
