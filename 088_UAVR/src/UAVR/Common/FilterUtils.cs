using System.Text.RegularExpressions;

namespace UAVR.Common
{
    public static class FilterUtils
    {
        /// <summary>
        /// The regular expression of a wildcard pattern: * stands for any run of characters, ? for
        /// one, everything else for itself. Not anchored.
        /// </summary>
        public static string WildcardToRegex(string pattern)
        {
            return Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".");
        }
    }
}
