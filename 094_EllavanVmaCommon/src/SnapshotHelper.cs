using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ellavan.Common.Compression;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.Common.UsageStatistics;
using VimApi;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Names and times of the snapshot files, written from its callers in this part (the event
    /// collector and analyzer, the change builder). A snapshot file is named after its UTC time,
    /// "yyyy-MM-dd-HH-mm-ss.crvm" (093 finds its time-named buffer folders by that pattern), and
    /// gets "tmp_" before its name while it is being written; its events file adds ".evt". The first lines of a snapshot are meta lines, "#name=value", for
    /// the format version, the target and the audited object types (comma-separated). Times in
    /// event files are round-trip (ISO 8601) text. A task's snapshots lie in its folder under the
    /// save path; a snapshot is one zip entry of UTF-16 lines, one object a line sorted by id:
    /// "id\path\type\name=value\..." as CRVMObject reads it.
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

        public static bool ContainsTempMark(string fileName)
        {
            return Path.GetFileName(fileName).StartsWith(TempMark, StringComparison.Ordinal);
        }

        /// <summary>
        /// The task's folder, written with this system's separator (the SIT path holds a
        /// backslash), so that names built from it match the folder's listing.
        /// </summary>
        public static string GetDataPath(string savePath, string folderName)
        {
            return Path.Combine(savePath, folderName).Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// A new temp-marked snapshot name for now in the task's folder, which is created.
        /// </summary>
        public static string GenerateTempSnapshotFileName(string folderName, string savePath)
        {
            string dataPath = GetDataPath(savePath, folderName);
            Directory.CreateDirectory(dataPath);
            return Path.Combine(dataPath, TempMark + ConstructFileName(DateTime.UtcNow));
        }

        /// <summary>
        /// The snapshots of a folder without temp mark, newest first.
        /// </summary>
        private static IEnumerable<string> GetSnapshots(string dataPath)
        {
            if (!Directory.Exists(dataPath))
                return Enumerable.Empty<string>();
            return Directory.GetFiles(dataPath, "*." + GetSnapshotFileExt())
                .Where(f => !ContainsTempMark(f) && Path.GetFileName(f).Length == FileTimeFormat.Length + GetSnapshotFileExt().Length + 1)
                .OrderByDescending(f => Path.GetFileName(f), StringComparer.Ordinal);
        }

        public static string GetLatestSnapshot(string dataPath)
        {
            return GetSnapshots(dataPath).FirstOrDefault();
        }

        /// <summary>
        /// The newest snapshot before the given one in its folder, or null.
        /// </summary>
        public static string GetPreviousSnapshot(string snapshotFileName)
        {
            string name = Path.GetFileName(RemoveTempMark(snapshotFileName));
            return GetSnapshots(Path.GetDirectoryName(snapshotFileName))
                .FirstOrDefault(f => string.CompareOrdinal(Path.GetFileName(f), name) < 0);
        }

        public static bool InitialSnapshotExists(string folderName, string savePath)
        {
            return GetLatestSnapshot(GetDataPath(savePath, folderName)) != null;
        }

        public static IEnumerable<string> GetTempFiles(string dataPath)
        {
            if (!Directory.Exists(dataPath))
                return Enumerable.Empty<string>();
            return Directory.GetFiles(dataPath, TempMark + "*");
        }

        /// <summary>
        /// The inventory walk: logs on to the scope item's vCenter/ESX (its name, or the address it
        /// holds, https://name/sdk), reads every managed entity under the root folder with all its
        /// properties, writes them as the snapshot (its target the scope item) and, unless a SIT run, collects the events since the previous one
        /// beside it. Gives the vCenter session id, the target system and its version (not asked).
        /// A SIT run's callback gets the session id after logon.
        /// </summary>
        public static (string, string, Version) CreateSnapshot(TaskInfo taskInfo, string snapshotFileName, DateTime previousSnapshotTime,
            DateTime snapshotTime, CrvmUsageStatistics usageStatistics, CRVMObjectHandler objectHandler, AuditTargetsHolder auditTargets,
            bool compactSnapshot, bool isSit, string[] adaDomains, IHealthDataProvider healthData, CancellationToken cancellationToken,
            bool indepSnaps, Action<string> onSnapshotCreationError)
        {
            string url = taskInfo.ServerName.Contains("://") ? taskInfo.ServerName : "https://" + taskInfo.ServerName + "/sdk";
            using (var connection = new ConnectionHelper(new[] { "--url", url, "--username", taskInfo.UserName, "--password", Utils.Convert(taskInfo.Password) }))
            {
                connection.Connect(taskInfo.ConnectionTimeout);
                // A SIT run hands its vCenter session on to the next regular run (the SIT session ids file).
                onSnapshotCreationError?.Invoke(connection.UserSession?.key);
                VimService service = connection.Connection.Service;
                ServiceContent content = connection.Connection.ServiceContent;

                usageStatistics.StartedSnapshotCollecting();
                var spec = new PropertyFilterSpec
                {
                    objectSet = new[]
                    {
                        new ObjectSpec
                        {
                            obj = content.rootFolder,
                            skip = false,
                            selectSet = new SelectionSpec[] { new TraversalSpec { name = "visitFolders", type = "Folder", path = "childEntity", skip = false } }
                        }
                    },
                    propSet = new[] { new PropertySpec { type = "ManagedEntity", all = true, allSpecified = true } }
                };
                ObjectContent[] objects = service.RetrieveProperties(content.propertyCollector, new[] { spec }) ?? new ObjectContent[0];
                cancellationToken.ThrowIfCancellationRequested();

                var lines = new List<string>();
                foreach (ObjectContent obj in objects)
                {
                    string type = obj.obj.type;
                    string itemType = type == "HostSystem" ? ItemTypes.EsxServer : type;
                    usageStatistics.OnSnapshotItem(itemType);
                    var line = new StringBuilder();
                    string name = null;
                    foreach (DynamicProperty property in obj.propSet ?? new DynamicProperty[0])
                    {
                        string value = Convert.ToString(property.val, CultureInfo.InvariantCulture);
                        if (property.name == "name")
                            name = value;
                        string propertyName = property.name.Substring(property.name.LastIndexOf('.') + 1);
                        usageStatistics.OnSnapshotItemProperty(itemType, propertyName, value);
                        line.Append(CRVMConstants.DELIMETER).Append(property.name).Append(Contract.QAM.NameValuePairDelimiter).Append(value);
                    }
                    lines.Add(obj.obj.Value + CRVMConstants.DELIMETER + (name ?? obj.obj.Value) + CRVMConstants.DELIMETER + type + line);
                }
                lines.Sort(StringComparer.Ordinal);

                using (var zip = new ZipArchiveStream(snapshotFileName, CompressionMode.Compress, false))
                {
                    zip.PutNextEntry(new ZipArchiveEntry(Path.GetFileName(RemoveTempMark(snapshotFileName)), false));
                    using (var writer = new StreamWriter(zip, Encoding.Unicode) { NewLine = "\r\n" })
                    {
                        writer.WriteLine(MetaInfoPrefix + "version=1");
                        writer.WriteLine(MetaInfoPrefix + "target=" + taskInfo.ScopeItemId);
                        lines.ForEach(writer.WriteLine);
                    }
                }
                usageStatistics.FinishedSnapshotCollecting(lines.Count, lines.Count);

                // A SIT run takes the state only (its statistics keep no event collection).
                if (!isSit)
                {
                    VI3EventsCollector.CollectEvents(snapshotFileName, service, content, new VI3Snapshot(usageStatistics, previousSnapshotTime, snapshotTime),
                        healthData, indepSnaps, taskInfo.ServerName, null, cancellationToken);
                }

                return (connection.UserSession?.key, null, null);
            }
        }
    }
}
