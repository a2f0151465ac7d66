/*
 * Runs one snapshot cycle for a monitored server. It fills a CrvmSession from the task info,
 * cleans temp files and old history, and creates the snapshot under an ExclusiveAccess on the
 * folder. For successful non-SIT runs it then compares the result with the previous snapshot,
 * publishes the changes and updates license usage. Afterwards it sends or postpones usage
 * statistics, strips the temp mark from the new files and cleans again. The session object is the
 * state shared by the private methods, and its IsSucceded flag gates the later steps. Most
 * failures become health records and traces, but cancellation and ApiNotMatchingException
 * propagate to the caller.
 */
using Ellavan.AuditCore;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.Common.UsageStatistics;
using Ellavan.Vma.ChangeProcessing;
using PrivaLio.DataBase.CRVM;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CommonWarningException = ELMLib.CommonWarningException;

internal sealed class SnapshotJob
{
    private readonly TaskInfo _taskInfo;
    private readonly CancellationToken _cancellationToken;
    private readonly IHealthDataProvider _healthData;

    public SnapshotJob(TaskInfo taskInfo, IHealthDataProvider healthData, CancellationToken cancellationToken)
    {
        _taskInfo = taskInfo;
        _healthData = healthData;
        _cancellationToken = cancellationToken;
    }

