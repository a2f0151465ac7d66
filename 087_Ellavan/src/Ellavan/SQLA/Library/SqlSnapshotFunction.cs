using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Ellavan.SQLA.Library
{
    /// <summary>
    /// Names and folders of the snapshot and session files: every file of a session is named after
    /// the session's start time in UTC ("yyyyMMdd_HHmmss_fff").
    /// </summary>
    public static class SqlSnapshotFunction
    {
        public const string DateFormat = "yyyyMMdd_HHmmss_fff";

        /// <summary>
        /// Servers whose trace is not read (one name a line in omittraceservers.txt beside the engine).
        /// </summary>
        public const string OmitTraceServersName = "omittraceservers.txt";

        public static string DateUnification(DateTime time)
        {
            return time.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public static string GetSnapshotFileNameWoExt(DateTime time)
        {
            return DateUnification(time);
        }

        public static string ConstructFileName(DateTime time)
        {
            return GetSnapshotFileNameWoExt(time) + Globals.DumpFileExt();
        }

        /// <summary>
        /// The time a file was named after, read from the start of its name; MinValue if it has none.
        /// </summary>
        public static DateTime ParseDateTime(string fileName, string extension)
        {
            string name = Path.GetFileName(fileName);
            if (!string.IsNullOrEmpty(extension) && name.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - extension.Length - 1);
            DateTime time;
            return name.Length >= DateFormat.Length &&
                   DateTime.TryParseExact(name.Substring(0, DateFormat.Length), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
                ? time
                : DateTime.MinValue;
        }

        /// <summary>
        /// The time the given trace file was named after, which is when the trace before it ended.
        /// </summary>
        public static DateTime GetPreviousTraceDate(string traceFileName)
        {
            return string.IsNullOrEmpty(traceFileName) ? DateTime.MinValue : ParseDateTime(traceFileName, Path.GetExtension(traceFileName).TrimStart('.'));
        }

        /// <summary>
        /// The file name if that file exists in the folder, else empty.
        /// </summary>
        public static string GetFileName(string dir, string fileName)
        {
            return File.Exists(Path.Combine(dir, fileName)) ? fileName : string.Empty;
        }

        public static void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
                File.Delete(fileName);
        }

        public static string GetManagedObjectDataDir(string reposPath, string managedObjectName)
        {
            return Path.Combine(reposPath, managedObjectName);
        }

        /// <summary>
        /// A server name as a folder name: "SRV\INST" gives "SRV$INST".
        /// </summary>
        public static string ServerNameToFolderName(string serverName)
        {
            return serverName.Replace('\\', '$').Replace('/', '$').Replace(':', '$');
        }

        public static bool IsOmitTraceServer(string serverName)
        {
            string fileName = Funcs.GetLocalFilePath(OmitTraceServersName);
            return File.Exists(fileName) && File.ReadAllLines(fileName).Any(l => string.Equals(l.Trim(), serverName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
