/*
 * Runs a state-in-time snapshot collection on a worker thread and tracks its lifecycle through a
 * stored task state. StartCollect moves the state to Collecting under a lock, records the collect
 * period and starts a thread that runs CreateEtalon. CancelCollect moves the state to Cancelling
 * or Interrupted and cancels the token source that the running collection reads. CreateEtalon
 * clears the temporary folders and collects into a timestamped snapshot. It then processes the
 * snapshot, moves it into the SIT data folder and sets Idle, Interrupted or Failed depending on
 * how the run ends. Every read or write of the state in this class goes through the status
 * provider inside _stateLocker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Common.Logging;

using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using Ellavan.Spa.Services.SpaService.Properties;
using Ellavan.Spa.Sit.Collect;
using Ellavan.Spa.Sit.GroupMembers;
using Ellavan.Spa.Sit.Snapshot.Processor;

using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using CancellationTokenSource = Ellavan.Spa.Common.CancellationTokenSource;
using ServiceHelper = Ellavan.Spa.Core.Services.ServiceHelper;

namespace Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager
{
    public class SitInstanceManager : IDisposable
    {
        #region Fields
        private readonly IConsoleConfiguration _consoleConfiguration;
        private ILog _logger = LogManager.GetCurrentClassLogger();
        private readonly IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, IManagedObjectConfiguration> _stateInTimeServicePolicy;
        /// <summary>
        /// Replaced on each start by LoadEtalon, and CancelCollect cancels whichever source is
        /// current. It is null until the first start, which the null-conditional call in
        /// CancelCollect allows for.
        /// </summary>
        private CancellationTokenSource _ctSource;
        private IManagedObjectConfiguration _mo;
        private readonly ICollectStatus _collectStatus;
        private readonly IHolder<TimeSpan> _scheduleTimeSpan;
        private readonly IProvider<LogEventLevel> _statusLogLevelProvider;
        /// <summary>
        /// Held around each read-then-write of the provider's state, so a start and a cancel cannot
        /// both act on the same state they read.
        /// </summary>
        private readonly object _stateLocker = new object();
        private readonly ISitInstanceManagerStatusProvider _statusProvider;
        /// <summary>
        /// False until the first GetTaskState call, which then reads the normalized initial state
        /// instead of the raw stored one.
        /// </summary>
        private bool _isStateChecked;
        private readonly Func<bool> _checkScheduleSync;
        private readonly Action<CancellationToken> _loadEtalon;
        /// <summary>
        /// Starts as an empty string; any file whose full path compares equal to it is left out of
        /// GetAvailableSnapshots.
        /// </summary>
        private volatile string _snapPath;
        #endregion Fields

        #region Constructor
        public SitInstanceManager(IConsoleConfiguration consoleConfiguration, IManagedObjectConfiguration mo, IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, IManagedObjectConfiguration> stateInTimeServicePolicy, ICollectStatus collectStatus, IHolder<TimeSpan> scheduleTimeSpan, IProvider<LogEventLevel> statusLogLevelProvider, ISitInstanceManagerStatusProvider statusProvider, Func<bool> checkScheduleSync, Action<CancellationToken> loadEtalon)
        {
            _consoleConfiguration = consoleConfiguration;
            _stateInTimeServicePolicy = stateInTimeServicePolicy;
            _collectStatus = collectStatus;
            _scheduleTimeSpan = scheduleTimeSpan;
            _statusLogLevelProvider = statusLogLevelProvider;
            _statusProvider = statusProvider;
            _checkScheduleSync = checkScheduleSync;
            _loadEtalon = loadEtalon;
            _isStateChecked = false;
            _mo = mo;
            _snapPath = string.Empty;
        }
        #endregion Constructor

        #region Public
        public LogEventLevel GetCollectStatusLevel()
        {
            return _statusLogLevelProvider.Get();
        }

        /// <summary>
        /// Returns full paths of the files directly inside the SIT data folder, without subfolders,
        /// skipping any path equal to _snapPath. Returns an empty list when the folder does not
        /// exist.
        /// </summary>
        public List<string> GetAvailableSnapshots()
        {
            List<string> snapshots = new List<string>();
            if (Directory.Exists(_consoleConfiguration.SitDataPath))
            {
                string[] files = Directory.GetFiles(_consoleConfiguration.SitDataPath);
                foreach (string path in files)
                {
                    if (string.Compare(path, _snapPath) != 0)
                        snapshots.Add(path);
                }
            }

            return snapshots;
        }

        /// <summary>
        /// Returns true without starting anything when a run is already Collecting, Processing or
        /// Cancelling, so repeated calls never start a second thread. The check and the switch to
        /// Collecting share one lock, so two callers cannot both pass it. Any exception, including
        /// one from starting the thread, sets Failed and returns false.
        /// </summary>
        public bool StartCollect(SitConfiguration configuration)
        {
            try
            {
                // Locker
                lock (_stateLocker)
                {
                    InstanceTaskStates state = _statusProvider.GetState().State;
                    if (state == InstanceTaskStates.Collecting || state == InstanceTaskStates.Processing || state == InstanceTaskStates.Cancelling)
                        return true;

                    _statusProvider.SetState(InstanceTaskStates.Collecting);
                }

                _scheduleTimeSpan.Set(configuration.CollectPeriod);

                LoadEtalon(configuration, _mo);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                lock (_stateLocker)
                {
                    _statusProvider.SetState(InstanceTaskStates.Failed);
                }
                return false;
            }
        }

        /// <summary>
        /// An active run (Collecting, Processing, Cancelling) becomes Cancelling, and the worker
        /// sets Interrupted once it sees the cancellation. Any other state except Undefined becomes
        /// Interrupted at once, e.g. Idle becomes Interrupted, while Undefined is left unchanged.
        /// Returns true even when nothing was running.
        /// </summary>
        public bool CancelCollect()
        {
            try
            {
                lock (_stateLocker)
                {
                    InstanceTaskStates state = _statusProvider.GetState().State;
                    if (state == InstanceTaskStates.Collecting || state == InstanceTaskStates.Processing || state == InstanceTaskStates.Cancelling)
                    {
                        _statusProvider.SetState(InstanceTaskStates.Cancelling);
                    }
                    else if (state != InstanceTaskStates.Undefined)
                    {
                        _statusProvider.SetState(InstanceTaskStates.Interrupted);
                    }
                }

                // Cancels the token that CreateEtalon passed to _loadEtalon and to the collector.
                _ctSource?.Cancel();

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                lock (_stateLocker)
                {
                    _statusProvider.SetState(InstanceTaskStates.Failed);
                }
                return false;
            }
        }

        /// <summary>
        /// The first call returns the provider's initial state, which rewrites a leftover
        /// Collecting or Processing to Failed and Cancelling to Interrupted. Later calls return the
        /// stored state as is.
        /// </summary>
        public InstanceTaskStates GetTaskState()
        {
            InstanceTaskStates collectorStatus;
            lock (_stateLocker)
            {
                if (!_isStateChecked)
                {
                    collectorStatus = _statusProvider.GetInitialState().State;
                }
                else
                {
                    collectorStatus = _statusProvider.GetState().State;
                }
            }
            _isStateChecked = true;

            return collectorStatus;
        }

        /// <summary>
        /// Cancels any running collection and updates the state exactly as CancelCollect does; it
        /// does not wait for the worker thread to end.
        /// </summary>
        public void Dispose()
        {
            CancelCollect();
        }

        #endregion Public

        #region Private
        /// <summary>
        /// A new token source is created before the thread starts, so the thread and any later
        /// cancel use the same source. The thread is a foreground thread and is not joined.
        /// </summary>
        private void LoadEtalon(SitConfiguration configuration, IManagedObjectConfiguration mo)
        {
            _ctSource = new CancellationTokenSource();

            Thread collect = new Thread(() => CreateEtalon(configuration, mo));
            collect.Start();
        }

        /// <summary>
        /// Runs on the worker thread. The state moves to Processing and both temporary locations
        /// are emptied. _loadEtalon then runs with the token and the configuration is refreshed.
        /// Finally the collector writes data and snapshot under paths named by the UTC start time.
        /// Processing comes before the move, so the snapshot reaches the SIT data folder only after
        /// it has been processed. Cancellation ends as Interrupted; any other exception ends as
        /// Failed, with its message added to the collect status.
        /// </summary>
        private void CreateEtalon(SitConfiguration configuration, IManagedObjectConfiguration mo)
        {
            string tempDataPath = null;
            string snapPath = null;
            ImpersonationToken token = null;
            try
            {
                _collectStatus.NotifyCollectionStarted();
                lock (_stateLocker)
                {
                    _statusProvider.SetState(InstanceTaskStates.Processing);
                }

                tempDataPath = GetTempCollectDataPath(_consoleConfiguration.TempDataPath);
                snapPath = GetSnapDataPath(_consoleConfiguration.TempDataPath);

                DeleteDirectoryContent(tempDataPath);
                DeleteDirectoryContent(snapPath);

                _loadEtalon(_ctSource.Token);
                mo.UpdateConfiguration();

                // One timestamp names both the data folder and the snapshot path, so both outputs
                // of a run share a name.
                DateTime time = DateTime.UtcNow;
                _logger.Info($"Collecting snapshot at {time}...");

                string etalonPath = GetDataPath(tempDataPath, time);
                string etalonSnapPath = GetDataPath(snapPath, time);

                // Creates the SIT data folder, which is the target of the final move, and the
                // timestamped data folder plus the snapshot parent folder the collector writes
                // into.
                CreateFolder(_consoleConfiguration.SitDataPath);
                CreateFolder(etalonPath, snapPath);

                _logger.Info($"Collecting Path snapshot into: {snapPath}. Data folder: {tempDataPath}");

                // With agent-side resolution off, the managed object's account produces an
                // impersonation token for the local lookup. Otherwise token stays null and the
                // lookup goes through the group membership service.
                if (!configuration.ResolveAdOnAgent)
                {
                    token = GetImpersonationToken(mo.Account);
                }

                IGroupMembersPagedAsyncLookup lookup = CreateLookup(mo, configuration, token, _logger);
                // The collector's using block disposes it first, and this finally disposes the
                // lookup even when collection fails or is cancelled.
                try
                {
                    using (var collector = SitCollectorFactory.GetSitCollector(etalonPath, etalonSnapPath, _stateInTimeServicePolicy.Create(mo), lookup, configuration, mo, _collectStatus, _ctSource.Token, _logger))
                    {
                        _logger.Info("Snapshot collecting beginning.");
                        collector.Collect();
                    }
                }
                finally
                {
                    lookup?.Dispose();
                }

                _logger.Info("Collecting snapshot finished successfully.");

                ProcessedTask(etalonSnapPath);

                // The snapshot keeps its name in the SIT data folder. File.Move throws if that
                // name already exists there, and the run then ends as Failed.
                MoveSnapshotToDataFolder(etalonSnapPath, _consoleConfiguration.SitDataPath);

                DeleteDirectoryContent(tempDataPath);
                DeleteDirectoryContent(snapPath);

                lock (_stateLocker)
                {
                    _statusProvider.SetState(InstanceTaskStates.Idle);
                }
            }
            catch (OperationCanceledException)
            {
                // Cleanup and the state update are wrapped so an error here is only logged and
                // does not escape the worker thread, where an unhandled exception would end the
                // process.
                try
                {
                    _logger.Info("Collecting snapshot is interrupted.");
                    CleanUpPartialCollection(tempDataPath, snapPath);

                    lock (_stateLocker)
                    {
                        _statusProvider.SetState(InstanceTaskStates.Interrupted);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"Failed to inform user about snapshot collecting cancelling: {ex}");
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"{Environment.NewLine}Notifying user about snapshot collecting failure: {ex}");
                // The paths may still be null if the failure came before they were computed;
                // CleanUpPartialCollection checks for that.
                CleanUpPartialCollection(tempDataPath, snapPath);

                _collectStatus.AddCollectFailed(ex.Message);

                lock (_stateLocker)
                {
                    _statusProvider.SetState(InstanceTaskStates.Failed);
                }
            }
            finally
            {
                _collectStatus.NotifyCollectFinished();
                token?.Dispose();
            }
        }

        private void ProcessedTask(string snapPath)
        {
            _logger.Info("Start processing");
            PathSnapshotProcessor processor = CreateProcessor(snapPath);
            processor.Process();
            _logger.Info("Processing finished successfully.");
        }

        private static PathSnapshotProcessor CreateProcessor(string path)
        {
            PathSnapshotProcessor processor = new PathSnapshotProcessor(path);

            return processor;
        }

        /// <summary>
        /// With ResolveAdOnAgent, the lookup goes through a group membership service client built
        /// from the managed object. Otherwise it asks the SharePoint data service for its machine
        /// name and returns a local lookup that runs actions through runAs.
        /// </summary>
        private IGroupMembersPagedAsyncLookup CreateLookup(IManagedObjectConfiguration mo, SitConfiguration configuration, ImpersonationToken token, ILog logger)
        {
            if (configuration.ResolveAdOnAgent)
            {
                return new GroupMembersPagedAsyncLookupSpSide(new GroupMembershipServiceClientWrapper(ServiceHelper.GetGroupMembershipServiceProvider(mo), 50, 500, logger));
            }
            string server;
            using (var wrapper = ServiceHelper.GetSharePointServiceProvider(mo).GetDataService())
            {
                server = wrapper.Get().GetServiceMachineName();
            }

            // Each action runs inside a fresh ImpersonationContext for the token, and the context
            // is disposed after the action even if it throws.
            Action<Action> runAs = action =>
            {
                using (var context = new ImpersonationContext(token))
                {
                    action();
                }
            };
            return new GroupMembersPagedAsyncLookup(server, runAs);
        }

        /// <summary>
        /// The account's user name is split into domain and user parts, and the token is created
        /// from those and the stored password.
        /// </summary>
        private ImpersonationToken GetImpersonationToken(Account account)
        {
            string domain;
            string userName;
            ImpersonateHelper.SplitDomain(account.UserName, out domain, out userName);
            return ImpersonateHelper.CreateImpersonationToken(userName, domain, account.Password);
        }

        /// <summary>
        /// Keeps the source's last path segment, e.g.
        /// &lt;TempDataPath&gt;\tmp_cons\tmp_cons_snap.sdf\T becomes &lt;SitDataPath&gt;\T.
        /// </summary>
        private void MoveSnapshotToDataFolder(string sourcePath, string destinationDirPath)
        {
            string destinationPath = Path.Combine(destinationDirPath, Path.GetFileName(sourcePath));
            File.Move(sourcePath, destinationPath);
        }

        /// <summary>
        /// Creates the folder, including any missing parents, only when it is absent.
        /// </summary>
        private static void CreateFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                DirectoryInfo di = Directory.CreateDirectory(path);
            }
        }

        private static void CreateFolder(string path, string path1)
        {
            CreateFolder(path);
            CreateFolder(path1);
        }

        /// <summary>
        /// Only the snapshot location is emptied, and nothing happens when that path is null or
        /// empty.
        /// </summary>
        private void CleanUpPartialCollection(string dataPath, string snapPath)
        {
            if (!string.IsNullOrEmpty(snapPath))
            {
                DeleteDirectoryContent(snapPath);
            }
        }

        /// <summary>
        /// Deletes each subfolder recursively and then each file, but keeps the folder itself; a
        /// missing folder does nothing. An error is logged in full and added as a collect warning
        /// with only its message, and is not rethrown.
        /// </summary>
        private void DeleteDirectoryContent(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    return;
                }
                string[] dirs = Directory.GetDirectories(path);
                for (int i = 0; i < dirs.Length; i++)
                {
                    Directory.Delete(dirs[i], true);
                }

                string[] files = Directory.GetFiles(path);
                for (int i = 0; i < files.Length; i++)
                {
                    File.Delete(files[i]);
                }
            }
            catch (Exception ex)
            {
                string message = string.Format(Resources.FailedToCleanTemporaryFolderFormat, path, Environment.NewLine, ex);
                string warning = string.Format(Resources.FailedToCleanTemporaryFolderFormat, path, Environment.NewLine, ex.Message);

                _logger.Error(message);

                _collectStatus.AddCollectWarning(warning);
            }
        }

        /// <summary>
        /// Appends the formatted time as a last segment after a backslash, e.g. base C:\t and
        /// formatted time T give C:\t\T.
        /// </summary>
        private static string GetDataPath(string dataPath, DateTime time)
        {
            string fileName = DateTimeHelper.ConvertToUniversalTimeZoneString(time);
            return dataPath + $@"\{fileName}";
        }

        /// <summary>
        /// CreateEtalon uses this path as a folder: it empties it and creates the timestamped data
        /// folder inside it.
        /// </summary>
        private static string GetTempCollectDataPath(string dataPath)
        {
            string path = $@"{dataPath}\tmp_cons\tmp_cons.sdf";
            return path;
        }

        private static string GetSnapDataPath(string dataPath)
        {
            string path = $@"{dataPath}\tmp_cons\tmp_cons_snap.sdf";
            return path;
        }
        #endregion Private
    }
}