    /// <summary>
    /// isSit selects SIT mode. In that mode, SIT session ids are not read, creation errors go to
    /// the SIT ids file, and comparison, publishing and license updates are skipped.
    /// needSendStatNow chooses between sending statistics at once and postponing them into the data
    /// folder.
    /// </summary>
    public void RunSnapshot(bool indepSnaps, bool isSit, bool doAudit, bool compactSnapshot, bool isPreC,
        bool sendStat, bool needSendStatNow, string[] adaDomains)
    {
        // IsSucceded starts false and is set only by CreateSnapshot, so the comparison, license
        // and statistics steps run only after a snapshot was created without an exception.
        var session = new CrvmSession { IsSucceded = false };
        ExclusiveAccess exclusiveAccess = null;

        // Passed to CRVMObjectHandler so its errors become warning health records for this server
        // instead of ending the run.
        void HandleSnapshotCreationError(string errorMessage)
        {
            var message = EventsHelper.GetCommonWarningEvent(errorMessage, _taskInfo.ServerName);
            _healthData.AppendRecord(message);
        }
        try
        {
            try
            {
                session.MonitoringPlan = _taskInfo.ManagedObjectName;
                session.ServerName = _taskInfo.ServerName;
                session.AuditTargets = _taskInfo.AuditTargets;
                // The new snapshot gets a temp-marked name. The previous snapshot is looked up
                // relative to that name, and the generation time is parsed back from it.
                session.SnapshotFileName = SnapshotHelper.GenerateTempSnapshotFileName(_taskInfo.FolderName, _taskInfo.SavePath);
                session.PreviousSnapshotFileName = SnapshotHelper.GetPreviousSnapshot(session.SnapshotFileName);
                session.DateTimeGenerated = SnapshotHelper.ParseFileName(session.SnapshotFileName, false);
                // The display name joins the local long date and long time of DateTimeGenerated
                // with a space.
                session.Name = session.DateTimeGenerated.ToLocalTime().ToLongDateString() + " " + session.DateTimeGenerated.ToLocalTime().ToLongTimeString();
                session.CompactSnapshot = compactSnapshot;
                session.IsSit = isSit;
                session.ADADomains = adaDomains;
                string dataPath = SnapshotHelper.GetDataPath(_taskInfo.SavePath, _taskInfo.FolderName);
                session.ObjectHandler = new CRVMObjectHandler(isSit, AppDomain.CurrentDomain.BaseDirectory, dataPath, doAudit, isPreC, HandleSnapshotCreationError);

                // The access object is disposed right after CreateSnapshot. The finally block
                // disposes it as well, which covers exceptions thrown before that point.
                exclusiveAccess = new ExclusiveAccess(_taskInfo.FolderName, _cancellationToken, true);

                if (!isSit)
                {
                    // Reads and deletes the ids file written by SIT runs. ComparePreviousSnapshot
                    // later appends these ids after this run's own session ids.
                    session.SitSessionIds = GetSitSessionIds(_taskInfo.FolderName);
                }

                session.UsageStatistics = new CrvmUsageStatistics(_taskInfo.ManagedObjectGuid,
                    _taskInfo.ScopeItemId, isSit);
                // Cleaning before creation removes temp files left by earlier runs and prunes old
                // snapshot and events files.
                DeleteTempFilesAndTempMarkFromSnapCollection(dataPath, session);

                // In SIT mode each creation error is appended to the SIT ids file, which the next
                // non-SIT run reads. The lambda reads the exclusiveAccess variable when it is
                // called. Non-SIT runs pass null.
                Action<string> onSnapshotCreationError = isSit
                    ? errorMessage => AppendToSitSessionIdsFile(exclusiveAccess, _taskInfo.FolderName, errorMessage)
                    : (Action<string>)null;

                CreateSnapshot(session, indepSnaps, onSnapshotCreationError);
                // Exclusive access ends here, before comparison, publishing and statistics.
                exclusiveAccess.Dispose();

                if (!isSit && session.IsSucceded)
                {
                    // A null result means the comparison failed and was already reported, so
                    // publishing is skipped.
                    CRVMChanges consolidatedChanges = ComparePreviousSnapshot(session);
                    if (consolidatedChanges != null)
                    {
                        PublishCrvmChanges(consolidatedChanges, session);
                    }
                }

                if (!isSit && session.IsSucceded)
                {
                    // If the counter is missing, TryGetValue leaves processorCoresCounter at 0, so
                    // UpdateLicenseUsage below is still called, with 0 cores.
                    if (!session.UsageStatistics.ItemsStatistics
                            .Counters.TryGetValue(CrvmUsageStatistics.ESX_PROCESSOR_CORES, out int processorCoresCounter))
                    {
                        string warning = $"ESX server did not return '{nameof(CrvmUsageStatistics.ESX_PROCESSOR_CORES)}' count value. Maybe vCentrer is not licensed";
                        Trace.TraceWarning(warning);
                        _healthData.AppendRecord(EventsHelper.GetCommonWarningEvent(warning, _taskInfo.ServerName));
                    }

                    // License failures are only traced. They add no health record and do not stop
                    // the statistics step.
                    try
                    {
                        var configServer = ConfigServerFactory.GetInstance();
                        var licenseManager = new LicenseManager(configServer);

                        licenseManager.UpdateLicenseUsage(_taskInfo.ScopeItemId, processorCoresCounter);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError($"LicenseManager: {ex.Message}");
                    }
                }

                if (session.IsSucceded && sendStat)
                {
                    try
                    {
                        // Postponed records are stored under SitSavePath or SavePath combined with
                        // FolderName, with an empty snapshot name; for example, SavePath "D:\Data"
                        // and FolderName "Plan1" give "D:\Data\Plan1".
                        if (needSendStatNow)
                        {
                            UsageStatisticsSender.Send(session.UsageStatistics.StatisticRecords, null, null);
                        }
                        else
                        {
                            var dataFolder = isSit ? _taskInfo.SitSavePath : _taskInfo.SavePath;
                            var (dataFolderPath, snapshotName) = (Path.Combine(dataFolder, _taskInfo.FolderName), string.Empty);
                            UsageStatisticsSender.PostponeRecords(session.UsageStatistics, (dataFolderPath, snapshotName));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Statistics failures are traced as warnings only.
                        Trace.TraceWarning(string.Format(CommonMessages.UsageStatisticsSendError, ex));
                    }
                }

                // These run whether or not the snapshot succeeded. The rename is a no-op if the
                // publishing consumer already removed the mark. The second cleanup prunes history
                // again with the new snapshot now present.
                RemoveTempMarkFromSnapshotFiles(session);
                DeleteTempFilesAndTempMarkFromSnapCollection(dataPath, session);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (ApiNotMatchingException)
            {
                throw;
            }
            catch (Exception exc)
            {
                string message = string.Format(ResourceStrings.GetResourceString06(), exc.Message);
                Trace.TraceError(string.Format(ErrorMessages.SnapshotCreationErrorTrace, exc));
                _healthData.AppendRecord(EventsHelper.GetCommonErrorEvent(message, _taskInfo.ServerName));
            }
        }
        finally
        {
            exclusiveAccess?.Dispose();
        }
    }

    /// <summary>
    /// If there is no previous snapshot, or its name cannot be parsed, previousSnapshotTime stays
    /// equal to the new snapshot's own time. The session ids, target system and version returned by
    /// SnapshotHelper are stored on the session for the comparison step. CommonErrorException is
    /// only traced, while other exceptions also add an error health record. In both cases
    /// IsSucceded stays false.
    /// </summary>
    private void CreateSnapshot(CrvmSession session, bool indepSnaps, Action<string> onSnapshotCreationError)
    {
        DateTime previousSnapshotTime = session.DateTimeGenerated;
        try
        {
            if (!string.IsNullOrEmpty(session.PreviousSnapshotFileName))
            {
                try
                {
                    previousSnapshotTime = SnapshotHelper.ParseFileName(session.PreviousSnapshotFileName, false);
                }
                catch (Exception exc)
                {
                    Trace.TraceError($"An exception occurred during getting previousSnapshotTime, temp will be used. previousSnapshotFileName = {session.PreviousSnapshotFileName}, {exc}");
                }
            }

            (session.SessionIds, session.TargetSystem, session.TargetVersion) = SnapshotHelper.CreateSnapshot(_taskInfo, session.SnapshotFileName, previousSnapshotTime,
                 session.DateTimeGenerated, session.UsageStatistics, session.ObjectHandler, session.AuditTargets,
                 session.CompactSnapshot, session.IsSit, session.ADADomains, _healthData, _cancellationToken, indepSnaps, onSnapshotCreationError);
            session.IsSucceded = true;
        }
        catch (ApiNotMatchingException)
        {
            throw;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (CommonErrorException comExc)
        {
            // Traces the message and, when there is an inner exception, that inner exception's
            // stack trace.
            Trace.TraceError($"{comExc.Message}{(comExc.InnerException == null ? string.Empty : $" Inner Exception: {comExc.InnerException.StackTrace}")}");
        }
        catch (Exception exc)
        {
            string message = string.Format(ResourceStrings.GetResourceString10(), exc.Message);
            _healthData.AppendRecord(EventsHelper.GetCommonErrorEvent(message, _taskInfo.ServerName));
            Trace.TraceError(exc.ToString());
        }
    }

    /// <summary>
    /// Returns null when the comparison throws anything but cancellation.
    /// </summary>
    private CRVMChanges ComparePreviousSnapshot(CrvmSession session)
    {
        SnapshotsComparer compare;
        CRVMChanges consolidatedChanges = null;
        try
        {
            compare = new SnapshotsComparer(session.MonitoringPlan, session.ServerName, session.AuditTargets, _cancellationToken);
            // Session ids and SIT ids are joined by a newline, and a null on either side becomes
            // empty; for example, ids "A" and null give "A" followed by a newline.
            consolidatedChanges = compare.Compare($"{session.SessionIds ?? string.Empty}{Environment.NewLine}{session.SitSessionIds ?? string.Empty}",
                session.TargetSystem, session.TargetVersion, session.ObjectHandler, session.PreviousSnapshotFileName, session.SnapshotFileName);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception exc)
        {
            string message = string.Format(ResourceStrings.GetResourceString08(), exc.Message);
            _healthData.AppendRecord(EventsHelper.GetCommonErrorEvent(message, _taskInfo.ServerName));
            Trace.TraceError(exc.ToString());
        }

        return consolidatedChanges;
    }

    /// <summary>
    /// The consumer receives a callback that removes the temp mark, so it can finalize the snapshot
    /// file names itself. Warning exceptions become warning records, and other exceptions become
    /// error records with the same resource text.
    /// </summary>
    private void PublishCrvmChanges(CRVMChanges consolidatedChanges, CrvmSession crvmSession)
    {
        try
        {
            var changesConsumer = CrvmChangesConsumerFactory.GetConsumer(_taskInfo, crvmSession, _cancellationToken,
                _healthData, () => RemoveTempMarkFromSnapshotFiles(crvmSession));

            changesConsumer.AddChanges(consolidatedChanges);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (CommonWarningException warningException)
        {
            string messageW = string.Format(ResourceStrings.GetResourceString09(), warningException.Message);
            _healthData.AppendRecord(EventsHelper.GetCommonWarningEvent(messageW, _taskInfo.ServerName));
            Trace.TraceWarning(warningException.ToString());
        }
        catch (Exception exc)
        {
            string messageE = string.Format(ResourceStrings.GetResourceString09(), exc.Message);
            _healthData.AppendRecord(EventsHelper.GetCommonErrorEvent(messageE, _taskInfo.ServerName));
            Trace.TraceError(exc.ToString());
        }
    }

    /// <summary>
    /// Returns early when the name has no temp mark, so calling this a second time does nothing.
    /// </summary>
    private void RemoveTempMarkFromSnapshotFiles(CrvmSession crvmSession)
    {
        if (!SnapshotHelper.ContainsTempMark(crvmSession.SnapshotFileName))
        {
            return;
        }

        try
        {
            // Every storage file of the snapshot is renamed. If a move fails partway, the session
            // name keeps its temp mark and the error is recorded.
            string[] tempFiles = StorageHelper.GetStorageFiles(crvmSession.SnapshotFileName).ToArray();

            foreach (string tempFile in tempFiles)
            {
                string targetFile = SnapshotHelper.RemoveTempMark(tempFile);
                File.Move(tempFile, targetFile);
            }

            crvmSession.SnapshotFileName = SnapshotHelper.RemoveTempMark(crvmSession.SnapshotFileName);
        }
        catch (Exception exc)
        {
            string message = string.Format(ResourceStrings.GetResourceString04(), exc.Message);
            _healthData.AppendRecord(EventsHelper.GetCommonErrorEvent(message, _taskInfo.ServerName));
            Trace.TraceError(string.Format("Error occurred while removing temp mark from snapshot files: {0}", exc));
        }
    }

    /// <summary>
    /// Deletes temp files in the data path and then prunes history relative to the latest snapshot
    /// found there. Events files are pruned only in non-SIT mode, and only when the events
    /// extension does not end with the snapshot extension. Failures are reported as warnings, not
    /// errors.
    /// </summary>
    private void DeleteTempFilesAndTempMarkFromSnapCollection(string dataPath, CrvmSession crvmSession)
    {
        try
        {
            foreach (var tempFile in SnapshotHelper.GetTempFiles(dataPath).ToList())
            {
                File.Delete(tempFile);
            }

            var previousSnapshot = SnapshotHelper.GetLatestSnapshot(dataPath);

            if (!string.IsNullOrEmpty(previousSnapshot))
            {
                DeleteOldSnapshots(previousSnapshot, crvmSession.IsSit);
                if (!crvmSession.IsSit
                    && !SnapshotHelper.GetEventsFileExt().EndsWith(SnapshotHelper.GetSnapshotFileExt()))
                    //temp for supporting main + crvm collection architecture
                {
                    DeleteOldEventsFiles(previousSnapshot);
                }
            }
        }
        catch (Exception exc)
        {
            string message = string.Format(ResourceStrings.GetResourceString01(), exc.Message);
            _healthData.AppendRecord(EventsHelper.GetCommonWarningEvent(message, _taskInfo.ServerName));
            Trace.TraceWarning(string.Format(ErrorMessages.SnapCollectionCleaningError, exc));
        }
    }

    /// <summary>
    /// For SIT, or when the setting is missing or not a number, fileNumber is 0 and every file in
    /// the filtered list is deleted. A setting of 5 with a shared extension keeps 10 files.
    /// </summary>
    private static void DeleteOldSnapshots(string actualName, bool isSit)
    {
        int fileNumber = 0;

        if (!isSit)
        {
            int.TryParse(ConfigurationManager.AppSettings["AmountOfHistoryFilesToStore"], out fileNumber);

            if (SnapshotHelper.GetEventsFileExt().EndsWith(SnapshotHelper.GetSnapshotFileExt()))
            {
                //one more factor of guarantee that snapshot will be deleted
                fileNumber *= 2;
            }
        }

        // Skip runs before OrderBy, so which files are kept follows the order the helper returns.
        // The sort affects only the order of deletion.
        StorageHelper.FilterFilesByExtension(StorageHelper.GetNotStorageFiles(actualName), SnapshotHelper.GetSnapshotFileExt())
            .Skip(fileNumber)
            .OrderBy(f => f)
            .ToList()
            .ForEach(File.Delete);
    }

    /// <summary>
    /// Same pruning for events files, without doubling the count. A missing or invalid setting
    /// gives 0, which deletes all filtered files.
    /// </summary>
    private static void DeleteOldEventsFiles(string actualName)
    {
        int.TryParse(ConfigurationManager.AppSettings["AmountOfHistoryFilesToStore"], out int fileNumber);

        var files = StorageHelper.FilterFilesByExtension(StorageHelper.GetNotStorageFiles(actualName), SnapshotHelper.GetEventsFileExt())
            .Skip(fileNumber)
            .ToList();

        foreach (var file in files.OrderBy(f => f))
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Returns an empty string when the file is absent or reading fails, so the comparison still
    /// runs. The file is deleted even when it did not exist, so each SIT entry is consumed once.
    /// </summary>
    private string GetSitSessionIds(string folderName)
    {
        var sitSessionIds = string.Empty;
        try
        {
            var folderPath = SnapshotHelper.GetDataPath(_taskInfo.SitSavePath, folderName);

            var sitMessageFileName = Path.Combine(folderPath, FileNames.SynchSessionSitSessionIdsFile);
            if (File.Exists(sitMessageFileName))
            {
                sitSessionIds = File.ReadAllText(sitMessageFileName);
                TraceHelper.TraceDebug($"SIT session Ids are: \n{sitSessionIds}");
            }
            File.Delete(sitMessageFileName);
        }
        catch(Exception exc)
        {
            Trace.TraceWarning($"An exception occurred while fetching SIT session Ids: {exc.Message}");
        }

        return sitSessionIds;
    }

    /// <summary>
    /// The using block disposes the shared ExclusiveAccess after the append. Each entry ends with a
    /// newline, so entries stay on separate lines for GetSitSessionIds. Failures are only traced.
    /// </summary>
    private void AppendToSitSessionIdsFile(ExclusiveAccess accessor, string folderName, string text)
    {
        try
        {
            using (accessor)
            {
                var sitSavePath = SnapshotHelper.GetDataPath(_taskInfo.SitSavePath, folderName);
                var sitMessageFileName = Path.Combine(sitSavePath, FileNames.SynchSessionSitSessionIdsFile);

                File.AppendAllText(sitMessageFileName, $"{text}{Environment.NewLine}");
                TraceHelper.TraceDebug($"Appended to {FileNames.SynchSessionSitSessionIdsFile}\n{text}");
            }
        }
        catch (Exception exc)
        {
            Trace.TraceWarning($"Error occurred while appending text to {FileNames.SynchSessionSitSessionIdsFile}: {exc.Message}");
        }
    }
}
