using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Names and times of the snapshot files, written from its callers in this part (the event
    /// collector and analyzer, the change builder). A snapshot file is named after its UTC time,
    /// "yyyy-MM-dd-HH-mm-ss.crvm" (093 finds its time-named buffer folders by that pattern), and
    /// gets "tmp_" before its name while it is being written; its events file adds ".evt". The first lines of a snapshot are meta lines, "#name=value", for
    /// the format version, the target and the audited object types (comma-separated). Times in
    /// event files are round-trip (ISO 8601) text.
    /// </summary>
    public static class SnapshotHelper
    {
        private const string TempMark = "tmp_";
        private const string MetaInfoPrefix = "#";
        private const string FileTimeFormat = "yyyy-MM-dd-HH-mm-ss";

        public static string GetSnapshotFileExt()
        {
            return "crvm";
        }

        public static string GetEventsFileExt()
        {
            return "evt";
        }

        /// <summary>
        /// The snapshot file name for a time, e.g. "2026-03-01-10-05-00.crvm".
        /// </summary>
        public static string ConstructFileName(DateTime time)
        {
            return time.ToUniversalTime().ToString(FileTimeFormat, CultureInfo.InvariantCulture) + "." + GetSnapshotFileExt();
        }

        public static string RemoveTempMark(string fileName)
        {
            string name = Path.GetFileName(fileName);
            if (!name.StartsWith(TempMark, StringComparison.Ordinal))
                return fileName;
            return Path.Combine(Path.GetDirectoryName(fileName) ?? string.Empty, name.Substring(TempMark.Length));
        }

        /// <summary>
        /// The time a snapshot or events file name starts with; UTC unless toLocal.
        /// </summary>
        public static DateTime ParseFileName(string fileName, bool toLocal)
        {
            string name = Path.GetFileName(RemoveTempMark(fileName));
            DateTime time = DateTime.ParseExact(name.Substring(0, FileTimeFormat.Length), FileTimeFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            return toLocal ? time.ToLocalTime() : time;
        }

        public static string DateTimeToString(DateTime time)
        {
            return time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }

        public static DateTime ParseDateTime(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
        }

        public static string GetMetaInfoPrefix()
        {
            return MetaInfoPrefix;
        }

        public static int GetVersionNumber(string metaLine)
        {
            string value = GetMetaValue(metaLine, "version");
            return value == null ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static string GetTarget(string metaLine)
        {
            return GetMetaValue(metaLine, "target");
        }

        public static HashSet<string> GeAuditObjects(string metaLine)
        {
            string value = GetMetaValue(metaLine, "auditobjects");
            return value == null ? null : new HashSet<string>(value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()));
        }

        private static string GetMetaValue(string metaLine, string name)
        {
            string line = metaLine.Trim();
            string start = MetaInfoPrefix + name + "=";
            return line.StartsWith(start, StringComparison.OrdinalIgnoreCase) ? line.Substring(start.Length) : null;
        }
    }
}
