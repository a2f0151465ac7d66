/*
 * Gathers risk results for each monitoring plan from a set of risk calculators, stores each plan's
 * results as a compressed XML document on disk, and uploads them, retrying failed uploads on a
 * timer. StartCollecting creates or reuses one RiskCollector per plan. The collector is then fed
 * snapshot and inspection calls, trimmed through DeleteOldItems, and closed by FinishCollecting.
 * FinishCollecting builds a RiskResultsKeeper and uploads it, saves it without uploading, or
 * queues it. The collector list, the re-upload queue and the intermediate keepers are locked on
 * themselves when collection and timer code touch them, and the InSend flag on keepers stops two
 * uploads of one plan from overlapping. Result files already on disk are read at construction, and
 * failed ones seed the re-upload queue that OnUploadTimer drains.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.Common.Compression;
using Ellavan.WSA.Common;
using SCMLib.ConfigurationManagement;
using SCMLib.RiskAssessment.Calculators;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StaticReports.DataBase;
using SCMLib.StaticReports.DataBase.ConfRep.Inspector;

namespace SCMLib.RiskAssessment
{
    public partial class RiskAssessmentManager
    {
        /// <summary>
        /// Only trace is checked for null here; globalLogger may be null because every use of it
        /// goes through ?.. The timer is created without a due time, so it does not fire until
        /// ScheduleUpload changes it. LoadPreviousResults runs last because it may call
        /// ScheduleUpload, which needs both settings and the timer. A loading failure is traced and
        /// does not abort construction, except OperationCanceledException, which RunSafe rethrows.
        /// </summary>
        public RiskAssessmentManager(ConfigurationManager configurationManager, IHealthLogger globalLogger, ITraceLogger trace)
        {
            this.trace = trace ?? throw new ArgumentNullException(nameof(trace));
            this.globalLogger = globalLogger;
            trace.TraceInformation("Initialized.");

            this.settings = new RiskAssessmentSettings(configurationManager, trace);
            this.uploadTimer = new Timer(this.OnUploadTimer);

            RunSafe(
                () => this.LoadPreviousResults(),
                e => this.trace.TraceError(e.Message)
            );
        }

        /// <summary>
        /// One serializer for RiskResults is shared by every load and save in all instances, since
        /// building an XmlSerializer for a type is costly.
        /// </summary>
        private static readonly System.Xml.Serialization.XmlSerializer xmlSerializer =
            new System.Xml.Serialization.XmlSerializer(typeof(RiskResults));

        /// <summary>
        /// These three getters read settings on each call. The two intervals are in seconds, as
        /// ScheduleUpload multiplies them by 1000 and OnUploadTimer compares one with TotalSeconds;
        /// the attempts value is a plain count.
        /// </summary>
        private int GetReuploadDelayOnStart()
        {
            return this.settings.ReuploadDelayOnStart;
        }
        private int GetReuploadRepeatInterval()
        {
            return this.settings.ReuploadRepeatInterval;
        }
        private int GetReuploadAttemptsCount()
        {
            return this.settings.ReuploadAttemptsCount;
        }

        private ICancellationToken GetCancellationToken()
        {
            return this.cancellationToken;
        }

        /// <summary>
        /// Write-only. The token is read only in OnUploadTimer, so a requested cancellation takes
        /// effect at the next timer tick, which then disposes the timer.
        /// </summary>
        public ICancellationToken CancellationToken
        {
            set { this.cancellationToken = value; }
        }

        /// <summary>
        /// Builds a fresh set of the four calculators on every call, so each new RiskCollector owns
        /// its own calculator instances and counter state is not shared between monitoring plans.
        /// </summary>
        public List<IRiskCalculator> CreateCalculators()
        {
            return new List<IRiskCalculator>
            {
                new LocalUsersAndGroupsRiskCalculators(this.settings, this.trace),
                new ApplicableOsRiskCalculator(this.settings, this.trace),
                new WindowsUpdateRiskCalculator(this.settings, this.trace),
                new AntiVirusRiskCalculator(this.settings, this.trace)
            };
        }

        /// <summary>
        /// Prepares one plan's collector before a collection session: it discards the plan's
        /// intermediate keeper, then reuses an existing collector or creates one seeded with the
        /// newest result file on disk, and then starts the collector. The lifetime passed on
        /// becomes null when CheckRiskResultLifetime is off, which disables age-based purging in
        /// RiskCollector.FinishCollecting. Errors other than cancellation are only traced.
        /// </summary>
        public void StartCollecting(DateTime sessionTime, TimeSpan riskResultLifeTime, string monitoringPlanId)
        {
            RunSafe(
                () =>
                {
                    this.trace.TraceInformation($"Adding risk results collector for {monitoringPlanId} monitoring plan.");
                    // An intermediate keeper left from an earlier session of this plan is removed,
                    // so that FinishCollecting builds a new one for this session.
                    lock (this.intermediateResults)
                        this.intermediateResults.RemoveAll(i => i.MonitoringPlan == monitoringPlanId);

                    RiskCollector collector;
                    // The collectors lock is held across both the lookup and the add, so two
                    // concurrent calls for the same plan cannot create two collectors.
                    lock (this.riskResultsCollectors)
                    {
                        collector = this.FindCollector(monitoringPlanId);
                        if (collector == null)
                        {
                            // ищем последний найденный файл с результатами, упорядочивая по дате, которая в имени этого файла
                            RiskResults latestResults = null;
                            var previousResultsFiles = GetResultsFilesWithDate(this.settings.RiskAssessmentHome, monitoringPlanId);
                            // When there are no files, LastOrDefault returns the default tuple,
                            // whose File is null; the next check relies on this. Example: of files
                            // whose names parse to day 1 and day 3, the day-3 file is chosen.
                            var orderedPreviousResultsFiles = previousResultsFiles.
                                OrderBy(i => i.Date).LastOrDefault();
                            if (orderedPreviousResultsFiles.File != null)
                            {
                                // The queue lock is also held in FinishCollecting while
                                // ResetRiskResults rewrites result files, so a file is not read
                                // here while it is being written there.
                                lock (this.resultsToUpload)
                                {
                                    try
                                    {
                                        latestResults = this.LoadRiskResultsFile(orderedPreviousResultsFiles.File);
                                        this.trace.TraceInformation($"Loaded {latestResults?.Results.Count()} risk results " +
                                                                    $"from {orderedPreviousResultsFiles.File} file, " +
                                                                    $"last collected at {latestResults?.LastCollectionTime}.");
                                    }
                                    catch (Exception ex)
                                    {
                                        // A broken latest file is not fatal: the collector is then
                                        // created with no previous results and starts from an
                                        // empty list.
                                        this.trace.TraceWarning($"Failed to load results from {orderedPreviousResultsFiles.File} ({ex.Message}).");
                                    }
                                }
                            }

                            // Every dated file path is handed over, not only the loaded one, so
                            // the final FinishCollecting can delete all of them except the file it
                            // writes.
                            this.riskResultsCollectors.Add(collector = new RiskCollector(this.settings.DoNotUploadUnchangedCounters,
                                previousResultsFiles.Select(i => i.File), latestResults, this.CreateCalculators(), monitoringPlanId, this.trace));
                        }
                    }

                    // Runs outside the collectors lock. If the collector already existed, its own
                    // StartCollecting re-sorts and rebuilds its sorted state.
                    collector.StartCollecting(sessionTime, this.settings.CheckRiskResultLifetime ? riskResultLifeTime : (TimeSpan?)null);
                },
                e => this.trace.TraceError(e.Message)
            );
        }

        /// <summary>
        /// Удаляет риск-результаты, по которым не было собраны снапшоты, из документа с результатами
        /// </summary>
        /// <param name="monitoringPlanId">Мониторинг-план, для которого надо обновить результаты</param>
        /// <param name="deletedItems">Источники, снапшоты по которым не собирался</param>
        public void DeleteOldItems(string monitoringPlanId, IEnumerable<string> deletedItems)
        {
            // Passes the item names to the plan's collector; an empty sequence does nothing, and a
            // missing collector is only traced. The sequence is enumerated for the check, again
            // for the count, and again by the collector, so it must yield the same items each
            // time.
            RunSafe(
                () =>
                {
                    if (deletedItems.Count() > 0)
                    {
                        this.trace.TraceInformation($"Deleting from results {deletedItems.Count()} old items for {monitoringPlanId}.");

                        lock (this.riskResultsCollectors)
                        {
                            var collector = this.FindCollector(monitoringPlanId);
                            if (collector == null)
                            {
                                this.trace.TraceError($"Collector for {monitoringPlanId} monitoring plan cannot be found when deleting old snapshot items! " +
                                                      $"Trace: {new System.Diagnostics.StackTrace()}");
                                return;
                            }

                            collector.DeleteOldItems(deletedItems);
                        }
                    }
                },
                e => this.trace.TraceError(e.Message)
            );
        }

        /// <summary>
        /// Closes one collection pass for a plan and decides what happens to its results. Only when
        /// isFinal is true is the collector removed, a failed document queued for retry, and older
        /// result files deleted. Non-final calls matter only when UploadIntermediateResults is on;
        /// otherwise they return at once.
        /// </summary>
        public void FinishCollecting(string monitoringPlanId, IEnumerable<(string ItemName, string ComputerName)> deletedSources, bool isFinal)
        {
            if (!this.settings.UploadIntermediateResults && !isFinal)
                return;

            RunSafe(
                () =>
                {
                    this.trace.TraceInformation($"Finalizing risk results collector for {monitoringPlanId} monitoring plan, final = {isFinal}.");

                    RiskCollector riskCollector;
                    lock (this.riskResultsCollectors)
                    {
                        // On a final call the collector is removed while the lock is held, so a
                        // later StartCollecting for the plan creates a new one from the files on
                        // disk.
                        riskCollector = this.FindCollector(monitoringPlanId);
                        if (riskCollector != null && isFinal)
                            this.riskResultsCollectors.Remove(riskCollector);
                    }

                    if (riskCollector == null)
                    {
                        this.trace.TraceError($"Collector for {monitoringPlanId} monitoring plan cannot be found when finalizing calculation! " +
                                              $"Trace: {new System.Diagnostics.StackTrace()}");
                        return;
                    }

                    // With intermediate uploads on, explicit source deletions are skipped, and
                    // only the lifetime purge and re-sort in RiskCollector.FinishCollecting apply.
                    // The returned list is the collector's own results list, not a copy, so the
                    // keeper built below shares it with the collector.
                    var results = riskCollector.FinishCollecting(this.settings.UploadIntermediateResults ? Enumerable.Empty<(string ItemName, string ComputerName)>() : deletedSources);
                    this.trace.TraceInformation($"Risk results count after collecting: {results.Count()}");

                    // Calculator failures from any stage are reported to the health logger once
                    // per pass and then cleared, so the next pass reports only new ones.
                    if (riskCollector.IsThereAnyFail())
                    {
                        this.globalLogger?.LogContainerError("There were failure risks while gathering", monitoringPlanId);
                        riskCollector.ClearFails();
                    }

                    RiskResultsKeeper forUpload = null;
                    if (this.settings.UploadIntermediateResults)
                    {
                        // SingleOrDefault throws if two keepers exist for the plan; RunSafe then
                        // traces the error and the rest of this pass does not run.
                        lock (this.intermediateResults)
                            forUpload = this.intermediateResults.Where(i => i.MonitoringPlan == monitoringPlanId).SingleOrDefault();
                    }

                    if (forUpload == null)
                    {
                        // A new document starts as Failed, so any path that does not end in a
                        // successful upload leaves it eligible for the timer's retries. Its file
                        // name is derived from the collector's StartTime and placed under the
                        // plan's folder.
                        var latestResults = new RiskResults
                        {
                            Results = results,
                            LastCollectionTime = riskCollector.StartTime,
                            UploadStatus = UploadStatus.Failed
                        };
                        string filename = Path.Combine(Path.Combine(this.settings.RiskAssessmentHome, monitoringPlanId),
                            this.settings.GetRiskResultsFileName(latestResults.LastCollectionTime));
                        forUpload = new RiskResultsKeeper
                        {
                            RiskResults = latestResults,
                            MonitoringPlan = monitoringPlanId,
                            FileName = filename
                        };
                        trace.TraceInformation($"{nameof(RiskResultsKeeper)} has been created {forUpload.FileName} for {forUpload.MonitoringPlan} monitoring plan (not found in intermediate), prepairing results to save.");

                        // Only a non-final intermediate keeper is stored, so the next intermediate
                        // call for this plan reuses it and its file name.
                        if (!isFinal && this.settings.UploadIntermediateResults)
                            lock (this.intermediateResults)
                                this.intermediateResults.Add(forUpload);
                    }

                    string cantSendReason = null;
                    bool canSend;
                    lock (this.resultsToUpload)
                    {
                        // Queued keepers of this plan are gathered before forUpload may be added
                        // to the queue, so the cleanup loop below removes the older entries but
                        // never forUpload itself.
                        List<RiskResultsKeeper> forUploadAdditionally = this.resultsToUpload.Where(i => i.MonitoringPlan == monitoringPlanId).ToList();
                        var inSend = forUploadAdditionally.Where(i => i.InSend);
                        canSend = inSend.Count() == 0;
                        // Если загрузка документа не выполняется в данные момент времени, то начати составлять документ для загрузки
                        if (canSend)
                        {
                            if (settings.DoNotUploadUnchangedCounters)
                            {
                                var previousResults = riskCollector.LastResults;
                                if (previousResults != null)
                                {
                                    // An unchanged document is still sent when the previous one
                                    // failed to upload. Otherwise identical results are recorded
                                    // as Ignored with the earlier UploadTime and are only written
                                    // to disk.
                                    canSend = previousResults.UploadStatus == UploadStatus.Failed ||
                                        !previousResults.TheSame(forUpload.RiskResults);
                                    
                                    if (!canSend)
                                    {
                                        forUpload.RiskResults.UploadTime = previousResults.UploadTime;
                                        forUpload.RiskResults.UploadStatus = UploadStatus.Ignored;
                                        this.ResetRiskResults(forUpload);

                                        cantSendReason = $"There no changes found comparing to last document for {monitoringPlanId}, " +
                                                         $"using previous upload results from {previousResults.UploadTime}";
                                    }
                                }
                            }

                        }
                        else
                        {
                            // While another upload of this plan is running, the document is saved
                            // to disk instead. Only a final one is queued, and OnUploadTimer
                            // retries it only while its status is Failed.
                            this.ResetRiskResults(forUpload);
                            cantSendReason = $"New resulsts for {monitoringPlanId} monitoring plan has been observed, upload already runs. Additionally to upload queue.";

                            if (isFinal)
                            {
                                resultsToUpload.Add(forUpload);
                                this.trace.TraceInformation($"{forUpload.FileName} has been added to upload queue.");
                            }
                        }

                        // Older queue entries of this plan that are not uploading are dropped
                        // because the new document replaces them. The difference is materialised
                        // before any removal.
                        foreach (var additionly in forUploadAdditionally.Except(inSend).ToArray())
                        {
                            this.resultsToUpload.Remove(additionly);
                            this.trace.TraceInformation($"{additionly.FileName} additionally in upload queue has been deleted. State was {additionly.RiskResults.UploadStatus}.");
                        }

                        // On the final call with intermediate uploads on, a keeper whose status is
                        // not Failed was already uploaded or marked Ignored by an earlier
                        // intermediate pass, so it is not sent again.
                        if (canSend && isFinal && settings.UploadIntermediateResults && forUpload.RiskResults.UploadStatus != UploadStatus.Failed)
                        {
                            cantSendReason = $"New resulsts for {monitoringPlanId} monitoring plan has been observed, the intermediate results upload upload succeed.";
                            canSend = false;
                        }
                        
                        // InSend is set inside the lock, so a concurrent pass or timer tick sees
                        // the upload as running before it actually starts.
                        if (canSend)
                            forUpload.InSend = true;
                    }

                    if (canSend)
                    {
                        // The upload runs outside the lock, so other plans and the timer are not
                        // blocked while it runs.
                        UploadRiskResults(forUpload);

                        lock (this.resultsToUpload)
                        {
                            forUpload.InSend = false;
                            // Only a failed final document goes to the retry queue;
                            // ScheduleUpload(false) arms the timer to fire after
                            // ReuploadDelayOnStart seconds.
                            if (isFinal && forUpload.RiskResults.UploadStatus == UploadStatus.Failed)
                            {
                                resultsToUpload.Add(forUpload);
                                this.trace.TraceInformation($"{forUpload.FileName} has been added to re-upload queue.");
                                this.ScheduleUpload(false);
                            }
                        }
                    }
                    else
                    {
                        this.trace.TraceInformation(cantSendReason);
                    }

                    if (isFinal)
                    {
                        lock (this.intermediateResults)
                            this.intermediateResults.RemoveAll(i => i.MonitoringPlan == monitoringPlanId);

                        // After the final pass, every earlier result file of the plan is deleted
                        // except the one named for this document. Deletion failures are only
                        // traced, so a leftover file can be read again by LoadPreviousResults on a
                        // later start.
                        foreach (var file in riskCollector.PreviousResultsFiles.Where(i => !i.Equals(forUpload.FileName)))
                        {
                            try
                            {
                                File.Delete(file);
                                this.trace.TraceInformation($"{file} has been deleted.");
                            }
                            catch (Exception ex)
                            {
                                this.trace.TraceInformation($"{file} has not been deleted. {ex.Message}");
                            }
                        }
                    }
                },
                e => this.trace.TraceError(e.Message)
            );
        }

        /// <summary>
        /// Returns the plan's collector after replacing its SessionTime, so snapshots finished
        /// afterwards stamp their results with this time. Returns null, with a warning and a stack
        /// trace, if StartCollecting has not created a collector or a final FinishCollecting has
        /// removed it.
        /// </summary>
        internal RiskCollector GetCollector(DateTime sessionTime, string monitoringPlanId)
        {
            var collector = this.FindCollector(monitoringPlanId);
            if (collector == null)
            {
                this.trace.TraceWarning($"Risk collector for {monitoringPlanId} monitoring plan doesn't exists. {new System.Diagnostics.StackTrace()}");
                return null;
            }

            collector.SessionTime = sessionTime;
            return collector;
        }

        /// <summary>
        /// Locks the collectors list itself. Monitor locks are re-entrant, so callers that already
        /// hold this lock, such as StartCollecting, do not deadlock.
        /// </summary>
        private RiskCollector FindCollector(string monitoringPlanId)
        {
            lock (this.riskResultsCollectors)
                return this.riskResultsCollectors.FirstOrDefault(i => i.MonitoringPlanId == monitoringPlanId);
        }

        /// <summary>
        /// Writes the keeper's current results to its file without uploading, replacing whatever
        /// was on disk under that name; the settings call with true is made before the write. Any
        /// failure is traced as a warning and swallowed, so callers continue as if the file was
        /// saved.
        /// </summary>
        private void ResetRiskResults(RiskResultsKeeper riskResultsKeeper)
        {
            try
            {
                this.settings.GetMonitoringPlanHome(riskResultsKeeper.MonitoringPlan, true);
                this.trace.TraceInformation($"Results {riskResultsKeeper.FileName} for {riskResultsKeeper.MonitoringPlan} " +
                                            $"monitoring plan has been loaded from file, UploadStatus is {riskResultsKeeper.RiskResults.UploadStatus}.");
                this.SaveRiskResultsToFile(riskResultsKeeper.FileName, riskResultsKeeper.RiskResults);
            }
            catch (Exception ex)
            {
                this.trace.TraceWarning($"Reloading results {riskResultsKeeper.FileName} for {riskResultsKeeper.MonitoringPlan} monitoring plan failed. {ex}");
            }
        }

        /// <summary>
        /// Returns (path, date) pairs for the compressed result files in root/subfolder whose
        /// names, without extension, parse to a date; names that parse to DateTime.MinValue are
        /// skipped. A missing folder or any IO error is traced and yields whatever was found so far
        /// instead of an exception.
        /// </summary>
        private IEnumerable<(string File, DateTime Date)> GetResultsFilesWithDate(string root, string subfolder)
        {
            List<(string File, DateTime Date)> found = new List<(string File, DateTime Date)>();
            try
            {
                foreach (string file in Directory.GetFiles(Path.Combine(root, subfolder), "*" + settings.RiskResultsCompressedFileExt))
                {
                    DateTime dateTime = this.settings.ParseResulsFileName(Path.GetFileNameWithoutExtension(file));
                    if (dateTime != DateTime.MinValue)
                        found.Add((file, dateTime));
                }
            }
            catch (Exception ex)
            {
                this.trace.TraceInformation($"Cannot load risk assessment document from {subfolder}. " + ex.Message);
            }

            return found;
        }

        /// <summary>
        /// Reads a result archive whose first entry must carry the archive's own file name with the
        /// compressed extension swapped for the plain one; a missing or differently named first
        /// entry throws. StartCollecting traces such a throw, while LoadPreviousResults deletes the
        /// file.
        /// </summary>
        private RiskResults LoadRiskResultsFile(string path)
        {
            using (var stream = new ZipArchiveStream(path, CompressionMode.Decompress, true))
            {
                ZipArchiveEntry zipEntry;
                if ((zipEntry = stream.GetNextEntry()) == null
                    || zipEntry.Name != Path.GetFileName(path.Replace(this.settings.RiskResultsCompressedFileExt, this.settings.RiskResultsFileExt)))
                    throw new Exception("File " + Path.GetFileName(path.Replace(this.settings.RiskResultsCompressedFileExt,
                        this.settings.RiskResultsFileExt)) + " doesn't exists in the archive");

                return xmlSerializer.Deserialize(stream) as RiskResults;
            }
        }

        /// <summary>
        /// Mirror of LoadRiskResultsFile: writes a single entry named by the same extension swap,
        /// stamped with the UTC time and holding the serialized RiskResults, so a saved file passes
        /// the entry-name check on load.
        /// </summary>
        private void SaveRiskResultsToFile(string path, RiskResults results)
        {
            using (var stream = new ZipArchiveStream(path, CompressionMode.Compress, true))
            {
                var zipEntry = new ZipArchiveEntry(Path.GetFileName(path.Replace(this.settings.RiskResultsCompressedFileExt,
                    this.settings.RiskResultsFileExt)), false)
                { ModifiedTime = DateTime.UtcNow };

                stream.PutNextEntry(zipEntry);
                xmlSerializer.Serialize(stream, results);
                stream.Flush();
                stream.Close();
            }
        }

        /// <summary>
        /// Загружает из файлов результаты и записывает в очередь на повторную загрузку
        /// </summary>
        private void LoadPreviousResults()
        {
            // Only plan folders whose names parse as a Guid are scanned, and the Guid is turned
            // back into its default string form to build the path. For each plan, only the newest
            // Failed document by LastCollectionTime stays queued. Example: Failed files collected
            // at 10:00 and 12:00 leave only the 12:00 keeper in the queue.
            bool scheduleUpload = false;

            var root = this.settings.RiskAssessmentHome;
            if (Directory.Exists(root))
            {
                // Names that fail to parse map to the empty Guid, which the Where then drops along
                // with any folder actually named that way.
                var monitoringPlansIds = Directory.GetDirectories(root).Select(i =>
                {
                    try
                    {
                        return new Guid(Path.GetFileName(i));
                    }
                    catch
                    {
                    }

                    return default(Guid);
                }).Where(i => i != default(Guid));

                foreach (var monitoringPlan in monitoringPlansIds)
                {
                    var monitoringPlanId = monitoringPlan.ToString();
                    foreach (var result in GetResultsFilesWithDate(root, monitoringPlanId))
                    {
                        try
                        {
                            var previousRes = this.LoadRiskResultsFile(result.File);
                            this.trace.TraceInformation($"{nameof(RiskResults)} from {result.File} has been loaded with {previousRes.Results.Count()} results, " +
                                $"upload result is '{previousRes.UploadStatus}'.");

                            if (previousRes.UploadStatus == UploadStatus.Failed)
                            {
                                var existsKeeper = this.resultsToUpload.FirstOrDefault(i => i.MonitoringPlan == monitoringPlanId);
                                if (existsKeeper == null || existsKeeper.RiskResults.LastCollectionTime < previousRes.LastCollectionTime)
                                {
                                    this.resultsToUpload.Add(new RiskResultsKeeper
                                    {
                                        RiskResults = previousRes,
                                        MonitoringPlan = monitoringPlanId,
                                        FileName = result.File
                                    });

                                    if (existsKeeper != null)
                                        this.resultsToUpload.Remove(existsKeeper);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An unreadable file is deleted so it is not retried on every start; a
                            // failure to delete it is ignored.
                            this.trace.TraceWarning($"Cannot deserialize results file {result} ({ex.Message})");
                            try
                            {
                                File.Delete(result.File);
                            }
                            catch
                            {
                            }
                        }
                    }

                    // Recomputed after each plan. The queue loses an entry only when a newer one
                    // replaces it, so once this is true it stays true.
                    scheduleUpload = this.resultsToUpload.Count() > 0;
                }
            }

            // firstStart gives a due time of 0, so the first retry tick runs immediately.
            if (scheduleUpload)
                this.ScheduleUpload(true);
        }

        /// <summary>
        /// Arms the timer with a due time of 0 on first start, otherwise ReuploadDelayOnStart
        /// seconds, and a period of ReuploadRepeatInterval seconds, both converted to milliseconds.
        /// Example: a delay of 30 and an interval of 300 give a first tick after 30000 ms and then
        /// one every 300000 ms. A timer already disposed after cancellation is left alone.
        /// </summary>
        private void ScheduleUpload(bool firstStart)
        {
            lock (this.uploadTimerLocker)
            {
                if (this.uploadTimer == null) // throws ObjectDisposedException otherwise
                    return;

                var dueTime = firstStart ? 0 : this.GetReuploadDelayOnStart() * 1000;
                this.uploadTimer.Change(dueTime, this.GetReuploadRepeatInterval() * 1000);
                
                this.trace.TraceVerbose($"Service starts risk results reupload checking thread, next run is triggered in {dueTime/1000} seconds.");
            }
        }

        /// <summary>
        /// Timer ticks can overlap on thread-pool threads. The Interlocked flag lets only one tick
        /// run at a time, and a tick that finds the flag taken returns at once. Each tick retries
        /// queued Failed keepers one at a time, oldest LastCollectionTime first, until none is left
        /// that this tick has not already handled.
        /// </summary>
        private void OnUploadTimer(object state)
        {
            if (Interlocked.Exchange(ref this.uploadOperationLocked, 1) == 1)
                return;

            try
            {
                lock (this.uploadTimerLocker)
                {
                    // On cancellation the timer is disposed and set to null under the same lock
                    // ScheduleUpload takes, so ScheduleUpload sees the null and does not re-arm a
                    // disposed timer.
                    if (this.GetCancellationToken()?.IsCancellationRequested == true)
                    {
                        this.uploadTimer.Dispose();
                        this.uploadTimer = null;
                        this.trace.TraceVerbose("Service termination is requested. Stopping the timer.");
                        return;
                    }
                }

                // важно пройтись по всем загрузкам, даже если какие-то из них не требуется обновлять (остановленные),
                // чтобы грамотно сформировать интервалы срабатывания таймера
                this.trace.TraceVerbose("Reupload thread tick");
                var toBeUploaded = new List<RiskResultsKeeper>();
                while (true)
                {
                    RiskResultsKeeper toUpload;
                    lock (this.resultsToUpload)
                    {
                        // Keepers that this tick already handled, that are not Failed, or that
                        // FinishCollecting is currently uploading are skipped.
                        toUpload = this.resultsToUpload.Where(i => !toBeUploaded.Contains(i) && i.RiskResults.UploadStatus == UploadStatus.Failed && !i.InSend)
                            .OrderBy(i => i.RiskResults.LastCollectionTime).FirstOrDefault();
                        if (toUpload == null)
                        {
                            // Change(-1, -1) stops the timer only when nothing at all was found in
                            // this tick. If some entries were deferred or kept, the periodic
                            // schedule stays so they are retried on a later tick.
                            if (toBeUploaded.Count == 0)
                            {
                                this.uploadTimer.Change(-1, -1);
                                this.trace.TraceVerbose("Reupload queue is empty");
                            }
                            break;
                        }

                        // Example: with a 60-second interval, an entry whose UploadTime is 20
                        // seconds old is deferred to a later tick, while one 90 seconds old is
                        // retried now. UploadTime is compared with DateTime.UtcNow.
                        if ((DateTime.UtcNow - toUpload.RiskResults.UploadTime).TotalSeconds < this.GetReuploadRepeatInterval())
                        {
                            // не обновляем запись с ошибкой загрузки, пока не отработал предыдущий триггер
                            toBeUploaded.Add(toUpload);
                            continue;
                        }

                        toUpload.InSend = true;
                    }

                    UploadRiskResults(toUpload);
                    lock (this.resultsToUpload)
                        toUpload.InSend = false;

                    // Any status other than Failed after the upload means the entry is done and
                    // leaves the queue.
                    bool removeFromQueue = toUpload.RiskResults.UploadStatus != UploadStatus.Failed;
                    if (!removeFromQueue)
                    {
                        toUpload.FailedUploadAttempts++;
                        this.trace.TraceInformation($"{toUpload.MonitoringPlan} document reupload has failed (attempt #{toUpload.FailedUploadAttempts}).");

                        // FailedUploadAttempts is increased only here, by timer retries. Example:
                        // with ReuploadAttemptsCount 3, the third failed retry reports a health
                        // error and drops the entry, while earlier failures keep it for a later
                        // tick.
                        if (toUpload.FailedUploadAttempts >= this.GetReuploadAttemptsCount())
                        {
                            this.globalLogger?.LogContainerError(
                                $"Risk Assessment document cannot be sent in {this.GetReuploadAttemptsCount()} attempts. Please check the connection to RiskAssessment Server.",
                                toUpload.MonitoringPlan
                            );
                            removeFromQueue = true;
                        }
                        else
                        {
                            // With intermediate uploads on, a failed retry is dropped when
                            // intermediateResults already holds a keeper for the same plan.
                            if (this.settings.UploadIntermediateResults)
                            {
                                lock (this.intermediateResults)
                                {
                                    if (this.intermediateResults.Any(i => i.MonitoringPlan == toUpload.MonitoringPlan))
                                    {
                                        this.trace.TraceInformation("An upload of intermediate results now runs for " + toUpload.MonitoringPlan +
                                                                    " monitoring plan, not repeating the upload.");
                                        removeFromQueue = true;
                                    }
                                }
                            }
                        }
                    }

                    // Entries that are kept are remembered in toBeUploaded, so the loop does not
                    // pick them again in this tick.
                    if (removeFromQueue)
                    {
                        lock (this.resultsToUpload)
                            this.resultsToUpload.Remove(toUpload);
                    }
                    else toBeUploaded.Add(toUpload);
                }

                this.trace.TraceVerbose("Reupload thread suspended");
            }
            catch (Exception ex)
            {
                this.trace.TraceWarning($"Error while re-uploading risk results. ({ex})");
            }
            finally
            {
                // The flag is cleared in finally, so an exception in one tick cannot block all
                // later ticks.
                Interlocked.Exchange(ref this.uploadOperationLocked, 0);
            }
        }

        /// <summary>
        /// Runs an action and passes any exception to the logger, except
        /// OperationCanceledException, which is rethrown so cancellation still stops the caller.
        /// </summary>
        private static void RunSafe(Action action, Action<Exception> logException)
        {
            try
            {
                action();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                logException(ex);
            }
        }

        /// <summary>
        /// Holds one plan's result list across collection passes and passes each snapshot and
        /// inspection call on to its calculators. The first sortedResultsCount entries are kept
        /// sorted by RiskResult.Order and searched with binary search; sources seen for the first
        /// time are appended after that prefix until the next re-sort. A calculator that throws is
        /// recorded in failedCalculators, and the others keep running.
        /// </summary>
        internal class RiskCollector : IConfRepObjectValueInspector
        {
            internal RiskCollector(bool doNotUploadUnchangedCounters, IEnumerable<string> previousResultFiles, 
                RiskResults lastResults, IEnumerable<IRiskCalculator> calculators, string monitoringPlanId, ITraceLogger trace)
            {
                this.doNotUploadUnchangedCounters = doNotUploadUnchangedCounters;
                this.previousResultFiles = previousResultFiles;

                // With DoNotUploadUnchangedCounters the results are cloned, so lastResults stays
                // as loaded and the manager can compare it with the new document through TheSame.
                // Otherwise the loaded list is used directly and changed in place; the manager
                // makes no comparison in that case.
                if (lastResults == null)
                    this.results = new List<RiskResult>();
                else if (doNotUploadUnchangedCounters)
                    this.results = lastResults.Results.Select(i => i.Clone()).ToList();
                else
                    this.results = lastResults.Results;

                this.lastResults = lastResults;
                this.calculators = calculators;
                this.MonitoringPlanId = monitoringPlanId;
                this.trace = trace;
            }

            internal DateTime StartTime { get; private set; }
            internal DateTime SessionTime { get; set; } //CollectionTime for all new RiskResult in results;
            internal TimeSpan? RiskResultLifeTime { get; private set; }
            internal RiskResults LastResults { get { return lastResults; } }
            internal IEnumerable<string> PreviousResultsFiles { get { return previousResultFiles; } }
            internal string MonitoringPlanId { get; private set; }

            /// <summary>
            /// Sets StartTime to the current UTC time. The manager's FinishCollecting uses
            /// StartTime as the document's LastCollectionTime and in its file name, so this must
            /// run before that.
            /// </summary>
            public void Start()
            {
                this.StartTime = DateTime.UtcNow;
            }

            /// <summary>
            /// Prepares the result list for a new session: sorts it, strips entries with an empty
            /// Source (such as the placeholder FinishCollecting adds when nothing was collected),
            /// records the sorted length, and then starts the calculators.
            /// </summary>
            public void StartCollecting(DateTime sessionTime, TimeSpan? riskResultLifeTime)
            {
                this.SessionTime = sessionTime;
                this.RiskResultLifeTime = riskResultLifeTime;
                this.trace.TraceInformation($"Starting {nameof(StartCollecting)} with sessionTime {sessionTime} and resultsLifetime {riskResultLifeTime}");

                RunSafe(
                    () =>
                    {
                        this.results.Sort(RiskResult.Order);

                        // пустые источники ресурсов, если и есть, то всегда оказываются в начале
                        var i = 0;
                        // i stays 0 because each removal shifts the next entry to the front; the
                        // loop ends at the first non-empty source or when the list is empty.
                        while (i < this.results.Count && string.IsNullOrEmpty(this.results[i].Source))
                        {
                            this.results.RemoveAt(i);
                        }

                        // помечаем, где заканчиваются старые данные, чтобы не садить время на их обработку впоследствии
                        this.sortedResultsCount = this.results.Count;

                        // вызываем Start только после того, как начали сбор результатов,
                        // чтобы RiskCalculator в ходе исполнения метода Start мог удалять старые результаты через DeleteOldItems.
                        foreach (var calculator in this.calculators)
                        {
                            try
                            {
                                calculator.Start();
                            }
                            catch (Exception e)
                            {
                                this.trace.TraceWarning($"Error in {calculator.GetType()} calculator: {e.Message}");
                                this.failedCalculators.Add(calculator);
                            }

                        }
                    },
                    ex =>
                    {
                        this.trace.TraceError(ex.Message);
                    }
                );
            }

            /// <summary>
            /// Resets per-snapshot state. stoppedCalculators is cleared so every calculator
            /// inspects again, and each calculator's counters are cleared before its StartSnapshot
            /// so values from the previous source do not carry over. The clearing is outside the
            /// per-calculator try, so a throw there ends the loop for the remaining calculators.
            /// </summary>
            public void StartSnapshot(string itemName, string computerName)
            {
                RunSafe(
                    () =>
                    {
                        this.trace.TraceInformation($"Starting snapshot ({RiskResult.FormatSource(itemName, computerName)})...");

                        this.stoppedCalculators.Clear();
                        foreach (var calculator in this.calculators)
                        {
                            foreach (var counter in calculator.GetResult())
                                counter.Clear();

                            try
                            {
                                calculator.StartSnapshot(itemName, computerName);
                            }
                            catch (Exception e)
                            {
                                this.trace.TraceWarning(
                                    $"Error in {calculator.GetType()} calculator on running {RiskResult.FormatSource(itemName, computerName)} snapshot: {e.Message}");
                                this.failedCalculators.Add(calculator);
                            }
                        }
                    },
                    ex =>
                    {
                        this.trace.TraceError(ex.Message);
                    }
                );
            }

            /// <summary>
            /// Stores the calculators' counters for one source. The source is looked up only in the
            /// sorted prefix; an unknown source is appended to the tail and counted in
            /// addedSources. The entry then gets clones of the counters, stamped with SessionTime.
            /// </summary>
            public void FinishSnapshot(string itemName, string computerName)
            {
                RunSafe(
                    () =>
                    {
                        foreach (var calculator in this.calculators)
                        {
                            try
                            {
                                calculator.FinishSnapshot(itemName, computerName);
                            }
                            catch (Exception e)
                            {
                                this.trace.TraceWarning($"Error in {calculator.GetType()} calculator on finishing {RiskResult.FormatSource(itemName, computerName)} snapshot: {e.Message}");
                                this.failedCalculators.Add(calculator);
                            }
                        }

                        var formatSource = RiskResult.FormatSource(itemName, computerName);
                        var result = new RiskResult { Source = formatSource };
                        // The search covers only indices 0 to sortedResultsCount - 1, because
                        // entries appended during this session lie unsorted beyond that range.
                        var index = this.results.BinarySearch(0, this.sortedResultsCount, result, RiskResult.Order);
                        if (index < 0)
                        {
                            this.results.Add(result);
                            this.addedSources++;
                            this.trace.TraceInformation($"Created {formatSource} source result");
                        }
                        else
                        {
                            result = this.results[index];
                        }

                        // Clones are stored because StartSnapshot clears the calculators' live
                        // counters before the next source.
                        result.Counters = this.GetCounters()
                            .Select(i => i.Clone())
                            .ToArray();
                        result.CollectionTime = this.SessionTime;
                    },
                    ex =>
                    {
                        this.trace.TraceError(ex.Message);
                    }
                );
            }

            /// <summary>
            /// Returns true, meaning no calculator needs more values, only when every calculator
            /// was already stopped before this call or there are none. A calculator that stops
            /// during this call still gives false now and true on the next call. Example: with four
            /// calculators, three stopped and the fourth returning true here, the result is false
            /// now and true on the next value.
            /// </summary>
            public bool Inspect(IConfRepObjectValue2 confRepObjectValue)
            {
                bool stopInspecting = true;

                RunSafe(
                    () =>
                    {
                        foreach (var calculator in this.calculators
                            .Where(i => !this.stoppedCalculators.Contains(i)))
                        {
                            stopInspecting = false;
                            try
                            {
                                if (calculator.Inspect(confRepObjectValue))
                                    this.stoppedCalculators.Add(calculator);
                            }
                            catch (Exception e)
                            {
                                this.trace.TraceWarning($"Error in {calculator.GetType()} calculator on processing {confRepObjectValue.ConfRepObject.ObjectPath}: {e.Message}");
                                this.failedCalculators.Add(calculator);
                            }
                        }
                    },
                    ex =>
                    {
                        this.trace.TraceError(ex.Message);
                    }
                );

                return stopInspecting;
            }

            public void Finish()
            {
            }

            /// <summary>
            /// Removes every result whose Source starts with the text FormatSource gives for the
            /// item and an empty computer name. The list is re-sorted and sortedResultsCount reset
            /// only when something was removed, because removals shift entries and the old boundary
            /// no longer marks the sorted part.
            /// </summary>
            public void DeleteOldItems(IEnumerable<string> deletedItems)
            {
                RunSafe(
                    () =>
                    {
                        var resultsCountBeforeDelete = this.results.Count;
                        foreach (var source in deletedItems)
                        {
                            var prefix = RiskResult.FormatSource(source, string.Empty);
                            this.results.RemoveAll(i =>
                            {
                                if (i.Source.StartsWith(prefix))
                                {
                                    this.trace.TraceInformation($"Deleting from results {i.Source} collected in {i.CollectionTime}.");
                                    return true;
                                }
                                return false;
                            });
                        }

                        if (resultsCountBeforeDelete != this.results.Count)
                        {
                            this.results.Sort(RiskResult.Order);
                            this.sortedResultsCount = this.results.Count;
                        }
                    },
                    ex =>
                    {
                        this.trace.TraceError(ex.Message);
                    }
                );
            }

            /// <summary>
            /// Ends a pass in three steps: finishes each calculator, then removes the sources named
            /// in deletedSources and, when a lifetime is set, entries from earlier sessions older
            /// than that lifetime, and then re-sorts if new sources were appended. An empty list
            /// gets one placeholder with an empty Source, so the returned list always has at least
            /// one entry. The internal list itself is returned.
            /// </summary>
            public List<RiskResult> FinishCollecting(IEnumerable<(string itemName, string computerName)> deletedSources)
            {
                RunSafe(
                    () =>
                    {
                        foreach (var calculator in this.calculators)
                        {
                            try
                            {
                                calculator.Finish();
                            }
                            catch (Exception e)
                            {
                                this.trace.TraceWarning($"Error in {calculator.GetType()} calculator on finishing collection: {e.Message}");
                                this.failedCalculators.Add(calculator);
                            }
                        }
                    },
                    e =>
                    {
                        this.trace.TraceError(e.Message);
                    }
                );

                RunSafe(
                    () =>
                    {
                        foreach (var source in deletedSources)
                        {
                            var formatedSource = RiskResult.FormatSource(source.itemName, source.computerName);
                            // ищем в отсортированной части ресурс с датой нужной сессии
                            var exemplar = new RiskResult { Source = formatedSource };
                            var index = this.results.BinarySearch(0, this.sortedResultsCount, exemplar, RiskResult.Order);
                            if (index >= 0)
                            {
                                // есть ресурс в этой сессии
                                var previousResult = this.results[index];
                                this.trace.TraceInformation($"Deleting {formatedSource} (it was collected in {previousResult.CollectionTime}).");
                                this.results.RemoveAt(index);

                                // дополнительно следим за индексом
                                this.sortedResultsCount--;

                                // Entries right after the match that order equal to it belong to
                                // the same source and are removed too, with sortedResultsCount
                                // kept in step.
                                while (index < this.results.Count())
                                {
                                    if (RiskResult.Order.Compare(this.results[index], previousResult) != 0)
                                        break;

                                    this.results.RemoveAt(index);

                                    // дополнительно следим за индексом...
                                    this.sortedResultsCount--;
                                }
                            }
                            else
                            {
                                this.trace.TraceWarning($"There is no results found for removed source '{formatedSource}'.");
                            }
                        }

                        // удаляем записи тех результатов, что исчезают в данной сессии, но собирались в более раннее время
                        if (this.RiskResultLifeTime != null)
                        {
                            var now = DateTime.UtcNow;
                            // Example: with a 7-day lifetime, an entry not refreshed this session
                            // and collected 10 days ago is removed, while one collected 3 days ago
                            // stays. Entries stamped with the current SessionTime are never
                            // purged.
                            this.results.RemoveAll(i =>
                            {
                                if (i.CollectionTime != this.SessionTime)
                                {
                                    var ageOfPrevResult = now - i.CollectionTime;
                                    if (ageOfPrevResult > this.RiskResultLifeTime)
                                    {
                                        this.trace.TraceWarning($"Deleting old result for {i.Source} " +
                                                                $"(if the last for {this.RiskResultLifeTime} it is collected in {i.CollectionTime})");
                                        this.sortedResultsCount--;
                                        return true;
                                    }
                                }
                                return false;
                            });
                        }

                        // если обнаружены новые ресурсы, то пересортировываем
                        if (this.doNotUploadUnchangedCounters)
                        {
                            // The list is re-sorted here only with DoNotUploadUnchangedCounters;
                            // otherwise the next StartCollecting sorts it. addedSources is not
                            // reset, so once any source has been appended, every later call
                            // re-sorts.
                            if (this.addedSources > 0)
                            {
                                this.results.Sort(RiskResult.Order);
                                this.sortedResultsCount = this.results.Count();
                            }
                        }
                    },
                    e =>
                    {
                        this.trace.TraceError(e.Message);
                    }
                );

                if (this.results.Count() == 0)
                {
                    this.trace.TraceWarning("There is no results. Add empty result.");
                    this.results.Add(new RiskResult { Source = string.Empty, Counters = this.GetCounters().ToArray(), CollectionTime = this.SessionTime });
                }

                return this.results;
            }

            public bool IsThereAnyFail()
            {
                return this.failedCalculators.Count() > 0;
            }

            public void ClearFails()
            {
                this.failedCalculators.Clear();
            }

            /// <summary>
            /// возвращает только новые результаты
            /// </summary>
            private IEnumerable<RiskCounter> GetCounters()
            {
                // Lazy: each calculator's live counter objects get SessionTime written only as the
                // sequence is enumerated, as happens in FinishSnapshot and for the empty
                // placeholder.
                foreach (var calculator in this.calculators)
                {
                    foreach (var counter in calculator.GetResult())
                    {
                        counter.CollectionTime = this.SessionTime;
                        yield return counter;
                    }
                }
            }

            private readonly RiskResults lastResults;
            private readonly IEnumerable<IRiskCalculator> calculators;

            private readonly List<RiskResult> results;
            /// <summary>
            /// Calculators that reported being done for the current snapshot; StartSnapshot clears
            /// this set.
            /// </summary>
            private readonly HashSet<IRiskCalculator> stoppedCalculators = new HashSet<IRiskCalculator>();
            /// <summary>
            /// Calculators that threw at any stage since the last ClearFails; because it is a set,
            /// each calculator is counted once.
            /// </summary>
            private readonly HashSet<IRiskCalculator> failedCalculators = new HashSet<IRiskCalculator>();

            /// <summary>
            /// Length of the sorted prefix of results that binary searches use; entries past it
            /// were appended since the last sort.
            /// </summary>
            private int sortedResultsCount;
            /// <summary>
            /// Number of sources appended by FinishSnapshot; nothing here resets it.
            /// </summary>
            private int addedSources;
            private bool doNotUploadUnchangedCounters;
            
            private readonly ITraceLogger trace;
            private readonly IEnumerable<string> previousResultFiles;
        }

        private readonly RiskAssessmentSettings settings;

        /// <summary>
        /// Holds at most one collector per monitoring plan, since creation checks FindCollector
        /// first under this list's lock.
        /// </summary>
        private readonly List<RiskCollector> riskResultsCollectors = new List<RiskCollector>();

        // список коллекторов результатов с неудачной загрузкой
        private readonly List<RiskResultsKeeper> resultsToUpload = new List<RiskResultsKeeper>();
        /// <summary>
        /// Per-plan keepers reused between non-final FinishCollecting calls when intermediate
        /// uploads are on; a plan's keeper is removed at StartCollecting and at the final pass.
        /// </summary>
        private readonly List<RiskResultsKeeper> intermediateResults = new List<RiskResultsKeeper>();

        private readonly ITraceLogger trace;
        private readonly IHealthLogger globalLogger;

        /// <summary>
        /// Set to null once disposed on cancellation; ScheduleUpload checks for the null under
        /// uploadTimerLocker.
        /// </summary>
        private Timer uploadTimer;
        /// <summary>
        /// 1 while a timer tick is running and 0 otherwise, switched with Interlocked.
        /// </summary>
        private int uploadOperationLocked;

        private bool allowUpload = true;
        /// <summary>
        /// Optional; while it is null, the timer never stops for cancellation.
        /// </summary>
        private ICancellationToken cancellationToken = null;
        private readonly object uploadTimerLocker = new object();
    }
}
