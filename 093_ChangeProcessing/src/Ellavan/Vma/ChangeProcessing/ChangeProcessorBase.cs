/*
 * Buffers audit change nodes on disk in one folder per snapshot time, then later drains those
 * folders into the audit archive in bulk. StoreToBuffer writes every change into a "temp" folder
 * through NodeFileStorageManager and only then renames it to the timestamp folder name.
 * GetUnprocessedBuffers finds those timestamped folders, and GetSnapshotTime turns a folder name
 * back into its time. StoreFromBuffer reads each stored file, sends its nodes in batches to a
 * writer, and deletes the folder at the end. Subclasses supply the writer and the batch size, and
 * the shared cancellation token is checked between files and between nodes.
 */
extern alias NwcAuditArchiveStorages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using NwcAuditArchiveStorages::Ellavan.Common.AuditCore.AuditArchive.Storages;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Logging;
using CommonWarningException = ELMLib.CommonWarningException;
using ActivityRecordNames = Ellavan.Common.AuditCore.AuditArchive.Names.ActivityRecord;

namespace Ellavan.Vma.ChangeProcessing
{
    public abstract class ChangeProcessorBase
    {
        private readonly IErrorHandler _errorHanlder;
        private readonly string _bufferName;

        /// <summary>
        /// Root folder that holds the "temp" staging folder and every timestamped buffer folder.
        /// </summary>
        private readonly string _bufferPath;
        private readonly string _folderName;
        /// <summary>
        /// Receives an error event before an exception is rethrown from StoreToBuffer or
        /// StoreNodes.
        /// </summary>
        protected readonly IHealthDataProvider healthProvider;
        protected readonly CancellationToken cancellationToken;

        protected ChangeProcessorBase(string bufferPath, string bufferName, string folderName, IErrorHandler errorHanlder,
            IHealthDataProvider healthProvider, CancellationToken cancellationToken)
        {
            _bufferPath = bufferPath;
            this.healthProvider = healthProvider;
            this.cancellationToken = cancellationToken;
            _errorHanlder = errorHanlder;
            _bufferName = bufferName;
            _folderName = folderName;
        }

        /// <summary>
        /// Called once per batch in StoreNodes, so each batch gets a fresh writer.
        /// </summary>
        protected abstract IAuditArchiveGenericWriter CreateWriter();
        /// <summary>
        /// Batch size, read once per StoreFromBuffer call. With 500 and a file of 1200 nodes,
        /// StoreNodesBufferItem sends 500, 500, then the remaining 200 from its finally block.
        /// </summary>
        protected abstract int GetBulkNodeCount();


        public void StoreFromBuffer(DateTime snapshotTime, string server, Guid managedObject, Guid auditSystem)
        {
            var nodesCount = GetBulkNodeCount();
            using (var storageManager = new NodeFileStorageManager(GetTimeBufferPath(_bufferPath, snapshotTime),
                       _bufferName, _errorHanlder, "Reading " + _folderName, true))
            {
                foreach (var nodeStorage in storageManager.GetOldStorage())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    StoreNodesBufferItem(nodeStorage, server, nodesCount, managedObject, auditSystem);
                    // A file is removed only after all its nodes were stored, so an exception or
                    // cancellation leaves the remaining files for a later run.
                    storageManager.RemoveOldStorage(nodeStorage);
                }
            }

            // Not reached when a file fails or the run is cancelled, so the folder stays and
            // GetUnprocessedBuffers lists it again.
            Directory.Delete(GetTimeBufferPath(_bufferPath, snapshotTime), true);
        }

        public IEnumerable<string> GetUnprocessedBuffers()
        {
            return Directory.GetDirectories(_bufferPath)
                .Where(dir =>
                {
                    // The staging folder is skipped because it may hold a half-written buffer.
                    if (IsTempBufferDir(dir))
                        return false;

                    // Requires six dash-separated digit groups of lengths 4-2-2-2-2-2, optionally
                    // followed by more dash-number groups. The pattern is not anchored, so a match
                    // anywhere in the name counts.
                    return Regex.IsMatch(new DirectoryInfo(dir).Name,
                        @"\d{4}-\d{2}-\d{2}-\d{2}-\d{2}-\d{2}(-\d*)*");
                });
        }

        public static DateTime GetSnapshotTime(string directory)
        {
            var timeDirectoryInfo = new DirectoryInfo(directory);
            // Reverses GetTimeBufferPath: it appends a resource separator and the snapshot
            // extension to the folder name to rebuild a snapshot file name, then parses that name.
            return SnapshotHelper.ParseFileName(timeDirectoryInfo.Name + ResourceStrings.GetString(-1850629483) +
                                                SnapshotHelper.GetSnapshotFileExt(), false);
        }

