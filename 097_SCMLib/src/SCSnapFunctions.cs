using System;
using System.Globalization;
using System.IO;

namespace SCMLib
{
    /// <summary>
    /// Names and folders of the snapshot and session files: every file of a session is named after
    /// the session's time ("yyyyMMdd_HHmmss_fff"), in the folder of its managed object.
    /// </summary>
    public static class SCSnapFunctions
    {
        public const string DateFormat = "yyyyMMdd_HHmmss_fff";

        public static string GetUnifiedDate(DateTime time)
        {
            return time.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public static string GetSnapshotFileNameWoExt(DateTime time)
        {
            return GetUnifiedDate(time);
        }

        /// <summary>
        /// The time a file was named after, the extension cut off; a name that is no such name
        /// throws FormatException.
        /// </summary>
        public static DateTime ParseDateTime(string fileName, string extension)
        {
            string name = Path.GetFileName(fileName);
            if (!string.IsNullOrEmpty(extension) && name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - extension.Length);
            return DateTime.ParseExact(name, DateFormat, CultureInfo.InvariantCulture);
        }

        public static string GetManagedObjectDataDir(string reposPath, string managedObjectName)
        {
            return Funcs.Combine(reposPath, managedObjectName);
        }
    }
}
