/*
 * Carries out the per-container synchronization. The Zero session of server session files is
 * compared with the Database session, which tracks what has been imported into the audit database,
 * and the differences are pushed into the database when a quorum rule says so. Long-term sessions
 * are created from the Zero session, uploaded to remote storage, and expired or orphaned sessions
 * and containers are deleted. Long-running steps become actions handed to the task scheduler with
 * a context that names the session, container and location, and the uploading counter and
 * using-files lists keep uploads and deletions of the same session apart. Shared helpers report
 * failures as health-logger errors or warnings and clear the status on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Ellavan.WSA.Common;
using SCMLib.RiskAssessment;
using SCMLib.ServerSessions;
using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.Common.ContextTaskExecutor;
using SCMLib.StateInTime.Library.Common.Storage;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.SessionProvider;
using SCMLib.StaticReports;
using SCMLib.StaticReports.DataBase;
using SCMLib.StaticReports.DataBase.ConfRep.Provider;

namespace SCMLib.StateInTime.ProviderManager
{
    using Properties;

    public partial class StateInTimeProviderManager
    {
        #region Configuration processing methods

        #region Configuration operations handling

        /// <summary>
        /// Makes the trace logger available through the thread's named data slot, ignoring any
        /// failure. Each container runs three steps, each under its own status, so a failure in one
        /// step or one container doesn't stop the others.
        /// </summary>
        private void SynchronizeActiveContainers(IEnumerable<IContainerConfiguration> configuration)
        {
            try
            {
                Thread.SetData(Thread.GetNamedDataSlot(LoggerConstants.TraceLoggerName), _trace);
            }
            catch
            { }

            foreach (IContainerConfiguration container in configuration)
            {
                IContainerConfiguration currentContainer = container;

                ExecuteWithStatus(() => SynchronizeZeroSession(currentContainer), StatusComponent.SitManagerSynchronizeZeroSession, currentContainer.Id.ToString());

                ExecuteWithStatus(() => UploadReadySessions(currentContainer), StatusComponent.SitManagerUploadSessionsToLts, currentContainer.Id.ToString());

                ExecuteWithStatus(() => DeleteExpiredSessions(currentContainer), StatusComponent.SitManagerDeleteExpiredSessions, currentContainer.Id.ToString());

            }
        }

        /// <summary>
        /// Server sessions of the Zero session that are not being deleted are split into obsolete
        /// ones (outdated, expired or out of scope) and the remaining live ones. Obsolete ones are
        /// scheduled for deletion only while no Zero deletion runs and neither other list uses
        /// them; the live ones drive the database sync and long-term session creation while the
        /// matching lists are empty.
        /// </summary>
        private void SynchronizeZeroSession(IContainerConfiguration container)
        {
            ISitSessionProvider prevTempStorageDatabaseSession = GetZeroSession(container.Id.ToString());
            ISitSessionProvider currentTempStorageDatabaseSession = GetDatabaseSession(container.Id.ToString());
            GetLocalContainerProviderWithoutWellKnownSessions(container.Id.ToString());

            var serverProviders = _zeroSessionUsingFiles.GetUsingFiles(container.Id.ToString()).ToList();
            var sitsServerProviders = _ltsSessionUsingFiles.GetUsingFiles(container.Id.ToString()).ToList();
            var ltsServerProviders = _databaseSessionUsingFiles.GetUsingFiles(container.Id.ToString()).ToList();

            // Leaves out providers whose deletion from the Zero session is in progress, comparing
            // with the providers' own equality.
            List<IServerSessionProvider> deletedServerSessions = prevTempStorageDatabaseSession.GetServerSessionProviders().Except(serverProviders).ToList();
            var zeroFromTempServerSessions = GetObsoleteServerSessions(deletedServerSessions, container).ToList();
            var touchedDeletedServerSessions = deletedServerSessions.Except(zeroFromTempServerSessions).ToList();

            // A Zero deletion already in progress for this container blocks scheduling another
            // one.
            if (serverProviders.Count() <= 0)
            {
                var obsoleteDatabaseServerSessions =
                    zeroFromTempServerSessions
                    .Where(x => !sitsServerProviders.Contains(x, _serverSessionComparer))
                    .Where(x => !ltsServerProviders.Contains(x, _serverSessionComparer))
                    .ToList();

                if (obsoleteDatabaseServerSessions.Count() > 0)
                {
                    ScheduleServerSessionsDeletion(obsoleteDatabaseServerSessions, prevTempStorageDatabaseSession, container.Id.ToString());
                }
            }

            if (ltsServerProviders.Count() <= 0)
            {
                SynchronizeDatabaseSession(touchedDeletedServerSessions, currentTempStorageDatabaseSession, container);
            }

            if (sitsServerProviders.Count() <= 0)
            {
                CreateLtsSessionIfRequired(touchedDeletedServerSessions, prevTempStorageDatabaseSession, container);
            }
        }


        /// <summary>
        /// Union of the three obsolete rules, with duplicates removed by the providers' own
        /// equality.
        /// </summary>
        private IEnumerable<IServerSessionProvider> GetObsoleteServerSessions(IEnumerable<IServerSessionProvider> zeroSessionProviders, IContainerConfiguration container)
        {
            return GetOutdatedServerSessions(zeroSessionProviders).Concat(GetExpiredServerSessions(zeroSessionProviders, container)).Concat(GetOutOfScopeServerSessions(zeroSessionProviders, container)).Distinct();
        }

        /// <summary>
        /// Groups by item and server name and keeps, per group, the first provider with the latest
        /// end time; every other provider is returned. Example: a group with end times 1, 3 and 3
        /// returns the provider ending at 1 and the second one ending at 3.
        /// </summary>
        private IEnumerable<IServerSessionProvider> GetOutdatedServerSessions(IEnumerable<IServerSessionProvider> zeroSessionProviders)
        {
            var result = new List<IServerSessionProvider>();
            foreach (var grouping in zeroSessionProviders.GroupBy(x => new KeyValuePair<string, string>(x.ItemName, x.ServerName)))
            {
                var maxSessionEndTime = grouping.Max(x => x.SessionEndTime);
                var executed = false;
                foreach (var item in grouping)
                {
                    if (!executed && item.SessionEndTime == maxSessionEndTime)
                    {
                        executed = true;
                        continue;
                    }

                    result.Add(item);
                }
            }
            return result;
        }

        private IEnumerable<IServerSessionProvider> GetExpiredServerSessions(IEnumerable<IServerSessionProvider> zeroSessionProviders, IContainerConfiguration container)
        {
            return zeroSessionProviders.Where(x => IsServerSessionExpired(x, container));
        }

        /// <summary>
        /// Expired once at least ServerLifetime lies between the server session's end time and the
        /// current UTC time.
        /// </summary>
        private bool IsServerSessionExpired(IServerSessionProvider serverSession, IContainerConfiguration container)
        {
            return DateTime.Now.ToUniversalTime() - serverSession.SessionEndTime >= container.StateInTime.ZeroSession.ServerLifetime;
        }

        /// <summary>
        /// Out of scope when no configured scope has the same formatted item display name, compared
        /// ignoring case; with no scopes at all, every provider is out of scope.
        /// </summary>
        private IEnumerable<IServerSessionProvider> GetOutOfScopeServerSessions(IEnumerable<IServerSessionProvider> zeroSessionProviders, IContainerConfiguration container)
        {
            return zeroSessionProviders.Where(o => !container.Scopes.Any(s => IsServerSessionInScope(o, s)));
        }

        private bool IsServerSessionInScope(IServerSessionProvider serverSession, IScopeCommonSettings scope)
        {
            return FactoriesAndHelpers.FormatItemDatabaseDisplayName(serverSession.ItemName, serverSession.ItemType).Equals(FactoriesAndHelpers.FormatItemDatabaseDisplayName(scope.Name, scope.Type), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes the providers one by one with a log line before and after each; an exception
        /// stops the loop and leaves the later providers in the session.
        /// </summary>
        private void DeleteServerSessions(IEnumerable<IServerSessionProvider> serverSessionProviders, ISitSessionProvider currentTempDatabaseSession)
        {
            try
            {
                Thread.SetData(Thread.GetNamedDataSlot(LoggerConstants.TraceLoggerName), _trace);
            }
            catch { }

            foreach (IServerSessionProvider x in serverSessionProviders)
            {
                WriteInformation(string.Format(Resources.TempStorageNotifyAboutDeletingStorageSessionProviderMessage, x));
                currentTempDatabaseSession.DeleteServerSession(x);
                WriteInformation(string.Format(Resources.TempStorageServerSessionHasBeenDeleted, x));
            }
        }

        /// <summary>
        /// Skips when the database isn't available. Missing providers are live Zero providers with
        /// no exact match in the Database session, and excess providers are Database session
        /// entries with no exact match among the live ones; an upload is scheduled only when
        /// IsDatabaseUpdateRequired agrees.
        /// </summary>
        private void SynchronizeDatabaseSession(IEnumerable<IServerSessionProvider> prevTempDbServerSessionProviders, ISitSessionProvider currentTempDatabaseSession, IContainerConfiguration container)
        {
            if (!IsDatabaseAvailable(container))
            {
                return;
            }
            var currentTempDatabaseServerSessionProviders = currentTempDatabaseSession.GetServerSessionProviders();

            var noNewSessionsInCurrentTempDatabaseSession = GetMissingProviders(prevTempDbServerSessionProviders, currentTempDatabaseServerSessionProviders).ToList();
            var existingConflictSessionProviders = GetExcessProviders(prevTempDbServerSessionProviders, currentTempDatabaseServerSessionProviders).ToList();

            if (!IsDatabaseUpdateRequired(noNewSessionsInCurrentTempDatabaseSession, existingConflictSessionProviders, container))
            {
                return;
            }

            // The sync time is the latest end time among the missing providers, or the current UTC
            // time when there are only excess providers. Example: missing providers ending at
            // 10:00 and 10:05 give 10:05.
            ScheduleZeroSessionUpload(noNewSessionsInCurrentTempDatabaseSession.Any() ? noNewSessionsInCurrentTempDatabaseSession.Max(x => x.SessionEndTime) : DateTime.Now.ToUniversalTime(), prevTempDbServerSessionProviders, noNewSessionsInCurrentTempDatabaseSession, existingConflictSessionProviders, container, currentTempDatabaseSession);
        }

        /// <summary>
        /// The incremental update comes first: the third list is imported and added to the session,
        /// and the second list is removed from it. A DatabaseIdExceededException switches to a full
        /// update that imports the first list against everything the session holds, followed by a
        /// re-upload of all session providers. Risk data is collected only while the license flag
        /// is set.
        /// </summary>
        private void UploadZeroSessionToDatabase(DateTime syncDateTime, IEnumerable<IServerSessionProvider> currentTempDatabaseServerSessionProviders, IEnumerable<IServerSessionProvider> deletedServerSessionProviders, IEnumerable<IServerSessionProvider> addedServerSessionProviders, IContainerConfiguration container, ISitSessionProvider prevTempStorageDatabaseSession)
        {
            using (IBulkInitiator bulkInitiator = _bulkStateManagerProvider.GetBulkInitiator(container.Reporting))
            {
                RiskAssessmentManager riskManager = null;
                if (_isRiskAssessmentLicensed)
                {
                    riskManager = _riskAssessmentManager;
                }

                var incementalUpdateError = false;

                try
                {
                    WriteInformation($"Starting to collect risk assessment data for the '{container.Id}'.");
                    riskManager?.StartCollecting(syncDateTime, container.StateInTime.ZeroSession.ServerLifetime, container.Id.ToString());

                    //Incremental Update
                    UploadServerSessionsByParts(syncDateTime, deletedServerSessionProviders, addedServerSessionProviders, container, prevTempStorageDatabaseSession, bulkInitiator, riskManager, true);

                    WriteInformation($"Finished to collect risk assessment data for the '{container.Id}'.");
                    // The pairs passed on are the item display name and server of third-list
                    // providers that have no same-named provider in the second list.
                    riskManager?.FinishCollecting(container.Id.ToString(), addedServerSessionProviders.Except(deletedServerSessionProviders, _serverSessionNameComparer).Select(x => (FactoriesAndHelpers.FormatItemDatabaseDisplayName(x.ItemName, x.ItemType), x.ServerName)), true);
                }
                catch (DatabaseIdExceededException ex)
                {
                    WriteInformation($"An error occurred during incremental update of the database: {ex}");
                    incementalUpdateError = true;
                }

                // Only DatabaseIdExceededException leads to the full update; any other exception
                // from the incremental step leaves to the status wrapper.
                if (incementalUpdateError)
                {
                    WriteInformation($"Trying again to perform full update of the database for the {container.Id}");

                    //Collecting High Risk Data
                    riskManager?.StartCollecting(syncDateTime, container.StateInTime.ZeroSession.ServerLifetime, container.Id.ToString());

                    //Full Update
                    UploadServerSessionsByParts(syncDateTime, currentTempDatabaseServerSessionProviders, prevTempStorageDatabaseSession.GetServerSessionProviders(), container, prevTempStorageDatabaseSession, bulkInitiator, riskManager, false);

                    riskManager?.FinishCollecting(container.Id.ToString(), addedServerSessionProviders.Except(deletedServerSessionProviders, _serverSessionNameComparer).Select(x => (FactoriesAndHelpers.FormatItemDatabaseDisplayName(x.ItemName, x.ItemType), x.ServerName)), true);

                    //ReUpload
                    ReuploadSession(syncDateTime, container, prevTempStorageDatabaseSession, bulkInitiator, riskManager);

                    WriteInformation($"The full update of the database has finished for the '{container.Id}'");
                }

            }
        }

        /// <summary>
        /// Splits the first list into parts of at most UploadLimit providers, ordered by the end
        /// time of the matching item and server in the session, unmatched ones first as
        /// DateTime.MinValue. Each part is sent together with the second-list providers of the same
        /// names. Example: 5 providers and a limit of 2 give parts of 2, 2 and 1.
        /// </summary>
        private void UploadServerSessionsByParts(DateTime syncDateTime, IEnumerable<IServerSessionProvider> currentTempDatabaseServerSessionProviders, IEnumerable<IServerSessionProvider> prevTempDatabaseServerSessionProviders, IContainerConfiguration container, ISitSessionProvider prevTempStorageDatabaseSession, IBulkInitiator bulkInitiator, RiskAssessmentManager riskManager, bool isIncremental)
        {
            int serversOffset = 0;
            int serversLimit = container.StateInTime.ZeroSession.UploadLimit;

            bool isFirstStep = true;

            var databaseServerSessionProviders = prevTempStorageDatabaseSession.GetServerSessionProviders();
            List<IServerSessionProvider> orderedServerSessionProviders = currentTempDatabaseServerSessionProviders
                .OrderBy(x => databaseServerSessionProviders.FirstOrDefault(y => AreProvidersEqual(x, y))?.SessionEndTime ?? DateTime.MinValue)
                .ToList();

            // isFirstStep forces one iteration even when the first list is empty, so removals, the
            // incremental-update setup and the old-item deletion still happen.
            while (serversOffset < orderedServerSessionProviders.Count || isFirstStep)
            {
                List<IServerSessionProvider> partServerProviders = orderedServerSessionProviders
                    .Skip(serversOffset).Take(Math.Min(serversLimit,
                        orderedServerSessionProviders.Count -
                        serversOffset)).ToList();

                List<IServerSessionProvider> uploadProviders =
                    prevTempDatabaseServerSessionProviders.Where(x => partServerProviders.Any(y => AreProvidersEqual(x, y))).ToList();

                // The first part also carries the second-list providers that have no same-named
                // entry anywhere in the first list, so they are removed once rather than once per
                // part.
                if (isFirstStep)
                {
                    var delMsp = prevTempDatabaseServerSessionProviders
                        .Where(x => !orderedServerSessionProviders.Any(y => AreProvidersEqual(x, y)));

                    uploadProviders = uploadProviders.Concat(delMsp).ToList();
                }

                UploadServerSessionsPart(syncDateTime, partServerProviders, uploadProviders, container, prevTempStorageDatabaseSession, bulkInitiator, riskManager, isIncremental);

                // After the first part, the database is set up for the zero-session incremental
                // update at the sync time, and DeleteOldItems gets the display names of all
                // configured scopes; the items it reports as deleted are passed to the risk
                // manager.
                if (isFirstStep)
                {
                    using (IBulkDataManager databaseManager = FactoriesAndHelpers.GetBulkDataManager(container, _trace, null, false))
                    {
                        databaseManager.InitializeZeroSessionIncrementalUpdate(syncDateTime);

                        IEnumerable<string> deletedItems = databaseManager.DeleteOldItems(container.Scopes.Select(o => FactoriesAndHelpers.FormatItemDatabaseDisplayName(o.Name, o.Type)).ToArray());

                        if (riskManager != null)
                        {
                            riskManager.DeleteOldItems(container.Id.ToString(), deletedItems);
                        }
                    }

                    isFirstStep = false;
                }

                riskManager?.FinishCollecting(container.Id.ToString(), uploadProviders.Select(x => (FactoriesAndHelpers.FormatItemDatabaseDisplayName(x.ItemName, x.ItemType), x.ServerName)), false);

                // Advances by the real part size, which is at most UploadLimit.
                serversOffset += partServerProviders.Count;
            }
        }

        /// <summary>
        /// Logs every item and server pair involved, imports the records of the first list into the
        /// database, then adds the first list to the session and removes the second. The session
        /// changes only after a successful import, so a failed part leaves it as it was and the
        /// next pass finds the same differences.
        /// </summary>
        private void UploadServerSessionsPart(DateTime syncDateTime, IEnumerable<IServerSessionProvider> addedServerSessionProviders, IEnumerable<IServerSessionProvider> deletedServerSessionProviders, IContainerConfiguration container, ISitSessionProvider prevTempStorageDatabaseSession, IBulkInitiator bulkInitiator, RiskAssessmentManager riskManager, bool isIncremental)
        {
            var itemNames = GetItemNames(addedServerSessionProviders, deletedServerSessionProviders);
            itemNames.SelectMany(x => x.Value.Select(y => new KeyValuePair<string, string>(x.Key, y))).ToList()
                .ForEach(o => WriteInformation(Resources.TempStorageNotifyAboutStartMergingSitSessionToDatabaseMessage + container.Id + Resources.WordParameter
                    + Resources.WordItem + o.Key + Resources.WordServer + o.Value + Resources.WordParameterEnd));

            bool isIncrementalUpdate = true;
            bool dynamicMoveActivityRecords = true;

            IConfRepObjectValueProvider provider = FactoriesAndHelpers.GetProvider(
                isIncrementalUpdate, dynamicMoveActivityRecords, syncDateTime, container.Id, addedServerSessionProviders, riskManager?.GetCollector(syncDateTime, container.Id.ToString()));

            using (IConfRepObjectValueImporter importer = FactoriesAndHelpers.GetIncrementalUpdateImporter(syncDateTime, itemNames, container, _trace, _cancellationToken, bulkInitiator, isIncremental))
            {
                FactoriesAndHelpers.ImportSession(importer, provider, container);
            }

            foreach (IServerSessionProvider newProvider in addedServerSessionProviders)
            {
                prevTempStorageDatabaseSession.AddServerSession(newProvider);
            }

            foreach (IServerSessionProvider newProvider in deletedServerSessionProviders)
            {
                prevTempStorageDatabaseSession.DeleteServerSession(newProvider);
            }

            WriteInformation(Resources.TempStorageNotifyAboutMergeResult + container.Id + Resources.WordSessionEnd);
        }

        /// <summary>
        /// Imports the records of every provider now in the session through the re-upload importer,
        /// limited by UploadLimit; it runs only after a full update.
        /// </summary>
        private void ReuploadSession(DateTime syncDateTime, IContainerConfiguration container, ISitSessionProvider prevTempStorageDatabaseSession, IBulkInitiator bulkInitiator, RiskAssessmentManager riskManager)
        {
            WriteInformation($"Starting to re-upload of the lost and conflicting session into the Audit Database for the '{container.Id}'");
            bool reUploadOnly = true;
            bool dynamicMoveActivityRecords = true;

            IConfRepObjectValueProvider provider = FactoriesAndHelpers.GetProvider(
                reUploadOnly, dynamicMoveActivityRecords, syncDateTime, container.Id, prevTempStorageDatabaseSession.GetServerSessionProviders(), riskManager?.GetCollector(syncDateTime, container.Id.ToString()));

            using (IConfRepObjectValueImporter importer = FactoriesAndHelpers.GetIncrementalReuploadImporter(container.StateInTime.ZeroSession.UploadLimit, container, bulkInitiator, _trace, _cancellationToken))
            {
                FactoriesAndHelpers.ImportSession(importer, provider, container);
            }

            WriteInformation($"Re-upload of the lost and conflicting session has finished for the '{container.Id}'");
        }

        /// <summary>
        /// Maps each item display name to its distinct server names across both lists. Example:
        /// first list (A, s1), (A, s2) and second list (A, s1) give A with s1 and s2.
        /// </summary>
        private IDictionary<string, IEnumerable<string>> GetItemNames(IEnumerable<IServerSessionProvider> addedProviders, IEnumerable<IServerSessionProvider> deletedServerSessionProviders)
        {
            Dictionary<string, IList<string>> itemNames = new Dictionary<string, IList<string>>();
            foreach (IServerSessionProvider provider in addedProviders.Concat(deletedServerSessionProviders))
            {
                string itemName = FactoriesAndHelpers.FormatItemDatabaseDisplayName(provider.ItemName, provider.ItemType);
                if (!itemNames.ContainsKey(itemName))
                {
                    itemNames.Add(itemName, new List<string>());
                }
                if (!itemNames[itemName].Contains(provider.ServerName))
                {
                    itemNames[itemName].Add(provider.ServerName);
                }
            }

            return itemNames.ToDictionary(o => o.Key, o => o.Value.AsEnumerable());
        }

        /// <summary>
        /// Providers of the first list with no exact match (end time, item, server and container)
        /// in the second list.
        /// </summary>
        private IEnumerable<IServerSessionProvider> GetMissingProviders(IEnumerable<IServerSessionProvider> zeroSessionProviders, IEnumerable<IServerSessionProvider> databaseSessionProviders)
        {
            return zeroSessionProviders.Where(o => !databaseSessionProviders.Contains(o, _serverSessionComparer));
        }

        /// <summary>
        /// Providers of the second list with no exact match in the first; the arguments are used in
        /// the opposite roles from GetMissingProviders.
        /// </summary>
        private IEnumerable<IServerSessionProvider> GetExcessProviders(IEnumerable<IServerSessionProvider> mspSessionProviders, IEnumerable<IServerSessionProvider> prevTempStorageDatabaseServerSessionProviders)
        {
            return prevTempStorageDatabaseServerSessionProviders.Where(o => !mspSessionProviders.Contains(o, _serverSessionComparer));
        }

        /// <summary>
        /// Checks run in order, the first match wins, and each logs its reason: a new item and
        /// server pair old enough for the initial quorum, a replacement old enough for the duration
        /// quorum, enough missing providers for the count quorum, or an excess provider with no
        /// replacement. With both lists empty, nothing is done.
        /// </summary>
        private bool IsDatabaseUpdateRequired(IEnumerable<IServerSessionProvider> noZeroSessionServerProviders, IEnumerable<IServerSessionProvider> deletedStorageDbServerProviders, IContainerConfiguration container)
        {
            if (!noZeroSessionServerProviders.Any() && !deletedStorageDbServerProviders.Any())
            {
                return false;
            }

            if (HasInitialUploadQuorum(noZeroSessionServerProviders, deletedStorageDbServerProviders, container))
            {
                WriteInformation(Resources.CleanupOlderThanAndIdenticalBy);
                return true;
            }

            if (HasUploadDurationQuorum(noZeroSessionServerProviders, deletedStorageDbServerProviders, container))
            {
                WriteInformation(Resources.CleanupExpiredBy);
                return true;
            }

            if (HasUploadQuorum(noZeroSessionServerProviders, container))
            {
                WriteInformation(Resources.CleanupHasUploadQuorumBy);
                return true;
            }

            if (HasConflicts(noZeroSessionServerProviders, deletedStorageDbServerProviders))
            {
                WriteInformation(Resources.CleanupConflictsFoundForBy);
                return true;
            }

            return false;
        }

        /// <summary>
        /// New pairs are missing providers with no excess provider of the same item and server, so
        /// the database holds nothing for them under any end time.
        /// </summary>
        private bool HasInitialUploadQuorum(IEnumerable<IServerSessionProvider> noZeroSessionServerProviders, IEnumerable<IServerSessionProvider> deletedStorageDbServerProviders, IContainerConfiguration container)
        {
            return noZeroSessionServerProviders.Where(o => !deletedStorageDbServerProviders.Any(i => AreProvidersEqual(o, i))).Any(x => IsInitialUploadDurationQuorumReached(x, container));
        }

        /// <summary>
        /// Replacements are missing providers that have an excess provider of the same item and
        /// server.
        /// </summary>
        private bool HasUploadDurationQuorum(IEnumerable<IServerSessionProvider> noZeroSessionServerProviders, IEnumerable<IServerSessionProvider> deletedStorageDbServerProviders, IContainerConfiguration container)
        {
            return noZeroSessionServerProviders.Where(o => deletedStorageDbServerProviders.Any(i => AreProvidersEqual(o, i)))
                                                .Any(x => IsUploadDurationQuorumReached(x, container));
        }

        /// <summary>
        /// Example: with UploadQuorum 10, ten or more missing providers trigger an update, whatever
        /// their age.
        /// </summary>
        private bool HasUploadQuorum(IEnumerable<IServerSessionProvider> noZeroSessionServerProviders, IContainerConfiguration container)
        {
            return noZeroSessionServerProviders.Count() >= container.StateInTime.ZeroSession.UploadQuorum;
        }

        /// <summary>
        /// An excess provider whose item and server have no replacement among the missing ones
        /// means the database holds data the Zero session no longer backs.
        /// </summary>
        private bool HasConflicts(IEnumerable<IServerSessionProvider> noZeroSessionServerProviders, IEnumerable<IServerSessionProvider> deletedStorageDbServerProviders)
        {
            return deletedStorageDbServerProviders.Any(x => !noZeroSessionServerProviders.Any(o => AreProvidersEqual(x, o)));
        }

        /// <summary>
        /// Both duration quorums compare the current UTC time minus the server session's end time
        /// with a configured span; reaching it exactly counts.
        /// </summary>
        private bool IsUploadDurationQuorumReached(IServerSessionProvider serverSession, IContainerConfiguration container)
        {
            return DateTime.Now.ToUniversalTime() - serverSession.SessionEndTime >= container.StateInTime.ZeroSession.UploadDurationQuorum;
        }

        private bool IsInitialUploadDurationQuorumReached(IServerSessionProvider serverSession, IContainerConfiguration container)
        {
            return DateTime.Now.ToUniversalTime() - serverSession.SessionEndTime >= container.StateInTime.ZeroSession.InitialUploadDurationQuorum;
        }

        /// <summary>
        /// Skips when there are no live providers. A long-term session is due once more than
        /// CreationPeriod has passed since the Zero session's CreationTime; the time taken here
        /// becomes the new session's name and creation time.
        /// </summary>
        private void CreateLtsSessionIfRequired(IEnumerable<IServerSessionProvider> ltsDbServerSessionProviders, ISitSessionProvider sitSessionProvider, IContainerConfiguration container)
        {
            if (ltsDbServerSessionProviders.Count() <= 0)
            {
                return;
            }

            if (!IsLtsSessionCreationRequired(GetLastLtsSessionCreationTime(sitSessionProvider), container))
            {
                return;
            }

            DateTime creationTime = DateTime.Now.ToUniversalTime();
            ScheduleLtsSessionCreation(creationTime, ltsDbServerSessionProviders, sitSessionProvider, container);
        }

        /// <summary>
        /// Adds every provider to the local session named after the creation time, marks it Ready
        /// so UploadReadySessions picks it up, and stores the creation time on the Zero session,
        /// which restarts the CreationPeriod wait.
        /// </summary>
        private void CreateLtsSession(DateTime creationTime, IEnumerable<IServerSessionProvider> serverSessionProviders, ISitSessionProvider sitSessionProvider, IContainerConfiguration container)
        {
            var newSitSessionProvider = GetLocalSession(container.Id.ToString(), creationTime);

            WriteInformation("Populating Database Session for '" + container.Id + "'.");

            foreach (IServerSessionProvider x in serverSessionProviders)
            {
                newSitSessionProvider.AddServerSession(x);
            }
            newSitSessionProvider.State = StateInTimeSessionState.Ready;
            newSitSessionProvider.CreationTime = creationTime;

            SetLastLtsSessionCreationTime(sitSessionProvider, creationTime);

            WriteInformation(string.Format(Resources.StorageDatabaseSessionReady, container.Id, newSitSessionProvider));
        }

        /// <summary>
        /// Strictly greater: a gap exactly equal to CreationPeriod doesn't create a session yet.
        /// </summary>
        private bool IsLtsSessionCreationRequired(DateTime lastDatabaseUpdateTimestamp, IContainerConfiguration container)
        {
            return DateTime.Now.ToUniversalTime() - lastDatabaseUpdateTimestamp > container.StateInTime.LtsSession.CreationPeriod;
        }

        /// <summary>
        /// An unset CreationTime is set to the current UTC time and saved, so the first long-term
        /// session comes one CreationPeriod after the Zero session is first seen, not at once.
        /// </summary>
        private DateTime GetLastLtsSessionCreationTime(ISitSessionProvider sitSessionProvider)
        {
            if (sitSessionProvider.CreationTime == default(DateTime))
            {
                DateTime now = DateTime.Now;
                sitSessionProvider.CreationTime = now.ToUniversalTime();
            }
            return sitSessionProvider.CreationTime;
        }

        private void SetLastLtsSessionCreationTime(ISitSessionProvider sitSessionProvider, DateTime value)
        {
            sitSessionProvider.CreationTime = value;
        }

        #endregion

        /// <summary>
        /// Schedules an upload for every Ready local session except the Database and Zero sessions;
        /// a session already in work is skipped inside the task by the counter check.
        /// </summary>
        private void UploadReadySessions(IContainerConfiguration configuration)
        {
            foreach(var storage in GetLocalContainerProviderWithoutWellKnownSessions(configuration.Id.ToString()).GetSitSessionProviders().Where(o => o.State == StateInTimeSessionState.Ready))
                ScheduleSessionUpload(storage);
        }

        /// <summary>
        /// Returns quietly when remote storage is unavailable, leaving the local session Ready for
        /// a later pass. Copies the server sessions the same-named remote session lacks, sets its
        /// creation time and Ready state, and only then deletes the local session.
        /// </summary>
        private void UploadSessionToRemoteStorage(ISitSessionProvider sitSessionProvider)
        {
            if (!IsRemoteStorageAvailable())
            {
                return;
            }

            WriteInformation(string.Format(Resources.SessionUploadStartMessage, sitSessionProvider));

            var availableLtsSessionProvider = GetRemoteSession(sitSessionProvider.ContainerId, sitSessionProvider.CreationTime);
            var currentServerProviders = availableLtsSessionProvider.GetServerSessionProviders();

            foreach (var serverProvider in sitSessionProvider.GetServerSessionProviders())
            {
                if (!currentServerProviders.Contains(serverProvider, _serverSessionComparer))
                {
                    availableLtsSessionProvider.AddServerSession(serverProvider);
                }
            }

            availableLtsSessionProvider.CreationTime = sitSessionProvider.CreationTime;
            availableLtsSessionProvider.State = StateInTimeSessionState.Ready;

            sitSessionProvider.Delete();

            WriteInformation(string.Format(Resources.SessionUploadFinishedMessage, availableLtsSessionProvider));
        }

        /// <summary>
        /// Local expired sessions are handled on every pass; remote ones only when the last remote
        /// refresh succeeded.
        /// </summary>
        private void DeleteExpiredSessions(IContainerConfiguration configuration)
        {
            IContainerSitSessionsProvider containerSessionStorage = GetLocalContainerProviderWithoutWellKnownSessions(configuration.Id.ToString());
            DeleteExpiredSessions(containerSessionStorage, SitSessionLocation.Local);
            if (IsRemoteStorageAvailable())
            {
                DeleteExpiredSessions(GetRemoteContainerProvider(configuration.Id.ToString()), SitSessionLocation.Remote);
            }
        }

        private void DeleteExpiredSessions(IContainerSitSessionsProvider sitSessionsProvider, SitSessionLocation location)
        {
            //Set deleting state BEFORE removing
            foreach (ISitSessionProvider sessionProvider in sitSessionsProvider.GetSitSessionProviders()
                .Where(IsReadySessionExpired))
            {
                sessionProvider.State = StateInTimeSessionState.Removing;
            }

            // Picks up every session in the Removing state, including ones marked on earlier
            // passes whose deletion did not finish.
            foreach (ISitSessionProvider sessionProvider in sitSessionsProvider.GetSitSessionProviders().Where(o => o.State == StateInTimeSessionState.Removing))
            {
                ScheduleSitSessionDeletion(sessionProvider, location);
            }
        }

        /// <summary>
        /// Expired when created at or before the current UTC time minus
        /// RetentionPeriodForAuditedData months. Example: with a retention of 3, a session created
        /// exactly 3 months ago is expired.
        /// </summary>
        private bool IsSessionExpired(ISitSessionProvider sitSessionProvider)
        {
            var now = DateTime.Now.ToUniversalTime();
            return sitSessionProvider.CreationTime <= now.AddMonths(-_configurationProvider.GetAuditArchiveSettings().RetentionPeriodForAuditedData);
        }

        /// <summary>
        /// Only local containers are checked here.
        /// </summary>
        private void DeleteInactiveContainers(IEnumerable<IContainerConfiguration> configuration)
        {
            DeleteInactiveLocalContainers(configuration);
        }

        private void DeleteInactiveLocalContainers(IEnumerable<IContainerConfiguration> configuration)
        {
            foreach (var provider in GetInactiveContainers(GetLocalContainerProviders(), configuration))
            {
                DeleteContainerSessions(provider, SitSessionLocation.Local);
            }

        }

        /// <summary>
        /// A container is inactive when its id equals no configured container id; the comparison is
        /// exact, including case.
        /// </summary>
        private IEnumerable<IContainerSitSessionsProvider> GetInactiveContainers(IEnumerable<IContainerSitSessionsProvider> containerSitProviders, IEnumerable<IContainerConfiguration> configuration)
        {
            var activeMonitoringPlans = configuration.Select(o => o.Id.ToString());
            return containerSitProviders.Where(o =>
                !activeMonitoringPlans.Contains(o.ContainerId));
        }

        /// <summary>
        /// A container that still has sessions has them removed first: the Database and Zero
        /// sessions only when their using-files lists allow it, others marked Removing and
        /// scheduled. Only an empty container is scheduled for deletion, so removing a container
        /// takes at least two passes.
        /// </summary>
        private void DeleteContainerSessions(IContainerSitSessionsProvider sitSessionsProvider, SitSessionLocation location)
        {
            var siteSessionProviders = sitSessionsProvider.GetSitSessionProviders();
            if (siteSessionProviders.Any())
            {
                foreach (var sitSessionContainer in siteSessionProviders)
                {
                    if (sitSessionContainer.Name == WellKnownSessions.Database)
                    {
                        DeleteDatabaseSessionIfUnused(sitSessionContainer);
                    }
                    else if (sitSessionContainer.Name == WellKnownSessions.Zero)
                    {
                        DeleteZeroSessionIfUnused(sitSessionContainer);
                    }
                    else
                    {
                        sitSessionContainer.State = StateInTimeSessionState.Removing;
                        ScheduleSitSessionDeletion(sitSessionContainer, location);
                    }
                }
            }
            else
            {
                ScheduleContainerDeletion(sitSessionsProvider, location);
            }
        }

        /// <summary>
        /// Deletes the session and logs before and after, naming its location.
        /// </summary>
        private void DeleteSitSession(ISitSessionProvider sitSessionProvider, SitSessionLocation location)
        {
            WriteInformation(string.Format(Resources.NotifyAboutDeletingProviderMessage, sitSessionProvider, location));
            sitSessionProvider.Delete();
            WriteInformation(string.Format(Resources.NotifyAboutDeletingProviderSuccessfullMessage, sitSessionProvider, location));
        }

        private void DeleteSitSessionsContainer(IContainerSitSessionsProvider sessionStorageProvider, SitSessionLocation location)
        {
            WriteInformation(string.Format(Resources.NotifyAboutDeletingStorageMessage, sessionStorageProvider, location));
            sessionStorageProvider.Delete();
            WriteInformation(string.Format(Resources.NotifyAboutDeletingStorageSuccessfullMessage, sessionStorageProvider, location));
        }

        /// <summary>
        /// Informational messages go to the trace only, not to the health log.
        /// </summary>
        private void WriteInformation(string message)
        {
            _trace.TraceInformation(message);
        }

        private void WriteWarning(string message)
        {
            _trace.TraceWarning(message);
        }

        private void WriteError(string message)
        {
            _trace.TraceError(message);
        }

        private IContainerSitSessionsProvider GetLocalContainerProvider(string monitoringPlanId)
        {
            return _localSitSessionsProvider.GetContainerSitSessionProvider(monitoringPlanId);
        }

        /// <summary>
        /// Wraps the local container provider so that the Database and Zero sessions are excluded
        /// from its sessions.
        /// </summary>
        private IContainerSitSessionsProvider GetLocalContainerProviderWithoutWellKnownSessions(string monitoringPlanId)
        {
            return new ContainerSitSessionsProviderExcludingWrapper(GetLocalContainerProvider(monitoringPlanId), new[] { WellKnownSessions.Database, WellKnownSessions.Zero });
        }

        private IEnumerable<IContainerSitSessionsProvider> GetLocalContainerProviders()
        {
            return _localSitSessionsProvider.GetContainerSitSessionProviders();
        }

        private IContainerSitSessionsProvider GetRemoteContainerProvider(string monitoringPlanId)
        {
            return _remoteSitSessionsProvider.GetContainerSitSessionProvider(monitoringPlanId);
        }

        private IEnumerable<IContainerSitSessionsProvider> GetRemoteContainerProviders()
        {
            return _remoteSitSessionsProvider.GetContainerSitSessionProviders();
        }

        /// <summary>
        /// The Zero and Database sessions are fixed-name local sessions of each container.
        /// </summary>
        private ISitSessionProvider GetZeroSession(string monitoringPlanId)
        {
            return GetLocalContainerProvider(monitoringPlanId).GetSitSessionProvider(WellKnownSessions.Zero);
        }

        private ISitSessionProvider GetDatabaseSession(string monitoringPlanId)
        {
            return GetLocalContainerProvider(monitoringPlanId).GetSitSessionProvider(WellKnownSessions.Database);
        }

        /// <summary>
        /// Named sessions come from FormatSessionName, so a local session and its remote copy share
        /// the name of their creation time.
        /// </summary>
        private ISitSessionProvider GetLocalSession(string monitoringPlanId, DateTime sessionTime)
        {
            return GetLocalContainerProvider(monitoringPlanId).GetSitSessionProvider(FormatSessionName(sessionTime));
        }

        private ISitSessionProvider GetRemoteSession(string monitoringPlanId, DateTime sessionTime)
        {
            return GetRemoteContainerProvider(monitoringPlanId).GetSitSessionProvider(FormatSessionName(sessionTime));
        }

        private IServerSessionProvider CreateServerSessionProvider(string monitoringPlanId, string sessionFolder, string fileName)
        {
            return new ServerSessionProvider(monitoringPlanId, fileName, new SitSessionStorage(sessionFolder, Globals.SessionFileExtension), -1);
        }

        /// <summary>
        /// Optimization runs on a new thread under a context that names only the container, no
        /// session.
        /// </summary>
        private void ScheduleDatabaseOptimization(IContainerConfiguration container)
        {
            var taskContext = new SitTaskContext(null, container.Id.ToString(), SitSessionLocation.Local);
            Action task = CreateDatabaseOptimizationTask(container);
            _taskScheduler.ScheduleInNewThread(task, taskContext);
        }

        private Action CreateDatabaseOptimizationTask(IContainerConfiguration container)
        {
            return () => OptimizeDatabase(container);
        }

        private void OptimizeDatabase(IContainerConfiguration container)
        {
            using (var databaseManager = FactoriesAndHelpers.GetBulkDataManager(container, _trace, null, false))
            {
                FactoriesAndHelpers.OptimizeDatabase(databaseManager, container);
            }
        }

        /// <summary>
        /// Unlike the other tasks, this one goes to ScheduleInCurrentThread, with a Remote context
        /// named after the session time.
        /// </summary>
        private void ScheduleDatabaseSessionUpload(IContainerConfiguration containerConfiguration, DateTime sessionDateTime, IBulkInitiator bulkInitiator, ICancellationToken cancellationToken)
        {
            var taskContext = new SitTaskContext(FormatSessionName(sessionDateTime), containerConfiguration.Id.ToString(), SitSessionLocation.Remote);
            Action task = CreateDatabaseSessionUploadTask(containerConfiguration, sessionDateTime, bulkInitiator, cancellationToken, taskContext);
            _taskScheduler.ScheduleInCurrentThread(task, taskContext);

        }

        private Action CreateDatabaseSessionUploadTask(IContainerConfiguration containerConfiguration, DateTime sessionDateTime, IBulkInitiator bulkInitiator, ICancellationToken cancellationToken, SitTaskContext taskContext)
        {
            return () => UploadDatabaseSession(containerConfiguration, sessionDateTime, bulkInitiator, cancellationToken, taskContext);
        }

        /// <summary>
        /// Refuses to start while the counter for this context is negative, which only a running
        /// DeleteSitSessionIfIdle causes; otherwise the upload is counted until it ends, even on
        /// failure.
        /// </summary>
        private void UploadDatabaseSession(IContainerConfiguration containerConfiguration, DateTime sessionDateTime, IBulkInitiator bulkInitiator, ICancellationToken cancellationToken, SitTaskContext taskContext)
        {
            if (!_uploadingSessionsCounter.IncrementIfValueIsInCondition(taskContext, checkCount => checkCount >= 0))
            {
                throw new InvalidOperationException(string.Format(StateInTimeResources.StateInTimeSessionHasBeenRemovedMessage, sessionDateTime.ToLocalTime()));
            }

            try
            {
                UploadContainerDatabaseSessionCore(sessionDateTime, containerConfiguration, bulkInitiator, cancellationToken);
            }
            finally
            {
                _uploadingSessionsCounter.Decrement(taskContext);
            }
        }

        private void ScheduleSessionUpload(ISitSessionProvider sitSessionProvider)
        {
            var taskContext = new SitTaskContext(sitSessionProvider.Name, sitSessionProvider.ContainerId, SitSessionLocation.Local);
            var task = CreateSessionUploadTask(sitSessionProvider, taskContext);
            _taskScheduler.ScheduleInNewThread(task, taskContext);
        }

        /// <summary>
        /// Wrapped in ExecuteWithStatus so that a failure on the worker thread is reported for the
        /// container instead of escaping the task.
        /// </summary>
        private Action CreateSessionUploadTask(ISitSessionProvider sitSessionProvider, SitTaskContext taskContext)
        {
            return () =>
                ExecuteWithStatus(
                    () => UploadSessionIfIdle(sitSessionProvider, taskContext),
                    StatusComponent.SitManagerUploadSitSessionToLts,
                    sitSessionProvider.ContainerId);
        }

        /// <summary>
        /// Runs only when no upload or deletion holds this context; a busy session is skipped
        /// without an error and retried on a later pass.
        /// </summary>
        private void UploadSessionIfIdle(ISitSessionProvider sitSessionProvider, SitTaskContext taskContext)
        {
            if (!_uploadingSessionsCounter.IncrementIfValueIsInCondition(taskContext, checkCount => checkCount == 0)) { return; }

            try
            {
                UploadSessionToRemoteStorage(sitSessionProvider);

                if (SessionUploadedToRemoteStorage == null)
                {
                    return;
                }

                SessionUploadedToRemoteStorage(this, EventArgs.Empty);
            }
            finally
            {
                _uploadingSessionsCounter.Decrement(taskContext);
            }
        }

        /// <summary>
        /// The Zero session is removed only when all three using-files lists are empty for its
        /// container.
        /// </summary>
        private void DeleteZeroSessionIfUnused(ISitSessionProvider sitSessionProvider)
        {
            var mustBeDeleted =
                _databaseSessionUsingFiles.GetUsingFiles(sitSessionProvider.ContainerId).Count() <= 0 &&
                _ltsSessionUsingFiles.GetUsingFiles(sitSessionProvider.ContainerId).Count() <= 0 &&
                _zeroSessionUsingFiles.GetUsingFiles(sitSessionProvider.ContainerId).Count() <= 0;

            if (!mustBeDeleted)
            {
                return;
            }
            ScheduleSitSessionDeletion(sitSessionProvider, SitSessionLocation.Local);
        }

        /// <summary>
        /// The Database session needs only its own list to be empty.
        /// </summary>
        private void DeleteDatabaseSessionIfUnused(ISitSessionProvider sitSessionProvider)
        {
            var mustBeDeleted = _databaseSessionUsingFiles.GetUsingFiles(sitSessionProvider.ContainerId).Count() <= 0;

            if (!mustBeDeleted)
            {
                return;
            }
            ScheduleSitSessionDeletion(sitSessionProvider, SitSessionLocation.Local);
        }

        /// <summary>
        /// The context names the session, container and location; the counter checks inside the
        /// task use it as their key.
        /// </summary>
        private void ScheduleSitSessionDeletion(ISitSessionProvider sitSession, SitSessionLocation sitLocation)
        {
            var taskContext = new SitTaskContext(sitSession.Name, sitSession.ContainerId, sitLocation);
            var task = CreateSitSessionDeletionTask(sitSession, sitLocation, taskContext);
            _taskScheduler.ScheduleInNewThread(task, taskContext);
        }

        private Action CreateSitSessionDeletionTask(ISitSessionProvider sitSession, SitSessionLocation sitLocation, SitTaskContext taskContext)
        {

            return () =>
                ExecuteWithStatus(
                    () => DeleteSitSessionIfIdle(sitSession, sitLocation, taskContext),
                    StatusComponent.SitManagerDeleteSitSession,
                    sitSession.ContainerId);
        }

        /// <summary>
        /// Runs only when the counter is zero and pushes it below zero for the length of the
        /// deletion, so uploads of the same context are refused; the finally block restores it.
        /// SessionRemovedFromRemoteStorage is raised only for remote deletions.
        /// </summary>
        private void DeleteSitSessionIfIdle(ISitSessionProvider sitSession, SitSessionLocation sitLocation, SitTaskContext taskContext)
        {
            if (!_uploadingSessionsCounter.DecrementIfValueIsInCondition(taskContext, checkCount => checkCount == 0))
            {
                return;
            }

            try
            {
                DeleteSitSession(sitSession, sitLocation);

                if (sitLocation != SitSessionLocation.Remote)
                {
                    return;
                }

                if (SessionRemovedFromRemoteStorage == null) { return; }

                SessionRemovedFromRemoteStorage(this, EventArgs.Empty);
            }
            finally
            {
                _uploadingSessionsCounter.Increment(taskContext);
            }
        }

        /// <summary>
        /// Skips when the counter reports any context for this container and location, so a
        /// container isn't deleted while one of its sessions is in work.
        /// </summary>
        private void ScheduleContainerDeletion(IContainerSitSessionsProvider sitSessionsContainer, SitSessionLocation sitLocation)
        {
            if (_uploadingSessionsCounter.IsAnySessions(ctx => ctx.ContainerId.Equals(sitSessionsContainer.ContainerId, StringComparison.OrdinalIgnoreCase) && ctx.Location == sitLocation))
            {
                return;
            }

            var taskContext = new SitTaskContext(null, sitSessionsContainer.ContainerId, sitLocation);
            var task = CreateContainerDeletionTask(sitSessionsContainer, sitLocation);

            _taskScheduler.ScheduleInNewThread(task, taskContext);
        }

        private Action CreateContainerDeletionTask(IContainerSitSessionsProvider sitSessionsContainer, SitSessionLocation sitLocation)
        {
            return () =>
                ExecuteWithStatus(
                    () => DeleteContainer(sitSessionsContainer, sitLocation),
                    StatusComponent.SitManagerDeleteContainerSession,
                    sitSessionsContainer.ContainerId);
        }

        private void DeleteContainer(IContainerSitSessionsProvider sitSessionsContainer, SitSessionLocation sitLocation)
        {
            DeleteSitSessionsContainer(sitSessionsContainer, sitLocation);
        }

        /// <summary>
        /// All Zero-related tasks use a context named after the Zero session of the container.
        /// </summary>
        private void ScheduleZeroSessionUpload(DateTime creationTime, IEnumerable<IServerSessionProvider> prevTempDbServerSessionProviders, IEnumerable<IServerSessionProvider> noZeroSessionServerProviders, IEnumerable<IServerSessionProvider> deletedStorageDbServerProviders, IContainerConfiguration container, ISitSessionProvider currentTempStorageDatabaseSession)
        {
            var taskContext = new SitTaskContext(WellKnownSessions.Zero, container.Id.ToString(), SitSessionLocation.Local);
            var task = CreateZeroSessionUploadTask(creationTime, prevTempDbServerSessionProviders, noZeroSessionServerProviders, deletedStorageDbServerProviders, container, currentTempStorageDatabaseSession);
            _taskScheduler.ScheduleInNewThread(task, taskContext);
        }

        private Action CreateZeroSessionUploadTask(DateTime creationTime, IEnumerable<IServerSessionProvider> prevTempDbServerSessionProviders, IEnumerable<IServerSessionProvider> noZeroSessionServerProviders, IEnumerable<IServerSessionProvider> deletedStorageDbServerProviders, IContainerConfiguration container, ISitSessionProvider currentTempStorageDatabaseSession)
        {
            return () =>
                ExecuteWithStatus(
                    () => UploadZeroSessionToDatabase(creationTime, prevTempDbServerSessionProviders, noZeroSessionServerProviders,
                        deletedStorageDbServerProviders, container, currentTempStorageDatabaseSession),
                    StatusComponent.SitManagerUploadZeroSessionToDb,
                    container.Id.ToString());
        }

        private void ScheduleLtsSessionCreation(DateTime creationTime, IEnumerable<IServerSessionProvider> ltsDbServerSessionProviders, ISitSessionProvider sitSessionProvider, IContainerConfiguration container)
        {
            var taskContext = new SitTaskContext(WellKnownSessions.Zero, container.Id.ToString(), SitSessionLocation.Local);
            var task = CreateLtsSessionCreationTask(creationTime, ltsDbServerSessionProviders, sitSessionProvider, container);
            _taskScheduler.ScheduleInNewThread(task, taskContext);
        }

        private Action CreateLtsSessionCreationTask(DateTime creationTime, IEnumerable<IServerSessionProvider> ltsDbServerSessionProviders, ISitSessionProvider sitSessionProvider, IContainerConfiguration container)
        {
            return () =>
                ExecuteWithStatus(
                    () => CreateLtsSession(creationTime, ltsDbServerSessionProviders, sitSessionProvider, container),
                    StatusComponent.SitManagerCreateSessionForLts,
                    container.Id.ToString());
        }

        private void ScheduleServerSessionsDeletion(IEnumerable<IServerSessionProvider> serverSessionProviders, ISitSessionProvider sitSessionProvider, string monitoringPlanId)
        {
            var taskContext = new SitTaskContext(WellKnownSessions.Zero, monitoringPlanId, SitSessionLocation.Local);
            var task = CreateServerSessionsDeletionTask(serverSessionProviders, sitSessionProvider, monitoringPlanId);
            _taskScheduler.ScheduleInNewThread(task, taskContext);
        }

        private Action CreateServerSessionsDeletionTask(IEnumerable<IServerSessionProvider> serverSessionProviders, ISitSessionProvider sitSessionProvider, string monitoringPlanId)
        {
            return () =>
                ExecuteWithStatus(
                    () => DeleteServerSessionsFromZeroSession(serverSessionProviders, sitSessionProvider, monitoringPlanId),
                    StatusComponent.SitManagerDeleteZeroInstanceSession,
                    sitSessionProvider.ContainerId);
        }

        /// <summary>
        /// Marks the providers as in use for the container while they are deleted, which keeps
        /// SynchronizeZeroSession from scheduling them again and DeleteZeroSessionIfUnused from
        /// removing the session; the mark is cleared even on failure.
        /// </summary>
        private void DeleteServerSessionsFromZeroSession(IEnumerable<IServerSessionProvider> serverSessionProviders, ISitSessionProvider sitSessionProvider, string monitoringPlanId)
        {
            _zeroSessionUsingFiles.SetUsingFiles(monitoringPlanId, serverSessionProviders);
            try
            {
                DeleteServerSessions(serverSessionProviders, sitSessionProvider);
            }
            finally
            {
                _zeroSessionUsingFiles.ClearUsingFiles(monitoringPlanId);
            }
        }
        #region License check

        /// <summary>
        /// Only a change of the risk assessment state is traced; the new value takes effect at the
        /// next zero-session upload.
        /// </summary>
        private void ProcessLicenseChange()
        {
            bool newLicenseRiskState = IsLicenseRiskAssessment();

            if (_isRiskAssessmentLicensed != newLicenseRiskState)
            {
                _isRiskAssessmentLicensed = newLicenseRiskState;

                if (_isRiskAssessmentLicensed)
                {
                    _trace.TraceInformation($"The risk assessment is started because the new license was added");
                }
                else
                {
                    _trace.TraceInformation($"The risk assessment is stopped because the license was changed");
                }
            }
        }

        /// <summary>
        /// A failure to read the license counts as not licensed.
        /// </summary>
        private bool IsLicenseRiskAssessment()
        {
            bool isRiskAssessmentEnabled;
            try
            {
                isRiskAssessmentEnabled = LicenseHelper.IsRiskAssessmentEnabled();
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("An error occured while getting risk assessment license settings {0}", ex);
                isRiskAssessmentEnabled = false;
            }
            return isRiskAssessmentEnabled;
        }


        #endregion

        #region Common methods

        /// <summary>
        /// CheckDatabases adds only active containers, so any container outside the active set is
        /// reported as unavailable here.
        /// </summary>
        private bool IsDatabaseAvailable(IContainerConfiguration container)
        {
            // Reporting is disabled.
            if (!container.Reporting.Enabled)
            {
                return false;
            }

            // The database has not been checked or its check failed.
            if (!_databaseCheckResults.ContainsKey(container.Id.ToString()) || (!_databaseCheckResults[container.Id.ToString()].IsSucceeded))
            {
                return false;
            }

            //The database version is correct.
            return true;
        }

        /// <summary>
        /// A container without any check result passes here, unlike in IsDatabaseAvailable.
        /// </summary>
        private void EnsureDatabaseAvailable(IContainerConfiguration container)
        {
            //Reporting is disabled.
            if (!container.Reporting.Enabled)
            {
                throw new InvalidOperationException(StateInTimeResources.ReportingDisabledMessage);
            }

            //There was an exception while checking the database.
            if (_databaseCheckResults.ContainsKey(container.Id.ToString()) && (_databaseCheckResults[container.Id.ToString()].OccuredException != null))
            {
                throw _databaseCheckResults[container.Id.ToString()].OccuredException;
            }

            //The version of the database was incorrect.
            if (_databaseCheckResults.ContainsKey(container.Id.ToString()) && (!_databaseCheckResults[container.Id.ToString()].IsSucceeded))
            {
                throw new InvalidOperationException(string.Format(StateInTimeResources.DatabaseVersionMismatchMessage, container.Reporting.Database, container.Reporting.SqlServerInstance));
            }
        }
        private bool IsRemoteStorageAvailable()
        {
            return this._isRemoteStorageAvailable;
        }

        /// <summary>
        /// Rethrows the exception stored by the last failed remote provider refresh.
        /// </summary>
        private void EnsureRemoteStorageAvailable()
        {
            if (!this._isRemoteStorageAvailable)
            {
                throw this._remoteStorageException;
            }
        }

        /// <summary>
        /// Each overload runs the action and clears the component's status on success.
        /// OperationCanceledException is rethrown so that the worker loop sees it; a session load
        /// failure is reported with the general state-in-time message; any other error uses the
        /// component's action name.
        /// </summary>
        private void ExecuteWithStatus(Action action, StatusComponent statusComponent)
        {
            try
            {
                action();
                ResetComponentStatus(statusComponent);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (UnableLoadAndRestoreSitSessionException ex)
            {
                ReportError(ex, new ScopeInfo { Component = statusComponent }, Resources.StateInTimeErrorMessage);
            }
            catch (Exception ex)
            {
                ReportError(ex, statusComponent);
            }
        }

        private void ExecuteWithStatus(Action action, StatusComponent statusComponent, string containerId)
        {
            try
            {
                action();
                ResetComponentStatus(statusComponent, containerId);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (UnableLoadAndRestoreSitSessionException ex)
            {
                ReportError(ex, new ContainerScopeInfo { Component = statusComponent, ContainerId = containerId }, Resources.StateInTimeErrorMessage);
            }
            catch (Exception ex)
            {
                ReportError(ex, statusComponent, containerId);
            }
        }

        /// <summary>
        /// The status is cleared, or the error reported, once for each container id.
        /// </summary>
        private void ExecuteWithStatus(Action action, StatusComponent statusComponent, IEnumerable<string> containerIds)
        {
            try
            {
                action();
                ResetComponentStatus(statusComponent, containerIds);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (UnableLoadAndRestoreSitSessionException ex)
            {
                ReportError(ex, statusComponent, containerIds, Resources.StateInTimeErrorMessage);
            }
            catch (Exception ex)
            {
                ReportError(ex, statusComponent, containerIds);
            }
        }

        private void ResetComponentStatus(StatusComponent statusComponent)
        {
            _logger.ResetStatus(new ScopeInfo { Component = statusComponent });
        }

        private void ResetComponentStatus(StatusComponent statusComponent, string containerId)
        {
            _logger.ResetStatus(new ContainerScopeInfo { Component = statusComponent, ContainerId = containerId });
        }

        private void ResetComponentStatus(StatusComponent statusComponent, IEnumerable<string> containerIds)
        {
            containerIds.ToList().ForEach(o => ResetComponentStatus(statusComponent, o));
        }

        /// <summary>
        /// The action name comes from the component map, so a component used with this overload
        /// must be a key there.
        /// </summary>
        private void ReportError(Exception exception, StatusComponent component)
        {
            var message = statusComponentToActionNameMap[component];
            ReportError(exception, new ScopeInfo { Component = component }, message);
        }

        private void ReportError(Exception exception, IScopeInfo scope, string message)
        {
            // The health log gets the action heading and the exception message; the trace gets the
            // whole exception, plus the container id when the scope carries one.
            var errorMessage = string.Format(StateInTimeResources.StateInTimeErrorOnActionHeading, message) + Environment.NewLine + exception.Message;
            _logger.LogError(errorMessage, scope);


            if (scope is ContainerScopeInfo containerScope)
            {
                WriteError(string.Format(Resources.StateInTimeErrorOnActionWithContainerMessage, message, containerScope.ContainerId, exception));
            }
            else
            {
                WriteError(string.Format(Resources.StateInTimeErrorOnActionWithoutContainerMessage, message, exception));
            }
        }

        private void ReportError(Exception exception, StatusComponent component, IEnumerable<string> containerIds, string message)
        {
            containerIds.ToList().ForEach(o => ReportError(exception, new ContainerScopeInfo { Component = component, ContainerId = o }, message));
        }

        private void ReportError(Exception exception, StatusComponent component, string containerId)
        {
            var message = statusComponentToActionNameMap[component];
            ReportError(exception, new ContainerScopeInfo { Component = component, ContainerId = containerId }, message);
        }

        private void ReportError(Exception exception, StatusComponent component, IEnumerable<string> containerIds)
        {
            containerIds.ToList().ForEach(o => ReportError(exception, component, o));
        }

        private void ReportWarning(string message, StatusComponent component, string containerId)
        {
            _logger.LogWarning(message, new ContainerScopeInfo
            {
                Component = component,
                ContainerId = containerId
            });
            WriteWarning(message);
        }

        /// <summary>
        /// The name is year.month.day hour-minute with no zero padding or seconds, so two times
        /// within the same minute map to the same session.
        /// </summary>
        private static string FormatSessionName(DateTime sessionTime)
        {
            return $"{sessionTime.Year}.{sessionTime.Month}.{sessionTime.Day} {sessionTime.Hour}-{sessionTime.Minute}";
        }

        /// <summary>
        /// Rebuilds the local provider from the current short-term archive path.
        /// </summary>
        private void RefreshLocalSessionProvider()
        {
            _localSitSessionsProvider = _localSitSessionProviderFactory(_configurationProvider.GetAuditArchiveSettings().ShortTermArchivePath);
        }

        /// <summary>
        /// Only Ready sessions can expire; sessions in any other state are left alone by the expiry
        /// rule.
        /// </summary>
        private bool IsReadySessionExpired(ISitSessionProvider sitSessionProvider)
        {
            return sitSessionProvider.State == StateInTimeSessionState.Ready && IsSessionExpired(sitSessionProvider);
        }
        #endregion

        #endregion

        /// <summary>
        /// Full identity comparer for Contains checks: two providers are equal only when end time,
        /// item, server and container all agree.
        /// </summary>
        private sealed class ServerSessionProviderComparer : IEqualityComparer<IServerSessionProvider>
        {
            public bool Equals(IServerSessionProvider x, IServerSessionProvider y)
            {
                return x.SessionEndTime.Equals(y.SessionEndTime) &&
                       x.ItemName.Equals(y.ItemName, StringComparison.OrdinalIgnoreCase) &&
                       x.ServerName.Equals(y.ServerName, StringComparison.OrdinalIgnoreCase) &&
                       x.ContainerId.Equals(y.ContainerId, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Combines the four fields with the multiply-by-397 and XOR pattern; unchecked lets
            /// the products wrap instead of throwing.
            /// </summary>
            public int GetHashCode(IServerSessionProvider obj)
            {
                unchecked
                {
                    int hashCode = obj.ContainerId.GetHashCode();
                    hashCode = (hashCode * 397) ^ obj.ItemName.GetHashCode();
                    hashCode = (hashCode * 397) ^ obj.ServerName.GetHashCode();
                    hashCode = (hashCode * 397) ^ obj.SessionEndTime.GetHashCode();
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// Name-only comparer built on AreProvidersEqual.
        /// </summary>
        private sealed class ServerSessionProviderNameComparer : IEqualityComparer<IServerSessionProvider>
        {
            public bool Equals(IServerSessionProvider x, IServerSessionProvider y)
            {
                return AreProvidersEqual(x, y);
            }

            /// <summary>
            /// Every provider hashes to 0, so hash-based operations such as Except fall back to
            /// Equals for every pair.
            /// </summary>
            public int GetHashCode(IServerSessionProvider obj)
            {
                return 0;
            }
        }

    }
}