        public static bool IsTempBufferDir(string directory)
        {
            // This is a plain text test on the whole path, so any directory whose path ends in
            // "temp" counts.
            return directory.EndsWith("temp");
        }

        public void StoreToBuffer(IEnumerable<IACNode> changes, DateTime snapshotTime, string server)
        {
            try
            {
                // Any leftover staging folder from an earlier failed call is deleted so old files
                // do not mix with this batch.
                var path = Path.Combine(_bufferPath, "temp");
                if (Directory.Exists(path))
                    Directory.Delete(path, true);

                using (var storageManager = new NodeFileStorageManager(path, _bufferName, _errorHanlder,
                           "Reading " + _folderName))
                using (var storage = storageManager.CreateStorage())
                {
                    storage.AddItems(changes);
                }

                // The buffer gets its timestamp name only after the storage is disposed.
                // Directory.Move throws if that folder already exists, and the catch below reports
                // it.
                Directory.Move(path, GetTimeBufferPath(_bufferPath, snapshotTime));
            }
            catch (Exception ex)
            {
                // Every failure is reported to the health provider with the server name, then
                // rethrown wrapped in CommonErrorException.
                var msg = string.Format(Messages.GetStatusMessage(), ex.Message);
                healthProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(msg, server));
                throw new CommonErrorException(msg, ex);
            }
        }

        private void StoreNodesBufferItem(IDataStorage<IACNode> nodesStorage, string server, int nodesCount,
            Guid managedObject, Guid auditSystem)
        {
            Trace.TraceInformation(string.Format(@"Loaded {0} with {1} changes", server, nodesCount));
            var changes = new List<IACNode>();

            try
            {
                foreach (var node in nodesStorage.GetItems())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    changes.Add(node);
                    if (changes.Count >= nodesCount)
                    {
                        // The batch is copied before the list is cleared, so StoreNodes gets its
                        // own array while the list refills.
                        var changesArray = changes.ToArray();
                        changes.Clear();
                        StoreNodes(changesArray, server, managedObject, auditSystem);
                        nodesStorage.UpdateFile();
                    }
                }
            }
            finally
            {
                // Runs even when reading throws or is cancelled, so nodes already read are still
                // stored. After a failed StoreNodes in the loop the list is already empty, so that
                // batch is not sent twice.
                if (changes.Count > 0)
                {
                    StoreNodes(changes, server, managedObject, auditSystem);
                    nodesStorage.UpdateFile();
                }
            }
        }

        private void StoreNodes(IEnumerable<IACNode> nodes, string tenant, Guid managedObject, Guid auditSystem)
        {
            try
            {
                var writer = CreateWriter();
                var records = writer.MakeRecordsBulkContainer();
                foreach (var node in nodes)
                    try
                    {
                        // Stamps each node with the audit system and managed object ids and
                        // removes any SNID attribute before adding it to the bulk container.
                        node.SetAttribute(ActivityRecordNames.AuditSystem, auditSystem);
                        node.SetAttribute(ActivityRecordNames.ManagedObject, managedObject);
                        if (node.CheckAttribute(ActivityRecordNames.SNID) != null)
                            node.DeleteAttribute(ActivityRecordNames.SNID);

                        records.AddChild(node);
                    }
                    finally
                    {
                        // Each node is disposed right after it is added, whether or not adding
                        // succeeded, and before the bulk is written.
                        node.Dispose();
                    }

                writer.PutRecordsBulk(records);
            }
            catch (Exception e)
            {
                // Failures are traced with the stack, recorded for the tenant, and rethrown as
                // CommonWarningException.
                string dbLogMessage = string.Format(Messages.GetErrorMessage(), e.Message);
                Trace.TraceError("Exception Message: " + dbLogMessage + "\nStackTrace:" + e.StackTrace);
                healthProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(dbLogMessage, tenant));
                throw new CommonWarningException(dbLogMessage, e);
            }
        }

        private static string GetTimeBufferPath(string parentFolderPath, DateTime time)
        {
            // Builds the snapshot file name for the time and strips its extension to get the
            // folder name.
            var timeDirectoryName = SnapshotHelper.ConstructFileName(time)
                .Replace(SnapshotHelper.GetSnapshotFileExt(), string.Empty);
            return Path.Combine(parentFolderPath, timeDirectoryName);
        }
    }
}
