using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core.Reports;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// The data folder of one audited item: the event, snapshot-change and archive-change files
    /// the writers fill (named by kind and time), the reports they are moved into (a folder per
    /// report time) and the farm snapshots (a folder per snapshot time, the last one compared
    /// kept compressed as the default snapshot).
    /// </summary>
    public class AuditDataManager : IAuditDataManager
    {
        private const string DateTimeFormat = "yyyyMMddHHmmssfff";

        private static readonly FileSystemObjectNameGenerator.FileParameters AuditEventsTemplate = File("AuditEvents_");
        private static readonly FileSystemObjectNameGenerator.FileParameters SecurityEventsTemplate = File("SecurityEvents_");
        private static readonly FileSystemObjectNameGenerator.FileParameters ViewEventsTemplate = File("ViewEvents_");
        private static readonly FileSystemObjectNameGenerator.FileParameters SnapshotChangesTemplate = File("SnapshotChanges_");
        private static readonly FileSystemObjectNameGenerator.FileParameters DatabaseChangesTemplate = File("DatabaseChanges_");
        private static readonly FileSystemObjectNameGenerator.Parameters ReportTemplate = new FileSystemObjectNameGenerator.Parameters { Prefix = "Report_" };
        private static readonly FileSystemObjectNameGenerator.Parameters SnapshotTemplate = new FileSystemObjectNameGenerator.Parameters { Prefix = "Snapshot_" };
        private const string DefaultSnapshotFileName = "Snapshot.zip";

        private readonly string dataPath;
        private readonly DataSetAccessorFactory dataSetFactory = new DataSetAccessorFactory(new Version(1, 0), new UTF8Encoding(false));
        private readonly FileSystemObjectNameGenerator nameGenerator = new FileSystemObjectNameGenerator { DateTimeFormat = DateTimeFormat };

        public AuditDataManager(string dataPath)
        {
            if (string.IsNullOrEmpty(dataPath)) throw new ArgumentNullException("dataPath");
            this.dataPath = dataPath;
        }

        public string DataPath
        {
            get { return dataPath; }
        }

        #region Event and change files

        public IFileDataSetWriter<Event> Create(DateTime context)
        {
            return CreateWriter(AuditEventsTemplate, context, new JsonObjectSerializer<Event>());
        }

        IFileDataSetWriter<SecurityEvent> IContextCreationPolicy<IFileDataSetWriter<SecurityEvent>, DateTime>.Create(DateTime context)
        {
            return CreateWriter(SecurityEventsTemplate, context, new JsonObjectSerializer<SecurityEvent>());
        }

        IFileDataSetWriter<SnapshotChange> IContextCreationPolicy<IFileDataSetWriter<SnapshotChange>, DateTime>.Create(DateTime context)
        {
            return CreateWriter(SnapshotChangesTemplate, context, ReportDataHolder.GetObjectSerializer());
        }

        IFileDataSetWriter<DatabaseChange> IContextCreationPolicy<IFileDataSetWriter<DatabaseChange>, DateTime>.Create(DateTime context)
        {
            return CreateWriter(DatabaseChangesTemplate, context, new JsonObjectSerializer<DatabaseChange>());
        }

        public IFileDataSetWriter<Event> CreateAuditEventWriter(DateTime time)
        {
            return Create(time);
        }

        public IFileDataSetWriter<SecurityEvent> CreateSecurityEventWriter(DateTime time)
        {
            return ((IContextCreationPolicy<IFileDataSetWriter<SecurityEvent>, DateTime>)this).Create(time);
        }

        public IFileDataSetWriter<ViewEvent> CreateViewEventWriter(DateTime time)
        {
            return CreateWriter(ViewEventsTemplate, time, new JsonObjectSerializer<ViewEvent>());
        }

        /// <summary>
        /// The event files the writers left in the data folder (closed, not yet in a report).
        /// </summary>
        public IEnumerable<string> GetUnreportedEventsFile()
        {
            return GetFiles(AuditEventsTemplate).Concat(GetFiles(SecurityEventsTemplate)).Concat(GetFiles(ViewEventsTemplate)).ToList();
        }

        public IEnumerable<string> GetUnusedSnapshotChangesFiles()
        {
            return GetFiles(SnapshotChangesTemplate).ToList();
        }

        public IEnumerable<string> GetUnusedArchiveFiles()
        {
            return GetFiles(DatabaseChangesTemplate).ToList();
        }

        #endregion

        #region Reports

        /// <summary>
        /// The report of the given time; its folder exists only once it was created.
        /// </summary>
        public DatabaseDirectoryReportDataHolder GetReport(DateTime time)
        {
            return CreateReportHolder(Path.Combine(dataPath, nameGenerator.GetFolderName(ReportTemplate, time)));
        }

        /// <summary>
        /// The audit archive folder read as one report (005's archive data), made where asked.
        /// </summary>
        public DatabaseDirectoryReportDataHolder GetAuditArchiveReport(string path, bool create)
        {
            var report = CreateReportHolder(path);
            if (create)
            {
                report.Create();
            }
            return report;
        }

        /// <summary>
        /// The archive's read positions, kept beside its files.
        /// </summary>
        public ILogDataHolder<string, string> GetAuditArchiveLogData(string path, bool create)
        {
            if (create)
            {
                Directory.CreateDirectory(path);
            }
            return new LogDataHolder(path, ".pos", dataSetFactory);
        }

        /// <summary>
        /// The host's handler for a corrupt archive record (005 sets it).
        /// </summary>
        public EventHandler ReadLogDataErrorHandler { get; set; }

        public DatabaseDirectoryReportDataHolder CreateReport(DateTime time)
        {
            var report = GetReport(time);
            report.Create();
            return report;
        }

        public IEnumerable<DatabaseDirectoryReportDataHolder> GetReports()
        {
            return GetFolders(ReportTemplate).Select(CreateReportHolder).ToList();
        }

        public void DeleteReport(ReportDataHolder report)
        {
            if (report == null) throw new ArgumentNullException("report");
            report.Delete();
        }

        #endregion

        #region Snapshots

        public SPSnapshot CreateSnapshot(DateTime time)
        {
            var snapshot = GetSnapshot(Path.Combine(dataPath, nameGenerator.GetFolderName(SnapshotTemplate, time)), false);
            snapshot.Delete();
            snapshot.Create();
            return snapshot;
        }

        public IEnumerable<SPSnapshot> GetSnapshots()
        {
            return GetFolders(SnapshotTemplate).Select(x => GetSnapshot(x, false)).ToList();
        }

        /// <summary>
        /// The last snapshot moved into the repository (compressed), against which the next one
        /// is compared; it does not exist before the first.
        /// </summary>
        public SPSnapshot GetDefaultSnapshot()
        {
            return GetSnapshot(Path.Combine(dataPath, DefaultSnapshotFileName), true);
        }

        /// <summary>
        /// A compressed copy of the snapshot in this folder; the source stays.
        /// </summary>
        public SPSnapshot CompressSnapshot(SPSnapshot snapshot)
        {
            if (snapshot == null) throw new ArgumentNullException("snapshot");
            var source = snapshot.GetParameters().StoragePath;
            var compressed = GetSnapshot(Path.Combine(dataPath, Path.GetFileName(source) + ".zip"), true);
            compressed.Delete();
            compressed.Create();
            foreach (var file in Directory.GetFiles(source))
            {
                compressed.GetDataStorage().AddFileToStorage(file, false);
            }
            return compressed;
        }

        /// <summary>
        /// Makes the snapshot the default one of the attach manager (the repository; this manager
        /// without one), replacing the previous default, and deletes the uncompressed snapshots the
        /// attach manager keeps.
        /// </summary>
        public void MoveToDefaultSnapshot(SPSnapshot snapshot, AuditDataManager source)
        {
            if (snapshot == null) throw new ArgumentNullException("snapshot");
            snapshot.MoveTo((source ?? this).GetDefaultSnapshot());
            if (source != null)
            {
                foreach (var x in source.GetSnapshots())
                {
                    x.Delete();
                }
            }
        }

        public void DeleteSnapshot(SPSnapshot snapshot)
        {
            if (snapshot == null) throw new ArgumentNullException("snapshot");
            snapshot.Delete();
        }

        #endregion

        private static FileSystemObjectNameGenerator.FileParameters File(string prefix)
        {
            return new FileSystemObjectNameGenerator.FileParameters { Prefix = prefix, Extension = ".dat" };
        }

        private IFileDataSetWriter<T> CreateWriter<T>(FileSystemObjectNameGenerator.FileParameters template, DateTime time, IObjectSerializer<T> serializer) where T : class
        {
            Directory.CreateDirectory(dataPath);
            var file = Path.Combine(dataPath, nameGenerator.GetFileName(template, time));
            return dataSetFactory.GetDataSet(file, serializer, DataSetUtils.GetDefaultTextTraits()).CreateNavigable() as IFileDataSetWriter<T>;
        }

        private IEnumerable<string> GetFiles(FileSystemObjectNameGenerator.FileParameters template)
        {
            if (!Directory.Exists(dataPath))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.GetFiles(dataPath, template.Prefix + "*" + template.Extension).OrderBy(x => x, StringComparer.OrdinalIgnoreCase);
        }

        private IEnumerable<string> GetFolders(FileSystemObjectNameGenerator.Parameters template)
        {
            if (!Directory.Exists(dataPath))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.GetDirectories(dataPath, template.Prefix + "*").OrderBy(x => x, StringComparer.OrdinalIgnoreCase);
        }

        private DatabaseDirectoryReportDataHolder CreateReportHolder(string folder)
        {
            return new DatabaseDirectoryReportDataHolder(folder, AuditEventsTemplate, SecurityEventsTemplate, ViewEventsTemplate, SnapshotChangesTemplate, DatabaseChangesTemplate, dataSetFactory);
        }

        private SPSnapshot GetSnapshot(string path, bool compressed)
        {
            var parameters = new SPSnapshot.Parameters
            {
                StoragePath = path,
                FarmFileName = "Farm.dat",
                WebAppsFileName = "WebApps.dat",
                SiteCollectionsFileName = "SiteCollections.dat",
                ServersFileName = "Servers.dat",
            };
            IDataStorage<string, long> storage = compressed
                ? (IDataStorage<string, long>)new CompressedDataStorage(path, dataSetFactory)
                : new DirectoryDataStorage(path, dataSetFactory);
            return new SPSnapshot(parameters, storage);
        }
    }
}
