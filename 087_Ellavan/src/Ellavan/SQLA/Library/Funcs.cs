using System;
using System.IO;
using System.Linq;
using PrivaLio;

namespace Ellavan.SQLA.Library
{
    /// <summary>
    /// Path and text helpers of the engine.
    /// </summary>
    public static class Funcs
    {
        /// <summary>
        /// Joins the parts with the path separator; empty parts are skipped.
        /// </summary>
        public static string Combine(params string[] parts)
        {
            return parts.Where(p => !string.IsNullOrEmpty(p)).Aggregate(string.Empty, Path.Combine);
        }

        /// <summary>
        /// A file beside the engine's assembly.
        /// </summary>
        public static string GetLocalFilePath(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(Funcs).Assembly.Location), fileName);
        }

        /// <summary>
        /// The folder name the collected changes are kept under.
        /// </summary>
        public static string GetChangesName()
        {
            return "Changes";
        }

        public static string UnescapeString(string value)
        {
            return AD_Utils.UnescapeString(value);
        }
    }
}
