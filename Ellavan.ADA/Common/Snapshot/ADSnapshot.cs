using System;
using System.Globalization;
using System.IO;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Names of directory snapshot files: the snapshot's UTC time, so that they sort by time.
    /// </summary>
    public static class ADSnapshot
    {
        public const string FileExtension = ".adsnap";
        private const string TimeFormat = "yyyyMMdd_HHmmss";

        public static string ConstructFileName(DateTime utcTime)
        {
            return utcTime.ToString(TimeFormat, CultureInfo.InvariantCulture) + FileExtension;
        }

        public static bool TryParseFileName(string fileName, out DateTime utcTime)
        {
            return DateTime.TryParseExact(Path.GetFileNameWithoutExtension(fileName), TimeFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out utcTime);
        }

        /// <summary>The file a fresh dump of a session's directory is saved to, in the folder given.</summary>
        public static string GetDataFileName(string folder, string sessionId)
        {
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, sessionId + "_" + ConstructFileName(DateTime.UtcNow));
        }
    }

    /// <summary>A snapshot in the long-term storage: its file name and time.</summary>
    public class SnapshotInformation
    {
        public string Name { get; set; }

        public DateTime TimeOfSnapshot { get; set; }
    }
}
